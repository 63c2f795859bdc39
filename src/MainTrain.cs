using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's train. It sits on a locomotive root ("train" or another drivable locomotive) whose
/// children are its own wagons, next to the FreeTrain that drives those wagons while the locomotive
/// is not driven (freetrainMirror). Only the driven MainTrain is enabled. It turns the driver's
/// throttle and brake into speed and moves the head along the PathAnalizer points, placing every
/// wagon behind it as DummyTrain does, occupies the blocks it stands in, couples and uncouples
/// FreeTrains, hands control to other locomotives, and keeps doors, lights, fuel, breakdowns,
/// repair, snowplough and shock state.
/// </summary>
public class MainTrain : MonoBehaviour, IDataPersistence
{
    //////////SCENE//////////
    public bool base_train = true;              // only the "train" object; the others start undriven
    public int train_id = 10000;                // occupation id, different from DummyTrain and FreeTrain ids
    public bool is_electric = true;
    public int engine;                          // engine sound id (AudioManager)
    public int tifon;                           // horn sound ids
    public int svistok;
    public string tifon_sound = "tifon_er2";    // horn sound names (AudioManager)
    public string svistok_sound = "svistok_er2";
    public float max_speed = 70f;
    public float engine_force = 30000f;         // traction force of a healthy engine
    public float brake_force = 40000f;
    public float mass = 200000f;                // mass of the own wagons
    public float koef_air_resistance = 4f;
    public float koef_friction = 70f;
    public float koef_rolling = 0.0005f;        // speed lost per step by rolling resistance
    public float fuel_start = 1000f;
    public float fuel_consumption = 1f;         // fuel per second at full throttle
    public float wear_per_meter = 0.00001f;     // resource lost per metre driven
    public float lengthExceeding = -1f;         // part of the train allowed out of a platform
    public float between_wagon_distance = 0.4f;
    public float connect_distance = 2.5f;       // coupler ends closer than this can couple
    public float connect_overlap = 10f;         // or run this far into them
    public float connect_speed_limit = 2f;
    public float shock_duration = 5f;
    public float shock_speed_duration = 2f;
    public float shock_accel = 0.05f;
    public float repair_time = 10f;             // seconds of a depot repair
    public int mission_to_unlock = 0;           // free play: missions to pass before switching to it
    public bool allow_connection = true;
    public bool allow_door_open;
    public byte door_open_type = 0;
    public bool doors_side_invert;
    public float door_open_ampl = 0.45f;
    public int start_cur = 0;
    public int start_increment = 1;
    public int[] start_points;

    //////////REFERENCES//////////
    public controls ctrl;
    public FreeTrain freetrainMirror;
    public FreeTrain freetrain;
    private PathAnalizer pathanalizer;
    private ObjectsGenerator objgen;
    private AudioManager audiomanager;

    //////////CONSIST//////////
    public int Real_wagon_count;
    public Transform[] wagon;
    public TrainCollisionMain[] wagon_tc;
    public Vector3[] wagon_pos;
    public Vector3[] wagon_pos_2;
    public Vector3[] wagon_dir;
    public bool[] wagon_collided;
    private Rigidbody[] wagon_rb;
    private GameObject[] wagon_parent;
    private Vector3[] wagon_vel;
    private bool[] wagon_crash_handled;
    private float[] first_axis_distance;
    private float[] second_axis_distance;
    private float last_axis_distance;
    private Transform[] own_wagon;
    private int own_wagon_count;
    public int disconnect_index;
    public int freetrain_start_index;
    public int index_for_target;
    public bool connect_status;
    public bool reversed;
    public float length;
    public Vector3 averagePos;
    public Quaternion averageQuat = Quaternion.identity;

    //////////SPEED//////////
    public float speed;
    public int speed_sign = 1;
    public float calc_speed;
    public float engine_force_mult;
    public float brake_force_mult;
    public float engine_force_cur;
    public float engine_force_ext;
    public float crash_brake_force;
    public float power_mult = 1f;
    private float electric_power_mult = 1f;
    public float fuel;
    public float resource = 1f;
    public bool train_collided;
    private bool crash_processed;

    //////////PATH//////////
    public int cur;
    public int increment = 1;
    public Vector3 pos;
    public Vector3 pos_for_reverse;
    public int[] points_passed;
    public int[] points_passed_increment;
    public int points_passed_cur;
    public int points_passed_wagon_cur;
    private int points_passed_count = 240;
    private Vector3 axis_P;
    private Vector3 pos_temp;
    private Vector3 ret_pos;
    private int sec_point;
    private int sec_point_next;
    private bool semaphore_passed;
    private int lastblock = -1;
    private int lastpoint = -1;
    private Vector3[] points;
    private int[] semaphore;
    private int[] points_block;
    private int[] station_border;
    private int[][] station_type;
    private int[][] station_side;
    private int[] next_point;
    private int[] prev_point;
    private int[] is_switch;

    //////////BLOCKS//////////
    public int next_block_point;
    public int block_point_to_check;
    public int block_point_to_check_increment = 1;
    private bool reserved;
    private int last_reserved_next_block_point = -1;

    //////////STATIONS//////////
    public int station_number_cur = -1;
    public int station_path_number_cur = -1;
    public int station_type_cur;
    public int station_number_last = -1;
    private int station_side_cur;
    public bool need_to_station;

    //////////LIGHTS AND DOORS//////////
    public bool headlight_status;
    public bool insidelight_status;
    public bool all_power_status;
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    private Transform[] doors_trans;
    private TrainCollisionMain[] doors_wagon;
    private int[] doors_side;
    private float[] door_mult;
    private Vector3[] door_start_pos;
    private Vector3[] door_end_pos;
    private Quaternion[] door_start_rot;

    //////////REPAIR, SNOWPLOW, BREAKDOWNS, SHOCK//////////
    public bool contains_repair_wagon;
    public bool contains_snowplow_wagon;
    public bool contains_broken_wheels_wagon;
    public float repair_mode;
    public float snowplow_mode;
    public bool turn_repair_mode_coroutine_running;
    private bool turn_repair_mode_is_going_to_be_on;
    public bool turn_snowplow_mode_coroutine_running;
    private float snowplow_plug;
    private float snowplow_plug_niz;
    private int snowplow_status;
    public bool repair_train_functionality_running;
    private bool scene_repair_wagon;
    private bool scene_snowplow_wagon;
    private Dictionary<Transform, Quaternion> part_start_rot = new Dictionary<Transform, Quaternion>();
    private Dictionary<Transform, Vector3> part_start_pos = new Dictionary<Transform, Vector3>();
    public int shock_type;
    private int shock_type_last;
    private float shock_time;
    private float shock_speed_time;
    private bool shock_coroutine_running;

    //////////SAVE ONLY//////////
    private float freetrain_distance;
    private float freetrain_distance_to_set;
    private bool freetrain_move_to_right_distance_running;

    private bool first_start = true;
    private bool start_done;
    private bool driving_since_awake;
    private WaitForSeconds disconnect_delay = new WaitForSeconds(0.1f);

    ///////////////////////////////////////////////////////////////////////////
    //////////SET UP//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Collects the own wagons (the children of the locomotive root) and sizes every per-wagon
    /// array, so that pos, wagon, Real_wagon_count and averageQuat are valid before any Start.
    /// A locomotive other than the base train ends its Awake disabled: its FreeTrain drives it.
    /// </summary>
    private void Awake()
    {
        if (GameObject.Find("Interface Camera") != null)
        {
            ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        }
        if (ctrl == null)
        {
            ctrl = controls.CTRL;
        }
        freetrainMirror = GetComponent<FreeTrain>();
        freetrain = freetrainMirror;

        if (DataSettings.DS != null)
        {
            points_passed_count = DataSettings.DS.points_passed_count;
        }
        points_passed = new int[points_passed_count + 2];
        points_passed_increment = new int[points_passed_count + 2];

        own_wagon_count = transform.childCount;
        own_wagon = new Transform[own_wagon_count];
        for (int i = 0; i < own_wagon_count; i++)
        {
            own_wagon[i] = transform.GetChild(i);
        }
        int capacity = own_wagon_count;
        if (DataSettings.DS != null && DataSettings.DS.Max_wagon_count > capacity)
        {
            capacity = DataSettings.DS.Max_wagon_count;
        }
        wagon = new Transform[0];
        ensure_capacity(capacity);

        scene_repair_wagon = contains_repair_wagon;
        scene_snowplow_wagon = contains_snowplow_wagon;
        engine_force_cur = engine_force;
        fuel = fuel_start;
        resource = 1f;

        reset_consist_to_own(false);
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_pos[i] = wagon[i].position;
            wagon_pos_2[i] = wagon[i].position + wagon[i].forward * second_axis_distance[i];
            wagon_dir[i] = wagon_pos[i] - wagon_pos_2[i];
            if (wagon_tc[i] != null)
            {
                wagon_tc[i].mt_this_train = this;
                wagon_tc[i].is_mt_train = true;
            }
        }
        if (Real_wagon_count > 0)
        {
            pos = wagon_pos[0] - wagon[0].forward * first_axis_distance[0];
            pos_for_reverse = wagon_pos_2[Real_wagon_count - 1] + wagon[Real_wagon_count - 1].forward * last_axis_distance;
        }
        update_average();
        init_doors();

        if (!base_train)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Level start and quick restart. The base train goes back to its start point with only its
    /// own wagons and becomes the driven train. Any other locomotive gives its wagons to its
    /// FreeTrain and stays undriven.
    /// </summary>
    public void Start()
    {
        init_references();
        // The engine's own first Start of a locomotive that was switched off in Awake comes when it
        // is first switched on, i.e. when it has just been given a consist to drive: nothing to reset.
        if (!start_done && driving_since_awake)
        {
            start_done = true;
            return;
        }
        start_done = true;
        reset_running_state();
        if (!base_train)
        {
            reset_consist_to_own(false);
            connect_status = false;
            enabled = false;
            if (freetrainMirror != null && !freetrainMirror.enabled)
            {
                freetrainMirror.Start();
            }
            return;
        }
        enabled = true;

        if (objgen != null && first_start && objgen.Main_train_start_points != null && objgen.Main_train_start_points.Length > 0)
        {
            start_points = (int[])objgen.Main_train_start_points.Clone();
            start_cur = objgen.Main_train_start_point;
            if (objgen.Main_train_start_increment != 0)
            {
                start_increment = objgen.Main_train_start_increment > 0 ? 1 : -1;
            }
        }
        first_start = false;

        if (DataSettings.DS != null && DataSettings.DS.points_passed_count + 2 != points_passed.Length)
        {
            points_passed_count = DataSettings.DS.points_passed_count;
            points_passed = new int[points_passed_count + 2];
            points_passed_increment = new int[points_passed_count + 2];
        }

        reset_consist_to_own(true);
        if (pathanalizer == null)
        {
            return;
        }

        cur = start_cur;
        increment = start_increment;
        // A train that starts on a signal point starts one point past it.
        if (semaphore[cur] != -1)
        {
            pathanalizer.get_next_point(cur, increment, out cur, out increment);
        }
        pos = points[cur];
        reinit_passed_points();
        calc_speed = 0;
        pos = first_axis_pos();
        place_wagons(false);
        electric_power_mult = pathanalizer.get_current_point_electricity(cur);
        power_mult = electric_power_mult;
        find_station_behind();
        occupy_track();

        door_anim = 0;
        reset_doors();
        set_repair_parts(0f);
        set_snowplow_parts(0f, 0f);
        SmokeEnableDisable(true);
        if (ctrl != null && ctrl.night_mode_value > 0 && ctrl.IsTimeToLight())
        {
            TurnOnLights();
        }
        else
        {
            TurnOffLights();
        }
        apply_inside_lights();
        consist_changed();
    }

    private void init_references()
    {
        if (ctrl == null)
        {
            ctrl = controls.CTRL;
        }
        if (pathanalizer == null && GameObject.Find("path") != null)
        {
            pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        }
        if (pathanalizer != null)
        {
            points = pathanalizer.points;
            semaphore = pathanalizer.semaphore;
            points_block = pathanalizer.points_block;
            station_border = pathanalizer.station_border;
            station_type = pathanalizer.station_type;
            station_side = pathanalizer.station_side;
            next_point = pathanalizer.next_point;
            prev_point = pathanalizer.prev_point;
            is_switch = pathanalizer.is_switch;
        }
        if (objgen == null && GameObject.Find("objects") != null)
        {
            objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        }
        if (audiomanager == null && GameObject.Find("AudioManager") != null)
        {
            audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
            if (audiomanager != null)
            {
                tifon = audiomanager.Get_Sound_Index(tifon_sound);
                svistok = audiomanager.Get_Sound_Index(svistok_sound);
            }
        }
    }

