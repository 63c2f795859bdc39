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
        Game.Fresh();
        SceneManager.Register("main_menu", () => { });
        SceneManager.Register("mission_1", () => { });
        SceneManager.Register("mission_2", () => { });
        SceneManager.Register("freeplay_1", () => { });
        var prefs = new GameObject("MenuPlayerPrefs").AddComponent<MenuPlayerPrefs>();
        Assert.Equal(0, PlayerPrefs.GetInt("Available_Points"));
        Assert.Equal(2, prefs.shadowquality_value);
        Assert.Equal(1, prefs.mission_value);
        Assert.Equal(2, prefs.mission_number_value);
        Assert.False(Debug.unityLogger.logEnabled);

        // An older install: an old version, progress and no points key.
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetFloat("Version", 0.5f);
        PlayerPrefs.SetInt("MissionComplete", 3);
        var upgraded = new GameObject("MenuPlayerPrefs").AddComponent<MenuPlayerPrefs>();
        Assert.Equal(0.824f, PlayerPrefs.GetFloat("Version"));
        Assert.Equal(5000, upgraded.available_points_value);
        Assert.Equal(3, upgraded.mission_complete_value);
    }

    [Fact]
    public void The_dictionary_falls_back_to_English()
    {
        Game.Fresh();
        LocalDictionary.CurrentLanguage = "NoSuchLanguage";
        Assert.Equal("English", LocalDictionary.CurrentLanguage);
        Assert.Equal("OK", LocalDictionary.dictionary["okay"]);
    }

    [Fact]
    public void Regional_start_screens_show_only_when_the_ad_service_says_so()
    {
        Game.Fresh();
        var adv = new GameObject("Adv").AddComponent<Advertisment>();
        var start = new GameObject("Start");
        var first = Game.Child(start, "Panel_Chinese", typeof(CanvasGroup));
        var health = Game.Child(start, "Panel_Chinese_Health", typeof(CanvasGroup));
        var question = Game.Child(start, "Panel_Chinese_Question");
        var dialog = Game.Child(question, "Image_DIALOG_Chinese");
        var toggle = Game.Child(dialog, "Toggle_User_Agree_CQ", typeof(Toggle)).GetComponent<Toggle>();
        var confirm = Game.Child(dialog, "CQ_Button_2", typeof(Button)).GetComponent<Button>();
        foreach (var panel in new[] { first, health, question }) panel.SetActive(false);
        adv.Is_Chinese = true;
        adv.first_start = true;
        start.AddComponent<MenuChineseStart>();
        PlayerLoop.Frame(0.02f);
        Assert.True(first.activeSelf && health.activeSelf && question.activeSelf);

        toggle.isOn = true;
        Assert.True(confirm.interactable);
        toggle.isOn = false;
        Assert.False(confirm.interactable);
        start.GetComponent<MenuChineseStart>().AcceptTerms();
        Assert.Equal(1, PlayerPrefs.GetInt("terms_are_accepted"));

        PlayerLoop.Run(12f);
        Assert.False(first.activeSelf);
        Assert.False(health.activeSelf);

        adv.Is_Chinese = false;
        var other = new GameObject("Start");
        other.AddComponent<MenuChineseStart>();
        PlayerLoop.Frame(0.02f);
        Assert.False(other.activeSelf);
    }

    static void Escape()
    {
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

        Escape();
        Assert.Null(GameObject.Find("Panel_Load"));
        Assert.NotNull(GameObject.Find("Panel_FreePlay_Menu"));
        Escape();
        Assert.Null(GameObject.Find("Panel_FreePlay_Menu"));
        Assert.NotNull(GameObject.Find("Panel_Menu"));

        Game.PressUi("Button_Settings");
        Escape();
        Assert.Null(GameObject.Find("Panel_Settings_Menu"));
        Assert.NotNull(GameObject.Find("Panel_Menu"));
        Assert.False(PlayerLoop.QuitRequested);
        Escape();
        Assert.True(PlayerLoop.QuitRequested);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Choosing_a_language_changes_the_texts_and_is_remembered()
    {
        Game.Load(Scenes.Menu);
        Resources.Register("Russian/dictionary", new TextAsset("okay=Хорошо\rload=Загрузить"));
        Game.PressUi("Button_Settings");
        Text label = Game.Child(GameObject.Find("Panel_Settings_Menu"), "Text_OK", typeof(Text)).GetComponent<Text>();
        label.gameObject.AddComponent<LocalizeText>().key = "okay";
        PlayerLoop.Frame(0.02f);
        Assert.Equal("OK", label.text);

        Game.PressUi("Button_Russian");
        Assert.Equal("Хорошо", label.text);
        Assert.Equal("Загрузить", LocalDictionary.dictionary["load"]);
        Assert.Equal("Russian", PlayerPrefs.GetString("Language"));

        // A language without a dictionary shows English.
        GameObject.Find("LocalizeMain").GetComponent<LocalizeMain>().SetCurrentLanguage("German");
        Assert.Equal("OK", label.text);
        Assert.Equal("Load", LocalDictionary.dictionary["load"]);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_menu_canvas_matches_height_on_a_wide_screen()
    {
        Game.Load(Scenes.Menu);
        CanvasScaler scaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        try
        {
            Screen.width = 2400;
            PlayerLoop.Frame(0.02f);
            Assert.Equal(1f, scaler.matchWidthOrHeight);
        }
        finally
        {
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
        GameObject.Find("LoadSceneWithProgress").GetComponent<LoadSceneWithProgress>().LoadScene("loading");
        var seen = new System.Collections.Generic.List<float>();
        for (int i = 0; i < 6; i++)
        {
            PlayerLoop.Frame(0.02f);
            seen.Add(slider.value);
        }
        Assert.Contains(seen, v => v > 0f && v < 1f);
        Assert.Equal(1f, seen[seen.Count - 1], 3);
        Assert.NotNull(GameObject.Find("Loaded"));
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
        Assert.Equal(236.6f, x[1], 2);
        Assert.Equal(216.2f, x[2], 2);
        Assert.Equal(0f, GameObject.Find("menu_coach_2").transform.position.z, 3);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
