/*
 * Builds random tasks for the player's train and runs the mission's modal dialogs. Three
 * coroutines (passenger, freight and sorting) draw random stations or free trains. They yield a
 * frame between rejected draws and give up after a fixed number of attempts. On success they fill
 * slots of the shared targets array, release any reserved station path, stop the periodic target
 * check and make slot 1 the current target. Each coroutine has its own running flag, set once its
 * checks pass and cleared on every exit after that, so a second start while one runs does nothing.
 * freetrain_temp is the free train picked beforehand by the caller or inside a coroutine, and it
 * is cleared when a freight or sorting task finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public partial class controls : MonoBehaviour, IDataPersistence
{
   




    // Passenger train mode


    public IEnumerator generate_random_passenger_task(int number_of_tasks, int last_station)
    {

        // A second start while a passenger generation is running ends at once and leaves that flag
        // alone, so the first run keeps ownership and clears it itself.
        if (generate_random_passenger_task_running)
        {

            yield break;
        }
        else
        {
            

            // Passenger tasks need a train that may open its doors. This exit happens before the
            // running flag is set, so there is nothing to reset.
            if (this.train.allow_door_open == false)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_use_passenger"], 1, 5, true);
                yield break;
            }
            generate_random_passenger_task_running = true;

            yield return null;

            // Each pass fills one slot: task 0 goes to targets[1], task 1 to targets[2].
            for (int task_num = 0; task_num < number_of_tasks; task_num++)
            {

                bool task_not_generated = true;
                int target_num = task_num + 1;

                // Refilling a single task keeps the other checkpoint. If the current target is 1,
                // slot 2 is rebuilt and must avoid slot 1's station. Otherwise slot 1 is rebuilt
                // and must avoid slot 2's station.
                if (number_of_tasks == 1)
                {
                    last_station = targets[2].station;
                    if (currentTarget == 1)
                    {
                        target_num = 2;
                        last_station = targets[1].station;

                    }
                    

                }



                int attempts;

                // The attempt counter starts over for each task, so every slot gets its own 199
                // draws.
                attempts = 0;
                while (task_not_generated == true)
                {
                    attempts++;

                     
                    // After 199 rejected draws generation stops. It closes the messages panel if
                    // open, reports failure and clears the flag. Slots already written by earlier
                    // passes keep their new checkpoints.
                    if (attempts > 199)
                    {

                        if (messagesPanel.activeSelf == true)
                        {
                            messages();
                        }

                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                        generate_random_passenger_task_running = false;



                        yield break;
                    }


                    // pathnum is drawn below Length/2 - 1 and forced even. For a station array of
                    // length 8 it is drawn from 0..2, a 1 becomes 0, and the point read is element
                    // 0 or 4.
                    int stationnum = UnityEngine.Random.Range(0, pathanalizer.stations.Length);
                    int pathnum = UnityEngine.Random.Range(0, pathanalizer.stations[stationnum].Length / 2 - 1);

                    if (pathnum % 2 == 1) { pathnum -= 1; }


                    int localsp = pathanalizer.stations[stationnum][(pathnum * 2)];





                    // Electric trains reject any point whose electricity is below 0.5. Every
                    // rejection yields one frame, so a long search is spread over many frames
                    // instead of stalling one.
                    if ((this.train.is_electric == true) && (pathanalizer.get_current_point_electricity(localsp) < 0.5f))
                    {

                        yield return null;


                    }

                    else

                    {

                        // stationnum is 0-based while targets and train.station_number_cur use
                        // 1-based numbers, hence the + 1. The draw may not repeat the previous
                        // station or the station the train is at.
                        if (stationnum + 1 == last_station)
                        {


                            yield return null;
                        }
                        else
                        {


                            if (stationnum + 1 == this.train.station_number_cur)
                            {
                                yield return null;
                            }
                            else
                            {


                                // Only points whose station_border has absolute value 1 and whose
                                // first station_type entry is 1 or 2 qualify.
                                if (Mathf.Abs(pathanalizer.station_border[localsp]) == 1)
                                {

                                    if ((pathanalizer.station_type[localsp][0] == 1) || (pathanalizer.station_type[localsp][0] == 2))
                                    {

                                        // A positive lengthExceeding is subtracted from the train
                                        // length. The station must then be more than 2 units
                                        // longer: a train of 50 with 5 excess needs a station
                                        // longer than 47.
                                        float effective_length = this.train.length;

                                        if (this.train.lengthExceeding > 0f)
                                        {
                                            effective_length = effective_length- this.train.lengthExceeding;
                                        }


                                        if (pathanalizer.calculate_station_legth(stationnum, pathnum) > (effective_length + 2.0f))
                                        {
                                            // The checkpoint stores the 1-based station number.
                                            // Its path stays -1, since only the station is
                                            // checked.
                                            targets[target_num] = new Targets(TargetType.checkpoint, stationnum + 1, -1, 0, 100, null, "none", -100, -100, -100, 0);
                                            


                                            // A checkpoint target carries no wagon list, so any
                                            // list on the new target is removed. Otherwise
                                            // wagon-based code could treat it as a freight target.
                                            if (targets[target_num].wagons_tc != null)
                                            {
                                                
                                                targets[target_num].wagons_tc = null;
                                                targets[target_num].wagons_tc_full = null;
                                            }


                                            // The next pass avoids this station, so two
                                            // consecutive checkpoints never share a station.
                                            last_station = stationnum + 1;


                                            task_not_generated = false;

                                            yield return null;
                                        }
                                        else
                                        {
                                            yield return null;
                                        }


                                    }
                                    else
                                    {
                                        yield return null;
                                    }
                                }

                                else
                                {
                                    yield return null;


                                }
                            }
                        }

                    }
                }











            }



            // Only a full two-task run takes over as the active task. A single refill leaves the
            // current target and the running checks as they are.
            if (number_of_tasks == 2)
            {


                // The reservation belongs to the old current target, so it must be released with
                // that target's station and path before currentTarget changes.
                if (target_path_reserved == true)
                {
                    pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);


                    target_path_reserved = false;
                }


                // Stopping by name reaches only the instance started with the same string name.
                // The matching flag is cleared so the check can be started again later.
                StopCoroutine("Check_Target_Pereodicaly");
                check_target_pereodicaly_running = false;




                yield return null;



                // The new task always starts at checkpoint 1, and the target display is rebuilt
                // for it.
                currentTarget = 1;
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);

                // Passing null clears the train shown by the on-screen signal arrow, which
                // set_target_to_passenger points at the player's train.
                signal_arrow_on_screen.Set_Train_to_Display(null);

                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
                


                yield return null;


                messages();
            }


            // Reached after a finished one-task or two-task run. This releases the guard for the
            // next request.
            generate_random_passenger_task_running = false;
        }




    }















    //Snow clean task mode



    public void generate_snow_clean_task()
    {
        // Snow clearing uses the second-to-last slot of targets. The passenger and freight slots 1
        // and 2 are left untouched.
        targets[targets.Length - 2] = new Targets(TargetType.clear_snow_by_train, -1, -1, 0, 100, null, "none", -100, -100, -100, 0);

    }






    //Sorting task


  





    private int calculate_num_of_type_changes()
    {
        // Counts the places where a wagon's type differs from the one before it. For types
        // 1,1,2,2,1 the result is 2. It reads wagon_tc[0] unconditionally, so freetrain_temp must
        // be set and hold at least one wagon entry.
        int type_changes = 0;

        byte type_cur = freetrain_temp.wagon_tc[0].type;


        // Only the first Real_wagon_count entries of wagon_tc are scanned.
        for (int i = 1; i < freetrain_temp.Real_wagon_count; i++)
        {

            if (type_cur != freetrain_temp.wagon_tc[i].type)
            {
               

                type_cur = freetrain_temp.wagon_tc[i].type;
                type_changes++;

            }







        }

        return type_changes;
    }





    /// <summary>
    /// Starts the coroutine by string name, so it can be stopped by name, then hides the
    /// three-choice dialog it was picked from.
    /// </summary>
    void generate_random_sorting_task_for_current_freetrain()
    {
        StartCoroutine("generate_random_sorting_task");

        close_dialog_window_v2();
    }


    public IEnumerator generate_random_sorting_task()
    {


        // The guard works as in the passenger generator: a concurrent start returns without
        // touching the flag.
        if (generate_random_sorting_task_running)
        {

            yield break;
        }


        else
        {


            generate_random_sorting_task_running = true;
            



            // Restores the default colour of the previous pickup wagons. Both wagon arrays of a
            // target are set to the same array in this file, so the lengths match.
            if (targets[1].wagons_tc_full != null)
            {
                for (int i = 0; i < targets[1].wagons_tc_full.Length; i++)
                {
                    targets[1].wagons_tc[i].set_free_to_defaultcolor();
                }
            }






            bool preselected_freetrain = false;


            // With a free train already chosen, sorting is refused when it has no type changes.
            // Levels with level_with_sort_type_control still accept such a train.
            if (freetrain_temp != null) {



                int num_of_type_changes = calculate_num_of_type_changes();



                preselected_freetrain = true;


                if (num_of_type_changes == 0)
                {
                    if (level_with_sort_type_control == false)
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_no_need_sort"], 1, 5, true);
                        generate_random_sorting_task_running = false;

                        yield break;
                    }


                }
               


            }




            else




            {
                // Random search for a free train. The name must contain "FreeTrain", the component
                // must be active and enabled, and the train must have more than porog type
                // changes.
                int trainnum = -1;




                int attempts, porog;

                attempts = 0;
                porog = 3;


                bool freetrain_not_selected = true;
                while (freetrain_not_selected == true)
                {



                    trainnum = UnityEngine.Random.Range(0, trains.Length);

                    if (trains[trainnum].name.Contains("FreeTrain"))
                    {

                        freetrain_temp = trains[trainnum].GetComponent<FreeTrain>();

                        // A disabled candidate yields and restarts the loop before the attempt
                        // counter, so it is not counted toward the limits below.
                        if (!freetrain_temp.isActiveAndEnabled)
                        {

                            yield return null;
                            continue;
                        }


                        int num_of_type_changes = calculate_num_of_type_changes();



                        if (num_of_type_changes > porog)
                        {
                           

                            freetrain_not_selected = false;
                            break;
                        }




                    }

                    yield return null;



                    attempts++;
                    // The threshold drops from 3 to 1 after 50 counted attempts. A train with 2
                    // type changes is rejected until attempt 51 and accepted after it. After 100
                    // attempts generation fails and clears its flag.
                    if (attempts > 50)
                    {
                        porog = 1;




                        if (attempts > 100)
                        {
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                            generate_random_sorting_task_running = false;



                            yield break;
                        }


                    }
                }

            }


            yield return null;





            string target_string = "";

           


            // All wagons count as one train when each wagon's ft equals its ftcur. A single
            // mismatch switches the target to a name list.
            bool check_if_wagons_from_the_same_freetrain = true;
            for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
            {
                if (freetrain_temp.wagon_tc[i].ft != freetrain_temp.wagon_tc[i].ftcur){
                    check_if_wagons_from_the_same_freetrain = false;
                    break;
                }

            }


            if (!check_if_wagons_from_the_same_freetrain)
            {
              






                // Collects the distinct ft names, each preceded by a space. Wagons from A, A and B
                // give " A B". A name already contained in the string, even as part of another
                // name, is not added again.
                for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
                {
                    if (!target_string.Contains(freetrain_temp.wagon_tc[i].ft.name)) {
                        target_string = target_string + " " + freetrain_temp.wagon_tc[i].ft.name;

                    }

                }
            }


            yield return null;


            // With a single source the target points at the free train's object. Otherwise the
            // object is null and the name list stands in for the name.
            if (check_if_wagons_from_the_same_freetrain)
            {
                targets[1] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100, -100, -100, 0);
            }

            else
            {
                targets[1] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, null, target_string, -100, -100, -100, 0);

            }

            // Copies the first Real_wagon_count wagon references into a new array. wagons_tc_full
            // points to that same array.
            targets[1].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];

            Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, freetrain_temp.Real_wagon_count);
         

            targets[1].wagons_tc_full = targets[1].wagons_tc;
            yield return null;





            // Target 2 is the train_switch step for the same wagons, with its own copy of the
            // wagon references.
            targets[2] = new Targets(TargetType.train_switch, -1, -1, 0, 100, null, freetrain_temp.name, -100, -100, -100, 0);

            targets[2].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];

            Array.Copy(freetrain_temp.wagon_tc, targets[2].wagons_tc, freetrain_temp.Real_wagon_count);


            targets[2].wagons_tc_full = targets[2].wagons_tc;


            yield return null;






            // Same hand-over as the passenger task: release the old reservation, stop the periodic
            // check, then activate slot 1.
            if (target_path_reserved == true)
            {
                pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);


                target_path_reserved = false;
            }


            StopCoroutine("Check_Target_Pereodicaly");
            check_target_pereodicaly_running = false;




           



            currentTarget = 1;
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);

            set_target_to_freetrain();


            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
            

            yield return null;


            target_wagons_indicator.Hide();

            // A run started for a preselected train closes the minimap, while a randomly chosen
            // one goes through messages() instead.
            if (preselected_freetrain)
            {
                minimap(false, false);
                
            }
            
            else messages();


            // Clearing the selection makes the next task dialog offer all choices again. The
            // running flag is released last.
            freetrain_temp = null;


            generate_random_sorting_task_running = false;
            
        }


    }



    
















    /// <summary>
    /// Starts the freight coroutine by string name and hides the three-choice dialog.
    /// </summary>
    void generate_random_task_for_current_freetrain()
    {
        StartCoroutine("generate_random_task");

        close_dialog_window_v2();
    }

    public IEnumerator generate_random_task()
    {


        // The guard works as in the other generators.
        if (generate_random_task_running)
        {

            yield break;
        }


        else
        {


            generate_random_task_running = true;
            


            int pathnum;
            int trainnum;


            if (targets[1].wagons_tc_full != null)
            {
                for (int i = 0; i < targets[1].wagons_tc_full.Length; i++)
                {
                    targets[1].wagons_tc[i].set_free_to_defaultcolor();
                }
            }






            bool preselected_freetrain = false;
            bool generation_is_failed = false;


            // A preselected train skips the random pick and the electricity check, and it is
            // reused on every outer pass.
            if (freetrain_temp != null) preselected_freetrain = true;



            int pathstart, pathend, stationnum;

            stationnum = -1;
            pathnum = -1;
            trainnum = -1;
            // The defaults 0 and 100 are replaced by the out values of the path check once a
            // station path is found.
            pathstart = 0;
            pathend = 100;

            bool task_not_generated = true;
            int count_trains = 0;

            while (task_not_generated == true)
            {
                count_trains++;
                // The random pick gives up after 199 trains, so the coroutine cannot spin forever
                // when no free train fits, and clears the running flag so a later request can start.
                if (count_trains > 199)
                {
                    freetrain_temp = null;
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);
                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                    generate_random_task_running = false;
                    yield break;
                }

                // The counter above counts every drawn train, including disabled ones and trains
                // without power, so the 199 limit always ends the loop.
                trainnum = UnityEngine.Random.Range(0, trains.Length);


                // A preselected train passes this test whatever was drawn, so the drawn index is
                // ignored in that case.
                if (trains[trainnum].name.Contains("FreeTrain") || preselected_freetrain)
                {



                    if (!preselected_freetrain)
                    {

                        freetrain_temp = trains[trainnum].GetComponent<FreeTrain>();

                        if (!freetrain_temp.isActiveAndEnabled)
                        {

                            yield return null;
                            continue;
                        }



                        // For an electric player train the free train's current point must have
                        // electricity of at least 0.5, or the candidate is dropped.
                        if (this.train.is_electric == true)
                        {

                            if (pathanalizer.get_current_point_electricity(freetrain_temp.cur) < 0.5f)
                            {

                                yield return null;
                                continue;
                            }



                        }














                    }



                    // The free train's length is computed once per candidate and used for every
                    // station tried for it.
                    float length = freetrain_temp.calculate_train_length();







                    int count;


                    count = 0;

                    bool station_not_found = true;


                    while (station_not_found == true)
                    {
                        count++;
                        // After 99 station draws a random candidate is dropped and the outer loop
                        // draws another train. A preselected train cannot be replaced, so the
                        // whole generation fails.
                        if (count > 99)
                        {
                            if (preselected_freetrain == false)
                            {



                                break;
                            }
                            else
                            {
                                generation_is_failed = true;
                                break;
                            }


                        }



                        // Same even path draw as the passenger search, but here a point qualifies
                        // only when its first station_type entry is 3.
                        stationnum = UnityEngine.Random.Range(0, pathanalizer.stations.Length);

                        pathnum = UnityEngine.Random.Range(0, pathanalizer.stations[stationnum].Length / 2 - 1);

                        if (pathnum % 2 == 1) { pathnum -= 1; }


                        int localsp = pathanalizer.stations[stationnum][(pathnum * 2)];

                        if ((this.train.is_electric == true) && (pathanalizer.get_current_point_electricity(localsp) < 0.5f))
                        {

                            yield return null;

                        }
                        else
                        
                        
                        {
                            if (Mathf.Abs(pathanalizer.station_border[localsp]) == 1)
                            {

                                if (pathanalizer.station_type[localsp][0] == 3)
                                {
                                    // The path must have a free stretch that fits the computed
                                    // length. The out parameters give its start and end for the
                                    // delivery target.
                                    if (pathanalizer.check_path_is_free_between_two_points_and_return_params(length, stationnum, pathnum, out pathstart, out pathend))
                                    {




                                        task_not_generated = false;
                                        station_not_found = false;

                                    }

                                    else
                                        yield return null;








                                }
                                else
                                    yield return null;


                            }
                            else
                                yield return null;

                        }








                    }


                }

                else
                {
                    yield return null;
                    continue;
                }

                // Every outer pass yields a frame, whether or not a station was found.
                yield return null;


                // The failure path drops the selection, closes the minimap for a preselected
                // train, reports failure, clears the target display with -1 and releases the
                // guard.
                if (generation_is_failed == true)
                {
                    freetrain_temp = null;
                    if (preselected_freetrain == true)
                    {
                        minimap(false, false);
                    }
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5, true);


                    pathanalizer.displaytarget_by_num_queue(-1, 0, 1);
                    generate_random_task_running = false;
                    yield break;

                }


            }





            // Both indices are stored one higher than during the search: station 4, path 2 becomes
            // 5, 3.
            stationnum++;
            pathnum++;


            string target_string = "";







            // Same single-source test and name list as in the sorting generator.
            bool check_if_wagons_from_the_same_freetrain = true;
            for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
            {
                if (freetrain_temp.wagon_tc[i].ft != freetrain_temp.wagon_tc[i].ftcur)
                {
                    check_if_wagons_from_the_same_freetrain = false;
                    break;
                }

            }


            if (!check_if_wagons_from_the_same_freetrain)
            {
              






                for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
                {
                    if (!target_string.Contains(freetrain_temp.wagon_tc[i].ft.name)) {
                        target_string = target_string + " " + freetrain_temp.wagon_tc[i].ft.name;
                    }

                }
            }


            yield return null;





            if (check_if_wagons_from_the_same_freetrain)
            {
                targets[1] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100, -100, -100, 0);
            }

            else
            {
                targets[1] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, null, target_string, -100, -100, -100, 0);

            }

            targets[1].wagons_tc = new TrainCollisionMain[freetrain_temp.Real_wagon_count];

            Array.Copy(freetrain_temp.wagon_tc, targets[1].wagons_tc, freetrain_temp.Real_wagon_count);


            targets[1].wagons_tc_full = targets[1].wagons_tc;







            // The delivery target stores station, path and the free stretch. It shares target 1's
            // wagon array instead of copying it as the sorting task does.
            if (check_if_wagons_from_the_same_freetrain)
            {
                targets[2] = new Targets(TargetType.station, stationnum, pathnum, pathstart, pathend, freetrain_temp.gameObject, freetrain_temp.gameObject.name, -100, -100, -100, 0);

            }

            else
            {
                targets[2] = new Targets(TargetType.station, stationnum, pathnum, pathstart, pathend, null, target_string, -100, -100, -100, 0);

            }


            targets[2].wagons_tc = targets[1].wagons_tc;
            targets[2].wagons_tc_full = targets[1].wagons_tc;





           





            if (target_path_reserved == true)
            {
                pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);


                target_path_reserved = false;
            }


            StopCoroutine("Check_Target_Pereodicaly");
            check_target_pereodicaly_running = false;





            

            currentTarget = 1;
            pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);

            set_target_to_freetrain();


            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"], 0, 5, true);
            


            yield return null;


            target_wagons_indicator.Hide();
            if (preselected_freetrain == true)
            {
                minimap(false, false);
                
            }
            else messages();




            freetrain_temp = null;



            // Stopping before starting keeps one name-started accident check running for the new
            // task.
            StopCoroutine("Check_Target_Pereodicaly_For_Accident");
            StartCoroutine("Check_Target_Pereodicaly_For_Accident");



            generate_random_task_running = false;
        }




    }

    





    public void activate_random_task()
    {

        // Nothing happens while a non-checkpoint target 2 is active, which is the delivery step of
        // a freight task.
        if ((currentTarget == 2)&&(targets[currentTarget].type != TargetType.checkpoint))
        {


        }
        else

        {
           



            // From here the old reservation and periodic check are dropped, and currentTarget
            // becomes 1 before the task type is known.
            if (target_path_reserved == true)
            {
                pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);


                target_path_reserved = false;
            }


            StopCoroutine("Check_Target_Pereodicaly");
            check_target_pereodicaly_running = false;






           
            currentTarget = 1;
            if (targets[currentTarget].type == TargetType.checkpoint)
            {

                // Passenger tasks activate only for a train that may open its doors. Otherwise
                // nothing is displayed, but messages() still runs.
                if (this.train.allow_door_open)
                {
                    // A completed checkpoint 1 (completeTime 0 or more) moves activation to 2. A
                    // remembered passenger target whose completeTime is below -99 takes precedence
                    // over both.
                    if (targets[currentTarget].completeTime >= 0f)
                    {
                        currentTarget = 2;
                    }

                    if (lastActivePassenderTarget != -1)
                    {
                        if (targets[lastActivePassenderTarget].completeTime < -99.0f)
                        {
                            currentTarget = lastActivePassenderTarget;
                        }
                    }
                    

                    // Activation is refused when the train, less its allowed lengthExceeding, plus
                    // a 2-unit margin, does not fit path 0 of the target station. targets store the
                    // station 1-based, hence the - 1.
                    if(this.train.length-Mathf.Max(0f,this.train.lengthExceeding)+2.0f>pathanalizer.calculate_station_legth(targets[currentTarget].station - 1,0))
                    {
                        // The early return skips messages(), with currentTarget already changed
                        // and the periodic check already stopped.
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_too_long"], 1, 5, true);
                        return;
                    }

                    signal_arrow_on_screen.Set_Train_to_Display(null);

                    pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_activated"], 0, 5, true);
                }







            }



            else
            {





                // Freight or sorting tasks resume at target 1 and restart the accident check.
                pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);



                set_target_to_freetrain();


                StopCoroutine("Check_Target_Pereodicaly_For_Accident");
                StartCoroutine("Check_Target_Pereodicaly_For_Accident");

                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_activated"], 0, 5, true);


            }




            messages();
        }
    }

   

   







    //The rest///

    void dialog_next_mission_pressed()
    {



        // The active scene name is stored on returnobj, and DontDestroyOnLoad keeps that root
        // object alive through the main menu load.
        returnobj.GetComponent<return_in_menu>().scene_name = SceneManager.GetActiveScene().name;


        DontDestroyOnLoad(returnobj);
        SceneManager.LoadScene("main_menu");


    }

    void dialog_exit_to_menu_pressed()
    {
        SceneManager.LoadScene("main_menu");
    }

    public void dialog_window(string text, string button1_text, string button2_text, UnityEngine.Events.UnityAction btn1_event, UnityEngine.Events.UnityAction btn2_event, bool close_button,bool single_button, int escapeFunctionIndex)
    {
        // Any open messages panel and the minimap are closed first, so only the dialog takes
        // input.
        bool assignEscape=false;
        if (messagesPanel.activeSelf == true)
        {
            messages();
        }

        if (minimap_enabled == true)
        {
            minimap(false, false);
        }

        // The labels are written only with a changed main text. A call with the same text keeps
        // the earlier button labels.
        if (dialog_text.text != text) { 


        dialog_text.text = text;
        dialog_btn1_text.text = button1_text;
        dialog_btn2_text.text = button2_text; }

        Vector3 position = dialog_btn1_rect.localPosition;





        // A single button is centred at x = 0 and becomes the escape action. With two buttons the
        // first sits at x = -232.
        if (single_button)
        {

            dialog_btn2.gameObject.SetActive(false);
            position.x = 0.0F;
            dialog_btn1_rect.localPosition = position;
            escapeAction = btn1_event;
            assignEscape = true;


        }

        else
        {
            dialog_btn2.gameObject.SetActive(true);
            position.x = -232.0F;
            dialog_btn1_rect.localPosition = position;
        }

        // Old listeners are removed first so handlers from earlier dialogs do not fire together
        // with the new ones.
        dialog_btn1.onClick.RemoveAllListeners();
        dialog_btn2.onClick.RemoveAllListeners();

        dialog_btn1.onClick.AddListener(btn1_event);
        dialog_btn2.onClick.AddListener(btn2_event);




        // A close button overrides any other escape choice with close_dialog_window.
        if (close_button)
        {
            dialog_btn_close.gameObject.SetActive(true);
            escapeAction = close_dialog_window;
            assignEscape = true;
        }
        else  dialog_btn_close.gameObject.SetActive(false);

        // Escape priority is close button, then single button, then escapeFunctionIndex. Index 0
        // picks button 1 and index 1 picks button 2. Any other index, such as -1, leaves the
        // previous escapeAction in place.
        if (assignEscape == false)
        {
            switch (escapeFunctionIndex)
            {
                case 0:
                    escapeAction = btn1_event;
                    break;
                case 1:
                    escapeAction = btn2_event;
                    break;



            }
        }
             



        // Showing needs the panel, the canvas group's alpha, raycast blocking and interactivity,
        // and the box collider. close_dialog_window undoes all of them.
        dialog_panel.SetActive(true);

        dialog_interface.alpha = 1.0F;
        dialog_interface.blocksRaycasts = true;
        dialog_interface_box_collider.enabled = true;
        dialog_interface.interactable = true;



    }



    void dialog_window_v2(string text, string button1_text, string button2_text, string button3_text, UnityEngine.Events.UnityAction btn1_event, UnityEngine.Events.UnityAction btn2_event, UnityEngine.Events.UnityAction btn3_event)
    {


      

        // Same rule as dialog_window: the four labels change only together with a different main
        // text.
        if (dialog_v2_text.text != text)
        {


            dialog_v2_text.text = text;
            dialog_v2_btn1_text.text = button1_text;
            dialog_v2_btn2_text.text = button2_text;
            dialog_v2_btn3_text.text = button3_text;
        }



       

          

        










        dialog_v2_btn1.onClick.RemoveAllListeners();
        dialog_v2_btn2.onClick.RemoveAllListeners();
        dialog_v2_btn3.onClick.RemoveAllListeners();




        // A null action leaves its button without a listener and not interactable, so a choice can
        // be shown but disabled.
        if (btn1_event != null)
        {
            dialog_v2_btn1.onClick.AddListener(btn1_event);
            dialog_v2_btn1.interactable = true;
        }
            
        else
            dialog_v2_btn1.interactable = false;

        if (btn2_event != null)
        {
            dialog_v2_btn2.onClick.AddListener(btn2_event);
            dialog_v2_btn2.interactable = true;
        }

        else
            dialog_v2_btn2.interactable = false;

        if (btn3_event != null)
        {

            dialog_v2_btn3.onClick.AddListener(btn3_event);
            dialog_v2_btn3.interactable = true;
        }
            
        else
            dialog_v2_btn3.interactable = false;





        


        // Unlike dialog_window, this panel opens without closing the messages panel or the
        // minimap.
        dialog_panel_v2.SetActive(true);
       
       


    }



    public void ResetFreetrainSelection()
    {
        // With no train selected, the next task request shows the full three-way choice.
        freetrain_temp = null;
    }



    public bool BannerStatus()
    {
        return banner.gameObject.activeSelf;
    }

    public void BannerEnable(bool enable)
    {
        banner.gameObject.SetActive(enable);
    }


    void BannerAction()
    {

       
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.bannerapp");
      
        
    }






    public void ErrorWindow(string text) 
    {
       


        // One-button dialog. Since single_button is true, Escape triggers the okay button, which
        // closes the window.
        dialog_window(text, LocalDictionary.dictionary["okay"], "", close_dialog_window, null, false, true, -1);
    }



    public void random_task_selection_window()
    {


        // With no train selected all three choices are offered, and sorting only on levels with a
        // sorting hill.
        if (freetrain_temp == null)
        {


            if (level_with_sorting_hill)
            {
                dialog_window_v2(LocalDictionary.dictionary["target_type_question"], LocalDictionary.dictionary["target_passenger"], LocalDictionary.dictionary["target_freight"], LocalDictionary.dictionary["target_sort"], generate_random_passenger_task_run, generate_random_task_for_current_freetrain, generate_random_sorting_task_for_current_freetrain);
            }
            else
            {
                dialog_window_v2(LocalDictionary.dictionary["target_type_question"], LocalDictionary.dictionary["target_passenger"], LocalDictionary.dictionary["target_freight"], LocalDictionary.dictionary["target_sort"], generate_random_passenger_task_run, generate_random_task_for_current_freetrain, null);
                
            }

          

        }
        else

        {
            // A selected train goes straight to freight generation on ordinary levels.
            // Sorting-hill levels ask, with the passenger choice disabled.
            if (!level_with_sorting_hill)
            {
                
                generate_random_task_for_current_freetrain();
            }

            else
            {





                dialog_window_v2(LocalDictionary.dictionary["target_type_question"], LocalDictionary.dictionary["target_passenger"], LocalDictionary.dictionary["target_freight"], LocalDictionary.dictionary["target_sort"], null, generate_random_task_for_current_freetrain, generate_random_sorting_task_for_current_freetrain);
            }
        }


    }





    void mission_complete_window()
    {

        // Time and engine force are zeroed so the train stays still behind the dialog.
        timeMult = 0.0F;
        this.train.engine_force_mult = 0.0f;

        // The number comes from the scene name minus "mission_", so "mission_7" gives 7. Any other
        // scene name makes int.Parse throw.
        int curMission = int.Parse(SceneManager.GetActiveScene().name.Replace("mission_", ""));
        // GetInt returns 0 when the key is missing. The stored value only grows, keeping the
        // highest mission completed.
        int maxMission = PlayerPrefs.GetInt("MissionComplete");
        if (curMission > maxMission)
        {
            PlayerPrefs.SetInt("MissionComplete", curMission);
        }


        InvokeSaveUserPrefs();
        InvokeSavePointsPref();

        this.missionProgress.Complete();
        // Escape index 1 maps to the next-mission button.
        dialog_window(LocalDictionary.dictionary["mission_done"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["next_mission"], quick_restart, dialog_next_mission_pressed, false, false, 1);
        // The interstitial is shown only after mission 3 and only when the ad instance exists.
        if (curMission > 3)
        {
            if (Advertisment.AD)
            {
                Advertisment.AD.ShowInterstitial();
            }
        }
    }


   


    void select_bot_action_type_window()
    {
        // With a close button present, Escape closes the dialog instead of choosing an action.
        dialog_window(LocalDictionary.dictionary["ask_bot"], LocalDictionary.dictionary["ask_stop"], LocalDictionary.dictionary["ask_go_back"], set_dummy_to_stop, set_dummy_to_reverse, true, false, -1);
    }
    

    public IEnumerator ShowAdCoroutine()
    {
        // Waits up to 2.5 seconds of scaled time and stops waiting early once a dialog is open.
        // The ad is requested in both cases.
        float timeToWait = 2.5f;
       

       
        while (timeToWait>0.0F)
        {
            timeToWait-=Time.deltaTime;

            if (dialog_panel.activeSelf)
                {
                break;
            }

            yield return null;
        }
       
        if (Advertisment.AD)
        {
            Advertisment.AD.ShowInterstitial();
        }

    }
    void set_sort_type(int type)
    {

        sortType = type;

        close_dialog_window();

    }



    void set_wagon_type(int inc)
    {

        // 1 raises the type and any other value lowers it. The result stays within
        // 0..path_by_type.Length - 1, so with 4 entries a type of 3 is not raised.
        if (inc == 1)
        {
            if (this.train.wagon_tc[typeIndex].userType < braker.BR.path_by_type.Length - 1)
            {
                this.train.wagon_tc[typeIndex].userType++;
                // typeString is indexed by the new type, so it needs as many entries as
                // path_by_type. The click sound plays only when the type changed.
                text_type.text = typeString[this.train.wagon_tc[typeIndex].userType];

                audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
            }
        }
        else
        {
            if (this.train.wagon_tc[typeIndex].userType > 0)
            {
                this.train.wagon_tc[typeIndex].userType--;
                text_type.text = typeString[this.train.wagon_tc[typeIndex].userType];

                audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);

            }


        }


    }

    void set_dummy_to_stop()
    {


        clicked_wagon.dt.ask_stop_action();
        close_dialog_window();

    }

    void set_dummy_to_reverse()
    {

        clicked_wagon.dt.ask_reverse_action();
        close_dialog_window();
    }





        
    void select_target_type_window()
    {
        this.train.engine_force_mult = 0.0F;
        // Engine force is cut while the choice is pending. Escape index 0 picks the passenger
        // mode.
        dialog_window(LocalDictionary.dictionary["target_type_question"], LocalDictionary.dictionary["target_passenger"], LocalDictionary.dictionary["target_freight"], set_target_to_passenger, set_target_to_freight, false, false, 0);


       


    }






    void set_target_to_passenger()
    {

        // Free passenger mode drops the current target entirely: its reservation is released and
        // the periodic check is stopped.
        if (target_path_reserved == true)
        {
            pathanalizer.dereserve_station_path(targets[currentTarget].station, targets[currentTarget].path, last_train_id);
            target_path_reserved = false;
        }






        StopCoroutine("Check_Target_Pereodicaly");

        check_target_pereodicaly_running = false;

        // -10 is outside the targets indices, and the display is cleared with -1, so no target is
        // shown. The signal arrow follows the player's train instead.
        currentTarget = -10;
        signal_arrow_on_screen.Set_Train_to_Display(this.train.gameObject);


        pathanalizer.displaytarget_by_num_queue(-1, 0, 1);



        // Closes the dialog with the same four steps as close_dialog_window.
        dialog_panel.SetActive(false);

        dialog_interface.alpha = 0.0F;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehuntpass"], 0, 5, true);

    }

   




    void set_target_to_freight()
    {

        // Freight mode only closes the dialog and leaves the current target as it is.
        dialog_panel.SetActive(false);

        dialog_interface.alpha = 0.0F;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;


    }


    void restart_window()
    {
        this.train.engine_force_mult = 0.0F;
        // Escape index 1 maps to cancel.
        dialog_window(LocalDictionary.dictionary["restart_question"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], quick_restart, close_dialog_window, false, false, 1);
    }

    public void switch_train_fail_window(int show_mission)
    {
        // Every "9" character in the localized text is replaced by the mission number. Both
        // buttons close, and with single_button only okay is visible.
        dialog_window(LocalDictionary.dictionary["locomotive_mission_pass"].Replace("9", show_mission.ToString()), LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], close_dialog_window, close_dialog_window, false, true, -1);
    }



    void exit_to_menu_question_window()
    {
        // Escape index 1 maps to cancel.
        dialog_window(LocalDictionary.dictionary["to_menu_question"], LocalDictionary.dictionary["okay"], LocalDictionary.dictionary["cancel"], dialog_exit_to_menu_pressed, close_dialog_window, false, false, 1);
    }





    void mission_fail_window()
    {

        timeMult = 0.0F;
        this.train.engine_force_mult = 0.0f;

        // The failure flag is set before SaveUserPrefs runs. Escape index 0 maps to restart.
        mission_failed = true;
        SaveUserPrefs();

        dialog_window(LocalDictionary.dictionary["mission_fail"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["exit_to_menu"], quick_restart, dialog_exit_to_menu_pressed, false, false, 0);
    }


    void mission_fail_by_accidend_window()
    {

        // Unlike mission_fail_window, this path does not set mission_failed before saving.
        timeMult = 0.0F;
        this.train.engine_force_mult = 0.0f;
        SaveUserPrefs();

        dialog_window(LocalDictionary.dictionary["mission_fail_accident"], LocalDictionary.dictionary["restart"], LocalDictionary.dictionary["exit_to_menu"], quick_restart, dialog_exit_to_menu_pressed, false, false, 0);
    }


    public void close_dialog_window()
    {
        dialog_panel.SetActive(false);

        dialog_interface.alpha = 0.0F;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false;

    }

    void close_dialog_window_v2()
    {


        // Only the panel is deactivated, as dialog_window_v2 changes no canvas group settings.
        dialog_panel_v2.SetActive(false);

    }



    public void recover_slider_control_hide_invoke()
    {
        // Invoke calls by method name after 1 second of scaled time.
        Invoke("recover_slider_control_hide", 1.0f);
    }

    public void recover_slider_control_hide()
    {
         recover_slider_control(0, false);
    }


   


    public void recover_slider_control(float value, bool active)
    {

        // The active state is changed only when it differs. The value is written only while the
        // slider is shown, so a hide call ignores value.
        if (recover_parent.activeSelf != active)
        {
            recover_parent.SetActive(active);
        }

        if (active)
        {
            recover_slider.value = value;
        }

    }

    public void repair_slider_control(float value, bool active)
    {

        // Same rules as the recover slider: toggle only on change, and update the value only while
        // visible.
        if (repair_parent.activeSelf != active)
        {
            repair_parent.SetActive(active);
        }

        if (active)
        {
            repair_slider.value = value;
        }

    }
}
