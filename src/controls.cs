/*
 * Bridges saved game state, the on-screen controls and the player's train, and keeps one shared
 * static reference to itself in CTRL. LoadData and SaveData copy score, timers, weather offsets,
 * pointer markers and, in free hunt mode only, the mission targets to and from GameData; wagons
 * are stored by wagon_id and resolved back through wagon_tc_dictionary, so that dictionary must be
 * filled before LoadData runs. The button handlers toggle the signal panel, the settings window,
 * the lights and the all-power mode. EnableAllPower collects the other powered main trains coupled
 * into the current train into mainTrainsInCurrentTrain, and CalculateAllPower and
 * CalculateAllBrakePower then read the first realMainTrainCount entries of that array.
 */
using JetBrains.Annotations;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;  // for interface
using System;
using Random = System.Random;
using static FileManager;
using static Messages;

public partial class controls : MonoBehaviour , IDataPersistence
{
    /// <summary>
    /// Shared static reference to a controls instance; OnDestroy clears it only while it still
    /// points at the object being destroyed, so destroying some other instance leaves it untouched.
    /// </summary>
    public static controls CTRL;
    private Ray ray;                // from main camera to point of touchscreen/mouse click
    private RaycastHit hit;         // contains object that is the result of ray
    public MainTrain train;
    public string train_to_reverse;
    public Material simpleTrainMaterial;
    public Material shadowCasterTrainMaterial;
    private TrainCollisionMain clicked_wagon;
    private TrainCollisionMain last_clicked_wagon_for_repair;
    private RaycastHit horn_hit;                 // contains object that is the result of horn button click
    private DummyTrain horn_dummy;                 // dummy for horn on uncoupled train
    private Disconnect_Indicator disconnect_indicator;
    private Locomotive_Indicator locomotive_indicator;
    private Target_wagons_indicator target_wagons_indicator;
    private PathAnalizer pathanalizer;
    private DisableFarObjects disablefarobjects;
    private LayerMask mask;         // wagon layer
    private GameObject dialog_panel;
    private GameObject dialog_panel_v2;
    private bool keyDown = false;
    private GameObject minimap_button;
    private GameObject settings_parent;
    private bool verticalWasPressed;
    private float verticalKey;
    private float horizontalKey;

    private GameObject[] trains;
    private Car[] cars;
    /// <summary>
    /// Maps wagon_id to its wagon collision component. GetWagonByID reads it, and LoadData uses it
    /// to turn saved ids back into wagon references for targets and pointer markers.
    /// </summary>
    Dictionary<int, TrainCollisionMain> wagon_tc_dictionary;
    Smoke_Diesel[] smoke_diesel;
    Smoke_Diesel_Dummy[] smoke_diesel_dummy;

    // camera
    private Camera camera;
    private Camera maincamera;
    private Camera Minimapcamera;
    public CameraControl cameracontrol;
    private CameraMinimap camMinimap;
    GameObject returnobj;
    private Light dirLight;
    private Button dialog_btn1;
    private Button dialog_btn2;
    private Button dialog_btn_close;
    private Button minimap_button_btn;
    private Button dialog_v2_btn1;
    private Button dialog_v2_btn2;
    private Button dialog_v2_btn3;
    private Button dialog_v2_btn_close;
    private Button banner;
    private Text dialog_text;
    private Text dialog_btn1_text;
    private Text dialog_btn2_text;
    private Text minimap_button_text;
    private Text dialog_v2_text;
    private Text dialog_v2_btn1_text;
    private Text dialog_v2_btn2_text;
    private Text dialog_v2_btn3_text;
    private Text text_type;
    private Text speed_limit_text;
    private Color default_text_color;
    private Slider slider_height;
    private Slider slider_angle;
    private Slider slider_distance;
    public CanvasGroup transparent_interface;
    public CanvasGroup top_interface;
    public CanvasGroup dialog_interface;
    public CanvasGroup type_set_interface;
    public CanvasGroup speed_limit;
    private Canvas canvas;
    private BoxCollider dialog_interface_box_collider;
    private RectTransform door1rect;          // open door button
    private RectTransform door2rect;          // open door button 2nd
    private RectTransform signalrect;          // signal panel
    private RectTransform dialog_btn1_rect;          // dialog panel button1
    private RectTransform type_set_interface_rect;          // type_set_interface panel - for pc portrait format
    private RectTransform canvasRect;
    private Vector3 door1startpos;
    private Vector3 door2startpos;
    private Vector3 door1endpos;
    private Vector3 door2endpos;
    private Vector2 signalstartpos;
    private Vector2 signalendpos;
    private Image door_status_lamp;
    private Color door_status_color;
    private float door_anim;
    private float repair_mode;
    private float snowplow_mode;
    private Image connect_status_lamp;
    private Image disconnect_status_lamp;
    private Image follow_train_lamp;
    private Image crane_image_lamp;
    private Image messages_lamp;
    private Image settings_lamp;
    private Image headlight_lamp;
    private Image insidelight_lamp;
    private Image all_power_lamp;
    private Image snowplow_image_lamp;
    private Color connect_status_color;
    private Color disconnect_status_color;
    private Coroutine connect_status_coroutine;
    private bool target_path_reserved;
    private int last_train_id;
    public bool next_block_status;
    private bool last_next_block_status;
    /// <summary>
    /// True while train_fuel_coroutine runs. EnableAllPower checks it before starting that
    /// coroutine, and DisableAllPower resets it after stopping the coroutine by name.
    /// </summary>
    private bool fuel_coroutine_running;
    private bool Animate_follow_train_running;

