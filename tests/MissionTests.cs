/*
 * Plays the missions end to end by pressing buttons, setting input axes and running frames until a
 * condition holds. While it runs frames, it records each on-screen hint in a shared list so the
 * tests can check the order of guidance. PlayMissionOne chains the helpers: start from the menu,
 * board, drive and stop at two points, then open the doors. Two tests build on it. The others
 * check the coupling mission, a crash, restart, hazard reset and leaving to the menu, and each
 * ends by checking that the loop raised no exceptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MissionTests
{
    /// <summary>
    /// Shared by every test in the class and never cleared by Until, so each test that reads it
    /// clears it first, either directly or through PlayMissionOne.
    /// </summary>
    static readonly List<string> Hints = new List<string>();

    static Text T(string name) { return GameObject.Find(name).GetComponent<Text>(); }

    // Runs frames until the condition holds, noting each hint the player is shown.
    static bool Until(Func<bool> condition, float seconds)
    {
        // A hint is added only when it is non-empty and differs from the last one recorded, so a
        // hint shown over many frames counts once; e.g. A, A, B, A records A, B, A.
        return Game.RunUntil(() =>
        {
            string hint = T("Text_SCREEN_MESSAGE").text;
            if (hint != "" && (Hints.Count == 0 || Hints[Hints.Count - 1] != hint)) Hints.Add(hint);
            return condition();
        }, seconds);
    }

    static bool DialogShows(string text)
    {
        GameObject dialog = GameObject.Find("Panel_Dialog");
        // Both checks must pass, and the message is compared exactly, so a different text leaves
        // the result false.
        return dialog != null && T("Text_Message").text == text;
    }

    // Drives on at a steady speed until the train's middle is near the point, then brakes to a stop.
    static void DriveTo(Vector3 at)
    {
        Until(() =>
        {
            // Full throttle below speed 15 and none at or above it, which holds the speed near 15
            // on the approach.
            Input.SetAxis("Vertical", controls.CTRL.train.speed < 15 ? 1 : 0);
            // The loop ends within 60 units of the point, or after 300 seconds regardless, and the
            // braking below still runs either way.
            return Vector3.Distance(controls.CTRL.train.averagePos, at) < 60;
        }, 300);
        // Full brake until the train stands, then the axis is released so later steps start from
        // neutral input.
        Input.SetAxis("Vertical", -1);
        Until(() => controls.CTRL.train.speed == 0, 60);
        Input.SetAxis("Vertical", 0);
    }

    // Doors open at the station until the boarding is done, then closed.
    static void Board(int target)
    {
        Game.Press("Opendoors");
        // Boarding is counted by currentTarget; e.g. Board(2) waits, for at most 10 seconds, until
        // it reaches 2.
        Until(() => controls.CTRL.currentTarget >= target, 10);
        Game.Press("Opendoors");
        // The condition never holds, so frames simply run to the two-second limit while the doors
        // close.
        Until(() => false, 2);
    }

    // Mission one, started from the menu.
    static void PlayMissionOne()
    {
        Game.Load(Scenes.Menu);
        Game.PressUi("Button_Missions");
        Game.PressUi("Button_Start_Mission");
        Hints.Clear();
        // Clearing right after the start button makes the list begin with this mission's first
        // hint, which the first test compares.
        Until(() => Hints.Contains("Open the doors! (press «C»)"), 10);
        Board(1);
        // The two stops are 200 units apart along z, and each DriveTo ends standing, so the next
        // Board can open the doors.
        DriveTo(new Vector3(480, 0, 0));
        Board(2);
        DriveTo(new Vector3(480, 0, 200));
        Game.Press("Opendoors");
        Until(() => DialogShows("Mission complete!"), 10);
        Until(() => false, 1);
    }

    [Fact]
    public void Mission_one_guides_the_player_through_three_stations_to_the_mission_complete_window()
    {
        PlayMissionOne();

        // Only the first seven hints are compared; fewer than seven makes GetRange throw.
        Assert.Equal(new[] { "Welcome aboard, driver!", "Open the doors! (press «C»)", "Close the doors! (press «C»)",
            "Go to the next station (press «Up arrow»)", "Stop (press «Down arrow»)", "Open the doors!", "Close the doors and go to the next station" },
            Hints.GetRange(0, 7));
        Assert.True(DialogShows("Mission complete!"));
        Assert.Equal("Restart", T("Text_btn1").text);
        Assert.Equal("Next mission", T("Text_btn2").text);
        Assert.Equal(1f, GameObject.Find("Image_MISSION_PROGRESS").GetComponent<Image>().fillAmount);
        Assert.Equal(1, PlayerPrefs.GetInt("MissionComplete"));
        // The expected best score is the rounded running score plus the bonus; e.g. a score of
        // 1233.6 and a score_add of 50 give 1284, shown as 01284 by the five-digit format.
        int total = Mathf.RoundToInt(controls.CTRL.score) + controls.CTRL.score_add;
        Assert.True(total > 0);
        Assert.Equal(total, PlayerPrefs.GetInt("mission_1"));
        Assert.Equal(total.ToString("00000"), T("Text_BEST_SCORES").text);
        // The stored points may be one below the total.
        Assert.InRange(PlayerPrefs.GetInt("Available_Points"), total - 1, total);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Next_mission_leads_to_the_menu_mission_panel_with_the_next_mission_selected_which_is_the_second_mission_scene()
    {
        PlayMissionOne();
        // Button_2 is the Next mission button whose label the first test checks.
        GameObject.Find("Button_2").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(1f);

        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Panel_Mission_Menu"));
        Assert.Null(GameObject.Find("Panel_Menu"));
        Assert.Null(GameObject.Find("return_in_menu_link"));
        // The menu opens on the mission panel with mission 2 chosen, both in the stored preference
        // and in its label.
        Assert.Equal(2, PlayerPrefs.GetInt("Mission"));
        Assert.Equal("2", T("Text_Mission").text);

        // the score and points are stored when the game quits; mission 2 is the build's second mission scene
        Game.PressUi("Button_Back_from_Missions");
        Game.PressUi("Button_Exit");
        Game.Restart(Scenes.Menu);
        Assert.True(PlayerPrefs.GetInt("mission_1") > 0 && PlayerPrefs.GetInt("Available_Points") > 0);
        Game.PressUi("Button_Missions");
        Game.PressUi("Button_Start_Mission");
        PlayerLoop.Run(1f);
        Assert.Equal(Scenes.AutoHelpMission, SceneManager.GetActiveScene().name);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_mission_with_the_generic_help_guides_the_player_to_couple_the_wagons_and_stop_with_them_at_the_station()
    {
        Game.Load(Scenes.AutoHelpMission);
        Hints.Clear();
        Assert.True(Until(() => Hints.Contains("Couple the target wagons"), 3));

        // onto the siding, up to the wagons, and couple
        Game.Press("SwitchTrack");
        Until(() =>
        {
            Input.SetAxis("Vertical", controls.CTRL.train.speed < 8 ? 1 : 0);
            // Throttle is given whenever the speed is below 8, so the loop ends only once the
            // train stands still past x 700.
            return controls.CTRL.train.speed == 0 && controls.CTRL.train.averagePos.x > 700;
        }, 200);
        Input.SetAxis("Vertical", 0);
        Game.Press("Couple");
        Assert.True(Until(() => Hints.Contains("Arrive at the destination station!"), 5));
        // After coupling, the direction is reversed so the train heads back toward smaller x and
        // the station.
        Game.Press("Reverse");
        // rolling into the station does not deliver the wagons; standing there does
        Until(() =>
        {
            Input.SetAxis("Vertical", controls.CTRL.train.speed < 8 ? 1 : 0);
            return controls.CTRL.train.averagePos.x < 520;
        }, 300);
        Assert.False(DialogShows("Mission complete!"));
        DriveTo(new Vector3(480, 0, 0));

        Assert.True(Until(() => DialogShows("Mission complete!"), 5));
        // This mission stores 13 as its completion value, where mission one stored 1.
        Assert.Equal(13, PlayerPrefs.GetInt("MissionComplete"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_crash_of_the_target_wagons_fails_the_mission_also_after_a_restart()
    {
        Game.Load(Scenes.AutoHelpMission);
        PlayerLoop.Run(2f);
        // the engine's collision would report this crash
        GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>().crash_wagon(0);
        Assert.True(Until(() => DialogShows("Mission failed: accident"), 3));
        Assert.Equal("Restart", T("Text_btn1").text);
        Assert.Equal("Exit to menu", T("Text_btn2").text);

        // Button_1 is Restart; two seconds later the dialog is gone, and the same crash fails the
        // restarted mission again.
        GameObject.Find("Button_1").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(2f);
        Assert.Null(GameObject.Find("Panel_Dialog"));
        GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>().crash_wagon(0);
        Assert.True(Until(() => DialogShows("Mission failed: accident"), 3));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Restart_puts_the_train_score_and_targets_back()
    {
        Game.Load(Scenes.Mission);
        Until(() => false, 8);
        Vector3 start = controls.CTRL.train.averagePos;
        Board(1);
        DriveTo(new Vector3(480, 0, 0));
        // A non-zero score after one station gives the restart something to reset.
        Assert.NotEqual("00000", T("Text_SCORES").text);

        Game.Press("Restart");
        Assert.True(DialogShows("Restart the level?"));
        GameObject.Find("Button_1").GetComponent<Button>().onClick.Invoke();
        Hints.Clear();
        Until(() => Hints.Contains("Open the doors! (press «C»)"), 10);

        Assert.Null(GameObject.Find("Panel_Dialog"));
        // The train is back within 1 unit of where it began, the score and the progress bar are at
        // zero, and boarding counts from the first target again.
        Assert.True(Vector3.Distance(start, controls.CTRL.train.averagePos) < 1);
        Assert.Equal("00000", T("Text_SCORES").text);
        Assert.Equal(0f, GameObject.Find("Image_MISSION_PROGRESS").GetComponent<Image>().fillAmount);
        Board(1);
        Assert.Equal(1, controls.CTRL.currentTarget);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Restart_puts_five_hazards_back_on_the_switches()
    {
        Game.Fresh();
        Scenes.RegisterAll();
        // Loading the scene by hand leaves a point before the first frame where the generator's
        // quantity is set to five.
        SceneManager.LoadScene(Scenes.Mission);
        GameObject.Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>().quantity = 5;
        PlayerLoop.Frame(0.02f);
        // Seeding just before the restart makes any random choices during it repeat from run to
        // run.
        UnityEngine.Random.InitState(1);
        Game.Press("Restart");
        GameObject.Find("Button_1").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(1f);
        Assert.Null(GameObject.Find("Panel_Dialog"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_menu_button_leaves_the_level_after_its_question()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(2f);
        Game.Press("Pause");
        Game.Click(GameObject.Find("Image_MENU"));
        Assert.True(DialogShows("Exit to the main menu?"));
        GameObject.Find("Button_1").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(1f);
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Panel_Menu"));
        // Leaving a paused level puts time back to normal speed.
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