    private void reset_running_state()
    {
        speed = 0;
        speed_sign = 1;
        calc_speed = 0;
        engine_force_mult = 0;
        brake_force_mult = 0;
        engine_force_ext = 0;
        crash_brake_force = 0;
        engine_force_cur = engine_force;
        fuel = fuel_start;
        resource = 1f;
        need_to_station = false;
        train_collided = false;
        crash_processed = false;
        all_power_status = false;
        connect_status = false;
        reversed = false;
        reserved = false;
        last_reserved_next_block_point = -1;
        semaphore_passed = false;
        station_number_cur = -1;
        station_path_number_cur = -1;
        station_type_cur = 0;
        station_number_last = -1;
        station_side_cur = 0;
        doors_status = false;
        doors_moving = false;
        door_anim = 0;
        repair_mode = 0;
        snowplow_mode = 0;
        snowplow_plug = 0;
        snowplow_plug_niz = 0;
        snowplow_status = 0;
        turn_repair_mode_coroutine_running = false;
        turn_repair_mode_is_going_to_be_on = false;
        turn_snowplow_mode_coroutine_running = false;
        repair_train_functionality_running = false;
        shock_type = 0;
        shock_type_last = 0;
        shock_time = 0;
        shock_speed_time = 0;
        shock_coroutine_running = false;
        freetrain_distance = 0;
        freetrain_distance_to_set = 0;
        freetrain_move_to_right_distance_running = false;
        freetrain = freetrainMirror;
        disconnect_index = 0;
        index_for_target = 0;
    }

    /// <summary>
    /// The consist becomes the own wagons in child order. With reset_wagons the wagons are also put
    /// back into their start state as DummyTrain.Start does: facing forward, not crashed, driven by
    /// this train.
    /// </summary>
    private void reset_consist_to_own(bool reset_wagons)
    {
        Real_wagon_count = own_wagon_count;
        for (int i = 0; i < own_wagon_count; i++)
        {
            set_wagon(i, own_wagon[i]);
            wagon_collided[i] = false;
            wagon_crash_handled[i] = false;
            if (!reset_wagons || wagon_tc[i] == null)
            {
                continue;
            }
            wagon[i].gameObject.SetActive(true);
            if (wagon_parent[i] != null)
            {
                wagon_parent[i].SetActive(true);
            }
            wagon_tc[i].reversed_int = 1;
            if (wagon[i].childCount > 0 && wagon[i].GetChild(0).localPosition.z != 0)
            {
                float temp_axis = wagon_tc[i].first_axis;
                wagon_tc[i].first_axis = wagon_tc[i].third_axis;
                wagon_tc[i].third_axis = temp_axis;
                mirror_collider(i);
            }
            if (wagon[i].childCount > 0)
            {
                wagon[i].GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
                wagon[i].GetChild(0).localPosition = new Vector3(0, 0, 0);
            }
            wagon_tc[i].collided = false;
            wagon_tc[i].need_to_station = false;
            wagon_tc[i].has_broken_wheels = false;
            if (wagon_rb[i] != null)
            {
                wagon_rb[i].velocity = Vector3.zero;
                wagon_rb[i].angularVelocity = Vector3.zero;
                wagon_rb[i].useGravity = false;
                wagon_rb[i].isKinematic = false;
                wagon_rb[i].detectCollisions = true;
            }
            register_wagon(i);
        }
        calculate_axis_distances();
    }

    private void set_wagon(int i, Transform t)
    {
        wagon[i] = t;
        wagon_rb[i] = t.GetComponent<Rigidbody>();
        wagon_tc[i] = t.GetComponent<TrainCollisionMain>();
        wagon_parent[i] = t.childCount > 0 ? t.GetChild(0).gameObject : t.gameObject;
    }

    /// <summary>
    /// The wagon at index i is moved by this train from now on.
    /// </summary>
    private void register_wagon(int i)
    {
        if (wagon_tc[i] != null)
        {
            wagon_tc[i].mtcur = this;
            wagon_tc[i].index = i;
            wagon_tc[i].set_collision_func_to_main();
        }
        TrainCollisionFree tcf = wagon[i].GetComponent<TrainCollisionFree>();
        if (tcf != null)
        {
            tcf.mt_index = i;
        }
    }

    private void ensure_capacity(int n)
    {
        if (wagon != null && wagon.Length >= n)
        {
            return;
        }
        System.Array.Resize(ref wagon, n);
        System.Array.Resize(ref wagon_tc, n);
        System.Array.Resize(ref wagon_rb, n);
        System.Array.Resize(ref wagon_parent, n);
        System.Array.Resize(ref wagon_pos, n);
        System.Array.Resize(ref wagon_pos_2, n);
        System.Array.Resize(ref wagon_dir, n);
        System.Array.Resize(ref wagon_vel, n);
        System.Array.Resize(ref wagon_collided, n);
        System.Array.Resize(ref wagon_crash_handled, n);
        System.Array.Resize(ref first_axis_distance, n);
        System.Array.Resize(ref second_axis_distance, n);
    }