    private int block_point_to_check = 0;  // path to check for connected train 1st or 2nd, block point number to redesign occupied trains on reverse. -1 means skip redesign.
    private int block_point_to_check_increment = 0;
    private int[] blocks;                        // for signal
    private int[] blocks_reserve;                // for signal
    private Vector3[] points;                    // for signal
    private int[] paths;                         // for signal
    private int[] paths_reserve;                 // for signal
    private int[] switch_block;                  // if block is switch in trigger position 1(second), if target_wagon - minus block
    private byte[] entrance_blocker;             // if target_wagon and next path occupated - minus entance path
    private int block;                           // for signal
    private int path;                            // for signal
    private int point1;                          // for signal
    private int point2;                          // for signal
    private int point3;                          // for signal
    private int point4;                          // for signal
    private int status;                          // for signal
    private int status_reserve;                  // for signal
    private int status_switch_next_path_reserve; // for signal
    private int reserved;                        // for signal
    private int[] points_block;                  // used femap
    private int[] points_path;                   // used femap
    private int[] switch_info;                   // synchro rotate directions

    public Sprite red_sprite;
    public Sprite yellow_sprite;
    public Sprite green_sprite;
    public Sprite opened_door_sprite;
    public Sprite closed_door_sprite;
    public Sprite connected_sprite;
    public Sprite disconnected_sprite;
    public Sprite pause_sprite;
    public Sprite unpause_sprite;
    public Sprite fxsound_sprite;
    public Sprite fxsound_sprite_disabled;
    public Sprite music_sprite;
    public Sprite music_sprite_disabled;
    public Sprite crane_mode_sprite;
    public Sprite crane_mode_sprite_disabled;
    private Image opened_door_image_hl;
    private Image connect_image_hl;
    private Image disconnect_image_hl;
    private Image go_image_hl;
    private Image reverse_image_hl;
    private Image stop_image_hl;
    private Image switch_image_hl;
    private Image switch_rotation_image_hl;
    private Image cur_image_hl;
    private Image target_image_hl;
    private Image map_image_hl;
    private Image horn_image_hl;
    private Image camera_image_hl;
    private Image crane_image_hl;
    private Image settings_image_hl;
    private Image snowplow_hl;
    private Image all_power_hl;
    private Image focus_image;
    private Image switch_rotation_image;
    private Image sort_type_image;
    private Color hl_color;                      // highlight colors
    private Color focus_color;                   // highlight colors
    private Renderer focus_image_rend;
    private Image cur_image;                     // for map scale, when drag
    private Image cur_door_image;
    private Image cur_connect_image;
    private Image cur_disconnect_image;
    private Image open_door_progress;
    private Image cur_pause_image;
    private Image menu_image;
    private Image save_image;
    private Image cur_fxsound_image;
    private Image cur_music_image;
    private Image cur_crane_mode_image;
    private Image speed_shock_slider_progress_image; // acceleration progress bar
    private Image fuel_slider_image;
    private Image door_1_image;              // fill amount to open
    private Image door_2_image;              // fill amount to open
    private Image crane_image;               // fill amount to open
    private Image insideLight_image;         // fill amount to open
    private Image all_power_image;           // fill amount to open
    private Image snowplow_image;           // fill amount to open
    private Color open_door_progress_color;

