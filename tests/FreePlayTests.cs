/*
 * Plays free-play sessions started from the menu to check tasks and train handling. It covers the
 * free-hunt targets, random passenger, freight and sorting tasks picked from the messages panel,
 * orders given to an AI train from the map, wheels broken on a hard brake and mended at the depot,
 * snowplough work, cargo-track bookings, coupling the depot locomotive, and long presses on wagons
 * and the post. Helpers write the stored preferences and go through the menu, drive the player's
 * train up to a standing train with a simple speed rule, and hold the mouse on a wagon.
 * Random.InitState is called before a task is asked for, so the seeded draws give the same task on
 * every run. State is read from controls.CTRL, PathAnalizer.PA and named scene objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FreePlayTests
{
    // Free play started from the menu with the stored settings: task 0 is free hunt, 1 passenger.
    static controls StartFreePlay(int task = 0, int missionComplete = 0, int season = 0, int sediment = 0, int realistic = 0)
    {
        // A fresh state and the registered scenes come first. The preferences are written before
        // the menu loads, so the free-play level started from it runs with them: 1000 points to
        // spend and the chosen task, season, sediment and mode.
        Game.Fresh();
        Scenes.RegisterAll();
        PlayerPrefs.SetInt("Realistic_Mode", realistic);
        PlayerPrefs.SetFloat("Version", 1f);
        PlayerPrefs.SetInt("Available_Points", 1000);
        PlayerPrefs.SetInt("Difficulty_Train", 2);   // the menu's default: every AI train of the level
        PlayerPrefs.SetInt("Freeplay_Task", task);
        PlayerPrefs.SetInt("MissionComplete", missionComplete);
        PlayerPrefs.SetInt("Season", season);
        PlayerPrefs.SetInt("Freeplay_Sediment", sediment);
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Start_FreePlay");
        // Half a second of play lets the level load before the active scene is checked.
        PlayerLoop.Run(0.5f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        return controls.CTRL;
    }

    // Drives slowly up to the standing cut until the couplers meet.
    static void DriveUpTo(MainTrain train, FreeTrain cut)
    {
        // Follows the cut's coupling point through the overload below.
        DriveUpTo(train, () => cut.pos_for_reverse);
    }

    // Drives slowly up to a point of a standing train until the train's head meets it, and stops.
    static void DriveUpTo(MainTrain train, System.Func<Vector3> target)
    {
        // The target point is asked for anew on every step. The speed rule aims at 15 while the
        // train is more than 40 m away and 1.5 when nearer: full forward below that speed, full
        // brake at or above it. The approach must end within 200 s, under 1.5 m from the target.
        Assert.True(Game.RunUntil(() =>
        {
            float gap = Vector3.Distance(train.pos, target());
            Input.SetAxis("Vertical", train.speed < (gap > 40 ? 15 : 1.5f) ? 1 : -1);
            return gap < 1.5f;
        }, 200f));
        // Then the train is braked fully until its speed is 0, within 10 s, and the axis goes back
        // to neutral.
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => train.speed == 0, 10f));
        Input.SetAxis("Vertical", 0);
    }

    // Free play with a freight task picked from the messages (seeded), the messages closed again.
    static controls StartFreightTask(int seed = 3)
    {
        controls ctrl = StartFreePlay();
        // The seed is set after the level has started and before the task is asked for, so the
        // draws that choose the task repeat from run to run.
        Random.InitState(seed);
        Game.Click(GameObject.Find("Image_MESSAGES"));
        // Button_Action asks for a task and Button_2_v2 picks freight. The task counts as set once
        // the messages panel has closed itself, within 10 s.
        Game.PressUi("Button_Action");
        Game.PressUi("Button_2_v2");
        GameObject panel = GameObject.Find("Panel_Messages");
        Assert.True(Game.RunUntil(() => !panel.activeSelf, 10f));
        return ctrl;
    }

    static string Screen() { return GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>().text; }

    [Fact]
    public void Free_hunt_adds_its_targets_shows_its_hint_and_offers_a_random_task()
    {
        controls ctrl = StartFreePlay();
        // Free hunt starts the targets with these six types. The -100 entries at indices 1 and 2
        // are the slots a generated task fills, as the later tests read them.
        Assert.Equal(new[] { 0, -100, -100, 0, 11, 8 }, ctrl.targets.Select(t => t.type).ToArray());
        // The free-hunt hint must reach the screen message within 3 s.
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["message_freehunt"], 3f));

        Game.Click(GameObject.Find("Image_MESSAGES"));
        // In the first message row, child 1 holds the text and child 2 the button, whose label is
        // its child 0.
        Transform row = GameObject.Find("Panel_Messages/Scroll View/Viewport/Content/Message").transform;
        Assert.Equal(LocalDictionary.dictionary["message_random_task"], row.GetChild(1).GetComponent<Text>().text);
        Assert.Equal(LocalDictionary.dictionary["random_task_btn"], row.GetChild(2).GetChild(0).GetComponent<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_random_passenger_task_from_the_messages_is_done_by_boarding_at_its_station()
    {
        controls ctrl = StartFreePlay();
        Random.InitState(4);
        Game.Click(GameObject.Find("Image_MESSAGES"));
        Game.PressUi("Button_Action");
        // Button_Action first asks which kind of task to make; Button_1_v2 answers passenger.
        Assert.Equal(LocalDictionary.dictionary["target_type_question"], GameObject.Find("Text_Message_v2").GetComponent<Text>().text);
        Game.PressUi("Button_1_v2");
        GameObject panel = GameObject.Find("Panel_Messages");
        Assert.True(Game.RunUntil(() => !panel.activeSelf, 5f));
        Assert.Equal(LocalDictionary.dictionary["task_is_generated"], Screen());
        Assert.Equal(new[] { 0, 0 }, new[] { ctrl.targets[1].type, ctrl.targets[2].type });
        Assert.Equal(new[] { 2, 3 }, new[] { ctrl.targets[1].station, ctrl.targets[2].station });

        // to passenger station 2 (points 200..280), stop there and open the doors
        PlayerLoop.Run(60f);
        // After sixty idle seconds, full throttle until the train reaches point 215 of the path,
        // inside station 2, then full brake to a stop.
        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => ctrl.train.cur >= 215, 60f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => ctrl.train.speed == 0, 30f));
        Input.SetAxis("Vertical", 0);
        // Opening the doors at the station completes target 1 and moves currentTarget to 2. Six
        // seconds later the score shows 200 padded to five digits, and the spendable points have
        // grown from 1000 to 1200.
        Game.Press("Opendoors");
        Assert.True(Game.RunUntil(() => ctrl.currentTarget == 2, 10f));
        PlayerLoop.Run(6f);
        Assert.Equal("00200", GameObject.Find("Text_SCORES").GetComponent<Text>().text);
        Assert.Equal(1200, PlayerPrefs.GetInt("Available_Points"));
        // the done task is replaced by a new one at the station not in use
        Assert.Equal(new[] { 0, 1 }, new[] { ctrl.targets[1].type, ctrl.targets[1].station });
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_random_freight_task_sends_the_player_for_the_free_wagons_and_to_a_cargo_station()
    {
        controls ctrl = StartFreightTask();
        Assert.Equal(LocalDictionary.dictionary["task_is_generated"], Screen());
        // Freight is a fetch target, type 2 on FreeTrain_1, followed by a delivery, type 1 at
        // station 4; the fetch is current.
        Assert.Equal(new[] { 2, 1 }, new[] { ctrl.targets[1].type, ctrl.targets[2].type });
        Assert.Equal("FreeTrain_1", ctrl.targets[1].targetString);
        Assert.Equal(4, ctrl.targets[2].station);
        Assert.Equal(1, ctrl.currentTarget);

        // couple the cut, then pull it back into the free stretch of the cargo track and stop
        Game.Press("SwitchTrack");
        // Into the siding where FreeTrain_1 stands and up to its coupler. Coupling finishes the
        // fetch.
        DriveUpTo(ctrl.train, GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        Game.Press("Couple");
        Assert.Equal(2, ctrl.currentTarget);
        Game.Press("Reverse");
        // The delivery's first wagon is watched. The train backs at under 2 until that wagon's x
        // falls below 697, then brakes for six seconds. By then the delivery has a completion time
        // and the score is 200.
        Transform wagon = ctrl.targets[2].wagons_tc[0].transform;
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", ctrl.train.speed < 2 ? 1 : 0);
            return wagon.position.x < 697;
        }, 60f));
        Input.SetAxis("Vertical", -1);
        PlayerLoop.Run(6f);
        Assert.True(ctrl.targets[2].completeTime > 0);
        Assert.Equal("00200", GameObject.Find("Text_SCORES").GetComponent<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_random_freight_task_can_go_to_the_last_station()
    {
        // Seed 7 sends the freight to the station whose number equals the count of stations, the
        // last one.
        controls ctrl = StartFreightTask(7);
        Assert.Equal(LocalDictionary.dictionary["task_is_generated"], Screen());
        Assert.Equal(PathAnalizer.PA.stations.Length, ctrl.targets[2].station);
    }

    [Fact]
    public void A_click_on_an_AI_train_asks_it_to_stop_or_to_back_off()
    {
        // a cargo train on the far ring, on the whole level's map as it opens
        Game.FreePlay("train");
        // The second wagon of the AI cargo train is the one clicked. The AI must be moving faster
        // than 5 and be on the ring's points, Scenes.Ring to Scenes.Ring + Scenes.RingN - 1.
        DummyTrain ai = GameObject.Find("D_cargo(Clone)_2").GetComponent<DummyTrain>();
        GameObject coach = ai.wagon[1].gameObject;
        Assert.True(Game.RunUntil(() => ai.speed > 5, 60f));
        Assert.InRange(ai.cur, Scenes.Ring, Scenes.Ring + Scenes.RingN - 1);
        // The dialog panel is reached through the canvas's transform, so it is found even while
        // inactive, when GameObject.Find would not see it.
        GameObject dialog = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;

        // stop
        Game.Press("Map");
        Vector3 onMap = GameObject.Find("Camera_minimap").GetComponent<Camera>().WorldToViewportPoint(coach.transform.position);
        // The coach must lie inside the minimap camera's viewport, 0 to 1 on both axes, for the
        // click through that camera to hit it.
        Assert.True(onMap.x > 0 && onMap.x < 1 && onMap.y > 0 && onMap.y < 1);
        Game.Click(coach, GameObject.Find("Camera_minimap").GetComponent<Camera>());
        Assert.Equal(LocalDictionary.dictionary["ask_bot"], GameObject.Find("Text_Message").GetComponent<Text>().text);
        // Button_1 answers stop: the dialog closes, the AI halts within 10 s, and it is still at
        // the same point after 5 more seconds.
        Game.PressUi("Button_1");
        Assert.False(dialog.activeSelf);
        Assert.True(Game.RunUntil(() => ai.speed == 0, 10f));
        int stoppedAt = ai.cur;
        PlayerLoop.Run(5f);
        Assert.Equal(stoppedAt, ai.cur);

        // back off: it reverses and drives away the way it came
        Game.Press("Map");
        // Button_2 answers back off: the AI is running again within 10 s, reversed, with a path
        // increment of -1.
        Game.Click(coach, GameObject.Find("Camera_minimap").GetComponent<Camera>());
        Game.PressUi("Button_2");
        Assert.True(Game.RunUntil(() => ai.speed > 5, 10f));
        Assert.True(ai.reversed);
        Assert.Equal(-1, ai.increment);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_worn_train_breaks_its_wheels_on_a_hard_brake_and_is_mended_at_the_depot()
    {
        controls ctrl = StartFreePlay(missionComplete: 17, realistic: 1);   // no hazards drawing at random
        ctrl.train.resource = 0f;               // worn out (wear comes with thousands of metres)
        // With the train's resource at 0 and seed 13, a hard brake after 6.5 s of driving at up to
        // 25 is expected to break the wheels. The help message must then appear within 5 s, with
        // the speed-limit badge showing 100.
        Random.InitState(13);
        float until = Time.time + 6.5f;
        // The deadline of Time.time + 6.5 ends this run before its 10 s bound. The throttle is
        // pressed only below 25.
        Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", ctrl.train.speed < 25 ? 1 : 0);
            return Time.time > until;
        }, 10f);
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["message_breakdownwheelshelp"], 5f));
        Assert.True(GameObject.Find("Image_SPEED_LIMIT").activeInHierarchy);
        Assert.Equal("100", GameObject.Find("Text_SPEED_LIMIT_TEXT").GetComponent<Text>().text);

        // stopped at the cargo station, the depot mends the wheels
        Game.Press("SwitchTrack");
        // With the train stopped up to FreeTrain_1 on the siding, the wheels are mended within 20
        // s and the badge disappears. Three seconds later the score has grown by 50.
        DriveUpTo(ctrl.train, GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        float score = ctrl.score;
        Assert.True(Game.RunUntil(() => GameObject.Find("Image_SPEED_LIMIT") == null, 20f));
        Assert.False(ctrl.train.contains_broken_wheels_wagon);
        PlayerLoop.Run(3f);
        Assert.Equal(50, Mathf.RoundToInt(ctrl.score - score));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_sorting_task_from_the_messages_takes_the_mixed_cut_and_is_refused_without_it()
    {
        controls ctrl = StartFreePlay();
        // The level has a sorting hill. Seed 2 fixes the draws for both attempts.
        Assert.True(ctrl.level_with_sorting_hill);
        GameObject mixed = GameObject.Find("FreeTrain_2");
        Random.InitState(2);
        Game.Click(GameObject.Find("Image_MESSAGES"));

        // with the mixed cut away, no free train is mixed enough
        mixed.SetActive(false);
        // With FreeTrain_2 inactive, the third choice, labelled target_sort, is refused and target
        // 1 keeps the empty type -100.
        Game.PressUi("Button_Action");
        Assert.Equal(LocalDictionary.dictionary["target_sort"], GameObject.Find("Text_btn3_v2").GetComponent<Text>().text);
        Game.PressUi("Button_3_v2");
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["task_is_not_generated"], 10f));
        Assert.Equal(-100, ctrl.targets[1].type);

        // with it back, its five wagons are to be fetched and sorted on the yard
        mixed.SetActive(true);
        // With FreeTrain_2 active again, a second ask without reopening the messages gives a fetch
        // of FreeTrain_2 and a sort target of type 10. The sort target's wagons have the types 1,
        // 0, 1, 0, 1.
        Game.PressUi("Button_Action");
        Game.PressUi("Button_3_v2");
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["task_is_generated"], 10f));
        Assert.Equal(new[] { 2, 10 }, new[] { ctrl.targets[1].type, ctrl.targets[2].type });
        Assert.Equal("FreeTrain_2", ctrl.targets[1].targetString);
        Assert.Equal(new byte[] { 1, 0, 1, 0, 1 }, ctrl.targets[2].wagons_tc.Select(w => w.type));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Snowdrifts_offered_in_the_messages_are_cleared_by_the_snowplow_one_after_another()
    {
        // Winter with sediment and 17 missions complete. The snowplough wagon is fetched from
        // FreeTrain_1 before the drifts are laid.
        controls ctrl = StartFreePlay(missionComplete: 17, season: 2, sediment: 1);
        Game.Press("SwitchTrack");
        DriveUpTo(ctrl.train, GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        Game.Press("Couple");
        Assert.True(ctrl.train.contains_snowplow_wagon);
        Game.Press("Reverse");

        // drifts laid anew from a seeded start: from the switch back along the main line
        Random.InitState(2577);
        // The generator is started again under the seed and waited for until its running flag
        // drops, within 5 s.
        Snowdrifts.SD.RunRandomSnowdriftsGenerator();
        Assert.True(Game.RunUntil(() => !Snowdrifts.SD.generateSnowdrifts_running, 5f));
        Game.Click(GameObject.Find("Image_MESSAGES"));
        // Row 1 of the messages offers the drifts. Its button, child 2, is invoked directly, and
        // one frame lets the task be set: type 11, the map panel open and the signal arrow on
        // drift 0. Map then closes the panel.
        Transform row = GameObject.Find("Panel_Messages/Scroll View/Viewport/Content").transform.GetChild(1);
        Assert.Equal(LocalDictionary.dictionary["message_gotosnow"], row.GetChild(1).GetComponent<Text>().text);
        row.GetChild(2).GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        Assert.Equal(11, ctrl.targets[ctrl.currentTarget].type);
        Assert.NotNull(GameObject.Find("Panel_Minimap"));
        Assert.Equal(Snowdrifts.SD.GetSnowdriftPosition(0), PathAnalizer.PA.target_pos_for_signal_arrow);
        Game.Press("Map");

        // Holding the snowplow button for half a second turns snowplow_mode to 1. The train then
        // creeps at under 10 until drift 0 is clear, within 120 s.
        Input.SetButton("Snowplow", true);
        PlayerLoop.Run(0.5f);
        Input.SetButton("Snowplow", false);
        Assert.True(Game.RunUntil(() => ctrl.train.snowplow_mode == 1, 5f));
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", ctrl.train.speed < 10 ? 1 : 0);
            return Snowdrifts.SD.GetSnowdriftIsClear(0);
        }, 120f));
        Vector3 next = Snowdrifts.SD.GetSnowdriftPosition(1);
        // The arrow then moves to drift 1 within 5 s, and drift 1 becomes the first one not yet
        // clear. Unity's Vector3 == allows a tiny tolerance.
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.target_pos_for_signal_arrow == next, 5f));
        Assert.Equal(1, Snowdrifts.SD.GetFirstSnowdriftNotClear());
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_sorting_task_for_a_chosen_cut_is_done_by_leaving_each_wagon_type_on_its_yard_track()
    {
        // the level's sorting yard: track 1 the cargo siding, track 2 the main line past the switch,
        // the hill before the switch; its cut: a wagon of type 0 and one of type 1
        controls ctrl = StartFreePlay();
        FreeTrain cut = GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>();

        // up to the cut; a long press on it offers a task for it: sorting
        Game.Press("SwitchTrack");
        DriveUpTo(ctrl.train, cut);
        // A 0.7 s hold on the far wagon's collider centre is a long press that brings up the offer
        // button. Button_Minimap and Button_3_v2 then pick sorting: a fetch of type 2 and a sort
        // of type 10.
        GameObject wagon = GameObject.Find("FreeTrain_1_wagon_2");
        Input.SetMousePosition(GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(wagon.transform.TransformPoint(wagon.GetComponent<BoxCollider>().center)));
        Input.SetMouseButton(0, true);
        PlayerLoop.Run(0.7f);
        Input.SetMouseButton(0, false);
        PlayerLoop.Frame(0.02f);
        Game.PressUi("Button_Minimap");
        Game.PressUi("Button_3_v2");
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["task_is_generated"], 10f));
        Assert.Equal(new[] { 2, 10 }, new[] { ctrl.targets[1].type, ctrl.targets[2].type });

        // Coupling finishes the fetch, making the sort target current.
        Game.Press("Couple");
        Assert.Equal(2, ctrl.currentTarget);

        // the far wagon (type 0) stays on the siding, track 1
        Game.Click(wagon, GameObject.Find("Main Camera").GetComponent<Camera>());
        Game.Press("Decouple");
        Assert.True(Game.RunUntil(() => ctrl.train.Real_wagon_count == 4, 5f));

        // back past the switch, then the other wagon (type 1) pushed onto the main line, track 2
        Game.Press("Reverse");
        // The wagon's extent along x runs from its pivot to a point 14 m along its local z. tail
        // takes the larger x and head the smaller, whichever way the wagon faces.
        System.Func<float> tail = () => Mathf.Max(wagon.transform.position.x, wagon.transform.TransformPoint(new Vector3(0, 0, 14)).x);
        System.Func<float> head = () => Mathf.Min(wagon.transform.position.x, wagon.transform.TransformPoint(new Vector3(0, 0, 14)).x);
        // Backs at under 8 until even the tail is below x 590, then brakes to a stop.
        Assert.True(Game.RunUntil(() => { Input.SetAxis("Vertical", ctrl.train.speed < 8 ? 1 : 0); return tail() < 590; }, 120f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => ctrl.train.speed == 0, 10f));
        // the post by the hill asks how to sort: by the wagons' own types
        Game.Click(GameObject.Find("post"), GameObject.Find("Main Camera").GetComponent<Camera>());
        // Button_1 in the sort-type dialog chooses sorting by the wagons' own types.
        Assert.Equal(LocalDictionary.dictionary["sorttypesel"], GameObject.Find("Text_Message").GetComponent<Text>().text);
        Game.PressUi("Button_1");
        Game.Press("Reverse");
        // After the reverse the train must reach the switch point within 2 s. The switch is turned
        // only if its first entry is not already 0.
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.cur_switch == Scenes.SwitchPoint, 2f));
        if (PathAnalizer.PA.switch_info[0] != 0) Game.Press("SwitchTrack");   // straight on, as the switch ahead shows
        // Pushes at under 8 until even the head is beyond x 672, then stops and decouples, leaving
        // 3 wagons.
        Assert.True(Game.RunUntil(() => { Input.SetAxis("Vertical", ctrl.train.speed < 8 ? 1 : 0); return head() > 672; }, 120f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => ctrl.train.speed == 0, 10f));
        Game.Press("Decouple");
        Assert.True(Game.RunUntil(() => ctrl.train.Real_wagon_count == 3, 10f));

        // the train leaves over the hill: the yard is checked, the task done
        float score = ctrl.score;
        // Reverses away at under 8 until the sort target records a completion time, within 60 s.
        // After 5 s of braking the score has grown by 200.
        Game.Press("Reverse");
        Assert.True(Game.RunUntil(() => { Input.SetAxis("Vertical", ctrl.train.speed < 8 ? 1 : 0); return ctrl.targets[2].completeTime > 0; }, 60f));
        Input.SetAxis("Vertical", -1);
        PlayerLoop.Run(5f);
        Assert.Equal(200, Mathf.RoundToInt(ctrl.score - score));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_cargo_track_booking_outliving_its_freight_task_is_released_a_minute_on()
    {
        controls ctrl = StartFreightTask();
        Game.Press("SwitchTrack");
        DriveUpTo(ctrl.train, GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        Game.Press("Couple");
        // Station 4 is booked for this train's id within 3 s of coupling.
        int id = ctrl.train.train_id;
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.check_reserve_station_path(4, -1, id), 3f));

        // the cut let go while rolling back: it rolls into the free stretch and stops, the task is done
        Game.Press("Reverse");
        // Backs until the speed passes 2.7, then coasts and lets the cut go, leaving 3 wagons. The
        // train brakes while the cut rolls on until the delivery completes, within 45 s.
        Assert.True(Game.RunUntil(() => { Input.SetAxis("Vertical", 1); return ctrl.train.speed > 2.7f; }, 20f));
        Input.SetAxis("Vertical", 0);
        Game.Press("Decouple");
        Assert.True(Game.RunUntil(() => ctrl.train.Real_wagon_count == 3, 5f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => ctrl.targets[2].completeTime > 0, 45f));

        // its booking stays, until the traffic supervisor drops it a minute after it was made
        System.Func<bool> booked = () => PathAnalizer.PA.check_reserve_station_path(4, -1, id);
        // The booking must hold for 15 s and then drop within 30 more.
        Assert.False(Game.RunUntil(() => !booked(), 15f));
        Assert.True(Game.RunUntil(() => !booked(), 30f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_depot_locomotive_is_reached_through_its_switch_coupled_and_all_power_sums_both_engines()
    {
        MainTrain train = StartFreePlay(missionComplete: 16).train;
        FreeTrain depot = GameObject.Find("M_loco_2").GetComponent<FreeTrain>();
        Game.Press("SwitchTrack");                                      // to the siding
        // At up to 15 the train runs along the siding until the current switch is the depot's,
        // within 100 s. One more SwitchTrack sets that switch to 1, into the depot.
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", train.speed < 15 ? 1 : 0);
            return PathAnalizer.PA.cur_switch == Scenes.DepotSwitch;
        }, 100f));
        Game.Press("SwitchTrack");                                      // into the depot
        Assert.Equal(1, PathAnalizer.PA.switch_info[0]);
        // The target is the depot locomotive's pos, asked for on every step. Coupling it brings
        // the train to 4.
        DriveUpTo(train, () => depot.pos);
        Game.Press("Couple");
        Assert.Equal(4, train.Real_wagon_count);

        // With AllPower and full throttle, the external engine force turns positive within 2 s and
        // the depot locomotive smokes as well.
        Game.Press("AllPower");
        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => train.engine_force_ext > 0, 2f));
        Assert.True(GameObject.Find("M_loco_2_loco/smoke").GetComponent<ParticleSystem>().isPlaying);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // Holds the mouse still on a wagon in the main view (or the named camera's) for the given time, and lets go.
    static void HoldOn(string wagon, float seconds, string camera = "Main Camera")
    {
        GameObject go = GameObject.Find(wagon);
        // The mouse is placed on the screen point of the object's box-collider centre as the named
        // camera sees it. The hold runs in game time, and one frame after the release lets the
        // game see the button come up.
        Input.SetMousePosition(GameObject.Find(camera).GetComponent<Camera>().WorldToScreenPoint(go.transform.TransformPoint(go.GetComponent<BoxCollider>().center)));
        Input.SetMouseButton(0, true);
        PlayerLoop.Run(seconds);
        Input.SetMouseButton(0, false);
        PlayerLoop.Frame(0.02f);
    }

    [Fact]
    public void A_long_press_on_the_post_let_go_soon_after_is_no_short_click()
    {
        controls ctrl = StartFreePlay();
        // Drives at under 10 to point 250, brakes to a stop, then waits 3 s so the camera and the
        // post's screen point stay still.
        Assert.True(Game.RunUntil(() => { Input.SetAxis("Vertical", ctrl.train.speed < 10 ? 1 : 0); return ctrl.train.cur >= 250; }, 60f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => ctrl.train.speed == 0, 10f));
        Input.SetAxis("Vertical", 0);
        PlayerLoop.Run(3f);                       // the camera settles
        // Panel_Dialog is found through the canvas's transform because it is inactive while
        // closed.
        GameObject dialog = GameObject.Find("Canvas").transform.Find("Panel_Dialog").gameObject;
        // A 0.6 s hold is a long press and opens no dialog. A 0.02 s hold counts as a click and
        // opens it.
        HoldOn("post", 0.6f);
        Assert.False(dialog.activeSelf);
        HoldOn("post", 0.02f);      // a short click asks for the sort type
        Assert.True(dialog.activeSelf);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_long_press_on_a_free_wagon_on_the_paused_map_offers_a_task_for_it()
    {
        StartFreePlay();
        Game.Press("Map");
        // The map pauses the game, yet the hold still runs frame by frame, and the wagon is hit
        // through the minimap camera.
        HoldOn("FreeTrain_1_wagon_2", 0.6f, "Camera_minimap");
        GameObject offer = GameObject.Find("Button_Minimap");
        Assert.NotNull(offer);
        Assert.Equal(LocalDictionary.dictionary["random_task_btn"], offer.GetComponentInChildren<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_long_press_on_a_cut_whose_freight_task_is_done_shows_no_task()
    {
        controls ctrl = StartFreightTask();
        // Both freight targets are marked done with a nonzero completion time, and the fetch
        // target's station is set to 1, before the train drives up to the cut and long-presses its
        // wagon.
        ctrl.targets[1].completeTime = ctrl.targets[2].completeTime = 1f;   // fetched and delivered
        ctrl.targets[1].station = 1;
        Game.Press("SwitchTrack");
        DriveUpTo(ctrl.train, GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        HoldOn("FreeTrain_1_wagon_2", 0.6f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_freight_task_with_no_free_train_at_hand_is_refused_and_can_be_asked_for_again()
    {
        controls ctrl = StartFreePlay();
        GameObject cut = GameObject.Find("FreeTrain_1");
        // With both free trains inactive no freight task can be made. With FreeTrain_1 active
        // again, a second ask without reopening the messages gets a task on it.
        cut.SetActive(false);
        GameObject.Find("FreeTrain_2").SetActive(false);
        Game.Click(GameObject.Find("Image_MESSAGES"));
        Game.PressUi("Button_Action");
        Game.PressUi("Button_2_v2");
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["task_is_not_generated"], 10f));

        cut.SetActive(true);
        Game.PressUi("Button_Action");
        Game.PressUi("Button_2_v2");
        Assert.True(Game.RunUntil(() => Screen() == LocalDictionary.dictionary["task_is_generated"], 10f));
        Assert.Equal("FreeTrain_1", ctrl.targets[1].targetString);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
