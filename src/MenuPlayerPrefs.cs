/*
 * Loads settings and progress from PlayerPrefs into public fields in Awake, writing defaults first
 * for keys that are absent. The Save methods write groups of those fields back: SavePrefs,
 * SaveFreeplayPrefs and SaveMissionPrefs flush to disk, while SaveAvailablePoints, SaveCheat and
 * SaveSkipMission only set one key. Update routes a released Escape key to the first open panel in
 * a fixed priority order. Message_with_actions is a separate plain record that takes a timestamp
 * when it is created.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using static Advertisment;

public class MenuPlayerPrefs : MonoBehaviour {

    /// <summary>
    /// Each private string is a PlayerPrefs key name, and most pair with a public *_value field
    /// that holds the current value.
    /// </summary>
    private string version = "Version";
    private string version_string = "Version_String";
    private string antialiasing = "AntiAliasing";
    private string shadowquality = "ShadowQuality";
    private string fxvolume = "FXVolume";
    private string musicvolume = "MusicVolume";
    /// <summary>
    /// NonSerialized keeps these public fields out of Unity serialization, so the initializers here
    /// are their starting values until Awake loads storage.
    /// </summary>
    [System.NonSerialized]
    public int mission_value = 1;
    private string mission = "Mission";
    [System.NonSerialized]
    public int mission_complete_value;
    private string mission_complete = "MissionComplete";
    private string task = "Freeplay_Task";
    [System.NonSerialized]
    public int task_value = 1;
    private string level = "Freeplay_Level";
    private string train = "Freeplay_Train";
    private string train_color = "Freeplay_Train_Color";
    private string difficulty = "Difficulty_Train";
    private string simple_terrain_shader = "Simple_Terrain_Shader";
    private string realistic_mode = "Realistic_Mode";
    private string cameraangle = "CameraAngle";
    private string language = "Language";
    private string available_points = "Available_Points";
    private string season = "Season";
    private string time_of_day_missions = "Missions_Time_Of_Day";
    private string time_of_day = "Freeplay_Time_Of_Day";
    private string sediment_missions = "Missions_Sediment";
    private string sediment = "Freeplay_Sediment";
    private string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
    private string use_postprocess = "Post_Process";
    private string z_depth_quality = "Z_Depth_Quality";
    private string mission_difficulty = "Mission_Difficulty";

    [System.NonSerialized]
    public int antialiasing_value;
    [System.NonSerialized]
    public int shadowquality_value;
    [System.NonSerialized]
    public float fxvolume_value;
    [System.NonSerialized]
    public float musicvolume_value;
    [System.NonSerialized]
    public int difficulty_value = 2;
    [System.NonSerialized]
    public float cameraangle_value;
    /// <summary>
    /// Build version that SavePrefs writes. On load, a lower stored version is raised to this one.
    /// </summary>
    [System.NonSerialized]
    public float version_value = 0.824f;
    [System.NonSerialized]
    public string version_string_value = "b";
    [System.NonSerialized]
    public int mission_number_value;
    [System.NonSerialized]
    public int level_value;
    [System.NonSerialized]
    public int train_value;
    [System.NonSerialized]
    public int train_color_value;
    [System.NonSerialized]
    public int realistic_mode_value;
    [System.NonSerialized]
    public int simple_terrain_shader_value;
    [System.NonSerialized]
    public string language_value = "";
    [System.NonSerialized]
    public int available_points_value;
    [System.NonSerialized]
    public int season_value;
    [System.NonSerialized]
    public int time_of_day_value;
    [System.NonSerialized]
    public int time_of_day_missions_value;
    [System.NonSerialized]
    public int sediment_value;
    [System.NonSerialized]
    public int sediment_missions_value;
    [System.NonSerialized]
    public int use_different_wagon_color_multiplier_value;
    [System.NonSerialized]
    public int use_postprocess_value;
    [System.NonSerialized]
    public int z_depth_quality_value;
    [System.NonSerialized]
    public int mission_difficulty_value = 2;

    void Awake () {
        // Turns off all Unity logging for the rest of the session.
        Debug.unityLogger.logEnabled = false;
        // These three keys are checked apart from the Version block, so they get defaults even on
        // installs that already have a Version key.
        if (!PlayerPrefs.HasKey(realistic_mode)) {
            PlayerPrefs.SetInt(realistic_mode, 0);
            PlayerPrefs.SetInt(simple_terrain_shader, 0);
            PlayerPrefs.Save();
        }
        if (!PlayerPrefs.HasKey(z_depth_quality)) {
            z_depth_quality_value=1;
            PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
            PlayerPrefs.Save();
        }
        if (!PlayerPrefs.HasKey(mission_difficulty)) {
            PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);
            PlayerPrefs.Save();
        }
        // No Version key means a first run. Defaults are set and all three groups are written. The
        // later assignments win, leaving antialiasing at 1 and shadow quality at 2.
        if (!PlayerPrefs.HasKey(version)) { 
            antialiasing_value = 0;
            shadowquality_value = 1;
            antialiasing_value = 1;
            shadowquality_value = 2;
            fxvolume_value = 1.0f;
            musicvolume_value = 0.50f;
            mission_complete_value = 0;            
            cameraangle_value = 0.625f;
            PlayerPrefs.SetInt(mission_complete, mission_complete_value);
            PlayerPrefs.SetFloat(cameraangle, cameraangle_value);
            // A first run starts with 0 points, but an install that has Version and lacks this key
            // gets 5000 in the else branch.
            PlayerPrefs.SetInt(available_points, 0);
            // SavePrefs writes the Version key, so the next launch takes the else branch.
            SavePrefs();
            SaveFreeplayPrefs();
            SaveMissionPrefs();
        } else {
            // Only raises the stored version; a stored value higher than version_value is left as
            // it is.
            if (PlayerPrefs.GetFloat(version) < version_value) {
                PlayerPrefs.SetFloat(version, version_value);
            }
            if (!PlayerPrefs.HasKey(available_points)) {
                PlayerPrefs.SetInt(available_points, 5000);
            }
        }
        // Every value is read back from storage, even right after defaults were written. GetInt
        // and GetFloat return 0 for any key that is still absent.
        antialiasing_value = PlayerPrefs.GetInt(antialiasing);
        shadowquality_value = PlayerPrefs.GetInt(shadowquality);
        fxvolume_value = PlayerPrefs.GetFloat(fxvolume);
        musicvolume_value = PlayerPrefs.GetFloat(musicvolume);
        realistic_mode_value = PlayerPrefs.GetInt(realistic_mode);
        simple_terrain_shader_value = PlayerPrefs.GetInt(simple_terrain_shader);
        use_different_wagon_color_multiplier_value = PlayerPrefs.GetInt(use_different_wagon_color_multiplier);
        use_postprocess_value = PlayerPrefs.GetInt(use_postprocess);
        z_depth_quality_value = PlayerPrefs.GetInt(z_depth_quality);
        mission_complete_value = PlayerPrefs.GetInt(mission_complete);
        mission_value = PlayerPrefs.GetInt(mission);
        time_of_day_missions_value = PlayerPrefs.GetInt(time_of_day_missions);
        sediment_missions_value = PlayerPrefs.GetInt(sediment_missions);
        // An absent Mission key reads as 0, which is treated as unset, so missions start at 1.
        // Task and the freeplay values have no such guard and keep 0.
        if (mission_value == 0) {
            mission_value = 1;
        }
        task_value = PlayerPrefs.GetInt(task);
        level_value = PlayerPrefs.GetInt(level);
        train_value = PlayerPrefs.GetInt(train);
        train_color_value = PlayerPrefs.GetInt(train_color);
        difficulty_value = PlayerPrefs.GetInt(difficulty);
        available_points_value = PlayerPrefs.GetInt(available_points);
        season_value = PlayerPrefs.GetInt(season);
        time_of_day_value = PlayerPrefs.GetInt(time_of_day);
        sediment_value = PlayerPrefs.GetInt(sediment);
        mission_difficulty_value = PlayerPrefs.GetInt(mission_difficulty);
        // Counts build scenes whose path contains "mission_". The count only ever grows from 0, so
        // each Awake adds the full total to the field again.
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++) {
            if (SceneUtility.GetScenePathByBuildIndex(i).Contains("mission_")) {
                mission_number_value += 1;
            }
        }
    }

    /// <summary>
    /// Writes the graphics, audio and mode settings, plus Version and Version_String, then flushes
    /// everything with Save.
    /// </summary>
    public void SavePrefs() {
        PlayerPrefs.SetInt(z_depth_quality, z_depth_quality_value);
        PlayerPrefs.SetInt(antialiasing, antialiasing_value);
        PlayerPrefs.SetInt(shadowquality, shadowquality_value);
        PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
        PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
        PlayerPrefs.SetInt(realistic_mode, realistic_mode_value);
        PlayerPrefs.SetInt(simple_terrain_shader, simple_terrain_shader_value);
        PlayerPrefs.SetInt(use_different_wagon_color_multiplier, use_different_wagon_color_multiplier_value);
        PlayerPrefs.SetInt(use_postprocess, use_postprocess_value);
        PlayerPrefs.SetFloat(version, version_value);
        PlayerPrefs.SetString(version_string, version_string_value);
        PlayerPrefs.Save();
    }

    public void SaveFreeplayPrefs() {
        PlayerPrefs.SetInt(task, task_value);
        PlayerPrefs.SetInt(level, level_value);
        PlayerPrefs.SetInt(train, train_value);
        PlayerPrefs.SetInt(train_color, train_color_value);
        PlayerPrefs.SetInt(difficulty, difficulty_value);
        PlayerPrefs.SetInt(season, season_value);
        PlayerPrefs.SetInt(time_of_day, time_of_day_value);
        PlayerPrefs.SetInt(sediment, sediment_value);
        PlayerPrefs.Save();
    }

    public void SaveMissionPrefs() {
        PlayerPrefs.SetInt(mission, mission_value);
        PlayerPrefs.SetInt(time_of_day_missions, time_of_day_missions_value);
        PlayerPrefs.SetInt(sediment_missions, sediment_missions_value);
        PlayerPrefs.SetInt(mission_difficulty, mission_difficulty_value);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Sets the key without Save, so it is written to disk when Unity next saves prefs, for example
    /// on quit.
    /// </summary>
    public void SaveAvailablePoints() {
        PlayerPrefs.SetInt(available_points, available_points_value);
    }

    /// <summary>
    /// Sets the completed-mission count to a fixed 20, whatever it was before.
    /// </summary>
    public void SaveCheat() {
        mission_complete_value = 20;
        PlayerPrefs.SetInt(mission_complete, mission_complete_value);
    }

    public void SaveSkipMission() {
        // Adds one to the in-memory count and stores it, so 3 completed becomes 4.
        mission_complete_value = mission_complete_value + 1;
        PlayerPrefs.SetInt(mission_complete, mission_complete_value);
    }

    void LateUpdate() {

    }

	void Update () {
        // At most one panel handles each release. esc turns false after the first open panel
        // found, so the order is Mission menu, FreePlay, GDPR dialog, Settings, and finally
        // Panel_Menu. GameObject.Find returns only active objects, which is how "open" is tested.
        if (Input.GetKeyUp(KeyCode.Escape)) {
            bool esc=true;
            if (GameObject.Find("Panel_Mission_Menu")) {
                GameObject.Find("Panel_Mission_Menu").GetComponent<Mission_Menu>().Escape();
                esc = false;
            } 
            if (GameObject.Find("Panel_FreePlay_Menu") && esc) {
                GameObject.Find("Panel_FreePlay_Menu").GetComponent<FreePlay_Menu>().Escape();
                esc = false;
            }
            // Within the GDPR dialog, both sub-panel buttons are invoked if both are active. The
            // dialog consumes the Escape even when neither one is found.
            if (GameObject.Find("Panel_Dialog_GDPR") && esc) {
                if (GameObject.Find("Panel_Age")) {
                    GameObject.Find("Button_1_Age").GetComponent<Button>().onClick.Invoke();
                }
                if (GameObject.Find("Panel_GDPR")) {
                    GameObject.Find("Button_2_GDPR").GetComponent<Button>().onClick.Invoke();
                }
                esc = false;
            }
            if (GameObject.Find("Panel_Settings_Menu") && esc) {
                GameObject.Find("Button_Back_from_Settings").GetComponent<Button>().onClick.Invoke();
                esc = false;
            }
            if (GameObject.Find("Panel_Menu") && esc) {
                GameObject.Find("Panel_Menu").GetComponent<Panel_Menu>().Escape();
            }
        }
    }
}

/// <summary>
/// Message record with three constructors that differ in deletable and crash data. Each one sets
/// time from controls.CTRL.get_current_time() during construction.
/// </summary>
public class Message_with_actions {
    public Message_with_actions(string maintext, int message_type) {
        text = maintext;
        type = message_type;
        // -1 marks a message that is not tied to a crashed train. Only the four-argument
        // constructor sets train_id to a real value and sets tc.
        train_id = -1;
        deletable = true;
        time = controls.CTRL.get_current_time();
    }
    public Message_with_actions(string maintext, int message_type, bool can_be_deleted) {
        text = maintext;
        type = message_type;
        train_id = -1;
        deletable = can_be_deleted;
        time = controls.CTRL.get_current_time();
    }
    public Message_with_actions(string maintext, int message_type, int crashed_train_id, TrainCollisionMain traincollision) {
        text = maintext;
        type = message_type;
        train_id = crashed_train_id;
        tc = traincollision;
        deletable = true;
        time = controls.CTRL.get_current_time();
    }
    public string time;
    public string text;
    public int type;
    public int train_id;
    public TrainCollisionMain tc;
    public bool deletable;
}