    private Text txt_speed;
    private Text txt_score;
    private Text txt_time;
    private Text txt_best;
    private Text txt_timelimit_name;
    private Text txt_timelimit;
    private Text txt_use_zoom;
    private Slider speed_shock_slider;      // speed progress bar
    private Slider fuel_slider;
    private Slider recover_slider;
    private Slider repair_slider;
    private GameObject fuel_parent;
    private GameObject recover_parent;
    private GameObject repair_parent;
    private string[] typeString;
    public int sortType;
    private int typeIndex = 0;
    private bool inverted_index_wagon = false;
    public Targets[] targets;       // targets for tasks. All task types write in 2 targets, the 3th only for cargo and passenger.
    //[0] always for free objects. free requisit or free big crane
    //[1] always for cargo and passenger wagon. Empty requisit or wagon cargo/passenger
    //[2] used main and add num. Type "staff" for cleaning
    public int currentTarget;       // current mission
    public int save_target;         // it saves an ongoing mission when a task about a restored car appears.
    public int targetForCheck;      // for compare with targets on after load start.
    public int lastTargetBeforeConnect;
    public bool free_hunt_mode;
    public bool level_with_sorting_hill;
    public bool level_with_rotation_switch;
    public bool level_with_sort_type_control;
    private int season;
    public int target_shift_for_mission_progress;  // number shift for mission progress bar
    public float timer;
    public float score;             // score
    public float scoreLoad;
    public float missionTimelimit;
    public double timerDouble;
    private int best_score;
    public int score_add;           // score
    private bool door_status;
    private bool pause;
    private bool connect_status;
    private bool animate_camera_angle_by_key_coroutine;
    private bool check_target_pereodicaly_running;          // for protection from "generate_random_task" running several times
    private bool generate_random_task_running;
    private bool check_sorting_hill_target_pereodicaly_running;          // for protection from mid-game reset random by end mission continue
    private bool check_not_fully_complete_sorting_targets_running;
    private bool generate_random_sorting_task_running;
    private bool generate_random_passenger_task_running;
    private bool set_target_to_freetrain_unsorted_running;
    /// <summary>
    /// Set for the whole life of the CalculateAllPower loop, so EnableAllPower never starts a
    /// second loop that would also write engine_force_ext.
    /// </summary>
    private bool calculateAllPower_running;
    private bool breakdown_coroutine_running;
    private bool check_snow_pereodicaly_for_clean_running;
    private bool breakWheelsOnBrake_running;
    private bool checkSpeedPereodicaly_running;
    private int check_not_fully_complete_sorting_targets_count;
    private int shock_type_last;
    private Quaternion curquat;
    private Vector3 curpos;
    private Transform semaphore_line_trans;
    public Color green_color;
    public Color yellow_color;
    public Color red_color;
    private int tintcolorID;
    private Material semaphore_line_mat;
    DummyTrain dummytrain;
    public bool door_message_ones;
    public bool crane_mode;
    public bool crane_mode_messages;
    public bool train_breakdown;
    public bool AI_trains_breakdown;
    public GameObject cleaner;
    private MissionProgress missionProgress;
    private int Max_wagon_count;
    /// <summary>
    /// Filled from index 0 by EnableAllPower, which writes without a bound check, so the array must
    /// have room for every coupled main train. Only the first realMainTrainCount entries belong to
    /// the current run; later slots may still hold trains from an earlier run.
    /// </summary>
    public MainTrain[] mainTrainsInCurrentTrain;
    /// <summary>
    /// Number of valid entries in mainTrainsInCurrentTrain. DisableAllPower, CalculateAllPower and
    /// CalculateAllBrakePower loop up to it.
    /// </summary>
    private int realMainTrainCount;
    /// <summary>
    /// Lowest max_speed among the own train and every train that EnableAllPower accepts; for
    /// example 120 for the own train and 90 for a coupled one gives 90.
    /// </summary>
    private float maxSpeedAllPower;
    private bool allowAllPower;
    public bool loadedFromSave;
    public Signal_Arrow_on_screen signal_arrow_on_screen;
    private Signal_Arrow sarrow;
    private GameObject minimapCamera;
    private GameObject minimapTarget;
    private GameObject minimapBackground;
    private GameObject minimapMainTrain;
    private GameObject minimapMap;
    private GameObject minimapFreetrainDisplayTarget;
    private bool minimap_follow_train_status;
    public bool minimap_enabled;
    private void OnApplicationFocus(bool hasFocus)    {
    }
    /// <summary>
    /// Releases the static reference so CTRL does not keep pointing at a destroyed object.
    /// </summary>
    private void OnDestroy()    {
        if (CTRL == this)
        {
            CTRL = null;
        }
    }
    GameObject messagesPanel;
    private int difficulty;
    public int available_points_value;
    public int night_mode_value;
    public int sediment_mode_value;
    public int z_depth_quality_value;
    public float fxvolume_value;
    public float musicvolume_value;
    public float cameraangle_value;
    public float cameraangle_value_last;
    public float cameraheight_value_last;
    public float cameradistance_value_last;
    public float mission_complete_value;
    public int time_of_day_missions_value;
    private bool camera_touch_control_enabled;
    private bool camera_touch_control_zoom_enabled;
    public bool realistic_mode_value;
    public bool simple_terrain_shader_value;
    private float touchsize;
    private float touchsizelast;
    private float touchtime;
    private bool touchsizebegan;
    public int cameracur;
    private int cameratouchcount;
    private int camerapointcur;
    GameObject savePanel;
    private bool freeplay;
    private float offsetX;
    private float offsetY;
    private float offsetXRain;
    private float offsetYRain;
    private UnityAction escapeAction;
    private int find_freetrain_by_wagon_result;
    private ObjectsGenerator objgen;
    private Sediment sediment;
    public FreeTrain[] freetrainpool;
    private FreeTrain freetrain_temp;
    public Ukazatel_repair[] ukazatel_pool;
    private AudioManager audiomanager;
    private float horn_last_time;
    private float snowplow_pressed_time;
    private bool horned;
    private bool horned_before_target;
    private bool horned_before_go;
    private bool connect_status_last;
    private bool all_target_wagons_are_connected;
    public bool keyboard_input_enabled;
    public UnityEvent TurnOnOffHeadLightsEvent;
    public UnityEvent TurnOnOffInsideLightsEvent;
    private bool use_map_showed;
    private bool breakdown_help_showed;
    private bool map_zoom_was_used;
    private bool last_wagon_in_target;
    private bool mission_failed;
    public TimeOfDayMaterial[] MaterialChangedByTimeofDay;
    private int _Opacity;
    private int _Emission;
    private float timeOfDay;
    private int timerMinutes;
    private int timerSeconds;
    private int scoreInt;
    private int currentSpeed;

