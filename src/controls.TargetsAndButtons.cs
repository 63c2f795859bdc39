/*
 * Drives mission target progression and the in-game buttons for the controlled train. Connection
 * changes run set_target_after_connect, which uses the wagon checks to choose the next
 * currentTarget, awards score, and updates pathanalizer's target display and
 * signal_arrow_on_screen's arrow. Button handlers switch track, reverse, pause, restart and toggle
 * sound, music and crane mode, saving user prefs where needed. Coroutines poll every delay (or
 * time_check_delay) for snow clearing, accidents, train switches, stopping the runaway train and
 * passenger timetables. They share currentTarget, score_add, the targets array and the
 * check_*_running flags, and coroutines started by string name are stopped by that same string.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    //--------------------------------------------------------------
    private bool check_all_target_wagons_are_connected(int target_to_check = -1)
    {
        // -1 is the default meaning "use currentTarget", so an explicit index of -1 can't be
        // checked; any other negative index returns false below.
        if (target_to_check == -1)
        {
            target_to_check = currentTarget;
        }

        // currentTarget holds negative values such as -10 when no target is active; this exit and
        // the null exit below leave all_target_wagons_are_connected unchanged.
        if (target_to_check < 0)
        {
            return false;
        }

        if (targets[target_to_check].wagons_tc_full == null)
        {
            return false;
        }

        TrainCollisionMain tc;
        // Uses wagons_tc_full, not wagons_tc. Any wagon whose collision_type isn't 0 fails the
        // whole target, e.g. types {0, 0, 1} return false at the third wagon. An empty array
        // counts as connected.
        for (int i = 0; i < targets[target_to_check].wagons_tc_full.Length; i++)
        {
            tc = targets[target_to_check].wagons_tc_full[i];
            if (tc.collision_type != 0)
            {
                // The result is cached in all_target_wagons_are_connected as well as returned.
                all_target_wagons_are_connected = false;
                return false;
            }
        }

        all_target_wagons_are_connected = true;
        return true;
    }
    //--------------------------------------------------------------
    private bool is_target_wagon_in_target(int target_num)
    {
        // Compares by reference the train's wagon at index_for_target with each wagon of the
        // target, returning on the first match. This is how the connect search ties a target to
        // the wagon the train just coupled.
        int targets_tc_length = targets[target_num].wagons_tc.Length;
        for (int i = 0; i < targets_tc_length; i++)
        {
            if (train.wagon_tc[train.index_for_target] == targets[target_num].wagons_tc[i])
            {
                return true;
            }
        }
        return false;
    }
    //--------------------------------------------------------------
    private bool is_clicked_wagon_in_target(int target_num)
    {
        // Same linear reference search as is_target_wagon_in_target, but for clicked_wagon.
        int targets_tc_length = targets[target_num].wagons_tc.Length;
        for (int i = 0; i < targets_tc_length; i++)
        {
            if (clicked_wagon == targets[target_num].wagons_tc[i])
            {
                return true;
            }
        }
        return false;
    }
    //--------------------------------------------------------------
    private void set_target_after_connect()
    {
        // free_hunt_mode targets
        if (minimap_enabled && free_hunt_mode)
        {
            // In free hunt the minimap target marker is shown only while the train is coupled to
            // something.
            if (train.connect_status)
            {
                minimapTarget.SetActive(true);
            }
            else
            {
                minimapTarget.SetActive(false);
            }
        }

        // A station target's path reservation for this train is released on every connect or
        // disconnect, before any branch, so a reservation is never carried across a coupling
        // change.
        if (currentTarget >= 0 && targets[currentTarget].type == TargetType.station)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
            target_path_reserved = false;
        }

        // Free hunt and uncoupled: point the arrow back at the player's train, clear the displayed
        // target, reset wagon colours and return with currentTarget unchanged.
        if (free_hunt_mode == true && train.connect_status == false)
        {
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            pathanalizer.displaytarget_by_num_queue(-1, 0, 1);

            if (currentTarget >= 0)
            {
                if (targets[currentTarget].type == TargetType.spot_to_target || targets[currentTarget].type == TargetType.station)
                {
                    int c = targets[currentTarget].wagons_tc.Length;
                    for (int i = 0; i < c; i++)
                    {
                        targets[currentTarget].wagons_tc[i].set_free_to_defaultcolor();
                    }
                }
            }

            if (currentTarget >= 0)
            {
                // A type-8 target whose first wagon has collided keeps the arrow on that wagon
                // instead of the train.
                if (targets[currentTarget].type == 8 && targets[currentTarget].wagons_tc[0].collided == true)
                {
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                }
                if (targets[currentTarget].type == TargetType.train_switch)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                }
            }
            return;
        }
        else if (free_hunt_mode == true && train.connect_status == true)
        {
            // Free hunt and coupled: first settle the target that was active, then search for a
            // new one from the coupled wagon.
            signal_arrow_on_screen.Set_Train_to_Display(null);

            // completeTime below -99 marks a target as not done (the reset pass writes -100).
            // Stamping it with timer makes this reward pay out once per station.
            if (train.connect_status == true && currentTarget >= 0 && targets[currentTarget].type == TargetType.station && targets[currentTarget].completeTime < -99 && pathanalizer.check_wagons_is_on_station(currentTarget)) 
            {
                score_add += score_free_train_transportation;
                targets[currentTarget].completeTime = timer;
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
            }

            // -10 is the "nothing found" marker that the later blocks test for.
            lastTargetBeforeConnect = currentTarget;
            currentTarget = -10;

            // Finds the first target tied to the freetrain (ft.name) of the coupled wagon: by the
            // target object's name for a station, or for a spot_to_target with station == 1; by
            // targetString containing the name for a station; or by the wagon being listed in a
            // train_switch target.
            for (int i = 0; i < targets.Length; i++)
            {
                if (ReferenceEquals(targets[i].gameobject, null) == false)
                {
                    if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.station)
                    {
                        if (targets[i].completeTime < -99)
                        {
                            // Points at the entry just before the unfinished station. If that
                            // entry is a spot_to_target and all its wagons are connected, the
                            // shared block further down advances onto the station.
                            currentTarget = i - 1;
                            break;
                        }
                    }
                    else if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.spot_to_target && targets[i].station == 1)
                    {
                        // From a matching spot, walks forward to the next station entry and
                        // applies the same unfinished test to it.
                        i++;
                        while (targets[i].type != TargetType.station)
                        {
                            i++;
                            if (i >= targets.Length)
                            {
                                break;
                            }
                        }

                        if (targets[i].completeTime < -99)
                        {
                            currentTarget = i - 1;
                            break;
                        }
                    }
                }
                else if (targets[i].type == TargetType.station && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) == true && targets[i].completeTime < -99)
                {
                    // Looks forward from this station for a target that names the freetrain and
                    // lists the coupled wagon, then backward if none is found. The outer search
                    // stops here either way, so currentTarget may still be -10.
                    bool search_in_forward = false;
                    for (int j = i; j < targets.Length; j++)
                    {
                        if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) == true && is_target_wagon_in_target(j) == true)
                        {
                            search_in_forward = true;
                            currentTarget = j;
                            break;
                        }
                    }

                    if (search_in_forward == true)
                    {
                        break;
                    }

                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) == true && is_target_wagon_in_target(j) == true)
                        {
                            currentTarget = j;
                            break;
                        }
                    }
                    break;
                }
                else if (targets[i].type == TargetType.train_switch && targets[i].completeTime < -99 && is_target_wagon_in_target(i) == true)
                {
                    // While the unsorted freetrain assignment runs, keeps the target just before
                    // this switch when that was the one active before coupling, instead of jumping
                    // to the switch.
                    if (set_target_to_freetrain_unsorted_running == true && lastTargetBeforeConnect == i - 1)
                    {
                        currentTarget = i - 1;
                        break;
                    } else
                    {
                        currentTarget = i;
                        break;
                    }
                }
            }

            // Every matching target is already complete. This pass reopens them by writing -100 to
            // completeTime, and the first match chooses the new currentTarget, so a freetrain's
            // deliveries can repeat.
            if (currentTarget == -10)
            {
                // skip stays true until the first match picks currentTarget; later matches are
                // only reopened.
                bool skip = true;
                for (int i = 0; i < targets.Length; i++)
                {
                    if (ReferenceEquals(targets[i].gameobject, null) == false)
                    {
                        if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.station)
                        {
                            targets[i].completeTime = -100;
                            if (skip == true)
                            {
                                skip = false;
                                currentTarget = i - 1;
                            }
                        }
                        else if (targets[i].gameobject.name == train.wagon_tc[train.index_for_target].ft.name && targets[i].type == TargetType.spot_to_target && targets[i].station == 1)
                        {
                            i++;
                            while (targets[i].type != TargetType.station)
                            {
                                i++;
                                if (i >= targets.Length)
                                {
                                    break;
                                }
                            }

                            targets[i].completeTime = -100;
                            if (skip == true)
                            {
                                skip = false;
                                currentTarget = i - 1;
                            }
                        }
                    }
                    else if (targets[i].type == TargetType.station && targets[i].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) == true)
                    {
                        // A station matched by targetString is reopened, and if no target is
                        // chosen yet a forward search picks one listing the coupled wagon.
                        targets[i].completeTime = -100;
                        if (skip == true)
                        {
                            // skip attempt in forward direction
                            for (int j = i; j < targets.Length; j++)
                            {
                                if (targets[j].targetString.Contains(train.wagon_tc[train.index_for_target].ft.name) == true && is_target_wagon_in_target(j) == true)
                                {
                                    skip = false;
                                    currentTarget = j;
                                    break;
                                }
                            }
                        }
                    }
                }
            }


            // Still nothing: fall back to the previous type-8 target if its first wagon collided,
            // otherwise show no target and stop station polling.
            if (currentTarget == -10)
            {
                if (lastTargetBeforeConnect >= 0 && targets[lastTargetBeforeConnect].type == 8)
                {
                    if (targets[lastTargetBeforeConnect].wagons_tc[0].collided == true)
                    {
                        currentTarget = lastTargetBeforeConnect;
                        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                    }
                }

                if (currentTarget == -10)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    // A coroutine started with StartCoroutine(string) can only be stopped with the
                    // same string, so this name must match the start calls.
                    StopCoroutine("Check_Target_Pereodicaly");
                    check_target_pereodicaly_running = false;
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                }

                return;
            }

            // A chosen train switch is displayed only if it differs from the earlier target.
            // Station polling and the earlier target's reservation are then dropped, and the
            // method returns either way.
            if (targets[currentTarget].type == TargetType.train_switch)
            {
                if (currentTarget != lastTargetBeforeConnect)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    if (check_target_pereodicaly_running == true)
                    {
                        StopCoroutine("Check_Target_Pereodicaly");
                        check_target_pereodicaly_running = false;
                        // Releases the reservation made for the target that was active before
                        // coupling, using its station and path.
                        pathanalizer.dereserve_station_path(targets[lastTargetBeforeConnect].station, targets[lastTargetBeforeConnect].path, train.train_id);
                        target_path_reserved = false;
                    }
                }

                return;
            }

        }

        // Targets of type 5 need nothing further after a connection change.
        if (targets[currentTarget].type == 5)
        {
            return;
        }

        // Reached outside free hunt, and in free hunt when the chosen target isn't a switch. A
        // spot whose wagons are all connected is done, so the method moves to the next target and
        // sets it up by type.
        if (check_all_target_wagons_are_connected() == true && targets[currentTarget].type == TargetType.spot_to_target)
        {
            currentTarget++;
            // Score and the completion sound for coupling are given only outside free hunt.
            if (free_hunt_mode == false)
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                score_add += score_free_train_connect;
            }

            if (targets[currentTarget].type == TargetType.train_switch)
            {
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                signal_arrow_on_screen.Set_Train_to_Display(null);
            }

            if (targets[currentTarget].type == TargetType.clear_snow_by_train)
            {
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                signal_arrow_on_screen.Set_Train_to_Display(null);
                // The snow coroutine sets its own running flag once it passes its type check.
                StartCoroutine("Check_Snow_Pereodicaly_For_Clean");
            }

            if (targets[currentTarget].type == 6)
            {
                PrepareTrainSwitchTarget();
            }

            // Checkpoints skip this setup; the checkpoint block at the end of the method handles
            // them.
            if (targets[currentTarget].type != TargetType.checkpoint)
            {
                // Outside free hunt a type-8 target is shown as a spot with the path highlight
                // hidden, and only while its first wagon is collided; otherwise nothing is
                // displayed for it.
                if (free_hunt_mode == false && targets[currentTarget].type == 8)
                {
                    if (targets[currentTarget].wagons_tc[0].collided == true) {
                        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                        pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                        pathanalizer.highlight_target_path_hide();
                    }
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                }

                if (targets[currentTarget].type == TargetType.spot_to_target)
                {
                    if (free_hunt_mode == true)
                    {
                        signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    }
                    else
                    {
                        // Outside free hunt a new spot target gets a freetrain assigned and an
                        // accident watcher for its wagons.
                        set_target_to_freetrain();
                        StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                    }
                }

                if (targets[currentTarget].type == TargetType.station)
                {
                    // The flag guard keeps a second station-polling coroutine from starting.
                    if (check_target_pereodicaly_running == false)
                    {
                        StartCoroutine("Check_Target_Pereodicaly");
                    }
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                }
            }
        }
        else
        {
            // Either not every wagon is connected or the target isn't a spot. In free hunt,
            // station polling stops and a spot target gets a freetrain again, unless the unsorted
            // assignment is running and a switch follows.
            if (free_hunt_mode == true)
            {
                StopCoroutine("Check_Target_Pereodicaly");
                check_target_pereodicaly_running = false;
                if (targets[currentTarget].type == TargetType.spot_to_target)
                {
                    if (set_target_to_freetrain_unsorted_running == false || targets[currentTarget + 1].type != TargetType.train_switch)
                    {
                        set_target_to_freetrain();
                        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    }
                }
            }

            // A station with no polling running: if all wagons are coupled, display it and poll;
            // if the loose wagons are already on the station, only poll; otherwise fall back to
            // showing the spot and reassigning the freetrain.
            if (targets[currentTarget].type == TargetType.station && check_target_pereodicaly_running == false)
            {
                if(check_all_target_wagons_are_connected() == true)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    StartCoroutine("Check_Target_Pereodicaly");
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                } 
                else if (pathanalizer.check_wagons_is_on_station(currentTarget)) // если все "ручные" вагоны на станции
                {
                    StartCoroutine("Check_Target_Pereodicaly");
                }
                else
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                }
            }
        }


        // Runs after both branches, including right after advancing from a spot. A checkpoint with
        // wagons that aren't all connected steps back to a preceding spot target and subtracts
        // score_free_train_connect.
        if (targets[currentTarget].type == TargetType.checkpoint)
        {
            if (ReferenceEquals(targets[currentTarget].gameobject, null) == false || ReferenceEquals(targets[currentTarget].wagons_tc, null) == false)
            {
                if (check_all_target_wagons_are_connected() == true)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                }
                else
                {
                    if (currentTarget > 0 && targets[currentTarget - 1].type == TargetType.spot_to_target)
                    {
                        score_add -= score_free_train_connect;
                        currentTarget -= 1;
                    }
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                }
            }
        }
    }

    private void Switch_switch()
    {
        //if recovery mode than button dont work
        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }

        audiomanager.Play_UI_Sound(audiomanager.arrow_switch, 0.5f);
        // Flips the selected switch (switch_num) in the train's travel direction (increment). The
        // repair path highlight is then rebuilt, because the route it shows may have changed.
        pathanalizer.switch_switch(pathanalizer.switch_num, train.increment);

        if (pathanalizer.highlight_repair_path_state() == true)
        {
            pathanalizer.highlight_repair_path();
        }
    }
    //--------------------------------------------------------------

    //--------------------------------------------------------------
    private void Open_Door()
    {
        // Doors open only when the train hasn't collided and allows it.
        if (train.train_collided == false && train.allow_door_open == true)
        {
            train.open_door();
        }
    }
    //--------------------------------------------------------------
    private void Reverse()
    {
        // Debounce: after a reversal at timer 5.00, calls return until timer reaches 5.10.
        if(reversed_last_time + 0.1f > timer) {
              return;
        }

        //if recovery mode than button dont work
        if (train.repair_mode > 0.999f && recovery_in_progress())
        {
            return;
        }

        //cant reverse while snowplow mode turned on and in train reverse coroutine.
        if (train.turn_snowplow_mode_coroutine_running == true)
        {
            return;
        }

        // Also refused in the first 0.05 s of timer. reversed_last_time is set only when a
        // reversal is actually attempted.
        if (train.train_collided == false && timer > 0.05f)
        {
            reversed_last_time = timer;
            bool reversed_before = train.reversed;
            train.reverse();
            // train.reverse may decline, so the sound, lights, camera update, sediment effect,
            // path highlight and inverted_index_wagon toggle happen only when reversed actually
            // changed.
            if (reversed_before != train.reversed)
            {
                audiomanager.Play_UI_Sound(audiomanager.side_switch);
                if (train.headlight_status == true)
                {
                    // Turning the lights on again applies them to the new direction of travel.
                    train.TurnOnLights();
                }
                disablefarobjects.set_update_during_camera_change();

                if (sediment_mode_value == 1)
                {
                    StartCoroutine(sediment.SetMaximumSubstractOpacityDuringFastMove());
                }

                if (pathanalizer.highlight_repair_path_state() == true)
                {
                    pathanalizer.highlight_repair_path();
                }

                // Keeps the wagon index order in step with which end of the train now leads.
                inverted_index_wagon = !inverted_index_wagon;
            }
        }
    }
    //--------------------------------------------------------------
    private void reverse_selected_train()
    {
        // Looks up the object named train_to_reverse and reverses its DummyTrain.
        GameObject.Find(train_to_reverse).GetComponent<DummyTrain>().reverse();
    }
    //--------------------------------------------------------------
    private void Menu()
    {
        // In freeplay, points are saved before the exit question is shown.
        if (freeplay)
        {
            SavePointsPref();
        }
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        exit_to_menu_question_window();
    }
    //--------------------------------------------------------------
    private void Pause()
    {
        // Prefs are saved on both pause and unpause.
        SaveUserPrefs();
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        if (pause)
        {
            transparent_interface.gameObject.SetActive(true);
            cur_pause_image.sprite = pause_sprite;
            menu_image.gameObject.SetActive(false);
            save_image.gameObject.SetActive(false);
            cur_fxsound_image.gameObject.SetActive(false);
            cur_music_image.gameObject.SetActive(false);
            cur_crane_mode_image.gameObject.SetActive(false);
            // Unpausing restores normal time and audio and keeps the screen awake during play.
            Time.timeScale = 1;
            AudioListener.pause = false;
            pause = false;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        else
        {
            // Pausing hides the ad banner, closes the minimap and shows the menu controls; the
            // save button appears only in freeplay.
            Advertisment.AD.HideBanner();
            if (minimap_enabled)
            {
                minimap(false, false);
            }
            transparent_interface.gameObject.SetActive(false);
            cur_pause_image.sprite = unpause_sprite;
            menu_image.gameObject.SetActive(true);
            if (freeplay)
            {
                save_image.gameObject.SetActive(true);
            }
            
            cur_fxsound_image.gameObject.SetActive(true);
            cur_music_image.gameObject.SetActive(true);
            cur_crane_mode_image.gameObject.SetActive(true);

            // timeScale 0 makes Time.deltaTime 0 and stalls WaitForSeconds, freezing physics and
            // the polling coroutines; sleep goes back to the system setting.
            Time.timeScale = 0;
            AudioListener.pause = true;
            pause = true;
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
    //--------------------------------------------------------------
    private void Restart()
    {
        // Closes the open panels first. If the game is paused, Pause() unpauses it and itself
        // plays the click and saves prefs, so the else branch does both only when not paused.
        if (messagesPanel.activeSelf)
        {
            messages();
        }

        if (savePanel.activeSelf)
        {
            Save();
        }

        if (minimap_enabled)
        {
            minimap(false, false);
        }

        if (pause)
        {
            Pause();
        }
        else
        {
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            SaveUserPrefs();
        }

        restart_window();
    }
    //--------------------------------------------------------------
    private void FXSound()
    {
        // A listener volume of 0 is the muted state; the icon follows it.
        if (AudioListener.volume == 0f)
        {
            cur_fxsound_image.sprite = fxsound_sprite;
            // Unmuting restores the stored volume only above 0.05; e.g. a stored 0.03 becomes 1 so
            // that unmuting is audible.
            if (fxvolume_value > 0.05f)
            {
                AudioListener.volume = fxvolume_value;
            }
            else
            {
                fxvolume_value = 1f;
                AudioListener.volume = 1f;
            }
            // The click plays only on unmute, since at volume 0 it couldn't be heard.
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
        else
        {
            // Muting zeroes fxvolume_value too, so the saved prefs record mute.
            cur_fxsound_image.sprite = fxsound_sprite_disabled;
            AudioListener.volume = 0f;
            fxvolume_value = 0f;
        }
        SaveUserPrefs();
    }
    //--------------------------------------------------------------
    private void Music()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        // The state comes from whether the music source is playing, not from a stored flag.
        if (audiomanager.sounds[audiomanager.music].source.isPlaying)
        {
            cur_music_image.sprite = music_sprite_disabled;
            audiomanager.Stop(audiomanager.music);
            musicvolume_value = 0f;
        }
        else
        {
            cur_music_image.sprite = music_sprite;
            // A stored volume below 0.05 is raised to 1 before playing; otherwise the source keeps
            // its volume.
            if (musicvolume_value < 0.05f)
            {
                audiomanager.sounds[audiomanager.music].source.volume = 1f;
                musicvolume_value = 1f;
            }
            audiomanager.Play(audiomanager.music);
        }
        SaveUserPrefs();
    }
    //--------------------------------------------------------------
    private void Crane_mode()
    {
        audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        // Only flips crane_mode and its icon; prefs aren't saved here.
        if (crane_mode == true)
        {
            cur_crane_mode_image.sprite = crane_mode_sprite_disabled;
            crane_mode = false;
        }
        else
        {
            cur_crane_mode_image.sprite = crane_mode_sprite;
            crane_mode = true;
        }
    }
    //--------------------------------------------------------------
    IEnumerator Show_Transparent_Interface()
    {
        // Fades the overlay in after 0.3 s, rising 1.5 alpha per second to 1 (about 0.67 s), then
        // falls 1 per second and stops just under 0.6. It runs in scaled time and so halts while
        // paused.
        float animtime = 0;
        transparent_interface.alpha = 0;

        yield return new WaitForSeconds(0.3f);

        while (animtime < 1)
        {
            animtime += Time.deltaTime * 1.5f;
            transparent_interface.alpha = animtime;
            yield return null;
        }
        while (animtime > 0.6f)
        {
            animtime -= Time.deltaTime;
            transparent_interface.alpha = animtime;
            yield return null;
        }
    }
    //--------------------------------------------------------------
    IEnumerator Check_Target_Pereodicaly_Stop_Crazy_Train()
    {
        yield return delay;
        while (true)
        {
            // Runaway-train mission: success needs both the player's train and dummytrain below
            // 0.02 speed with neither collided. Stopping with a collision, or dummytrain colliding
            // while moving, fails it. Each outcome ends the loop.
            if (train.calc_speed < 0.02f && dummytrain.calc_speed < 0.02f)
            {
                if (train.train_collided == false && dummytrain.train_collided == false)
                {
                    // Sets dummytrain's crash_brake_force to its brake_force.
                    dummytrain.crash_brake_force = dummytrain.brake_force;
                    score_add += score_crazy_train_stop;
					audiomanager.Play_UI_Sound(audiomanager.mission_complete);
					mission_complete_window();
                    break;
                }
                else
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_fail);
                    mission_fail_window();
                    break;
                }
            }
            else if (dummytrain.train_collided == true)
            {
				audiomanager.Play_UI_Sound(audiomanager.mission_fail);

				mission_fail_window();
                break;
            }

            yield return delay;
        }
    }
    //--------------------------------------------------------------
    IEnumerator Set_Color_Delayed()
    {
        // Waits one frame before colouring the found freetrain's wagon by its train_id;
        // find_freetrain_by_wagon_result must still index the current target's wagons then.
        yield return 0;
        signal_arrow_on_screen.targets[currentTarget].wagons_tc[find_freetrain_by_wagon_result].ftcur.set_selected_color_by_train_id(targets[currentTarget].wagons_tc[find_freetrain_by_wagon_result].train_id);
    }
    //--------------------------------------------------------------
    public void Check_Snow_Pereodicaly_For_Clean_Run()
    {
        // The flag keeps overlapping snow checks from running.
        if (!check_snow_pereodicaly_for_clean_running)
        {
            StartCoroutine(Check_Snow_Pereodicaly_For_Clean());
        }
    }
    //--------------------------------------------------------------
    IEnumerator Check_Snow_Pereodicaly_For_Clean()
    {
        // Outside free hunt the check runs only for a clear_snow_by_train target. In free hunt it
        // always checks the entry at targets.Length - 2.
        if (free_hunt_mode == false && targets[currentTarget].type != TargetType.clear_snow_by_train)
        {
            yield break;
        }

        check_snow_pereodicaly_for_clean_running = true;

        int check_target = currentTarget;
        if (free_hunt_mode == true)
        {
            check_target = targets.Length - 2;
        }

        yield return delay;

        int i = 0;
        int endIndex = Snowdrifts.SD.GetSnowdriftsCount();
        // When station isn't -1, station and path give a half-open range of snowdrift indices:
        // station 3 and path 7 check drifts 3 to 6. Otherwise all drifts are checked.
        if (targets[check_target].station != -1)
        {
            i = targets[check_target].station;
            endIndex = targets[check_target].path;
        }

        bool fullyClear = true;

        for (; i < endIndex; i++)
        {

            // The first uncleared drift ends this pass, and the signal arrow points at it while a
            // snow target is current. Another pass needs a new start through
            // Check_Snow_Pereodicaly_For_Clean_Run.
            if (Snowdrifts.SD.GetSnowdriftIsClear(i) == false)
            {
                if (currentTarget >= 0 && targets[currentTarget].type == TargetType.clear_snow_by_train)
                {
                    pathanalizer.target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(i);
                }

                fullyClear = false;
                check_snow_pereodicaly_for_clean_running = false;
                yield break;
            }            
            // One frame passes per checked drift, so checking n drifts takes at least n frames.
            yield return null;
        }

        if (fullyClear == true)
        {
            // Every drift in range is clear: award score and advance, or complete the mission if
            // this was the last target.
            score_add += score_free_train_transportation;
            if (currentTarget < targets.Length - 1)
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete);
                if (free_hunt_mode == false)
                {
                    targets[currentTarget].completeTime = timer;
                }
                currentTarget++;
                if (free_hunt_mode == true)
                {
                    // Free hunt restarts at target 0, stamps the snow entry as done, clears the
                    // display and spawns fresh random snowdrifts.
                    currentTarget = 0;
                    targets[targets.Length - 2].completeTime = timer;
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                    Snowdrifts.SD.RunRandomSnowdriftsGenerator();
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                }
            }
            else {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete);
                mission_complete_window();
            }
        }
        
        check_snow_pereodicaly_for_clean_running = false;
    }
    //--------------------------------------------------------------
    IEnumerator Check_Target_Pereodicaly_For_Accident()
    {
        // Watches the target active at start and exits as soon as currentTarget changes. A wagon
        // with collision_type 1 whose current freetrain (ftcur) has collided counts as an
        // accident.
        int check_target = currentTarget;
        bool collided = false;

        yield return delay;

        while (collided == false)
        {
            if (currentTarget != check_target)
            {
                yield break;
            }

            TrainCollisionMain tc;
            for (int i = 0; i < targets[check_target].wagons_tc.Length; i++)
            {
                tc = targets[check_target].wagons_tc[i];
                if (tc.collision_type == 1 && tc.ftcur.train_collided == true)
                {
                    collided = true;
                    break;
                }
            }

            yield return delay;
        }
        if (collided == true)
        {
            audiomanager.Play_UI_Sound(audiomanager.mission_fail);

            if (freeplay)
            {
                // Freeplay free hunt: show the dialog and drop to no target with the arrow on the
                // player's train.
                if (free_hunt_mode)
                {
                    dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1);
                    currentTarget = -10;
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                }
                else
                {
                    dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1);

                    // collided enters true and is recomputed only for spot_to_target entries. The
                    // loop therefore settles on the next spot_to_target after the failed one,
                    // wrapping to 0, whose wagons show no such collision, with one frame per
                    // probed entry.
                    bool skip = true;
                    while (skip == true)
                    {
                        check_target++;
                        if (check_target > targets.Length - 1)
                        {
                            check_target = 0;
                        }

                        // "is wagon in target" чекер collision_type работает ненадёжно. проверять будем по collided.
                        if (targets[check_target].type == TargetType.spot_to_target)
                        {
                            collided = false;
                            for (int i = 0; i < targets[check_target].wagons_tc.Length; i++)
                            {
                                TrainCollisionMain tc = targets[check_target].wagons_tc[i];
                                if (tc.collision_type == 1 && tc.ftcur.train_collided == true)
                                {
                                    collided = true;
                                    break;
                                }
                            }
                        }

                        if (collided == false)
                        {
                            currentTarget = check_target;
                            skip = false;
                        }
                        yield return 0;
                    }
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    // A fresh watcher is started by name for the new target and this one ends.
                    StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                    yield break;
                }

            } else
            {
                // Outside freeplay an accident fails the mission.
                mission_fail_by_accidend_window();
            }

        }
    }
    //--------------------------------------------------------------
    IEnumerator Check_Target_Pereodicaly_Train_Switch()
    {
        yield return delay;

        // Polls until the player's train is the one named by the switch target's object, meaning
        // control has passed to that train.
        while (train.name != targets[currentTarget].gameobject.name)
        {
            yield return delay;
        }
        score_add += score_free_train_transportation;
        audiomanager.Play_UI_Sound(audiomanager.objective_complete);

        // Score and sound are given even on the last target, but only earlier targets are stamped
        // done and advanced from.
        if (currentTarget < targets.Length - 1)
        {
            targets[currentTarget].completeTime = timer;
            currentTarget++;

            // The next target is set up by type the same way set_target_after_connect does after
            // coupling.
            if (targets[currentTarget].type == TargetType.spot_to_target && free_hunt_mode == false)
            {
                set_target_to_freetrain();
                pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                StartCoroutine("Check_Target_Pereodicaly_For_Accident");
            }

            if (targets[currentTarget].type == TargetType.station)
            {
                if (check_all_target_wagons_are_connected() == true)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    if (check_target_pereodicaly_running == false)
                    {
                        StartCoroutine("Check_Target_Pereodicaly");
                    }
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                } else
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                }
            }

            if (targets[currentTarget].type == TargetType.checkpoint && ReferenceEquals(targets[currentTarget].wagons_tc, null) == false)
            {
                if (check_all_target_wagons_are_connected() == true)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(null);
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                } 
                else
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(TargetType.spot_to_target, currentTarget, 1);
                }
            }
        }
    }

    IEnumerator Check_Passenger_Task_Time_Pereodicaly()
    {
        bool arrive = true;
        // If no checkpoint exists, target 0 is used.
        targetForCheck = 0;
        int arriveMessage = -1;
        int arriveMessage2 = -1;
        int departureMessage = -10;
        int departureMessage2 = -10;

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].type == TargetType.checkpoint)
            {
                targetForCheck = i;
                break;
            }
        }

        // timeLimit2 is the arrival time, timeLimit the departure time and timeLimit_fluctuation
        // the tolerance, all compared with timer in seconds.
        float timeArrive = targets[targetForCheck].timeLimit2;
        float timeDeparture = targets[targetForCheck].timeLimit;
        float timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
        txt_timelimit_name.gameObject.SetActive(true);
        txt_timelimit.gameObject.SetActive(true);
        txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];
        // Shown as mm:ss, e.g. 125 s gives "02:05".
        txt_timelimit.text = Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00");

        // Starting already stopped at the right station with doors closed marks the arrival
        // message as shown.
        if (train.doors_status == false && pathanalizer.check_train_is_on_station() == true &&
            pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path) == true)
        {
            arriveMessage = targetForCheck;
        }

        yield return delay;
        while (true)
        {
            if (arrive == true)
            {
                // The message markers start below any index and store targetForCheck once shown,
                // so each message appears once per checkpoint.
                if (arriveMessage < targetForCheck) // to avoid repeats
                {
                    if (currentTarget == targetForCheck) // we arrive to target
                    {
                        // The reminder is skipped when arriveMessage equals departureMessage, as
                        // happens when both were set for the same checkpoint.
                        if (arriveMessage != departureMessage && train.speed < 0.01f)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]); // "Прибудьте на станцию назначения!"
                        }
                        // Arrival time hh:mm hh:mm
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_arrive"] + " - " +
                            Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00"));
                        arriveMessage = targetForCheck;
                    }
                }
                if (arriveMessage2 < targetForCheck) // to avoid repeats
                {
                    if (currentTarget == targetForCheck && targets[currentTarget].type == TargetType.checkpoint && train.speed < 0.1f && train.doors_status == false &&
                        pathanalizer.check_train_is_on_station() == true && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path) == true) // we arrive to target
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"]); // "Откройте двери!" - "Open the doors!"
                        arriveMessage2 = targetForCheck;
                    }
                }

                // Doors must open at the right station, stopped, before timeArrive +
                // timeFluctuation; e.g. arrival 120 with tolerance 10 allows until timer 130.
                // Later fails the mission.
                if (timer < timeArrive + timeFluctuation)
                {
                    if (train.speed < 0.1f && pathanalizer.check_train_is_on_station() == true &&
                        pathanalizer.check_train_is_near_right_station(targets[targetForCheck].station, targets[targetForCheck].path) == true && train.doors_status == true)
					{
                        // Opening the doors at the last target ends the check; otherwise the
                        // departure phase begins.
                        if (targetForCheck < targets.Length - 1)
                        {
                            arrive = false;
                            txt_timelimit_name.text = LocalDictionary.dictionary["departure"];
                            txt_timelimit.text = Mathf.Floor(timeDeparture / 60).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60).ToString("00");

                        }
                        else // end of checkpoint targets
                        {
                            yield break;
                        }
                    }
                }
                else // time check fail
                {
                    mission_fail_window();
                    yield break;
                }
            }
            else // if arrive == false
            {
                if (departureMessage < targetForCheck && targets[currentTarget].type == TargetType.checkpoint && timer >= timeDeparture - 3) // departure - 3 = 3 secs before departure, to avoid repeats
                {
                    if (train.doors_status == true)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"]); // "Закройте двери!"
                    }

                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]); // "Прибудьте на станцию назначения!"
                    departureMessage = targetForCheck;
                }
                // The departure time is announced once currentTarget has moved past this
                // checkpoint and the train is nearly stopped.
                if (departureMessage2 < targetForCheck && currentTarget > targetForCheck && targets[currentTarget].type == TargetType.checkpoint && train.speed < 0.1f) // to avoid repeats
                {
                    // "Departure time hh:mm hh:mm" Отправление
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_departure"] + " - " +
                    Mathf.Floor(timeDeparture / 60).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60).ToString("00"));
                    departureMessage2 = targetForCheck;
                }
                // The train must exceed speed 1 within timeDeparture ± timeFluctuation. With
                // departure 200 and tolerance 10, moving off at 195 is accepted, at 185 fails, and
                // still waiting after 210 fails.
                if (timer < timeDeparture + timeFluctuation)
                {
                    if (targetForCheck < currentTarget && targets[currentTarget].type == TargetType.checkpoint)
                    {
                        if (train.speed > 1f && timer > timeDeparture - timeFluctuation)
                        {
                            // Leaving on time makes the current checkpoint the new one to check
                            // and loads its times.
                            arrive = true;
                            targetForCheck = currentTarget;
                            timeArrive = targets[targetForCheck].timeLimit2;
							timeDeparture = targets[targetForCheck].timeLimit;
                            timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
                            txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];
                            txt_timelimit.text = Mathf.Floor(timeArrive / 60).ToString("00") + ":" + Mathf.Floor(timeArrive % 60).ToString("00");
                        }
                        else if (train.speed > 1f && timer < timeDeparture - timeFluctuation)
                        {
                            mission_fail_window();
                            yield break;
                        }
                    }
                }
                else
                {
                    mission_fail_window();
                    yield break;
                }
            }
            // Timetable polling uses time_check_delay rather than delay.
            yield return time_check_delay;
        }
    }
}
