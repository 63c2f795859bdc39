/*
 * Game-side train actions for the controller: coroutines watch for random breakdowns, fuel and
 * electric power, click handlers switch the controlled train or show a wagon's task on the
 * minimap, and button handlers drive the horn, snowplow, repair mode and coupling. Most methods
 * read and replace the shared train field, so a successful switch is always followed by
 * Switch_main_train_everywhere and a power refresh. show_wagon_target fills save_target before the
 * minimap button can call activate_task, which copies it into currentTarget. Opening the minimap
 * or the messages panel sets Time.timeScale to 0, so the map animations count unscaled time.
 * lastmessagetime throttles warnings across the power check and the click handlers.
 */
#pragma warning disable CS1591
#pragma warning disable IDE1006
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using System.Collections;
using Newtonsoft.Json;
using System.IO.Compression;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.Events;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// A single instance runs at a time: a second call ends at once while the flag is set, and the
    /// flag is cleared only when train_breakdown turns false and the loop exits. Each delay_5sec
    /// wait, a breakdown is rolled only when resource is under 0.9, the train is moving faster than
    /// 5 with engine force applied, and no wheel breakdown exists or is pending.
    /// </summary>
    public IEnumerator Breakdown_Coroutine()
    {
        if (breakdown_coroutine_running)
            yield break;
        breakdown_coroutine_running = true;
        while (train_breakdown)
        {
            // Random.Range(-14, 1f) uses the float overload, so the roll is uniform over [-14, 1]
            // and exceeds resource with chance (1 - resource) / 15. With resource 0.4 that is 0.6
            // / 15 = 4% per check; with resource 0.9 or above this branch is never reached.
            if (train.resource < 0.9f && train.speed > 5 && train.engine_force_cur > 0 && !train.contains_broken_wheels_wagon && !breakWheelsOnBrake_running && UnityEngine.Random.Range(-14, 1f) > train.resource)
            {
                // The roll is split evenly between an immediate breakdown and a wheel breakdown
                // that waits for hard braking.
                if (UnityEngine.Random.value > 0.5f)
                {
                    train.BrakedownTrain();
                    // The help text is shown once per controller, since breakdown_help_showed is
                    // never cleared here.
                    if (!breakdown_help_showed)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownhelp"], 0, 5);
                        breakdown_help_showed = true;
                    }
                }
                else
                {
                    // Passing -1 switches off the distance gate in BreakWheelsOnBrake, so the
                    // wheels can break on the next hard braking anywhere.
                    if (!breakWheelsOnBrake_running)
                        StartCoroutine(BreakWheelsOnBrake(-1));
                }
            }
            yield return delay_5sec;
        }
        breakdown_coroutine_running = false;
    }

    /// <summary>
    /// Polls every delay until the driver brakes hard at speed, then breaks the wheels once and
    /// starts the speed-limit display and speed checks. A positive distToTarget holds the check
    /// back while the signal arrow's target distance is below that value; zero or negative means no
    /// distance limit.
    /// </summary>
    private IEnumerator BreakWheelsOnBrake(float distToTarget)
    {
        // Set before the first yield so Breakdown_Coroutine sees this instance at once and cannot
        // start a second one.
        breakWheelsOnBrake_running = true;
        while (!train.contains_broken_wheels_wagon)
        {
            // Skips braking checks while the target is nearer than distToTarget.
            if (distToTarget > 0 && signal_arrow_on_screen.target_dist < distToTarget)
            {
                yield return delay;
                continue;
            }
            // Needs brake_force_mult above 0.5 and speed above 30% of max_speed; with max_speed
            // 100 the train must exceed 30.
            if (train.brake_force_mult > 0.5f && train.speed > train.max_speed * 0.3f)
            {
                train.BrakedownTrainWheels();
                // The follow-up coroutines start one frame apart, after BrakedownTrainWheels has
                // run, so they see the broken-wheel state.
                yield return null;
                StartCoroutine(ShowSpeedLimit(true));
                yield return null;
                StartCoroutine(Check_Speed_Pereodicaly());
                yield return null;
                // The help text is shown only in free hunt mode and only if the breakdown actually
                // marked a wagon.
                if (free_hunt_mode && train.contains_broken_wheels_wagon)
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownwheelshelp"], 0, 6);
                break;

            }
            yield return delay;
        }


        // Reached either after the break or when a broken-wheel wagon appeared some other way, so
        // the next breakdown roll can start a new instance.
        breakWheelsOnBrake_running = false;
    }

    /// <summary>
    /// Endless check, once per fuel_check_delay, that posts low-power or low-fuel warnings and, in
    /// free hunt mode, starts the repair at a station when the train has stopped there. Warnings
    /// share lastmessagetime with the click handlers, which set it to timer - 29.8 so the 30-second
    /// electric warning can appear shortly after switching trains.
    /// </summary>
    private IEnumerator train_power_check_coroutine()
    {
        yield return fuel_check_delay;
        while (true)
        {
            if (train.is_electric)
            {
                // Warns when power_mult is below half while the driver applies engine force and
                // external force is near zero, at most once every 30 units of timer.
                if (train.power_mult < 0.5f && train.engine_force_cur > 0.01f && Mathf.Abs(train.engine_force_ext) < 0.005f && timer > lastmessagetime + 30)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_noelectricity"], 1, 3);
                    lastmessagetime = timer;
                }
            }
            else
            {
                // fuel_slider.value is written by train_fuel_coroutine as fuel / fuel_start, so
                // this reads the fraction left from the last refuel tick.
                if (fuel_slider.value < 0.2f)
                {
                    if (fuel_slider.value < 0.0001f)
                    {
                        // An empty tank repeats its warning every 20, a low tank only every 120.
                        if (timer > lastmessagetime + 20)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_nofuel"], 1, 3);
                            lastmessagetime = timer;
                        }
                    }
                    else
                    {
                        if (timer > lastmessagetime + 120)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_lowfuel"], 1, 5);
                            lastmessagetime = timer;
                        }
                    }
                }
                else
                {
                    // Resetting to -100 lets the next warning fire on its first check: with timer
                    // 50, 50 > -100 + 20 and 50 > -100 + 120 both hold.
                    lastmessagetime = -100;
                }
            }
            if (free_hunt_mode)
            {
                if (train.speed < 0.1f && !train.train_collided)
                {
                    // Repair starts only for a stopped, uncollided train that needs a station or
                    // has broken wheels, when station_type_cur is 3, no repair is already running
                    // and the train point lies on the station.
                    if (train.need_to_station || train.contains_broken_wheels_wagon)
                    {
                        if (train.station_type_cur == 3 && !train.repair_train_functionality_running && train.check_train_point_is_on_station())
                            train.repair_train_functionality();
                    }
                }
            }
            yield return fuel_check_delay;
        }
    }

    /// <summary>
    /// Runs forever once started, refuelling a train that has stood still at a station and
    /// refreshing the fuel slider and its colour every fuel_check_delay.
    /// </summary>
    private IEnumerator train_fuel_coroutine()
    {
        fuel_coroutine_running = true;
        float stoptime = 0;
        bool refuel = false;
        yield return fuel_check_delay;
        while (true)
        {
            if (train.speed < 0.1f)
            {
                // stoptime counts consecutive checks with speed under 0.1 and is reset by any
                // movement, so refuelling starts on the fourth stopped check.
                stoptime++;
                if (stoptime > 3 && train.station_type_cur == 3)
                {
                    if (!train.train_collided && train.check_train_point_is_on_station())
                    {
                        if (train.fuel < train.fuel_start)
                        {
                            // Adds 20 per check until fuel reaches or passes fuel_start; refuel
                            // stays true only on checks that added fuel, which drives the slider
                            // colour below.
                            train.fuel += 20;
                            refuel = true;
                        }
                        else
                        {
                            refuel = false;
                        }
                        if (train.all_power_status)
                        {
                            // With all_power_status, the non-electric locomotives among the first
                            // realMainTrainCount entries of mainTrainsInCurrentTrain are refuelled
                            // in the same step.
                            for (int i = 0; i < realMainTrainCount; i++)
                            {
                                if (mainTrainsInCurrentTrain[i].fuel < mainTrainsInCurrentTrain[i].fuel_start && !mainTrainsInCurrentTrain[i].is_electric)
                                {
                                    mainTrainsInCurrentTrain[i].fuel += 20;
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                stoptime = 0;
                refuel = false;
            }
            // Updated on every check, moving or not, so the power check coroutine always reads a
            // current fraction.
            fuel_slider.value = train.fuel / train.fuel_start;
            if (!refuel)
                fuel_slider_image.color = fuel_slider.value < 0.2f ? fuel_warning_color : fuel_normal_color;
            else
                fuel_slider_image.color = fuel_refuel_color;
            yield return fuel_check_delay;
        }
    }
    /// <summary>
    /// Eases the lamp alpha toward to_alpha over about one second of scaled time. Lerp starts from
    /// the alpha written on the previous frame with a growing factor, so the change is fast at
    /// first, and once animtime reaches 1 the result is exactly to_alpha.
    /// </summary>
    private IEnumerator Animate_connect_status_lamp(float to_alpha)
    {
        connect_status_color = connect_status_lamp.color;
        float animtime = 0;

        while (animtime < 1)
        {
            animtime += Time.deltaTime;
            connect_status_color.a = Mathf.Lerp(connect_status_color.a, to_alpha, animtime);
            connect_status_lamp.color = connect_status_color;
            yield return null;
        }
    }
    /// <summary>
    /// Fades the follow lamp and, when turning on, moves the minimap camera from its current
    /// position toward the main train. It uses unscaled time at double rate, so it takes about half
    /// a real second and still runs while the minimap has paused the game.
    /// </summary>
    private IEnumerator Animate_follow_train(bool turn_on)
    {
        // minimap_follow_train refuses to start a new toggle while this flag is set, so two
        // animations never fight over the camera.
        Animate_follow_train_running = true;
        Vector3 from_pos = camMinimap.transform.position;
        float to_alpha = 0;
        if (turn_on)
            to_alpha = 1;
        else
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_free;
        follow_train_status_color = follow_train_lamp.color;
        float animtime = 0;
        while (animtime < 1)
        {
            animtime += Time.unscaledDeltaTime * 2;
            follow_train_status_color.a = Mathf.Lerp(follow_train_status_color.a, to_alpha, animtime);
            follow_train_lamp.color = follow_train_status_color;
            if (turn_on)
                camMinimap.anim_minimap_camera_position_to_follow_main_train(from_pos, animtime);
            yield return null;
        }
        // Only after the animation finishes is the camera handed to follow mode, so the follow
        // update does not override the animated move.
        if (turn_on)
        {
            camMinimap.minimap_reset_pos();
            camMinimap.minimap_camera_position = camMinimap.minimap_camera_position_to_follow_main_train;
        }
        Animate_follow_train_running = false;
    }
    /// <summary>
    /// Pans and zooms the minimap from its current view to the first target wagon over about two
    /// real seconds, with SmoothStep easing. The first frame wait lets the minimal scale setting
    /// apply before the start position and zoom are sampled.
    /// </summary>
    IEnumerator ShowTargetOnMap()
    {
        yield return null;
        camMinimap.SetFreetrainTargetMimimalScale(15);
        Vector3 from_pos = camMinimap.transform.position;
        Vector3 to_pos = targets[currentTarget].wagons_tc[0].transform.position;
        float zoom = camMinimap.GetCurrentZoom();
        yield return null;
        float animtime = 0;
        while (animtime < 1)
        {
            animtime += Time.unscaledDeltaTime * 0.5f;
            camMinimap.anim_minimap_camera_pos_and_zoom(from_pos, to_pos, zoom, Mathf.SmoothStep(0, 1, animtime));
            yield return null;
        }
    }
    /// <summary>
    /// Makes save_target, chosen by show_wagon_target, the current task for the clicked wagon. A
    /// reserved station path of the old target is released first so the train does not keep holding
    /// it after the switch.
    /// </summary>
    void activate_task()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (currentTarget >= 0 && targets[currentTarget].type == TargetType.station)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
            target_path_reserved = false;
        }
        // clicked_wagon must still be the wagon that opened this button; its index tells the train
        // which wagon the task refers to.
        train.index_for_target = clicked_wagon.index;

        currentTarget = save_target;

        // When all target wagons are connected the station target is shown and the periodic check
        // is started by name, which lets it be stopped by name too; otherwise the train is first
        // sent to fetch the wagons.
        if (check_all_target_wagons_are_connected() && targets[currentTarget].type == TargetType.station)
        {
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
            if (!check_target_pereodicaly_running)
                StartCoroutine("Check_Target_Pereodicaly");
            signal_arrow_on_screen.Set_Train_to_Display(null);
        }
        else
        {
            if (targets[currentTarget].type == TargetType.station)
                set_target_to_freetrain();
        }
        // The minimap is open at this point, so this call closes it and resumes time and audio.
        minimap(false, false);
    }
    /// <summary>
    /// Toggles the save panel each time it is called.
    /// </summary>
    void Save()
    {
        if (savePanel.activeSelf)
            savePanel.SetActive(false);
        else
            savePanel.SetActive(true);
    }
    /// <summary>
    /// Toggles the messages panel. Opening closes the minimap first, then pauses time and audio, so
    /// at most one of the two pausing panels is open; closing resumes time and audio.
    /// </summary>
    void messages()
    {
        if (messagesPanel.activeSelf)
        {
            Time.timeScale = 1.0F;
            AudioListener.pause = false;
            messagesPanel.SetActive(false);
            return;
        }
        if (minimap_enabled)
        {
            minimap(false, false);
        }
        Time.timeScale = 0.0F;
        AudioListener.pause = true;
        messagesPanel.SetActive(true);

        Messages.MES.generate_messages();
        Messages.MES.move_down_invoke();

    }
    /// <summary>
    /// Toggles the minimap, or with force_show opens and refreshes it even when it is already open.
    /// Opening pauses time and audio and chooses which target marker to show; with
    /// display_freetrain_target only the marker placed by show_wagon_target is shown.
    /// </summary>
    void minimap(bool display_freetrain_target, bool force_show)
    {
        // Closing the messages panel first keeps the two pausing panels exclusive.
        if (messagesPanel.activeSelf)
            messages();
        if (minimap_enabled && !force_show)
        {
            Time.timeScale = 1.0F;
            AudioListener.pause = false;
            minimap_enabled = false;
            // The task button is hidden on close so a stale listener from show_wagon_target cannot
            // be clicked later.
            minimap_button.SetActive(false);
            minimapCamera.SetActive(false);
            minimapTarget.SetActive(false);
            minimapBackground.SetActive(false);
            minimapMainTrain.SetActive(false);
            minimapMap.SetActive(false);
            minimapFreetrainDisplayTarget.SetActive(false);
        }
        else
        {
            Time.timeScale = 0.0F;
            AudioListener.pause = true;
            minimap_enabled = true;
            minimapCamera.SetActive(true);
            if (display_freetrain_target)
            {
                minimapFreetrainDisplayTarget.SetActive(true);
            }
            else
            {
                // Outside free hunt mode the target marker is always shown; in free hunt mode it
                // also needs a connected train and currentTarget above 0, with the cases below
                // adding more.
                if ((free_hunt_mode && train.connect_status && currentTarget > 0) || !free_hunt_mode)
                {
                    minimapTarget.SetActive(true);
                }
                if (currentTarget >= 0 && free_hunt_mode)
                {
                    if (targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].gameObject.activeSelf)
                    {
                        minimapTarget.SetActive(true);
                    }
                    if (currentTarget == 1 || currentTarget == 2)
                    {
                        minimapTarget.SetActive(true);
                    }
                    if (targets[currentTarget].type == TargetType.clear_snow_by_train)
                    {
                        // GetFirstSnowdriftNotClear returns -1 when none is left, so the marker
                        // and signal arrow move only when some drift still needs clearing.
                        int s = Snowdrifts.SD.GetFirstSnowdriftNotClear();
                        if (s != -1)
                        {
                            Snowdrifts.SD.SetDriftsToSelected();
                            camMinimap.minimap_set_camera_to_pos(Snowdrifts.SD.GetSnowdriftPosition(s));
                            pathanalizer.target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(s);
                            minimapTarget.SetActive(true);
                        }
                    }
                }
            }
            // The zoom hint appears until the zoom has been used once, and never in freeplay.
            if (!map_zoom_was_used && !freeplay)
                txt_use_zoom.gameObject.SetActive(true);
            else
                txt_use_zoom.gameObject.SetActive(false);
            minimapBackground.SetActive(true);
            minimapMainTrain.SetActive(true);
            minimapMap.SetActive(true);
            // A following camera is snapped back onto the train, since the map may have been moved
            // while it was closed.
            if (minimap_follow_train_status)
            {
                camMinimap.minimap_reset_pos();
            }
        }
    }
    /// <summary>
    /// Flips follow mode and starts the matching animation; ignored while an animation is running,
    /// so the status and the camera stay in step.
    /// </summary>
    void minimap_follow_train()
    {
        if (Animate_follow_train_running)
            return;

        if (minimap_follow_train_status)
        {
            minimap_follow_train_status = false;
            StartCoroutine(Animate_follow_train(false));
        }
        else
        {
            minimap_follow_train_status = true;
            StartCoroutine(Animate_follow_train(true));
        }
    }
    /// <summary>
    /// Casts 20 units forward along the front wagon, from wagon_pos[0] toward wagon_pos[0] minus
    /// wagon_pos_2[0], raised by horn_height and skipping the layers in mask. Returns true and
    /// prompts the player only when the ray hits the front wagon of another train that has not
    /// collided.
    /// </summary>
    bool horn_helper()
    {
        ray = new Ray(train.wagon_pos[0] + horn_height, train.wagon_pos[0] - train.wagon_pos_2[0]);
        if (Physics.Raycast(ray, out horn_hit, 20, ~mask))
        {
            if (horn_hit.collider.CompareTag("wagon"))
            {
                horn_dummy = horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
                if (horn_dummy != null)
                {
                    if (horn_hit.collider.gameObject == horn_dummy.wagon[0].gameObject && !horn_dummy.train_collided)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_horn_to_ask"], 0, 5);
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Same forward ray as horn_helper but reaching 200 units; when it hits the front wagon's
    /// rigidbody of another train, that train is told which train honked and the squared distance
    /// to the hit point.
    /// </summary>
    void horn_action()
    {
        ray = new Ray(train.wagon_pos[0] + horn_height, train.wagon_pos[0] - train.wagon_pos_2[0]);

        if (Physics.Raycast(ray, out horn_hit, 200, ~mask))
        {
            if (horn_hit.collider.CompareTag("wagon"))
            {
                horn_dummy = horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
                if (horn_dummy != null)
                {
                    float min_distance = Vector3.SqrMagnitude(train.wagon_pos[0] + horn_height - horn_hit.point);
                    if (horn_dummy.wagon[0] == horn_hit.collider.attachedRigidbody)
                    {
                        horn_dummy.horn_action(train.cur, train.train_id, min_distance);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Type 0 marks a press and may award horn points, type 1 sounds tifon once when the press has
    /// lasted over 0.2 of timer, and type 2 sounds svistok when released within 0.2. A short tap
    /// gives only svistok; a long hold gives only tifon, because the release comes too late for
    /// type 2.
    /// </summary>
    void horn(int type)
    {

        if (train.train_collided)
            return;
        if (type == 0)
        {
            // Each bonus is given only while its flag is unset: one for sounding while stopped,
            // one when passing faster than 5 with the target distance between 0.05 and 0.45.
            if (train.speed < 0.1f && !horned_before_go)
            {
                horned_before_go = true;
                score_add += score_horn;
            }
            if (train.speed > 5 && !horned_before_target && signal_arrow_on_screen.target_dist < 0.45f && signal_arrow_on_screen.target_dist > 0.05f)
            {
                horned_before_target = true;
                score_add += score_horn;
            }
            horn_last_time = timer;
            // Cleared on each press so type 1 can sound once for this hold.
            horned = false;
        }
        if (type == 1 && timer > horn_last_time + 0.2f && !horned)
        {
            audiomanager.Play_Positional_Sound_Parented(train.tifon, train.wagon[0].gameObject, audiomanager.max_main_sound_distance, 1f);
            horned = true;
            horn_action();
        }
        if (type == 2 && timer < horn_last_time + 0.2f)
        {
            audiomanager.Play_Positional_Sound_Parented(train.svistok, train.wagon[0].gameObject, audiomanager.max_main_sound_distance, 0.8f);
            horn_action();
        }
    }
    /// <summary>
    /// Makes the loaded train the controlled one and rebuilds everything that points at it.
    /// Smoothing is zeroed before the camera jumps to the saved position, and nearby objects are
    /// enabled at once so the first frames are not empty.
    /// </summary>
    public void SetTrainAfterLoad(MainTrain mt)
    {
        train = mt;

        Switch_main_train_everywhere();
        disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);

        cameracontrol.SetSmoothZero();
        StartCoroutine(cameracontrol.SetPositionAfterLoad());
        disablefarobjects.fast_enable_near_pos(cameracontrol.curpos);
        disablefarobjects.set_update_during_camera_change();
        // External engine force is zeroed when all-power mode is off, so a saved value cannot keep
        // pushing the train.
        if (train.all_power_status)
        {
            StartCoroutine(EnableAllPower());
        }
        else
        {
            train.engine_force_ext = 0;
        }
    }

    /// <summary>
    /// Finds the first task linked to the clicked wagon's ft name and shows it on the minimap,
    /// centred on the task position. For another train in free hunt mode it also offers a random
    /// task; for the controlled train it offers to activate a different task. save_target stays -10
    /// when nothing matches, which only shows the minimap.
    /// </summary>
    void show_wagon_target(bool this_train)
    {
        if (free_hunt_mode)
        {
            if ((!this_train) && !generate_random_task_running)
            {
                freetrain_temp = clicked_wagon.ftcur;
                minimap_button_btn.onClick.RemoveAllListeners();
                minimap_button_btn.onClick.AddListener(random_task_selection_window);
                minimap_button_text.text = LocalDictionary.dictionary["random_task_btn"];
                minimap_button.SetActive(true);
            }
        }
        string check_name = clicked_wagon.ft.name;

        // -10 is the sentinel for no match, checked again before display.
        save_target = -10;
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].gameobject != null)
            {
                // A spot target is followed by its station at i + 1; both entries must still have
                // completeTime below -99 for that station to be chosen.
                if (targets[i].gameobject.name == check_name && targets[i].type == TargetType.spot_to_target)
                {
                    if (targets[i + 1].type == TargetType.station)
                    {
                        if (targets[i].completeTime < -99 && targets[i + 1].completeTime < -99)
                        {
                            save_target = i + 1;
                            break;
                        }
                        else
                        {
                            // The length test comes first, so the scan stops at the end of the
                            // list when no type 1 entry follows.
                            i += 2;
                            // Example: a match at 3 with its pair done moves i to 5 and scans to
                            // the next station, say 7; if that one is done too, the outer loop
                            // resumes at 8.
                            for (; ; )
                            {
                                if (i >= targets.Length)
                                    break;
                                if (targets[i].type == TargetType.station)
                                    break;
                                i++;
                            }
                            if (i < targets.Length && targets[i].completeTime < -99)
                            {
                                save_target = i;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Targets without a gameobject match when their targetString contains the name, or
                // for train_switch tasks when the clicked wagon belongs to the task.
                if (targets[i].type == TargetType.station && targets[i].targetString.Contains(check_name))
                {
                    if (targets[i].completeTime < -99)
                    {
                        save_target = i;
                        break;
                    }
                }
                if (targets[i].type == TargetType.train_switch)
                {
                    if (targets[i].completeTime < -99)

                        if (is_clicked_wagon_in_target(i))
                        {
                            save_target = i;
                            break;
                        }
                }
            }
        }
        if (free_hunt_mode)
        {
            // In free hunt mode, a failed search is repeated without the completeTime tests, so
            // completed tasks can still be shown.
            if (save_target == -10)
            {
                for (int i = 0; i < targets.Length; i++)
                {

                    if (targets[i].gameobject != null)
                    {
                        if (targets[i].gameobject.name == check_name)
                        {
                            if (targets[i].type == TargetType.station)
                            {
                                save_target = i;
                                break;
                            }
                            // Only a spot target whose station field is 1 leads on to the next
                            // station entry, found with the same scan as above.
                            if (targets[i].type == TargetType.spot_to_target && targets[i].station == 1)
                            {
                                i += 2;
                                for (; ; )
                                {
                                    if (i >= targets.Length)
                                        break;
                                    if (targets[i].type == TargetType.station)
                                        break;
                                    i++;
                                }

                                if (i < targets.Length)
                                    save_target = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (targets[i].type == TargetType.station && targets[i].targetString.Contains(check_name))
                        {
                            save_target = i;
                            break;
                        }
                    }
                }
            }
        }
        if (save_target != -10)
        {
            if (this_train && save_target != currentTarget && free_hunt_mode)
            {
                minimap_button_btn.onClick.RemoveAllListeners();
                minimap_button_btn.onClick.AddListener(activate_task);
                minimap_button_text.text = LocalDictionary.dictionary["target_activate"];
                minimap_button.SetActive(true);
            }
            Vector3 new_pos;
            // train_switch tasks take their position from braker.BR; the others ask pathanalizer
            // for the station path span.
            if (targets[save_target].type != TargetType.train_switch)
                new_pos = pathanalizer.targetpos(targets[save_target].station, targets[save_target].path, targets[save_target].start, targets[save_target].end);
            else
                new_pos = braker.BR.pos_for_target;
            // The marker is raised 20 units above the track position.
            new_pos.y = new_pos.y + 20;
            minimapFreetrainDisplayTarget.transform.position = new_pos;
            // Forces the minimap open with the marker shown; following is then turned off so the
            // camera can be moved to the task.
            minimap(true, true);
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }
            // Only x and z move: the camera keeps its height, so the zoom is unchanged.
            new_pos.y = camMinimap.transform.position.y;
            camMinimap.transform.position = new_pos;

            target_wagons_indicator.Show(save_target);
        }
        else
        {
            minimap(false, true);
            if (minimap_follow_train_status)
            {
                minimap_follow_train();
            }
        }
    }

    /// <summary>
    /// Handles a long press on a wagon. On a wagon of the controlled train it tries to switch
    /// control to that wagon's locomotive inside the same train, falling back to showing the
    /// wagon's task; on another train's wagon it shows that wagon's task.
    /// </summary>
    void click_train_long()
    {

        // hit must already hold the raycast result of the press; only rigidbodies tagged wagon
        // count.
        if (hit.rigidbody == null)
        {
            clicked_wagon = null;
        }
        else
        {
            if (hit.rigidbody.CompareTag("wagon"))
            {
                clicked_wagon = hit.rigidbody.GetComponent<TrainCollisionMain>();
            }
            else
            {
                clicked_wagon = null;
            }
        }
        if (clicked_wagon)
        {
            if (clicked_wagon.mtcur == train && clicked_wagon.collision_type == 0)
            {
                if (train.train_collided)
                    return;
                if (freeplay)
                {
                    check_train_name = "";
                }
                else
                {
                    // Outside freeplay a switch is allowed only when the current target's type is
                    // 6, whose targetString is passed on as the name to check.
                    if (targets[currentTarget].type == 6)
                    {
                        check_train_name = targets[currentTarget].targetString;
                    }
                    else return;
                }

                // Remembered before the switch because the light update below can change it, and
                // restored afterwards in night mode.
                bool insidelight_status_before = train.insidelight_status;
                if (train.switch_train_inside_train(clicked_wagon.index, check_train_name))
                {
                    train = clicked_wagon.mtcur;
                    train.set_shock_after_switch();
                    Switch_main_train_everywhere();
                    set_switched_train_targets_in_free_hunt_mode();
                    locomotive_indicator.Show();
                    inverted_index_wagon_need_recalculate = true;
                    disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);

                    cameracontrol.wagon_to_show = clicked_wagon.transform;
                    cameracontrol.set_camera_point(4);

                    disablefarobjects.set_update_during_camera_change();
                    // Puts the 30-unit electric warning throttle 0.2 from expiry, so the new
                    // train's power state is reported almost at once.
                    lastmessagetime = timer - 29.8f;

                    if (night_mode_value > 0)
                    {
                        if (train.headlight_status)
                            train.TurnOnLights();
                        else
                            train.TurnOffLights();
                        train.insidelight_status = insidelight_status_before;
                    }

                    // The newly controlled train gets all-power mode restarted, or its external
                    // force cleared.
                    if (train.all_power_status)
                    {
                        StartCoroutine(EnableAllPower());
                    }
                    else
                    {
                        train.engine_force_ext = 0;
                    }
                }
                else
                {
                    if (clicked_wagon.ft != null && clicked_wagon.mt_this_train == null)
                    {
                        show_wagon_target(true);
                    }
                }
            }
            else if (clicked_wagon.ft != null)
            {
                show_wagon_target(false);
            }
        }

    }
    /// <summary>
    /// Handles a short click: the post opens the sort dialog, a bot train is either offered actions
    /// or repaired, another train's wagon switches control to that train and may be repaired, and a
    /// wagon of the controlled train marks where to uncouple.
    /// </summary>
    void click_train()
    {

        if (hit.rigidbody == null)
        {
            clicked_wagon = null;
            if (hit.collider.name == "post")
            {
                dialog_window(LocalDictionary.dictionary["sorttypesel"], LocalDictionary.dictionary["sorttype1"], LocalDictionary.dictionary["sorttype2"],
                      () => { set_sort_type(0); }, () => { set_sort_type(1); }, false, false, -1);
            }
        }
        else
        {
            if (hit.rigidbody.CompareTag("wagon"))
            {
                clicked_wagon = hit.rigidbody.GetComponent<TrainCollisionMain>();
            }
            else
            {
                clicked_wagon = null;
            }
        }
        if (clicked_wagon)
        {
            // collision_type 2 is handled through dt, 1 through ftcur and mtcur, and 0 as part of
            // the controlled train.
            if (clicked_wagon.collision_type == 2)
            {
                if (!clicked_wagon.dt.train_collided)
                {
                    select_bot_action_type_window();
                }
                else
                {
                    // Repairs need repair mode fully on, no repair already in progress and a
                    // closed minimap.
                    if (repair_mode > 0.999f && !recovery_in_progress() && !minimap_enabled)
                    {
                        clicked_wagon.dt.repair_train();
                        last_clicked_wagon_for_repair = clicked_wagon;
                        if (!freeplay)
                            if (targets[currentTarget].type == 8)
                                pathanalizer.displaytarget_by_num_queue(-1, 0);


                    }
                }

            }
            if (clicked_wagon.collision_type == 1)
            {
                if (freeplay)
                {
                    check_train_name = "";
                }
                else
                {
                    if (targets[currentTarget].type == 6)
                    {
                        check_train_name = targets[currentTarget].targetString;
                    }
                    else return;
                }

                if (train.switch_train(clicked_wagon.ftcur, check_train_name))
                {
                    train = clicked_wagon.mtcur;
                    train.set_shock_after_switch();
                    Switch_main_train_everywhere();
                    set_switched_train_targets_in_free_hunt_mode();
                    locomotive_indicator.Show();
                    disconnect_indicator.gameObject.SetActive(train.connect_status && train.allow_connection);
                    inverted_index_wagon_need_recalculate = true;
                    Vector3 new_cam_pos = maincamera.transform.position;
                    new_cam_pos.y = 0;
                    // Comparing squared lengths against 800 * 800 avoids a square root; the camera
                    // point is flattened to y 0 first. Beyond that distance camera smoothing is
                    // dropped and nearby objects are enabled at once, as after a long jump.
                    if (Vector3.SqrMagnitude(new_cam_pos - clicked_wagon.transform.position) > 800 * 800)
                    {
                        cameracontrol.SetSmoothZero();
                        disablefarobjects.fast_enable_near_pos(clicked_wagon.transform.position);
                        if (sediment_mode_value == 1)
                            StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
                    }

                    cameracontrol.collided_just_now = true;
                    cameracontrol.wagon_to_show = clicked_wagon.transform;
                    cameracontrol.set_camera_point(4);

                    disablefarobjects.set_update_during_camera_change();
                    lastmessagetime = timer - 29.8f;

                    if (minimap_enabled)
                    {
                        minimap(false, false);
                    }
                    if (train.headlight_status)
                    {
                        train.TurnOnLights();
                    }
                    if (train.all_power_status)
                    {
                        StartCoroutine(EnableAllPower());
                    }
                    else
                    {
                        train.engine_force_ext = 0;
                    }
                }
                // A collided train is repaired after the switch attempt, whether or not the switch
                // succeeded.
                if (clicked_wagon.ftcur.train_collided && repair_mode > 0.999f && !minimap_enabled && !recovery_in_progress())
                {
                    clicked_wagon.ftcur.repair_train();
                    last_clicked_wagon_for_repair = clicked_wagon;
                    if (!freeplay)
                        if (targets[currentTarget].type == 8)
                        {
                            pathanalizer.displaytarget_by_num_queue(-1, 0);

                        }
                }
            }
            else if (clicked_wagon.mtcur == train && clicked_wagon.collision_type == 0)
            {
                // Uncoupling is marked only for a connected, uncollided train slower than
                // decouple_speed_limit; below 0.15 the camera also moves to the coupling view.
                if (train.connect_status && train.speed < decouple_speed_limit && !train.train_collided)
                {
                    train.set_disconnect_index(clicked_wagon.index);
                    if (train.speed < 0.15f)
                        cameracontrol.set_camera_point(3);
                }
            }
        }
    }

    /// <summary>
    /// Returns true while the train or bot train of the last wagon clicked for repair still runs
    /// its repair. Each component is checked only when present and enabled, and with no repair
    /// click yet the result is false.
    /// </summary>
    public bool recovery_in_progress()
    {
        bool in_progress = false;
        if (last_clicked_wagon_for_repair != null)
        {
            if (last_clicked_wagon_for_repair.ftcur != null)
            {
                if (last_clicked_wagon_for_repair.ftcur.enabled)
                {
                    if (last_clicked_wagon_for_repair.ftcur.repair_train_running)
                        in_progress = true;
                }
            }
            if (last_clicked_wagon_for_repair.dt != null)
            {
                if (last_clicked_wagon_for_repair.dt.enabled)
                {
                    if (last_clicked_wagon_for_repair.dt.repair_train_running)
                        in_progress = true;
                }
            }
        }
        return in_progress;
    }
    /// <summary>
    /// Starts uncoupling only when the train is uncollided, allows connection, and no repair-mode
    /// recovery, snowplow change or repair-mode change is running. The inverted-index flag is set
    /// before the coroutine starts so the index is rebuilt for the new train layout.
    /// </summary>
    void disconnect()
    {
        if (train.train_collided)
            return;
        if (!train.allow_connection)
            return;

        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }


        if (train.turn_snowplow_mode_coroutine_running)
        {
            return;
        }

        if (train.turn_repair_mode_coroutine_running)
        {
            return;
        }

        inverted_index_wagon_need_recalculate = true;
        StartCoroutine(train.DisconnectCoroutine());
    }

    /// <summary>
    /// Refreshes the target, controls, wagon indicator and camera after an uncoupling, and restarts
    /// all-power mode if it is on. The disconnect indicator is hidden only when connect_status has
    /// become false.
    /// </summary>
    public void disconnect_success()
    {
        if (!train.connect_status)
        {
            disconnect_indicator.gameObject.SetActive(false);
        }
        set_target_after_connect();
        set_controls_for_train_type();
        pathanalizer.target_wagons_indicator_full.Re_set_wagons_indicator_full_after_connect();
        cameracontrol.RunSetSmoothAfterWagonClick();
        cameracontrol.set_camera_point_after_disconnect(3);
        if (train.all_power_status)
        {
            StartCoroutine(EnableAllPower());

        }
    }

    /// <summary>
    /// Tries to couple under the same guards as disconnect, except that any full repair mode blocks
    /// it; the refresh below runs only when train.connect returns true.
    /// </summary>
    void connect()
    {
        if (train.train_collided)
            return;
        if (!train.allow_connection)
            return;

        if (train.repair_mode > 0.999f)
        {
            return;
        }

        if (train.turn_snowplow_mode_coroutine_running)
        {
            return;
        }

        if (train.connect())
        {
            if (train.connect_status)
            {
                disconnect_indicator.gameObject.SetActive(true);
            }
            set_target_after_connect();
            set_controls_for_train_type();
            pathanalizer.target_wagons_indicator_full.Re_set_wagons_indicator_full_after_connect();
            inverted_index_wagon_need_recalculate = true;
            if (train.all_power_status)
            {
                StartCoroutine(EnableAllPower());

            }
        }
    }

    /// <summary>
    /// Toggles repair mode for a stopped, uncollided train with a repair wagon, unless a toggle or
    /// a recovery is running. Turning off hides the highlighted path at once; turning on asks for
    /// the highlight after one second.
    /// </summary>
    void Repair()
    {
        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }

        if (train.contains_repair_wagon && train.speed < 0.01f && !train.train_collided && !train.turn_repair_mode_coroutine_running)
        {
            if (train.repair_mode > 0.999f)
            {
                pathanalizer.highlight_repair_path_hide();
            }
            if (train.repair_mode < 0.001f)
            {
                // highlight_repair_path_with_check tests repair_mode again, so if the mode was
                // turned off within that second nothing is highlighted.
                Invoke("highlight_repair_path_with_check", 1f);
            }
            train.turn_repair_mode();
        }
    }
    /// <summary>
    /// Uses the same press timing as horn: type 0 records the press, type 1 starts
    /// turn_snowplow_mode_coroutine(1, 1) once the press exceeds 0.2, and type 2 starts (0, 1) for
    /// a short press or (1, 1) for a long one. Each start is skipped while a snowplow coroutine is
    /// already running.
    /// </summary>
    void SnowPlow(int type)
    {
        if (train.contains_snowplow_wagon && !train.train_collided)
        {
            if (type == 0)
            {
                snowplow_pressed_time = timer;
            }
            if (type == 1 && timer > snowplow_pressed_time + 0.2f && !train.turn_snowplow_mode_coroutine_running)
            {
                StartCoroutine(train.turn_snowplow_mode_coroutine(1, 1));
            }
            if (type == 2)
            {
                if (timer < snowplow_pressed_time + 0.2f)
                {
                    if (!train.turn_snowplow_mode_coroutine_running)
                    {
                        StartCoroutine(train.turn_snowplow_mode_coroutine(0, 1));
                    }
                }
                else
                {
                    if (!train.turn_snowplow_mode_coroutine_running)
                    {
                        StartCoroutine(train.turn_snowplow_mode_coroutine(1, 1));
                    }
                }
            }
        }

    }
    void highlight_repair_path_with_check()
    {
        if (train.repair_mode > 0.001f)
        {
            pathanalizer.highlight_repair_path();
        }
    }

    /// <summary>
    /// Awards recovery points, then handles a type 8 target whose first wagon has not collided. In
    /// free hunt mode the task is marked complete only if that wagon is still active, and the
    /// target is cleared either way; otherwise the mission moves on to the next target and shows
    /// it.
    /// </summary>
    public void RecoveryComplete()
    {
        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        score_add += score_recovery;
        if (currentTarget >= 0)
        {
            if (free_hunt_mode)
            {
                if (targets[currentTarget].type == 8 && !targets[currentTarget].wagons_tc[0].collided)
                {
                    if (targets[currentTarget].wagons_tc[0].gameObject.activeSelf)
                        targets[currentTarget].completeTime = timer;
                    set_target_to_none();
                }
            }
            else
            {
                if (targets[currentTarget].type == 8 && !targets[currentTarget].wagons_tc[0].collided)
                {
                    currentTarget++;
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
                }
            }
        }
    }
    /// <summary>
    /// Outside free hunt mode, a type 9 target ends the mission only when it is the last target and
    /// its first wagon's bot train is enabled; any other target restarts the periodic repair check.
    /// </summary>
    public void RepairComplete(bool with_points)
    {
        if (with_points) score_add += score_repair;

        if (!free_hunt_mode)
        {
            if (targets[currentTarget].type == 9)
            {
                if (currentTarget >= targets.Length - 1 && targets[currentTarget].wagons_tc[0].dt != null && targets[currentTarget].wagons_tc[0].dt.enabled)
                {

                    audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                    mission_complete_window();
                }
            }
            else
            {
                // Stopping by name before starting keeps a single running instance of the check.
                StopCoroutine("Check_Repair_Tagget_Pereodicaly");
                StartCoroutine("Check_Repair_Tagget_Pereodicaly");
            }
        }
        else
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        }

    }

    public void WheelRepairComplete()
    {
        // The int cast truncates: with score_repair 25 this adds 12.
        score_add += (int)(score_repair * 0.5f);
        audiomanager.Play_UI_Sound(audiomanager.objective_complete);
        // The speed limit is hidden only when no broken-wheel wagon remains and the indicator is
        // still active in the hierarchy.
        if (!train.contains_broken_wheels_wagon && speed_limit.gameObject.activeInHierarchy)
        {
            StartCoroutine(ShowSpeedLimit(false));
        }
    }

    /// <summary>
    /// Returns true when every wagon of the current target moves strictly slower than
    /// maximum_speed, stopping at the first wagon that does not. A negative currentTarget gives
    /// false, and an empty wagon list gives true.
    /// </summary>
    bool check_all_target_wagons_speed(float maximum_speed)
    {
        if (currentTarget < 0)
            return false;
        bool check = true;
        for (int i = 0; i < targets[currentTarget].wagons_tc.Length; i++)
        {
            if (targets[currentTarget].wagons_tc[i].ftcur.speed >= maximum_speed)
            {
                check = false;
                break;
            }
        }
        return check;
    }

}