    /// <summary>
    /// Restores state from GameData in a fixed order. First the scalar fields. Then it starts the
    /// time-of-day and sediment coroutines when the current settings ask for them. Then it
    /// reattaches the pointer markers and advances the camera point. Last, only in free hunt mode,
    /// it rebuilds the targets array.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        loadedVersion = data.version;   
        timer = data.timer;
        score = data.score;
        scoreLoad = data.score; //because for result of level used score variable after loading level
        score_add = data.score_add; 
        scoreLoad = score;
        // timerDouble is seeded from the loaded float timer instead of being read on its own.
        timerDouble = timer;

        // Crane and breakdown settings from the save are handed to the Messages object only in
        // free hunt mode.
        if (free_hunt_mode)
        {
            Messages.MES.SetParamsAfterLoad(data.crane_mode, data.AI_trains_breakdown, data.train_breakdown);
        }
      
        lastActivePassenderTarget = data.lastActivePassenderTarget;
        sortType = data.sortType;

        timeOfDay = data.timeOfDay;
        offsetX = data.offsetX;
        offsetY = data.offsetY;
        offsetXRain = data.offsetXRain;
        offsetYRain = data.offsetYRain;

        // Any non-zero night mode applies the saved time of day to materials and lighting; only
        // mode 3 also keeps it changing over time.
        if (night_mode_value > 0)
        {
            SetMaterialsByTimeOfDay(timeOfDay, true);
            SetTimeOfTheDay(timeOfDay);

            if (night_mode_value == 3)
            {
                StartCoroutine(TimeOfTheDayCoroutine());   // for slightly change night mode brightness during the day
            }
        }

        if (sediment_mode_value == 1)
        {
            StartCoroutine(SedimentControl());
        }

        // The sorting check coroutine is restarted only if it was running when the game was saved.
        // Its counter is restored whether or not it was.
        if (data.check_not_fully_complete_sorting_targets_running)
        {
            StartCoroutine(Check_Not_Fully_Complete_Sorting_Targets());
        }
        check_not_fully_complete_sorting_targets_count = data.check_not_fully_complete_sorting_targets_count;

        currentTarget = data.currentTarget;

        // ukazatele

        for (int n = 0; n < ukazatel_pool.Length; n++)
        {
            // A pool marker is restored only when its object name is a key in the saved
            // dictionary. Markers whose names are missing from it keep their current active state
            // and are not switched off here.
            if (data.ukazatel_enabled.ContainsKey(ukazatel_pool[n].name))
            {
                ukazatel_pool[n].tc = GetWagonByID(data.ukazatel_enabled[ukazatel_pool[n].name]);
                ukazatel_pool[n].gameObject.SetActive(true);
                Vector3 target_pos = Vector3.zero;
                target_pos.z = ukazatel_pool[n].tc.second_axis * 0.5f;
                target_pos.y = 9f;
                // The marker sits 9 units above the wagon and at half of second_axis along its
                // local z; second_axis 12 puts it at z 6. TransformPoint turns that into a world
                // position before re-parenting, and assigning parent keeps the world position, so
                // the marker stays where it was placed.
                ukazatel_pool[n].transform.position = ukazatel_pool[n].tc.transform.TransformPoint(target_pos);
                ukazatel_pool[n].transform.parent = ukazatel_pool[n].tc.transform;

            }
        }

        // Moves to the next camera point and applies it through the camera control.
        switchcamerapoint();

        // In other modes neither the targets nor the on-screen signal arrows are rebuilt from the
        // save.
        if (!free_hunt_mode)
        {
            return;
        }
        
        // Replaces the whole targets array with one sized from the save, so its length follows the
        // saved data and not the scene setup.
        targets = new Targets[data.targets.Length];