    private void calculate_axis_distances()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] == null)
            {
                first_axis_distance[i] = between_wagon_distance;
                second_axis_distance[i] = 0.01f;
                continue;
            }
            if (i == 0)
                first_axis_distance[i] = wagon_tc[i].first_axis;
            else
                first_axis_distance[i] = third_axis_of(i - 1) + wagon_tc[i].first_axis + between_wagon_distance;
            second_axis_distance[i] = wagon_tc[i].second_axis;
        }
        last_axis_distance = Real_wagon_count > 0 ? third_axis_of(Real_wagon_count - 1) : 0;
    }

    private float third_axis_of(int i)
    {
        return wagon_tc[i] != null ? wagon_tc[i].third_axis : 0f;
    }

    public int GetMaxWagonCount()
    {
        if (DataSettings.DS != null)
        {
            return DataSettings.DS.Max_wagon_count;
        }
        return wagon.Length;
    }

    private bool is_own(int i)
    {
        return wagon[i] != null && wagon[i].parent == transform;
    }

    /// <summary>
    /// Everything that depends on which wagons are in the consist: coupling state, indices kept for
    /// controls, length, the repair/snowplow/broken-wheels flags, couplers and averages.
    /// </summary>
    private void consist_changed()
    {
        int own_first = -1;
        int own_last = -1;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (is_own(i))
            {
                if (own_first == -1)
                    own_first = i;
                own_last = i;
            }
        }
        connect_status = Real_wagon_count > own_last - own_first + 1 || own_first == -1;
        if (own_first == 0)
            freetrain_start_index = own_last + 1;
        else
            freetrain_start_index = 0;

        if (!connect_status)
        {
            disconnect_index = 0;
            freetrain = freetrainMirror;
        }
        else
        {
            if (disconnect_index < 1 || disconnect_index > Real_wagon_count - 1 || (own_first >= 0 && disconnect_index > own_first && disconnect_index <= own_last))
            {
                disconnect_index = (own_first == 0) ? Mathf.Min(own_last + 1, Real_wagon_count - 1) : Mathf.Max(own_first, 1);
            }
            if (freetrain == null || freetrain == freetrainMirror || !consist_contains_freetrain(freetrain))
            {
                freetrain = freetrainMirror;
                for (int i = 0; i < Real_wagon_count; i++)
                {
                    if (!is_own(i) && wagon_tc[i] != null && wagon_tc[i].ft != null)
                    {
                        freetrain = wagon_tc[i].ft;
                        break;
                    }
                }
            }
        }
        if (index_for_target < 0 || index_for_target >= Real_wagon_count)
        {
            index_for_target = 0;
        }

        contains_repair_wagon = false;
        contains_snowplow_wagon = false;
        contains_broken_wheels_wagon = false;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] == null)
                continue;
            if (wagon_is_repair(i))
                contains_repair_wagon = true;
            if (wagon_is_snowplow(i))
                contains_snowplow_wagon = true;
            if (wagon_tc[i].has_broken_wheels)
                contains_broken_wheels_wagon = true;
        }
        length = calculate_train_length();
        CoupleActionWithWagon();
        update_average();
    }

    private bool consist_contains_freetrain(FreeTrain ft)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null && wagon_tc[i].ft == ft)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The sum of both overhangs, axle base and coupling gap for every wagon.
    /// </summary>
    private float calculate_train_length()
    {
        float l = 0;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null)
                l += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
        }
        return l;
    }

    private void update_average()
    {
        if (Real_wagon_count == 0)
            return;
        Vector3 sum = Vector3.zero;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            sum += (wagon_pos[i] + wagon_pos_2[i]) * 0.5f;
        }
        averagePos = sum / Real_wagon_count;
        Vector3 dir = wagon_pos_2[Real_wagon_count - 1] - wagon_pos[0];
        if (dir.sqrMagnitude > 0.0001f)
        {
            averageQuat = Quaternion.LookRotation(dir);
        }
        else if (wagon[0] != null)
        {
            averageQuat = wagon[0].rotation;
        }
    }

    /// <summary>
    /// End wagons are coupled on one side only; a single wagon is coupled on neither.
    /// </summary>
    private void CoupleActionWithWagon()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null && wagon_tc[i].coupleActionIsRequired)
            {
                wagon_tc[i].CoupleAction(i > 0, i < Real_wagon_count - 1);
            }
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////DRIVING//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// One physics step: crashed wagons are taken care of, the driver's controls become a speed,
    /// and the head moves calc_speed along the track with every wagon placed behind it. Blocks the
    /// tail has left are released, and the head and tail points are kept occupied.
    /// </summary>
    private void FixedUpdate()
    {
        if (pathanalizer == null || Real_wagon_count == 0)
        {
            return;
        }
        check_crash();

        engine_force_mult = Mathf.Clamp01(engine_force_mult);
        brake_force_mult = Mathf.Clamp01(brake_force_mult);

        Force_Calculate();
        calc_speed = speed * Time.fixedDeltaTime;

        if (calc_speed > 0)
        {
            pos = first_axis_pos();
            place_wagons(true);
            release_blocks_behind();
            if (!is_electric)
            {
                fuel -= fuel_consumption * engine_force_mult * Time.fixedDeltaTime;
                if (fuel < 0)
                    fuel = 0;
            }
            resource -= wear_per_meter * calc_speed;
            if (resource < 0)
                resource = 0;
            update_average();
        }
        else
        {
            // standing on the turntable, the wagons turn with its points
            if (rotation_switch.RS != null && rotation_switch.RS.check_point_on_switch(cur))
            {
                place_wagons(false);
                update_average();
            }
            for (int i = 0; i < Real_wagon_count; i++)
            {
                if (!wagon_collided[i] && wagon_rb[i] != null)
                {
                    wagon_rb[i].velocity = Vector3.zero;
                }
            }
        }
        if (!train_collided)
        {
            pathanalizer.occupy(points_passed[points_passed_cur], train_id);
            pathanalizer.occupy(points_passed[sec_point], train_id);
        }
    }

    /// <summary>
    /// Traction (throttle × available engine force × electricity or fuel), the force of coupled
    /// locomotives, the shock push, and against it the brake (with the coupled locomotives' brakes
    /// under all-power), the crash/repair brake, friction, air and rolling resistance. The change
    /// is applied per step, as in DummyTrain, and the speed stops exactly at 0.
    /// </summary>
    private void Force_Calculate()
    {
        float wagons_mass = mass * Mathf.Max(1, Real_wagon_count) / Mathf.Max(1, own_wagon_count);
        float source = is_electric ? power_mult : (fuel > 0 ? 1f : 0f);
        float throttle = train_collided ? 0f : engine_force_mult;
        float drive = train_collided ? 0f : throttle * engine_force_cur * source + Mathf.Max(0f, engine_force_ext);
        if (speed >= max_speed)
        {
            drive = 0;
        }
        else if (speed > max_speed - 1f)
        {
            drive *= max_speed - speed;
        }
        // Every wagon brakes, so the braking force grows with the mass of the consist.
        float brake = (brake_force_mult * brake_force + crash_brake_force) * wagons_mass / mass;
        if (all_power_status && ctrl != null)
        {
            brake += brake_force_mult * ctrl.CalculateAllBrakePower();
        }
        float resist = 0;
        if (speed > 0)
        {
            resist = koef_friction * speed + koef_air_resistance * speed * speed + koef_rolling * wagons_mass;
        }
        speed += (drive - brake - resist) / wagons_mass;

        if (shock_speed_time > 0 && !train_collided)
        {
            speed += shock_type * shock_accel;
            if (shock_type > 0 && speed > max_speed * 1.2f)
                speed = max_speed * 1.2f;
        }
        else if (speed > max_speed)
        {
            speed = Mathf.Max(max_speed, speed - 0.05f);
        }
        if (speed < 0)
        {
            speed = 0;
        }
        speed_sign = 1;
    }

    /// <summary>
    /// Moves the head calc_speed units forward along the track (DummyTrain.first_axis_pos). Each
    /// passed point goes into the ring points_passed. After a signal the new block is occupied and
    /// the next one reserved when free; reaching a station border updates the station fields.
    /// </summary>
    private Vector3 first_axis_pos()
    {
        float cur_dist = Vector3.Magnitude(points[cur] - pos);
        float temp_dist = 0;
        if (cur_dist >= calc_speed)
        {
            if (cur_dist < 0.00001f)
                return pos;
            return pos + Vector3.Normalize(points[cur] - pos) * calc_speed;
        }
        int guard = 0;
        while (cur_dist < calc_speed)
        {
            // The end of the track stops the train with its head at the last point.
            if (is_end_of_track(cur, increment))
            {
                speed = 0;
                calc_speed = cur_dist;
                return points[cur];
            }
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;
            pathanalizer.get_next_point(cur, increment, out cur, out increment, out electric_power_mult);
            power_mult = electric_power_mult;

            if (semaphore_passed)
            {
                semaphore_passed = false;
                entered_new_block();
            }
            if (semaphore[cur] != -1)
            {
                signal_reached();
                semaphore_passed = true;
            }
            temp_dist = calc_speed - cur_dist;
            cur_dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
            guard++;
            if (guard > points_passed.Length)
                break;
        }
        Vector3 last = points[points_passed[points_passed_cur]];
        Vector3 dir = points[cur] - last;
        if (dir.sqrMagnitude < 0.0000001f)
            return last;
        return last + Vector3.Normalize(dir) * temp_dist;
    }

    private bool is_end_of_track(int p, int inc)
    {
        if (station_border[p] == -10)
            return true;
        if (is_switch[p] >= 0)
            return false;
        return (inc > 0 ? next_point[p] : prev_point[p]) == p;
    }

    /// <summary>
    /// The first point after a signal: the block is ours, the signal help looks from here, and the
    /// block after it is reserved if nobody holds it.
    /// </summary>
    private void entered_new_block()
    {
        if (!train_collided)
        {
            pathanalizer.occupy(cur, train_id);
        }
        block_point_to_check = cur;
        block_point_to_check_increment = increment;
        next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out _, out _);
        reserve_next_block();
    }

    private void reserve_next_block()
    {
        if (reserved)
        {
            pathanalizer.dereserve(last_reserved_next_block_point, train_id);
            reserved = false;
        }
        if (train_collided)
        {
            return;
        }
        if (!pathanalizer.checkoccupation_and_reservation(next_block_point, train_id))
        {
            pathanalizer.reserve(next_block_point, train_id);
            last_reserved_next_block_point = next_block_point;
            reserved = true;
        }
    }

    private void dereserve_next_block()
    {
        if (reserved)
        {
            pathanalizer.dereserve(last_reserved_next_block_point, train_id);
            reserved = false;
        }
    }

    /// <summary>
    /// Called by controls while the train stands in the block of the selected switch, with the
    /// next block point behind that switch's current position. The reservation follows it.
    /// </summary>
    public void set_next_block_point(int point)
    {
        if (point == next_block_point && (reserved || pathanalizer == null))
        {
            return;
        }
        next_block_point = point;
        if (pathanalizer != null)
        {
            reserve_next_block();
        }
    }

    /// <summary>
    /// A signal point: a station border crossed in the travel direction is a station entry (its
    /// number, path, type and the platform side are kept); crossed against it, the station is left.
    /// </summary>
    private void signal_reached()
    {
        if (station_border[cur] == increment && (increment == 1 || increment == -1))
        {
            station_side_cur = -station_side[cur][0] * increment;
            station_number_cur = pathanalizer.station_num_by_point(cur, out station_path_number_cur);
            station_type_cur = station_type[cur][0];
        }
        else if (station_border[cur] == -increment)
        {
            station_side_cur = 0;
            station_number_cur = -1;
            station_path_number_cur = -1;
            station_type_cur = 0;
        }
    }

    /// <summary>
    /// At start the ring of passed points is searched back to the last signal; when that was a
    /// station entry the train stands on the station.
    /// </summary>
    private void find_station_behind()
    {
        station_number_cur = -1;
        station_path_number_cur = -1;
        station_type_cur = 0;
        station_side_cur = 0;
        int k = points_passed_cur;
        for (int n = 0; n < points_passed.Length; n++)
        {
            int p = points_passed[k];
            if (semaphore[p] != -1)
            {
                int inc = points_passed_increment[k];
                if (station_border[p] == inc && (inc == 1 || inc == -1))
                {
                    station_side_cur = -station_side[p][0] * inc;
                    station_number_cur = pathanalizer.station_num_by_point(p, out station_path_number_cur);
                    station_type_cur = station_type[p][0];
                }
                return;
            }
            k = k > 0 ? k - 1 : points_passed_count + 1;
        }
    }

    public bool check_train_point_is_on_station()
    {
        if (pathanalizer == null)
            return false;
        return pathanalizer.check_train_point_is_on_station(cur, station_number_cur, station_path_number_cur);
    }

    /// <summary>
    /// Finds the point that lies use_dist behind pos along the passed track, walking the ring from
    /// points_passed_wagon_cur back toward older entries (DummyTrain.axis_pos). It leaves sec_point
    /// at the ring index it reached, so calls must go from the front to the back of the train.
    /// </summary>
    private Vector3 axis_pos(float use_dist, Vector3 from)
    {
        sec_point = -1;
        float use_dist_2 = use_dist * use_dist;
        int local_point_curr = points_passed_wagon_cur;
        int reagons_counter = 0;
        while (Vector3.SqrMagnitude(from - points[points_passed[local_point_curr]]) < use_dist_2)
        {
            local_point_curr = local_point_curr > 0 ? local_point_curr - 1 : points_passed_count + 1;
            reagons_counter++;
            if (reagons_counter > points_passed.Length)
                break;
        }
        sec_point = local_point_curr;

        if (reagons_counter == 0)
        {
            Vector3 d = from - points[points_passed[sec_point]];
            if (d.sqrMagnitude < 0.0000001f)
                return from;
            ret_pos = from - use_dist * Vector3.Normalize(d);
            return ret_pos;
        }

        sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
        float cur_dist_1 = Vector3.Magnitude(points[points_passed[sec_point]] - from);
        float cur_dist_2 = Vector3.Magnitude(points[points_passed[sec_point_next]] - from);
        float lambda = cur_dist_1 - cur_dist_2 > 0.00001f ? (use_dist - cur_dist_2) / (cur_dist_1 - cur_dist_2) : 0f;
        ret_pos = points[points_passed[sec_point_next]] + lambda * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);
        points_passed_wagon_cur = sec_point;
        return ret_pos;
    }

    /// <summary>
    /// Puts every wagon on its track pose behind the head, front to back, and finds the tail
    /// (pos_for_reverse). sec_point is left at the tail's ring index.
    /// </summary>
    private void place_wagons(bool moving)
    {
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            wagon_vel[i] = (pos_temp - wagon_pos[i]) / Time.fixedDeltaTime;
            wagon_pos[i] = pos_temp;
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;
            if (!wagon_collided[i])
            {
                wagon[i].position = pos_temp;
                if ((axis_P - pos_temp).sqrMagnitude > 0.0000001f)
                {
                    wagon[i].rotation = Quaternion.LookRotation(axis_P - pos_temp);
                }
                if (wagon_rb[i] != null)
                {
                    wagon_rb[i].velocity = moving ? wagon_vel[i] : Vector3.zero;
                    if (!moving)
                        wagon_rb[i].angularVelocity = Vector3.zero;
                }
            }
        }
        axis_P = axis_pos(last_axis_distance, axis_P);
        pos_for_reverse = axis_P;
    }

    /// <summary>
    /// When the tail has crossed into another block, the blocks between the last tail block and
    /// the new one are released (DummyTrain.FixedUpdate).
    /// </summary>
    private void release_blocks_behind()
    {
        int tail_block = points_block[points_passed[sec_point]];
        if (lastblock != tail_block && tail_block != -1)
        {
            if (lastpoint >= 0)
            {
                pathanalizer.deoccupy_and_switch(lastpoint, train_id);
            }
            int index = 0;
            int point_to_check = sec_point;
            int block_to_check = tail_block;
            while (lastblock != points_block[points_passed[point_to_check]])
            {
                point_to_check = point_to_check > 0 ? point_to_check - 1 : points_passed_count + 1;
                if (points_block[points_passed[point_to_check]] != block_to_check && points_block[points_passed[point_to_check]] != -1)
                {
                    pathanalizer.deoccupy_and_switch(points_passed[point_to_check], train_id);
                    block_to_check = points_block[points_passed[point_to_check]];
                }
                index++;
                if (index > points_passed.Length)
                {
                    break;
                }
            }
            lastpoint = points_passed[sec_point];
            lastblock = tail_block;
        }
    }

    /// <summary>
    /// Fills the ring of passed points by walking backward from cur. Each entry stores its forward
    /// direction, and the newest point is at the last index.
    /// </summary>
    private void reinit_passed_points()
    {
        points_passed_cur = points_passed_count + 1;
        int local_cur = cur;
        int local_increment = -increment;
        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            pathanalizer.get_next_point(local_cur, local_increment, out local_cur, out local_increment);
            points_passed[i] = local_cur;
            points_passed_increment[i] = -local_increment;
        }
    }

    /// <summary>
    /// Moves the head back to the ring entry target (newer entries are dropped and refilled with
    /// points further behind, as first_axis_pos_backward of DummyTrain does) and sets it at new_pos.
    /// </summary>
    private void rewind_head(int target, Vector3 new_pos)
    {
        int guard = 0;
        while (points_passed_cur != target && guard <= points_passed.Length)
        {
            cur = points_passed[points_passed_cur];
            increment = points_passed_increment[points_passed_cur];
            int oldest = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            pathanalizer.get_next_point(points_passed[oldest], -points_passed_increment[oldest], out points_passed[points_passed_cur], out points_passed_increment[points_passed_cur]);
            points_passed_increment[points_passed_cur] = -points_passed_increment[points_passed_cur];
            points_passed_cur = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
            guard++;
        }
        pos = new_pos;
        semaphore_passed = semaphore[points_passed[points_passed_cur]] != -1;
    }

    /// <summary>
    /// Copies the ring so that the destination's newest entry is its last slot. A longer
    /// destination is filled further back along the track.
    /// </summary>
    private void copy_ring(int[] src, int[] src_inc, int src_cur, int[] dst, int[] dst_inc, out int dst_cur)
    {
        int n = dst.Length;
        int k = src_cur;
        for (int j = 0; j < n; j++)
        {
            if (j < src.Length)
            {
                dst[n - 1 - j] = src[k];
                dst_inc[n - 1 - j] = src_inc[k];
                k = k > 0 ? k - 1 : src.Length - 1;
            }
            else
            {
                pathanalizer.get_next_point(dst[n - j], -dst_inc[n - j], out dst[n - 1 - j], out dst_inc[n - 1 - j]);
                dst_inc[n - 1 - j] = -dst_inc[n - 1 - j];
            }
        }
        dst_cur = n - 1;
    }

    /// <summary>
    /// Every block between the head and the tail is taken, the next block is looked up and
    /// reserved, and the block tracking starts from the tail.
    /// </summary>
    private void occupy_track()
    {
        if (pathanalizer == null)
            return;
        if (!train_collided)
        {
            walk_span(cur, points_passed, points_passed_cur, length_for_span(), train_id, true);
        }
        block_point_to_check = cur;
        block_point_to_check_increment = increment;
        next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out _, out _);
        reserve_next_block();
        lastpoint = points_passed[sec_point];
        lastblock = points_block[lastpoint];
    }

    /// <summary>
    /// Gives back every block this train holds between its head and tail, and its reservation.
    /// </summary>
    private void release_track()
    {
        if (pathanalizer == null)
            return;
        dereserve_next_block();
        walk_span(cur, points_passed, points_passed_cur, length_for_span(), train_id, false);
    }

    private float length_for_span()
    {
        return calculate_train_length() + 2f;
    }

    /// <summary>
    /// Walks a ring of passed points back from the head for the given length and occupies or frees
    /// each block met on the way for the id.
    /// </summary>
    private void walk_span(int head_point, int[] ring, int ring_cur, float span, int id, bool occupy)
    {
        int last_block = -2;
        int k = ring_cur;
        float dist = 0;
        Vector3 last = points[head_point];
        span_point(head_point, id, occupy, ref last_block);
        for (int n = 0; n < ring.Length; n++)
        {
            int p = ring[k];
            dist += Vector3.Magnitude(points[p] - last);
            last = points[p];
            span_point(p, id, occupy, ref last_block);
            if (dist > span)
                break;
            k = k > 0 ? k - 1 : ring.Length - 1;
        }
    }

    private void span_point(int p, int id, bool occupy, ref int last_block)
    {
        int b = points_block[p];
        if (b == -1 || b == last_block)
            return;
        last_block = b;
        if (occupy)
            pathanalizer.occupy(p, id);
        else
            pathanalizer.deoccupy(p, id);
    }

    /// <summary>
    /// Newly crashed wagons leave the track: they keep their physics pose. The first crash brakes
    /// the whole train to a stop, switches the repair crane off, and marks the wreck.
    /// </summary>
    private void check_crash()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_collided[i] && !wagon_crash_handled[i])
            {
                wagon_crash_handled[i] = true;
                train_collided = true;
                if (wagon_tc[i] != null)
                    wagon_tc[i].collided = true;
                if (wagon_rb[i] != null)
                    wagon_rb[i].useGravity = true;
                if (!crash_processed)
                {
                    crash_processed = true;
                    collision_crash(i);
                }
            }
        }
        if (train_collided && !crash_processed)
        {
            crash_processed = true;
            collision_crash(0);
        }
    }

    private void collision_crash(int index)
    {
        crash_brake_force = brake_force;
        engine_force_mult = 0;
        dereserve_next_block();
        if (shock_coroutine_running)
        {
            StopCoroutine("shock_coroutine");
            end_shock();
        }
        if (repair_mode > 0.001f || turn_repair_mode_coroutine_running)
        {
            StopCoroutine("turn_repair_mode_coroutine");
            turn_repair_mode_coroutine_running = false;
            StartCoroutine("turn_repair_mode_coroutine", false);
        }
        if (CrashCollidersManager.CCM != null && wagon_tc[index] != null)
        {
            CrashCollidersManager.CCM.SetCollider(pos, train_id, wagon_tc[index]);
        }
        if (Crash_FX.FX != null)
        {
            Crash_FX.FX.set_to_gamobject(wagon[index].gameObject, wagon[index].position, 1f);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////REVERSE//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Turns the whole consist round so that the old tail becomes the head (DummyTrain.reverse).
    /// Refused while the train moves, after a crash and while the snowplough moves; controls
    /// compares reversed before and after.
    /// </summary>
    public void reverse()
    {
        if (pathanalizer == null || train_collided || speed > 0.01f || turn_snowplow_mode_coroutine_running)
        {
            return;
        }
        dereserve_next_block();
        place_wagons(false);

        int n = Real_wagon_count;
        for (int i = 0; i <= ((n - 1) >> 1); i++)
        {
            int j = n - 1 - i;
            Transform t = wagon[i]; wagon[i] = wagon[j]; wagon[j] = t;
            Rigidbody rb = wagon_rb[i]; wagon_rb[i] = wagon_rb[j]; wagon_rb[j] = rb;
            TrainCollisionMain tc = wagon_tc[i]; wagon_tc[i] = wagon_tc[j]; wagon_tc[j] = tc;
            GameObject go = wagon_parent[i]; wagon_parent[i] = wagon_parent[j]; wagon_parent[j] = go;
            bool c = wagon_collided[i]; wagon_collided[i] = wagon_collided[j]; wagon_collided[j] = c;
            c = wagon_crash_handled[i]; wagon_crash_handled[i] = wagon_crash_handled[j]; wagon_crash_handled[j] = c;
        }
        for (int i = 0; i < n; i++)
        {
            flip_wagon(i);
            register_wagon(i);
        }
        calculate_axis_distances();
        reversed = !reversed;
        station_side_cur = -station_side_cur;
        if (connect_status)
        {
            disconnect_index = n - disconnect_index;
        }
        index_for_target = n - 1 - index_for_target;

        int temp_point_cur = -1;
        int point_cur = points_passed_wagon_cur;
        lastpoint = cur;
        lastblock = points_block[cur];
        int temp_cur_next = points_passed[point_cur];
        int temp_increment_next = -points_passed_increment[point_cur];
        int[] temp_points_passed = new int[points_passed.Length];
        int[] temp_points_passed_increment = new int[points_passed.Length];
        // The old history from the tail up to the head is replayed in reverse; after it come new
        // points ahead of the old head, which lie behind the new tail.
        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            if (point_cur == points_passed_cur)
            {
                temp_point_cur = points_passed_cur;
            }
            if (temp_point_cur == -1)
            {
                point_cur = point_cur > points_passed_count ? 0 : point_cur + 1;
                temp_points_passed[i] = points_passed[point_cur];
                temp_points_passed_increment[i] = -points_passed_increment[point_cur];
            }
            else
            {
                temp_points_passed[i] = cur;
                temp_points_passed_increment[i] = -increment;
                pathanalizer.get_next_point(cur, increment, out cur, out increment);
            }
        }
        System.Array.Copy(temp_points_passed, points_passed, points_passed.Length);
        System.Array.Copy(temp_points_passed_increment, points_passed_increment, points_passed.Length);
        cur = temp_cur_next;
        increment = temp_increment_next;
        points_passed_cur = points_passed_count + 1;

        pos_temp = pos;
        pos = pos_for_reverse;
        pos_for_reverse = pos_temp;
        calc_speed = 0;
        speed = 0;
        semaphore_passed = false;
        place_wagons(false);
        occupy_track();
        lastpoint = points_passed[sec_point];
        lastblock = points_block[lastpoint];
        consist_changed();
        if (headlight_status)
        {
            TurnOnLights();
        }
    }

    /// <summary>
    /// Turns one wagon end for end in place: its sign flips, the overhangs swap, the model child
    /// turns 180° around the far axle and the box collider is mirrored.
    /// </summary>
    private void flip_wagon(int i)
    {
        TrainCollisionMain tc = wagon_tc[i];
        if (tc == null)
        {
            return;
        }
        tc.reversed_int = -tc.reversed_int;
        float temp_axis = tc.first_axis;
        tc.first_axis = tc.third_axis;
        tc.third_axis = temp_axis;
        if (wagon[i].childCount > 0)
        {
            Transform model = wagon[i].GetChild(0);
            if (model.localPosition.z != 0)
            {
                model.localRotation = Quaternion.Euler(0, 0, 0);
                model.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                model.localRotation = Quaternion.Euler(0, 180, 0);
                model.localPosition = new Vector3(0, 0, tc.second_axis);
            }
        }
        mirror_collider(i);
        if (wagon_collided[i])
        {
            wagon[i].position += wagon[i].forward * tc.second_axis;
            wagon[i].Rotate(0, 180, 0, Space.World);
        }
    }

    /// <summary>
    /// Flips a wagon with its bad colliders off during the change (DummyTrain.reverseByWagon).
    /// </summary>
    private void reverseByWagon(int i)
    {
        TrainCollisionMain tc = wagon_tc[i];
        bool has_bad = tc != null && tc.Bad_colliders != null && tc.Bad_colliders.Length != 0;
        if (has_bad)
        {
            for (int k = 0; k < tc.Bad_colliders.Length; k++)
                tc.Bad_colliders[k].enabled = false;
        }
        flip_wagon(i);
        if (has_bad)
        {
            for (int k = 0; k < tc.Bad_colliders.Length; k++)
                tc.Bad_colliders[k].enabled = true;
        }
    }

    /// <summary>
    /// The box collider is mirrored about the middle of the axle base.
    /// </summary>
    private void mirror_collider(int i)
    {
        BoxCollider box = wagon[i].GetComponent<BoxCollider>();
        if (box == null || wagon_tc[i] == null)
        {
            return;
        }
        Vector3 shift = Vector3.zero;
        shift.z = 2 * (wagon_tc[i].second_axis * 0.5f - box.center.z);
        box.center += shift;
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////COUPLING//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// True when a FreeTrain end touches the head or the tail and coupling is allowed now.
    /// </summary>
    public bool connect_possibility_check()
    {
        return find_train_to_connect(out FreeTrain ft, out bool at_head, out bool ft_head_touches);
    }

    /// <summary>
    /// Looks for an uncrashed, slow FreeTrain whose head or tail coupler is within connect_distance
    /// ahead of this train's head or tail (or up to connect_overlap inside it) on the same line.
    /// </summary>
    private bool find_train_to_connect(out FreeTrain found, out bool at_head, out bool ft_head_touches)
    {
        found = null;
        at_head = true;
        ft_head_touches = false;
        if (!enabled || pathanalizer == null || train_collided || !allow_connection || repair_mode > 0.999f || turn_snowplow_mode_coroutine_running)
        {
            return false;
        }
        if (speed > connect_speed_limit)
        {
            return false;
        }
        FreeTrain[] trains = Object.FindObjectsOfType<FreeTrain>();
        float best = float.MaxValue;
        Vector3 head_dir = wagon_pos[0] - wagon_pos_2[0];
        Vector3 tail_dir = wagon_pos_2[Real_wagon_count - 1] - wagon_pos[Real_wagon_count - 1];
        for (int i = 0; i < trains.Length; i++)
        {
            FreeTrain ft = trains[i];
            if (ft == null || !ft.enabled || ft == freetrainMirror || ft.train_collided || ft.Real_wagon_count <= 0)
                continue;
            if (ft.speed > connect_speed_limit)
                continue;
            if (Real_wagon_count + ft.Real_wagon_count > GetMaxWagonCount())
                continue;
            bool crashed = false;
            for (int k = 0; k < ft.Real_wagon_count; k++)
            {
                if (ft.wagon_tc[k] == null || ft.wagon_tc[k].collided)
                    crashed = true;
            }
            if (crashed)
                continue;
            check_end(ft, pos, head_dir, ft.pos, true, true, ref best, ref found, ref at_head, ref ft_head_touches);
            check_end(ft, pos, head_dir, ft.pos_for_reverse, true, false, ref best, ref found, ref at_head, ref ft_head_touches);
            check_end(ft, pos_for_reverse, tail_dir, ft.pos, false, true, ref best, ref found, ref at_head, ref ft_head_touches);
            check_end(ft, pos_for_reverse, tail_dir, ft.pos_for_reverse, false, false, ref best, ref found, ref at_head, ref ft_head_touches);
        }
        return found != null;
    }

    private void check_end(FreeTrain ft, Vector3 my_end, Vector3 my_dir, Vector3 ft_end, bool head, bool ft_head, ref float best, ref FreeTrain found, ref bool at_head, ref bool ft_head_touches)
    {
        if (my_dir.sqrMagnitude < 0.0001f)
            return;
        Vector3 dir = Vector3.Normalize(my_dir);
        Vector3 offset = ft_end - my_end;
        // The other end lies ahead of this end, or a little inside it (nothing stops a train
        // running into standing wagons), and on the same line.
        float along = Vector3.Dot(offset, dir);
        if (along > connect_distance || along < -connect_overlap)
            return;
        if ((offset - dir * along).sqrMagnitude > 2.25f)
            return;
        int k = ft_head ? 0 : ft.Real_wagon_count - 1;
        Vector3 ft_dir = ft.wagon_pos[k] - ft.wagon_pos_2[k];
        if (ft_dir.sqrMagnitude > 0.0001f && Mathf.Abs(Vector3.Dot(dir, Vector3.Normalize(ft_dir))) < 0.8f)
            return;
        float d = Mathf.Abs(along);
        if (d >= best)
            return;
        best = d;
        found = ft;
        at_head = head;
        ft_head_touches = ft_head;
    }

    /// <summary>
    /// Couples the touching FreeTrain. Its wagons join the consist in track order (turned round
    /// when they face the other way), the FreeTrain is switched off and its blocks become ours.
    /// Coupled at the head, the head moves to the far end of the new wagons.
    /// </summary>
    public bool connect()
    {
        if (!find_train_to_connect(out FreeTrain ft, out bool at_head, out bool ft_head_touches))
        {
            return false;
        }
        int n = ft.Real_wagon_count;
        int old_count = Real_wagon_count;
        ensure_capacity(old_count + n);

        release_track();
        release_freetrain_track(ft);

        // Wagons in new consist order, and whether each must be turned round.
        Transform[] incoming = new Transform[n];
        bool flip;
        if (at_head)
        {
            // The far end becomes the new head. If the other train's tail touches our head its
            // wagons keep their order and direction.
            flip = ft_head_touches;
            for (int k = 0; k < n; k++)
                incoming[k] = ft.wagon[flip ? n - 1 - k : k].transform;
            for (int i = old_count - 1; i >= 0; i--)
                move_slot(i, i + n);
            for (int k = 0; k < n; k++)
                set_wagon(k, incoming[k]);
        }
        else
        {
            flip = !ft_head_touches;
            for (int k = 0; k < n; k++)
                incoming[k] = ft.wagon[flip ? n - 1 - k : k].transform;
            for (int k = 0; k < n; k++)
                set_wagon(old_count + k, incoming[k]);
        }
        int first_new = at_head ? 0 : old_count;
        ft.enabled = false;
        Real_wagon_count = old_count + n;
        for (int k = first_new; k < first_new + n; k++)
        {
            wagon_collided[k] = false;
            wagon_crash_handled[k] = false;
            if (flip)
                reverseByWagon(k);
            if (wagon_tc[k] != null)
            {
                wagon_tc[k].collided = false;
                if (wagon_tc[k].someLightsAreExistOnWagon)
                    wagon_tc[k].TurnOffAllLights();
            }
            if (wagon_rb[k] != null)
            {
                wagon_rb[k].isKinematic = false;
                wagon_rb[k].useGravity = false;
            }
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            register_wagon(i);
        }
        calculate_axis_distances();

        if (at_head)
        {
            float advance = 0;
            for (int k = 0; k < n; k++)
            {
                advance += wagon_tc[k].first_axis + wagon_tc[k].second_axis + wagon_tc[k].third_axis + between_wagon_distance;
            }
            calc_speed = advance;
            pos = first_axis_pos();
            calc_speed = 0;
            disconnect_index = n;
            index_for_target = n - 1;
        }
        else
        {
            disconnect_index = old_count;
            index_for_target = old_count;
        }
        place_wagons(false);
        occupy_track();

        freetrain = ft;
        consist_changed();
        apply_lights();
        apply_inside_lights();
        if (ctrl != null)
        {
            ctrl.StartCoroutine("Animate_connect_status_lamp", 1f);
        }
        return true;
    }

    private void move_slot(int from, int to)
    {
        wagon[to] = wagon[from];
        wagon_rb[to] = wagon_rb[from];
        wagon_tc[to] = wagon_tc[from];
        wagon_parent[to] = wagon_parent[from];
        wagon_pos[to] = wagon_pos[from];
        wagon_pos_2[to] = wagon_pos_2[from];
        wagon_dir[to] = wagon_dir[from];
        wagon_collided[to] = wagon_collided[from];
        wagon_crash_handled[to] = wagon_crash_handled[from];
    }

    /// <summary>
    /// Frees the blocks a FreeTrain holds along its length, before its wagons change hands.
    /// </summary>
    private void release_freetrain_track(FreeTrain ft)
    {
        if (pathanalizer == null || ft.points_passed == null || ft.points_passed.Length == 0)
            return;
        float span = 2f;
        for (int k = 0; k < ft.Real_wagon_count; k++)
        {
            if (ft.wagon_tc[k] != null)
                span += ft.wagon_tc[k].first_axis + ft.wagon_tc[k].second_axis + ft.wagon_tc[k].third_axis + between_wagon_distance;
        }
        walk_span(ft.cur, ft.points_passed, ft.points_passed_cur, span, ft.train_id, false);
    }

    /// <summary>
    /// Called by controls when the clicked own wagon marks the uncoupling point: the coupler in
    /// front of that wagon. A point inside the locomotive's own wagons moves to their end.
    /// </summary>
    public void set_disconnect_index(int index)
    {
        if (!connect_status || Real_wagon_count < 2)
        {
            return;
        }
        index = Mathf.Clamp(index, 1, Real_wagon_count - 1);
        get_own_range(out int own_first, out int own_last);
        if (own_first >= 0 && index > own_first && index <= own_last)
        {
            index = own_first == 0 ? Mathf.Min(own_last + 1, Real_wagon_count - 1) : own_first;
        }
        disconnect_index = index;
    }

    private void get_own_range(out int own_first, out int own_last)
    {
        own_first = -1;
        own_last = -1;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (is_own(i))
            {
                if (own_first == -1)
                    own_first = i;
                own_last = i;
            }
        }
    }

    /// <summary>
    /// Uncouples at disconnect_index. The part without the locomotive's own wagons goes to a
    /// FreeTrain (its home train when it is idle and holds exactly those wagons, else an idle pool
    /// train) and keeps rolling at the train's speed; then controls.disconnect_success runs. It is
    /// started on controls, so it finishes even if this train is switched off meanwhile.
    /// </summary>
    public IEnumerator DisconnectCoroutine()
    {
        if (!can_disconnect())
        {
            yield break;
        }
        yield return disconnect_delay;
        if (!can_disconnect())
        {
            yield break;
        }
        int d = disconnect_index;
        get_own_range(out int own_first, out int own_last);
        bool cut_front;
        if (own_first >= 0 && d <= own_first)
            cut_front = true;
        else if (d > own_last)
            cut_front = false;
        else
            yield break;
        int from = cut_front ? 0 : d;
        int count = cut_front ? d : Real_wagon_count - d;
        if (count <= 0 || count >= Real_wagon_count)
        {
            yield break;
        }
        FreeTrain ft = choose_freetrain(from, count);
        if (ft == null)
        {
            yield break;
        }
        split(ft, cut_front, d);
        yield return null;
        if (ctrl != null)
        {
            if (!connect_status)
            {
                ctrl.StartCoroutine("Animate_connect_status_lamp", 0f);
            }
            ctrl.disconnect_success();
        }
    }

    private bool can_disconnect()
    {
        if (!enabled || pathanalizer == null || train_collided || !connect_status || Real_wagon_count < 2)
            return false;
        if (turn_snowplow_mode_coroutine_running || turn_repair_mode_coroutine_running)
            return false;
        if (ctrl != null && speed >= ctrl.decouple_speed_limit)
            return false;
        return disconnect_index >= 1 && disconnect_index <= Real_wagon_count - 1;
    }

    private FreeTrain choose_freetrain(int from, int count)
    {
        FreeTrain home = wagon_tc[from] != null ? wagon_tc[from].ft : null;
        if (home != null && !home.enabled && home.wagon != null && home.wagon.Length >= count)
        {
            bool all_home = true;
            for (int i = from; i < from + count; i++)
            {
                if (wagon_tc[i] == null || wagon_tc[i].ft != home)
                    all_home = false;
            }
            int home_count = 0;
            for (int i = 0; i < home.transform.childCount; i++)
            {
                if (home.transform.GetChild(i).GetComponent<TrainCollisionMain>() != null)
                    home_count++;
            }
            if (all_home && (home_count == 0 || home_count == count))
            {
                return home;
            }
        }
        if (ctrl == null || ctrl.freetrainpool == null)
        {
            return null;
        }
        for (int i = ctrl.freetrainpool.Length - 1; i >= 0; i--)
        {
            FreeTrain p = ctrl.freetrainpool[i];
            if (p != null && !p.enabled && p.wagon != null && p.wagon.Length >= count)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Splits the consist at the coupler in front of wagon d. The cut part is handed to ft with
    /// its own copy of the track state; this train keeps the rest, its head moving back to the
    /// coupler when the cut was in front.
    /// </summary>
    private void split(FreeTrain ft, bool cut_front, int d)
    {
        int n = Real_wagon_count;
        release_track();

        // Walk to the rear axle of wagon d-1, then to the coupler point (the new head or the new
        // tail of this train) and to the tail of the cut.
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        for (int i = 0; i < d; i++)
        {
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
        }
        Vector3 rear = axis_P;
        int walk_save = points_passed_wagon_cur;
        Vector3 front_tail = axis_pos(third_axis_of(d - 1), rear);
        points_passed_wagon_cur = walk_save;
        Vector3 coupler = axis_pos(third_axis_of(d - 1) + between_wagon_distance, rear);
        int coupler_ring = sec_point;

        if (cut_front)
        {
            hand_to_freetrain(ft, 0, d, pos, front_tail, cur, increment, points_passed, points_passed_increment, points_passed_cur, speed);
            rewind_head(coupler_ring, coupler);
            for (int i = d; i < n; i++)
                move_slot(i, i - d);
            Real_wagon_count = n - d;
            index_for_target = index_for_target >= d ? index_for_target - d : 0;
            disconnect_index = disconnect_index - d;
        }
        else
        {
            // The cut's track history is this train's history rewound to the coupler.
            int[] ring = (int[])points_passed.Clone();
            int[] ring_inc = (int[])points_passed_increment.Clone();
            int save_cur = cur, save_inc = increment, save_ring_cur = points_passed_cur;
            Vector3 save_pos = pos;
            rewind_head(coupler_ring, coupler);
            int cut_cur = cur, cut_inc = increment, cut_ring_cur = points_passed_cur;
            int[] cut_ring = (int[])points_passed.Clone();
            int[] cut_ring_inc = (int[])points_passed_increment.Clone();
            System.Array.Copy(ring, points_passed, ring.Length);
            System.Array.Copy(ring_inc, points_passed_increment, ring.Length);
            cur = save_cur; increment = save_inc; points_passed_cur = save_ring_cur; pos = save_pos;

            hand_to_freetrain(ft, d, n - d, coupler, pos_for_reverse, cut_cur, cut_inc, cut_ring, cut_ring_inc, cut_ring_cur, speed);
            Real_wagon_count = d;
            if (index_for_target >= d)
                index_for_target = 0;
        }
        calculate_axis_distances();
        place_wagons(false);
        occupy_track();
        consist_changed();
        apply_lights();
    }

    /// <summary>
    /// Gives count wagons from index from, with the given head, tail and track history, to a
    /// FreeTrain (as DummyTrain.convert_to_freetrain does), and starts it.
    /// </summary>
    private void hand_to_freetrain(FreeTrain ft, int from, int count, Vector3 head, Vector3 tail, int head_cur, int head_inc, int[] ring, int[] ring_inc, int ring_cur, float new_speed)
    {
        ft.speed = new_speed;
        ft.calc_speed = 0;
        ft.pos = head;
        ft.pos_for_reverse = tail;
        ft.cur = head_cur;
        ft.increment = head_inc;
        ft.Real_wagon_count = count;
        ft.train_collided = false;
        for (int j = 0; j < count; j++)
        {
            int i = from + j;
            TrainCollisionMain tc = wagon_tc[i];
            ft.wagon_tc[j] = tc;
            ft.wagon[j] = wagon_rb[i];
            ft.wagon_parent[j] = wagon_parent[i];
            ft.wagon_collided[j] = false;
            if (tc != null)
            {
                if (j == 0)
                    ft.first_axis_distance[j] = tc.first_axis;
                else
                    ft.first_axis_distance[j] = third_axis_of(i - 1) + tc.first_axis + between_wagon_distance;
                ft.second_axis_distance[j] = tc.second_axis;
                tc.ftcur = ft;
                tc.index = j;
                tc.collided = false;
                tc.set_collision_func_to_free_simple();
                if (tc.someLightsAreExistOnWagon)
                    tc.TurnOffAllLights();
                tc.EnableInsideLight(false);
            }
        }
        ft.last_axis_distance = third_axis_of(from + count - 1);
        // The free train keeps the ring length of the train that hands the wagons over.
        if (ft.points_passed == null || ft.points_passed.Length != ring.Length)
        {
            ft.points_passed = new int[ring.Length];
            ft.points_passed_increment = new int[ring.Length];
        }
        System.Array.Copy(ring, ft.points_passed, ring.Length);
        System.Array.Copy(ring_inc, ft.points_passed_increment, ring.Length);
        ft.points_passed_cur = ring_cur;
        ft.setpos();
        // The free train knows the station track it stands on, as a depot's repair needs.
        if (pathanalizer != null)
            pathanalizer.station_init(5, head_cur, head_inc, 1, out ft.station_number_cur, out ft.station_path_number_cur, out ft.station_type_cur, out ft.station_side_cur);
        ft.enabled = true;
        if (pathanalizer != null)
        {
            float span = 2f;
            for (int i = from; i < from + count; i++)
            {
                if (wagon_tc[i] != null)
                    span += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
            }
            walk_span(head_cur, ft.points_passed, ring_cur, span, ft.train_id, true);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////SWITCHING TRAINS//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// The player clicked a FreeTrain that contains another locomotive: that locomotive's MainTrain
    /// takes the whole FreeTrain and becomes the driven train, while this train's consist goes to
    /// this train's FreeTrain. check_name, when not empty, is the only locomotive allowed.
    /// </summary>
    public bool switch_train(FreeTrain ftcur, string check_name)
    {
        if (ftcur == null || !ftcur.enabled || ftcur.train_collided || train_collided || pathanalizer == null)
        {
            return false;
        }
        MainTrain target = null;
        for (int i = 0; i < ftcur.Real_wagon_count; i++)
        {
            if (ftcur.wagon_tc[i] != null && ftcur.wagon_tc[i].mt_this_train != null && ftcur.wagon_tc[i].mt_this_train != this)
            {
                target = ftcur.wagon_tc[i].mt_this_train;
                break;
            }
        }
        if (!switch_allowed(target, check_name))
        {
            return false;
        }
        if (freetrainMirror == null || freetrainMirror.enabled)
        {
            return false;
        }
        hand_consist_to_mirror();
        target.take_consist_from_freetrain(ftcur);
        return true;
    }

    /// <summary>
    /// Long press on a wagon of the own consist: when it belongs to another locomotive, that
    /// locomotive takes the consist as it is and becomes the driven train.
    /// </summary>
    public bool switch_train_inside_train(int wagon_index, string check_name)
    {
        if (wagon_index < 0 || wagon_index >= Real_wagon_count || wagon_tc[wagon_index] == null || train_collided || pathanalizer == null)
        {
            return false;
        }
        MainTrain target = wagon_tc[wagon_index].mt_this_train;
        if (target == this || !switch_allowed(target, check_name))
        {
            return false;
        }
        release_track();
        target.take_consist_from_main(this);
        reset_consist_to_own(false);
        connect_status = false;
        all_power_status = false;
        engine_force_ext = 0;
        enabled = false;
        return true;
    }

    private bool switch_allowed(MainTrain target, string check_name)
    {
        if (target == null || target.enabled)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(check_name) && target.name != check_name)
        {
            return false;
        }
        if (string.IsNullOrEmpty(check_name) && ctrl != null && target.mission_to_unlock > 0 && ctrl.mission_complete_value < target.mission_to_unlock)
        {
            ctrl.switch_train_fail_window(target.mission_to_unlock);
            return false;
        }
        target.init_references();
        return true;
    }

    /// <summary>
    /// The whole consist goes on as this locomotive's FreeTrain; this train stops being driven.
    /// </summary>
    private void hand_consist_to_mirror()
    {
        place_wagons(false);
        release_track();
        if (doors_status || doors_moving)
        {
            StopCoroutine("door_coroutine");
            close_doors_now();
        }
        hand_to_freetrain(freetrainMirror, 0, Real_wagon_count, pos, pos_for_reverse, cur, increment, points_passed, points_passed_increment, points_passed_cur, speed);
        reset_consist_to_own(false);
        connect_status = false;
        all_power_status = false;
        engine_force_ext = 0;
        engine_force_mult = 0;
        brake_force_mult = 0;
        speed = 0;
        calc_speed = 0;
        enabled = false;
    }

    /// <summary>
    /// Takes over every wagon of a FreeTrain with its track state and becomes the driven train.
    /// </summary>
    private void take_consist_from_freetrain(FreeTrain ft)
    {
        init_references();
        int n = ft.Real_wagon_count;
        ensure_capacity(n);
        release_freetrain_track(ft);
        ensure_ring(ft.points_passed.Length);
        copy_ring(ft.points_passed, ft.points_passed_increment, ft.points_passed_cur, points_passed, points_passed_increment, out points_passed_cur);
        cur = ft.cur;
        increment = ft.increment;
        pos = ft.pos;
        pos_for_reverse = ft.pos_for_reverse;
        speed = ft.speed;
        station_number_cur = -1;
        disconnect_index = 0;
        index_for_target = -1;
        Real_wagon_count = n;
        for (int i = 0; i < n; i++)
        {
            set_wagon(i, ft.wagon[i].transform);
            wagon_collided[i] = false;
            wagon_crash_handled[i] = false;
        }
        ft.enabled = false;
        finish_take_over();
    }

    /// <summary>
    /// Takes over another MainTrain's consist as it is.
    /// </summary>
    private void take_consist_from_main(MainTrain src)
    {
        init_references();
        int n = src.Real_wagon_count;
        ensure_capacity(n);
        ensure_ring(src.points_passed.Length);
        copy_ring(src.points_passed, src.points_passed_increment, src.points_passed_cur, points_passed, points_passed_increment, out points_passed_cur);
        cur = src.cur;
        increment = src.increment;
        pos = src.pos;
        pos_for_reverse = src.pos_for_reverse;
        speed = src.speed;
        Real_wagon_count = n;
        for (int i = 0; i < n; i++)
        {
            set_wagon(i, src.wagon[i]);
            wagon_collided[i] = src.wagon_collided[i];
            wagon_crash_handled[i] = src.wagon_crash_handled[i];
        }
        disconnect_index = src.disconnect_index;
        index_for_target = src.index_for_target;
        station_number_cur = src.station_number_cur;
        station_path_number_cur = src.station_path_number_cur;
        station_type_cur = src.station_type_cur;
        station_side_cur = src.station_side_cur;
        headlight_status = src.headlight_status;
        insidelight_status = src.insidelight_status;
        all_power_status = src.all_power_status;
        freetrain = src.freetrain;
        finish_take_over();
    }

    private void finish_take_over()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            register_wagon(i);
            if (index_for_target == -1 && !is_own(i))
                index_for_target = i;
        }
        calculate_axis_distances();
        // The lead own wagon tells which way this locomotive faces now.
        reversed = false;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (is_own(i) && wagon_tc[i] != null)
            {
                reversed = wagon_tc[i].reversed_int < 0;
                break;
            }
        }
        train_collided = false;
        crash_processed = false;
        crash_brake_force = 0;
        engine_force_mult = 0;
        brake_force_mult = 0;
        engine_force_ext = 0;
        calc_speed = 0;
        semaphore_passed = false;
        driving_since_awake = true;
        enabled = true;
        place_wagons(false);
        electric_power_mult = pathanalizer.get_current_point_electricity(cur);
        power_mult = electric_power_mult;
        if (station_number_cur == -1)
        {
            find_station_behind();
        }
        occupy_track();
        consist_changed();
        apply_lights();
        apply_inside_lights();
        SmokeEnableDisable(true);
        if (ctrl != null)
        {
            ctrl.StartCoroutine("Animate_connect_status_lamp", connect_status ? 1f : 0f);
        }
    }

    private void ensure_ring(int length)
    {
        if (points_passed.Length != length)
        {
            points_passed = new int[length];
            points_passed_increment = new int[length];
            points_passed_count = length - 2;
        }
    }

    /// <summary>
    /// Shows the shock state of this train on the speed bar after it became the driven train.
    /// </summary>
    public void set_shock_after_switch()
    {
        if (ctrl == null)
            return;
        if (shock_coroutine_running && shock_duration > 0)
            ctrl.set_shock_info(Mathf.Clamp01(shock_time / shock_duration));
        else
            ctrl.set_shock_info(0);
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////DOORS//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Finds the doors of the own wagons, parent/doors/dver001..dver008, as DummyTrain.Awake
    /// does: the first half of a wagon's doors is on one side, the rest on the other.
    /// </summary>
    private void init_doors()
    {
        List<Transform> trans = new List<Transform>();
        List<TrainCollisionMain> tcs = new List<TrainCollisionMain>();
        List<int> sides = new List<int>();
        List<float> mults = new List<float>();
        List<Vector3> ends = new List<Vector3>();
        for (int c1 = 0; c1 < own_wagon_count; c1++)
        {
            Transform model = own_wagon[c1].Find("parent");
            if (model == null)
                continue;
            Transform doors = model.Find("doors");
            if (doors == null)
                continue;
            int doors_count_real = 0;
            for (int i = 1; i <= 8; i++)
            {
                if (doors.Find("dver00" + i.ToString()) != null)
                    doors_count_real++;
            }
            TrainCollisionMain tc = own_wagon[c1].GetComponent<TrainCollisionMain>();
            float ampl_mult = tc != null ? tc.door_open_ampl_mult : 1f;
            for (int i = 1; i <= doors_count_real; i++)
            {
                Transform dver = doors.Find("dver00" + i.ToString());
                if (dver == null)
                    continue;
                int side = 1;
                float side_mult = trans.Count % 2 == 0 ? 1 : -1;
                if (i > doors_count_real / 2)
                {
                    side = -1;
                    side_mult = -side_mult;
                }
                if (doors_side_invert)
                {
                    side = -side;
                    side_mult = -side_mult;
                }
                trans.Add(dver);
                tcs.Add(tc);
                sides.Add(side);
                mults.Add(-side_mult * side);
                ends.Add(dver.localPosition + new Vector3(0, 0, door_open_ampl * side_mult * ampl_mult));
            }
        }
        doors_trans = trans.ToArray();
        doors_wagon = tcs.ToArray();
        doors_side = sides.ToArray();
        door_mult = mults.ToArray();
        door_end_pos = ends.ToArray();
        door_start_pos = new Vector3[doors_trans.Length];
        door_start_rot = new Quaternion[doors_trans.Length];
        for (int i = 0; i < doors_trans.Length; i++)
        {
            door_start_pos[i] = doors_trans[i].localPosition;
            door_start_rot[i] = doors_trans[i].localRotation;
        }
    }

    /// <summary>
    /// The door button: closed doors open only at a standstill, open doors close. Opening starts
    /// the boarding progress and the moving-with-open-doors check of controls.
    /// </summary>
    public void open_door()
    {
        if (!allow_door_open || train_collided || doors_moving)
        {
            return;
        }
        if (!doors_status)
        {
            if (speed > 0.01f)
            {
                return;
            }
            StartCoroutine("door_coroutine", true);
        }
        else
        {
            StartCoroutine("door_coroutine", false);
        }
    }

    private IEnumerator door_coroutine(bool open)
    {
        doors_moving = true;
        if (open)
        {
            doors_status = true;
            play_sound_at_middle(audiomanager != null ? audiomanager.door_open : 0);
            if (ctrl != null)
            {
                ctrl.StopCoroutine("Check_Open_Door_Pereodicaly");
                ctrl.StartCoroutine("Check_Open_Door_Pereodicaly");
                ctrl.StopCoroutine("Passenger_Load_Progress");
                ctrl.StartCoroutine("Passenger_Load_Progress");
            }
            while (door_anim < 1f)
            {
                door_anim = Mathf.Min(1f, door_anim + Time.deltaTime);
                door_animation();
                yield return null;
            }
        }
        else
        {
            doors_status = false;
            play_sound_at_middle(audiomanager != null ? audiomanager.door_close : 0);
            while (door_anim > 0f)
            {
                door_anim = Mathf.Max(0f, door_anim - Time.deltaTime);
                door_animation();
                yield return null;
            }
            reset_doors();
        }
        doors_moving = false;
    }

    private void close_doors_now()
    {
        doors_status = false;
        doors_moving = false;
        door_anim = 0;
        reset_doors();
    }

    /// <summary>
    /// Only the doors on the platform side move (all doors away from a station). Type 0 slides,
    /// type 1 swings, type 2 steps out and then slides.
    /// </summary>
    private void door_animation()
    {
        for (int i = 0; i < doors_trans.Length; i++)
        {
            int reversed_int = doors_wagon[i] != null ? doors_wagon[i].reversed_int : 1;
            if (station_side_cur != 0 && doors_side[i] * reversed_int != station_side_cur)
            {
                continue;
            }
            switch (door_open_type)
            {
                case 1:
                    doors_trans[i].localRotation = door_start_rot[i] * Quaternion.Euler(0, 75f * door_mult[i] * door_anim, 0);
                    break;
                case 2:
                    Vector3 first_shift = new Vector3(-0.1f * doors_side[i], 0, 0);
                    float first_anim = Mathf.InverseLerp(0, 0.33f, door_anim);
                    float second_anim = Mathf.InverseLerp(0.33f, 1, door_anim);
                    doors_trans[i].localPosition = Vector3.Lerp(Vector3.zero, first_shift, first_anim) + Vector3.Lerp(door_start_pos[i], door_end_pos[i], second_anim);
                    break;
                default:
                    doors_trans[i].localPosition = Vector3.Lerp(door_start_pos[i], door_end_pos[i], door_anim);
                    break;
            }
        }
    }

    private void reset_doors()
    {
        if (doors_trans == null)
            return;
        for (int i = 0; i < doors_trans.Length; i++)
        {
            doors_trans[i].localPosition = door_start_pos[i];
            doors_trans[i].localRotation = door_start_rot[i];
        }
    }

    private void play_sound_at_middle(int id)
    {
        if (audiomanager == null || Real_wagon_count == 0)
            return;
        audiomanager.Play_Positional_Sound(id, wagon_pos[Real_wagon_count >> 1], audiomanager.max_main_sound_distance);
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////LIGHTS//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Head lights on the first wagon, red lights on the last one, the others dark. It can be
    /// called again after every change of the consist.
    /// </summary>
    public void TurnOnLights()
    {
        headlight_status = true;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] == null || !wagon_tc[i].someLightsAreExistOnWagon)
                continue;
            if (i == 0)
                wagon_tc[i].TurnOnLights();
            else
                wagon_tc[i].TurnOffAllLights();
        }
        if (Real_wagon_count > 0 && wagon_tc[Real_wagon_count - 1] != null && wagon_tc[Real_wagon_count - 1].someLightsAreExistOnWagon)
        {
            wagon_tc[Real_wagon_count - 1].TurnOnLightsRed();
        }
    }

    public void TurnOffLights()
    {
        headlight_status = false;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null && wagon_tc[i].someLightsAreExistOnWagon)
                wagon_tc[i].TurnOffAllLights();
        }
    }

    private void apply_lights()
    {
        if (headlight_status)
            TurnOnLights();
        else
            TurnOffLights();
    }

    /// <summary>
    /// The inside light button: toggles the light in the passenger wagons.
    /// </summary>
    public void TurnOnOffInsideLights()
    {
        insidelight_status = !insidelight_status;
        apply_inside_lights();
    }

    private void apply_inside_lights()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] == null)
                continue;
            if (wagon_tc[i].with_doors_for_dummy || (is_own(i) && allow_door_open))
                wagon_tc[i].EnableInsideLight(insidelight_status);
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////ALL-POWER//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Electricity at the head of the driven train, passed to the coupled locomotives.
    /// </summary>
    public float GetElectricPowerMult()
    {
        return power_mult;
    }

    /// <summary>
    /// Called every physics step on a locomotive coupled into the driven train while all-power is
    /// on: its traction for the driver's throttle, none above its own top speed, with a broken
    /// engine, without electricity (electric) or without fuel (diesel, which burns fuel here).
    /// </summary>
    public float Force_Calculate_Ext(float speed, float engine_force_mult, float elPowerMult)
    {
        if (train_collided || speed >= max_speed || engine_force_cur < 0.01f)
        {
            return 0f;
        }
        float throttle = Mathf.Clamp01(engine_force_mult);
        if (is_electric)
        {
            return engine_force_cur * throttle * elPowerMult;
        }
        if (fuel <= 0)
        {
            return 0f;
        }
        fuel -= fuel_consumption * throttle * Time.fixedDeltaTime;
        if (fuel < 0)
            fuel = 0;
        return engine_force_cur * throttle;
    }

    /// <summary>
    /// A coupled locomotive is about to push under all-power: its own controls are let go and a
    /// healthy engine gives its full force.
    /// </summary>
    public void SetParamsForExternalPower()
    {
        engine_force_mult = 0;
        brake_force_mult = 0;
        engine_force_ext = 0;
        if (!need_to_station)
        {
            engine_force_cur = engine_force;
        }
        SmokeEnableDisable(true);
    }

    /// <summary>
    /// Switches the exhaust smoke of this locomotive on or off.
    /// </summary>
    public void SmokeEnableDisable(bool enable)
    {
        Smoke_Diesel[] smoke = GetComponentsInChildren<Smoke_Diesel>(true);
        for (int i = 0; i < smoke.Length; i++)
        {
            smoke[i].enabled = enable && !is_electric;
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////BREAKDOWNS AND REPAIR//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Engine failure: no traction until the train is repaired at a depot (station type 3). The
    /// locomotive gets a repair marker and the breakdown sound plays.
    /// </summary>
    public void BrakedownTrain()
    {
        engine_force_cur = 0;
        need_to_station = true;
        int marked = -1;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (is_own(i) && wagon_tc[i] != null)
            {
                wagon_tc[i].need_to_station = true;
                if (marked == -1)
                    marked = i;
            }
        }
        if (marked == -1)
            marked = 0;
        set_marker(marked);
        if (audiomanager != null && wagon_tc[marked] != null)
        {
            audiomanager.Play_Positional_Sound_Parented(audiomanager.brakedown, wagon_tc[marked].gameObject, audiomanager.max_main_sound_distance, Random.Range(0.45f, 0.6f));
        }
    }

    /// <summary>
    /// Wheel failure on one wagon of the consist, found again with GetBrokenWheelsWagon.
    /// </summary>
    public void BrakedownTrainWheels()
    {
        if (Real_wagon_count == 0)
            return;
        int start = Random.Range(0, Real_wagon_count);
        int index = -1;
        for (int k = 0; k < Real_wagon_count; k++)
        {
            int i = (start + k) % Real_wagon_count;
            if (wagon_tc[i] != null && !wagon_collided[i])
            {
                index = i;
                break;
            }
        }
        if (index == -1)
            return;
        wagon_tc[index].has_broken_wheels = true;
        contains_broken_wheels_wagon = true;
        set_marker(index);
        if (audiomanager != null)
        {
            audiomanager.Play_Positional_Sound_Parented_by_Type(audiomanager.wheels_break, wagon_tc[index].gameObject, 600f);
        }
    }

    public int GetBrokenWheelsWagon()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null && wagon_tc[i].has_broken_wheels)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Puts a free repair marker 9 above the middle of the wagon, as DummyTrain does.
    /// </summary>
    private void set_marker(int index)
    {
        if (ctrl == null || ctrl.ukazatel_pool == null || wagon_tc[index] == null)
            return;
        for (int j = 0; j < ctrl.ukazatel_pool.Length; j++)
        {
            if (ctrl.ukazatel_pool[j] != null && ctrl.ukazatel_pool[j].gameObject.activeSelf && ctrl.ukazatel_pool[j].tc == wagon_tc[index])
                return;
        }
        for (int j = 0; j < ctrl.ukazatel_pool.Length; j++)
        {
            if (ctrl.ukazatel_pool[j] != null && !ctrl.ukazatel_pool[j].gameObject.activeSelf)
            {
                Vector3 shift_pos = Vector3.zero;
                shift_pos.z = wagon_tc[index].second_axis * 0.5f;
                shift_pos.y = 9;
                ctrl.ukazatel_pool[j].tc = wagon_tc[index];
                ctrl.ukazatel_pool[j].gameObject.SetActive(true);
                ctrl.ukazatel_pool[j].transform.position = wagon_tc[index].transform.TransformPoint(shift_pos);
                ctrl.ukazatel_pool[j].transform.parent = wagon_tc[index].transform;
                return;
            }
        }
    }

    private void clear_markers()
    {
        if (ctrl == null || ctrl.ukazatel_pool == null)
            return;
        for (int j = 0; j < ctrl.ukazatel_pool.Length; j++)
        {
            if (ctrl.ukazatel_pool[j] == null || !ctrl.ukazatel_pool[j].gameObject.activeSelf)
                continue;
            for (int i = 0; i < Real_wagon_count; i++)
            {
                if (ctrl.ukazatel_pool[j].tc == wagon_tc[i])
                {
                    ctrl.ukazatel_pool[j].gameObject.SetActive(false);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Depot repair, started by controls while the train stands on a type-3 station: the repair
    /// bar fills over repair_time, and moving off cancels it. Then the engine and wheels are whole
    /// again and controls scores the repair.
    /// </summary>
    public void repair_train_functionality()
    {
        if (!repair_train_functionality_running)
        {
            StartCoroutine("repair_train_functionality_coroutine");
        }
    }

    private IEnumerator repair_train_functionality_coroutine()
    {
        repair_train_functionality_running = true;
        float progress = 0;
        if (ctrl != null)
            ctrl.repair_slider_control(0, true);
        while (progress < 1f)
        {
            if (speed > 0.1f || train_collided)
            {
                if (ctrl != null)
                    ctrl.repair_slider_control(0, false);
                repair_train_functionality_running = false;
                yield break;
            }
            progress += Time.deltaTime / Mathf.Max(0.1f, repair_time);
            if (ctrl != null)
                ctrl.repair_slider_control(Mathf.Min(progress, 1f), true);
            yield return null;
        }
        bool engine_repaired = need_to_station;
        bool wheels_repaired = contains_broken_wheels_wagon;
        need_to_station = false;
        engine_force_cur = engine_force;
        resource = 1f;
        clear_markers();
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i] != null)
            {
                wagon_tc[i].need_to_station = false;
                wagon_tc[i].has_broken_wheels = false;
            }
        }
        contains_broken_wheels_wagon = false;
        if (audiomanager != null)
            audiomanager.Play_Positional_Sound(audiomanager.repair, averagePos, audiomanager.max_main_sound_distance, 0.6f);
        if (ctrl != null)
        {
            ctrl.repair_slider_control(0, false);
            if (engine_repaired || !wheels_repaired)
                ctrl.RepairComplete(true);
            if (wheels_repaired)
                ctrl.WheelRepairComplete();
        }
        repair_train_functionality_running = false;
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////REPAIR MODE (CRANE) AND SNOWPLOUGH//////////
    ///////////////////////////////////////////////////////////////////////////

    private bool wagon_is_repair(int i)
    {
        if (wagon_tc[i].mt_this_train != null && wagon_tc[i].mt_this_train.scene_repair_wagon)
            return true;
        return find_part(wagon[i], "crane") != null;
    }

    private bool wagon_is_snowplow(int i)
    {
        if (wagon_tc[i].mt_this_train != null && wagon_tc[i].mt_this_train.scene_snowplow_wagon)
            return true;
        return find_part(wagon[i], "Plug") != null;
    }

    private static Transform find_part(Transform t, string part)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (c.name.Contains(part))
                return c;
            Transform r = find_part(c, part);
            if (r != null)
                return r;
        }
        return null;
    }

    /// <summary>
    /// The crane button at a standstill: repair mode goes on or off over two seconds.
    /// </summary>
    public void turn_repair_mode()
    {
        if (turn_repair_mode_coroutine_running || !contains_repair_wagon)
        {
            return;
        }
        StartCoroutine("turn_repair_mode_coroutine", repair_mode < 0.5f);
    }

    private IEnumerator turn_repair_mode_coroutine(bool on)
    {
        turn_repair_mode_coroutine_running = true;
        turn_repair_mode_is_going_to_be_on = on;
        float target = on ? 1f : 0f;
        while (repair_mode != target)
        {
            repair_mode = Mathf.MoveTowards(repair_mode, target, Time.deltaTime * 0.5f);
            set_repair_parts(repair_mode);
            yield return null;
        }
        turn_repair_mode_coroutine_running = false;
    }

    /// <summary>
    /// The crane of every repair wagon in the consist turns out to the side with repair_mode.
    /// </summary>
    private void set_repair_parts(float value)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            Transform crane = find_part(wagon[i], "crane");
            if (crane == null)
                continue;
            if (!part_start_rot.ContainsKey(crane))
                part_start_rot.Add(crane, crane.localRotation);
            crane.localRotation = part_start_rot[crane] * Quaternion.Euler(0, 90f * value, 0);
        }
    }

    /// <summary>
    /// The snowplough button: a tap (mode 0) lowers or raises the whole plough, the wings and then
    /// the lower blade (the reverse order going up); a hold (mode 1) on a lowered plough moves only
    /// the lower blade. status 1 is a new press; a saved step (±(11..12), +100 for the blade
    /// only) resumes a loaded game. Started on controls.
    /// </summary>
    public IEnumerator turn_snowplow_mode_coroutine(int mode, int status)
    {
        if (turn_snowplow_mode_coroutine_running || !contains_snowplow_wagon)
        {
            yield break;
        }
        turn_snowplow_mode_coroutine_running = true;
        int direction;
        int step;
        bool blade_only;
        if (Mathf.Abs(status) > 10)
        {
            direction = status > 0 ? 1 : -1;
            blade_only = Mathf.Abs(status) >= 100;
            step = Mathf.Abs(status) % 100 - 10;
        }
        else if (mode == 1 && snowplow_plug > 0.5f)
        {
            blade_only = true;
            step = 2;
            direction = snowplow_plug_niz < 0.5f ? 1 : -1;
        }
        else
        {
            blade_only = false;
            step = 1;
            direction = snowplow_plug < 0.5f ? 1 : -1;
        }
        float target = direction > 0 ? 1f : 0f;
        for (; step <= 2; step++)
        {
            snowplow_status = direction * (step + 10 + (blade_only ? 100 : 0));
            bool wings = !blade_only && ((direction > 0) == (step == 1));
            while (true)
            {
                if (wings)
                {
                    snowplow_plug = Mathf.MoveTowards(snowplow_plug, target, Time.deltaTime);
                    if (snowplow_plug == target)
                        break;
                }
                else
                {
                    snowplow_plug_niz = Mathf.MoveTowards(snowplow_plug_niz, target, Time.deltaTime);
                    if (snowplow_plug_niz == target)
                        break;
                }
                snowplow_mode = snowplow_plug;
                set_snowplow_parts(snowplow_plug, snowplow_plug_niz);
                yield return null;
            }
            if (blade_only)
                break;
        }
        snowplow_mode = snowplow_plug;
        set_snowplow_parts(snowplow_plug, snowplow_plug_niz);
        snowplow_status = 0;
        turn_snowplow_mode_coroutine_running = false;
    }

    private void set_snowplow_parts(float plug, float plug_niz)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            for (int c = 0; c < 2; c++)
            {
                Transform part = find_part(wagon[i], c == 0 ? "PlugNiz" : "Plug");
                if (part == null || (c == 1 && part.name.Contains("PlugNiz")))
                    continue;
                if (!part_start_pos.ContainsKey(part))
                {
                    part_start_pos.Add(part, part.localPosition);
                    part_start_rot.Add(part, part.localRotation);
                }
                if (c == 0)
                    part.localPosition = part_start_pos[part] + new Vector3(0, -0.3f * plug_niz, 0);
                else
                    part.localRotation = part_start_rot[part] * Quaternion.Euler(-30f * (1f - plug), 0, 0);
            }
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////ELECTRIC SHOCK//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// An electric hazard touched a wagon: -1 (red) slows the train, +1 (blue) speeds it up for
    /// shock_speed_duration; the speed bar shows the rest of the shock. A locomotive coupled into
    /// the driven train passes the shock on to it.
    /// </summary>
    public void start_train_shock(int type)
    {
        if (!enabled)
        {
            if (ctrl != null && ctrl.train != null && ctrl.train != this && ctrl.train.enabled)
            {
                for (int i = 0; i < own_wagon_count; i++)
                {
                    TrainCollisionMain tc = own_wagon[i].GetComponent<TrainCollisionMain>();
                    if (tc != null && tc.collision_type == 0 && tc.mtcur == ctrl.train)
                    {
                        ctrl.train.start_train_shock(type);
                        return;
                    }
                }
            }
            return;
        }
        if (type == 0 || train_collided)
        {
            return;
        }
        StopCoroutine("shock_coroutine");
        shock_type_last = shock_type;
        shock_type = type > 0 ? 1 : -1;
        shock_time = shock_duration;
        shock_speed_time = shock_speed_duration;
        StartCoroutine("shock_coroutine");
    }

    private IEnumerator shock_coroutine()
    {
        shock_coroutine_running = true;
        while (shock_time > 0)
        {
            if (train_collided)
                break;
            shock_time -= Time.deltaTime;
            shock_speed_time = Mathf.Max(0, shock_speed_time - Time.deltaTime);
            if (ctrl != null && ctrl.train == this && shock_duration > 0)
                ctrl.set_shock_info(Mathf.Clamp01(shock_time / shock_duration));
            yield return null;
        }
        end_shock();
    }

    private void end_shock()
    {
        shock_type_last = shock_type;
        shock_type = 0;
        shock_time = 0;
        shock_speed_time = 0;
        shock_coroutine_running = false;
        if (ctrl != null && ctrl.train == this)
            ctrl.set_shock_info(0);
    }

    ///////////////////////////////////////////////////////////////////////////
    //////////SAVE AND LOAD//////////
    ///////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Each name is written once per save, so the first writer wins. The consist is stored by
    /// wagon ids so that it can be rebuilt from controls' wagon lookup.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        if (data.MainTrains.ContainsKey(name))
        {
            return;
        }
        MainTrainData s = new MainTrainData();
        s.enabled = enabled;
        s.train_id = train_id;
        s.contains_repair_wagon = contains_repair_wagon;
        s.repair_mode = repair_mode;
        s.train_need_to_station = need_to_station;
        s.contains_snowplow_wagon = contains_snowplow_wagon;
        s.contains_broken_wheels_wagon = contains_broken_wheels_wagon;
        s.snowplow_mode = snowplow_mode;
        s.Real_wagon_count = Real_wagon_count;
        s.disconnect_index = disconnect_index;
        s.index_for_target = index_for_target;
        s.fuel = fuel;
        s.resource = resource;
        s.freetrain_start_index = freetrain_start_index;
        s.freetrain_distance = freetrain_distance;
        s.freetrain_distance_to_set = freetrain_distance_to_set;
        s.connect_status = connect_status;
        s.headlight_status = headlight_status;
        s.insidelight_status = insidelight_status;
        s.all_power_status = all_power_status;
        s.pos = pos;
        s.pos_for_reverse = pos_for_reverse;
        s.reversed = reversed;
        s.reversed_int = reversed ? -1 : 1;
        s.train_collided = train_collided;
        s.speed = speed;
        s.speed_sign = speed_sign;
        s.engine_force_cur = engine_force_cur;
        s.crash_brake_force = crash_brake_force;
        s.increment = increment;
        s.station_side_cur = station_side_cur;
        s.station_number_cur = station_number_cur;
        s.station_path_number_cur = station_path_number_cur;
        s.station_type_cur = station_type_cur;
        s.station_number_last = station_number_last;
        s.cur = cur;
        s.start_cur = start_cur;
        s.start_points = start_points;
        s.start_increment = start_increment;
        s.points_passed = (int[])points_passed.Clone();
        s.points_passed_increment = (int[])points_passed_increment.Clone();
        s.points_passed_cur = points_passed_cur;
        s.lastblock = lastblock;
        s.lastpoint = lastpoint;
        s.block_point_to_check = block_point_to_check;
        s.block_point_to_check_increment = block_point_to_check_increment;
        s.reserved = reserved;
        s.last_reserved_next_block_point = last_reserved_next_block_point;
        s.next_block_point = next_block_point;
        s.shock_coroutine_running = shock_coroutine_running;
        s.shock_type = shock_type;
        s.shock_type_last = shock_type_last;
        s.shock_time = shock_time;
        s.shock_speed_time = shock_speed_time;
        s.allow_door_open = allow_door_open;
        s.doors_status = doors_status;
        s.doors_moving = doors_moving;
        s.door_anim = door_anim;
        s.freetrain_move_to_right_distance_running = freetrain_move_to_right_distance_running;
        s.turn_repair_mode_coroutine_running = turn_repair_mode_coroutine_running;
        s.turn_repair_mode_is_going_to_be_on = turn_repair_mode_is_going_to_be_on;
        s.repair_train_functionality_running = repair_train_functionality_running;
        s.turn_snowplow_mode_coroutine_running = turn_snowplow_mode_coroutine_running;
        s.turn_snowplow_mode_coroutine_Plug = snowplow_plug;
        s.turn_snowplow_mode_coroutine_PlugNiz = snowplow_plug_niz;
        s.turn_snowplow_mode_coroutine_status = snowplow_status;

        int n = Real_wagon_count;
        s.wagon_collided = new bool[n];
        s.trainIsControlling = new bool[n];
        s.collision_type = new byte[n];
        s.wagonGameObjectActive = new bool[n];
        s.wagonRBPosition = new Vector3[n];
        s.wagonRBRotation = new Quaternion[n];
        s.wagonRBVelocity = new Vector3[n];
        s.wagonRBAngularVelocity = new Vector3[n];
        s.wagon_id = new int[n];
        s.userType = new byte[n];
        s.need_to_station = new bool[n];
        s.has_broken_wheels = new bool[n];
        s.wagon_reversed_int = new int[n];
        s.wagon_door_anim = new List<float>();
        s.wagon_animationTime_1 = new List<float>();
        s.wagon_animationTime_2 = new List<float>();
        s.wagon_repair_mode = new List<float>();
        s.wagon_repair_mode_sign = new List<float>();
        s.wagon_snowplow_mode = new List<float>();
        s.wagon_snowplow_animation = new List<float>();
        for (int i = 0; i < n; i++)
        {
            TrainCollisionMain tc = wagon_tc[i];
            s.wagon_collided[i] = wagon_collided[i];
            s.wagonGameObjectActive[i] = wagon[i].gameObject.activeSelf;
            if (tc != null)
            {
                s.trainIsControlling[i] = enabled && tc.collision_type == 0 && tc.mtcur == this;
                s.collision_type[i] = tc.collision_type;
                s.wagon_id[i] = tc.wagon_id;
                s.userType[i] = tc.userType;
                s.need_to_station[i] = tc.need_to_station;
                s.has_broken_wheels[i] = tc.has_broken_wheels;
                s.wagon_reversed_int[i] = tc.reversed_int;
            }
            if (wagon_collided[i])
            {
                s.wagonRBPosition[i] = wagon[i].position;
                s.wagonRBRotation[i] = wagon[i].rotation;
                if (wagon_rb[i] != null)
                {
                    s.wagonRBVelocity[i] = wagon_rb[i].velocity;
                    s.wagonRBAngularVelocity[i] = wagon_rb[i].angularVelocity;
                }
            }
            bool own_doors = is_own(i) && allow_door_open;
            bool repair_part = tc != null && wagon_is_repair(i);
            bool snowplow_part = tc != null && wagon_is_snowplow(i);
            s.wagon_door_anim.Add(own_doors ? door_anim : 0f);
            s.wagon_animationTime_1.Add(repair_part ? repair_mode : 0f);
            s.wagon_animationTime_2.Add(snowplow_part ? snowplow_plug_niz : 0f);
            s.wagon_repair_mode.Add(repair_part ? repair_mode : 0f);
            s.wagon_repair_mode_sign.Add(repair_part && turn_repair_mode_coroutine_running ? (turn_repair_mode_is_going_to_be_on ? 1f : -1f) : 0f);
            s.wagon_snowplow_mode.Add(snowplow_part ? snowplow_plug : 0f);
            s.wagon_snowplow_animation.Add(snowplow_part ? snowplow_plug_niz : 0f);
        }
        data.MainTrains.Add(name, s);
    }

    /// <summary>
    /// Restores a saved train. The driven train rebuilds its consist from the saved wagon ids,
    /// puts every wagon back on the track (crashed ones at their saved pose), resumes its
    /// animations and is handed to controls. The occupation of the track is restored by
    /// PathAnalizer after all loaders have run.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.MainTrains == null || !data.MainTrains.ContainsKey(name))
        {
            return;
        }
        MainTrainData d = data.MainTrains[name];
        init_references();
        StopAllCoroutines();

        train_id = d.train_id;
        need_to_station = d.train_need_to_station;
        fuel = d.fuel;
        resource = d.resource;
        engine_force_cur = d.engine_force_cur;
        headlight_status = d.headlight_status;
        insidelight_status = d.insidelight_status;
        start_cur = d.start_cur;
        start_increment = d.start_increment;
        if (d.start_points != null)
            start_points = d.start_points;
        station_number_last = d.station_number_last;
        freetrain_distance = d.freetrain_distance;
        freetrain_distance_to_set = d.freetrain_distance_to_set;
        freetrain_move_to_right_distance_running = false;
        engine_force_mult = 0;
        brake_force_mult = 0;
        engine_force_ext = 0;

        if (!d.enabled)
        {
            reset_consist_to_own(false);
            connect_status = false;
            all_power_status = false;
            speed = 0;
            calc_speed = 0;
            repair_mode = d.repair_mode;
            snowplow_plug = d.turn_snowplow_mode_coroutine_Plug;
            snowplow_plug_niz = d.turn_snowplow_mode_coroutine_PlugNiz;
            snowplow_mode = d.snowplow_mode;
            enabled = false;
            return;
        }

        int n = d.Real_wagon_count;
        ensure_capacity(n);
        bool rebuilt = ctrl != null && d.wagon_id != null && d.wagon_id.Length >= n && n > 0;
        if (rebuilt)
        {
            for (int i = 0; i < n; i++)
            {
                if (ctrl.GetWagonByID(d.wagon_id[i]) == null)
                    rebuilt = false;
            }
        }
        if (rebuilt)
        {
            Real_wagon_count = n;
            for (int i = 0; i < n; i++)
            {
                set_wagon(i, ctrl.GetWagonByID(d.wagon_id[i]).transform);
            }
        }
        else
        {
            reset_consist_to_own(false);
            n = Real_wagon_count;
        }
        for (int i = 0; i < n; i++)
        {
            TrainCollisionMain tc = wagon_tc[i];
            wagon_collided[i] = d.wagon_collided != null && i < d.wagon_collided.Length && d.wagon_collided[i];
            wagon_crash_handled[i] = wagon_collided[i];
            if (d.wagonGameObjectActive != null && i < d.wagonGameObjectActive.Length)
                wagon[i].gameObject.SetActive(d.wagonGameObjectActive[i]);
            if (tc == null)
                continue;
            if (d.wagon_reversed_int != null && i < d.wagon_reversed_int.Length && tc.reversed_int != d.wagon_reversed_int[i])
                reverseByWagon(i);
            if (d.need_to_station != null && i < d.need_to_station.Length)
                tc.need_to_station = d.need_to_station[i];
            if (d.has_broken_wheels != null && i < d.has_broken_wheels.Length)
                tc.has_broken_wheels = d.has_broken_wheels[i];
            if (d.userType != null && i < d.userType.Length)
                tc.userType = d.userType[i];
            tc.collided = wagon_collided[i];
            tc.alreadyLoaded = true;
            register_wagon(i);
        }
        calculate_axis_distances();

        if (d.points_passed != null && d.points_passed.Length > 2)
        {
            points_passed = (int[])d.points_passed.Clone();
            points_passed_increment = (int[])d.points_passed_increment.Clone();
            points_passed_count = points_passed.Length - 2;
        }
        points_passed_cur = d.points_passed_cur;
        cur = d.cur;
        increment = d.increment;
        pos = d.pos;
        pos_for_reverse = d.pos_for_reverse;
        reversed = d.reversed;
        speed = d.speed;
        speed_sign = 1;
        calc_speed = 0;
        crash_brake_force = d.crash_brake_force;
        train_collided = d.train_collided;
        crash_processed = d.train_collided;
        station_side_cur = d.station_side_cur;
        station_number_cur = d.station_number_cur;
        station_path_number_cur = d.station_path_number_cur;
        station_type_cur = d.station_type_cur;
        lastblock = d.lastblock;
        lastpoint = d.lastpoint;
        block_point_to_check = d.block_point_to_check;
        block_point_to_check_increment = d.block_point_to_check_increment;
        reserved = d.reserved;
        last_reserved_next_block_point = d.last_reserved_next_block_point;
        next_block_point = d.next_block_point;
        semaphore_passed = false;
        all_power_status = d.all_power_status;
        disconnect_index = d.disconnect_index;
        index_for_target = d.index_for_target;
        allow_door_open = d.allow_door_open;
        doors_status = d.doors_status;
        doors_moving = false;
        door_anim = d.door_anim;
        repair_mode = d.repair_mode;
        snowplow_plug = d.turn_snowplow_mode_coroutine_Plug;
        snowplow_plug_niz = d.turn_snowplow_mode_coroutine_PlugNiz;
        snowplow_mode = d.snowplow_mode;
        snowplow_status = 0;
        turn_repair_mode_coroutine_running = false;
        turn_snowplow_mode_coroutine_running = false;
        repair_train_functionality_running = false;
        shock_coroutine_running = false;
        shock_type = d.shock_type;
        shock_type_last = d.shock_type_last;
        shock_time = d.shock_time;
        shock_speed_time = d.shock_speed_time;

        driving_since_awake = true;
        enabled = true;
        if (pathanalizer != null)
        {
            place_wagons(false);
            electric_power_mult = pathanalizer.get_current_point_electricity(cur);
            power_mult = electric_power_mult;
        }
        for (int i = 0; i < n; i++)
        {
            if (!wagon_collided[i])
                continue;
            if (wagon_tc[i] != null)
                wagon_tc[i].SetCollidedProperties();
            if (d.wagonRBPosition != null && i < d.wagonRBPosition.Length)
            {
                wagon[i].position = d.wagonRBPosition[i];
                wagon[i].rotation = d.wagonRBRotation[i];
                if (wagon_rb[i] != null)
                {
                    wagon_rb[i].velocity = d.wagonRBVelocity[i];
                    wagon_rb[i].angularVelocity = d.wagonRBAngularVelocity[i];
                }
            }
        }
        consist_changed();
        contains_broken_wheels_wagon = contains_broken_wheels_wagon || d.contains_broken_wheels_wagon;
        disconnect_index = d.disconnect_index;
        index_for_target = d.index_for_target;

        door_animation();
        if (d.doors_moving)
        {
            door_anim = Mathf.Clamp01(door_anim);
            doors_moving = true;
            StartCoroutine("door_coroutine", d.doors_status);
        }
        set_repair_parts(repair_mode);
        set_snowplow_parts(snowplow_plug, snowplow_plug_niz);
        if (d.turn_repair_mode_coroutine_running)
            StartCoroutine("turn_repair_mode_coroutine", d.turn_repair_mode_is_going_to_be_on);
        if (d.turn_snowplow_mode_coroutine_running && d.turn_snowplow_mode_coroutine_status != 0 && ctrl != null)
            ctrl.StartCoroutine(turn_snowplow_mode_coroutine(0, d.turn_snowplow_mode_coroutine_status));
        if (d.repair_train_functionality_running)
            repair_train_functionality();
        if (d.shock_coroutine_running && shock_time > 0)
            StartCoroutine("shock_coroutine");
        apply_lights();
        apply_inside_lights();
        SmokeEnableDisable(true);
        if (ctrl != null)
        {
            ctrl.SetTrainAfterLoad(this);
        }
    }
}
