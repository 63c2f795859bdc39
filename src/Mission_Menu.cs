using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The mission panel of the main menu ("Panel_Mission_Menu"): the mission to play (up to the one
/// after the last completed), the missions' time of day, sediment and difficulty, skip and cheat,
/// and Start. It shows the current choice each time it opens. Back stores the choice and returns to
/// the main menu panel.
/// </summary>
public class Mission_Menu : MonoBehaviour
{
    public MenuPlayerPrefs prefs;
    public Text mission_text;
    public Text time_of_day_text;
    public Text sediment_text;
    public Text difficulty_text;

    void OnEnable()
    {
        Panel_Menu.update_locale(gameObject);
        show();
    }

    /// <summary>
    /// The build's mission scenes in build order (the scenes MenuPlayerPrefs counts): mission
    /// number n is the n-th of them.
    /// </summary>
    public static List<string> mission_scenes()
    {
        List<string> scenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string path = SceneUtility.GetScenePathByBuildIndex(i);
            if (path.Contains("mission_"))
                scenes.Add(Path.GetFileNameWithoutExtension(path));
        }
        return scenes;
    }

    public void next_mission()
    {
        prefs.mission_value++;
        show();
    }

    public void previous_mission()
    {
        prefs.mission_value--;
        show();
    }

    public void next_time_of_day()
    {
        prefs.time_of_day_missions_value++;
        show();
    }

    public void next_sediment()
    {
        prefs.sediment_missions_value++;
        show();
    }

    public void next_difficulty()
    {
        prefs.mission_difficulty_value++;
        show();
    }

    public void skip_mission()
    {
        prefs.SaveSkipMission();
        show();
    }

    public void cheat()
    {
        prefs.SaveCheat();
        show();
    }

    public void start_mission()
    {
        show();
        prefs.SaveMissionPrefs();
        SceneManager.LoadScene(mission_scenes()[prefs.mission_value - 1]);
    }

    // Keeps each value in its range (time of day 0-3, 3 a random one; sediment off/on;
    // difficulty 0-2), the mission at most the one after the last completed, and shows them.
    void show()
    {
        prefs.mission_value = Mathf.Clamp(prefs.mission_value, 1, Mathf.Max(1, Mathf.Min(prefs.mission_complete_value + 1, prefs.mission_number_value)));
        prefs.time_of_day_missions_value = (int)Mathf.Repeat(prefs.time_of_day_missions_value, 4);
        prefs.sediment_missions_value = (int)Mathf.Repeat(prefs.sediment_missions_value, 2);
        prefs.mission_difficulty_value = (int)Mathf.Repeat(prefs.mission_difficulty_value, 3);
        mission_text.text = prefs.mission_value.ToString();
        time_of_day_text.text = prefs.time_of_day_missions_value.ToString();
        sediment_text.text = prefs.sediment_missions_value.ToString();
        difficulty_text.text = prefs.mission_difficulty_value.ToString();
    }

    public void Escape()
    {
        prefs.SaveMissionPrefs();
        gameObject.SetActive(false);
        GameObject.Find("Canvas").transform.Find("Panel_Menu").gameObject.SetActive(true);
    }
}
