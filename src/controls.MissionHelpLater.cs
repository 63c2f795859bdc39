/*
 * Coroutines that walk the player through missions 12 to 20 with on-screen prompts, plus two
 * helper coroutines. Each mission coroutine shows a localized message, then polls game state until
 * the player has done the step. The polled state includes train speed and position,
 * `currentTarget`, crane and snowplow modes, signal sprites and arrow distance. Several missions
 * set fuel or a time limit only when `first_play` is true and clear that flag. Most missions hand
 * control to `mission_auto_help`, and some stop and restart it around scripted events such as a
 * forced breakdown or a reorder of the targets.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Recovery tutorial. A dummy train is pushed, and the player couples up, drives to it and
    /// stops with it on screen. The player then uses the crane to clear the wagon, couples the
    /// target wagons and drops them at the repair place. The coroutine waits for `currentTarget` to
    /// reach 1, 3, 4 and 5, and `currentTarget` is advanced outside this method.
    /// </summary>
    IEnumerator mission_12_help()
    {
        StartCoroutine("horn_help");
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        dummytrain = GameObject.Find("D_dr1_v6_s2").GetComponent<DummyTrain>();
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"]);
        yield return check_period;
        // Sets the first dummy wagon's velocity to 60 along the unit vector from `wagon_pos[0]`
        // toward `wagon_pos_2[0]`. If the two points coincide, `Vector3.Normalize` gives zero and
        // the wagon gets no push.
        dummytrain.wagon[0].velocity = Vector3.Normalize(dummytrain.wagon_pos_2[0] - dummytrain.wagon_pos[0]) * 60;
        yield return new WaitForSeconds(5f);
        // `dereserve` is called only after the pushed wagon has had 5 seconds to move.
        dummytrain.dereserve();
        while (currentTarget < 1) yield return check_period;
        if (train.reversed)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4);
            StartCoroutine(Highlight_Button("reverse"));
            while (train.reversed)
                yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotoaccident"], 0, 4f);
        // The distance check below begins only 15 seconds after the "go to accident" message.
        yield return new WaitForSeconds(15f);
        while (Vector3.Distance(dummytrain.wagon_pos[0], train.wagon_pos[0]) > 300) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopnearaccident"], 0, 4f);
        while (train.speed > 0.1f) yield return check_period;
        // The loop ends once the train is below speed 0.1 and at least one dummy wagon position is
        // on screen. It checks one wagon per frame, yielding null after each wagon that is off
        // screen. At exactly 0.1 the wait above has ended but this branch skips the check, so the
        // loop keeps polling until the speed drops further.
        bool position_is_good = false;
        while (!position_is_good)
        {
            if (train.speed < 0.1f)
            {
                for (int i = 0; i < dummytrain.Real_wagon_count; i++)
                {
                    if (is_position_on_screen(dummytrain.wagon_pos[i]))
                    {
                        position_is_good = true;
                        break;
                    }
                    yield return null;
                }
            }
            yield return check_period;
        }

        // The suffix reads as the localized "press" word followed by the key name in guillemets,
        // for example " (press «W»)". It is rebuilt before each prompt that names a key.
        string str = "";
        str = " (" + LocalDictionary.dictionary["message_press"] + " «W»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatecrane"] + str, 0, 4f);
        StartCoroutine(Highlight_Button("crane"));
        while (repair_mode <= 0.999f) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickanywagon"], 0, 5);
        while (dummytrain.wagon_tc[0].collided) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_recoveryend"], 0, 3);
        yield return new WaitForSeconds(3);
        str = " (" + LocalDictionary.dictionary["message_press"] + " «W»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatecrane"] + str, 0, 4f);
        StartCoroutine(Highlight_Button("crane"));
        while (repair_mode > 0.001f) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f);
        while (currentTarget < 3) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movetorepair"], 0, 4f);
        yield return new WaitForSeconds(5f);
        str = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + str, 0, 5f);
        while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station(-1) || !pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path)) yield return check_period;
        str = " (" + LocalDictionary.dictionary["message_press"] + " «Q»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"] + str, 0, 3);
        while (currentTarget < 4) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"], 0, 5f);
        while (currentTarget < 5) yield return check_period;
        // The "wait for repair" message is shown only when the dummy train component is disabled
        // at this point. Otherwise the coroutine simply ends.
        if (!dummytrain.enabled)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitcrashedtrainrepaired"], 0, 5f);
        }
    }

    /// <summary>
    /// Mission 13 has no scripted steps and defers entirely to `mission_auto_help`.
    /// </summary>
    IEnumerator mission_13_help()
    {
        StartCoroutine("mission_auto_help");
        yield break;
    }


    /// <summary>
    /// Sorting tutorial. The player couples targets 1 and 2, drives to the point
    /// `braker.BR.pos_for_target` and stops. The player then uncouples wagons one at a time,
    /// waiting for an allowing signal before each cut. Distances are compared as squared
    /// magnitudes: 20000 is about 141 units and 36 is 6 units.
    /// </summary>
    IEnumerator mission_14_help()
    {
        decouple_speed_limit = 14;
        StartCoroutine("horn_help");
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        int wagon_count = 0;
        yield return check_period;
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"]);
        while (currentTarget < 1) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5);
        while (currentTarget < 2) yield return check_period;
        if (train.reversed)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4);
            StartCoroutine(Highlight_Button("reverse"));
            while (train.reversed)
                yield return check_period;
        }

        // The wagon count is captured after coupling. The later cut steps measure progress against
        // this number.
        wagon_count = train.Real_wagon_count;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosorting"], 0, 5f);
        yield return new WaitForSeconds(3.1f);
        pathanalizer.highlight_path_to_station(train.cur, 1, braker.BR.point_for_target, train.pos, new int[] {13873});
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 20000) yield return check_period;
        pathanalizer.highlight_target_path_hide();
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5);
        // The flag keeps the reverse prompt to a single showing in this loop. The prompt appears
        // when the train is stopped and its reverse-end point (`pos_for_reverse`), rather than
        // `pos`, is within 6 units of the target.
        bool message_reverse_showed = false;
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36f || train.speed > 0.01f)
        {
            if (!message_reverse_showed && Vector3.SqrMagnitude(train.pos_for_reverse - braker.BR.pos_for_target) < 36f && train.speed < 0.01f)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 5);
                StartCoroutine(Highlight_Button("reverse"));
                message_reverse_showed = true;
            }
            yield return check_period;
        }

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickfirstwagon"], 0, 4f);
        yield return new WaitForSeconds(4.1f);
        while (train.disconnect_index > 1) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3);
        StartCoroutine(Highlight_Button("disconnect"));
        while (train.Real_wagon_count == wagon_count) yield return check_period;
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5);
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
        // When the signal image shows `red_sprite`, the prompt waits until the sprite changes
        // before asking for the next cut.
        if (cur_image.sprite == red_sprite)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5f);
            while (cur_image.sprite == red_sprite) yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3);
        while (train.Real_wagon_count >= wagon_count - 1) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5);
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
        if (cur_image.sprite == red_sprite)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5f);
            while (cur_image.sprite == red_sprite) yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3);
        while (train.Real_wagon_count >= wagon_count - 2) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5);
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
        if (cur_image.sprite == red_sprite)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5f);
            while (cur_image.sprite == red_sprite) yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3);
        while (train.Real_wagon_count >= wagon_count - 3) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5);
        while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
        if (cur_image.sprite == red_sprite)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5f);
            while (cur_image.sprite == red_sprite) yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3);
        while (train.Real_wagon_count >= wagon_count - 4) yield return check_period;

        yield return check_period;
        // Endless cycle with no exit, so this coroutine runs until it is stopped from outside.
        // Each pass waits for the train to come within about 14 units (squared 200) and to
        // uncouple. It then waits for `currentTarget` to drop to 1 or below and climb back to 2 or
        // more before prompting a return to sorting.
        while (true)
        {
            while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 200)
                yield return check_period;
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repeatonebyone"]);
            while (train.connect_status)
                yield return check_period;
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitsortend"]);
            while (currentTarget > 1)
                yield return check_period;
            while(currentTarget < 2)
                yield return check_period;
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosorting"], 0, 5f);
            yield return check_period;
        }
    }

    /// <summary>
    /// Turntable tutorial. On first play fuel is set to 900. The player stops on the turntable,
    /// rotates it to connection 15, drives to the arrow and couples. Control then passes to
    /// `mission_auto_help`.
    /// </summary>
    IEnumerator mission_15_help()
    {
        if(first_play)
        {
            first_play = false;
            train.fuel_start = 900;
            train.fuel = 900;
        }
        StartCoroutine("horn_help");
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return time_check_delay;
        // `pos` is the point for turntable target 15. `posLookAt` lies 5% of the way from `pos`
        // toward the next point in direction 1, which gives the arrow a nearby direction to face.
        Vector3 pos = pathanalizer.points[rotation_switch.RS.target_points[15]];
        Vector3 posLookAt = pathanalizer.points[pathanalizer.get_next_point(rotation_switch.RS.target_points[15], 1)];
        posLookAt = Vector3.Lerp(pos, posLookAt, 0.05f);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopatplatform"]);
        yield return null;
        StartCoroutine(pathanalizer.ShowStopPosition(rotation_switch.RS.rotation_switch_points[0], rotation_switch.RS.rotation_switch_points[3], 1f, rotation_switch.RS.transform));
        // The train must have stopped (speed 0.01 or less) with both `train.cur` and its recorded
        // passed point `points_passed[points_passed_wagon_cur]` on the turntable.
        while (!rotation_switch.RS.check_point_on_switch(train.cur) || !rotation_switch.RS.check_point_on_switch(train.points_passed[train.points_passed_wagon_cur]) || train.speed > 0.01f)
            yield return check_period;
        StartCoroutine(pathanalizer.ShowStopPosition(0, 0, 0, null));
        yield return null;
        string str = "";
        str = " (" + LocalDictionary.dictionary["message_press"] + " «" + LocalDictionary.dictionary["message_rightarrow"] + "»)";
        StartCoroutine(pathanalizer.SetArrowToShowdirection(pos, posLookAt));
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_rotateplatform"] + str, 0, 5);
        StartCoroutine(Highlight_Button("switch_rotation_switch"));
        // The first wait ends at connection 1 or 15, and the second at 15 only. If the turntable
        // is already at 15, both waits pass at once, though the "one more" prompt is still shown.
        while (rotation_switch.RS.cur_connection != 1 && rotation_switch.RS.cur_connection != 15)
            yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_rotateplatform"] + " " + LocalDictionary.dictionary["message_onemore"] + str, 0, 5);
        StartCoroutine(Highlight_Button("switch_rotation_switch"));
        while (rotation_switch.RS.cur_connection != 15)
            yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetwagons"], 0, 4);
        yield return new WaitForSeconds(1f);
        StartCoroutine(pathanalizer.SetArrowToShowdirection(pos, posLookAt, 0f));
        // Waits until the on-screen arrow's `target_dist` is 0.1 or less.
        while (signal_arrow_on_screen.target_dist > 0.1f)
            yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 4);
        while (!train.connect_status)
            yield return check_period;
        if (train.reversed)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4);
            StartCoroutine(Highlight_Button("reverse"));
            while (train.reversed)
                yield return check_period;
        }
        StartCoroutine("mission_auto_help");
    }

    /// <summary>
    /// Timed two-locomotive mission. On first play each of the two named locomotives gets 1400
    /// fuel, and the time limit is set by difficulty. Difficulty 0 gives 1680 s and difficulty 1
    /// gives 1560 s; any other value keeps 1380 s.
    /// </summary>
    IEnumerator mission_16_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        if (first_play)
        {
            first_play = false;
            GameObject.Find("M_2te121_v2 (0)").GetComponent<MainTrain>().fuel_start = 1400;
            GameObject.Find("M_2te121_v2 (0)").GetComponent<MainTrain>().fuel = 1400;
            GameObject.Find("M_2te121_v2 (1)").GetComponent<MainTrain>().fuel_start = 1400;
            GameObject.Find("M_2te121_v2 (1)").GetComponent<MainTrain>().fuel = 1400;
            missionTimelimit = 1380f;
            switch (difficulty)
            {
                case 0:
                    missionTimelimit = 1680f;
                    break;
                case 1:
                    missionTimelimit = 1560f;
                    break;
            }
        }

        txt_timelimit_name.gameObject.SetActive(true);
        txt_timelimit.gameObject.SetActive(true);
        txt_timelimit_name.text = LocalDictionary.dictionary["limit"];
        // Formats seconds as mm:ss. For example, 1380 gives floor(1380/60) = 23 and 1380 % 60 = 0,
        // so the display is "23:00", and 1560 gives "26:00".
        txt_timelimit.text = Mathf.Floor(missionTimelimit / 60f).ToString("00") + ":" + Mathf.Floor(missionTimelimit % 60f).ToString("00");

        yield return speed_check_delay;
        StartCoroutine("mission_auto_help");
        StartCoroutine("Check_Mission_Time_Limit_Pereodicaly");
        yield return time_check_delay;
        StartCoroutine("horn_help");
        // Polls coarsely until target 6, then every frame until target 8. After that the auto help
        // is stopped and the all-power prompt is shown.
        while (currentTarget < 6)
            yield return time_check_delay;
        while (currentTarget < 8)
        {
            yield return null;
        }
        // `StopCoroutine` with a string stops coroutines started by that same string. This works
        // here because `mission_auto_help` was started by name above.
        StopCoroutine("mission_auto_help");
        yield return null;
        string str = " (" + LocalDictionary.dictionary["message_press"] + " «3»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activateallpower"] + str, 0, 4f);
        while (!train.all_power_status)
            yield return check_period;
        yield return time_check_delay;
        // Targets 9 to 11 are reordered when the entry compared against the fixed target string
        // sits at the end that does not match the side reported by
        // `IsTargetStartIsCloserToStationStart(4)`. Each target is then reprocessed one frame
        // apart. Only the start-closer branch also calls `Set_Wagons_tc_full_For_Reversed`.
        int start = 9;
        int end = 11;
        if(pathanalizer.IsTargetStartIsCloserToStationStart(4))
        {
            if(targets[start].targetString == "Last|43|57")
            {
                ReverseTargets(start, end);
                yield return null;
                for (int i = start; i <= end; i++)
                {
                    processTarget(i);
                    Set_Wagons_tc_full_For_Reversed(i);
                    yield return null;
                }
            }
        }
        else
        {
            if (targets[end].targetString == "Last|43|57")
            {
                ReverseTargets(start, end);
                yield return null;
                for (int i = start; i <= end; i++)
                {
                    processTarget(i);
                    yield return null;
                }
            }
        }
        StartCoroutine("mission_auto_help");
    }


    /// <summary>
    /// Breakdown mission. On first play each of the two named locomotives gets 1000 fuel. After
    /// target 10, the train is forced into a breakdown near either of two fixed points. Once it
    /// stops, the target index is advanced directly and the auto help is restarted.
    /// </summary>
    IEnumerator mission_17_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        if (first_play)
        {
            first_play = false;
            GameObject.Find("M_tep70_v1 (0)").GetComponent<MainTrain>().fuel_start = 1000;
            GameObject.Find("M_tep70_v1 (0)").GetComponent<MainTrain>().fuel = 1000;
            GameObject.Find("M_tep70_v1 (1)").GetComponent<MainTrain>().fuel_start = 1000;
            GameObject.Find("M_tep70_v1 (1)").GetComponent<MainTrain>().fuel = 1000;
        }
        StartCoroutine("horn_help");
        StartCoroutine("mission_auto_help");
        while (currentTarget < 10)
        {
            yield return delay_5sec;
        }
        Vector3 breakdownPos1 = new Vector3(-7260, 0, -1669);
        Vector3 breakdownPos2 = new Vector3(-5519, 0, -2111);
        // Starting at `float.MaxValue` guarantees the loop body runs and measures at least once.
        // The limit 3600 is a squared distance, so the train must be within 60 units of the nearer
        // point.
        float dist = float.MaxValue;
        while (dist > 3600)
        {
            dist = Vector3.SqrMagnitude(train.pos - breakdownPos1);
            dist = Mathf.Min(dist, Vector3.SqrMagnitude(train.pos - breakdownPos2));
            yield return check_period;
        }
        StopCoroutine("mission_auto_help");
        train.BrakedownTrain();
        while (train.speed > 0.01f)
            yield return check_period;
        // `currentTarget` is advanced here by the coroutine itself, not through the normal target
        // completion.
        currentTarget += 1;
        if (minimap_follow_train_status)
        {
            minimap_follow_train();
        }
        StartCoroutine("mission_auto_help");
        yield return delay;
        PrepareTrainSwitchTarget();
    }



    /// <summary>
    /// Snowplow mission. Two batches of snowdrifts are generated, with the second starting only
    /// after the first reports it has finished. The player is then walked through two rounds of
    /// clearing snow, parking and uncoupling a wagon, with arrow-distance thresholds of 1.5, 0.3
    /// and 0.7.
    /// </summary>
    IEnumerator mission_18_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        WaitForSeconds check_period_long = new WaitForSeconds(2f);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"]);
        StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(6168, -1, 0.14f));
        yield return null;
        while (Snowdrifts.SD.generateSnowdrifts_running) yield return check_period;
        StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(5351, 1, 0.1f));
        while (currentTarget < 1) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosnow"]);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"]);
        yield return check_period_long;
        while (signal_arrow_on_screen.target_dist > 1.5f) yield return check_period;
        string str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatesnoplow"] + str, 0, 4f);
        while (currentTarget < 2) yield return check_period;
        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatesnoplow"] + str, 0, 4f);
        while (snowplow_mode > 0.01f) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"]);
        yield return check_period_long;
        while (signal_arrow_on_screen.target_dist > 0.3f) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop_wagon"]);
        // The loop ends once `check_wagons_of_maintrain_is_on_station(currentTarget)` is true and
        // the speed is at or below 0.1.
        while (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget) || train.speed > 0.1f)
            yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"]);
        while (currentTarget < 3) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movelocomotive"]);
        while (currentTarget < 4) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"]);
        while (currentTarget < 5) yield return check_period;
        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatesnoplow"] + str, 0, 4f);
        yield return check_period_long;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosnownext"]);
        yield return check_period_long;
        while (signal_arrow_on_screen.target_dist > 0.7f) yield return check_period;
        while (currentTarget < 6) yield return check_period;
        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatesnoplow"] + str, 0, 4f);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"]);
        yield return check_period_long;
        while (signal_arrow_on_screen.target_dist > 0.3f) yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop_wagon"]);
        while (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget) || train.speed > 0.1f)
            yield return check_period;
        // The final uncouple prompt ends the coroutine, and the remaining progress is left to
        // other code.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"]);
    }


    /// <summary>
    /// Mission 19 waits two 0.1 s periods and then defers entirely to `mission_auto_help`.
    /// </summary>
    IEnumerator mission_19_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;
        StartCoroutine("mission_auto_help");
    }


    /// <summary>
    /// Mission 20 starts the auto help and then, when `Random.value` exceeds 0.5, adds one scripted
    /// fault. The fault is `BreakWheelsOnBrake(0)`, started 5 seconds after the target index
    /// reaches 3.
    /// </summary>
    IEnumerator mission_20_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;
        StartCoroutine("mission_auto_help");
        if (Random.value > 0.5f)
        {
            while (currentTarget < 3)
            {
                yield return delay_5sec;
            }
            yield return delay_5sec;
            StartCoroutine(BreakWheelsOnBrake(0));
            yield return null;
        }
    }

     /// <summary>
     /// Shows the "use map" hint once, after the initial delay and after any type-6 target has
     /// passed. The hint appears only if the arrow target is still more than 0.3 away, and in that
     /// case `use_map_showed` is set.
     /// </summary>
     IEnumerator use_map_shower()
    {
        yield return delay;
        while (targets[currentTarget].type == 6)
            yield return time_check_delay;
        if (signal_arrow_on_screen.target_dist > 0.3f)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"]);
            use_map_showed = true;
        }
    }

    /// <summary>
    /// Sets `last_wagon_in_target` when the train is longer than the station and a chosen wagon's
    /// `wagon_tc` is in the current target's `wagons_tc`. The chosen wagon is normally the last
    /// one, but index 0 is used when the last wagon is parented directly to the train. The flag is
    /// only ever set to true here, never cleared.
    /// </summary>
    IEnumerator check_last_wagon_in_target()
    {
        yield return time_check_delay;
        yield return time_check_delay;
        if(train.length > pathanalizer.station_length)
        {
            int wagon_index = train.Real_wagon_count - 1;
            if ((train.wagon[wagon_index].transform.parent == train.transform))
                wagon_index = 0;
            for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
            {
                if (targets[currentTarget].wagons_tc[i] == train.wagon_tc[wagon_index])
                {
                    last_wagon_in_target = true;
                    break;
                }
            }
        }
    }
}
