/*
 * Runs the mission objective flow of the controls class with coroutines that poll train state at
 * fixed delays and move currentTarget through the targets array. Each checker watches one kind of
 * target, such as a speed limit, stopping at a station, wagon sorting, passenger boarding or a
 * repair. On success it adds to score_add and plays a sound, then either sets up the next target's
 * display and checkers through pathanalizer and signal_arrow_on_screen, or opens the mission
 * complete or fail window. Running flags are set while their coroutine works and cleared on its
 * exit paths. Set_Target_Train_at_Start prepares the first target, and the last methods store
 * camera settings, best score and points in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Works in two phases. While the current target is type 7, it polls every speed_check_delay.
    /// It fails the mission once a positive timeLimit is passed by timer, and completes it once
    /// train.speed reaches the target's end value. Afterwards, if the train carries a broken-wheels
    /// wagon, it waits 10 seconds and then watches that wagon for overspeed. The running flag is
    /// set for the whole run and cleared on every exit.
    /// </summary>
    IEnumerator Check_Speed_Pereodicaly()
    {
        checkSpeedPereodicaly_running = true;
        yield return delay;
        // A negative currentTarget, such as the -10 set by set_target_to_none, skips the target
        // phase, so the array is never indexed with it.
        if (currentTarget >= 0)
        {
            // The type is re-read after every wait. If currentTarget moves to a target of another
            // type, the loop ends and control falls through to the broken-wheels phase.
            while (targets[currentTarget].type == 7)//speed limit
            {
                // A timeLimit of 0 or less turns the time check off. For example, a timeLimit of
                // 120 fails the mission once timer passes 120.
                if ((targets[currentTarget].timeLimit > 0) && (targets[currentTarget].timeLimit < timer))
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_fail, 1f);
                    mission_fail_window();
                    checkSpeedPereodicaly_running = false;
                    yield break;
                }

                // Reaching the end value completes the target: with end set to 80, a speed of
                // exactly 80 already wins.
                if (train.speed >= targets[currentTarget].end)
                {
                    score_add += score_crazy_train_stop;
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                    mission_complete_window();
                    checkSpeedPereodicaly_running = false;
                    yield break;
                }

                yield return speed_check_delay;
            }
        }

        if (train.contains_broken_wheels_wagon)
        {
            yield return new WaitForSeconds(10f);
            while (train.contains_broken_wheels_wagon)
            {
                // The overspeed threshold depends on allow_door_open: it is 61 when that flag is
                // true and 44 otherwise.
                float speedLimit = train.allow_door_open ? 61 : 44;
                if (speedLimit < train.speed)
                {
                    // The overspeed must still hold after a 5-second wait, and the wagon must
                    // still be broken, before anything happens. Slowing below the limit inside
                    // that window avoids the penalty.
                    yield return delay_5sec;
                    if ((speedLimit < train.speed) && train.contains_broken_wheels_wagon)
                    {
                        int wagon = train.GetBrokenWheelsWagon();
                        // When the broken wagon belongs to this train itself, the whole train
                        // breaks down whenever Random.value exceeds 0.2, which is about 80% of the
                        // time, and otherwise only that wagon is forced to collide. A broken wagon
                        // on another train is always forced to collide.
                        if (train == train.wagon_tc[wagon].mt_this_train)
                        {
                            if (UnityEngine.Random.value > 0.2f)
                            {
                                train.BrakedownTrain();
                            }
                            else
                            {
                                train.wagon_tc[wagon].ForceCollide();
                            }
                        }
                        else
                        {
                            train.wagon_tc[wagon].ForceCollide();
                        }

                        // One frame passes after the breakdown or collision before the fail window
                        // opens. In freeplay no window is shown and the coroutine simply ends.
                        yield return null;

                        if (!freeplay)
                        {
                            mission_fail_window();
                        }

                        checkSpeedPereodicaly_running = false;
                        yield break;
                    }
                }
                yield return speed_check_delay;
            }
        }
        checkSpeedPereodicaly_running = false;
    }

    /// <summary>
    /// Fades the speed_limit group in or out over about one second, because alpha changes by
    /// Time.deltaTime each frame. Showing always sets the label text, even when the group is
    /// already visible, but fades only when the group was inactive. Hiding fades alpha down to 0
    /// and then deactivates the object.
    /// </summary>
    IEnumerator ShowSpeedLimit(bool show)
    {
        if (show)
        {
            speed_limit_text.text = train.allow_door_open ? "100" : "70";
            if (!speed_limit.gameObject.activeInHierarchy)
            {
                speed_limit.gameObject.SetActive(true);
                speed_limit.alpha = 0;
                // Waits one frame after activation so that the fade starts from alpha 0.
                yield return null;
                while (speed_limit.alpha < 1)
                {
                    speed_limit.alpha += Time.deltaTime;
                    yield return null;
                }
            }
        }
        else
        {
            if (speed_limit.gameObject.activeInHierarchy)
            {
                while(speed_limit.alpha > 0)
                {
                    speed_limit.alpha -= Time.deltaTime;
                    yield return null;
                }
                speed_limit.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// After the first delay it checks every speed_check_delay. It fails the mission once timer
    /// passes missionTimelimit, unless missionProgress already reports completion. Its only exit is
    /// that failure, so it keeps polling after the mission is complete.
    /// </summary>
    IEnumerator Check_Mission_Time_Limit_Pereodicaly()
    {
        yield return delay;
        while (true)
        {
            if ((missionTimelimit < timer) && !missionProgress.mission_complete)
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_fail, 1f);
                mission_fail_window();
                yield break;
            }

            yield return speed_check_delay;
        }
    }

    /// <summary>
    /// Polls every delay for a type 9 target. The target's index must be at least targets.Length -
    /// 1, so only the last target qualifies. The mission completes once that target's first wagon
    /// has a dt component that exists and is enabled.
    /// </summary>
    IEnumerator Check_Repair_Tagget_Pereodicaly()
    {
        yield return delay;
        bool objective_complete = false;

        while (!objective_complete)
        {
            if ((targets[currentTarget].type == 9) && (currentTarget >= targets.Length - 1))
            {
                if((targets[currentTarget].wagons_tc[0].dt != null) && (targets[currentTarget].wagons_tc[0].dt.enabled))
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                    mission_complete_window();
                    objective_complete = true;
                }
            }

            yield return delay;
        }
    }

    /// <summary>
    /// Handles a type 5 target. It waits until the train is slower than 0.1 and inside the target's
    /// station path between start and end, then scores the target and moves to the next one. A
    /// target of any other type makes this coroutine do nothing after its first delay.
    /// </summary>
    IEnumerator Check_Target_Pereodicaly_Simple()
    {
        yield return delay;//дождаться начала генерации путей

        if (targets[currentTarget].type == 5)
        {
            // The loop keeps waiting if either condition fails: the train is still moving, or it
            // is not yet inside the target section.
            while (train.speed > 0.1f || (!pathanalizer.check_train_is_on_station(targets[currentTarget].station, targets[currentTarget].path, targets[currentTarget].start, targets[currentTarget].end)))//дождаться остаовки
            {
                yield return delay;
            }

            score_add += score_free_train_transportation;

            if (currentTarget < targets.Length - 1)//чтобы после последней цели не обновлялась цель
            {
                audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);

                // completeTime is stamped on the finished target before the index moves, so it
                // records when that target ended.
                targets[currentTarget].completeTime = timer;
                currentTarget++;//следующая цель

                // A type 6 target needs its arrow, its display, the train-switch checker and a
                // camera or minimap hint, all of which PrepareTrainSwitchTarget sets up.
                if (targets[currentTarget].type == 6)//цель поезд
                {
                    PrepareTrainSwitchTarget();
                }

                if (targets[currentTarget].type == TargetType.spot_to_target)//цель свободный состав
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//показать цель состав
                }
            }
            else
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                mission_complete_window();
            }
        }
    }

    /// <summary>
    /// Sets up the newly current type 6 target from its first wagon. A collision_type of 1 points
    /// the arrow at the first free-train wagon of wagons_tc_full, and a collision_type of 0 points
    /// it at that wagon inside the main train; any other value changes neither. It then shows the
    /// target with display code 2 and starts Check_Target_Pereodicaly_Train_Switch. For station 1
    /// it moves the camera to the wagon, and for station 2 it marks the wagon on the minimap.
    /// </summary>
    void PrepareTrainSwitchTarget()
    {
        if (targets[currentTarget].wagons_tc[0].collision_type == 1)//цель свободный состав
        {
            set_target_to_freetrain();
        }

        if (targets[currentTarget].wagons_tc[0].collision_type == 0)//цель состав внутри основного
        {
            set_target_inside_main();
        }

        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1f);//показать цель состав
        StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

        if (targets[currentTarget].station == 1)//показ на миникарте
        {
            cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
            cameracontrol.set_camera_point(4);
        }

        if (targets[currentTarget].station == 2)//показ на миникарте
        {
            // When the minimap is already on, only the marker is enabled; otherwise minimap(true,
            // false) is called instead.
            if (minimap_enabled)
            {
                minimapFreetrainDisplayTarget.SetActive(true);
            }
            else
            {
                minimap(true, false);
            }
            Vector3 pos = targets[currentTarget].wagons_tc[0].transform.position;
            // The minimap marker is placed 10 units above the wagon.
            pos.y += 10;
            minimapFreetrainDisplayTarget.transform.position = pos;
            StartCoroutine(ShowTargetOnMap());
        }
    }

    /// <summary>
    /// Resets the pass counter before checking the running flag. Calling this while the check is
    /// active therefore restarts its pass budget rather than starting a second copy.
    /// </summary>
    public void Start_Check_Not_Fully_Complete_Sorting_Targets()
    {
        check_not_fully_complete_sorting_targets_count = 0;
        if (!check_not_fully_complete_sorting_targets_running)
        {
            StartCoroutine(Check_Not_Fully_Complete_Sorting_Targets());
        }
    }

    /// <summary>
    /// Scans every train_switch target that is not yet complete and checks whether each wagon in
    /// wagons_tc_full stands on the station path that braker.BR maps for its type, userType and
    /// sortType. A fully sorted target is completed. If the current target is still partly sorted
    /// on the final pass, the player gets a message and set_target_to_freetrain_unsorted steers
    /// them back. Passes are separated by delay.
    /// </summary>
    IEnumerator Check_Not_Fully_Complete_Sorting_Targets()
    {
        check_not_fully_complete_sorting_targets_running = true;
        check_not_fully_complete_sorting_targets_count = 0;
        int checkCount = 16;
        while (true)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if(targets[i].type == TargetType.train_switch) // только задачи сортировки, типизированные как 10
                {
                    // Only targets whose completeTime is still below -99 are scanned. Completing a
                    // target writes timer into its completeTime.
                    if (targets[i].completeTime < -99f)
                    {
                        //проверяем, точно ли все вагоны из цели для сортировки на своих местах
                        bool all_wagons_are_sorted = true;
                        bool all_wagons_are_checked = true;
                        bool wrong_station_detected = false;
                        for (int j = 0; j < targets[i].wagons_tc_full.Length; j++)
                        {
                            // Only wagons on a free train (collision_type 1) can be checked. A
                            // wagon in any other state means the target is neither sorted nor
                            // fully checked, and the scan of that target stops.
                            if (targets[i].wagons_tc_full[j].collision_type == 1) //свободный поезд
                            {
                                // The wagon's position is the point at points_passed_wagon_cur in
                                // its free train's points_passed list, tested against the sorting
                                // path chosen by braker.BR.
                                if (pathanalizer.check_train_point_is_on_station(targets[i].wagons_tc_full[j].ftcur.points_passed[targets[i].wagons_tc_full[j].ftcur.points_passed_wagon_cur], braker.BR.station, braker.BR.get_station_path_by_type(targets[i].wagons_tc_full[j].type, targets[i].wagons_tc_full[j].userType, sortType))) // вагон на нужном месте
                                {
                                    // все отлично
                                }
                                else//вагон неправильно расставлен
                                {
                                    all_wagons_are_sorted = false;
                                    wrong_station_detected = true;
                                    // For a target other than the current one, the first misplaced
                                    // wagon ends its scan. For the current target the scan goes
                                    // on, so a later wagon that is not on a free train can still
                                    // turn all_wagons_are_checked false.
                                    if(currentTarget != i)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                all_wagons_are_sorted = false;
                                all_wagons_are_checked = false;
                                break;
                            }
                            // One wagon is checked per frame, which spreads the work across
                            // frames.
                            yield return null;
                        }

                        if (all_wagons_are_sorted)//если все вагоны в этом пути - выполняем цель
                        {
                            targets[i].completeTime = timer;
                            score_add += score_free_train_transportation;
                            // In free hunt mode the target is completed without moving
                            // currentTarget or showing a new target.
                            if (free_hunt_mode)//свободная охота
                            {
                                audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
                            }
                            else if (currentTarget < targets.Length - 1)//если цель не последняя
                            {
                                // Completing any target that is not the last one advances
                                // currentTarget by one, whichever target i was completed.
                                currentTarget++;
                                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                                audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
                            }
                            else//если цель последняя
                            {
                                // Completing the last target ends the mission and this coroutine,
                                // and its running flag is cleared first.
                                pathanalizer.displaytarget_by_num_queue(-1, currentTarget, 1f);//скрыть цель
                                audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                                mission_complete_window();
                                check_not_fully_complete_sorting_targets_running = false;
                                yield break;
                            }
                        }

                        // если текущая цель это эта задача -
                        if(currentTarget == i && all_wagons_are_checked && wrong_station_detected && check_not_fully_complete_sorting_targets_count == checkCount)
                        {
                            // Fires only while this target is current, every wagon sits on a free
                            // train, at least one wagon is misplaced, and the pass counter equals
                            // checkCount.
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["not_fully_sorted"], 1, 5f, true);
                            StartCoroutine(set_target_to_freetrain_unsorted());
                        }
                    }
                    // Yields one frame after each train_switch target, whether or not it was
                    // scanned.
                    yield return null;
                }
            }
            // The counter counts passes from 0. With checkCount at 16, the pass run with counter
            // 16 is the seventeenth and last; the counter then becomes 17, which exceeds 16 and
            // ends the loop.
            check_not_fully_complete_sorting_targets_count++;
            if (check_not_fully_complete_sorting_targets_count > checkCount)
            {
                break;
            }
            yield return delay;
        }
        check_not_fully_complete_sorting_targets_running = false;
    }

    /// <summary>
    /// Reserves the target's station path for this train, then polls every delay until pathanalizer
    /// reports the target's wagons on the station. If the train stops with its target wagons
    /// uncoupled, the target is rolled back one step. On arrival the target is scored and stamped,
    /// and the next target gets its display and checkers according to its type. After the last
    /// target, freeplay starts again from target 0 and other modes complete the mission.
    /// </summary>
    IEnumerator Check_Target_Pereodicaly()//целевая задача для уровней pereezd. Если состав на станции - цель выполнена и показывается следующая цель.
    {
        check_target_pereodicaly_running = true;
        target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
        yield return delay;//дождаться начала генерации путей
        while (!pathanalizer.check_wagons_is_on_station(currentTarget))//дждаться остановки на станции и проверка ПТП
        {
            // A stop here means every target wagon moves slower than 0.001 while not all of them
            // are connected. Outside free hunt mode the connect bonus is taken back and the
            // previous target is reopened; in free hunt mode the check just ends.
            if (!check_all_target_wagons_are_connected(-1) && check_all_target_wagons_speed(0.001f))//если остановились без состова
            {
                if (!free_hunt_mode)
                {
                    score_add -= score_free_train_connect;
                    // Stepping back from target 3 to target 2, for example, lets target 2's type
                    // decide whether the free-train arrow and the accident check restart.
                    currentTarget--;
                    if (targets[currentTarget].type == TargetType.spot_to_target)//цель свободный состав
                    {
                        set_target_to_freetrain();
                        // Started by name, so it can also be stopped by name with StopCoroutine.
                        StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                    }
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                }
                check_target_pereodicaly_running = false;
                yield break;
            }
            // The reservation is checked on every poll and taken again whenever the check returns
            // false.
            target_path_reserved = pathanalizer.check_reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
            if (!target_path_reserved)
            {
                target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
            }
            yield return delay;
        }

        horned_before_target = false;
        horned_before_go = false;

        // In free hunt mode a target whose completeTime was already stamped earns no second
        // transportation score. In every other mode each arrival scores.
        if (free_hunt_mode)
        {
            if (targets[currentTarget].completeTime < -99)
            {
                score_add += score_free_train_transportation;
            }
        }
        else
        {
            score_add += score_free_train_transportation;
        }

        if (freeplay)
        {
            // Freeplay stores the point total at once without changing available_points_value, so
            // the next save still adds to the same base.
            SavePointsPrefNotAdditive();
        }

        if ((currentTarget < targets.Length - 1))//чтобы после последней цели не обновлялась цель
        {
            targets[currentTarget].completeTime = timer;
            currentTarget++;//следующая цель
            bool targetDisplayed = false;
            if (targets[currentTarget].type == TargetType.station)//цель сцепить состав
            {
                // Outside free hunt mode, or in it while the train is coupled, a station target
                // whose wagons are not all connected is first shown as a free-train target.
                if (!free_hunt_mode || train.connect_status)
                {
                    if (!check_all_target_wagons_are_connected(-1))//если вагоны не сцеплены - показать сцепить поезда
                    {
                        set_target_to_freetrain();
                        pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1f);//показать цель состав
                        targetDisplayed = true;
                    }
                }
            }
            // In free hunt mode a spot_to_target target only points the arrow at the player's own
            // train. Elsewhere it targets the free train and starts the accident check.
            if (targets[currentTarget].type == TargetType.spot_to_target)//цель свободный состав
            {
                if (free_hunt_mode)
                {
                    signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
                }
                else
                {
                    set_target_to_freetrain();
                    StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                }
            }

            // Uses the same setup as PrepareTrainSwitchTarget, except that station 2 gets no
            // minimap marker here.
            if (targets[currentTarget].type == 6)//цель поезд
            {
                if (targets[currentTarget].wagons_tc[0].collision_type == 1)//цель свободный состав
                {
                    set_target_to_freetrain();
                }

                if (targets[currentTarget].wagons_tc[0].collision_type == 0)//цель состав внутри основного
                {
                    set_target_inside_main();
                }

                pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1f);//показать цель состав
                StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

                if (targets[currentTarget].station == 1)//показ на миникарте
                {
                    cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                    cameracontrol.set_camera_point(4);
                }

                targetDisplayed = true;
            }

            // A type 5 target gets its own stop checker and display code 1.
            if (targets[currentTarget].type == 5)//цель остановиться
            {
                StartCoroutine(Check_Target_Pereodicaly_Simple());
                pathanalizer.displaytarget_by_num_queue(1, currentTarget, 1f);
                targetDisplayed = true;
            }
            audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
            // targetDisplayed means the target's display was already set above, so the generic
            // display is skipped.
            if (!free_hunt_mode)
            {
                if (!targetDisplayed)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                }
            }
            else
            {
                // In free hunt mode the target display is hidden and currentTarget returns to 0
                // after each completed target that is not the last.
                pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);//скрыть цель
                currentTarget = 0;
            }
        }//если последняя цель завершена - всплывает окно об окончании миссии
        else
        {
            // Freeplay wraps around: the last target is stamped, currentTarget returns to 0, and
            // the list repeats. Any other mode completes the mission here.
            if (freeplay)
            {
                targets[currentTarget].completeTime = timer;
                currentTarget = 0;
                audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
                if ((targets[currentTarget].type == TargetType.spot_to_target) && (!free_hunt_mode))//цель свободный состав
                {
                    set_target_to_freetrain();
                    StartCoroutine("Check_Target_Pereodicaly_For_Accident");
                }
                if (!free_hunt_mode)
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);//скрыть цель
                }
            }
            else
            {
                audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                mission_complete_window();
            }
        }
        check_target_pereodicaly_running = false;
    }

    /// <summary>
    /// Clears the arrows and time-limit texts, then prepares the current target when a level starts
    /// or is loaded. A type 3 target is used up here: its object gets the sarrow arrow, its index
    /// is kept in targetNumSave, and currentTarget moves past it. The later branches pick the
    /// display, the arrow and the checker coroutine by target type. Any target other than type 7
    /// with a positive timeLimit also starts the passenger time check.
    /// </summary>
    public void Set_Target_Train_at_Start()
    {
        signal_arrow_on_screen.Set_Train_to_Display(null);
        sarrow.SetOpacity(0);
        txt_timelimit_name.gameObject.SetActive(false);
        txt_timelimit.gameObject.SetActive(false);

        if (free_hunt_mode)
        {
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            // -10 is the no-target value set by set_target_to_none. In free hunt mode the method
            // returns before indexing targets with it.
            if (currentTarget == -10)
                return;
        }

        if (targets[currentTarget].type == 3)//цель цель на миникарте для миссий
        {
            sarrow.opacity = 1;
            target_shift_for_mission_progress = 1;
            targetNumSave = currentTarget;
            sarrow.Set_Train_to_Display(targets[currentTarget].gameobject);
            currentTarget++;
        }

        if (targets[currentTarget].type == 4)//цель остановить безумный поезд
        {
            signal_arrow_on_screen.Set_Train_to_Display(targets[currentTarget].gameobject);

        }

        if (!free_hunt_mode)
        {
            if (freeplay)
            {
                if (targets[currentTarget].type == TargetType.station)//цель сцепить состав
                {
                    set_target_after_connect();
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);//показать цель состав
                }
            }
            else
            {
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);//показать цель состав
            }
        }
        else
        {

            // A free hunt level restores a target display only when loaded from a save past target
            // 0. A station target then waits for coupling, and a checkpoint target waits for
            // allow_door_open, before anything is shown.
            if (loadedFromSave && (currentTarget > 0))
            {
                if ((targets[currentTarget].type == TargetType.station) && (!train.connect_status))
                {
                    return;
                }
                if ((targets[currentTarget].type == TargetType.checkpoint) && (!train.allow_door_open))
                {
                    return;
                }
                signal_arrow_on_screen.Set_Train_to_Display(null);
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);

                // A type 8 target also points the arrow at its first wagon.
                if (targets[currentTarget].type == 8)
                {
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
                }

                if (targets[currentTarget].type == TargetType.clear_snow_by_train)//цель ремонта вагона
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 0);//показать цель
                }
            }
            else
            {
                pathanalizer.displaytarget_by_num_queue(-1, 0, 0);//скрыть цель
            }
        }

        if (targets[currentTarget].type == TargetType.spot_to_target)//цель свободный состав
        {
            // Only a fresh free hunt start points the arrow at the player's train. A loaded save,
            // or any other mode, targets the free train and starts the accident check.
            if (free_hunt_mode && !loadedFromSave)
            {
                signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            }
            else
            {
                set_target_to_freetrain();
                StartCoroutine("Check_Target_Pereodicaly_For_Accident");
            }
        }

        if (targets[currentTarget].type == 4)//цель остановить безумный поезд
        {
            dummytrain = targets[currentTarget].gameobject.GetComponent<DummyTrain>();
            StartCoroutine(Check_Target_Pereodicaly_Stop_Crazy_Train());
        }

        if (targets[currentTarget].type == 7)//speed limit
        {
            minimapTarget.GetComponent<SpriteRenderer>().enabled = false;
            signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
            StartCoroutine(Check_Speed_Pereodicaly());

            txt_timelimit_name.gameObject.SetActive(true);
            txt_timelimit.gameObject.SetActive(true);
            txt_timelimit_name.text = LocalDictionary.dictionary["limit"];
            // Formats the limit as minutes and seconds. For example, a timeLimit of 125 gives
            // Floor(125/60) = 2 and Floor(125 % 60) = 5, shown as "02:05".
            txt_timelimit.text = Mathf.Floor(targets[currentTarget].timeLimit / 60).ToString("00") + ":" + Mathf.Floor(targets[currentTarget].timeLimit % 60).ToString("00");
        }

        // A type 7 target handles its own time limit in Check_Speed_Pereodicaly, so only other
        // types with a positive timeLimit start Check_Passenger_Task_Time_Pereodicaly.
        if ((targets[currentTarget].type != 7) && (targets[currentTarget].timeLimit > 0))
        {
            StartCoroutine(Check_Passenger_Task_Time_Pereodicaly());
        }
    }
    /// <summary>
    /// Finds the current target's first free-train wagon with find_freetrain_by_wagon, points the
    /// on-screen arrow at it, and gives that wagon's free train the selected colour for the wagon's
    /// train_id.
    /// </summary>
    private void set_target_to_freetrain()
    {
        find_freetrain_by_wagon_result = find_freetrain_by_wagon();
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].gameObject);

        signal_arrow_on_screen.targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].ftcur.set_selected_color_by_train_id(targets[currentTarget].wagons_tc_full[find_freetrain_by_wagon_result].train_id);
    }

    /// <summary>
    /// Returns the index of the first wagon in wagons_tc_full whose collision_type is 1. When there
    /// is none it returns 0, so callers still use wagon 0.
    /// </summary>
    private int find_freetrain_by_wagon()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1)//свободный поезд
            {
                return i;
            }
        }
        return 0;//не должен такого быть, но если вдруг...
    }

    /// <summary>
    /// Runs only when the current target is a train_switch target. It steps currentTarget back one
    /// and, every delay, looks for a free-train wagon of that earlier target that is still off its
    /// sorted path, then points the arrow at it and refreshes the display. It leaves the loop when
    /// no such wagon remains, when coupling would exceed GetMaxWagonCount, or when currentTarget is
    /// changed elsewhere.
    /// </summary>
    IEnumerator set_target_to_freetrain_unsorted()
    {
        if (currentTarget < 0)
            yield break;

        if (targets[currentTarget].type != TargetType.train_switch)
            yield break;

        set_target_to_freetrain_unsorted_running = true;

        currentTarget--;

        int found_wagon = 100000000;
        int last_wagon_num = -1;
        int last_Real_Wagon_Count = -1;
        int targetForProcess = currentTarget;
        while (targetForProcess == currentTarget)
        {
            found_wagon = find_freetrain_by_unsorted_wagon();

            if (found_wagon != -1)
            {
                // The display is refreshed only when the found wagon, or its free train's
                // Real_wagon_count, changed since the last pass; the first pass always refreshes
                // because last_wagon_num starts at -1. The connect message appears only when the
                // wagon index changes.
                if ((last_Real_Wagon_Count != targets[currentTarget].wagons_tc_full[found_wagon].ftcur.Real_wagon_count) || (last_wagon_num != found_wagon))
                {
                    // For example, 5 wagons in the train plus 4 in the free train gives 9, which
                    // exceeds a maximum of 8, so the search gives up and the index returns
                    // forward.
                    if (train.Real_wagon_count + targets[currentTarget].wagons_tc_full[found_wagon].ftcur.Real_wagon_count > train.GetMaxWagonCount())
                    {
                        currentTarget++;
                        break;
                    }
                    targets[currentTarget].wagonForFreetrainReference = found_wagon;
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                    targets[currentTarget].wagons_tc_full[found_wagon].ftcur.set_selected_color();
                    signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc_full[found_wagon].gameObject);
                    last_Real_Wagon_Count = targets[currentTarget].wagons_tc_full[found_wagon].ftcur.Real_wagon_count;
                    if (last_wagon_num != found_wagon)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f, true);
                    }
                }
                last_wagon_num = found_wagon;
            }
            else
            {
                currentTarget++;
                break;
            }
            yield return delay;
        }

        // Only an exit that returned the index to one past the processed target redisplays the
        // target and clears the train arrow. If something else changed currentTarget, the
        // coroutine just ends.
        if (currentTarget != (targetForProcess + 1))
        {
            set_target_to_freetrain_unsorted_running = false;
            yield break;
        }
        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
        signal_arrow_on_screen.Set_Train_to_Display(null);
        set_target_to_freetrain_unsorted_running = false;
    }

    /// <summary>
    /// Returns the first free-train wagon (collision_type 1) of the current target that is not on
    /// the sorting path braker.BR picks for it, or -1 when all such wagons are in place. Unlike the
    /// sorting check, wagons not on a free train are skipped here.
    /// </summary>
    private int find_freetrain_by_unsorted_wagon()
    {
        for (int i = 0; i < targets[currentTarget].wagons_tc_full.Length; i++)
        {
            if (targets[currentTarget].wagons_tc_full[i].collision_type == 1)//свободный поезд
            {
                if (pathanalizer.check_train_point_is_on_station(targets[currentTarget].wagons_tc_full[i].ftcur.points_passed[targets[currentTarget].wagons_tc_full[i].ftcur.points_passed_wagon_cur], braker.BR.station, braker.BR.get_station_path_by_type(targets[currentTarget].wagons_tc_full[i].type, targets[currentTarget].wagons_tc_full[i].userType, sortType))) // вагон на нужном месте
                {
                    // все отлично
                }
                else
                {
                    return i;
                }
            }
        }
        return -1;//такого вагона нет
    }

    /// <summary>
    /// Switches the mission to the last target and aims it at the collided train. It first releases
    /// any reserved station path under last_train_id, hides the target display and stops
    /// Check_Target_Pereodicaly. It then replaces that target's wagons_tc with a one-element array
    /// holding tc. Finally it calls minimap_follow_train when following is on, centres the minimap
    /// camera on tc and calls minimap(false, false).
    /// </summary>
    public void set_target_to_collided_train_and_show(TrainCollisionMain tc)
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);//скрыть цель
        // Stopping the coroutine from outside skips its own flag reset, so the running flag is
        // cleared on the next line.
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;

        currentTarget = targets.Length - 1;//выставить цель на безумный поезд

        targets[currentTarget].wagons_tc = new TrainCollisionMain[1];//установка вагона безумного поезда в цель
        targets[currentTarget].wagons_tc[0] = tc;
        signal_arrow_on_screen.Set_Wagon_to_Display(tc.gameObject);

        if (minimap_follow_train_status)
        {
            minimap_follow_train();
        }
        camMinimap.minimap_set_camera_to_pos(tc.transform.position);
        minimap(false, false);
    }

    /// <summary>
    /// Runs the same release-and-stop sequence as set_target_to_collided_train_and_show, but moves
    /// to the second-to-last target. It then shows that target, clears the train arrow and starts
    /// Check_Snow_Pereodicaly_For_Clean by name.
    /// </summary>
    public void set_target_to_snow_and_show()
    {
        if (target_path_reserved)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }

        pathanalizer.displaytarget_by_num_queue(-1, 0, 1f);//скрыть цель
        StopCoroutine("Check_Target_Pereodicaly");
        check_target_pereodicaly_running = false;

        currentTarget = targets.Length - 2;

        pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
        signal_arrow_on_screen.Set_Train_to_Display(null);
        StartCoroutine("Check_Snow_Pereodicaly_For_Clean");

        if (minimap_follow_train_status)
        {
            minimap_follow_train();
        }
        minimap(false, false);
    }
    private void set_target_inside_main()
    {
        signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
    }

    /// <summary>
    /// -10 is the value that Set_Target_Train_at_Start checks in free hunt mode, and
    /// Check_Speed_Pereodicaly skips it because it is negative.
    /// </summary>
    public void set_target_to_none()
    {
        signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);//скрываем мигающую линию
        currentTarget = -10;
    }

    /// <summary>
    /// While the doors are open or moving, checks every check_open_door_delay. Each check that
    /// finds the train faster than 0.1 adds score_open_door_penalty and shows and sounds the alert.
    /// The loop ends once the doors are closed and not moving.
    /// </summary>
    IEnumerator Check_Open_Door_Pereodicaly()
    {
        yield return check_open_door_delay;
        while (train.doors_status || train.doors_moving)
        {
            if (train.speed > 0.1f)
            {
                score_add += score_open_door_penalty;
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_open_door"], 1, 3f, true);
                audiomanager.Play_UI_Sound(audiomanager.alert_opendoor, 1f);
            }

            yield return check_open_door_delay;
        }
    }

    /// <summary>
    /// Runs one boarding stop for a checkpoint target. After its guard checks, it waits until the
    /// train stands with open doors at the right station, then fills open_door_progress at 0.33 per
    /// second, which takes about 3 seconds. Any movement or door closing resets the fill to zero.
    /// When the bar is full it scores, then advances or ends the mission according to the mode, and
    /// finally fades the bar out over about one second.
    /// </summary>
    IEnumerator Passenger_Load_Progress()
    {
        bool free_hunt_is_active = false;
        float lengthExceeding = -1;
        if (freeplay)
        {
            // In freeplay, a stop at the same station as the last finished boarding is ignored.
            if (train.station_number_cur == train.station_number_last)
            {
                yield break;
            }

            lengthExceeding = train.lengthExceeding;
        }

        if (free_hunt_mode)
        {
            free_hunt_is_active = true;
            if (train.station_type_cur == 3)
            {
                yield break;
            }

            // In free hunt mode, a checkpoint target at index 1 or 2 keeps its own station. In
            // every other case target 0 is reused, with the current station number as its goal,
            // and free_hunt_is_active stays true.
            if (currentTarget > 0)
            {
                if (currentTarget == 1 || currentTarget == 2)
                {
                    if (targets[currentTarget].type == TargetType.checkpoint)
                    {
                        free_hunt_is_active = false;
                    }
                }
            }

            if (free_hunt_is_active)
            {
                currentTarget = 0;
                targets[currentTarget].station = train.station_number_cur;
            }
        }

        if (targets[currentTarget].type != TargetType.checkpoint)//указанная цель
        {
            yield break;
        }

        if (!pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))//проверка станции
        {
            yield break;
        }

        // When the target has a gameobject, the train's freetrain must have the same name, which
        // ties the stop to one branch.
        if ((targets[currentTarget].gameobject != null) && (train.freetrain.name != targets[currentTarget].gameobject.name))//проверка того, по той ли ветке движется основной поезд
        {
            yield break;
        }

        float Passenger_Load_Progress = 0;//заполнение шкалы наполнение пассажирами
        open_door_progress_color.a = 1;
        open_door_progress.enabled = true;
        open_door_progress.color = open_door_progress_color;
        open_door_progress.fillAmount = Passenger_Load_Progress;

        yield return null;

        int currentTargetSave = currentTarget;
        // The mirror's train_id is captured so that the fill aborts if the main train is later
        // matched to a different free train.
        int train_id = train.freetrainMirror.train_id;//для предотвращения ложного распознавания
        // Waits until all four conditions hold: speed is not above zero, the doors are open, the
        // train is on a station within lengthExceeding, and it is near the saved target's station.
        while ((train.speed > 0) || !train.doors_status || !pathanalizer.check_train_is_on_station(lengthExceeding) || !pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station, targets[currentTargetSave].path))
        {
            yield return null;
        }

        while (Passenger_Load_Progress < 1)
        {
            if (train.freetrainMirror.train_id != train_id)//основной поезд ушел к соседним пути
            {
                yield break;
            }

            // Progress grows only while the train is fully stopped with its doors open. Any other
            // state resets the fill, and leaving the station or its path abandons the stop.
            if ((train.speed == 0) && train.doors_status)
            {
                Passenger_Load_Progress += Time.deltaTime * 0.33f;
                open_door_progress.fillAmount = Passenger_Load_Progress;
            }
            else
            {
                Passenger_Load_Progress = 0;
                open_door_progress.fillAmount = Passenger_Load_Progress;
                if (!pathanalizer.check_train_is_on_station(lengthExceeding) || !pathanalizer.check_train_is_near_right_station(targets[currentTargetSave].station, targets[currentTargetSave].path))
                {
                    yield break;
                }
            }

            yield return null;
        }

        horned_before_target = false;
        horned_before_go = false;

        // Recording this station as the last one stops freeplay from counting the same stop twice.
        train.station_number_last = train.station_number_cur;

        score_add += score_passenger_transportation;
        if (freeplay)
        {
            SavePointsPrefNotAdditive();
        }

        // Target bookkeeping runs only for a real target and only when the mission has not failed.
        // A free hunt stop that reused target 0 only scores and plays the objective sound.
        if (!free_hunt_is_active && !mission_failed)
        {
            targets[currentTarget].completeTime = timer;
            if (free_hunt_mode)
            {
                // In free hunt mode index 2 wraps to 0 before the increment below, so the next
                // target is 1, and a new random passenger task is generated for the current
                // station.
                if (currentTarget == 2)
                {
                    currentTarget = 0;
                }
                StartCoroutine(generate_random_passenger_task(1, train.station_number_cur));
            }

            // Freeplay wraps the last target to -1 so that the increment below lands on 0.
            if ((currentTarget == targets.Length - 1) && freeplay)
            {
                currentTarget = -1;
            }

            if (currentTarget < targets.Length - 1)//чтобы после последней цели не обновлялась цель
            {
                currentTarget++;//следующая цель
                if (targets[currentTarget].type == TargetType.checkpoint)
                {
                    lastActivePassenderTarget = currentTarget;
                }

            // Unlike the other type 6 setups, this branch always uses set_target_to_freetrain,
            // whatever the wagon's collision_type.
            if (targets[currentTarget].type == 6)//цель поезд
                {
                    set_target_to_freetrain();
                    pathanalizer.displaytarget_by_num_queue(2, currentTarget, 1f);//показать цель состав
                    StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

                    if (targets[currentTarget].station == 1)//показ на миникарте
                    {
                        cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
                        cameracontrol.set_camera_point(4);
                    }
                }
                else
                {
                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1f);//обновить цель
                    audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
                }
            }
            else
            {
                pathanalizer.displaytarget_by_num_queue(-1, currentTarget, 1f);//скрыть цель
                // When targetNumSave is not -1, it holds the type 3 target used up at start. If
                // that target's DummyTrain has made any station stop, the mission fails; otherwise
                // it completes.
                if (targetNumSave != -1)
                {
                    if (targets[targetNumSave].gameobject.GetComponent<DummyTrain>().station_stops_count > 0)
                    {
                        //если был пройдет хотябы 1 светофор - миссия провалена
                        audiomanager.Play_UI_Sound(audiomanager.mission_fail, 1f);
                        mission_fail_window();
                    }
                    else
                    {
                        audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                        mission_complete_window();
                    }
                }
                else
                {
                    audiomanager.Play_UI_Sound(audiomanager.mission_complete, 1f);
                    mission_complete_window();
                }
            }
        }

        if (free_hunt_is_active)
        {
            audiomanager.Play_UI_Sound(audiomanager.objective_complete, 1f);
        }

        // Fades the bar out over about one second before disabling it.
        while (open_door_progress_color.a > 0)
        {
            open_door_progress_color.a -= Time.deltaTime;
            open_door_progress.color = open_door_progress_color;
            yield return null;
        }

        open_door_progress.enabled = false;
    }

    /// <summary>
    /// Each camera slider handler stores its own value and sends all three stored values together,
    /// so cameracontrol always receives the latest angle, height and distance.
    /// </summary>
    private void onDistanceChanged(float value)
    {
        cameradistance_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last);
    }
    private void onHeightChanged(float value)
    {
        cameraheight_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last);
    }
    private void onAngleChanged(float value)
    {
        cameraangle_value_last = value;
        cameracontrol.setcamparams(cameraangle_value_last, cameraheight_value_last, cameradistance_value_last);
    }

    /// <summary>
    /// Calls SaveUserPrefs by name after 0.5 seconds through Invoke.
    /// </summary>
    public void InvokeSaveUserPrefs()
    {
        Invoke("SaveUserPrefs", 0.5f);
    }
    public void SaveUserPrefs()
    {
        // The comparison uses the unrounded sum. For example, a score of 1200.6 with score_add 300
        // beats a best of 1400 and gives best_score = 1201 + 300 = 1501, stored under
        // Full_level_name and shown as "01501". The volumes are saved on every call.
        if (score + score_add > best_score)// если после очередной сессии он улучшил свой собственный лучший результат, то этот процесс нужно сохранить в PlayerPrefs
        {
            best_score = Mathf.RoundToInt(score) + score_add;
            PlayerPrefs.SetInt(Full_level_name, best_score);
            txt_best.text = best_score.ToString("00000");
        }
        PlayerPrefs.SetFloat(fxvolume, fxvolume_value);
        PlayerPrefs.SetFloat(musicvolume, musicvolume_value);
    }

    public void InvokeSavePointsPref()
    {
        // Calls SavePointsPref by name after 0.6 seconds through Invoke.
        Invoke("SavePointsPref", 0.6f);
    }
    public void SavePointsPref()
    {
        if (timer < 60)//если уровень завершен в слишком быстро (файлы схемы уровня не успели загрузиться) - то ничего не делаем
        {
            return;
        }
        // Adds only the points earned since loading, clamped to zero or more. For example, 500 +
        // 50 - 400 = 150 is added to available_points_value and then stored, while a negative
        // difference adds nothing.
        available_points_value = available_points_value + (int)Mathf.Clamp(score + score_add - scoreLoad, 0, Int32.MaxValue);
        PlayerPrefs.SetInt(available_points, available_points_value);
    }

    public void SavePointsPrefNotAdditive()
    {
        if (timer < 60)//если уровень завершен в слишком быстро (файлы схемы уровня не успели загрузиться) - то ничего не делаем
        {
            return;
        }
        // Stores the same amount but leaves available_points_value unchanged, so repeated calls
        // overwrite the stored total rather than adding to it again.
        PlayerPrefs.SetInt(available_points, available_points_value + (int)Mathf.Clamp(score + score_add - scoreLoad, 0, Int32.MaxValue));
    }
}
