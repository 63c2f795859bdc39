/*
 * Drives the menu scene through the Game helpers and the test player loop, checking stored
 * settings, the menu's panels, language, layout, scene loading and the menu train. Most tests
 * start from Game.Load; the others write PlayerPrefs or environment variables after Game.Fresh and
 * then call Game.Restart, so the menu reads them as it would after a quit. Input goes through UI
 * button onClick calls, Escape key frames and runs of game seconds, and many tests end by checking
 * that the loop recorded no exceptions. The tests share engine-wide state such as PlayerPrefs,
 * environment variables and Screen.width, so they rely on running one at a time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void Settings_on_a_fresh_install_get_defaults_and_an_upgrade_keeps_progress()
    {
        Game.Load(Scenes.Menu);
        var prefs = GameObject.Find("MenuPlayerPrefs").GetComponent<MenuPlayerPrefs>();
        // A fresh install has no points key, so it reads 0 here, unlike the upgraded install
        // below.
        Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
        Assert.Equal(2, prefs.shadowquality_value);
        Assert.Equal(1, prefs.mission_value);
        Assert.Equal(2, prefs.mission_number_value);
        // Loading the menu leaves the engine's logger turned off.
        Assert.False(Debug.unityLogger.logEnabled);

        // An older install: an old version, progress and no points key.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetFloat("Version", 0.5f);
        PlayerPrefs.SetInt("MissionComplete", 3);
        PlayerPrefs.Save();
        // Restart does not call Fresh, so the save folder and the keys just stored stay in place
        // for the menu's start.
        Game.Restart(Scenes.Menu);
        var upgraded = GameObject.Find("MenuPlayerPrefs").GetComponent<MenuPlayerPrefs>();
        // The stored 0.5 is overwritten with 0.824, the value MenuWith stores for an install
        // already on this version.
        Assert.Equal(0.824f, PlayerPrefs.GetFloat("Version"));
        // The missing points key is filled with 5000 on upgrade, while the stored progress of 3
        // completed missions is kept.
        Assert.Equal(5000, upgraded.available_points_value);
        Assert.Equal(3, upgraded.mission_complete_value);
    }

    /// <summary>
    /// Reads the Text component on the named object itself.
    /// </summary>
    static string T(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

    /// <summary>
    /// Reads the Text on the button's child named "Text", where the button's label sits.
    /// </summary>
    static string Label(string button) { return GameObject.Find(button).transform.Find("Text").GetComponent<Text>().text; }

    // The menu started on stored settings of this version.
    static void MenuWith(params (string key, int value)[] stored)
    {
        // Fresh first, so the keys below go into a new save folder and no earlier test's keys
        // remain.
        Game.Fresh();
        PlayerPrefs.SetFloat("Version", 0.824f);
        foreach (var s in stored) PlayerPrefs.SetInt(s.key, s.value);
        // Saved before the restart, so the keys are in place when the menu's objects start.
        PlayerPrefs.Save();
        Game.Restart(Scenes.Menu);
    }

    [Fact]
    public void The_mission_panel_shows_the_stored_choices_and_starts_the_mission_with_them()
    {
        MenuWith(("MissionComplete", 1), ("Mission", 2), ("Missions_Time_Of_Day", 2));
        Game.PressUi("Button_Missions");
        // Both labels show the stored value 2, not a default.
        Assert.Equal("2", T("Text_Mission"));
        Assert.Equal("2", T("Text_Time_Of_Day"));

        // The sediment press turns sediment mode to 1 and the difficulty press stores 0; both show
        // up after the level loads.
        Game.PressUi("Button_Sediment");
        Game.PressUi("Button_Difficulty");
        Game.PressUi("Button_Start_Mission");
        // One game second, 50 frames of 0.02, lets the mission scene finish loading.
        PlayerLoop.Run(1f);
        Assert.Equal(Scenes.AutoHelpMission, SceneManager.GetActiveScene().name);
        // controls.CTRL carries the menu's choices into the mission scene.
        Assert.Equal(2, controls.CTRL.time_of_day_missions_value);
        Assert.Equal(1, controls.CTRL.sediment_mode_value);
        Assert.Equal(0, PlayerPrefs.GetInt("Mission_Difficulty"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Skip_and_cheat_raise_the_completed_missions()
    {
        Game.Load(Scenes.Menu);
        Game.PressUi("Button_Missions");
        Game.PressUi("Button_Next_Mission");
        // With no completed missions, Next leaves the mission number at 1.
        Assert.Equal("1", T("Text_Mission"));
        // Skip counts the shown mission as complete (MissionComplete 1), which lets Next reach
        // mission 2.
        Game.PressUi("Button_Skip_Mission");
        Game.PressUi("Button_Next_Mission");
        Assert.Equal("2", T("Text_Mission"));
        Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
        // Cheat sets the completed count straight to 20.
        Game.PressUi("Button_Cheat");
        Assert.Equal(20, PlayerPrefs.GetInt("MissionComplete"));
    }

    [Fact]
    public void The_free_play_panel_shows_the_stored_choices_and_the_level_receives_them()
    {
        // Task 0 shows as free_hunt and train 1 as train_diesel; the colour 2 is shown as stored.
        MenuWith(("Freeplay_Task", 0), ("Freeplay_Train", 1), ("Freeplay_Train_Color", 2), ("Difficulty_Train", 1),
            ("Season", 1), ("Freeplay_Time_Of_Day", 1), ("Freeplay_Sediment", 1));
        Game.PressUi("Button_FreePlay");
        Assert.Equal("free_hunt", T("Text_Task"));
        Assert.Equal("train_diesel", T("Text_Train"));
        Assert.Equal("free_play", T("Text_Level"));
        Assert.Equal("2", T("Text_Train_Color"));

        // Prev_Task steps from free_hunt to passenger, Train steps to "train" with power type 0,
        // and Season steps 1 to 2.
        Game.PressUi("Button_Prev_Task");
        Game.PressUi("Button_Train");
        Game.PressUi("Button_Season");
        Game.PressUi("Button_Start_FreePlay");
        PlayerLoop.Run(1f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        Freeplay_link link = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>();
        // Order of the tuple: task, train, power type, colour, difficulty, season, time of day,
        // sediment.
        Assert.Equal(("passenger", "train", 0, 2, 1, 2, 1, 1),
            (link.task, link.train, link.train_power_type, link.train_color_version, link.difficulty, link.season, link.time_of_day, link.sediment));
        // Season 2 gives the level's objects the "_winter" material suffix.
        Assert.Equal("_winter", GameObject.Find("objects").GetComponent<ObjectsGenerator>().Material_sufix);
        Assert.Equal(2, PlayerPrefs.GetInt("Season"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_settings_panel_changes_each_stored_setting()
    {
        Game.Load(Scenes.Menu);
        string[] keys = { "AntiAliasing", "ShadowQuality", "Realistic_Mode", "Simple_Terrain_Shader", "Wagon_Color_Variation", "Post_Process", "Z_Depth_Quality" };
        // Values before any press, so each key can be compared with its own earlier value.
        int[] before = keys.Select(k => PlayerPrefs.GetInt(k)).ToArray();
        Game.PressUi("Button_Settings");
        foreach (string b in new[] { "AntiAliasing", "Shadows", "Realistic_Mode", "Simple_Terrain", "Wagon_Color_Variation", "Post_Process", "Depth_Quality", "FX_Volume", "Music_Volume" })
            Game.PressUi("Button_" + b);
        // From its starting value, one press of the music button gives 0.75.
        Assert.Equal("0.75", T("Text_Music_Volume"));

        Game.PressUi("Button_Back_from_Settings");
        // Leaving the panel stores the settings; each of the seven keys must differ from its value
        // before the presses.
        Assert.All(keys.Select((k, i) => (k, i)), e => Assert.NotEqual(before[e.i], PlayerPrefs.GetInt(e.k)));
        // One press of the FX button leaves the stored FX volume at 0.
        Assert.Equal(0f, PlayerPrefs.GetFloat("FXVolume"));
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("MusicVolume"));
        Assert.NotNull(GameObject.Find("Panel_Menu"));
    }

    [Fact]
    public void On_a_first_start_the_consent_dialog_shows_and_in_the_region_the_start_screens_and_the_terms_question()
    {
        Game.Fresh();
        // Set after Fresh, which clears GAME_REGION, and before Restart, so the menu starts in the
        // region.
        Environment.SetEnvironmentVariable("GAME_REGION", "CN");
        Game.Restart(Scenes.Menu);
        Assert.NotNull(GameObject.Find("Panel_Dialog_GDPR"));
        Assert.NotNull(GameObject.Find("Panel_Chinese"));
        Assert.NotNull(GameObject.Find("Panel_Chinese_Health"));
        Button confirm = GameObject.Find("CQ_Button_2").GetComponent<Button>();
        // The confirm button stays disabled until the agreement toggle is on.
        Assert.False(confirm.interactable);
        GameObject.Find("Toggle_User_Agree_CQ").GetComponent<Toggle>().isOn = true;
        Assert.True(confirm.interactable);
        Game.PressUi("CQ_Button_2");
        Assert.Null(GameObject.Find("Panel_Chinese_Question"));
        Game.PressUi("Button_1_Age");
        Game.PressUi("Button_2_GDPR");
        Assert.Null(GameObject.Find("Panel_Dialog_GDPR"));
        // Twelve game seconds let both start screens close.
        PlayerLoop.Run(12f);
        Assert.Null(GameObject.Find("Panel_Chinese"));
        Assert.Null(GameObject.Find("Panel_Chinese_Health"));

        // quit, and the next start shows none of them
        Game.PressUi("Button_Exit");
        // Same save folder and region, so the stored acceptance decides what shows.
        Game.Restart(Scenes.Menu);
        Assert.Equal(1, PlayerPrefs.GetInt("terms_are_accepted"));
        Assert.Null(GameObject.Find("Panel_Dialog_GDPR"));
        Assert.Null(GameObject.Find("MenuChineseStart"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    static void Escape()
    {
        // Held for one frame and released on the next, so the key is seen as pressed once.
        Input.SetKey(KeyCode.Escape, true);
        PlayerLoop.Frame(0.02f);
        Input.SetKey(KeyCode.Escape, false);
        PlayerLoop.Frame(0.02f);
    }

    [Fact]
    public void The_back_key_closes_the_topmost_menu_panel()
    {
        Game.Load(Scenes.Menu);
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Load");

        // Escape closes only the load panel and leaves the free-play panel under it open.
        Escape();
        Assert.Null(GameObject.Find("Panel_Load"));
        Assert.NotNull(GameObject.Find("Panel_FreePlay_Menu"));
        Escape();
        Assert.Null(GameObject.Find("Panel_FreePlay_Menu"));
        Assert.NotNull(GameObject.Find("Panel_Menu"));

        // the first start's consent dialog closes before the settings panel
        Game.PressUi("Button_Settings");
        // The consent dialog of this first start goes before the settings panel; a second Escape
        // closes the settings.
        Escape();
        Assert.Null(GameObject.Find("Panel_Dialog_GDPR"));
        Assert.NotNull(GameObject.Find("Panel_Settings_Menu"));
        Escape();
        Assert.Null(GameObject.Find("Panel_Settings_Menu"));
        Assert.NotNull(GameObject.Find("Panel_Menu"));
        Assert.False(PlayerLoop.QuitRequested);
        // On the main menu with nothing above it, Escape requests a quit.
        Escape();
        Assert.True(PlayerLoop.QuitRequested);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_Russian_button_turns_the_menu_labels_Russian_and_the_next_start_keeps_it()
    {
        Game.Load(Scenes.Menu);
        Game.PressUi("Button_Settings");
        Assert.Equal("Back", Label("Button_Back_from_Settings"));
        Game.PressUi("Button_Russian");
        Assert.Equal("Назад", Label("Button_Back_from_Settings"));
        Assert.Equal("flag_Russian", GameObject.Find("Image_Flag").GetComponent<Image>().sprite.name);
        Game.PressUi("Button_Back_from_Settings");
        Assert.Equal("Миссии", Label("Button_Missions"));
        // The title sits at 400 in the session where the language was changed.
        Assert.Equal(400f, GameObject.Find("Text_Title").transform.localPosition.y);

        // the next start is Russian from the first frame, the longer title moved
        Game.Restart(Scenes.Menu);
        Assert.Equal("Миссии", Label("Button_Missions"));
        // After a restart in Russian the title sits at 440, 40 higher than at 325.
        Assert.Equal(440f, GameObject.Find("Text_Title").transform.localPosition.y);

        // A language without a dictionary shows English.
        GameObject.Find("LocalizeMain").GetComponent<LocalizeMain>().SetCurrentLanguage("German");
        Assert.Equal("Missions", Label("Button_Missions"));
        Assert.Equal("English", LocalDictionary.CurrentLanguage);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_menu_starts_in_the_language_of_the_system_locale()
    {
        Game.Fresh();
        // A Belarusian locale, with no stored language, starts the menu in Russian.
        Environment.SetEnvironmentVariable("LANG", "be_BY.UTF-8");
        Game.Restart(Scenes.Menu);
        Assert.Equal("Russian", LocalDictionary.CurrentLanguage);
        Assert.Equal("Миссии", Label("Button_Missions"));
    }

    [Fact]
    public void The_menu_canvas_matches_height_on_a_wide_screen()
    {
        Game.Load(Scenes.Menu);
        CanvasScaler scaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
        // At the default 1920 width the canvas matches width (0).
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        try
        {
            Screen.width = 2400;
            PlayerLoop.Frame(0.02f);
            // Widened to 2400, one frame switches the scaler to match height (1).
            Assert.Equal(1f, scaler.matchWidthOrHeight);
        }
        finally
        {
            // Screen.width is engine-wide; restoring it keeps later tests at the default width.
            Screen.width = 1920;
        }
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_scene_loading_from_the_menu_moves_the_progress_bar()
    {
        Game.Load(Scenes.Menu);
        Slider slider = GameObject.Find("Slider_Progress").GetComponent<Slider>();
        // A level would clash with the menu's own objects ("path", "Canvas"): an empty scene.
        SceneManager.Register("loading", () => new GameObject("Loaded"));
        // Loads through the menu's loader so its slider reports the progress.
        GameObject.Find("LoadSceneWithProgress").GetComponent<LoadSceneWithProgress>().LoadScene("loading");
        var seen = new System.Collections.Generic.List<float>();
        for (int i = 0; i < 6; i++)
        {
            PlayerLoop.Frame(0.02f);
            seen.Add(slider.value);
        }
        // At least one frame shows a partial value, and the sixth shows 1 to three decimal places.
        Assert.Contains(seen, v => v > 0f && v < 1f);
        Assert.Equal(1f, seen[seen.Count - 1], 3);
        Assert.NotNull(GameObject.Find("Loaded"));
        // The menu's panel still exists after the empty scene has loaded.
        Assert.NotNull(GameObject.Find("Panel_Menu"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_menu_train_stands_on_its_path_wagon_behind_wagon()
    {
        Game.Load(Scenes.Menu);
        float[] x = new[] { "menu_loco", "menu_coach_1", "menu_coach_2" }.Select(n => GameObject.Find(n).transform.position.x).ToArray();
        // Start point 130 is at x 260: each wagon's front axle 3 m behind the one before's rear
        // (14 m wheelbase, 3 m overhangs, 0.4 m coupling).
        Assert.Equal(257f, x[0], 2);
        // Each car is 20.4 m behind the one before (3 + 14 + 3 + 0.4): 257 − 20.4 = 236.6 and
        // 236.6 − 20.4 = 216.2.
        Assert.Equal(236.6f, x[1], 2);
        Assert.Equal(216.2f, x[2], 2);
        // The last car still lies on z 0.
        Assert.Equal(0f, GameObject.Find("menu_coach_2").transform.position.z, 3);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_menu_train_textures_a_car_that_starts_inactive()
    {
        Game.Fresh();
        // Registered before the scenes load, so the menu train can find the body texture when it
        // starts.
        Resources.Register("textures/trains/parent", new Texture());     // the art of the cars' bodies
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Menu);
        GameObject coach = GameObject.Find("menu_coach_2");
        // Deactivated before the first frame runs the train's Start.
        coach.SetActive(false);                 // as a prefab's car that the train's Start enables
        PlayerLoop.Frame(0.02f);
        Assert.True(coach.activeSelf);
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        coach.GetComponentInChildren<Renderer>().GetPropertyBlock(block);
        // The car received its texture through a property block although it was inactive when the
        // menu loaded.
        Assert.NotNull(block.GetTexture("_MainTex"));
    }
}