        for (int i = 0; i < targets.Length; i++)
        {
            targets[i] = new Targets();
            targets[i].type = data.targets[i].type;
            targets[i].station = data.targets[i].station;
            targets[i].path = data.targets[i].path;
            targets[i].start = data.targets[i].start;              // position start
            targets[i].end = data.targets[i].end;                  // position end
            targets[i].start_checked = data.targets[i].start_checked;
            targets[i].end_checked = data.targets[i].end_checked;
            // "none" is the marker SaveData writes for a target without an object. Any other name
            // is looked up with GameObject.Find, which finds only active objects and returns null
            // when none matches.
            if (data.targets[i].gameobject_name != "none")
                targets[i].gameobject = GameObject.Find(data.targets[i].gameobject_name);
            targets[i].targetString = data.targets[i].targetString;
            targets[i].completeTime = data.targets[i].completeTime;     // time when completed
            targets[i].timeLimit = data.targets[i].timeLimit;
            targets[i].timeLimit2 = data.targets[i].timeLimit2;          // on targets[i, 0] which may be in random points
            targets[i].timeLimit_fluctuation = data.targets[i].timeLimit_fluctuation;
            targets[i].train_id = data.targets[i].train_id;              // train id
            targets[i].wagonForFreetrainReference = data.targets[i].wagonForFreetrainReference;   //  for missions empty to probject
            targets[i].check_free_part = data.targets[i].check_free_part; // for free targets if train in free part of path

            // Wagon lists are rebuilt only when the save holds an id array. An id that is not in
            // wagon_tc_dictionary becomes a null entry in the list.
            if (data.targets[i].wagons_tc_wagon_id != null)
            {
                targets[i].wagons_tc = new TrainCollisionMain[data.targets[i].wagons_tc_wagon_id.Length];
                for (int n = 0; n < targets[i].wagons_tc.Length; n++)
                {
                    targets[i].wagons_tc[n] = GetWagonByID(data.targets[i].wagons_tc_wagon_id[n]);
                }
            }
            if (data.targets[i].wagons_tc_full_wagon_id != null)
            {
                targets[i].wagons_tc_full = new TrainCollisionMain[data.targets[i].wagons_tc_full_wagon_id.Length];
                for (int n = 0; n < targets[i].wagons_tc_full.Length; n++)
                {
                    targets[i].wagons_tc_full[n] = GetWagonByID(data.targets[i].wagons_tc_full_wagon_id[n]);
                }
            }
        }

