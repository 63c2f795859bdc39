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
}
