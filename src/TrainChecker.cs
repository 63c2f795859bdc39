/*
 * Runs per-frame housekeeping for AI rail traffic. It walks the DummyTrain list one train per
 * frame to find trains stopped at the same blocked point, then reverses them or frees that point
 * in PathAnalizer when its occupant is gone, far away or outside the block. Each frame it also
 * checks one station point and clears a reservation held by the same id for over 60 seconds. When
 * crane mode or breakdowns are on, it schedules random crashes once per full sweep. A coroutine
 * queues the track points of repaired trains and deoccupies them once no collided train lies
 * nearby, and SaveData/LoadData carry that queue across saves.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


public class TrainChecker : MonoBehaviour,IDataPersistence
{
    /// <summary>
    /// Single instance, set in Awake and cleared in OnDestroy.
    /// </summary>
    public static TrainChecker TC;

    DummyTrain[] dt;

    FreeTrain[] ft;

    ObjectsGenerator objgen;
    

    /// <summary>
    /// Last seen next_block_point per DummyTrain, indexed like dt; starts at -1 so the first check
    /// always counts as movement.
    /// </summary>
    int[] next_block_point_last;

    /// <summary>
    /// Occupant id seen at the previous stall check of each DummyTrain; a stall is only acted on
    /// when the same occupant is seen on two checks in a row.
    /// </summary>
    int[] id_to_check_last;

    /// <summary>
    /// Timer value when each DummyTrain last reached a new block point or had its stall check
    /// restarted.
    /// </summary>
    float[] checktimelast;

    controls ctrl;
    PathAnalizer pathanalizer;

    /// <summary>
    /// Index of the DummyTrain checked this frame; Update advances it by one and wraps to 0.
    /// </summary>
    int cur_train = 0;

    /// <summary>
    /// Index into dt of the train last picked by crash_train, used to delay the next crash while
    /// that train is still wrecked.
    /// </summary>
    int last_crashed_train;

    /// <summary>
    /// Station point checked this frame, also advanced by one per frame.
    /// </summary>
    int cur_station_point = 0;

    /// <summary>
    /// Maps DummyTrain.train_id to its index in dt.
    /// </summary>
    public Dictionary<int, int> ids_dict = new Dictionary<int, int>();

    /// <summary>
    /// Maps FreeTrain train_id to its index in ft; filled 0.01 s after Start.
    /// </summary>
    public Dictionary<int, int> ids_dict_ft = new Dictionary<int, int>();

    float timedif;

    int[] stationPoints;

    /// <summary>
    /// Per station point, the reserving id last seen on its block; stationPointsReserveTime holds
    /// when that id was first seen.
    /// </summary>
    int[] stationPointsReserve;

    float[] stationPointsReserveTime;

    /// <summary>
    /// Block index of each path point, shared with PathAnalizer.
    /// </summary>
    int[] points_block;

    /// <summary>
    /// Reservation id per block, shared with PathAnalizer; values of 0 or less are treated as no
    /// reservation.
    /// </summary>
    int[] blocks_reserve;

    int cur_reserve;


    /// <summary>
    /// Timer value of the last crash; Update also moves it back to delay or bring forward the next
    /// one.
    /// </summary>
    float last_crash_time = 0;

    /// <summary>
    /// Cleanup queue of up to 20 slots. Each slot keeps the repaired train's path points, position
    /// and id, plus whether the main train id is cleared too; member_require_cleaning marks the
    /// used slots. The sizes are static and LoadData can overwrite them.
    /// </summary>
    static int num_of_trains_to_clean = 20;
    static int points_passed_count = 240;
    /// <summary>
    /// Each row holds points_passed_count + 2 entries copied from the repaired train, plus its
    /// current point in the last column (243 columns with the defaults).
    /// </summary>
    int [,] points_passed_to_clean = new int[num_of_trains_to_clean,points_passed_count+2+1];
    bool [] member_require_cleaning = new bool[num_of_trains_to_clean];
    Vector3[] pos_of_member_to_clean = new Vector3[num_of_trains_to_clean];
    bool [] clean_main_id = new bool[num_of_trains_to_clean];
    int [] id_to_clean = new int[num_of_trains_to_clean];

    /// <summary>
    /// Pause between cleanup passes (15 s); check_period is the pause between checks of
    /// ctrl.recovery_in_progress (1 s).
    /// </summary>
    WaitForSeconds check_for_clean = new WaitForSeconds(15);

    WaitForSeconds check_period = new WaitForSeconds(1);
    /// <summary>
    /// True while clean_path_coroutine runs; saved so that a load can restart it.
    /// </summary>
    bool clean_path_coroutine_running = false;
    /// <summary>
    /// Set while a pending slot exists; the coroutine keeps looping while it is true.
    /// </summary>
    bool clean_required = false;





    void OnDestroy()
    {
        if (TC != null)

        {

            TC = null;
        }
    }

    /// <summary>
    /// Restores crash timing. If cleanup was running at save time, it restores the whole queue,
    /// sizes included, and restarts the coroutine.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        last_crash_time = data.TC_last_crash_time;
        last_crashed_train = data.TC_last_crashed_train;

        if(data.clean_path_coroutine_running)
        {
            num_of_trains_to_clean = data.num_of_trains_to_clean;
            points_passed_count = data.points_passed_count;
            points_passed_to_clean = data.points_passed_to_clean;
            member_require_cleaning = data.member_require_cleaning;
            pos_of_member_to_clean = data.pos_of_member_to_clean;
            clean_main_id = data.clean_main_id;
            id_to_clean = data.id_to_clean;
            StartCoroutine(clean_path_coroutine());
        }

        
       
    }

    



    /// <summary>
    /// Saves crash timing and whether cleanup is running; the queue arrays are written only while
    /// it runs, which matches when LoadData reads them.
    /// </summary>
    public void SaveData(ref GameData data)
    {

        data.TC_last_crash_time = last_crash_time;
        data.TC_last_crashed_train = last_crashed_train;

        data.clean_path_coroutine_running = clean_path_coroutine_running;

        if(clean_path_coroutine_running)
        {
            data.num_of_trains_to_clean = num_of_trains_to_clean;
            data.points_passed_count = points_passed_count;
            data.points_passed_to_clean = points_passed_to_clean;
            data.member_require_cleaning = member_require_cleaning;
            data.pos_of_member_to_clean = pos_of_member_to_clean;
            data.clean_main_id = clean_main_id;
            data.id_to_clean = id_to_clean;
        }

        
    }

    /// <summary>
    /// Squared distance (600 units) beyond which the occupant of a blocked point counts as far
    /// away; Start raises it to 4000000 (2000 units) when PathAnalizer has side passenger stations.
    /// </summary>
    private float far_distance = 360000f;

    /// <summary>
    /// If TC is already set, Destroy is called on that existing instance and this one does not
    /// assign itself; otherwise this instance becomes TC.
    /// </summary>
    void Awake()
    {

        if (TC != null)
        {
            Destroy(TC);
            return;
        }
        TC = this;

    }





    /// <summary>
    /// Finds controls, ObjectsGenerator and PathAnalizer by object name, collects every DummyTrain
    /// and FreeTrain in the scene, and sizes the per-train arrays.
    /// </summary>
    void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        dt = FindObjectsOfType<DummyTrain>();

        ft = FindObjectsOfType<FreeTrain>();

        next_block_point_last = new int[dt.Length];
        id_to_check_last = new int[dt.Length];
        checktimelast = new float[dt.Length];

        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();

        if(pathanalizer.sidePassengerStations)
        {
            far_distance = 4000000;
        }

        points_block = pathanalizer.points_block;
        blocks_reserve = pathanalizer.blocks_reserve;


        stationPoints = pathanalizer.stationPoints;
        stationPointsReserveTime = new float[stationPoints.Length];
        stationPointsReserve = new int[stationPoints.Length];

        // Dictionary.Add throws if two DummyTrains share a train_id; the -1 times mark trains not
        // yet timed.
        for (int i = 0; i < dt.Length; i++)
        {
            ids_dict.Add(dt[i].train_id, i);
            next_block_point_last[i] = -1;
            checktimelast[i] = -1;

        }

        // FreeTrain ids are mapped after a 0.01 s delay, so ids_dict_ft is empty for stall checks
        // in the first frames.
        Invoke("InitFreeTrainsArrays", 0.01f);



    }

    void InitFreeTrainsArrays()
    {
        for (int i = 0; i < ft.Length; i++)
        {
            ids_dict_ft.Add(ft[i].train_id, i);
        }
    }

    /// <summary>
    /// Resets crash timing and empties the cleanup queue; a running cleanup coroutine ends once a
    /// pass finds no pending slot.
    /// </summary>
    public void restart()
    {
        last_crash_time = 0;

        for (int i = 0; i < num_of_trains_to_clean; i++)
        {
            member_require_cleaning[i] = false;
        }
        clean_required = false;
    }

    /// <summary>
    /// Stores a repaired train's path points in the first free queue slot and starts the cleanup
    /// coroutine if it is not running; if all 20 slots are taken, the request is not stored.
    /// points_passed must hold at least 242 entries: indices 0..241 are copied, and cur goes to
    /// index 242.
    /// </summary>
    public void clean_train_path_after_repair(Vector3 pos,int cur, int[] points_passed, int train_id,bool clean_main_id_required)
    {

        

        for (int i = 0; i < num_of_trains_to_clean ; i++)
        {


            if (!member_require_cleaning[i])
            {
                member_require_cleaning[i] = true;
                pos_of_member_to_clean[i]  = pos;
                for (int j = 0; j < points_passed_to_clean.GetLength(1) - 1; j++)
                {
                    points_passed_to_clean[i, j] = points_passed[j];
                }
                points_passed_to_clean[i, points_passed_to_clean.GetLength(1) - 1] = cur;
                id_to_clean[i] = train_id;
                clean_main_id[i]  = clean_main_id_required;
                clean_required = true;
                break;

            }
            



        }

        if (!clean_path_coroutine_running)
        {
            StartCoroutine(clean_path_coroutine());
        }



    }

    /// <summary>
    /// Waits for ctrl.recovery_in_progress to end, then sweeps the queue every 15 s. A slot is
    /// cleared only when no other collided, enabled DummyTrain, FreeTrain or pooled free train lies
    /// within sqrt(2000000), about 1414 units, of the stored position; otherwise it stays pending
    /// for the next pass. Yielding a frame per train checked spreads the work over many frames.
    /// </summary>
    IEnumerator clean_path_coroutine()
    {
        clean_path_coroutine_running = true;

        while (ctrl.recovery_in_progress())
        {
            yield return check_period;
        }
        float dist_to_check = 2000000;
        // Forces at least one pass even if restart cleared the flag.
        clean_required = true;

        while (clean_required)
        {
            // Cleared at the start of each pass; any slot still pending sets it again, so the loop
            // ends after a pass that finds nothing left.
            clean_required = false;

            for (int i = 0; i < num_of_trains_to_clean; i++)
            {


                if (member_require_cleaning[i])
                {

                    clean_required = true;
                    bool some_train_crash_near = false;

                    for (int j = 0; j < dt.Length; j++)
                    {
                        // The repaired train itself does not block its own cleanup.
                        if (dt[j].train_id == id_to_clean[i])
                        {
                            continue;
                        }

                        if (dt[j].train_collided && dt[j].enabled && ((dt[j].pos - pos_of_member_to_clean[i]).sqrMagnitude < dist_to_check ))
                        {
                            some_train_crash_near = true;
                            break;
                        }
                        yield return null;
                    }

                    yield return null;

                    if (!some_train_crash_near)
                    {

                        for (int j = 0; j < ft.Length; j++)
                        {


                            if (ft[j].train_id == id_to_clean[i])
                            {
                                continue;
                            }

                            if (ft[j].train_collided && ft[j].enabled && ((ft[j].pos - pos_of_member_to_clean[i]).sqrMagnitude < dist_to_check ))
                            {
                                some_train_crash_near = true;
                                break;
                            }
                            yield return null;
                        }

                    }
                    yield return null;

                    if (!some_train_crash_near)
                    {

                        for (int j = 0; j < ctrl.freetrainpool.Length; j++)
                        {


                            if (ctrl.freetrainpool[j].train_id == id_to_clean[i])
                            {
                                continue;
                            }

                            if (ctrl.freetrainpool[j].train_collided && ctrl.freetrainpool[j].enabled && ((ctrl.freetrainpool[j].pos - pos_of_member_to_clean[i]).sqrMagnitude < dist_to_check ))
                            {
                                some_train_crash_near = true;
                                break;
                            }
                            yield return null;
                        }

                    }
                    yield return null;

                    // The slot stays pending; clean_required is already true, so another pass
                    // follows after 15 s.
                    if (some_train_crash_near)
                    {
                        yield return null;
                        continue;
                    }

                    // Frees every stored point for the repaired train id and, if flagged, for the
                    // main train id as well.
                    for (int j = 0; j < points_passed_to_clean.GetLength(1); j++)
                    {
                        pathanalizer.deoccupy(points_passed_to_clean[i,j], id_to_clean[i]);
                        if (clean_main_id[i])
                        {
                            pathanalizer.deoccupy(points_passed_to_clean[i,j], objgen.maintrain.train_id);
                        }
                        if(i % 20 == 0)
                        {
                            yield return null;
                        }

                    }

                    member_require_cleaning[i]  = false;
                }
                yield return null;

            }

            yield return check_for_clean;
        }

        clean_path_coroutine_running = false;


    }


    /// <summary>
    /// Picks one random DummyTrain and gives up without retrying if it is slower than 20, disabled,
    /// near the main train, has one wagon or is at a station. The timing fields are then left
    /// unchanged, so Update rolls again on its next full sweep.
    /// </summary>
    void crash_train()
    {

        int i = Random.Range(0, dt.Length);

        if (dt[i].speed < 20)
        {
            return;
        }

        if (!dt[i].enabled)
        {
            return;
        }


        if (dt[i].near_main_status)
        {
            return;
        }


        if (dt[i].Real_wagon_count == 1)
        {
            return;
        }

        if(dt[i].station){
            return;
        }

        // With both modes on, a 50/50 roll chooses between pushing the lead wagon and a breakdown;
        // with only one mode on, that mode's effect is used.
        if(ctrl.crane_mode && ctrl.AI_trains_breakdown)
        {
            if(Random.value > 0.5f)
            {
                // Sets the lead wagon's velocity to 60 along the direction from wagon_pos[0] to
                // wagon_pos_2[0].
                dt[i].wagon[0].velocity = (Vector3.Normalize(dt[i].wagon_pos_2[0] - dt[i].wagon_pos[0]) * 60);
            }
            else
            {
                StartCoroutine(dt[i].BrakedownTrain());
            }
        }
        else
        {
            if (ctrl.crane_mode)
            {
                dt[i].wagon[0].velocity = (Vector3.Normalize(dt[i].wagon_pos_2[0] - dt[i].wagon_pos[0]) * 60);
            }
            if (ctrl.AI_trains_breakdown)
            {
                StartCoroutine(dt[i].BrakedownTrain());
            }
        }



        // Recorded so that Update waits at least 600 s of ctrl.timer before the next crash.
        last_crash_time = ctrl.timer;
        last_crashed_train = i;



        


    }








    // Update is called once per frame
    void Update()
    {

        // Each frame checks one DummyTrain for a stall and one station point for a stale
        // reservation; some branches return early and skip the station check for that frame.
        cur_train = cur_train + 1;
        // After the last train, the index wraps to 0 and, once per full sweep, a random crash is
        // considered.
        if (cur_train > (dt.Length - 1))
        {
            cur_train = 0;

            // With no DummyTrains, nothing else runs.
            if (dt.Length == 0)
            {
                return;
            }

           
            if (ctrl.crane_mode || ctrl.AI_trains_breakdown)
            {
                // Example: a crash at timer 1000 means no new crash before 1600.
                if ((ctrl.timer > (last_crash_time + 600)))
                {
                    // If the last crashed train is still collided or waiting for a station and is
                    // active, last_crash_time becomes timer - 280, giving 320 more seconds before
                    // the next try.
                    if ((dt[last_crashed_train].wagon_tc[0].collided == true || dt[last_crashed_train].wagon_tc[0].need_to_station == true) && dt[last_crashed_train].wagon[0].gameObject.activeSelf == true)
                    {
                        last_crash_time = ( - 280 + ctrl.timer);
                    }
                    else
                    {
                        // Otherwise, each sweep after the 600 s wait has a 30% chance to call
                        // crash_train.
                        if (Random.value > 0.7f)
                        {
                            crash_train();
                        }
                  
                    }
                }
            }
            else
            {
                // With both modes off, last_crash_time is held at timer - 200, so once a mode is
                // switched on the first crash can come 400 s later.
                last_crash_time = ( -200 + ctrl.timer);
            }
        }


       
            // Collided trains are not checked for stalls.
            if ((dt[cur_train].train_collided == false))
            {
                //Check train on track using block_id


                if ((dt[cur_train].next_block_point != next_block_point_last[cur_train]) || dt[cur_train].station_loading && !dt[cur_train].train_collided)
                {
                    // Reaching a new block point, or loading at a station, counts as progress: the
                    // point and time are recorded and no stall is assumed.
                    next_block_point_last[cur_train] = dt[cur_train].next_block_point;
                    checktimelast[cur_train] = ctrl.timer;

                }
                else
                {
                    // Seconds since the last progress or reset.
                    timedif = ctrl.timer - checktimelast[cur_train];

                    // Only trains stuck for over 20 s that are neither loading nor collided are
                    // checked.
                    if (timedif > 20 && !dt[cur_train].station_loading && !dt[cur_train].train_collided)
                    {
                        // Id currently occupying or reserving the next block point.
                        int next_block_occupator_id = pathanalizer.checkoccupator_and_reservator(dt[cur_train].next_block_point);

                        // Acts only when the same other id was seen on the previous check and the
                        // train is stopped (speed < 1). A first sighting goes to the else branch,
                        // which records the id and resets the timer, so action needs two checks at
                        // least 20 s apart.
                        if ((next_block_occupator_id == id_to_check_last[cur_train]) && next_block_occupator_id != dt[cur_train].train_id && dt[cur_train].speed < 1)
                        {

                            // A train with increment -1, or stuck for over 120 s, reverses unless
                            // reverse_and_go_away_running is set.
                            if (dt[cur_train].increment == -1 || timedif > 120)
                            {
                                
                                if (!dt[cur_train].reverse_and_go_away_running)
                                {
                                    dt[cur_train].reverse();
                                }
                            }
                            else
                            {
                                


                                // If the point is held by the PathAnalizer blocker id, the train
                                // reverses and Update returns, skipping the station check this
                                // frame.
                                if (next_block_occupator_id == pathanalizer.blocker_id)
                                {
                                    

                                    dt[cur_train].reverse();

                                    return;



                                }


                                // A point held by the main train is freed only when this train is
                                // not near_main_status.
                                if (next_block_occupator_id == objgen.maintrain.train_id)
                                {
                                    if (!dt[cur_train].near_main_status)
                                    {
                                        pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                        pathanalizer.dereserve_full(dt[cur_train].next_block_point);
                                    }

                                    return;

                                }
                                else
                                {
                                    // For a DummyTrain occupant, the point is freed if the
                                    // occupant is hidden, disabled with collision_type 0, disabled
                                    // with collision_type 1 and its ftcur outside the block,
                                    // farther than far_distance from the point, or not in the
                                    // point's block. Several of these tests may free the same
                                    // point in one pass.
                                    if (ids_dict.ContainsKey(next_block_occupator_id))
                                    {

                                        int other_train_index = ids_dict[next_block_occupator_id];

                                        if (dt[other_train_index].train_hidden)
                                        {
                                            pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                            pathanalizer.dereserve_full(dt[cur_train].next_block_point);
                                        }

                                        if (!dt[other_train_index].enabled)
                                        {
                                            if (dt[other_train_index].wagon_tc[0].collision_type == 0)
                                            {

                                                pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                                pathanalizer.dereserve_full(dt[cur_train].next_block_point);
                                            }
                                            if (dt[other_train_index].wagon_tc[0].collision_type == 1)
                                            {
                                                int block_number = pathanalizer.points_block[dt[cur_train].next_block_point];

                                                if (!dt[other_train_index].wagon_tc[0].ftcur.CheckTrainIsInBlock(block_number))
                                                {


                                                    pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                                    pathanalizer.dereserve_full(dt[cur_train].next_block_point);

                                                }
                                            }

                                        }


                                        // Example: with far_distance 360000, an occupant whose
                                        // lead wagon is 700 units away (490000 squared) counts as
                                        // far, so the point is freed.
                                        if ((dt[other_train_index].wagon[0].position - pathanalizer.points[dt[cur_train].next_block_point]).sqrMagnitude > far_distance)
                                        {
                                            pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                            pathanalizer.dereserve_full(dt[cur_train].next_block_point);

                                        }
                                        else
                                        {

                                            int block_number = pathanalizer.points_block[dt[cur_train].next_block_point];

                                            if (!dt[other_train_index].CheckTrainIsInBlock(block_number))
                                            {
                                                pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                                pathanalizer.dereserve_full(dt[cur_train].next_block_point);



                                            }

                                        }






                                    }
                                    else if (ids_dict_ft.ContainsKey(next_block_occupator_id))
                                    {

                                        // For a FreeTrain occupant, the point is freed when that
                                        // FreeTrain is disabled, far away or not in the block.
                                        int other_train_index = ids_dict_ft[next_block_occupator_id];

                                        if (ft[other_train_index].enabled)
                                        {
                                            if ((ft[other_train_index].wagon[0].position - pathanalizer.points[dt[cur_train].next_block_point]).sqrMagnitude > far_distance)
                                            {
                                                pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                                pathanalizer.dereserve_full(dt[cur_train].next_block_point);

                                            }
                                            else
                                            {

                                                int block_number = pathanalizer.points_block[dt[cur_train].next_block_point];

                                                if (!ft[other_train_index].CheckTrainIsInBlock(block_number))
                                                {
                                                    pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                                    pathanalizer.dereserve_full(dt[cur_train].next_block_point);



                                                }
                                            }
                                        }
                                        else
                                        {
                                            pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                            pathanalizer.dereserve_full(dt[cur_train].next_block_point);
                                        }




                                    }

                                }





                            }



                        }
                        else
                        {
                            // When the train's own id holds its next point while it stays stopped
                            // on two checks in a row, its own occupation is cleared if
                            // checkoccupator confirms it.
                            if ((next_block_occupator_id == id_to_check_last[cur_train]) && next_block_occupator_id == dt[cur_train].train_id && dt[cur_train].speed < 1)
                            {
                                if (pathanalizer.checkoccupator(dt[cur_train].next_block_point) == dt[cur_train].train_id)
                                {
                                    pathanalizer.deoccupy(dt[cur_train].next_block_point);
                                }
                            }


                            // Remembers this occupant and restarts the 20 s wait.
                            id_to_check_last[cur_train] = next_block_occupator_id;

                            checktimelast[cur_train] = ctrl.timer;
                        }

                    }

                }
          
            }

        cur_station_point = cur_station_point + 1;
        if (cur_station_point > (stationPoints.Length - 1))
        {
            cur_station_point = 0;
        }


        // Reservation id on the block that contains the current station point.
        cur_reserve = blocks_reserve[points_block[stationPoints[cur_station_point]]];

        if (cur_reserve > 0)
        {
            // Same reserver as last time: it is cleared once it has held the block for over 60 s.
            // Example: first seen at timer 100, it is dereserved at the first check after 160.
            if (cur_reserve == stationPointsReserve[cur_station_point])
            {

                if (Mathf.Abs(ctrl.timer - stationPointsReserveTime[cur_station_point]) > 60)

                {
                    pathanalizer.dereserve(stationPoints[cur_station_point],stationPointsReserve[cur_station_point]);
                    stationPointsReserve[cur_station_point] = 0;
                    return;
                }

            }

            else
            {
                // New reserver: record it and start its 60 s clock. When the block has no
                // reservation, the stored reserver is kept.
                stationPointsReserve[cur_station_point]= cur_reserve;
                stationPointsReserveTime[cur_station_point]= ctrl.timer;

            }


        }

    }



}
