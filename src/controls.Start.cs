/*
 * Sets up a level scene when it starts. Start adds crash and snowdrift handlers, builds pools of
 * spare FreeTrain objects and repair pointers, and caches scene objects that it looks up by exact
 * name. It gives ids to the trains, collects their wagons into a shared dictionary, and then fills
 * in the wagon arrays of the shared targets array. The targets are either already set, in which
 * case they are resolved at once, or they are generated over several frames by a coroutine.
 * GenerateTargets writes four entries for each eligible FreeTrain. processTarget then works
 * through the entries in ascending index order, because several target kinds copy wagons from the
 * entry just before them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using Object = UnityEngine.Object;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Unity calls Start once. Mode, season and save flags such as loadedFromSave must already be
    /// set. Most lookups chain GetComponent onto GameObject.Find, so a missing or renamed scene
    /// object makes this method throw partway through setup.
    /// </summary>
    private void Start()
    {
        // добавляем на сцену обработчик крашей вагонов
        gameObject.AddComponent<CrashCollidersManager>();

        // && binds tighter than ||, so the test reads as (winter, snow mode, at least 17 missions
        // done, free hunt) OR level mission_18. For example, mission_18 gets Snowdrifts in any
        // season.
        if ((season == 2) && (sediment_mode_value == 1) && (mission_complete_value >= 17) && (free_hunt_mode == true) || (Full_level_name == "mission_18")) //  для снегопадов на свободной охоте новой зимы или миссии 18
        {
            gameObject.AddComponent<Snowdrifts>();
            // Outside free hunt (the mission_18 case), the component is added but neither the
            // restore step nor the random generator is started here.
            if (free_hunt_mode)
            {
                if (loadedFromSave)
                {
                    // A save that is being loaded restores its drifts through a coroutine instead
                    // of running the random generator, so the save does not get a second random
                    // set.
                    StartCoroutine(Snowdrifts.SD.StartAfterLoad());
                }
                else
                {
                    Snowdrifts.SD.RunRandomSnowdriftsGenerator();
                }
            }
        }   
        
        GameObject freetrainpool_root = new GameObject();
        freetrainpool_root.name = "Freetrain_pool";
                
        // Creates 100 spare FreeTrain holders with ids 15000 to 15099. freetrainpool must already
        // hold at least 100 slots, or indexing throws.
        for (int i = 0; i < 100; i++)
        {
            GameObject temp_go = new GameObject();
            temp_go.name = "Freetrain_pool_" + i.ToString();
            temp_go.transform.parent = freetrainpool_root.transform;
            freetrainpool[i] = temp_go.AddComponent<FreeTrain>();
            freetrainpool[i].train_id = 15000 + i; 
        }
        // Replaces the array with the children's components, in hierarchy order. That order
        // matches the creation order, so entry i still has id 15000 + i.
        freetrainpool = freetrainpool_root.GetComponentsInChildren<FreeTrain>();
        // Twenty repair pointers in all. The scene object "ukazatel" is slot 0 and serves as the
        // template for slots 1 to 19.
        ukazatel_pool = new Ukazatel_repair[20];
        ukazatel_pool[0] = GameObject.Find("ukazatel").GetComponent<Ukazatel_repair>();
        for (int i = 1; i < ukazatel_pool.Length; i++)
        {
            // Each clone is parented next to the template. Instantiate names it "ukazatel(Clone)",
            // and the next lines append the index, giving for example "ukazatel(Clone)_3".
            ukazatel_pool[i] = Instantiate(ukazatel_pool[0].gameObject).GetComponent<Ukazatel_repair>();
            ukazatel_pool[i].transform.parent = ukazatel_pool[0].transform.parent;
            ukazatel_pool[i].gameObject.name += "_" + i.ToString();
            ukazatel_pool[i].gameObject.SetActive(false);
        }
        // The template is hidden only after cloning, so the clones come from an active object and
        // all 20 pointers start hidden.
        ukazatel_pool[0].gameObject.SetActive(false);
        train = GameObject.Find("train").GetComponent<MainTrain>();
        disconnect_indicator = GameObject.Find("disconnect_indicator").GetComponent<Disconnect_Indicator>();
        disconnect_indicator.gameObject.SetActive(false);
        locomotive_indicator = GameObject.Find("locomotive_indicator").GetComponent<Locomotive_Indicator>();
        locomotive_indicator.gameObject.SetActive(false);
        target_wagons_indicator = GameObject.Find("target_wagons_indicator").GetComponent<Target_wagons_indicator>();
        target_wagons_indicator.gameObject.SetActive(false);
        cleaner = GameObject.Find("cleaner");
        cleaner.SetActive(false);
        semaphore_line_trans = GameObject.Find("semaphore_line").transform;
        semaphore_line_mat = GameObject.Find("semaphore_line").GetComponentInChildren<Renderer>().material;
        // Caches the shader property id so later tint changes on the semaphore material skip the
        // string lookup.
        tintcolorID = Shader.PropertyToID("_TintColor");
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        // Reads the same PathAnalizer as pathanalizer, looked up again by name.
        switch_info = GameObject.Find("path").GetComponent<PathAnalizer>().switch_info;
        smoke_diesel = Object.FindObjectsOfType<Smoke_Diesel>();
        smoke_diesel_dummy = Object.FindObjectsOfType<Smoke_Diesel_Dummy>();
        disablefarobjects = GameObject.Find("objects").GetComponent<DisableFarObjects>();
        camera = GameObject.Find("Interface Camera").GetComponent<Camera>();
        mask = LayerMask.GetMask("UI", "Ignore Raycast");

        bool need_transforming = false;
        // Saves from game versions below 0.786 have their FreeTrain ids rebuilt in the loop below.
        if (loadedFromSave && DataPersistenceManager.DPM.GetLoadedGameVersion() < 0.786f)
        {
            need_transforming = true;
        }

        trains = GameObject.FindGameObjectsWithTag("train");
        cars = FindObjectsByType<Car>(FindObjectsSortMode.None);
        // The mission progress image is optional. Find returns null when it is absent, and
        // missionProgress is then left unset.
        if (GameObject.Find("Image_MISSION_PROGRESS")) 
        {
            missionProgress = GameObject.Find("Image_MISSION_PROGRESS").GetComponent<MissionProgress>();
        }
        text_type = GameObject.Find("Text_PATH_NUMBER").GetComponent<Text>();
        // Labels "1" to "16" for path numbers.
        typeString = new string[16];
        for (int i = 0; i < typeString.Length; i++)
        {
            typeString[i] = (i + 1).ToString();
        }
        
        // Opacity 0 also deactivates both controllers (see set_rotation_switch_controller_opacity
        // at the end), so they start hidden.
        set_rotation_switch_controller_opacity(0);
        set_sort_type_controller_opacity(0);


        // Wagons of both free and dummy trains go into this one dictionary, keyed by int. It is
        // passed by ref to each train.
        wagon_tc_dictionary = new Dictionary<int, TrainCollisionMain>();
        // Fallback ids start at 11000. The counter only moves forward, so two unnamed trains never
        // get the same id. For example, if 11000 and 11001 are taken, a train gets 11002 and the
        // next search begins at 11003.
        int freetrain_start_id = 11000;
        for (int i = 0; i < trains.Length; i++)
        {
            FreeTrain cur_freetrain = trains[i].GetComponent<FreeTrain>();
            DummyTrain cur_dummytrain = trains[i].GetComponent<DummyTrain>();

            if (cur_freetrain != null)
            {
                if (need_transforming)
                {
                    // -1 means the save has no id recorded for this train's name.
                    int searchedId = DataPersistenceManager.DPM.GetFreetrainIdByName(cur_freetrain.name);
                    if (searchedId != -1)
                    {
                        cur_freetrain.train_id = searchedId;
                    }
                    else
                    {
                        // Skips every id the save already uses.
                        while (DataPersistenceManager.DPM.CheckFreetrainIdIsFree(freetrain_start_id) == false)
                        {
                            freetrain_start_id++;
                        }
                        cur_freetrain.train_id = freetrain_start_id;
                        freetrain_start_id++;
                    }
                }                
                
                cur_freetrain.set_wagons_ids(); //возвращает -1 в случае если поезд пустой и нет ни локомотива, ни вагонов                
                cur_freetrain.AddWagonsToDictionary(ref wagon_tc_dictionary);
            }

            if (cur_dummytrain != null)
            {
                cur_dummytrain.set_wagons_ids();
                cur_dummytrain.AddWagonsToDictionary(ref wagon_tc_dictionary);
            }
        }

        // A first target of type -1234 marks a level with no preset targets. Generation then runs
        // as a coroutine, so targets stays unset until later frames, while preset targets are
        // resolved before Start returns. targets must have at least one entry in either case.
        if (targets[0].type != -1234)
        {
            processAllTargets();
        }
        else
        {
            StartCoroutine(GenerateTargets());
        }
        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].wagons_tc != null)
            {
                string debugstr = "wagon_tc";
                for (int j = 0; j < targets[i].wagons_tc.Length; j++)
                {
                    debugstr += " " + targets[i].wagons_tc[j].name;
                }
                debugstr = "wagon_tc_full";
                for (int j = 0; j < targets[i].wagons_tc_full.Length; j++)
                {
                    debugstr += " " + targets[i].wagons_tc_full[j].name;
                }
            }
        }
        // Electric trains get no fuel display. Other trains get the fuel coroutine, started by
        // name.
        if (train.is_electric == true)
        {
            fuel_parent.SetActive(false);
        }
        else
        {
            // Started by string, so the method must keep exactly this name. The same string is
            // what StopCoroutine would need.
            StartCoroutine("train_fuel_coroutine");
        }
        lastmessagetime = -100;
        StartCoroutine(train_power_check_coroutine());

        cur_door_image = GameObject.Find("Image_OPEN_DOOR").GetComponent<Image>();
        cur_pause_image = GameObject.Find("Image_PAUSE").GetComponent<Image>();
        cur_fxsound_image = GameObject.Find("Image_FXSOUND").GetComponent<Image>();
        // A volume under 0.05 counts as muted for the icon.
        if (fxvolume_value < 0.05f)
        {
            cur_fxsound_image.sprite = fxsound_sprite_disabled;
        }
        cur_fxsound_image.gameObject.SetActive(false);
        cur_music_image = GameObject.Find("Image_MUSIC").GetComponent<Image>();
        if (musicvolume_value < 0.05f)
        {
            cur_music_image.sprite = music_sprite_disabled;
        }
        cur_music_image.gameObject.SetActive(false);
        cur_crane_mode_image = GameObject.Find("Image_CRANE_MODE").GetComponent<Image>();
        cur_crane_mode_image.sprite = crane_mode_sprite_disabled;
        cur_crane_mode_image.gameObject.SetActive(false);
        menu_image = GameObject.Find("Image_MENU").GetComponent<Image>();
        menu_image.gameObject.SetActive(false);
        save_image = GameObject.Find("Image_SAVE").GetComponent<Image>();
        save_image.gameObject.SetActive(false);
        cur_image = GameObject.Find("Image_SIGNAL").GetComponent<Image>();
        open_door_progress = GameObject.Find("Image_OPEN_DOOR_PROGRESS").GetComponent<Image>();
        // Keeps the original colour before the progress image is disabled.
        open_door_progress_color = open_door_progress.color;
        open_door_progress.enabled = false;
        crane_image = GameObject.Find("Image_CRANE").GetComponent<Image>();
        crane_image_lamp = GameObject.Find("Image_CRANE_lamp").GetComponent<Image>();
        messages_lamp = GameObject.Find("Image_MESSAGES_lamp").GetComponent<Image>();

        // Path, block and point data are cached from the PathAnalizer found on "path".
        blocks = pathanalizer.GetComponent<PathAnalizer>().blocks;
        blocks_reserve = pathanalizer.GetComponent<PathAnalizer>().blocks_reserve;
        switch_block = pathanalizer.GetComponent<PathAnalizer>().switch_block;
        points_block = pathanalizer.GetComponent<PathAnalizer>().points_block;

        paths = pathanalizer.GetComponent<PathAnalizer>().paths;
        paths_reserve = pathanalizer.GetComponent<PathAnalizer>().paths_reserve;
        points = pathanalizer.GetComponent<PathAnalizer>().points;
        points_path = pathanalizer.GetComponent<PathAnalizer>().points_path;
        entrance_blocker = pathanalizer.GetComponent<PathAnalizer>().entrance_blocker;
        txt_speed = GameObject.Find("Text_SPEED").GetComponent<Text>();
        txt_score = GameObject.Find("Text_SCORES").GetComponent<Text>();
        txt_best = GameObject.Find("Text_BEST_SCORES").GetComponent<Text>();
        txt_time = GameObject.Find("Text_TIME").GetComponent<Text>();
        txt_timelimit_name = GameObject.Find("Text_TIMELIMIT_NAME").GetComponent<Text>();
        txt_timelimit = GameObject.Find("Text_TIMELIMIT").GetComponent<Text>();
        // The colour of the speed text is kept as the default for later text colour changes.
        default_text_color = txt_speed.color;
        timer = 0;
        timerDouble = 0; 
        score = 0;
        score_add = 0;
        currentTarget = 0;
        // Five digits with zero padding, for example 42 becomes "00042".
        txt_best.text = best_score.ToString("00000");
        set_shock_info(0);
        horned_before_target = false;
        horned_before_go = false;
        connect_status_last = false;
        all_target_wagons_are_connected = false;
        dialog_text.text = LocalDictionary.dictionary["target_type_question"];
        dialog_btn1_text.text = LocalDictionary.dictionary["target_passenger"];
        dialog_btn2_text.text = LocalDictionary.dictionary["target_freight"];
        dialog_panel.SetActive(false);
        // The dialog is fully hidden: invisible, not blocking raycasts, collider off and not
        // interactable.
        dialog_interface.alpha = 0;
        dialog_interface.blocksRaycasts = false;
        dialog_interface_box_collider.enabled = false;
        dialog_interface.interactable = false; 
        repair_mode = 0f;
        snowplow_mode = 0f;
        // Alpha 0 makes the crane, snowplow and message lamps invisible while the other colour
        // channels are kept.
        crane_status_lamp_color.a = 0;
        crane_image_lamp.color = crane_status_lamp_color;
        snowplow_status_lamp_color.a = 0;
        snowplow_image_lamp.color = snowplow_status_lamp_color;
        messages_status_lamp_color.a = 0;
        messages_lamp.color = messages_status_lamp_color;
        touchtime = 0;
        // The target train is set 0.1 s later, through Invoke by method name, and only for a fresh
        // start.
        if (!loadedFromSave)
        {
            Invoke("Set_Target_Train_at_Start", 0.1f);
        }
        
        pause = false;      
        keyboard_input_enabled = true;
        set_controls_for_train_type();
        if (Advertisment.AD)
        {
           Advertisment.AD.ShowBanner();
        }
        StartCoroutine(Show_Transparent_Interface());
        if (free_hunt_mode == true && loadedFromSave == false) //загружая сейв мы не хотим генерировать второй таск
        {
            Messages.MES.add_random_task();
        }

        if (mission_complete_value >= 17 && free_hunt_mode == true) //если сейв для миссии с поломкой (ориентируемся на пройденность мисси)
        {
            train_breakdown = true; //ставим поломку
            // Runs on new games too, whenever the mission count and free hunt condition hold.
            Messages.MES.SetParamsAfterLoad(crane_mode, AI_trains_breakdown, train_breakdown);
            StartCoroutine(Breakdown_Coroutine()); //запускаем ее
        }

        // The help coroutine name is built from the level name, for example "mission_18" becomes
        // "mission_18_help", so a method with that exact name must exist.
        if (Full_level_name.Contains("mission"))
        {
            StartCoroutine(Full_level_name + "_help");
        }

        // These checks are not exclusive. A name containing both "mission" and "free_hunt" starts
        // both helps.
        if (Full_level_name.Contains("free_hunt"))
        {
            StartCoroutine("freehunt_help");
        }

        if(Full_level_name.Contains("sequence"))
        {
            StartCoroutine("sequence_help");
        }
    }

    /// <summary>
    /// Builds targets for free hunt. For each eligible FreeTrain it adds a pickup, a trip to a
    /// random free station path, a second pickup and a return to the train's start spot. It then
    /// resolves wagons for every entry, yielding often so the work spreads over frames.
    /// </summary>
    private IEnumerator GenerateTargets()
    {
        // Only trains whose names contain "FreeTrain" and contain neither "vosstavitelnii" nor
        // "sdpm" get targets. The same filter is repeated below and must stay identical, or the
        // array size and the writes disagree.
        int ft_number = 0;
        for (int i = 0; i < trains.Length; i++)
        {
            if (trains[i].name.Contains("FreeTrain") && !trains[i].name.Contains("vosstavitelnii") && !trains[i].name.Contains("sdpm"))
            {
                ft_number++;
            }
        }
        yield return null;
        // Three leading entries plus one trailing entry, with four per train from index 3. For
        // example, 2 trains give 12 entries: 0 to 2, then 3 to 6, 7 to 10, and 11 last.
        targets = new Targets[ft_number * 4 + 4];
        targets[0] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        // Entries 1, 2 and the last entry use raw type codes instead of TargetType names.
        targets[1] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        targets[2] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        targets[targets.Length - 1] = new Targets(8, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        yield return null;
        // Next free slot. Each train's block of four starts here.
        int target_array_index = 3;
        for (int i = 0; i < trains.Length; i++)
        {
            if (trains[i].name.Contains("FreeTrain") && trains[i].name.Contains("vosstavitelnii") == false && !trains[i].name.Contains("sdpm"))
            {
                freetrain_temp = trains[i].GetComponent<FreeTrain>();

                int tempstation = -1;
                int temppath = -1;
                int tempstart = -1;
                int tempend = -1;

                int cur_Sation, cur_Path;
                int notused1, notused2;
                // Gets the train's current station and path. They are 1-based, as the +1
                // comparison below shows.
                pathanalizer.station_init(5, freetrain_temp.cur, freetrain_temp.increment, 1, out cur_Sation, out cur_Path, out notused1, out notused2);

                // Train length is taken as the distance between its two end positions.
                float ft_length = Vector3.Distance(freetrain_temp.pos, freetrain_temp.pos_for_reverse);
                bool no_free_space = true;
                int count_try = 0;
      
                int number_of_type_changes = calculate_num_of_type_changes();
                // With 0 to 2 type changes a free spot is always searched for. With 3 to 5 it is
                // searched for half the time. Above 5 it is never searched for and the fallback
                // below is used.
                if ((number_of_type_changes <= 5) && ((number_of_type_changes <= 2) || (UnityEngine.Random.value <= 0.5f)))
                {
                    while (no_free_space)
                    {
                        count_try++;
                        // At most 99 random picks. After that no_free_space stays true and the
                        // fallback applies.
                        if (count_try > 99)
                        {
                            break;
                        }
                        // Integer Random.Range excludes its upper bound, so the station index runs
                        // from 0 to Length-2.
                        tempstation = UnityEngine.Random.Range(0, pathanalizer.stations.Length - 1); //выбираем станцию
                        // The path index is made even. For example, with 10 entries Range(0, 4)
                        // gives 0 to 3, and 1 and 3 become 0 and 2.
                        temppath = UnityEngine.Random.Range(0, pathanalizer.stations[tempstation].Length / 2 - 1); //путь
                        if (temppath % 2 == 1)
                        {
                            temppath--;
                        }

                        // Picking the train's own current path would mean no trip, so that pick is
                        // retried.
                        if (tempstation + 1 == cur_Sation && temppath + 1 == cur_Path) //если такой путь совпадает с текущим пути поезда
                        {
                            //значит он никуда не едет. Не попадает под это условие если токо что проинициализировали первый поезд,
                            //так нет ни вагонов ни состава. 
                            continue;
                        }
                        // stations holds point pairs, and the first point of the chosen path is
                        // checked.
                        int pointnum = pathanalizer.stations[tempstation][temppath * 2];
                        //тупиковую и грузовую не берем
                        if (Mathf.Abs(pathanalizer.station_border[pointnum]) == 1 && pathanalizer.station_type[pointnum][0] == 3 &&
                            pathanalizer.check_path_is_free_between_two_points_and_return_params(ft_length, tempstation, temppath, out tempstart, out tempend))
                        {
                            // The free-span check only runs when the border and type tests pass
                            // first, so tempstart and tempend are only set for an accepted path.
                            no_free_space = false;
                            //дополнительно проверим, не появится ли эта цель в конце другого отрезка
                            for (int j = 3; j < target_array_index; j++)
                            {
                                // Only station targets from earlier trains can match here: pickup
                                // entries carry station -1, and station targets store 1-based
                                // station and path values.
                                if (targets[j].station == tempstation + 1 && targets[j].path == temppath + 1)
                                {
                                    float cur_station_length = pathanalizer.calculate_station_legth(tempstation, temppath);
                                    // If the part of the path after the earlier target's end is no
                                    // longer than this train, the pick is rejected. For example,
                                    // with a 200 m path, end 50 and a 40 m train,
                                    // 200*(100-50-1)/100 = 98 > 40, so the pick stays.
                                    if (cur_station_length * (100 - targets[j].end - 1) / 100 <= ft_length)
                                    {
                                        no_free_space = true;
                                        break;
                                    }
                                    //прибавляем только одну сотую если что если коспараметр выйдет за 100 то мы все равно его обрежем
                                    tempstart = (int)targets[j].end + 1; //если вдруг конец получился плавающим.                                                                    
                                    // The new span starts just after the earlier end and is sized
                                    // in percent of the path. Continuing the example: start 51 and
                                    // end 51 + 40/200*100 + 1 = 72, clamped to 100.
                                    tempend = (int)Mathf.Clamp(tempstart + ft_length / cur_station_length * 100 + 1, 0f, 100f);
                                    // Even a shifted span is rejected if part of it is occupied.
                                    if (pathanalizer.check_station_is_free_between_two_points(tempstation, temppath, tempstart, tempend) == false)
                                    {
                                        no_free_space = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Yields every 15 picks so a long search does not stall a frame.
                        if (count_try % 15 == 0)
                        {
                            yield return null; 
                        }
                    }      
                }                

                if (no_free_space) //если не нашли место под эту цель
                {
                    if (number_of_type_changes > 0) //если надо переключать (значит есть хотя бы одно место для прицепки и поезд готов)
                    {
                        //то оставляем только задачу переключения
                        targets[target_array_index] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, false);
                        // The train's own wagons are resolved as the switch target later, in
                        // processTarget.
                        targets[target_array_index + 1] = new Targets(TargetType.train_switch, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, false);
                        targets[target_array_index + 2] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[target_array_index + 3] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        yield return null;
                    }
                    else //если не надо переключать, то пустую задачу
                    {
                        // All four slots are still filled, so later trains' blocks keep their
                        // fixed offsets and no entry stays null.
                        targets[target_array_index] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[target_array_index + 1] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[target_array_index + 2] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[target_array_index + 3] = new Targets(TargetType.checkpoint, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                    }
                }
                else //если нашли
                {
                    //если можно логично создать цель, то создаем, добавляя 1 к файл и пути, так как в директории они идут начиная с 1. А не 0
                    tempstation += 1;
                    temppath += 1;
                    targets[target_array_index] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, false);
                    // Only this outbound station target is marked check_free_part. tempstart and
                    // tempend were already passed by value, so they can be reused on the next
                    // line.
                    targets[target_array_index + 1] = new Targets(TargetType.station, tempstation, temppath, tempstart, tempend, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, true);
                    // Works out where the train stands now, using 0-based station and path, so the
                    // return target puts it back in place.
                    pathanalizer.get_station_position_params(freetrain_temp.pos, freetrain_temp.pos_for_reverse, cur_Sation - 1, cur_Path - 1, out tempstart, out tempend);
                    targets[target_array_index + 2] = new Targets(TargetType.spot_to_target, -1, -1, 0, 100, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, false);
                    targets[target_array_index + 3] = new Targets(TargetType.station, cur_Sation, cur_Path, tempstart, tempend, freetrain_temp.gameObject, freetrain_temp.name, -100, -100, -100, 0, false);
                }
                // Moves on to the next block of four.
                target_array_index += 4;
                yield return null;
            }
        }

        for (int i = 0; i < targets.Length; i++)
        {
            // Flagged entries are widened to the whole path, 0 to 100, once all spans are chosen.
            // The narrow spans only served to keep generated targets apart.
            if (targets[i].check_free_part == true)
            {
                targets[i].start = 0;
                targets[i].end = 100;
            }         
            processTarget(i); //тут под капотом findgameobject
            // Yields after entries 0, 15, 30 and so on. processTarget runs in ascending order, so
            // each entry can read the one before it.
            if (i % 15 == 0)
            {
                yield return null; 
            }
        }
        // The signal arrow is refreshed only after every target has its wagons, and the temporary
        // train reference is released.
        signal_arrow_on_screen.re_set_targets();
        freetrain_temp = null;
    }

    /// <summary>
    /// Reverses targets from start to end, both inclusive, by swapping clones.
    /// </summary>
    private void ReverseTargets(int start, int end)
    {
        // The bound stops at the middle. For example, start 3 and end 6 swaps 3↔6 and 4↔5, while 3
        // to 7 leaves 5 in place.
        for (int i = start; i < end - ((end - start) / 2); i++)
        {
            Targets tempTarget = targets[i].Clone();
            targets[i] = targets[end - (i - start)].Clone();
            targets[end - (i - start)] = tempTarget.Clone();
        }
    }

    /// <summary>
    /// Fills the full wagon list of targets[index] from targets[index-1], so index must be at least
    /// 1 and the previous entry must already have wagons.
    /// </summary>
    private void Set_Wagons_tc_full_For_Reversed(int index)
    {
        int cur_index = index - 1;
        int wagons_full_count = targets[cur_index].wagons_tc.Length;
        // After a station target, the remainder is the full list minus the wagons that were moved.
        if (targets[cur_index].type == TargetType.station) //если предыдущая не просто путь, то там поезд. а значит есть отцепленная и, возможно активная (или нет)
        {
            wagons_full_count = targets[cur_index].wagons_tc_full.Length - targets[cur_index].wagons_tc.Length;
        }

        targets[index].wagons_tc_full = new TrainCollisionMain[wagons_full_count];

        int j = 0;
        // j walks the previous full list and skips the wagons that also appear in its wagons_tc.
        // For example, with full ids [1,2,3,4] and moved ids [1,2], the result is [3,4].
        for (int i = 0; i < wagons_full_count; i++)
        {
            if (targets[cur_index].type == TargetType.station)
            {
                for (int k = 0; k < targets[cur_index].wagons_tc.Length; k++)
                {
                    // The comparison uses j as it has just advanced, so the skipped wagons must
                    // appear in the same order in both lists.
                    if (targets[cur_index].wagons_tc[k].wagon_id == targets[cur_index].wagons_tc_full[j].wagon_id)
                    {
                        j++;
                    }
                }
                targets[index].wagons_tc_full[i] = targets[cur_index].wagons_tc_full[j];
                j++;
            }
            else
            {
                // Otherwise it copies the previous target's wagons in order.
                targets[index].wagons_tc_full[i] = targets[cur_index].wagons_tc[i];
            }
        }
    }

    /// <summary>
    /// Runs in ascending order, because processTarget reads the entry at index-1.
    /// </summary>
    private void processAllTargets()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            processTarget(i);
        }
    }

    /// <summary>
    /// Fills wagons_tc and wagons_tc_full for one target. When a train object is set, the wagons
    /// come from that object. When it is not, they come from tokens in targetString ("+", "|rev",
    /// "Last", "From"), which are checked in turn, so a later match overwrites an earlier one.
    /// </summary>
    private void processTarget(int index)
    {
        if (targets[index].gameobject)
        {
            // A switch target takes every child of the train. gameobject is then cleared, and the
            // method returns before the FreeTrain handling.
            if (targets[index].type == TargetType.train_switch) //если задача только а переключении выбираем все вагоны локомотива как вагоны цели
            {
                targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.transform.childCount];
                for (int j = 0; j < targets[index].wagons_tc.Length; j++)
                {
                    targets[index].wagons_tc[j] = targets[index].gameobject.transform.GetChild(j).GetComponent<TrainCollisionMain>();
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
                targets[index].gameobject = null;
                return;
            }

            // Dummy trains of these raw types take all their children as wagons. There is no
            // return, so a FreeTrain on the same object overwrites them below.
            if (targets[index].type == 8 || targets[index].type == 9)
            {
                if (targets[index].gameobject.GetComponent<DummyTrain>() != null)
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.transform.childCount];
                    for (int j = 0; j < targets[index].wagons_tc.Length; j++)
                    {
                        targets[index].wagons_tc[j] = targets[index].gameobject.transform.GetChild(j).GetComponent<TrainCollisionMain>();
                    }
                    targets[index].wagons_tc_full = targets[index].wagons_tc;
                }

            }

            // wagons_tc_full is set to the same array as wagons_tc, not a copy.
            if (targets[index].gameobject.GetComponent<FreeTrain>() != null)
            {
                targets[index].train_id = targets[index].gameobject.GetComponent<FreeTrain>().train_id;
                // Index 0 has no previous entry, so only the train's own first Real_wagon_count
                // wagons are used.
                if (index == 0) //первый таргет всегда ставим локомотив
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                    Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc,
                        targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                }
                else
                {
                    // Two pickup targets in a row stack their wagons. Otherwise the train's own
                    // wagons are used.
                    if (targets[index - 1].type != TargetType.spot_to_target || targets[index].type != TargetType.spot_to_target) //если предыдущее или следующее действие не нацеплять то просто ставим вагоны
                    {
                        targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                        Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc,
                            targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                    }
                    else //иначе создаем массив из предыдущего и вагонов. Поэтому важно добавлять таргеты именно таким образом
                    {
                        // The previous wagons come first and this train's wagons follow. For
                        // example, 3 earlier wagons and 2 of this train's give 5, in that order.
                        targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count + targets[index - 1].wagons_tc.Length];
                        Array.Copy(targets[index - 1].wagons_tc, targets[index].wagons_tc,
                            targets[index - 1].wagons_tc.Length);
                        for (int j = targets[index - 1].wagons_tc.Length; j < targets[index].wagons_tc.Length; j++)
                        {
                            targets[index].wagons_tc[j] = targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc[j - targets[index - 1].wagons_tc.Length];
                        }
                    }
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
        }
        else
        {
            // Every name between the "+" signs must find a FreeTrain, or the lookup throws. For
            // example, "A+B" with 3 and 2 wagons yields 5, A's first.
            if (targets[index].targetString.Contains("+")) //если есть + блок значит это два соединенных поезда
            {
                int traincount = 0;
                string[] split_string = targets[index].targetString.Split('+');
                for (int k = 0; k < split_string.Length; k++)
                {
                    traincount += GameObject.Find(split_string[k]).GetComponent<FreeTrain>().Real_wagon_count;
                }
                int kk = 0;
                targets[index].wagons_tc = new TrainCollisionMain[traincount];
                for (int k = 0; k < split_string.Length; k++)
                {
                    freetrain_temp = GameObject.Find(split_string[k]).GetComponent<FreeTrain>();
                    Array.Copy(freetrain_temp.wagon_tc, 0, targets[index].wagons_tc, kk, freetrain_temp.Real_wagon_count);
                    kk += freetrain_temp.Real_wagon_count;
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
            // The object is found by the name with "|rev" removed. Its wagons are copied and their
            // order reversed, and the object is stored on the target.
            if (targets[index].targetString.Contains("|rev")) //если есть блок rev значит это до приводки и там надо брать
            {
                targets[index].gameobject = GameObject.Find(targets[index].targetString.Replace("|rev", ""));
                targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc,
                    targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                Array.Reverse(targets[index].wagons_tc);
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
            // Takes wagons from the nearest earlier pickup target. If there is none,
            // coupling_target stays 0.
            if (targets[index].targetString.Contains("Last")) //значит есть такой блок и нам надо взять вагоны, начиная с переданного номера
            {
                int wagonnumfirst = 0;
                int wagonnumsecond = 0;
                int k = 0;
                int coupling_target = 0; //это номер предыдущего отцепочного таргета
                for (int ll = index - 1; ll >= 0; ll--)
                {
                    if (targets[ll].type == TargetType.spot_to_target) //ищем предыдущий таргет отцепки              
                    {
                        coupling_target = ll;
                        break;
                    }                    
                }
                string[] split_string = targets[index].targetString.Split('|');

                // With no numbers, all of that target's wagons are taken.
                if (split_string.Length == 1)
                {
                    wagonnumfirst = 0;
                    wagonnumsecond = targets[coupling_target].wagons_tc.Length - 1;
                }
                if (split_string.Length == 2) //устаревший код на данный момент он и не может быть использован
                {
                    wagonnumfirst = targets[coupling_target].wagons_tc.Length - int.Parse(split_string[1]);
                    wagonnumsecond = targets[coupling_target].wagons_tc.Length - 1;
                }
                // Two numbers give an inclusive range. For example, "Last|2|4" takes wagons 2, 3
                // and 4.
                if (split_string.Length == 3)
                {
                    wagonnumfirst = int.Parse(split_string[1]);
                    wagonnumsecond = int.Parse(split_string[2]);
                }

                targets[index].wagons_tc = new TrainCollisionMain[wagonnumsecond - wagonnumfirst + 1];
                k = 0;
                for (int l = wagonnumfirst; l <= wagonnumsecond; l++)
                {
                    targets[index].wagons_tc[k] = targets[coupling_target].wagons_tc[l];
                    k++;
                }
                // In free hunt the full list is the same selection, and each wagon's parent name
                // is appended to targetString once.
                if (free_hunt_mode) //если режим свободной охоты, то нам надо изменить строку чтобы при удержании кнопки показалась бы полная отцепка
                {
                    targets[index].wagons_tc_full = targets[index].wagons_tc;
                    for (int ll = 0; ll < targets[index].wagons_tc.Length; ll++) //проверяем каждый вагон на составной цели
                    {
                        if (targets[index].targetString.Contains(targets[index].wagons_tc[ll].transform.parent.name) == false) //если у родителя вагона нет
                        {
                            targets[index].targetString += " " + targets[index].wagons_tc[ll].transform.parent.name; //то добавляем его, чтобы потом в режиме удержания не подставлялся неотсоединяемый кусок
                        }
                    }
                }
                else
                {
                    // Outside free hunt the full list runs from wagon 0 to the upper bound. In the
                    // example above that is wagons 0 to 4.
                    targets[index].wagons_tc_full = new TrainCollisionMain[wagonnumsecond + 1];
                    k = 0;
                    for (int l = 0; l <= wagonnumsecond; l++)
                    {
                        targets[index].wagons_tc_full[k] = targets[coupling_target].wagons_tc[l];
                        k++;
                    }
                }
            }
            // "From|n" copies the wagons of target n. Index-1 is also read, so this token cannot
            // appear on entry 0.
            if (targets[index].targetString.Contains("From"))  //значит есть такой блок и нам надо взять вагоны, начиная с переданного номера
            {
                string[] split_string = targets[index].targetString.Split('|');
                int from_target = int.Parse(split_string[1]);
                if (targets[index - 1].type != TargetType.spot_to_target)  //если предыдущее действие не нацеплять то просто ставим вагоны
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[from_target].wagons_tc.Length];
                    Array.Copy(targets[from_target].wagons_tc, targets[index].wagons_tc,
                        targets[from_target].wagons_tc.Length);

                }
                else //иначе создаем массив из предыдущего и вагонов. Поэтому важно добавлять таргеты именно таким образом
                {
                    // After a pickup, the previous wagons come first and target n's follow, the
                    // same order as the FreeTrain case.
                    targets[index].wagons_tc = new TrainCollisionMain[targets[from_target].wagons_tc.Length + targets[index - 1].wagons_tc.Length];
                    Array.Copy(targets[index - 1].wagons_tc, targets[index].wagons_tc,
                        targets[index - 1].wagons_tc.Length);
                    for (int j = targets[index - 1].wagons_tc.Length; j < targets[index].wagons_tc.Length; j++)
                    {
                        targets[index].wagons_tc[j] = targets[from_target].wagons_tc[j - targets[index - 1].wagons_tc.Length];
                    }
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
        }
    }

    /// <summary>
    /// Sets the alpha of the switch rotation image and shows or hides it.
    /// </summary>
    public void set_rotation_switch_controller_opacity(float opacity)
    {
        rotation_switch_color.a = opacity;
        switch_rotation_image.color = rotation_switch_color;
        // Any opacity below 0.001, including the 0 used in Start, deactivates the object instead
        // of leaving an invisible image active.
        if (opacity < 0.001f)
        {
            switch_rotation_image.gameObject.SetActive(false);
        }
        else
        {
            switch_rotation_image.gameObject.SetActive(true);
        }
    }
}
