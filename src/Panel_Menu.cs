using UnityEngine;

/// <summary>
/// The first panel of the main menu ("Panel_Menu"). Back here leaves the game. When the menu
/// is reached through "next mission", it opens the mission panel on the mission after the one
/// just finished. Each menu panel shows its labels in the current language when it opens.
/// </summary>
public class Panel_Menu : MonoBehaviour
{
    void OnEnable()
    {
        update_locale(gameObject);
    }

    /// <summary>
    /// The language may have changed while the panel was closed: its labels read their keys again.
    /// </summary>
    public static void update_locale(GameObject panel)
    {
        foreach (LocalizeText text in panel.GetComponentsInChildren<LocalizeText>())
            text.UpdateLocale();
    }

    void Start()
    {
        // A level left through its pause menu leaves time stopped and sound paused.
        Time.timeScale = 1.0F;
        AudioListener.pause = false;
        // The finished mission's "return_in_menu_link" was kept alive into this scene.
        GameObject link = GameObject.Find("return_in_menu_link");
        if (link == null)
            return;
        string scene_name = link.GetComponent<return_in_menu>().scene_name;
        Destroy(link);
        // the finished mission's number: its place among the build's mission scenes
        int finished = Mission_Menu.mission_scenes().IndexOf(scene_name) + 1;
        if (finished == 0)
            return;
        MenuPlayerPrefs[] prefs = FindObjectsOfType<MenuPlayerPrefs>();
        if (prefs.Length > 0)
        {
            prefs[0].mission_value = Mathf.Min(finished + 1, Mathf.Max(prefs[0].mission_number_value, 1));
            prefs[0].SaveMissionPrefs();
        }
        GameObject.Find("Canvas").transform.Find("Panel_Mission_Menu").gameObject.SetActive(true);
        gameObject.SetActive(false);
    }

    public void Escape()
    {
        Application.Quit();
    }
}