        // Runs only after every target has been rebuilt, so the screen arrows are recreated from
        // the restored targets.
        signal_arrow_on_screen.re_set_targets();

    }

    /// <summary>
    /// Writes the same state LoadData reads, in the same order. The pointer markers go in as name
    /// to wagon_id pairs, and targets are written only in free hunt mode.
    /// </summary>
    public void SaveData(ref GameData data)                       // called automatically when STOP
    {
        if (loadedVersion > 0)  // for save in case of save data error
        {
            // When no positive version was loaded, data.version keeps whatever value the caller
            // placed there.
            data.version = loadedVersion;
        }
        data.lastActivePassenderTarget = lastActivePassenderTarget; 
        data.realistic_mode_value = realistic_mode_value;
        data.timer = timer;
        data.score = score;
        data.score_add = score_add;
        data.crane_mode = crane_mode;
        data.crane_mode_messages = crane_mode_messages;
        data.sortType = sortType;
        data.train_breakdown = train_breakdown;
        data.AI_trains_breakdown = AI_trains_breakdown;
   
        data.timeOfDay = timeOfDay;
        data.offsetX = offsetX;
        data.offsetY = offsetY;
        data.offsetXRain = offsetXRain;
        data.offsetYRain = offsetYRain;
        data.open_door_progress_enabled = open_door_progress.enabled;
        data.check_not_fully_complete_sorting_targets_running = check_not_fully_complete_sorting_targets_running;
        data.check_not_fully_complete_sorting_targets_count = check_not_fully_complete_sorting_targets_count;

        data.currentTarget = currentTarget;    // if mission expired during game without saving

        // ukazatele

        for (int i = 0; i < ukazatel_pool.Length; i++)
        {
            // Dictionary.Add throws on a key that is already present, so marker names in the pool
            // must be unique and data.ukazatel_enabled must not already contain them.
            if (ukazatel_pool[i].gameObject.activeSelf)
            {
                data.ukazatel_enabled.Add(ukazatel_pool[i].name, ukazatel_pool[i].tc.wagon_id);
            }
        }
      
        // Matches the early return in LoadData, so non-free-hunt saves carry no target data.
        if (!free_hunt_mode)
        {
            return;
        }
        data.targets = new TargetsData[targets.Length];

        for (int i = 0; i < targets.Length; i++)
        {
            data.targets[i] = new TargetsData();
            data.targets[i].type = targets[i].type;
            data.targets[i].station = targets[i].station;
            data.targets[i].path = targets[i].path;
            data.targets[i].start = targets[i].start;              // position start
            data.targets[i].end = targets[i].end;                  // position end
            data.targets[i].start_checked = targets[i].start_checked;
            data.targets[i].end_checked = targets[i].end_checked;
            // A missing target object is stored as "none", which LoadData recognises and skips.
            if (targets[i].gameobject != null)
                data.targets[i].gameobject_name = targets[i].gameobject.name;
            else
                data.targets[i].gameobject_name = "none";
            data.targets[i].targetString = targets[i].targetString;
            data.targets[i].completeTime = targets[i].completeTime;     // time when completed
            data.targets[i].timeLimit = targets[i].timeLimit;
            data.targets[i].timeLimit2 = targets[i].timeLimit2;
            data.targets[i].timeLimit_fluctuation = targets[i].timeLimit_fluctuation;
            data.targets[i].train_id = targets[i].train_id;              // train id
            data.targets[i].wagonForFreetrainReference = targets[i].wagonForFreetrainReference;   //  for missions empty to probject
            data.targets[i].check_free_part = targets[i].check_free_part; // for free targets if train in free part of path

            // A null wagon list leaves its id array unset, and LoadData then skips rebuilding it.
            if (targets[i].wagons_tc != null)
            {
                data.targets[i].wagons_tc_wagon_id = new int[targets[i].wagons_tc.Length];
                for (int n = 0; n < targets[i].wagons_tc.Length; n++)
                {
                    data.targets[i].wagons_tc_wagon_id[n] = targets[i].wagons_tc[n].wagon_id;
                }
            }
            if (targets[i].wagons_tc_full != null)
            {
                data.targets[i].wagons_tc_full_wagon_id = new int[targets[i].wagons_tc_full.Length];
                for (int n = 0; n < targets[i].wagons_tc_full.Length; n++)
                {
                    data.targets[i].wagons_tc_full_wagon_id[n] = targets[i].wagons_tc_full[n].wagon_id;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for any id not in wagon_tc_dictionary, including ids of wagons that no longer
    /// exist.
    /// </summary>
    public TrainCollisionMain GetWagonByID(int id)
    {
        if (wagon_tc_dictionary.ContainsKey(id)) 
        {
            return wagon_tc_dictionary[id];
        }
        return null;
    }

    /// <summary>
    /// Calls Pause only while not paused, so calling it again while already paused does nothing.
    /// </summary>
    public void setPause()
    {
        if (!pause)
        {
            Pause();
        }
    }

    /// <summary>
    /// Cycles the signal panel on each press, starting from an opaque cur_image. Press 1 slides the
    /// panel to its end position. Press 2 makes cur_image transparent. Press 3 makes it opaque
    /// again and hides the transparent and top interfaces and the path overlay. Press 4 restores
    /// them (0.6, 1 and 1) and slides the panel back.
    /// </summary>
    void move_interface_signal()         // for signal panel open
    {
        if (signalrect.anchoredPosition == signalendpos)
        {
            if (transparent_interface.alpha > 0.1f)
            {
                if (cur_image.color == opaque_color)
                {
                    cur_image.color = transparent_color;
                }
                else
                {
                    cur_image.color = opaque_color;
                    transparent_interface.alpha = 0;
                    top_interface.alpha = 0;
                    pathanalizer.set_interface_objects_opacity(0);
                }
            }
            else
            {
                transparent_interface.alpha = 0.6f;
                top_interface.alpha = 1;
                signalrect.anchoredPosition = signalstartpos;
                pathanalizer.set_interface_objects_opacity(1);
            }
        }
        else
        {
            signalrect.anchoredPosition = signalendpos;
        }
    }

    /// <summary>
    /// Before toggling the window, syncs the headlight, inside light and all-power lamps with the
    /// train so they show its current state. The inside light button appears only when doors may
    /// open and night mode is on.
    /// </summary>
    void settings()
    {

        insidelight_lamp.gameObject.SetActive(train.insidelight_status);
        headlight_lamp.gameObject.SetActive(train.headlight_status);
        all_power_lamp.gameObject.SetActive(train.all_power_status);

        if (settings_parent.activeSelf)                         // close settings window
        {
            settings_parent.SetActive(false);
            settings_lamp.gameObject.SetActive(false);
        }
        else                                                    // open settings window
        {
            settings_parent.SetActive(true);
            settings_lamp.gameObject.SetActive(true);
            
            if (train.allow_door_open && night_mode_value != 0)
            {
                insideLight_image.gameObject.SetActive(true);
            }
            else
            {
                insideLight_image.gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Ignored after a collision; otherwise it switches the headlights to the opposite of
    /// headlight_status and updates the lamp to match.
    /// </summary>
    void Headlight()
    {
        if (train.train_collided)
        {
            return;
        }

        if (train.headlight_status)
        {
            train.TurnOffLights();
            headlight_lamp.gameObject.SetActive(false);
        }
        else
        {
            train.TurnOnLights();
            
            headlight_lamp.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Works only for trains that allow door opening. The lamp is set from insidelight_status after
    /// the toggle, so it shows whatever state the train ended up in.
    /// </summary>
    void InsideLight()
    {
        if (train.train_collided)
        {
            return;
        }

        if (train.allow_door_open)
        {
            train.TurnOnOffInsideLights();
            insidelight_lamp.gameObject.SetActive(train.insidelight_status);
        }
    }

    void AllPower()
    {
        if (train.train_collided)
        {
            return;
        }

        // Turning the mode on requires a coupled train, but a train already in all-power mode can
        // still turn it off while uncoupled.
        if (!train.connect_status && !train.all_power_status)
        {
            return;
        }

        // The flag is flipped before the coroutine starts. EnableAllPower may clear it again if no
        // train contributes, and that ends the CalculateAllPower loop.
        train.all_power_status = !train.all_power_status;

        if (train.all_power_status)
        {
            StartCoroutine(EnableAllPower());
        }
        else
        {
            StartCoroutine(DisableAllPower());
        }
    }

    /// <summary>
    /// Runs across several frames. It gathers every other main train in the consist whose
    /// engine_force_cur is at least 0.01, starts smoke and fuel use for diesels, picks a secondary
    /// engine sound, and starts the force loop.
    /// </summary>
    private IEnumerator EnableAllPower()
    {
        yield return null;   // it needed because for couple of frames main train go force_ext to make pause

        realMainTrainCount = 0;
        soundSecondaryEngineIndex = -1;
        int m = -1;       // prevols main train in target wagon

        maxSpeedAllPower = train.max_speed;


        bool containsDieselTrain = false;
        for (int n = 0; n < train.Real_wagon_count; n++)           // listing of main trains in target wagon
        {
            if (train.wagon_tc[n].is_mt_train && train.GetInstanceID() != train.wagon_tc[n].mt_this_train.GetInstanceID())     // don't add own train
            {
                // Consecutive wagons of the same train are added once because each is compared
                // with the last added train m. For wagons [own, car, A, A, B], A is added at index
                // 2, the second A is skipped and B is added, giving a count of 2. Trains skipped
                // for low force do not update m.
                if (m == -1 || m != -1 && train.wagon_tc[m].mt_this_train.GetInstanceID() != train.wagon_tc[n].mt_this_train.GetInstanceID())          // don't add previos train second time
                {
                    if (train.wagon_tc[n].mt_this_train.engine_force_cur < 0.01f)
                    {
                        continue;
                    }

                    mainTrainsInCurrentTrain[realMainTrainCount] = train.wagon_tc[n].mt_this_train;

                    maxSpeedAllPower = Mathf.Min(maxSpeedAllPower, train.wagon_tc[n].mt_this_train.max_speed);

                    if (!mainTrainsInCurrentTrain[realMainTrainCount].is_electric)
                    {
                        mainTrainsInCurrentTrain[realMainTrainCount].SmokeEnableDisable(true);
                        containsDieselTrain = true;
                    }
                    // The accepted train is switched to external-power parameters before its force
                    // is summed in CalculateAllPower.
                    mainTrainsInCurrentTrain[realMainTrainCount].SetParamsForExternalPower();
                    m = n;
                    realMainTrainCount++;
                }
            }
        }

        yield return null;

        // Started by string name because StopCoroutine with a string stops only coroutines started
        // that way, which DisableAllPower relies on.
        if (containsDieselTrain && !fuel_coroutine_running)
        {
            StartCoroutine("train_fuel_coroutine");      // runs only for diesel
        }

        // The first train whose power type differs from the own train wins and ends the search; if
        // none differs, the last train with a different engine is used. For an own diesel with
        // engine 1 and the list [diesel engine 2, diesel engine 3], the index is 1.
        for (int i = 0; i < realMainTrainCount; i++)
        {
            if (train.is_electric != mainTrainsInCurrentTrain[i].is_electric)
            {
                soundSecondaryEngineIndex = i;
                break;
            }
            else if (train.engine != mainTrainsInCurrentTrain[i].engine)
            {
                soundSecondaryEngineIndex = i;
            }
        }

        // -1 means every collected train matches the own type and engine, so the secondary sound
        // is stopped.
        if (soundSecondaryEngineIndex != -1)
        {
            audiomanager.Smitch_Main_Train_Sound_Secondary(mainTrainsInCurrentTrain[soundSecondaryEngineIndex].engine);
        }
        else
        {
            audiomanager.Stop_Main_Train_Sound_Secondary();
        }
        yield return null;
        // With no contributing train the mode is switched back off.
        if (realMainTrainCount == 0)
        {
            train.all_power_status = false;
        }
        else
        {
            if (train.headlight_status)    // it needed because for couple of frames in path main train go slow
            {
                train.TurnOnLights();
                yield return null;
            }

            // The running flag prevents a duplicate loop when the mode is enabled again before the
            // previous loop has seen the flag turn false.
            if (!calculateAllPower_running)
            {
                StartCoroutine(CalculateAllPower());
            }
        }
    }


    /// <summary>
    /// Switches off diesel smoke one train per frame, stops the secondary sound and zeroes the
    /// external force. The fuel coroutine is stopped only when the own train is electric.
    /// </summary>
    private IEnumerator DisableAllPower()
    {
        for (int i = 0; i < realMainTrainCount; i++)
        {
            if (!mainTrainsInCurrentTrain[i].is_electric)
            {
                mainTrainsInCurrentTrain[i].SmokeEnableDisable(false);
            }
            yield return null;
        }
        
        audiomanager.Stop_Main_Train_Sound_Secondary();

        train.engine_force_ext = 0;

        if (train.is_electric && fuel_coroutine_running)
        {
            // fuel slider max only if try start electric when fuel empty. All other time restore to full from "CheckStations" of gameobject WagonFuse
            StopCoroutine("train_fuel_coroutine");
            fuel_coroutine_running = false;
        }

        if (train.headlight_status)
        {
            yield return null;                     // it needed because for couple of frames in path main train go force
            train.TurnOnLights();
        }
    }

    /// <summary>
    /// Sums brake_force over the first realMainTrainCount collected trains; the result is 0 when
    /// none were collected.
    /// </summary>
    public float CalculateAllBrakePower()
    {
        float brakeForce = 0;

        for (int i = 0; i < realMainTrainCount; i++)
        {
            brakeForce = brakeForce + mainTrainsInCurrentTrain[i].brake_force;
        }
        return brakeForce;
    }
    private IEnumerator CalculateAllPower()   // to smoothly apply calc power in main train add to fixed update 
    {
        calculateAllPower_running = true;
        // A single WaitForFixedUpdate instance is reused on every iteration instead of allocating
        // a new one each step.
        WaitForFixedUpdate waitFixed = new WaitForFixedUpdate();

        while (train.all_power_status)
        {
            float externalPower = 0f;
            // The electric multiplier is read once per physics step and passed to every train, so
            // all of them use the same value within that step.
            float elPowerMult = train.GetElectricPowerMult();

            for (int i = 0; i < realMainTrainCount; i++)
            {
                externalPower = externalPower + mainTrainsInCurrentTrain[i].Force_Calculate_Ext(train.speed, train.engine_force_mult, elPowerMult);
            }

            train.engine_force_ext = externalPower;

            yield return waitFixed;
        }
        // Clears the added force once the mode is off, so the train does not keep leftover
        // external power.
        train.engine_force_ext = 0;
        
        calculateAllPower_running = false;
    }

    /// <summary>
    /// Advances to the next camera and wraps to 0 after the last one; with cameranumber 3, camera 2
    /// is followed by 0.
    /// </summary>
    void switchcamera()
    {
        cameracur = cameracur >= cameranumber - 1 ? 0 : cameracur + 1;
        cameracontrol.set_camera(cameracur);
    }

    /// <summary>
    /// Wraps the same way over camerapointnumber, then asks disablefarobjects to update during the
    /// camera change.
    /// </summary>
    void switchcamerapoint()
    {
        camerapointcur = camerapointcur >= camerapointnumber -1 ? 0 : camerapointcur + 1 ;
        cameracontrol.set_camera_point(camerapointcur);

        disablefarobjects.set_update_during_camera_change();
    }

    /// <summary>
    /// The slider value is written on every call, but colours change only when shock_type differs
    /// from the last one seen. Type 0 resets only the text colour, so the bar keeps its previous
    /// colour, and values other than -1, 0 and 1 change no colour but are still recorded.
    /// </summary>
    public void set_shock_info(float shockslider_value)
    {
        speed_shock_slider.value = shockslider_value;
        
        if (shock_type_last != train.shock_type)
        {
            shock_type_last = train.shock_type;
            switch (shock_type_last)
            {
            
                case 0:
                    txt_speed.color = default_text_color;
                    break;

                case 1:
                    txt_speed.color = positive_shock_color;
                    speed_shock_slider_progress_image.color = positive_shock_color;
                    break;

                case -1:
                    txt_speed.color = negative_shock_color;
                    speed_shock_slider_progress_image.color = negative_shock_color;
                    break;
            }
        }
    }
    /// <summary>
    /// Returns the time exactly as shown on screen, as formatted text.
    /// </summary>
    public string get_current_time()
    {
        return txt_time.text;
    }

    /// <summary>
    /// Reports true when targets[2] has a non-negative type and completeTime below -99, or when
    /// targets[1] is a checkpoint with completeTime below -99. It needs targets to hold at least
    /// three entries.
    /// </summary>
    public bool checked_random_task_exist()
    {
        bool random_exist = false;

        if (targets[2].type >= 0 && targets[2].completeTime < -99f)
        {
            random_exist = true;
        }
        if (targets[1].type == TargetType.checkpoint && targets[1].completeTime < -99f)
        {
            random_exist = true;
        }
        return random_exist;
    }

    /// <summary>
    /// Starts the passenger task generator with arguments 2 and -1, then closes the v2 dialog that
    /// triggered it.
    /// </summary>
    void generate_random_passenger_task_run()
    {
        StartCoroutine(generate_random_passenger_task(2, -1));
        close_dialog_window_v2();
    }
}
