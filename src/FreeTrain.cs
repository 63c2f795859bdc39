/*
 * Simulates a string of engineless wagons that rolls along the point list held by PathAnalizer.
 * The head position pos advances point by point in first_axis_pos, or retreats in
 * first_axis_pos_backward, and each passed point index goes into the ring points_passed. axis_pos
 * then walks that ring back from the head to place every axle at its fixed distance, front wagon
 * first. FixedUpdate turns the track slope and the resistance forces into a signed speed, and move
 * places the wagons and occupies or releases track blocks as the head and tail cross them.
 * Derailment, hiding after a crash, crane repair ahead of the main train, depot repair and
 * save/load all edit this shared ring and head state. ensure_refs must run before any ring or
 * track lookup, and Awake or Start must size the ring first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wagons without an engine: cuts standing in the yard, a locomotive's mirror while another train
/// drives, and pool entries (Freetrain_pool_i) that take over AI trains that broke down or crashed.
/// A free train only rolls: a push, or the slope of the track, gives it speed, and friction, air
/// and rolling resistance bring it to a stop. Movement along the track works as in DummyTrain. An
/// idle train (pool entry, or mirror of the driven locomotive) is disabled.
/// </summary>
public class FreeTrain : MonoBehaviour, IDataPersistence
{
    //////////CONSTANTS//////////
    public int train_id;
    /// <summary>
    /// Track point index where Start puts the head on a restart; start_increment is the direction
    /// handed to get_next_point from there.
    /// </summary>
    public int start_cur = 0;
    public int start_increment = 1;
    /// <summary>
    /// Gap added between the rear overhang of one wagon and the front overhang of the next, both in
    /// first_axis_distance and in calculate_train_length.
    /// </summary>
    public float between_wagon_distance = 0.4f;
    /// <summary>
    /// Divides the summed resistance forces into the speed lost per fixed step. For example, at
    /// speed 10 friction gives 700; with rolling 200 that is 900 / 200000 = 0.0045 per step.
    /// </summary>
    public float mass = 200000;
    /// <summary>
    /// Copied into crash_brake_force when a wagon derails. With the default mass this adds 200000 /
    /// 200000 = 1 to the speed lost per step, so a crashed cut stops within a few steps.
    /// </summary>
    public float brake_force = 200000;
    /// <summary>
    /// Multiplied by speed squared in FixedUpdate, so it only matters at high speed.
    /// </summary>
    public float koef_air_resistance = 4;
    /// <summary>
    /// Multiplied by speed in FixedUpdate; at speed 1 it already adds 70 to the 200 of rolling
    /// resistance.
    /// </summary>
    public float koef_friction = 70;
    // Rolling resistance in force units: 200 on a mass of 200000 slows a wagon by 0.05 per second
    // and holds it on grades below about 0.5%.
    public float koef_rolling = 200;
    /// <summary>
    /// Seconds a train must stand on a type 3 station. The depot coroutine counts one per
    /// check_delay tick, so the default of 10 needs ten checks in a row.
    /// </summary>
    public float repair_time = 10f;

    //////////WAGONS//////////
    public int Real_wagon_count;
    /// <summary>
    /// Wagon arrays are indexed from the head backward: index 0 is the wagon nearest pos.
    /// </summary>
    [System.NonSerialized]
    public Rigidbody[] wagon;
    [System.NonSerialized]
    public GameObject[] wagon_parent;
    [System.NonSerialized]
    public TrainCollisionMain[] wagon_tc;
    [System.NonSerialized]
    public Vector3[] wagon_pos;
    [System.NonSerialized]
    public Vector3[] wagon_pos_2;
    [System.NonSerialized]
    public Vector3[] wagon_dir;
    [System.NonSerialized]
    public bool[] wagon_collided;
    [System.NonSerialized]
    public float[] first_axis_distance;
    [System.NonSerialized]
    public float[] second_axis_distance;
    /// <summary>
    /// Rear overhang of the last wagon; it is walked from the last rear axle to find
    /// pos_for_reverse, the tail end.
    /// </summary>
    public float last_axis_distance;
    /// <summary>
    /// Set by crash_wagon and cleared only by the crane repair. It removes the slope force, ignores
    /// pushes and skips the standing occupancy.
    /// </summary>
    public bool train_collided;

    //////////SPEED//////////
    public float speed;
    public int speed_sign = 1;
    /// <summary>
    /// Distance the head must travel this step, speed times the fixed delta. first_axis_pos
    /// shortens it to the remaining distance when the head reaches an end of track.
    /// </summary>
    public float calc_speed;
    /// <summary>
    /// Added to the resistance forces in FixedUpdate. It is zero except after a crash.
    /// </summary>
    public float crash_brake_force;
    // Multiplies the slope force. A train made from a broken-down or repaired one gets 0, so it
    // stays where it was left until something pushes it.
    public float G_force_mult = 1f;
    /// <summary>
    /// Scales the speed that collision takes from a push.
    /// </summary>
    public float after_collision_speed_multiplier = 1f;
    [System.NonSerialized]
    public float length_not_enough_for_repair;

    //////////POS//////////
    public int cur;
    public int increment = 1;
    /// <summary>
    /// pos is the front end of wagon 0 (its front overhang ahead of the first axle);
    /// pos_for_reverse is the rear end of the last wagon.
    /// </summary>
    public Vector3 pos;
    public Vector3 pos_for_reverse;
    /// <summary>
    /// Running point passed from one axis_pos call to the next while wagons are placed.
    /// setpos_for_repair reads the value the caller left here.
    /// </summary>
    public Vector3 axis_P;
    [System.NonSerialized]
    public int[] points_passed;
    [System.NonSerialized]
    public int[] points_passed_increment;
    public int points_passed_cur;
    /// <summary>
    /// Ring cursor used by axis_pos; it moves only backward during one placement pass.
    /// </summary>
    public int points_passed_wagon_cur;

    //////////STATIONS//////////
    public int station_number_cur = -1;
    public int station_path_number_cur = -1;
    public int station_type_cur = -1;
    public int station_side_cur;

    //////////COROUTINES//////////
    public bool repair_train_running;
    public int repair_train_state;
    public bool repair_train_functionality_running;
    private bool hide_train_running;

    /// <summary>
    /// The ring holds this many entries plus 2.
    /// </summary>
    private int points_passed_count = 240;
    /// <summary>
    /// Ring slot where the last axis_pos call stopped. After a full placement pass it is the slot
    /// at or behind the last wagon's rear axle, which is why the tail's occupancy and block
    /// tracking read points_passed[sec_point].
    /// </summary>
    private int sec_point;
    private int sec_point_next;
    private Vector3 ret_pos;
    private Vector3 pos_temp;
    /// <summary>
    /// Track point and block at the trailing end that this train still holds; the block is released
    /// once the trailing end has left it.
    /// </summary>
    private int lastblock = -1;
    private int lastpoint = -1;
    /// <summary>
    /// Makes a standing train post its head and tail occupancy once, not every step.
    /// </summary>
    private bool standing_marked;
    /// <summary>
    /// Scratch vector for the collider shift; only its z is ever set.
    /// </summary>
    private Vector3 reverse_collider = Vector3.zero;

    private PathAnalizer pathanalizer;
    private ObjectsGenerator objgen;
    private AudioManager audiomanager;
    /// <summary>
    /// Cached from PathAnalizer in ensure_refs. They are indexed by track point, and station_type
    /// and station_side hold one array per point.
    /// </summary>
    private Vector3[] points;
    private int[] points_block;
    private int[] station_border;
    private int[] semaphore;
    private int[][] station_type;
    private int[][] station_side;

    /// <summary>
    /// Cached waits, so the coroutines do not allocate a new WaitForSeconds on every loop.
    /// </summary>
    private WaitForSeconds check_delay = new WaitForSeconds(1);
    private WaitForSeconds hide_train_delay = new WaitForSeconds(20);
    private WaitForSeconds hide_train_wagon_delay = new WaitForSeconds(0.2f);

    /// <summary>
    /// The arrays get the full capacity at once, because an AI train or the main train copies its
    /// wagons into them without resizing. A pool entry has no children and starts empty.
    /// </summary>
    private void Awake()
    {
        // The ring is sized to at least the main train's ring, because the crane repair and
        // hand-overs copy that ring into this one. For example, a setting of 240 gives 242 slots;
        // a main train ring of 300 gives 300 slots and a count of 298.
        points_passed_count = DataSettings.DS.points_passed_count;
        int ring = points_passed_count + 2;
        GameObject objects = GameObject.Find("objects");
        if (objects)
        {
            objgen = objects.GetComponent<ObjectsGenerator>();
            if (objgen != null && objgen.maintrain != null && objgen.maintrain.points_passed != null)
            {
                ring = Mathf.Max(ring, objgen.maintrain.points_passed.Length);
            }
        }
        points_passed = new int[ring];
        points_passed_increment = new int[ring];
        points_passed_count = ring - 2;
        // The cursor starts at the last slot, which is where reinit_passed_points puts the newest
        // point.
        points_passed_cur = points_passed_count + 1;

        // Every child is taken as a wagon, so a pool entry with no children stays at count 0.
        Real_wagon_count = transform.childCount;
        // Capacity is the larger of the settings maximum and the child count.
        allocate(Mathf.Max(DataSettings.DS.Max_wagon_count, Real_wagon_count));
        collect_children();
    }

    /// <summary>
    /// Replaces every wagon array with a new, empty one of that length, so callers must refill the
    /// wagon references afterwards.
    /// </summary>
    private void allocate(int capacity)
    {
        wagon = new Rigidbody[capacity];
        wagon_parent = new GameObject[capacity];
        wagon_tc = new TrainCollisionMain[capacity];
        wagon_pos = new Vector3[capacity];
        wagon_pos_2 = new Vector3[capacity];
        wagon_dir = new Vector3[capacity];
        wagon_collided = new bool[capacity];
        first_axis_distance = new float[capacity];
        second_axis_distance = new float[capacity];
    }

    /// <summary>
    /// Takes the own children, in child order, as the wagons.
    /// </summary>
    private void collect_children()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            Transform child = transform.GetChild(i);
            wagon[i] = child.GetComponent<Rigidbody>();
            wagon_tc[i] = child.GetComponent<TrainCollisionMain>();
            // The first child of a wagon, if there is one, is its model; otherwise the wagon
            // object itself is used.
            wagon_parent[i] = child.childCount > 0 ? child.GetChild(0).gameObject : child.gameObject;
            // Stores the wagon's slot in this train's arrays on its collision component.
            wagon_tc[i].index = i;
        }
        set_axis_distances();
    }

    private void set_axis_distances()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Wagon 0 measures from pos, so only its own front overhang counts; later wagons add
            // the previous rear overhang and the gap.
            if (i == 0)
                first_axis_distance[i] = wagon_tc[i].first_axis;
            else
                first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + between_wagon_distance;
            second_axis_distance[i] = wagon_tc[i].second_axis;
        }
        // An empty train keeps its old last_axis_distance.
        if (Real_wagon_count > 0)
            last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
    }

    /// <summary>
    /// Each lookup runs only while its field is still null, so repeated calls cost little.
    /// </summary>
    private void ensure_refs()
    {
        if (objgen == null)
            objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        if (audiomanager == null && GameObject.Find("AudioManager"))
            audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        // The track arrays are cached once, together with pathanalizer; a train that already has a
        // PathAnalizer never re-reads them.
        if (pathanalizer != null)
            return;
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        points = pathanalizer.points;
        points_block = pathanalizer.points_block;
        station_border = pathanalizer.station_border;
        semaphore = pathanalizer.semaphore;
        station_type = pathanalizer.station_type;
        station_side = pathanalizer.station_side;
    }

    /// <summary>
    /// Trains copy their ring of passed points into this one without its length. The wagons still
    /// run by an AI train give that train's ring length; otherwise the driven train handed them
    /// over, and its ring length is used.
    /// </summary>
    private void sync_ring_length()
    {
        // A value of -1 means no source was found, and the ring is then left as it is.
        int len = -1;
        if (Real_wagon_count > 0 && wagon_tc[0] != null && wagon_tc[0].collision_type == 2 &&
            wagon_tc[0].dt != null && wagon_tc[0].dt.points_passed != null)
            len = wagon_tc[0].dt.points_passed.Length;
        else if (objgen != null && objgen.maintrain != null && objgen.maintrain.points_passed != null)
            len = objgen.maintrain.points_passed.Length;
        // A ring needs at least two slots for the wrap arithmetic, so shorter lengths are ignored.
        if (len < 2)
            return;
        if (points_passed.Length != len)
        {
            // Array.Resize keeps the leading entries and cuts or zero-fills the end, so the caller
            // is expected to copy a full ring in afterwards.
            System.Array.Resize(ref points_passed, len);
            System.Array.Resize(ref points_passed_increment, len);
        }
        points_passed_count = len - 2;
        // Clamps the cursor into the new last slot when the ring shrank.
        if (points_passed_cur > points_passed_count + 1)
            points_passed_cur = points_passed_count + 1;
    }

    private void OnEnable()
    {
        // Re-enabling a train whose wagons still need a depot restarts the depot watcher; an empty
        // train never starts it.
        if (Real_wagon_count > 0 && needs_repair() && !repair_train_functionality_running)
        {
            StartCoroutine(repair_train_functionality_coroutine());
        }
    }

    private void OnDisable()
    {
        // A re-enabled train therefore starts standing, facing forward.
        speed = 0;
        calc_speed = 0;
        speed_sign = 1;
    }

    /// <summary>
    /// Also run again on a restart. The train puts its own children back at start_cur. A pool
    /// entry, and the mirror of a locomotive whose MainTrain drives, end disabled.
    /// </summary>
    public void Start()
    {
        // Track arrays are needed below for semaphore, points and points_block.
        ensure_refs();
        // The settings may have grown the ring since Awake; other trains copy rings that long.
        if (DataSettings.DS.points_passed_count + 2 > points_passed.Length)
        {
            points_passed = new int[DataSettings.DS.points_passed_count + 2];
            points_passed_increment = new int[points_passed.Length];
        }
        // The count follows the real array length, whether that came from Awake, LoadData or the
        // line above.
        points_passed_count = points_passed.Length - 2;
        // A restart clears every coroutine flag and the crash state before the wagons are rebuilt.
        repair_train_running = false;
        repair_train_functionality_running = false;
        hide_train_running = false;
        speed = 0;
        calc_speed = 0;
        speed_sign = 1;
        crash_brake_force = 0;
        train_collided = false;
        G_force_mult = 1f;
        station_number_cur = -1;
        station_path_number_cur = -1;
        station_type_cur = -1;
        station_side_cur = 0;
        standing_marked = false;

        // The child count is read again, because wagons may have been moved between trains since
        // Awake.
        Real_wagon_count = transform.childCount;
        if (Real_wagon_count > wagon.Length)
            allocate(Real_wagon_count);
        MainTrain mt = GetComponent<MainTrain>();
        // A MainTrain on this object that is the base train or is being driven only has its wagon
        // references refreshed; it does not roll by itself.
        if (mt != null && (mt.base_train || (controls.CTRL != null && controls.CTRL.train == mt)))
        {
            collect_children();
            enabled = false;
            return;
        }
        // A pool entry with no wagons stays disabled until another train hands wagons to it.
        if (Real_wagon_count == 0)
        {
            enabled = false;
            return;
        }
        enabled = true;

        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Children must be active again before collect_children reads their components after a
            // hidden crash.
            transform.GetChild(i).gameObject.SetActive(true);
        }
        collect_children();
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon[i].tag = "wagon";
            wagon_parent[i].SetActive(true);
            // A wagon turned round during the last run is put back the way it was built.
            if (wagon[i].transform.GetChild(0).localPosition.z != 0)
            {
                float temp_axis = wagon_tc[i].first_axis;
                wagon_tc[i].first_axis = wagon_tc[i].third_axis;
                wagon_tc[i].third_axis = temp_axis;
                // Mirrors the collider centre about the wagon middle: the new z is second_axis
                // minus the old z. With second_axis 10 and centre 3, the shift is 2·(5 − 3) = 4,
                // giving 7.
                reverse_collider.z = 2 * (wagon_tc[i].second_axis * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
                wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
            }
            wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
            wagon[i].transform.GetChild(0).localPosition = new Vector3(0, 0, 0);
            // Every wagon restarts unreversed, matching the model reset just above.
            wagon_tc[i].reversed_int = 1;
            wagon_tc[i].ft = this;
            wagon_tc[i].ftcur = this;
            wagon_tc[i].collided = false;
            wagon_tc[i].need_to_station = false;
            wagon_tc[i].has_broken_wheels = false;
            // The collision mode and colour are reset, so a wagon that was selected or crashed
            // looks and reacts as a free wagon again.
            wagon_tc[i].set_collision_func_to_free_simple();
            wagon_tc[i].set_free_to_defaultcolor();
            wagon_collided[i] = false;
        }
        // Overhangs may have been swapped back above, so the distances are rebuilt after the loop.
        set_axis_distances();

        // Each restart begins from the configured start point and direction.
        cur = start_cur;
        increment = start_increment;
        // A train that starts on a signal point starts one point past it, inside the block.
        if (semaphore[cur] != -1)
        {
            pathanalizer.get_next_point(cur, increment, out cur, out increment);
        }
        // The head starts exactly on a track point, so the first move measures from there.
        pos = points[cur];
        // The ring must be filled before any axis_pos call, because those calls read it.
        reinit_passed_points();
        // The head point is occupied first; the loop below adds each wagon's rear axle point.
        pathanalizer.occupy(cur, train_id);

        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        // axis_pos advances the ring cursor, so the wagons must be placed strictly from front to
        // back.
        for (int i = 0; i < Real_wagon_count; i++)
        {
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            pathanalizer.occupy(points_passed[sec_point], train_id);
            wagon_pos[i] = pos_temp;
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;
            wagon[i].transform.position = pos_temp;
            wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
            wagon[i].velocity = Vector3.zero;
            wagon[i].angularVelocity = Vector3.zero;
            // Gravity stays off so that only the track placement moves the wagon; crash_wagon
            // turns it on.
            wagon[i].useGravity = false;
            wagon[i].isKinematic = false;
            wagon[i].detectCollisions = true;
        }
        // One more step back by the rear overhang gives the tail end used for the slope and
        // reversing.
        axis_P = axis_pos(last_axis_distance, axis_P);
        pos_for_reverse = axis_P;
        // The tail point starts as the trailing block to release once the train moves forward.
        lastpoint = points_passed[sec_point];
        lastblock = points_block[lastpoint];

        // Couplings are set after every wagon has its final pose.
        CoupleActionWithWagon();
    }

    /// <summary>
    /// Fills the ring of passed points by walking backward from cur; the newest point is at the
    /// last index.
    /// </summary>
    private void reinit_passed_points()
    {
        // Resets the cursor to the last slot, where the newest point goes.
        points_passed_cur = points_passed_count + 1;
        int local_cur = cur;
        // Walks opposite to the travel direction, and stores each increment negated again, so
        // every entry reads in the forward sense, as first_axis_pos stores it. The last slot gets
        // the point one step behind cur, and lower slots go further back.
        int local_increment = -increment;
        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            pathanalizer.get_next_point(local_cur, local_increment, out local_cur, out local_increment);
            points_passed[i] = local_cur;
            points_passed_increment[i] = -local_increment;
        }
    }

    private void CoupleActionWithWagon()
    {
        // Avoids touching the arrays of a train that has no wagons.
        if (Real_wagon_count == 0)
            return;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i].coupleActionIsRequired)
            {
                // The two flags tell the wagon whether it has a neighbour in front and one behind.
                wagon_tc[i].CoupleAction(i > 0, i < Real_wagon_count - 1);
            }
        }
    }

    /// <summary>
    /// Puts every wagon on its track pose from the current head, without moving the train. Called
    /// on a disabled train after another train has copied its wagons and path into it.
    /// </summary>
    public void setpos()
    {
        ensure_refs();
        // The ring length must match the donor's before placement, since a hand-over copies rings
        // without their length.
        sync_ring_length();
        place_wagons();
    }

    private void place_wagons()
    {
        // Clearing calc_speed means no leftover step distance is carried into the next move.
        calc_speed = 0;
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Re-binds every wagon to this train, because the wagons may have just come from
            // another train.
            wagon_tc[i].index = i;
            wagon_tc[i].ftcur = this;
            wagon_tc[i].set_collision_func_to_free_simple();
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            wagon_pos[i] = pos_temp;
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;

            // A derailed wagon keeps its physics pose, but its track pose is still kept up to date
            // for repairs and the tail.
            if (!wagon_collided[i])
            {
                wagon[i].transform.position = pos_temp;
                wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
                wagon[i].velocity = Vector3.zero;
                wagon[i].angularVelocity = Vector3.zero;
            }
        }
        axis_P = axis_pos(last_axis_distance, axis_P);
        pos_for_reverse = axis_P;
        lastpoint = points_passed[sec_point];
        lastblock = points_block[lastpoint];
        // Cleared so the next standing FixedUpdate posts the head and tail occupancy for the new
        // position.
        standing_marked = false;
        CoupleActionWithWagon();
    }

    /// <summary>
    /// Like setpos, from axis_P and points_passed_wagon_cur prepared by the caller, but only the
    /// track poses are worked out: the wagons stay where they are until the repair places them.
    /// </summary>
    public void setpos_for_repair()
    {
        ensure_refs();
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Uses the same front-to-back walk as place_wagons, so axis_P and
            // points_passed_wagon_cur must be set by the caller first.
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            wagon_pos[i] = pos_temp;
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;
        }
        axis_P = axis_pos(last_axis_distance, axis_P);
        pos_for_reverse = axis_P;
    }

    public float calculate_train_length()
    {
        // For example, two wagons with overhangs of 2, an axle distance of 10 and a gap of 0.4
        // give 2 · 14.4 = 28.8, including a gap after the last wagon.
        float length = 0;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            length += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
        }
        return length;
    }

    /// <summary>
    /// wagon_id is train_id·100 + index. Returns -1 for a train without wagons.
    /// </summary>
    public int set_wagons_ids()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].train_id = train_id;
            // The id stays unique per wagon only while the index is below 100. For example, train
            // 7, wagon 3 gets 703.
            wagon_tc[i].wagon_id = train_id * 100 + i;
        }
        return Real_wagon_count == 0 ? -1 : Real_wagon_count;
    }

    public void AddWagonsToDictionary(ref Dictionary<int, TrainCollisionMain> wagon_tc_dictionary)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Dictionary.Add throws on a duplicate key, so each train's wagons can be added only
            // once per dictionary.
            wagon_tc_dictionary.Add(wagon_tc[i].wagon_id, wagon_tc[i]);
        }
    }

    public void set_selected_color()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].set_selected_color();
        }
    }

    /// <summary>
    /// Highlights only the wagons that came from the train with that id.
    /// </summary>
    public void set_selected_color_by_train_id(int id)
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Wagons from other trains are reset to the default colour, so only one source train
            // shows highlighted.
            if (wagon_tc[i].train_id == id)
                wagon_tc[i].set_selected_color();
            else
                wagon_tc[i].set_free_to_defaultcolor();
        }
    }

    /// <summary>
    /// Checks the head point and every ring entry back to the tail for the given block.
    /// </summary>
    public bool CheckTrainIsInBlock(int test_block)
    {
        ensure_refs();
        if (Real_wagon_count == 0)
            return false;
        // The head slot is checked alone first, because the loop below starts one slot further
        // back.
        if (points_block[points_passed[points_passed_cur]] == test_block)
        {
            return true;
        }
        int local_cur = points_passed_cur;
        int guard = 0;
        // The loop walks back to sec_point, the tail slot from the last placement. The guard stops
        // it after one full lap if sec_point is never reached.
        while (local_cur != sec_point && guard < points_passed.Length)
        {
            // Wraps from slot 0 to the last slot, points_passed_count + 1.
            local_cur = local_cur > 0 ? local_cur - 1 : points_passed_count + 1;
            if (points_block[points_passed[local_cur]] == test_block)
            {
                return true;
            }
            guard++;
        }
        return false;
    }

    //////////MOVEMENT//////////
    /// <summary>
    /// Speed changes per step as in DummyTrain (force over mass), plus the slope: g times the
    /// grade between tail and head, per second. A standing train only starts rolling when the
    /// slope beats the rolling resistance.
    /// </summary>
    private void FixedUpdate()
    {
        if (Real_wagon_count == 0)
            return;
        // Needed because a train enabled by a hand-over may never have run Start.
        ensure_refs();
        float delta = Time.fixedDeltaTime;

        // The slope is the rise from tail to head over their straight distance; a positive value
        // means the head is higher.
        float slope = 0;
        Vector3 d = pos - pos_for_reverse;
        float len = d.magnitude;
        // Head and tail closer than 0.1 are treated as flat, so the division stays defined.
        if (len > 0.1f)
            slope = d.y / len;
        // For example, a 1% slope with a fixed step of 0.02 s gives −9.81 · 0.01 · 0.02 =
        // −0.00196, a push toward the tail. That is larger than the standing resistance 200 /
        // 200000 = 0.001, so the train starts to roll.
        float g_step = train_collided ? 0 : -9.81f * slope * G_force_mult * delta;
        // Unlike the slope term, this is not scaled by delta; it is a speed change per fixed step.
        float res_step = (koef_rolling + koef_friction * speed + koef_air_resistance * speed * speed + crash_brake_force) / mass;

        // The signed velocity is positive toward the head, so the slope and resistance terms can
        // be combined on a single axis.
        float v = speed * speed_sign;
        // A standing train stays still while the slope force does not exceed the resistance.
        if (!(speed == 0 && Mathf.Abs(g_step) <= res_step))
        {
            v += g_step;
            // Resistance only slows the train down; a speed smaller than one step's resistance
            // becomes exactly 0 instead of reversing.
            if (Mathf.Abs(v) <= res_step)
                v = 0;
            else
                v -= Mathf.Sign(v) * res_step;
        }
        // This also updates the trailing block if the direction flipped.
        set_signed_speed(v);

        if (speed > 0)
        {
            // standing_marked is cleared so that the next stop posts the occupancy again.
            move(delta);
            standing_marked = false;
        }
        else if (!standing_marked && !train_collided)
        {
            // A standing train holds the blocks of its head and tail, so AI trains stop for it.
            pathanalizer.occupy(points_passed[points_passed_cur], train_id);
            pathanalizer.occupy(points_passed[sec_point], train_id);
            standing_marked = true;
        }
    }

    /// <summary>
    /// speed stays a magnitude and speed_sign the direction, +1 toward the head. On a change of
    /// direction the released-block tracking moves to the end that now trails.
    /// </summary>
    private void set_signed_speed(float v)
    {
        // A zero velocity counts as forward, so a train that stops while rolling backward switches
        // its trailing end back to the tail.
        int new_sign = v < 0 ? -1 : 1;
        if (new_sign != speed_sign)
        {
            speed_sign = new_sign;
            if (speed_sign == 1)
            {
                // When going forward, the tail trails.
                lastpoint = points_passed[sec_point];
                lastblock = points_block[lastpoint];
            }
            else
            {
                // When going backward, the head trails, so its point and block become the ones to
                // release.
                lastpoint = cur;
                lastblock = points_block[cur];
            }
        }
        speed = Mathf.Abs(v);
    }

    private void move(float delta)
    {
        // The head target for this step; first_axis_pos may shorten it at an end of track.
        calc_speed = speed * delta;
        pos = speed_sign == 1 ? first_axis_pos() : first_axis_pos_backward();
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            // Displacement per second, given to the rigidbody so that collisions see the wagon's
            // real motion.
            Vector3 vel = (pos_temp - wagon_pos[i]) / delta;
            wagon_pos[i] = pos_temp;
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;
            // Derailed wagons still get their track pose computed, but physics keeps moving them.
            if (!wagon_collided[i])
            {
                wagon[i].velocity = vel;
                wagon[i].transform.position = pos_temp;
                wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
            }
        }
        // The tail end is recomputed every step for the slope and the backward checks.
        axis_P = axis_pos(last_axis_distance, axis_P);
        pos_for_reverse = axis_P;

        if (speed_sign == 1)
        {
            // Going forward, the blocks behind the tail are released, walking the ring back from
            // the tail point to lastblock.
            if (lastblock != points_block[points_passed[sec_point]] && points_block[points_passed[sec_point]] != -1)
            {
                // The block at lastpoint is released first; the loop then releases any further
                // blocks between it and the tail, at most one lap of the ring.
                pathanalizer.deoccupy_and_switch(lastpoint, train_id);
                int index = 0;
                int point_to_check = sec_point;
                int block_to_check = points_block[points_passed[sec_point]];
                // Each time a new block with a block number appears while walking back, it is
                // released once.
                while (lastblock != points_block[points_passed[point_to_check]])
                {
                    point_to_check = point_to_check > 0 ? point_to_check - 1 : points_passed_count + 1;
                    if (points_block[points_passed[point_to_check]] != block_to_check && points_block[points_passed[point_to_check]] != -1)
                    {
                        pathanalizer.deoccupy_and_switch(points_passed[point_to_check], train_id);
                        block_to_check = points_block[points_passed[point_to_check]];
                    }
                    index++;
                    // Stops after one full lap if lastblock is no longer found in the ring.
                    if (index > points_passed.Length)
                    {
                        break;
                    }
                }
                // The tail's current point and block become the next ones to watch.
                lastpoint = points_passed[sec_point];
                lastblock = points_block[points_passed[sec_point]];
            }
        }
        else
        {
            // Going backward, the tail re-claims its current point on every step.
            pathanalizer.occupy(points_passed[sec_point], train_id);
            // Once the head has left the block it was in, that block is released at the point
            // where it was last seen.
            if (lastblock != points_block[cur] && points_block[cur] != -1)
            {
                pathanalizer.deoccupy_and_switch(lastpoint, train_id);
                lastpoint = cur;
                lastblock = points_block[cur];
            }
            // Rolling back onto the end of the track stops the train.
            if (station_border[points_passed[sec_point]] == -10)
            {
                speed = 0;
            }
        }
    }

    /// <summary>
    /// Moves the head calc_speed forward along the track, pushing each passed point into the ring.
    /// Entering a new block occupies it; a station border passed inward records the station. The
    /// head stops on an end-of-track point (-10).
    /// </summary>
    private Vector3 first_axis_pos()
    {
        // Remaining distance from the head to the next track point.
        float cur_dist = Vector3.Magnitude(points[cur] - pos);
        float temp_dist = 0;
        // If this step ends before reaching cur, the head just slides along the current segment.
        if (cur_dist >= calc_speed)
        {
            return pos + Vector3.Normalize(points[cur] - pos) * calc_speed;
        }

        while (cur_dist < calc_speed)
        {
            // At an end of track the head stops on that point and the train's speed is cleared.
            if (station_border[cur] == -10)
            {
                speed = 0;
                // The step is shortened to the distance that was actually travelled.
                calc_speed = cur_dist;
                return points[cur];
            }
            int prev_block = points_block[cur];
            // Pushes the point being left into the next ring slot, wrapping after
            // points_passed_count + 1 to 0. This overwrites the oldest entry.
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;
            pathanalizer.get_next_point(cur, increment, out cur, out increment);

            // The occupancy is claimed only when the head enters a new block that has a block
            // number.
            if (points_block[cur] != -1 && points_block[cur] != prev_block)
            {
                pathanalizer.occupy(cur, train_id);
            }
            if (semaphore[cur] != -1)
            {
                // A border value equal to the travel direction means the head is entering a
                // station, so the station's side, number, path and type are recorded.
                if (station_border[cur] == increment)
                {
                    station_side_cur = -station_side[cur][0] * increment;
                    station_number_cur = pathanalizer.station_num_by_point(cur, out station_path_number_cur);
                    station_type_cur = station_type[cur][0];
                }
                else if (station_border[cur] == -increment)
                {
                    station_number_cur = -1;
                    station_path_number_cur = -1;
                    station_type_cur = -1;
                }
            }

            // Leftover distance beyond the point just passed. For example, with a step of 0.5 and
            // 0.2 to the point, 0.3 remains; if the next segment is 1.0 long, the total becomes
            // 1.2 and the loop ends.
            temp_dist = calc_speed - cur_dist;
            cur_dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
        }

        // The head lands that leftover distance past the last passed point, toward cur.
        return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * temp_dist;
    }

    /// <summary>
    /// The mirror of first_axis_pos for rolling backward: the ring is walked back, and each freed
    /// slot is refilled with a point further behind, so the ring keeps its full length.
    /// </summary>
    private Vector3 first_axis_pos_backward()
    {
        // Going backward, the target is the newest ring point instead of cur.
        float cur_dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
        float temp_dist = 0;
        if (cur_dist >= calc_speed)
        {
            return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos) * calc_speed;
        }
        // The older slot, which becomes the newest once the current one is used up.
        int local_point_cur = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
        while (cur_dist < calc_speed)
        {
            // The newest passed point becomes the point ahead of the head again, together with its
            // stored direction.
            cur = points_passed[points_passed_cur];
            increment = points_passed_increment[points_passed_cur];
            // The slot after the newest is the oldest entry. The emptied newest slot is refilled
            // with the point one step further back from that oldest entry, so the ring keeps its
            // full length.
            int local_point_next = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            pathanalizer.get_next_point(points_passed[local_point_next], -points_passed_increment[local_point_next],
                                            out points_passed[points_passed_cur], out points_passed_increment[points_passed_cur]);
            // The increment is negated back, so the new entry reads in the forward sense like all
            // the others.
            points_passed_increment[points_passed_cur] = -points_passed_increment[points_passed_cur];
            // The newest slot moves one back; local_point_cur keeps tracking the slot behind it.
            points_passed_cur = local_point_cur;
            local_point_cur = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
            temp_dist = calc_speed - cur_dist;
            cur_dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
        }

        // The result lies the leftover distance back from cur, toward the new newest ring point.
        return points[cur] - Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * temp_dist;
    }

    /// <summary>
    /// Finds the point use_dist behind pos along the passed track, walking the ring from
    /// points_passed_wagon_cur toward older entries. It leaves sec_point and points_passed_wagon_cur
    /// where it stopped, so axles must be asked for from front to back.
    /// </summary>
    private Vector3 axis_pos(float use_dist, Vector3 pos)
    {
        // Stays -1 only until the walk below finishes.
        sec_point = -1;
        float use_dist_2 = use_dist * use_dist;
        int local_point_curr = points_passed_wagon_cur;

        int counter = 0;
        // Walks toward older slots while each ring point is still closer to pos than use_dist,
        // comparing squared distances.
        while (Vector3.SqrMagnitude(pos - points[points_passed[local_point_curr]]) < use_dist_2)
        {
            local_point_curr = local_point_curr > 0 ? local_point_curr - 1 : points_passed_count + 1;
            counter++;
            // The guard ends the walk after one full lap, for a ring shorter than the distance
            // asked for.
            if (counter > points_passed.Length)
                break;
        }

        sec_point = local_point_curr;

        // If the newest candidate is already far enough, the axle lies on the straight line from
        // pos toward it, and the cursor is not moved.
        if (counter == 0)
        {
            ret_pos = pos - use_dist * Vector3.Normalize(pos - points[points_passed[sec_point]]);
            return ret_pos;
        }

        // The target lies between sec_point, which is too far, and the next newer slot, which is
        // too close.
        sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
        float cur_dist_1 = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
        float cur_dist_2 = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
        // Interpolates by distance from pos. For example, with use_dist 4, the newer point 3 away
        // and the older one 5 away, lambda is (4 − 3) / (5 − 3) = 0.5, midway between them.
        float lambda = (use_dist - cur_dist_2) / (cur_dist_1 - cur_dist_2);
        ret_pos = points[points_passed[sec_point_next]] + lambda * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);

        // The next axle's search starts from here, which is why axles must be placed front to
        // back.
        points_passed_wagon_cur = sec_point;

        return ret_pos;
    }

    /// <summary>
    /// Finds the head position one train length plus 1 ahead of pos, advancing cur, increment and
    /// the ring. length_not_enough_for_repair gets the shortfall when an end of track (-10) lies
    /// inside that length.
    /// </summary>
    public Vector3 first_axis_pos_for_repair()
    {
        ensure_refs();
        sync_ring_length();
        // Distance from the head to the next track point.
        float local_calc_speed = Vector3.Magnitude(points[cur] - pos);
        int local_cur = 0;
        float additional_length = 0;
        // The whole consist plus 1 must fit ahead of the starting head.
        float left_length = calculate_train_length() + 1;
        length_not_enough_for_repair = 0;

        // If the whole length fits before cur, only the following point is checked for an end of
        // track.
        if (local_calc_speed >= left_length)
        {
            pathanalizer.get_next_point(cur, increment, out local_cur, out int local_inc);
            if (station_border[local_cur] == -10)
            {
                length_not_enough_for_repair = left_length - (local_calc_speed - Vector3.Magnitude(points[cur] - points[local_cur]));
            }
            return pos + Vector3.Normalize(points[cur] - pos) * left_length;
        }
        // This advances cur and the ring like first_axis_pos, but without stopping, occupying
        // blocks or recording stations.
        while (local_calc_speed < left_length)
        {
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;
            pathanalizer.get_next_point(cur, increment, out cur, out increment);

            // Remaining length past the last passed point, used for the final position.
            additional_length = left_length - local_calc_speed;
            local_calc_speed += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
            // Looks one point ahead of the new cur, so that an end of track just beyond it also
            // counts as a shortfall.
            pathanalizer.get_next_point(cur, increment, out int circle_1_cur, out int circle_1_increment);
            if (station_border[cur] == -10)
            {
                length_not_enough_for_repair = left_length - (local_calc_speed - 2 * Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]));
            }
            if (station_border[circle_1_cur] == -10)
            {
                length_not_enough_for_repair = left_length - (local_calc_speed - Vector3.Magnitude(points[cur] - points[circle_1_cur]));
            }
        }
        // The new head lies additional_length past the last passed point, toward cur.
        return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * additional_length;
    }

    //////////COLLISIONS//////////
    /// <summary>
    /// A push from a weak hit: the wagon's own velocity, projected on its axis, becomes the
    /// train's speed. A push also releases the hold of G_force_mult.
    /// </summary>
    public void collision(int index)
    {
        // A crashed train ignores pushes until it is repaired.
        if (train_collided)
            return;
        // How far physics moved the wagon off its track pose in one step, per second, averaged
        // with the rigidbody velocity.
        Vector3 collided_vel = (wagon[index].position - wagon_pos[index]) / Time.fixedDeltaTime;
        collided_vel = (collided_vel + wagon[index].velocity) / 2;
        // The vertical part is cut to a tenth, so bounces add little speed.
        collided_vel.y = collided_vel.y * 0.1f;
        // Projects the velocity onto the wagon's axis. For example, a velocity of (0, 0, 2) along
        // a direction of (0, 0, 10) gives 2, a forward push.
        float v = Vector3.Dot(collided_vel, wagon_dir[index]) / wagon_dir[index].magnitude;
        set_signed_speed(v * after_collision_speed_multiplier);
        G_force_mult = 1f;
    }

    /// <summary>
    /// Derails the wagon once. The first derailed wagon brakes the train, reports the crash and
    /// starts the hiding.
    /// </summary>
    public void crash_wagon(int index)
    {
        // A wagon derails only once; repeated hits do nothing.
        if (wagon_collided[index])
        {
            return;
        }
        // Tells whether this wagon is the first to derail in this train.
        bool first = !train_collided;
        train_collided = true;
        wagon_collided[index] = true;
        wagon_tc[index].collided = true;
        // Gravity and a quartered velocity hand the wagon over to physics.
        wagon[index].useGravity = true;
        wagon[index].velocity = wagon[index].velocity * 0.25f;
        crash_brake_force = brake_force;
        // Only the first derailment reports the crash, places the crash collider and starts the
        // hiding.
        if (first && !hide_train_running)
        {
            Messages.MES.crash_info(train_id, wagon_tc[index], 0);
            CrashCollidersManager.CCM.SetCollider(pos, train_id, wagon_tc[index]);
            StartCoroutine(Hide_Train_After_Collision());
        }
    }

    /// <summary>
    /// Hides a crashed train and frees its track after 20 s. It waits while crane mode is on or the
    /// main train itself is crashed, and stops if a repair starts.
    /// </summary>
    private IEnumerator Hide_Train_After_Collision()
    {
        if (hide_train_running)
        {
            yield break;
        }
        hide_train_running = true;
        // The first 20 s wait before anything is hidden.
        yield return hide_train_delay;
        // While crane mode is on, it keeps waiting in 20 s steps, and gives up if the train is
        // disabled or a repair starts.
        while (controls.CTRL.crane_mode)
        {
            if (!enabled || repair_train_running)
            {
                hide_train_running = false;
                yield break;
            }
            yield return hide_train_delay;
        }
        // No hiding happens while the main train is also crashed.
        while (objgen.maintrain.train_collided)
        {
            yield return hide_train_delay;
        }
        // A repair, a disable or a cleared crash during the waits cancels the hiding.
        if (repair_train_running || !enabled || !train_collided)
        {
            hide_train_running = false;
            yield break;
        }
        // Wagons disappear one every 0.2 s, stopping if a repair begins between them.
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (repair_train_running)
            {
                hide_train_running = false;
                yield break;
            }
            wagon[i].gameObject.SetActive(false);
            yield return hide_train_wagon_delay;
        }
        // The track is freed only after every wagon is hidden.
        free_own_points(points_passed, pos, cur);
        hide_train_running = false;
    }

    /// <summary>
    /// Releases this train's claims on every ring point and the head point.
    /// </summary>
    private void free_own_points(int[] ring, Vector3 head, int head_cur)
    {
        // Both the occupancy and any reservation are dropped for this train's id.
        pathanalizer.deoccupy(head_cur, train_id);
        pathanalizer.dereserve(head_cur, train_id);
        for (int i = 0; i < ring.Length; i++)
        {
            pathanalizer.deoccupy(ring[i], train_id);
            pathanalizer.dereserve(ring[i], train_id);
        }
    }

    //////////REPAIR (CRANE)//////////
    public void repair_train()
    {
        // A second request while a repair runs is ignored, sound included.
        if (!repair_train_running)
        {
            ensure_refs();
            StartCoroutine(repair_train_coroutine());
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }

    /// <summary>
    /// Rebuilds the crashed train on the track ahead of the main train, then a cleaner runs along
    /// each wagon from the rear, as the AI train's repair does. If there is no room the old state
    /// is put back. The repaired wagons must then visit a depot (need_to_station).
    /// </summary>
    private IEnumerator repair_train_coroutine()
    {
        // The flag blocks new repairs and makes the hiding coroutine stop.
        repair_train_running = true;
        repair_train_state = 0;
        ensure_refs();
        MainTrain mt = objgen.maintrain;
        // One frame passes before the state is read.
        yield return null;

        // The old head and ring are kept both to roll back a failed repair and to clean the old
        // track afterwards.
        Vector3 old_pos = pos;
        Vector3 old_pos_for_reverse = pos_for_reverse;
        int old_cur = cur;
        int old_increment = increment;
        int old_points_passed_cur = points_passed_cur;
        // Clone gives separate arrays, so the copies below do not overwrite the saved ring.
        int[] old_points_passed = (int[])points_passed.Clone();
        int[] old_points_passed_increment = (int[])points_passed_increment.Clone();

        // The ring is matched to the main train's length first, so Array.Copy fills it exactly.
        sync_ring_length();
        pos = mt.pos;
        pos_for_reverse = mt.pos_for_reverse;
        cur = mt.cur;
        increment = mt.increment;
        points_passed_cur = mt.points_passed_cur;
        System.Array.Copy(mt.points_passed, points_passed, points_passed.Length);
        System.Array.Copy(mt.points_passed_increment, points_passed_increment, points_passed_increment.Length);

        // The new head is one train length plus 1 ahead of the main train's head, so the rebuilt
        // wagons fill the stretch in front of it.
        pos = first_axis_pos_for_repair();
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        repair_train_state++;

        bool failed = false;
        if (length_not_enough_for_repair > 0)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repair_not_enough_space"]);
            failed = true;
        }
        else
        {
            setpos_for_repair();
            for (int i = 0; i < Real_wagon_count; i++)
            {
                // Each wagon's span, with its overhangs and 0.5 extra at both ends, must be free
                // of other trains.
                if (!pathanalizer.check_path_is_free_between_two_points(wagon_pos_2[i] - Vector3.Normalize(wagon_dir[i]) * (wagon_tc[i].third_axis + 0.5f),
                    wagon_pos[i] + Vector3.Normalize(wagon_dir[i]) * (wagon_tc[i].first_axis + 0.5f)))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repair_path_is_not_free"]);
                    failed = true;
                    break;
                }
                // One wagon is checked per frame.
                yield return null;
            }
        }
        if (failed)
        {
            pos = old_pos;
            pos_for_reverse = old_pos_for_reverse;
            cur = old_cur;
            increment = old_increment;
            points_passed_cur = old_points_passed_cur;
            // The saved arrays replace the ring, and the count follows their length.
            points_passed = old_points_passed;
            points_passed_increment = old_points_passed_increment;
            points_passed_count = points_passed.Length - 2;
            repair_train_running = false;
            yield break;
        }
        repair_train_state++;

        // Frees the track the crashed train held at its old position.
        TrainChecker.TC.clean_train_path_after_repair(old_pos, old_cur, old_points_passed, train_id, false);
        yield return null;

        controls ctrl = controls.CTRL;
        ctrl.recover_slider_control(0, true);
        // The cleaner starts at the last wagon, facing from its front axle to its rear axle.
        ctrl.cleaner.transform.rotation = Quaternion.LookRotation(wagon_pos_2[Real_wagon_count - 1] - wagon_pos[Real_wagon_count - 1]);
        ctrl.cleaner.SetActive(true);
        float anim;
        // Wagons are rebuilt from the rear to the front.
        for (int i = Real_wagon_count - 1; i >= 0; i--)
        {
            // The cleaner runs from the rear end to the front end of the wagon, raised by half its
            // height.
            Vector3 end_pos = wagon_pos[i] + Vector3.Normalize(wagon_dir[i]) * wagon_tc[i].first_axis;
            Vector3 start_pos = wagon_pos_2[i] - Vector3.Normalize(wagon_dir[i]) * wagon_tc[i].third_axis;
            end_pos.y += ctrl.cleaner.transform.localScale.y * 0.5f;
            start_pos.y += ctrl.cleaner.transform.localScale.y * 0.5f;
            ctrl.cleaner.transform.rotation = Quaternion.LookRotation(wagon_pos_2[i] - wagon_pos[i]);
            ctrl.cleaner.transform.position = start_pos;
            anim = 0f;
            while (anim < 1)
            {
                // The outward pass takes 2 s and the return pass 0.5 s.
                anim += Time.deltaTime * 0.5f;
                ctrl.cleaner.transform.position = Vector3.Lerp(start_pos, end_pos, anim);
                yield return null;
            }
            audiomanager.Play_Positional_Sound(audiomanager.repair, wagon_pos[i], audiomanager.max_dummy_sound_distance, 0.6f);
            anim = 0f;
            while (anim < 1)
            {
                anim += Time.deltaTime * 2f;
                ctrl.cleaner.transform.position = Vector3.Lerp(end_pos, start_pos, anim);
                yield return null;
            }

            // The wagon is lifted off the wreck and set on its track pose.
            wagon[i].gameObject.SetActive(false);
            wagon[i].velocity = Vector3.zero;
            wagon[i].angularVelocity = Vector3.zero;
            wagon[i].useGravity = false;
            wagon[i].transform.position = wagon_pos[i];
            wagon[i].transform.rotation = Quaternion.LookRotation(wagon_pos_2[i] - wagon_pos[i]);
            // The wagon stays inactive for one frame while it is moved.
            yield return null;
            wagon[i].gameObject.SetActive(true);
            // Kept kinematic until every wagon is placed, so rebuilt wagons do not push each
            // other.
            wagon[i].isKinematic = true;
            // Progress for the recovery slider. For example, with 4 wagons the last one gives 1/5
            // and the first gives 4/5.
            ctrl.recover_slider_control(((float)(Real_wagon_count - i)) / ((float)(Real_wagon_count + 1)), true);
            repair_train_state++;
            yield return null;
        }
        ctrl.cleaner.SetActive(false);

        Vector3 shift_pos = Vector3.zero;
        int last_train_id = -1;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Every wagon goes back to track control and is marked for a depot visit.
            wagon[i].isKinematic = false;
            wagon[i].useGravity = false;
            wagon_tc[i].collided = false;
            wagon_tc[i].need_to_station = true;
            wagon_collided[i] = false;
            // One repair marker per original train.
            if (last_train_id == -1 || wagon_tc[i].train_id != last_train_id)
            {
                // Takes the first inactive marker from the pool; if none is free, that train gets
                // no marker.
                for (int j = 0; j < ctrl.ukazatel_pool.Length; j++)
                {
                    if (!ctrl.ukazatel_pool[j].gameObject.activeSelf)
                    {
                        // The marker sits 9 above the middle of the wagon and is parented to it,
                        // so it moves with the wagon.
                        shift_pos.z = wagon_tc[i].second_axis * 0.5f;
                        shift_pos.y = 9;
                        ctrl.ukazatel_pool[j].tc = wagon_tc[i];
                        ctrl.ukazatel_pool[j].gameObject.SetActive(true);
                        ctrl.ukazatel_pool[j].transform.position = wagon_tc[i].transform.TransformPoint(shift_pos);
                        ctrl.ukazatel_pool[j].transform.parent = wagon_tc[i].transform;
                        break;
                    }
                }
            }
            last_train_id = wagon_tc[i].train_id;
        }
        train_collided = false;
        crash_brake_force = 0;
        speed = 0;
        speed_sign = 1;
        // The rebuilt train ignores the slope until a push resets this to 1.
        G_force_mult = 0;
        station_number_cur = -1;
        station_path_number_cur = -1;
        station_type_cur = -1;
        // setpos puts the wagons on their track poses from the new head.
        setpos();
        ctrl.recover_slider_control(1, true);
        // Starts the watcher that clears need_to_station at a depot.
        repair_train_functionality();
        ctrl.RecoveryComplete();
        ctrl.recover_slider_control_hide_invoke();
        repair_train_running = false;
    }

    //////////REPAIR AT A DEPOT//////////
    private bool needs_repair()
    {
        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Null slots are skipped, so a partly loaded consist can still be checked.
            if (wagon_tc[i] != null && (wagon_tc[i].need_to_station || wagon_tc[i].has_broken_wheels))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Wagons marked need_to_station are repaired when this train stands still on a cargo or depot
    /// station (type 3) for repair_time seconds. The cycle ends when a locomotive takes the wagons.
    /// </summary>
    public void repair_train_functionality()
    {
        if (!repair_train_functionality_running && enabled)
        {
            StartCoroutine(repair_train_functionality_coroutine());
        }
    }

    private IEnumerator repair_train_functionality_coroutine()
    {
        repair_train_functionality_running = true;
        ensure_refs();
        // Counted in whole seconds, one per check.
        float time_on_station = 0;
        // The loop ends when the train is disabled or no wagon needs a repair anymore.
        while (enabled && needs_repair())
        {
            yield return check_delay;
            if (!enabled)
                break;
            // The train must be standing, uncrashed, at a type 3 station, and PathAnalizer must
            // confirm that cur lies on that station's path.
            if (speed < 0.01f && !train_collided && station_type_cur == 3 &&
                pathanalizer.check_train_point_is_on_station(cur, station_number_cur, station_path_number_cur))
            {
                time_on_station += 1;
                if (time_on_station >= repair_time)
                {
                    // Every wagon in the train is repaired at once, and each marker tied to a
                    // wagon is hidden.
                    for (int i = 0; i < Real_wagon_count; i++)
                    {
                        wagon_tc[i].need_to_station = false;
                        wagon_tc[i].has_broken_wheels = false;
                        for (int j = 0; j < controls.CTRL.ukazatel_pool.Length; j++)
                        {
                            if (controls.CTRL.ukazatel_pool[j].tc == wagon_tc[i])
                                controls.CTRL.ukazatel_pool[j].gameObject.SetActive(false);
                        }
                    }
                    controls.CTRL.RepairComplete(true);
                }
            }
            else
            {
                // Any failed check resets the count, so the seconds must come in a row.
                time_on_station = 0;
            }
        }
        repair_train_functionality_running = false;
    }

    /// <summary>
    /// Flips a single wagon in place: its sign, its overhangs, the model child and the collider.
    /// </summary>
    private void reverseByWagon(int index)
    {
        // The collision component's direction sign is flipped with the wagon.
        wagon_tc[index].reversed_int = -wagon_tc[index].reversed_int;
        // Extra colliders are switched off while the wagon is flipped and switched on again at the
        // end.
        if (wagon_tc[index].Bad_colliders != null)
        {
            for (int i = 0; i < wagon_tc[index].Bad_colliders.Length; i++)
                wagon_tc[index].Bad_colliders[i].enabled = false;
        }
        // Swapping the overhangs keeps first_axis at the end that now faces the head.
        float temp_axis = wagon_tc[index].first_axis;
        wagon_tc[index].first_axis = wagon_tc[index].third_axis;
        wagon_tc[index].third_axis = temp_axis;
        // The model child toggles between its built pose and a pose turned 180° and shifted by
        // second_axis.
        if (wagon[index].transform.GetChild(0).localPosition.z != 0)
        {
            wagon[index].transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
            wagon[index].transform.GetChild(0).localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            wagon[index].transform.GetChild(0).localRotation = Quaternion.Euler(0, 180, 0);
            wagon[index].transform.GetChild(0).localPosition = new Vector3(0, 0, wagon_tc[index].second_axis);
        }
        // The same mirror about the wagon middle as in Start: the new z is second_axis minus the
        // old z.
        reverse_collider.z = 2 * (wagon_tc[index].second_axis * 0.5f - wagon[index].GetComponent<BoxCollider>().center.z);
        wagon[index].GetComponent<BoxCollider>().center += reverse_collider;
        if (wagon_tc[index].Bad_colliders != null)
        {
            for (int i = 0; i < wagon_tc[index].Bad_colliders.Length; i++)
                wagon_tc[index].Bad_colliders[i].enabled = true;
        }
    }

    //////////SAVE / LOAD//////////
    /// <summary>
    /// The consist is rebuilt from the saved wagon ids. Only an enabled train, the current owner of
    /// its wagons, puts its per-wagon state back and sets the wagons on the track.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        // Trains with no saved entry keep their current state.
        if (!data.FreeTrains.ContainsKey(name))
            return;
        ensure_refs();
        FreeTrainData d = data.FreeTrains[name];
        // Running coroutines are stopped so that the flags below match the loaded state.
        StopAllCoroutines();
        hide_train_running = false;
        repair_train_running = false;
        repair_train_functionality_running = false;

        enabled = d.enabled;
        train_id = d.train_id;
        start_cur = d.start_cur;
        start_increment = d.start_increment;
        Real_wagon_count = d.Real_wagon_count;
        // The arrays grow only if the saved consist is larger; smaller consists reuse the existing
        // arrays.
        if (Real_wagon_count > wagon.Length)
            allocate(Real_wagon_count);
        if (d.wagon_id != null)
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                // Wagons are found by saved id; an id that is not found leaves that slot
                // unchanged.
                TrainCollisionMain tc = controls.CTRL.GetWagonByID(d.wagon_id[i]);
                if (tc == null)
                    continue;
                wagon_tc[i] = tc;
                wagon[i] = tc.GetComponent<Rigidbody>();
                wagon_parent[i] = tc.transform.childCount > 0 ? tc.transform.GetChild(0).gameObject : tc.gameObject;
            }
        }
        after_collision_speed_multiplier = d.after_collision_speed_multiplier;
        G_force_mult = d.G_force_mult;
        train_collided = d.train_collided;
        speed = d.speed;
        // A saved sign of 0 is read as forward.
        speed_sign = d.speed_sign == 0 ? 1 : d.speed_sign;
        increment = d.increment;
        cur = d.cur;
        pos = d.pos;
        pos_for_reverse = d.pos_for_reverse;
        station_side_cur = d.station_side_cur;
        station_number_cur = d.station_number_cur;
        station_path_number_cur = d.station_path_number_cur;
        station_type_cur = d.station_type_cur;
        // The saved ring replaces the current one, and its count follows the saved length.
        if (d.points_passed != null)
        {
            points_passed = d.points_passed;
            points_passed_increment = d.points_passed_increment;
            points_passed_count = points_passed.Length - 2;
        }
        points_passed_cur = d.points_passed_cur;
        lastblock = d.lastblock;
        lastpoint = d.lastpoint;
        if (d.wagon_collided != null)
        {
            for (int i = 0; i < Real_wagon_count && i < d.wagon_collided.Length; i++)
                wagon_collided[i] = d.wagon_collided[i];
        }
        repair_train_state = d.repair_train_state;

        // A disabled or empty train keeps only the data; its wagons belong to another train.
        if (!enabled || Real_wagon_count == 0)
            return;

        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon[i].gameObject.SetActive(true);
            // A wagon whose saved orientation differs is flipped before set_axis_distances,
            // because a flip swaps its overhangs.
            if (d.wagon_reversed_int != null && wagon_tc[i].reversed_int != d.wagon_reversed_int[i])
            {
                reverseByWagon(i);
            }
            wagon_tc[i].index = i;
            wagon_tc[i].ftcur = this;
            wagon_tc[i].set_collision_func_to_free_simple();
            if (d.need_to_station != null)
                wagon_tc[i].need_to_station = d.need_to_station[i];
            if (d.has_broken_wheels != null)
                wagon_tc[i].has_broken_wheels = d.has_broken_wheels[i];
            if (d.userType != null)
                wagon_tc[i].userType = d.userType[i];
            wagon_tc[i].collided = wagon_collided[i];
            // Marks the wagon as already restored from the save.
            wagon_tc[i].alreadyLoaded = true;
        }
        set_axis_distances();

        // place_wagons resets the trailing point and block to the tail, so the saved values are
        // put back afterwards.
        int keep_lastpoint = lastpoint;
        int keep_lastblock = lastblock;
        place_wagons();
        lastpoint = keep_lastpoint;
        lastblock = keep_lastblock;

        for (int i = 0; i < Real_wagon_count; i++)
        {
            // Crashed wagons get their saved physics pose over the track pose.
            if (wagon_collided[i] && d.wagonRBPosition != null)
            {
                wagon_tc[i].SetCollidedProperties();
                wagon[i].transform.position = d.wagonRBPosition[i];
                wagon[i].transform.rotation = d.wagonRBRotation[i];
                wagon[i].velocity = d.wagonRBVelocity[i];
                wagon[i].angularVelocity = d.wagonRBAngularVelocity[i];
            }
            if (d.wagonGameObjectActive != null)
                wagon[i].gameObject.SetActive(d.wagonGameObjectActive[i]);
        }
        // A crashed train gets its brake back, and one crash collider is set at its first derailed
        // wagon.
        if (train_collided)
        {
            crash_brake_force = brake_force;
            for (int i = 0; i < Real_wagon_count; i++)
            {
                if (wagon_collided[i])
                {
                    CrashCollidersManager.CCM.SetCollider(pos, train_id, wagon_tc[i]);
                    break;
                }
            }
        }
        // Interrupted coroutines are restarted; the crane repair starts again from its first
        // stage.
        if (d.hide_train_running)
            StartCoroutine(Hide_Train_After_Collision());
        if (d.repair_train_running)
            StartCoroutine(repair_train_coroutine());
        // The depot watcher also starts for any wagon still flagged, even if it was not running
        // when saved.
        if (d.repair_train_functionality_running || needs_repair())
            repair_train_functionality();
    }

    public void SaveData(ref GameData data)
    {
        // If an entry already exists under this name, the first one written is kept.
        if (data.FreeTrains.ContainsKey(name))
            return;
        FreeTrainData s = new FreeTrainData();
        s.enabled = enabled;
        s.train_id = train_id;
        s.Real_wagon_count = Real_wagon_count;
        s.after_collision_speed_multiplier = after_collision_speed_multiplier;
        s.G_force_mult = G_force_mult;
        s.train_collided = train_collided;
        s.speed = speed;
        s.speed_sign = speed_sign;
        s.increment = increment;
        s.station_side_cur = station_side_cur;
        s.station_number_cur = station_number_cur;
        s.station_path_number_cur = station_path_number_cur;
        s.station_type_cur = station_type_cur;
        s.cur = cur;
        s.start_cur = start_cur;
        s.start_increment = start_increment;
        s.pos = pos;
        s.pos_for_reverse = pos_for_reverse;
        s.points_passed = points_passed;
        s.points_passed_increment = points_passed_increment;
        s.points_passed_cur = points_passed_cur;
        s.lastblock = lastblock;
        s.lastpoint = lastpoint;
        s.repair_train_running = repair_train_running;
        s.repair_train_state = repair_train_state;
        s.hide_train_running = hide_train_running;
        s.repair_train_functionality_running = repair_train_functionality_running;

        // Per-wagon arrays hold only the wagons in use, not the full capacity.
        s.wagon_collided = new bool[Real_wagon_count];
        s.first_axis_distance = new float[Real_wagon_count];
        s.collision_type = new byte[Real_wagon_count];
        s.wagon_id = new int[Real_wagon_count];
        s.userType = new byte[Real_wagon_count];
        s.need_to_station = new bool[Real_wagon_count];
        s.has_broken_wheels = new bool[Real_wagon_count];
        s.wagon_reversed_int = new int[Real_wagon_count];
        s.wagonGameObjectActive = new bool[Real_wagon_count];
        s.wagonRBPosition = new Vector3[Real_wagon_count];
        s.wagonRBRotation = new Quaternion[Real_wagon_count];
        s.wagonRBVelocity = new Vector3[Real_wagon_count];
        s.wagonRBAngularVelocity = new Vector3[Real_wagon_count];
        for (int i = 0; i < Real_wagon_count; i++)
        {
            s.wagon_collided[i] = wagon_collided[i];
            s.first_axis_distance[i] = first_axis_distance[i];
            s.collision_type[i] = wagon_tc[i].collision_type;
            s.wagon_id[i] = wagon_tc[i].wagon_id;
            s.userType[i] = wagon_tc[i].userType;
            s.need_to_station[i] = wagon_tc[i].need_to_station;
            s.has_broken_wheels[i] = wagon_tc[i].has_broken_wheels;
            s.wagon_reversed_int[i] = wagon_tc[i].reversed_int;
            // Saves whether the wagon was hidden, so a train hidden after a crash stays hidden on
            // load.
            s.wagonGameObjectActive[i] = wagon[i].gameObject.activeSelf;
            // Physics poses are kept only for crashed wagons; the others are rebuilt from the track.
            if (wagon_tc[i].collided)
            {
                s.wagonRBPosition[i] = wagon[i].transform.position;
                s.wagonRBRotation[i] = wagon[i].transform.rotation;
                s.wagonRBVelocity[i] = wagon[i].velocity;
                s.wagonRBAngularVelocity[i] = wagon[i].angularVelocity;
            }
        }
        // The entry is keyed by the object's name, which LoadData looks up.
        data.FreeTrains.Add(name, s);
    }
}
