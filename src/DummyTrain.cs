/*
 * Moves an AI train along the shared point graph held by PathAnalizer. Each physics step it
 * updates a speed, moves a head position forward by speed times step time, and places every wagon
 * behind that head by distances measured along a ring buffer of recently passed points. Awake
 * builds the door tables and the trigger collider, Start copies the graph arrays and places the
 * train at start_cur, and FixedUpdate then alternates between a speed update and moving the head
 * and wagons. Trains far from the main train update only once every deltaMult fixed steps, with a
 * proportionally larger time step. Coroutines guarded by the *_running flags handle station stops,
 * emergency stops, reversal, crashes, breakdown, repair and hand-over of the wagons to a
 * FreeTrain, and several of them keep a state counter so LoadData can resume them part way. Block
 * reservations and point occupation are kept in step with PathAnalizer as the head crosses
 * semaphores and the tail leaves blocks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Saved and restored through LoadData and SaveData, keyed by the GameObject name in
/// GameData.DummyTrains.
/// </summary>
public class DummyTrain : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Static, so it is shared by every instance. When a train has more children than this, Awake
    /// raises it, and the raised value stays for every train created later.
    /// </summary>
    private static int Max_wagon_count = 24;
    /// <summary>
    /// Static and shared by every instance. Awake overwrites it from DataSettings and LoadData from
    /// the saved array length minus 2. The ring buffers hold points_passed_count + 2 entries, so
    /// valid ring indices run from 0 to points_passed_count + 1, and every wrap in this class uses
    /// those two bounds.
    /// </summary>
    private static int points_passed_count = 240;

    [System.NonSerialized]
    public int seed = -1;
    public string sourceName;

    //////////CONSTANTS//////////
    private float dist_to_main_for_refresh = 1440000; //dist_to_main_for_refresh = 1200 ^ 2
    public bool is_electric = true;
    public bool allow_random_wagon_reverse = true;
    public float power_mult = 1.0f;
    public float timeBrakeBySnow;
    public string engine_sound = "dummyengine";
    public string svistok_sound = "svistok_er2";
    public string tifon_sound = "tifon_er2";
    /// <summary>
    /// When false, a train left in the reversed state is flipped back by
    /// reverse_not_double_sided_train once it has stood still.
    /// </summary>
    public bool doudleSided = true;
    /// <summary>
    /// Scratch vector. Only z is written, and it is used to shift a wagon's BoxCollider center when
    /// the wagon is turned end for end.
    /// </summary>
    private Vector3 reverse_collider = new Vector3(0, 0, 0);
    /// <summary>
    /// Gap added between one wagon's third axis and the next wagon's first axis when
    /// first_axis_distance is built.
    /// </summary>
    public float between_wagon_distance = 0.4f;
    public int train_id;
    /// <summary>
    /// 1 while the train runs forward and -1 after a collision pushes it backward. It selects the
    /// first_axis delegate and multiplies engine force in the force formulas.
    /// </summary>
    public int speed_sign = 1;
    public float speed_max = 55.0f;
    public bool use_yellow_speed_limit = true;
    public bool not_listen_user_request;
    public bool not_hide_after_crash;
    public int crazy_train_critical_wagon_start = 2;

    //////////DINAMICS//////////
    private float accel = 0.2f;
    /// <summary>
    /// Electrification factor of the current point, read from PathAnalizer in setpos and Start and
    /// while moving. Force_Calculate_Electric copies it into power_mult, so a value below 0.5 at
    /// standstill starts the breakdown handling there.
    /// </summary>
    private float electric_power_mult;
    /// <summary>
    /// Recomputed every speed update in FixedUpdate as the speed drop per step needed to stop
    /// before the semaphore. The initial value is always overwritten before use.
    /// </summary>
    public float brake_accel = 1.0f;
    /// <summary>
    /// Near the main train, a required deceleration above this starts Emergency_Stop and is clamped
    /// to it. collider_pos also uses half of it to size the look-ahead distance.
    /// </summary>
    public float max_brake_accel = 1.3f;
    public int svistok;
    public int tifon;
    /// <summary>
    /// Margin subtracted from the distance to next_block_semaphore before braking is computed.
    /// Service_Stop sets it to half that distance while it runs and then restores 4.
    /// </summary>
    private float dist_to_semaphore = 4;

    //////////NUM_WAGONS//////////
    public int Real_wagon_count;
    /// <summary>
    /// Toggled by reverse(). dummy_go_to_line_with_raycast re-derives it from whether the first
    /// wagon's mesh child has a z offset.
    /// </summary>
    public bool reversed;
    /// <summary>
    /// Point just behind the last axis. reverse() swaps it with pos so that the old tail becomes
    /// the new head.
    /// </summary>
    public Vector3 pos_for_reverse;
    /// <summary>
    /// Direction of travel along the point graph, passed with cur to every get_next_point call.
    /// </summary>
    public int increment = 1;
    private Rigidbody tempwagon;
    private TrainCollisionMain tempwagon_tc;

    //////////WAGONS//////////
    public Rigidbody[] wagon;
    public GameObject[] wagon_parent;
    /// <summary>
    /// Per-wagon velocity from the last movement step (position change divided by deltaTime). It is
    /// copied to the rigidbody only on full-rate steps.
    /// </summary>
    public Vector3[] wagon_vel;
    /// <summary>
    /// Position of each wagon's front axis on the track. wagon_pos_2 holds the second axis, and
    /// wagon_dir runs from the second axis to the front axis.
    /// </summary>
    public Vector3[] wagon_pos;
    public Vector3[] wagon_pos_2;
    public Vector3[] wagon_dir;
    public TrainCollisionMain[] wagon_tc;
    /// <summary>
    /// Wagons marked here keep their physics pose: setpos, reverse and FixedUpdate skip
    /// repositioning them.
    /// </summary>
    public bool[] wagon_collided;
    public bool train_collided;
    public bool train_hidden;
    /// <summary>
    /// Distance along the track from the previous anchor (pos for wagon 0, otherwise the previous
    /// wagon's second axis) to this wagon's front axis. For example, wagon 0 with first_axis 2
    /// gives 2, and a wagon whose predecessor has third_axis 3, with its own first_axis 2 and a gap
    /// of 0.4, gives 5.4.
    /// </summary>
    public float[] first_axis_distance;
    public float[] second_axis_distance;
    /// <summary>
    /// Third axis of the last wagon, used to find pos_for_reverse behind the tail.
    /// </summary>
    public float last_axis_distance;

    //////////SPEED//////////
    public float speed;
    /// <summary>
    /// Current speed cap. Station, service, yellow-signal and trigger logic lower it, and it
    /// returns to speed_max when those conditions clear.
    /// </summary>
    public float speed_max_cur;
    /// <summary>
    /// Cap applied while the block after next is occupied or reserved. Start fills it from
    /// ObjectsGenerator or from speed_max.
    /// </summary>
    private float yellow_speed_limit;
    public float engine_force = 30000;
    public float brake_force = 200000;

    //////////CRAZY_TRAIN//////////
    public bool crazy_train;

    //////////LIGHTS//////////
    public bool headlight_status;
    public bool insidelight_status;

    //////////STATIONS//////////
    public int station_type_to_use; //btw this var must be the same for DummyTrain and MainTrain
    /// <summary>
    /// Station numbers visited in a cycle when station_type_to_use is -1.
    /// cur_station_to_stop_in_list is the next expected entry.
    /// </summary>
    public int[] station_to_stop_list;
    private int cur_station_to_stop_in_list;
    private int station_path_cur;
    private int station_num_cur;
    public int station_stops_count;

    ///////////////////////
    //////////TRAIN//////////
    private float dist_to_brake;
    [System.NonSerialized]
    public float length_not_enough_for_repair;

    //////////KOEF//////////
    private float R_force;
    private float force_air_resistance;
    private float force_friction;
    public float engine_force_mult;
    /// <summary>
    /// Extra retarding force subtracted in every force formula. Stop coroutines set it to
    /// brake_force and clear it again when they finish.
    /// </summary>
    public float crash_brake_force;
    /// <summary>
    /// The force model gives air resistance koef_air_resistance·speed², friction
    /// koef_friction·speed, and acceleration R_force/mass. At speed 20 that is 1600 + 1400, so an
    /// electric train at power 1 gets R = 30000 − 3000 = 27000 and an acceleration of 0.135 per
    /// update at curMult 1.
    /// </summary>
    public float koef_air_resistance = 4;
    public float koef_friction = 70;
    public float mass = 200000;

    //////////POINTS//////////
    private Vector3[] points;
    /// <summary>
    /// Compared with increment at a semaphore to detect entering a station from that side.
    /// First_axis_pos_for_repair treats points whose value is -10 as limits of the usable space.
    /// </summary>
    private int[] station_border;
    private int[][] station_type;
    /// <summary>
    /// -1 means no reservation is held. FixedUpdate also handles -2 returned by
    /// early_switch_before_end_station, which only clears need_early_reserve.
    /// </summary>
    private int reserved_point = -1;
    private int early_reserved_point = -1;
    private bool need_early_reserve;

    private int[] prev_point;
    private int[] next_point;
    private int[] is_switch;
    private int[] switch_increment;

    //////////DOOR//////////
    public byte door_open_type = 0;
    /// <summary>
    /// Flat list of every door on every wagon, with door_start_pos, door_end_pos, doors_side and
    /// door_mult indexed in parallel. Awake fills them.
    /// </summary>
    private Transform[] doors_trans;
    private int[] doors_side;
    public bool doors_side_invert;
    private bool doors_status;
    private bool doors_moving;
    private Vector3[] door_start_pos;
    private Vector3[] door_end_pos;
    /// <summary>
    /// Per-point station side, from PathAnalizer. First_axis_pos stores the signed side for the
    /// current stop in station_side_cur.
    /// </summary>
    private int[][] station_side;
    /// <summary>
    /// 0 opens doors on both sides. Otherwise a door opens only when its side, times the first
    /// wagon's reversed_int, equals this value (door type 2 ignores reversed_int).
    /// </summary>
    private int station_side_cur;
    /// <summary>
    /// Animation progress, 0 closed and 1 open. Station_Stop changes it by frame time, and
    /// reverse_and_go_away waits for it to fall to near 0 before reversing.
    /// </summary>
    private float door_anim;
    /// <summary>
    /// Sign of the rotation for hinged doors. Its Length is also used as the test for whether this
    /// train has any doors at all.
    /// </summary>
    private float[] door_mult;
    public float door_open_ampl = 0.45f;
    private Quaternion door_rot;
    private delegate void delegate_door_animation();
    private delegate_door_animation door_animation;

    //////////POS//////////
    public int start_cur = 0;
    public int start_increment = 1;
    public int cur;
    /// <summary>
    /// Ring index from which axis_pos starts its backward search. Each axis_pos call moves it
    /// further back, so it must be reset to points_passed_cur before the wagons are placed front to
    /// back.
    /// </summary>
    public int points_passed_wagon_cur;
    /// <summary>
    /// Distance the head moves in the current update, speed·deltaTime. It is zero when setpos and
    /// reverse call the first_axis functions, so those calls return pos without advancing.
    /// </summary>
    public float calc_speed;
    /// <summary>
    /// Front axis position of the head wagon, always lying on the segment between the newest ring
    /// point and cur.
    /// </summary>
    public Vector3 pos;
    private Vector3 axis_P;
    private Vector3 pos_temp;

    private PathAnalizer pathanalizer;
    [System.NonSerialized]
    public int[] points_passed;
    [System.NonSerialized]
    public int[] points_passed_increment;
    public int points_passed_cur;

    private int[] blocks;
    private int[] points_block;
    private int[] semaphore;
    /// <summary>
    /// Point at the end of the block ahead, which is reserved before the train may run freely.
    /// next_block_semaphore is its signal point and next_next_block_point the block after it.
    /// </summary>
    public int next_block_point;
    public int last_next_block_point;
    public int last_reserved_next_block_point;
    public int next_next_block_point;
    public int next_block_semaphore;

    /// <summary>
    /// Set when the head reaches a semaphore point, so the next point crossed is occupied and the
    /// next block reserved exactly once.
    /// </summary>
    private bool semaphore_passed = true;
    /// <summary>
    /// Block and point last recorded at the tail. A change from these triggers deoccupy_and_switch
    /// for the block left behind.
    /// </summary>
    private int lastblock = -1;
    private int lastpoint = -1;

    //////////CONTROL//////////
    public bool station;
    public bool station_loading;
    /// <summary>
    /// Update interval, in fixed steps, for trains far from the main train. deltaMultNearCollision
    /// is used instead while a trigger contact is active. curMult multiplies acceleration so that a
    /// coarse update gains as much speed as that many fine ones.
    /// </summary>
    private int deltaMult = 50;
    private int deltaMultNearCollision = 12;
    private int curMult = 1;
    /// <summary>
    /// True while last_reserved_next_block_point is reserved by this train. It is checked before
    /// reserving or releasing, so the block is never reserved twice.
    /// </summary>
    private bool reserved;
    /// <summary>
    /// Ring index of the point found by the last axis_pos call. After the wagon loop it refers to
    /// the tail, which is why lastpoint and lastblock are read from it.
    /// </summary>
    private int sec_point;
    private int sec_point_next;
    private Vector3 ret_pos;
    private int increment_next;
    public int cur_next;
    public bool service_train;
    public bool was_switch_in_same_direction;
    private Vector3 horn_height = new Vector3(0, 3, 0);

    //////////GENERATOR//////////
    private ObjectsGenerator objgen;

    //////////TIME//////////
    private float deltaTime; //multiple 0.02f for 10, 20, 50
    private float deltaCount;
    /// <summary>
    /// Squared distance from the main train's first wagon to pos, compared with
    /// dist_to_main_for_refresh.
    /// </summary>
    private float distToMaintrain;
    private int point_to_check;
    private int block_to_check;

    //////////MULTITHREADS//////////
    private bool lastoccupation = false;
    private bool hide_train_running = false;
    private bool check_collision_running = false;
    private bool ask_reverse_action_running = false;
    public bool emergency_stop_running = false;
    public bool reverse_and_go_away_running = false;
    public bool repair_train_running = false;
    public bool service_stop_running = false;
    public bool convert_to_freetrain_running = false;
    public bool reverse_not_double_sided_train_running = false;
    public bool force_crash_train_running = false;
    public bool dummy_go_to_line_running = false;
    public bool dummy_go_to_line_with_raycast_running = false;
    public bool brakedown_train_running = false;
    /// <summary>
    /// Resume counters: each coroutine counts the sections it has passed, and when it is restarted
    /// with that count it skips the yields of earlier sections.
    /// </summary>
    public int reverse_and_go_away_state = 0;
    public int Station_Stop_state = 0;
    public int repair_train_state = 0;
    public int convert_to_freetrain_state = 0;
    public bool curoccupation = false;
    /// <summary>
    /// Reassigned by both station coroutines with a random dwell time, and also waited on by
    /// Hide_Train_After_Collision.
    /// </summary>
    private WaitForSeconds delay = new WaitForSeconds(10);
    private WaitForSeconds check_occupation_delay = new WaitForSeconds(1);
    private WaitForSeconds emergency_stop_delay = new WaitForSeconds(10);
    private WaitForSeconds hide_train_delay = new WaitForSeconds(20);
    private WaitForSeconds hide_train_wagon_delay = new WaitForSeconds(0.2f);
    private WaitForSeconds go_away_delay = new WaitForSeconds(5);
    private WaitForSeconds try_to_reverse_delay = new WaitForSeconds(30);
    private Ray ray;
    private RaycastHit horn_hit;
    private DummyTrain horn_dummy;
    private LayerMask mask;

    //////////SOUNDS//////////
    public bool near_main_status = false;
    public bool near_collision_status = false;
    private AudioManager audiomanager;
    private float max_sound_distance;
    public bool near_main_status_last;


    /////COLLIDER/////
    private BoxCollider collider;
    /// <summary>
    /// Set by OnTriggerStay when the trigger touches a wagon. Emergency_Stop clears it and keeps
    /// braking for as long as contacts set it again.
    /// </summary>
    public bool collider_ahead = false;

    private Quaternion quat;

    /// <summary>
    /// Random 1 to 40 second delay chosen on first start, so trains do not all switch their lights
    /// at the same moment.
    /// </summary>
    private WaitForSeconds light_switch_time_shift;

    private delegate void delegate_Force_Calculate(); //интерфейс для функции расчета силы
    /// <summary>
    /// Chosen in Awake: the electric or diesel formula. FixedUpdate calls it only while the next
    /// block is reserved.
    /// </summary>
    private delegate_Force_Calculate Force_Calculate; //тип функции расчета силы, соответствует интерфейсу

    private delegate Vector3 delegate_first_axis(); //интерфейс для указания расчета положения первой оси
    /// <summary>
    /// Points to first_axis_pos while speed_sign is 1 and to first_axis_pos_backward while it is
    /// -1. Each call moves pos by calc_speed along the ring.
    /// </summary>
    private delegate_first_axis first_axis; //тип функции расчета первой оси, соответствует интерфейсу

    private delegate bool delegate_station_check(int station_type_cur); //интерфейс для проверки станций
    /// <summary>
    /// Set in Start from station_type_to_use: all passenger stations, an exact type match, or the
    /// cyclic list.
    /// </summary>
    private delegate_station_check station_check; //тип функции проверки станций, соответствует интерфейсу

    private delegate int delegate_set_switch_to_free_way_and_find_next_block_point(int cur, int increment, out int next_semaphore); //интерфейс для функции
    /// <summary>
    /// Set in Start from station_type_to_use, service_train, crazy_train and whether PathAnalizer
    /// has side passenger stations. First_axis_pos calls it at every semaphore.
    /// </summary>
    private delegate_set_switch_to_free_way_and_find_next_block_point set_switch_to_free_way_and_find_next_block_point; //тип функции установки стрелки в соответствии с маршрутом и поиска следующего блока

    private delegate int delegate_early_set_switch_to_free_way(int cur, int increment, int train_id); //интерфейс для функции
    private delegate_early_set_switch_to_free_way early_set_switch_to_free_way; //тип функции установки стрелки заранее

    private delegate void delegate_check_if_need_to_turn(int cur, int increment, int train_id);
    /// <summary>
    /// Set in Start to PathAnalizer's electric variant for electric trains and to the plain variant
    /// otherwise.
    /// </summary>
    private delegate_check_if_need_to_turn check_if_need_to_turn;

    /// <summary>
    /// Zero uses the plain texture path, a positive value loads that version folder, and a negative
    /// value picks random versions 1 to −texture_version per train or per freight wagon.
    /// </summary>
    public int texture_version = 0;
    /// <summary>
    /// Cleared by set_texture, so texture, cargo and random wagon reversal are set up only on the
    /// first Start. Later Starts of a pooled instance replay reversed_at_start instead.
    /// </summary>
    private bool first_start = true;
    /// <summary>
    /// Retextures each renderer whose shared material is named "train". It turns the renderer's
    /// parent name into a texture file name, tries versioned folders before the plain one, and
    /// applies the result through a MaterialPropertyBlock so the shared material's texture stays
    /// untouched. It also applies per-wagon colour tints and, at night, the inside emission
    /// texture.
    /// </summary>
    private void set_texture()
    {
        if (!first_start)
        {
            return;
        }
        first_start = false;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        Texture t;
        MaterialPropertyBlock proprt = new MaterialPropertyBlock();
        string s;
        string texture_path = "textures\\trains\\";
        int ver = 0;
        bool first_good_ver_wagon = true;
        if (texture_version < 0)
        {
            // Random.Range with ints excludes the maximum, so texture_version -3 gives 1, 2 or 3.
            ver = Random.Range(1, -texture_version + 1);
        }
        bool simple_terrain_shader = controls.CTRL.simple_terrain_shader_value;
        bool use_different_wagon_color_multiplier = controls.CTRL.use_different_wagon_color_multiplier_value;
        // One coin toss per train, passed to every wagon's SetEmissionTex.
        bool is_left_emiss_tex = Random.value > 0.5f;
        float rnd_value = Random.Range(0.7f, 1);
        Color different_color = Random.ColorHSV(0f, 1f, 0f, 0.05f, rnd_value - 0.05f, rnd_value + 0.2f, 0.9f, 1);
        string previous_wagon = "";
        string cur_wagon = "";
        bool dirty_wagon_flag = false;
        for (int j = 0; j < renderers.Length; j++)
        {
            if (renderers[j].sharedMaterial.name != "train")
            {
                continue;
            }
            s = renderers[j].transform.parent.name;
            // Hull meshes only cast shadows. In play mode they get the shadow-caster material, and
            // in every mode they are skipped before any texture is loaded.
            if (s.Contains("hull"))
            {
                if (Application.isPlaying)
                {
                    renderers[j].sharedMaterial = controls.CTRL.shadowCasterTrainMaterial;
                    renderers[j].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                }
                continue;
            }
            else if (simple_terrain_shader && renderers[j].sharedMaterial.name == "train")
            {
                renderers[j].sharedMaterial = controls.CTRL.simpleTrainMaterial;
            }
            t = null;
            dirty_wagon_flag = false;
            if (!s.Contains("hull"))
            {
                if (s.Contains(" "))
                {
                    // Drops everything from the first space, so "name (1)" becomes "name".
                    s = s.Substring(0, s.IndexOf(" "));
                }

                // The replacements below turn part names that have no texture of their own into
                // the name of the texture they share.
                if (s == "sr3low_r2_pantograf" || s == "sr3_r2_pantograf")
                {
                    s = "r2_pantograf";
                }

                if (s.Contains("_base"))
                {
                    s = s.Replace("base", "telejka");
                }

                if (s.Contains("d1_telegka"))
                {
                    s = "d1_telejka";
                }

                if (s.Contains("2te121_telejka"))
                {
                    s = "2et10m_telejka";
                }

                if (s.Contains("2te10m_telegka"))
                {
                    s = "2et10m_telejka";
                }

                if (s.Contains("chs2t_boxes"))
                {
                    s = "chs2t_telejka";
                }

                if (s.Contains("krishka"))
                {
                    s = s.Replace("_krishka", "");
                }

                if (s.Contains("scepka"))
                {
                    s = s.Replace("_scepka", "");
                }

                //for doors
                if (renderers[j].transform.name.Contains("dver"))
                {
                    bool need_door_to_break = false;
                    s = renderers[j].transform.parent.parent.parent.GetChild(0).name;
                    if (s == "parent")
                    {
                        s = renderers[j].transform.parent.parent.GetChild(0).name;
                    }

                    if (s.Contains("red"))
                    {
                        s = "r200_dveri_red";
                        need_door_to_break = true;
                    }

                    if (s.Contains("r200") && !need_door_to_break)
                    {
                        s = "r200_dveri";
                        need_door_to_break = true;
                    }

                    if (s.Contains("d1") && !need_door_to_break)
                    {
                        s = "d1_golovnoi";
                        need_door_to_break = true;
                    }

                    if (s.Contains("r2") && !need_door_to_break)
                    {
                        s = "r2_doors";
                        need_door_to_break = true;
                    }

                    if (s.Contains("sr3") && !need_door_to_break)
                    {
                        s = "sr3_dveri";
                        need_door_to_break = true;
                    }

                    if (s.Contains("dr1") && !need_door_to_break)
                    {
                        s = "dr1_pricepnoi";
                        need_door_to_break = true;
                    }
                }

                // Random versions: each freight wagon rerolls ver with a 30% chance, otherwise
                // keeping the previous wagon's value. Covered wagons are capped at version 3, and
                // these wagons are flagged for a stronger tint. Passenger wagons roll once per
                // train.
                if (texture_version < 0)
                {
                    //for wagons
                    if (s.Contains("vagon_kritii") ||
                        s.Contains("vagon_poluvagon") ||
                        s.Contains("vagon_cisterna") ||
                        s.Contains("vagon_hopper") ||
                        s.Contains("vagon_platforma") ||
                        s.Contains("vagon_lesovoz"))
                    {
                        if (Random.value > 0.7f)
                        {
                            // Int range 1 to 5.
                            ver = Random.Range(1, 6);
                        }
                        if (ver >= 4 && s.Contains("vagon_kritii"))
                        {
                            ver = 3;
                        }
                        dirty_wagon_flag = true;
                    }

                    if (s.Contains("vagon_passenger"))
                    {
                        if (first_good_ver_wagon)
                        {
                            ver = Random.Range(1, 6);
                            first_good_ver_wagon = false;
                        }
                    }
                    // Counts down from ver to 2, so for ver 3 it tries v3 and then v2. Version 1
                    // and ver 0 load nothing here and fall back to the plain path below.
                    for (int try_ver = ver; try_ver > 1; try_ver--)
                    {
                        t = Resources.Load(texture_path + "v" + try_ver.ToString() + "\\" + s) as Texture;
                        if (t != null)
                        {
                            break;
                        }
                    }
                }

                if (texture_version > 0)
                {
                    t = Resources.Load(texture_path + "v" + texture_version.ToString() + "\\" + s) as Texture;
                }

                if (t == null)
                {
                    t = Resources.Load(texture_path + s) as Texture;
                }

                // Last fallback: a bogie or pantograph without its own texture uses the texture of
                // the body name without the suffix.
                if (t == null)
                {
                    if (s.Contains("_telejka"))
                    {
                        s = s.Replace("_telejka", "");
                        t = Resources.Load(texture_path + s) as Texture;
                    }
                    if (s.Contains("_pantograf"))
                    {
                        s = s.Replace("_pantograf", "");
                        t = Resources.Load(texture_path + s) as Texture;
                    }
                }

                if (t != null)
                {
                    renderers[j].GetPropertyBlock(proprt);
                    proprt.SetTexture("_MainTex", t);

                    // Tint per wagon: renderers are grouped by an ancestor name, and a new random
                    // colour is drawn only when that name changes, so all parts of one wagon share
                    // a colour. Freight wagons get a wider range and log loads stay white.
                    if (!simple_terrain_shader && use_different_wagon_color_multiplier)
                    {
                        renderers[j].sharedMaterial.EnableKeyword("_COLOR_ENABLED");
                        // Climbs past the intermediate "parent" and "doors" levels so that a door
                        // or body part resolves to its wagon's name.
                        cur_wagon = renderers[j].transform.parent.parent.name;
                        if (cur_wagon == "parent")
                        {
                            cur_wagon = renderers[j].transform.parent.parent.parent.name;
                        }
                        if (cur_wagon == "doors")
                        {
                            cur_wagon = renderers[j].transform.parent.parent.parent.parent.name;
                        }
                        if (cur_wagon != previous_wagon)
                        {
                            previous_wagon = cur_wagon;
                            if (dirty_wagon_flag)
                            {
                                different_color = Random.ColorHSV(0f, 1f, 0f, 0.1f, rnd_value - 0.1f, rnd_value + 0.3f, 0.8f, 1f);
                                if (s.Contains("brevna"))
                                {
                                    different_color = Color.white;
                                }
                            }
                            else
                            {
                                different_color = Random.ColorHSV(0f, 1f, 0f, 0.05f, rnd_value - 0.05f, rnd_value + 0.2f, 0.9f, 1);
                            }
                        }
                        proprt.SetColor("_Color", different_color);
                    }

                    renderers[j].SetPropertyBlock(proprt);
                }

            }
        }
        // Runs only in night mode and only for trains that have doors. The same is_left_emiss_tex
        // value goes to every wagon.
        if (controls.CTRL.night_mode_value > 0 && door_mult.Length != 0)
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                if (controls.CTRL.IsTimeToInsideLight())
                {
                    wagon_tc[i].SetEmissionTex(true, is_left_emiss_tex);
                }
                else
                {
                    wagon_tc[i].SetEmissionTex(false, is_left_emiss_tex);
                }
            }
        }
    }

    /// <summary>
    /// Restores a saved train by name. reverse() must run before cur, increment, pos and the ring
    /// are loaded, because reverse() rewrites all of them. Coroutines are then restarted from their
    /// saved states, per-wagon state is applied, and the wagons are placed again with setpos.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.DummyTrains.ContainsKey(name))
        {
            // Shows the wagons of the current count before Real_wagon_count is replaced by the
            // saved one.
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_parent[i].SetActive(true);
            }
            DummyTrainData load_data = data.DummyTrains[name];
            sourceName = load_data.sourceName;
            enabled = load_data.enabled;
            train_id = load_data.train_id;
            seed = load_data.seed;
            start_cur = load_data.start_cur;
            start_increment = load_data.start_increment;
            Real_wagon_count = load_data.Real_wagon_count;
            // Speed and calc_speed are zeroed so that reverse() moves nothing while flipping the
            // wagon order. Speed is then read from the save a few lines later anyway.
            if (reversed != load_data.reversed && enabled)
            {
                float temp_speed = speed;
                speed = 0;
                calc_speed = 0;
                reverse();
                speed = temp_speed;
            }
            reserved_point = load_data.reserved_point;
            early_reserved_point = load_data.early_reserved_point;
            need_early_reserve = load_data.need_early_reserve;
            train_collided = load_data.train_collided;
            train_hidden = load_data.train_hidden;
            speed = load_data.speed;
            speed_sign = load_data.speed_sign;
            crash_brake_force = load_data.crash_brake_force;
            station_side_cur = load_data.station_side_cur;
            cur = load_data.cur;
            increment = load_data.increment;
            pos = load_data.pos;
            pos_for_reverse = load_data.pos_for_reverse;
            points_passed = load_data.points_passed;
            points_passed_increment = load_data.points_passed_increment;
            points_passed_cur = load_data.points_passed_cur;
            // Keeps the static ring size matching the loaded arrays, whose length may differ from
            // DataSettings.
            points_passed_count = points_passed.Length - 2;
            next_block_point = load_data.next_block_point;
            last_next_block_point = load_data.last_next_block_point;
            last_reserved_next_block_point = load_data.last_reserved_next_block_point;
            next_next_block_point = load_data.next_next_block_point;
            next_block_semaphore = load_data.next_block_semaphore;

            lastblock = load_data.lastblock;
            lastpoint = load_data.lastpoint;

            station = load_data.station;
            station_path_cur = load_data.station_path_cur;
            station_num_cur = load_data.station_num_cur;
            station_loading = load_data.station_loading;
            Station_Stop_state = load_data.Station_Stop_state;

            reserved = load_data.reserved;
            point_to_check = load_data.point_to_check;
            block_to_check = load_data.block_to_check;
            curoccupation = load_data.curoccupation;
            headlight_status = load_data.headlight_status;
            insidelight_status = load_data.insidelight_status;

            wagon_collided = load_data.wagon_collided;

            doors_status = load_data.doors_status;
            doors_moving = load_data.doors_moving;
            door_anim = load_data.door_anim;

            if (load_data.hide_train_running)
                StartCoroutine(Hide_Train_After_Collision());
            if (load_data.repair_train_running)
                StartCoroutine(repair_train_coroutine(load_data.repair_train_start_state));
            service_stop_running = load_data.service_stop_running;
            if (load_data.convert_to_freetrain_running)
                StartCoroutine(convert_to_freetrain(load_data.convert_to_freetrain_start_state));
            // Motion-related coroutines are restarted only for trains that have not crashed.
            if (!train_collided)
            {
                if (load_data.emergency_stop_running)
                    StartCoroutine("Emergency_Stop");
                if (!load_data.reverse_and_go_away_running && load_data.ask_reverse_action_running)
                    StartCoroutine("ask_reverse_action_coroutine");
                if (load_data.reverse_and_go_away_running)
                    StartCoroutine(reverse_and_go_away(load_data.reverse_and_go_away_state_start));
                if (load_data.reverse_not_double_sided_train_running)
                    StartCoroutine(reverse_not_double_sided_train());
                if (load_data.force_crash_train_running)
                    StartCoroutine(force_crash_train());
                if (load_data.dummy_go_to_line_with_raycast_running)
                    StartCoroutine("dummy_go_to_line_with_raycast_coroutine");
                if (load_data.dummy_go_to_line_running)
                    StartCoroutine("dummy_go_to_line");
                if (load_data.brakedown_train_running)
                    StartCoroutine(BrakedownTrain());
            }

            for (int i = 0; i < Real_wagon_count; i++)
            {
                // 0, 1 and 2 select the main, free-simple and dummy collision handlers, the same
                // values SaveData reads from collision_type.
                switch (load_data.collision_type[i])
                {
                    case 0:
                        wagon_tc[i].set_collision_func_to_main();
                        break;
                    case 1:
                        wagon_tc[i].set_collision_func_to_free_simple();
                        break;
                    case 2:
                        wagon_tc[i].set_collision_func_to_dummy();
                        break;
                }

                // Turns each wagon individually until its reversed_int matches the save. Older
                // saves without this array skip it.
                if (load_data.wagon_reversed_int != null && wagon_tc[i].reversed_int != load_data.wagon_reversed_int[i])
                {
                    reverseByWagon(i);
                }

                if (enabled)
                {
                    wagon_tc[i].index = i;
                    if (load_data.need_to_station != null)
                    {
                        wagon_tc[i].need_to_station = load_data.need_to_station[i];
                    }
                    if (load_data.has_broken_wheels != null)
                    {
                        wagon_tc[i].has_broken_wheels = load_data.has_broken_wheels[i];
                    }
                }

                wagon_tc[i].alreadyLoaded = true;
                // Recomputed after reverseByWagon may have swapped a wagon's first and third axes.
                if (i == 0)
                    first_axis_distance[i] = wagon_tc[i].first_axis;
                else
                    first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + between_wagon_distance;
                second_axis_distance[i] = wagon_tc[i].second_axis;

                // Wagons that were inactive when saved stay inactive and get the dummy collision
                // handler.
                wagon[i].gameObject.SetActive(load_data.wagonGameObjectActive[i]);
                if (!load_data.wagonGameObjectActive[i])
                {
                    wagon_tc[i].set_collision_func_to_dummy();
                }
                if (load_data.userType != null)
                {
                    wagon_tc[i].userType = load_data.userType[i];
                }
            }
            last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;

            // With calc_speed at 0, the first_axis call inside setpos returns pos unchanged, so
            // the loaded head position is kept.
            calc_speed = 0;
            set_near_main();

            if (enabled)
            {
                if (headlight_status)
                    TurnOnLights();
                else
                    TurnOffLights();

                TurnOnOffInsideLights(insidelight_status);

                if (speed_sign == -1)
                {
                    first_axis = new delegate_first_axis(this.first_axis_pos_backward);
                }
                else
                {
                    first_axis = new delegate_first_axis(this.first_axis_pos);
                }

                setpos();
                collider_pos();
                if (!train_collided)
                {
                    // The trigger is on when crash colliders are globally enabled, or when the
                    // train is near the main train in realistic mode.
                    collider.enabled = CrashCollidersManager.CCM.enabled || (near_main_status && controls.CTRL.realistic_mode_value);
                }
                if (train_collided)
                {
                    // Crashed wagons get their saved physics pose and velocities back. Only the
                    // first one registers the crash collider with CrashCollidersManager.
                    bool first_collided_wagon = true;
                    for (int i = 0; i < Real_wagon_count; i++)
                    {
                        if (wagon_collided[i])
                        {
                            wagon_tc[i].SetCollidedProperties();
                            wagon[i].transform.position = load_data.wagonRBPosition[i];
                            wagon[i].transform.rotation = load_data.wagonRBRotation[i];
                            wagon[i].velocity = load_data.wagonRBVelocity[i];
                            wagon[i].angularVelocity = load_data.wagonRBAngularVelocity[i];

                            if (first_collided_wagon)
                            {
                                first_collided_wagon = false;
                                CrashCollidersManager.CCM.SetCollider(pos, train_id, wagon_tc[i]);
                            }
                        }
                    }
                }

                // Restarts the station routine, which continues from the saved Station_Stop_state.
                // Types up to 2 use the passenger routine and others the cargo one.
                if (station)
                {
                    if (station_type_to_use <= 2)
                    {
                        StartCoroutine("Station_Stop");
                    }
                    else
                    {
                        StartCoroutine("Station_Stop_Cargo");
                    }

                }
                // The flag is cleared first because Service_Stop exits at once if it finds
                // service_stop_running set.
                if (service_stop_running)
                {
                    service_stop_running = false;
                    StartCoroutine(Service_Stop());
                }
                CoupleActionWithWagon();
            }
            else
            {
                if (headlight_status)
                {
                    TurnOffLights();
                }
                if (insidelight_status)
                {
                    TurnOnOffInsideLights(false);
                }

                // For saves older than 0.802, wagons of a disabled train that have neither ftcur
                // nor mtcur set are hidden and given the dummy handler.
                if (DataPersistenceManager.DPM.GetLoadedGameVersion() < 0.802f)
                {
                    for (int i = 0; i < Real_wagon_count; i++)
                    {
                        if (wagon_tc[i].ftcur == null && wagon_tc[i].mtcur == null)
                        {
                            wagon[i].gameObject.SetActive(false);
                            wagon_tc[i].set_collision_func_to_dummy();
                            wagon_tc[i].alreadyLoaded = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes an entry only if none exists under this name yet, so the first save for a name is
    /// kept. Rigidbody pose and velocity are stored only for wagons marked collided, and LoadData
    /// reads them only for wagons in wagon_collided.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        if (!data.DummyTrains.ContainsKey(name))
        {
            DummyTrainData save_data = new DummyTrainData();
            save_data.sourceName = sourceName;
            save_data.enabled = enabled;
            save_data.train_id = train_id;
            save_data.seed = seed;
            save_data.start_cur = start_cur;
            save_data.start_increment = start_increment;
            save_data.Real_wagon_count = Real_wagon_count;
            save_data.reversed = reversed;
            save_data.reserved_point = reserved_point;
            save_data.early_reserved_point = early_reserved_point;
            save_data.need_early_reserve = need_early_reserve;
            save_data.train_collided = train_collided;
            save_data.train_hidden = train_hidden;
            save_data.speed = speed;
            save_data.speed_sign = speed_sign;
            save_data.crash_brake_force = crash_brake_force;
            save_data.station_side_cur = station_side_cur;
            save_data.cur = cur;
            save_data.increment = increment;
            save_data.pos = pos;
            save_data.pos_for_reverse = pos_for_reverse;
            save_data.points_passed = points_passed;
            save_data.points_passed_increment = points_passed_increment;
            save_data.points_passed_cur = points_passed_cur;
            save_data.next_block_point = next_block_point;
            save_data.last_next_block_point = last_next_block_point;
            save_data.last_reserved_next_block_point = last_reserved_next_block_point;
            save_data.next_next_block_point = next_next_block_point;
            save_data.next_block_semaphore = next_block_semaphore;
            save_data.lastblock = lastblock;
            save_data.lastpoint = lastpoint;
            save_data.station = station;
            save_data.station_path_cur = station_path_cur;
            save_data.station_num_cur = station_num_cur;
            save_data.station_loading = station_loading;
            save_data.Station_Stop_state = Station_Stop_state;
            save_data.station_type_to_use = station_type_to_use;
            save_data.reserved = reserved;
            save_data.point_to_check = point_to_check;
            save_data.block_to_check = block_to_check;
            save_data.curoccupation = curoccupation;
            save_data.headlight_status = headlight_status;
            save_data.insidelight_status = insidelight_status;

            save_data.wagon_collided = wagon_collided;

            save_data.doors_status = doors_status;
            save_data.doors_moving = doors_moving;
            save_data.door_anim = door_anim;
            save_data.hide_train_running = hide_train_running;
            save_data.check_collision_running = check_collision_running;
            save_data.ask_reverse_action_running = ask_reverse_action_running;
            save_data.emergency_stop_running = emergency_stop_running;
            save_data.reverse_and_go_away_running = reverse_and_go_away_running;
            save_data.reverse_and_go_away_state_start = reverse_and_go_away_state;

            save_data.repair_train_running = repair_train_running;
            save_data.repair_train_start_state = repair_train_state;
            save_data.service_stop_running = service_stop_running;
            save_data.convert_to_freetrain_running = convert_to_freetrain_running;
            save_data.convert_to_freetrain_start_state = convert_to_freetrain_state;
            save_data.reverse_not_double_sided_train_running = reverse_not_double_sided_train_running;
            save_data.force_crash_train_running = force_crash_train_running;
            save_data.dummy_go_to_line_with_raycast_running = dummy_go_to_line_with_raycast_running;
            save_data.dummy_go_to_line_running = dummy_go_to_line_running;
            save_data.brakedown_train_running = brakedown_train_running;

            // All per-wagon arrays have Real_wagon_count entries and are indexed in the current
            // head-to-tail order.
            save_data.userType = new byte[Real_wagon_count];
            save_data.collision_type = new byte[Real_wagon_count];
            save_data.need_to_station = new bool[Real_wagon_count];
            save_data.has_broken_wheels = new bool[Real_wagon_count];
            save_data.wagon_reversed_int = new int[Real_wagon_count];
            save_data.wagonGameObjectActive = new bool[Real_wagon_count];
            save_data.wagonRBPosition = new Vector3[Real_wagon_count];
            save_data.wagonRBRotation = new Quaternion[Real_wagon_count];
            save_data.wagonRBVelocity = new Vector3[Real_wagon_count];
            save_data.wagonRBAngularVelocity = new Vector3[Real_wagon_count];

            for (int i = 0; i < Real_wagon_count; i++)
            {
                save_data.collision_type[i] = wagon_tc[i].collision_type;
                save_data.userType[i] = wagon_tc[i].userType;
                save_data.wagonGameObjectActive[i] = wagon[i].gameObject.activeSelf;
                save_data.need_to_station[i] = wagon_tc[i].need_to_station;
                save_data.has_broken_wheels[i] = wagon_tc[i].has_broken_wheels;
                save_data.wagon_reversed_int[i] = wagon_tc[i].reversed_int;

                if (wagon_tc[i].collided)
                {
                    save_data.wagonRBPosition[i] = wagon[i].transform.position;
                    save_data.wagonRBRotation[i] = wagon[i].transform.rotation;
                    save_data.wagonRBVelocity[i] = wagon[i].velocity;
                    save_data.wagonRBAngularVelocity[i] = wagon[i].angularVelocity;
                }
            }
            data.DummyTrains.Add(name, save_data);
        }
    }
    /// <summary>
    /// Before Start has filled wagon_tc (length 0) it reads the components from the child objects
    /// directly. Dictionary.Add throws on a duplicate wagon_id.
    /// </summary>
    public void AddWagonsToDictionary(ref Dictionary<int, TrainCollisionMain> wagon_tc_dictionary)
    {
        if (wagon_tc.Length == 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                wagon_tc_dictionary.Add(transform.GetChild(i).GetComponent<TrainCollisionMain>().wagon_id, transform.GetChild(i).GetComponent<TrainCollisionMain>());
            }
        }
        else
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_tc_dictionary.Add(wagon_tc[i].wagon_id, wagon_tc[i]);
            }
        }

    }


    /// <summary>
    /// Runs only on the first start and not for trains whose name contains "vosstavitelnii". A
    /// platform is empty with a 25% chance (both load children hidden). Otherwise it hides child 1
    /// or child 0 according to ver, which is rerolled with a 30% chance after each platform, so
    /// neighbouring platforms tend to match. A timber wagon is empty with a 50% chance.
    /// </summary>
    private void set_cargo()
    {
        if (!first_start)
        {
            return;
        }
        if (name.Contains("vosstavitelnii"))
        {
            return;
        }

        int ver = Random.Range(0, 2); //Платформа либо без крышки, либо без дна
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).name.Contains("vagon_platforma"))
            {
                bool empty_platform = false;
                if (Random.value > 0.75f) //Пустая платформа
                {
                    empty_platform = true;
                    transform.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
                    transform.GetChild(i).GetChild(0).GetChild(1).gameObject.SetActive(false);
                }
                if (!empty_platform)
                {
                    if (ver == 0)
                    {
                        transform.GetChild(i).GetChild(0).GetChild(1).gameObject.SetActive(false);//дно
                    }
                    else
                    {
                        transform.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);//крышка
                    }
                }
                if (Random.value > 0.7f)
                {
                    ver = Random.Range(0, 2);
                }
            }
            if (transform.GetChild(i).name.Contains("vagon_lesovoz"))
            {
                if (Random.value > 0.5f)//пустой лесовоз
                {
                    transform.GetChild(i).GetChild(0).GetChild(0).gameObject.SetActive(false);
                    transform.GetChild(i).GetChild(0).GetChild(1).gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Listener for the global headlight event. The switch is delayed by light_switch_time_shift
    /// and skipped for crashed trains.
    /// </summary>
    public void OnTurnOnOffHeadLightsEvent()
    {
        if (train_collided)
        {
            return;
        }
        StartCoroutine(OnTurnOnOffHeadLightsCoroutine());
    }

    private IEnumerator OnTurnOnOffHeadLightsCoroutine()
    {
        yield return light_switch_time_shift;
        if (train_collided)
        {
            yield break;
        }
        // Checks the time again after the delay, so the final state follows the clock rather than
        // the moment the event fired.
        if (controls.CTRL.IsTimeToLight())
        {
            TurnOnLights();
        }
        else
        {
            TurnOffLights();
        }
    }

    public void OnTurnOnOffInsideLightsEvent()
    {
        if (train_collided)
        {
            return;
        }
        StartCoroutine(OnTurnOnOffInsideLightsCoroutine());
    }

    private IEnumerator OnTurnOnOffInsideLightsCoroutine()
    {
        yield return light_switch_time_shift;
        if (train_collided)
        {
            yield break;
        }
        TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
    }

    /// <summary>
    /// Only wagons flagged with_doors_for_dummy have inside lights to switch. The status is stored
    /// so it can be saved and restored.
    /// </summary>
    public void TurnOnOffInsideLights(bool enable)
    {
        insidelight_status = enable;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i].with_doors_for_dummy)
            {
                wagon_tc[i].EnableInsideLight(enable);
            }
        }
    }

    private void TurnOffLights()
    {
        headlight_status = false;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (wagon_tc[i].someLightsAreExistOnWagon)
            {
                wagon_tc[i].TurnOffAllLights();
            }
        }
    }

    /// <summary>
    /// Head lights go on the first wagon, all other wagons are turned off, and the last wagon shows
    /// red. For a single wagon, that wagon gets both TurnOnLights and TurnOnLightsRed.
    /// </summary>
    public void TurnOnLights()
    {
        headlight_status = true;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (i == 0)
            {
                if (wagon_tc[i].someLightsAreExistOnWagon)
                {
                    wagon_tc[i].TurnOnLights();
                }
                continue;
            }

            if (wagon_tc[i].someLightsAreExistOnWagon)
            {
                wagon_tc[i].TurnOffAllLights();
            }
        }
        if (wagon_tc[Real_wagon_count - 1].someLightsAreExistOnWagon)
        {
            wagon_tc[Real_wagon_count - 1].TurnOnLightsRed();
        }
    }

    /// <summary>
    /// The two flags follow whether a wagon has a neighbour in front and behind: the head gets
    /// (false, true), the tail (true, false), middle wagons (true, true), and a lone wagon (false,
    /// false).
    /// </summary>
    public void CoupleActionWithWagon()
    {
        if (Real_wagon_count == 1)
        {
            if (wagon_tc[0].coupleActionIsRequired)
            {
                wagon_tc[0].CoupleAction(false, false);
            }
            return;
        }
        if (wagon_tc[0].coupleActionIsRequired)
        {
            wagon_tc[0].CoupleAction(false, true);
        }
        if (wagon_tc[Real_wagon_count - 1].coupleActionIsRequired)
        {
            wagon_tc[Real_wagon_count - 1].CoupleAction(true, false);
        }
        for (int i = 1; i < Real_wagon_count - 1; i++)
        {
            if (wagon_tc[i].coupleActionIsRequired)
            {
                wagon_tc[i].CoupleAction(true, true);
            }
        }
    }

    /// <summary>
    /// Clears only the listed flags, without stopping any coroutine.
    /// </summary>
    public void ResetCoroutines()
    {
        emergency_stop_running = false;
        reverse_and_go_away_running = false;
        repair_train_running = false;
        service_stop_running = false;
        convert_to_freetrain_running = false;
        reverse_not_double_sided_train_running = false;
        force_crash_train_running = false;
        dummy_go_to_line_running = false;
        dummy_go_to_line_with_raycast_running = false;
        brakedown_train_running = false;
    }

    public void set_near_main()
    {
        deltaTime = Time.fixedDeltaTime;
        near_main_status = true;
        near_main_status_last = true;
        curMult = 1;
    }

    /// <summary>
    /// wagon_id is train_id·100 + index, so train 7's fourth wagon gets 703. Ids stay distinct
    /// between trains only while a train has fewer than 100 wagons.
    /// </summary>
    public void set_wagons_ids()
    {
        if (wagon_tc.Length == 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).GetComponent<TrainCollisionMain>().train_id = train_id;
                transform.GetChild(i).GetComponent<TrainCollisionMain>().wagon_id = train_id * 100 + i;
            }
        }
        else
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_tc[i].train_id = train_id;
                wagon_tc[i].wagon_id = train_id * 100 + i;
            }
        }
    }
    public void set_default_color()
    {
        if (wagon_tc[0] == null)
        {
            return;
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].set_to_dummy_color();
        }
    }

    /// <summary>
    /// Used while the next block is not reserved: only friction, air drag and the crash brake act,
    /// so the train coasts down.
    /// </summary>
    public void Force_Calculate_No_Engines()
    {
        R_force = -force_friction
            - force_air_resistance
            - crash_brake_force;
    }

    /// <summary>
    /// Engine force is scaled by the electrification of the current point, so it is zero on
    /// unpowered track.
    /// </summary>
    public void Force_Calculate_Electric()
    {
        power_mult = electric_power_mult;
        R_force = speed_sign * engine_force * power_mult
            - force_friction
            - force_air_resistance
            - crash_brake_force;

        // A stalled electric train with little power in crane or breakdown mode becomes a free
        // train when free hunt is on. Otherwise, and in every other mode, a stalled train far from
        // the main train is crashed through force_crash_train.
        if (speed < 0.01f && power_mult < 0.5f && !train_collided)
        {
            if (objgen.maintrain.ctrl.crane_mode || objgen.maintrain.ctrl.AI_trains_breakdown)
            {
                if (objgen.maintrain.ctrl.free_hunt_mode)
                {
                    if (!convert_to_freetrain_running)
                        StartCoroutine(convert_to_freetrain(0));
                    return;
                }
            }
            if (!near_main_status)
            {
                force_crash_train_func();
            }
        }
    }

    /// <summary>
    /// Diesel trains ignore electrification and always pull with full engine_force.
    /// </summary>
    public void Force_Calculate_Diesel()
    {
        R_force = speed_sign * engine_force
            - force_friction
            - force_air_resistance
            - crash_brake_force;
    }

    //реализации поиска и изменения текущей инфы до следующей block point
    public int set_switch_to_free_way_and_find_next_block_point_simple(int cur, int increment, out int next_semaphore)
    {
        // Adapters that let the delegate fields call PathAnalizer with this train's id, traction
        // type and reverse state.
        return pathanalizer.set_switch_to_free_way_and_find_next_block_point(cur, increment, train_id, is_electric, reverse_and_go_away_running, out next_semaphore);
    }

    public int set_switch_to_free_way_and_find_next_block_point_station_1_2_priority(int cur, int increment, out int next_semaphore)
    {
        // May rewrite reserved_point through ref, which is why stops and reverse() release it.
        return pathanalizer.set_switch_to_free_way_and_find_next_block_point_station_1_2_priority(cur, increment, train_id, is_electric, reverse_and_go_away_running, station_type_to_use, out next_semaphore, ref reserved_point);
    }

    public int set_switch_to_free_way_and_find_next_block_point_crazy(int cur, int increment, out int next_semaphore)
    {
        return pathanalizer.set_switch_to_free_way_and_find_next_block_point_crazy(cur, increment, train_id, out next_semaphore);
    }

    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority(int cur, int increment, out int next_semaphore)
    {
        return pathanalizer.set_switch_to_free_way_and_find_next_block_point_station_3_priority(cur, increment, train_id, is_electric, reverse_and_go_away_running, out next_semaphore);
    }

    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority_service(int cur, int increment, out int next_semaphore)
    {
        // Also sets was_switch_in_same_direction, which makes first_axis_pos start a Service_Stop
        // at the next semaphore.
        return pathanalizer.set_switch_to_free_way_and_find_next_block_point_station_3_priority_service(cur, increment, train_id, is_electric, reverse_and_go_away_running, out next_semaphore, out was_switch_in_same_direction);
    }

    //реализации изменения current инфы до конечной или начальной станции
    public int early_set_switch_to_free_way_simple(int cur, int increment, int train_id)
    {
        // Sets need_early_reserve through out, which FixedUpdate acts on.
        return pathanalizer.early_set_switch_to_free_way(cur, increment, train_id, is_electric, station_type_to_use, out need_early_reserve);
    }

    public int early_set_switch_to_free_way_station_3_priority(int cur, int increment, int train_id)
    {
        return pathanalizer.early_set_switch_to_free_way_station_3_priority(cur, increment, train_id, is_electric);
    }

    //реализации проверок станций
    public bool station_check_simple(int station_type_cur)
    {
        if (station_type_to_use == station_type_cur)
        {
            return true;
        }
        return false;
    }

    public bool station_check_all_passenger_stations(int station_type_cur)
    {
        if (station_type_cur <= 2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A match advances the list index cyclically: with a 3-entry list, index 2 wraps to 0.
    /// </summary>
    public bool station_check_passenger_stations_by_list(int station_type_cur)
    {
        if (station_num_cur == station_to_stop_list[cur_station_to_stop_in_list])
        {
            cur_station_to_stop_in_list = cur_station_to_stop_in_list < station_to_stop_list.Length - 1 ? cur_station_to_stop_in_list + 1 : 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only near the main train: a 50% chance to sound, of which readings above 0.9 use the tifon
    /// and the rest the svistok. Any pending greeting horn is cancelled first so the two do not
    /// overlap.
    /// </summary>
    private void horn_station()
    {
        if (train_collided)
        {
            return;
        }
        if (!near_main_status)
        {
            return;
        }
        float prob = Random.value;
        if (prob > 0.5f)
        {
            StopCoroutine("horn_greetings");
            if (prob > 0.9f)
            {
                audiomanager.Play_Positional_Sound(tifon, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.35f);
            }
            else
            {
                audiomanager.Play_Positional_Sound(svistok, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.25f);
            }
        }
    }

    /// <summary>
    /// One roll per approach: above 0.75 the train waits (every 0.2 s) until distToMaintrain drops
    /// below 10000, which is 100 units since that field is squared. It then sounds the tifon for
    /// rolls above 0.95 and the svistok otherwise. It stops early if the train crashes or falls
    /// back out of range.
    /// </summary>
    private IEnumerator horn_greetings()
    {
        if (train_collided)
        {
            yield break;
        }
        float prob = Random.value; //1) 0.75f 2) Если дистанция меньше 10000 3)0.95 tifon0.35 svistok0.25
        yield return hide_train_wagon_delay;
        if (prob > 0.75f)
        {
            // 2) Если дистанция меньше 10000
            while (distToMaintrain > 10000)
            {
                if (train_collided)
                {
                    yield break;
                }
                if (!near_main_status)
                {
                    yield break;
                }
                yield return hide_train_wagon_delay;
            }
            if (prob > 0.95f)
            {
                audiomanager.Play_Positional_Sound(tifon, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.35f);
            }
            else
            {
                audiomanager.Play_Positional_Sound(svistok, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.25f);
            }
        }
    }

    /// <summary>
    /// Sums all three axis lengths of every wagon plus one gap per wagon, so the gap is counted
    /// once more than there are joints between wagons.
    /// </summary>
    private float calculate_train_length()
    {
        float length = 0;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            length += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
        }
        return length;
    }

    /// <summary>
    /// After a crash it waits 20 s, then waits while crane mode is on and while the main train is
    /// crashed, hides the wagons one per 0.2 s, and finally releases every point and block it
    /// holds. It gives up whenever a repair starts or the component is disabled.
    /// </summary>
    public IEnumerator Hide_Train_After_Collision()
    {
        if (not_hide_after_crash)
        {
            yield break;
        }
        if (hide_train_running)
        {
            yield break;
        }
        hide_train_running = true;

        reserved = true;
        yield return null;
        if (headlight_status)
        {
            TurnOffLights();
        }
        yield return hide_train_delay;
        while (objgen.maintrain.ctrl.crane_mode)
        {
            if (!enabled)
            {
                hide_train_running = false;
                yield break;
            }
            yield return hide_train_delay;
        }

        reserved = true;

        while (objgen.maintrain.train_collided)
        {
            yield return delay;
        }

        if (repair_train_running || !enabled)
        {
            hide_train_running = false;
            yield break;
        }

        int i = 0;
        while (i < Real_wagon_count)
        {
            if (repair_train_running)
            {
                hide_train_running = false;
                yield break;
            }
            if (train_collided)
            {
                wagon[i].gameObject.SetActive(false);
            }

            yield return hide_train_wagon_delay;
            i++;
        }

        if (repair_train_running)
        {
            hide_train_running = false;
            yield break;
        }

        if (train_collided)
        {
            reserved = true;

            // The newest ring slot and cur are released completely, whoever holds them. Older
            // slots are released only for this train_id, one per frame to spread the cost.
            i = points_passed_cur;

            pathanalizer.deoccupy(points_passed[i]);
            pathanalizer.dereserve_full(points_passed[i]);

            pathanalizer.deoccupy(cur);
            pathanalizer.dereserve_full(cur);

            // Steps backward around the ring, wrapping from index 0 to points_passed_count + 1,
            // until it comes back to the newest slot.
            i = i > 0 ? i - 1 : points_passed_count + 1;

            while (i != points_passed_cur)
            {
                pathanalizer.deoccupy(points_passed[i], train_id);
                pathanalizer.dereserve(points_passed[i], train_id);

                i = i > 0 ? i - 1 : points_passed_count + 1;
                yield return null;
            }

            pathanalizer.dereserve_full(next_block_point);
            pathanalizer.dereserve_full(last_reserved_next_block_point);

            train_hidden = true;
        }

        hide_train_running = false;
    }

    /// <summary>
    /// For trains far from the main train: if the head has moved less than 5 units in 20 s, the
    /// train is treated as stuck. In crane mode it is force-crashed, otherwise it is marked
    /// collided and hidden.
    /// </summary>
    private IEnumerator Check_Collision_Stop()
    {
        check_collision_running = true;

        if (station) //Убрал проверку на остановку из-за графика, так как ломается электропитание
        {
            check_collision_running = false;
            yield break;
        }

        Vector3 lastpos = wagon_pos[0];

        yield return hide_train_delay;

        if (!near_main_status &&
            Vector3.Distance(lastpos, wagon_pos[0]) < 5 &&
            !train_collided && !hide_train_running)
        {
            if (objgen.maintrain.ctrl.crane_mode)
            {
                StartCoroutine(force_crash_train());
            }
            else
            {
                train_collided = true;
                StartCoroutine(Hide_Train_After_Collision());
            }
        }

        check_collision_running = false;
    }

    private void force_crash_train_func()
    {
        StartCoroutine(force_crash_train());
    }

    /// <summary>
    /// Pushes the first wagon at 60 in the direction from its front axis toward its second axis,
    /// once per second, until something sets train_collided. Then it marks all wagons collided with
    /// gravity. A single-wagon train is crashed at once at half that speed.
    /// </summary>
    private IEnumerator force_crash_train()
    {
        if (wagon_collided[0])
        {
            yield break;
        }
        force_crash_train_running = true;
        yield return null;
        if (Real_wagon_count != 1)
        {
            wagon_collided[0] = true;
            wagon[0].velocity = Vector3.Normalize(wagon_pos_2[0] - wagon_pos[0]) * 60;
        }
        else
        {
            train_collided = true;
            wagon_collided[0] = true;
            wagon_tc[0].collided = true;
            wagon[0].useGravity = true;
            wagon[0].velocity = Vector3.Normalize(wagon_pos_2[0] - wagon_pos[0]) * 30;
            collision_crash(0);
            force_crash_train_running = false;
            yield break;
        }
        yield return check_occupation_delay;
        while (!train_collided)
        {
            wagon[0].velocity = Vector3.Normalize(wagon_pos_2[0] - wagon_pos[0]) * 60;
            yield return check_occupation_delay;
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_collided[i] = true;
            wagon_tc[i].collided = true;
            wagon[i].useGravity = true;
        }

        force_crash_train_running = false;
    }

    /// <summary>
    /// Ignored for trains flagged not_listen_user_request. Otherwise it starts one Emergency_Stop
    /// unless one is running or the train has crashed.
    /// </summary>
    public void ask_stop_action()
    {
        if (not_listen_user_request)
        {
            return;
        }
        if (!emergency_stop_running && !train_collided)
        {
            StartCoroutine("Emergency_Stop");
        }
    }

    public void ask_reverse_action()
    {
        if (not_listen_user_request)
        {
            return;
        }
        if (!reverse_and_go_away_running && !ask_reverse_action_running && !train_collided)
        {
            StartCoroutine("ask_reverse_action_coroutine");
        }
    }

    /// <summary>
    /// Brakes the train to a standstill, waits two more seconds, drops any Emergency_Stop and
    /// releases its brake, then starts reverse_and_go_away from state 0.
    /// </summary>
    private IEnumerator ask_reverse_action_coroutine()
    {
        if (train_collided)
        {
            yield break;
        }
        ask_reverse_action_running = true;
        if (speed > 0.01f && !emergency_stop_running)
        {
            StartCoroutine("Emergency_Stop");
        }
        while (speed > 0.01f)
        {
            yield return check_occupation_delay;
        }
        yield return check_occupation_delay;
        yield return check_occupation_delay;

        if (train_collided)
        {
            ask_reverse_action_running = false;
            yield break;
        }
        if (emergency_stop_running)
        {
            StopCoroutine("Emergency_Stop");
            if (!train_collided)
                crash_brake_force = 0;
            emergency_stop_running = false;
        }
        if (!reverse_and_go_away_running)
        {
            StartCoroutine(reverse_and_go_away(0));
        }
        ask_reverse_action_running = false;
    }

    /// <summary>
    /// Called by another train's check_dummy_near, with dist as a squared distance. It reacts when
    /// the point indices are within 100, when the next block is held by the honking train, or when
    /// dist is below 160 (about 12.6 units). A moving train then brakes and a standing one reverses
    /// away.
    /// </summary>
    public void horn_action(int check_cur, int check_id, float dist)
    {
        if (train_collided)
        {
            return;
        }
        if (not_listen_user_request)
        {
            return;
        }
        if (Mathf.Abs(check_cur - cur) < 100 || (pathanalizer.checkoccupator_and_reservator(next_block_point) == check_id) || dist < 160)
        {
            if (speed > 0.01f)
            {
                if (!emergency_stop_running)
                {
                    StartCoroutine("Emergency_Stop");
                }
            }
            else
            {
                if (emergency_stop_running)
                {
                    StopCoroutine("Emergency_Stop");
                    if (!train_collided)
                        crash_brake_force = 0;
                    emergency_stop_running = false;
                }
                if (!reverse_and_go_away_running)
                {
                    StartCoroutine(reverse_and_go_away(0));
                }
            }
        }
    }

    /// <summary>
    /// Casts 15 units forward from 3 units above the head, skipping the UI and Ignore Raycast
    /// layers. It honks at another train only if the ray hits that train's first wagon, which means
    /// the two trains are head to head.
    /// </summary>
    private void check_dummy_near()
    {
        ray = new Ray(wagon_pos[0] + horn_height, wagon_pos[0] - wagon_pos_2[0]);
        if (Physics.Raycast(ray, out horn_hit, 15.0f, ~mask))
        {
            if (horn_hit.collider.CompareTag("wagon"))
            {
                horn_dummy = horn_hit.collider.GetComponent<TrainCollisionMain>().dt;
                if (horn_dummy != null)
                {
                    float dist = Vector3.SqrMagnitude(wagon_pos[0] + horn_height - horn_hit.point);
                    if (horn_dummy.wagon[0] == horn_hit.collider.attachedRigidbody)
                    {
                        audiomanager.Play_Positional_Sound(tifon, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.35f);
                        horn_dummy.horn_action(cur, train_id, dist);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resumable sequence; each section runs only when its number is at least the start state, so
    /// restarting at 2 skips braking and the first reversal. The sections are: brake until doors
    /// close and reverse; drop any emergency stop; wait up to 7 × 5 s, honking while stopped; if
    /// still heading with increment -1, brake, wait and reverse back. A non-double-sided train left
    /// reversed is then queued to flip back.
    /// </summary>
    private IEnumerator reverse_and_go_away(int reverse_and_go_away_state_start)
    {
        reverse_and_go_away_running = true;
        reverse_and_go_away_state = 0;
        collider_ahead = false;

        if (reverse_and_go_away_state >= reverse_and_go_away_state_start) //0
        {
            crash_brake_force = brake_force;
            while (door_anim > 0.01f)
            {
                yield return check_occupation_delay;
            }
            crash_brake_force = 0;

            if (train_collided || convert_to_freetrain_running)
            {
                reverse_and_go_away_running = false;
                yield break;
            }
            reverse();
        }

        reverse_and_go_away_state++;
        if (reverse_and_go_away_state >= reverse_and_go_away_state_start) //1
        {
            if (emergency_stop_running)
            {
                StopCoroutine("Emergency_Stop");
                emergency_stop_running = false;
            }
            yield return check_occupation_delay;
        }


        reverse_and_go_away_state++;
        if (reverse_and_go_away_state >= reverse_and_go_away_state_start) //2
        {

            for (int i = 0; i < 7; i++)
            {
                if (speed < 0.0001f)
                {
                    check_dummy_near();
                    if (emergency_stop_running)
                    {
                        StopCoroutine("Emergency_Stop");
                        emergency_stop_running = false;
                    }
                }
                if (train_collided)
                {
                    reverse_and_go_away_running = false;
                    yield break;
                }
                yield return go_away_delay;
            }
            // Increment -1 after the first reversal means the new direction is not usable, so the
            // train stops and turns back in section 3.
            if (increment == -1)
            {
                if (!emergency_stop_running)
                {
                    StartCoroutine("Emergency_Stop");
                }
            }
            else
            {
                if (train_collided || convert_to_freetrain_running)
                {
                    reverse_and_go_away_running = false;
                    yield break;
                }
                if (reversed && !doudleSided && !reverse_not_double_sided_train_running) //Если состав реверсивный и увидел семафор при езде, но пошел дальше прямо
                {
                    StartCoroutine(reverse_not_double_sided_train());
                }
                reverse_and_go_away_running = false;
                yield break;
            }
        }

        reverse_and_go_away_state++;
        if (reverse_and_go_away_state >= reverse_and_go_away_state_start) //3
        {
            while (speed > 0.01f)
            {
                yield return check_occupation_delay;
            }

            if (train_collided || convert_to_freetrain_running)
            {
                reverse_and_go_away_running = false;
                yield break;
            }
            reverse();
        }

        reverse_and_go_away_state++;
        yield return null;
        if (reversed && !doudleSided && !reverse_not_double_sided_train_running) //Если состав реверсивный и увидел семафор при езде, но пошел дальше прямо (либо станция, когда проехали ставку, или вытеснили с блокпоста и поехали обратно по инерции)
        {
            StartCoroutine(reverse_not_double_sided_train());
        }
        reverse_and_go_away_running = false;
    }

    /// <summary>
    /// After 30 s and once stopped, turns a non-double-sided train back round. It does nothing if
    /// the train is no longer reversed, another reverse_and_go_away is running, or the train has
    /// crashed.
    /// </summary>
    private IEnumerator reverse_not_double_sided_train()
    {
        reverse_not_double_sided_train_running = true;
        yield return try_to_reverse_delay;
        while (speed > 0.01f)
        {
            yield return go_away_delay;
        }
        if (!reversed) //Если состав уже переставился, то закончили режим запуска
        {
            reverse_not_double_sided_train_running = false;
            yield break;
        }
        if (reverse_and_go_away_running)
        {
            reverse_not_double_sided_train_running = false;
            yield break;
        }
        if (train_collided)
        {
            reverse_not_double_sided_train_running = false;
            yield break;
        }
        yield return null;
        reverse();
        reverse_not_double_sided_train_running = false;
    }

    /// <summary>
    /// Sounds the tifon and brakes at full force. After 5 s it clears collider_ahead and waits 10
    /// s, then waits up to about 6 s while the next block is occupied. It keeps braking in 10 s
    /// steps for as long as the trigger sets collider_ahead again, and releases the brake unless
    /// the train crashed.
    /// </summary>
    private IEnumerator Emergency_Stop()
    {
        if (crazy_train || train_collided)
        {
            yield break;
        }
        audiomanager.Play_Positional_Sound(tifon, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.35f);

        emergency_stop_running = true;
        crash_brake_force = brake_force;

        yield return go_away_delay;

        collider_ahead = false;
        yield return emergency_stop_delay;

        int check_count = 0;
        while (curoccupation)
        {
            if (train_collided)
            {
                collider_ahead = false;
                collider.enabled = false;
                emergency_stop_running = false;
                yield break;
            }
            check_count++;
            if (check_count > 6)
            {
                break;
            }
            yield return check_occupation_delay;
        }

        while (collider_ahead)
        {
            collider_ahead = false;
            if (train_collided)
            {
                collider.enabled = false;
                emergency_stop_running = false;
                yield break;
            }
            yield return emergency_stop_delay;
        }

        if (!train_collided)
            crash_brake_force = 0;
        emergency_stop_running = false;
    }

    /// <summary>
    /// Forced stop after a switch taken in the same direction. Setting station makes FixedUpdate
    /// brake, and halving dist_to_semaphore puts the stop about midway to the signal. After 10 s it
    /// leaves with a 10% chance per second, so the wait averages about 10 s more.
    /// </summary>
    private IEnumerator Service_Stop()
    {
        if (service_stop_running)
        {
            yield break;
        }
        audiomanager.Play_Positional_Sound(tifon, wagon_pos[0], audiomanager.max_dummy_sound_distance, 0.35f);

        service_stop_running = true;
        station = true;
        yield return null;
        dist_to_semaphore = Vector3.Magnitude(pos - points[next_block_semaphore]) * 0.5f;
        yield return emergency_stop_delay;
        was_switch_in_same_direction = false;

        while (Random.value < 0.9f)
        {
            if (train_collided)
            {
                service_stop_running = false;
                yield break;
            }
            yield return check_occupation_delay;
        }

        if (!train_collided)
        {
            speed_max_cur = speed_max;
            station = false;
        }
        dist_to_semaphore = 4f;
        service_stop_running = false;
    }

    /// <summary>
    /// Places all wagons again from pos without moving the head when calc_speed is 0. It resets
    /// wagon indices and collision handlers, zeroes the velocity of intact wagons, and updates the
    /// tail block and electrification. first_axis is filled in if it was never assigned.
    /// </summary>
    public void setpos()
    {
        if (first_axis == null)
            first_axis = new delegate_first_axis(this.first_axis_pos);
        wagon_pos[0] = first_axis();
        points_passed_wagon_cur = points_passed_cur;
        axis_P = pos;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].index = i;
            wagon_tc[i].set_collision_func_to_dummy();
            pos_temp = axis_pos(first_axis_distance[i], axis_P);
            wagon_pos[i] = pos_temp;
            axis_P = axis_pos(second_axis_distance[i], pos_temp);
            wagon_pos_2[i] = axis_P;
            wagon_dir[i] = pos_temp - axis_P;

            if (!wagon_collided[i])
            {
                wagon[i].transform.position = pos_temp;
                wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
                wagon[i].velocity = Vector3.zero;
                wagon[i].angularVelocity = Vector3.zero;
            }
        }

        // sec_point now refers to the last wagon's second axis, the last point found in the loop
        // above.
        lastpoint = points_passed[sec_point];
        lastblock = points_block[points_passed[sec_point]];
        electric_power_mult = pathanalizer.get_current_point_electricity(cur);
    }

    public void reinit_block_points()
    {
        next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out next_block_semaphore, out next_next_block_point);
    }

    /// <summary>
    /// Rebuilds the ring by walking backward from cur with the reversed increment. Each found point
    /// is stored with its forward increment, and the newest slot is the last index.
    /// </summary>
    public void reinit_passed_points()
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
    /// Marks one wagon crashed, hands it to physics with gravity and a quarter of its velocity, and
    /// runs the shared crash actions. It returns at once for a wagon already crashed.
    /// </summary>
    public void crash_wagon(int index)
    {
        if (wagon_collided[index])
        {
            return;
        }

        train_collided = true;
        wagon_collided[index] = true;
        wagon_tc[index].collided = true;
        wagon[index].useGravity = true;
        wagon[index].velocity = wagon[index].velocity * 0.25f;
        collision_crash(index);
    }

    /// <summary>
    /// Crashes the shorter side of the index. In a 6-wagon train, index 3 crashes wagons 3 to 5,
    /// while index 2 crashes wagons 0 to 2 and then reverses the train.
    /// </summary>
    public void crash_smaller_part(int index)
    {
        if (index >= Real_wagon_count / 2)
        {
            for (int i = index; i < Real_wagon_count; i++)
            {
                crash_wagon(i);
            }
        }
        else
        {
            for (int i = 0; i <= index; i++)
            {
                crash_wagon(i);
            }
            reverse();
        }
    }

    /// <summary>
    /// Sliding doors. While doors_status is false it moves only the doors on the station side (all
    /// doors when the side is 0). Otherwise it moves every door that is not at its start position.
    /// Both use the same door_anim blend.
    /// </summary>
    private void door_animation_type_0()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] * wagon_tc[0].reversed_int == station_side_cur)
                {
                    doors_trans[i].localPosition = Vector3.Lerp(door_start_pos[i], door_end_pos[i], door_anim);
                }
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localPosition != door_start_pos[i])
                {
                    doors_trans[i].localPosition = Vector3.Lerp(door_start_pos[i], door_end_pos[i], door_anim);
                }
            }
        }
    }

    /// <summary>
    /// Hinged doors: the y component of the local rotation quaternion is blended from 0 to
    /// 0.65·door_mult, so door_mult's sign sets the swing direction.
    /// </summary>
    private void door_animation_type_1()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] * wagon_tc[0].reversed_int == station_side_cur)
                {
                    door_rot = doors_trans[i].localRotation;
                    door_rot.y = Mathf.Lerp(0, 0.65f * door_mult[i], door_anim);
                    doors_trans[i].localRotation = door_rot;
                }
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localRotation != Quaternion.identity)
                {
                    door_rot = doors_trans[i].localRotation;
                    door_rot.y = Mathf.Lerp(0, 0.65f * door_mult[i], door_anim);
                    doors_trans[i].localRotation = door_rot;
                }
            }
        }
    }

    /// <summary>
    /// Plug doors: during the first third of door_anim each door moves 0.1 outward along x, and
    /// over the remaining two thirds it slides to its end position. At door_anim 0.5, for example,
    /// the outward move is complete and the slide is about 25% done. The side test here ignores
    /// reversed_int.
    /// </summary>
    private void door_animation_type_2()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] == station_side_cur)
                {
                    Vector3 first_shift = new Vector3(-0.1f * doors_side[i], 0, 0);
                    float first_anim = Mathf.InverseLerp(0, 0.33f, door_anim);
                    float second_anim = Mathf.InverseLerp(0.33f, 1, door_anim);
                    doors_trans[i].localPosition = Vector3.Lerp(Vector3.zero, first_shift, first_anim) + Vector3.Lerp(door_start_pos[i], door_end_pos[i], second_anim);
                }
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localPosition != door_start_pos[i])
                {
                    Vector3 first_shift = new Vector3(-0.1f * doors_side[i], 0, 0);
                    float first_anim = Mathf.InverseLerp(0, 0.33f, door_anim);
                    float second_anim = Mathf.InverseLerp(0.33f, 1, door_anim);
                    doors_trans[i].localPosition = Vector3.Lerp(Vector3.zero, first_shift, first_anim) + Vector3.Lerp(door_start_pos[i], door_end_pos[i], second_anim);
                }
            }
        }
    }

    /// <summary>
    /// Resumable passenger stop: wait for standstill, confirm the point is on the station, release
    /// forward reservations, open doors, dwell, close doors, then wait until the next block is free
    /// before reserving it and leaving. Station_Stop_state records progress, so LoadData can resume
    /// mid-stop.
    /// </summary>
    private IEnumerator Station_Stop()
    {
        if (train_collided)
        {
            yield break;
        }

        while (speed > 0.01f)
        {
            yield return hide_train_wagon_delay;
        }

        // A train that coasted off the platform before stopping skips the stop entirely.
        station = pathanalizer.check_train_point_is_on_station(cur, station_num_cur, station_path_cur);

        if (!station)
        {
            yield break;
        }

        station_loading = true;

        //Убираем резерв до пассажирской станции
        if (Station_Stop_state == 0)
        {
            door_anim = 0f;
            if (near_main_status)
            {
                audiomanager.Play_Positional_Sound(audiomanager.door_open, wagon_pos[Real_wagon_count >> 1], max_sound_distance);
            }
            // On lines with side passenger stations, reservations made ahead of the stop are
            // released so other trains can use those points during the dwell.
            if (pathanalizer.sidePassengerStations)
            {
                if (reserved_point != -1)
                {
                    pathanalizer.dereserve(reserved_point, train_id);
                    reserved_point = -1;
                    yield return null;
                }
                if (early_reserved_point != -1)
                {
                    pathanalizer.dereserve(early_reserved_point, train_id);
                    early_reserved_point = -1;
                    yield return null;
                }
            }
            Station_Stop_state = 1;
        }

        if (Station_Stop_state == 1)
        {
            //стоим и открываем двери
            while (door_anim < 1f)
            {
                // Doors animate only while the train updates at full rate. The counter still
                // advances by frame time, so opening takes about one second either way.
                if (deltaTime == Time.fixedDeltaTime)
                {
                    door_animation();
                }
                door_anim += Time.deltaTime;
                yield return null;
            }
            Station_Stop_state = 2;
        }

        if (Station_Stop_state == 2)
        {
            door_anim = 1;
            door_animation();
            station_stops_count++;
            if (pathanalizer.sidePassengerStations)
            {
                // Dwell: 15 to 32 s on lines with side passenger stations and 3 to 12 s elsewhere.
                delay = new WaitForSeconds(Random.Range(15f, 32f));
            }
            else
            {
                delay = new WaitForSeconds(Random.Range(3f, 12f));
            }
            yield return delay;
            Station_Stop_state = 3;
        }

        if (Station_Stop_state == 3)
        {
            if (near_main_status)
            {
                audiomanager.Play_Positional_Sound(audiomanager.door_close, wagon_pos[Real_wagon_count >> 1], max_sound_distance);
            }
            while (door_anim > 0)
            {
                if (deltaTime == Time.fixedDeltaTime)
                {
                    door_animation();
                }
                door_anim -= Time.deltaTime;
                yield return null;
            }

            // Snaps every door to closed, covering frames where the animation did not run.
            for (int i = 0; i < doors_trans.Length; i++)
            {
                doors_trans[i].localPosition = door_start_pos[i];
                doors_trans[i].localRotation = Quaternion.identity;
            }

            Station_Stop_state = 4;
        }

        bool exit_block_is_simple = true;

        // If the exit block is held by a blocker, the train turns round and leaves on a new route.
        if (pathanalizer.sidePassengerStations)
        {
            if (pathanalizer.checkoccupation_by_blocker(next_block_point) && speed < 0.01f) //Вытеснение с занятого соединения + 2 станции
            {
                yield return null;
                reverse(); //Встали с семафором с другой стороны и поедем новым маршрутом
                yield return null;
            }

            exit_block_is_simple = pathanalizer.check_if_block_is_simple(next_block_point);
        }

        station_loading = false;
        bool curocc = true;

        int counter = 0;
        // Polls once a second. For increment -1 on side-station lines it shows loading for the
        // first 60 polls and, once the next block is free, sets the exit switch and, for a simple
        // block, also claims the block after it.
        while (curocc)
        {
            yield return check_occupation_delay;

            curocc = pathanalizer.checkoccupation_and_reservation(next_block_point, train_id);

            if (pathanalizer.sidePassengerStations)
            {
                counter++;

                if (increment == -1)
                {
                    if (counter < 60)
                    {
                        station_loading = true;
                    }
                    else
                    {
                        station_loading = false;
                    }

                    if (!curocc)
                    {
                        if (exit_block_is_simple)
                        {
                            curocc = pathanalizer.checkoccupation_and_reservation_full_block(next_next_block_point, train_id);
                            if (!curocc)
                            {
                                pathanalizer.set_switch_to_other_direction(next_block_semaphore, increment, train_id, false);
                                pathanalizer.reserve(next_next_block_point, train_id);
                                reserved_point = next_next_block_point;
                                station_loading = false;
                            }
                        }
                        else
                        {
                            curocc = pathanalizer.checkoccupation_and_reservation_full_block(next_block_point, train_id);
                            if (!curocc)
                            {
                                pathanalizer.set_switch_to_other_direction(next_block_semaphore, increment, train_id, true);
                                station_loading = false;
                            }
                        }
                    }
                }
            }
        }

        station_loading = false;

        // The next block is reserved before station is cleared, so FixedUpdate can accelerate
        // immediately.
        pathanalizer.reserve(next_block_point, train_id);
        last_reserved_next_block_point = next_block_point;
        reserved = true;
        station = false;
        horn_station();
    }

    /// <summary>
    /// Freight stop: waits for standstill, dwells 30 to 90 s on side-station lines and 15 to 45 s
    /// elsewhere, then waits for the next block to be free and reserves it. It keeps no resume
    /// state.
    /// </summary>
    private IEnumerator Station_Stop_Cargo()
    {
        if (train_collided)
        {
            yield break;
        }
        while (speed > 0.01f)
        {
            yield return null;
        }

        station_loading = true;

        station_stops_count++;

        if (pathanalizer.sidePassengerStations)
        {
            delay = new WaitForSeconds(Random.Range(30f, 90f));
        }
        else
        {

            delay = new WaitForSeconds(Random.Range(15f, 45f));
        }

        yield return delay;
        station_loading = false;

        while (pathanalizer.checkoccupation_and_reservation(next_block_point, train_id))
        {
            yield return check_occupation_delay;
        }

        pathanalizer.reserve(next_block_point, train_id);
        last_reserved_next_block_point = next_block_point;
        reserved = true;
        station = false;
        horn_station();

    }

    /// <summary>
    /// Breakdown: brakes to a standstill, marks every wagon as needing a station, and attaches one
    /// free marker from the pool 9 units above the middle of the first wagon it can serve (near the
    /// main train a breakdown sound plays there). It then hands the train over through
    /// convert_to_freetrain.
    /// </summary>
    public IEnumerator BrakedownTrain()
    {
        brakedown_train_running = true;
        Vector3 shift_pos = Vector3.zero;

        crash_brake_force = brake_force;
        bool ukazatel_is_not_set = true;

        while (speed > 0.01f)
        {
            yield return check_occupation_delay;
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].need_to_station = true;
            if (ukazatel_is_not_set)
            {
                for (int j = 0; j < controls.CTRL.ukazatel_pool.Length; j++)
                {
                    if (!controls.CTRL.ukazatel_pool[j].gameObject.activeSelf)
                    {
                        shift_pos.z = wagon_tc[i].second_axis * 0.5f;
                        shift_pos.y = 9;
                        controls.CTRL.ukazatel_pool[j].tc = wagon_tc[i];
                        controls.CTRL.ukazatel_pool[j].gameObject.SetActive(true);
                        controls.CTRL.ukazatel_pool[j].transform.position = wagon_tc[i].transform.TransformPoint(shift_pos);
                        controls.CTRL.ukazatel_pool[j].transform.parent = wagon_tc[i].transform;

                        if (near_main_status)
                        {
                            audiomanager.Play_Positional_Sound_Parented(audiomanager.brakedown, wagon_tc[i].gameObject, max_sound_distance, Random.Range(0.45f, 0.6f));
                        }

                        ukazatel_is_not_set = false;
                        break;
                    }
                }
            }
        }

        if (!convert_to_freetrain_running)
            StartCoroutine(convert_to_freetrain(0));
        brakedown_train_running = false;
    }

    /// <summary>
    /// Shared crash handling: full brake, end of any station stop, release of side-station
    /// reservations. Unless hiding is already under way, it disables the trigger, reports the
    /// crash, places the crash collider and starts hiding.
    /// </summary>
    public void collision_crash(int index)
    {
        //standard actions with collision
        crash_brake_force = brake_force;

        StopCoroutine("Station_Stop");
        StopCoroutine("Station_Stop_Cargo");

        if (pathanalizer.sidePassengerStations)
        {
            if (reserved_point != -1)
            {
                pathanalizer.dereserve(reserved_point, train_id);
                reserved_point = -1;
            }
            if (early_reserved_point != -1)
            {
                pathanalizer.dereserve(early_reserved_point, train_id);
                early_reserved_point = -1;
            }
            need_early_reserve = false;
        }

        if (!hide_train_running)
        {
            collider.enabled = false;
            Messages.MES.crash_info(train_id, wagon_tc[index], 0);
            CrashCollidersManager.CCM.SetCollider(pos, train_id, wagon_tc[index]);
            StartCoroutine(Hide_Train_After_Collision());
        }
    }

    //Check if train collided - makes Train stop
    public void collision(int index)
    {
        if (!check_collision_running && !near_main_status)
        {
            StartCoroutine(Check_Collision_Stop());
        }

        Vector3 collided_vel = (wagon[index].position - wagon_pos[index]) / deltaTime;
        collided_vel = (collided_vel + wagon[index].velocity) / 2;
        collided_vel.y = collided_vel.y * 0.1f;
        speed = Vector3.Dot(collided_vel, wagon_dir[index]) / wagon_dir[index].magnitude;
        if (speed < 0)
        {
            speed = speed * -1;
            speed_sign = -1;
            first_axis = new delegate_first_axis(this.first_axis_pos_backward);
        }
        else
        {
            speed_sign = 1;
            first_axis = new delegate_first_axis(this.first_axis_pos);
            lastpoint = points_passed[sec_point];
            lastblock = points_block[points_passed[sec_point]];
        }
        // A train hidden for distance is shown again and forced to full-rate updates so the
        // collision is simulated finely.
        if (!near_main_status_last)
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_parent[i].SetActive(true);
            }
        }
        near_main_status_last = true;
        deltaTime = Time.fixedDeltaTime;
    }

    /// <summary>
    /// Hands this train's wagons to a disabled FreeTrain from the pool, searched from the end. The
    /// copied arrays hold references, so both trains then drive the same Rigidbodies.
    /// convert_to_freetrain_state counts sections, and per wagon inside the marker loop, so a
    /// restart skips the work already done. If no pool slot is free it gives up.
    /// </summary>
    private IEnumerator convert_to_freetrain(int start_state)
    {
        convert_to_freetrain_running = true;
        convert_to_freetrain_state = 0;

        crash_brake_force = brake_force;

        StopCoroutine("Station_Stop");
        StopCoroutine("Station_Stop_Cargo");

        if (convert_to_freetrain_state >= start_state)
        {
            while (speed > 0.0001f)
            {
                yield return null;
            }
        }

        convert_to_freetrain_state++;
        if (headlight_status)
        {
            TurnOffLights();
        }

        if (pathanalizer.sidePassengerStations)
        {
            if (reserved_point != -1)
            {
                pathanalizer.dereserve(reserved_point, train_id);
                reserved_point = -1;
            }
            if (early_reserved_point != -1)
            {
                pathanalizer.dereserve(early_reserved_point, train_id);
                early_reserved_point = -1;
            }
            yield return null;
        }

        // Waits until no recovery is running.
        while (controls.CTRL.recovery_in_progress())
        {
            yield return check_occupation_delay;
        }

        int freetrain_index = -1;
        for (int i = objgen.maintrain.ctrl.freetrainpool.Length - 1; i >= 0; i--)
        {
            if (!objgen.maintrain.ctrl.freetrainpool[i].enabled)
            {
                freetrain_index = i;
                break;
            }
        }
        if (freetrain_index == -1)
        {
            convert_to_freetrain_running = false;
            yield break;
        }

        objgen.maintrain.ctrl.freetrainpool[freetrain_index].speed = 0;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].calc_speed = 0;

        objgen.maintrain.ctrl.freetrainpool[freetrain_index].pos = pos;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].pos_for_reverse = pos_for_reverse;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].cur = cur;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].increment = increment;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].points_passed_cur = points_passed_cur;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].Real_wagon_count = Real_wagon_count;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].last_axis_distance = last_axis_distance;

        System.Array.Copy(first_axis_distance, objgen.maintrain.ctrl.freetrainpool[freetrain_index].first_axis_distance, Real_wagon_count);
        System.Array.Copy(second_axis_distance, objgen.maintrain.ctrl.freetrainpool[freetrain_index].second_axis_distance, Real_wagon_count);
        System.Array.Copy(wagon_tc, objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_tc, Real_wagon_count);
        System.Array.Copy(wagon, objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon, Real_wagon_count);
        System.Array.Copy(wagon_parent, objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_parent, Real_wagon_count);

        System.Array.Copy(points_passed, objgen.maintrain.ctrl.freetrainpool[freetrain_index].points_passed, points_passed.Length);
        System.Array.Copy(points_passed_increment, objgen.maintrain.ctrl.freetrainpool[freetrain_index].points_passed_increment, points_passed_increment.Length);

        if (convert_to_freetrain_state >= start_state)
        {
            yield return null;
        }
        convert_to_freetrain_state++;

        Vector3 shift_pos = Vector3.zero;
        int last_train_id = -1;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].train_collided = false;
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].G_force_mult = 0;
        for (int i = 0; i < objgen.maintrain.ctrl.freetrainpool[freetrain_index].Real_wagon_count; i++)
        {
            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon[i].isKinematic = false;
            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon[i].useGravity = false;
            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_tc[i].collided = false;
            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_tc[i].need_to_station = true;
            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_collided[i] = false;

            objgen.maintrain.ctrl.freetrainpool[freetrain_index].wagon_tc[i].ft = objgen.maintrain.ctrl.freetrainpool[freetrain_index];
            if (convert_to_freetrain_state >= start_state)
            {
                // One marker per source train: wagons are grouped by the train id read through
                // each wagon's dt, so a mixed consist gets a marker on the first wagon of each
                // group.
                if ((last_train_id == -1) || (wagon_tc[i].dt.train_id != last_train_id))
                {
                    for (int j = 0; j < objgen.maintrain.ctrl.ukazatel_pool.Length; j++)
                    {
                        if (!objgen.maintrain.ctrl.ukazatel_pool[j].gameObject.activeSelf)
                        {
                            shift_pos.z = wagon_tc[i].second_axis * 0.5f;
                            shift_pos.y = 9;
                            objgen.maintrain.ctrl.ukazatel_pool[j].tc = wagon_tc[i];
                            objgen.maintrain.ctrl.ukazatel_pool[j].gameObject.SetActive(true);
                            objgen.maintrain.ctrl.ukazatel_pool[j].transform.position = wagon_tc[i].transform.TransformPoint(shift_pos);
                            objgen.maintrain.ctrl.ukazatel_pool[j].transform.parent = wagon_tc[i].transform;
                            break;
                        }
                    }
                }
            }
            convert_to_freetrain_state++;

            last_train_id = wagon_tc[i].dt.train_id;
        }

        if (convert_to_freetrain_state >= start_state)
        {
            yield return null;
        }

        convert_to_freetrain_state++;
        // The free train places the wagons from the copied state before it is enabled. This train
        // then disables itself and marks itself collided so it stops acting on the track.
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].setpos();
        objgen.maintrain.ctrl.freetrainpool[freetrain_index].enabled = true;
        enabled = false;

        reverse_not_double_sided_train_running = false;
        emergency_stop_running = false;
        hide_train_running = false;
        service_stop_running = false;

        train_collided = true;
        collider.enabled = false;
        was_switch_in_same_direction = false;

        if (convert_to_freetrain_state >= start_state)
        {
            yield return null;
        }

        convert_to_freetrain_state++;
        // The report code is 1 when the train stalled for lack of power and 2 otherwise.
        if (power_mult < 0.5f)
        {
            Messages.MES.crash_info(train_id, wagon_tc[0], 1);
        }
        else
        {
            Messages.MES.crash_info(train_id, wagon_tc[0], 2);
        }
        convert_to_freetrain_running = false;
    }

    public void repair_train()
    {
        if (!repair_train_running)
        {
            StartCoroutine(repair_train_coroutine(0));
            audiomanager.Play_UI_Sound_Unpaused(audiomanager.menu_click);
        }
    }

    /// <summary>
    /// Rebuilds this train's wagons on the track ahead of the main train's head using a free
    /// FreeTrain. It checks the space and the path, clears the old path, animates the cleaner over
    /// each wagon from tail to head, moves each wagon into place, then enables the free train and
    /// disables this component. repair_train_state lets LoadData resume part way.
    /// </summary>
    private IEnumerator repair_train_coroutine(int start_state)
    {

        repair_train_running = true;
        repair_train_state = 0;
        yield return null;

        FreeTrain freetrain_temp = null;
        for (int i = objgen.maintrain.ctrl.freetrainpool.Length - 1; i >= 0; i--)
        {
            if (!objgen.maintrain.ctrl.freetrainpool[i].enabled)
            {
                freetrain_temp = objgen.maintrain.ctrl.freetrainpool[i];
                break;
            }
        }
        if (freetrain_temp == null)
        {
            repair_train_running = false;
            yield break;
        }

        yield return null;

        if (repair_train_state >= start_state)
        {
            yield return null;
        }

        freetrain_temp.pos = objgen.maintrain.pos;
        freetrain_temp.pos_for_reverse = objgen.maintrain.pos_for_reverse;
        freetrain_temp.cur = objgen.maintrain.cur;
        freetrain_temp.increment = objgen.maintrain.increment;
        freetrain_temp.points_passed_cur = objgen.maintrain.points_passed_cur;
        freetrain_temp.Real_wagon_count = Real_wagon_count;
        freetrain_temp.last_axis_distance = last_axis_distance;

        System.Array.Copy(first_axis_distance, freetrain_temp.first_axis_distance, Real_wagon_count);
        System.Array.Copy(second_axis_distance, freetrain_temp.second_axis_distance, Real_wagon_count);
        System.Array.Copy(wagon_tc, freetrain_temp.wagon_tc, Real_wagon_count);
        System.Array.Copy(wagon, freetrain_temp.wagon, Real_wagon_count);
        System.Array.Copy(wagon_parent, freetrain_temp.wagon_parent, Real_wagon_count);

        System.Array.Copy(objgen.maintrain.points_passed, freetrain_temp.points_passed, points_passed.Length);
        System.Array.Copy(objgen.maintrain.points_passed_increment, freetrain_temp.points_passed_increment, points_passed_increment.Length);

        // Walks forward from the main train's position by the train length plus 1 to find the new
        // head. It also sets length_not_enough_for_repair when a -10 border is in the way.
        freetrain_temp.pos = freetrain_temp.first_axis_pos_for_repair();
        freetrain_temp.points_passed_wagon_cur = freetrain_temp.points_passed_cur;
        freetrain_temp.axis_P = freetrain_temp.pos;

        repair_train_state++;
        if (repair_train_state > start_state)
        {
            if (freetrain_temp.length_not_enough_for_repair > 0)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repair_not_enough_space"]);
                repair_train_running = false;
                yield break;
            }
            yield return null;
        }

        freetrain_temp.setpos_for_repair();

        repair_train_state++;
        if (repair_train_state > start_state)
        {
            yield return null;
        }

        repair_train_state++;
        if (repair_train_state > start_state)
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                // Each wagon's span, extended 0.5 beyond its end axes, must be free before
                // anything is moved.
                if (!pathanalizer.check_path_is_free_between_two_points(freetrain_temp.wagon_pos_2[i] - Vector3.Normalize(freetrain_temp.wagon_dir[i]) * (wagon_tc[i].third_axis + 0.5f),
                    freetrain_temp.wagon_pos[i] + Vector3.Normalize(freetrain_temp.wagon_dir[i]) * (wagon_tc[i].first_axis + 0.5f)))
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repair_path_is_not_free"]);
                    repair_train_running = false;
                    yield break;
                }
                yield return null;
            }
        }

        TrainChecker.TC.clean_train_path_after_repair(pos, cur, points_passed, train_id, false);

        repair_train_state++;
        if (repair_train_state > start_state)
        {
            yield return null;
        }

        objgen.maintrain.ctrl.recover_slider_control(0, true);

        Vector3 start_pos = freetrain_temp.wagon_pos_2[Real_wagon_count - 1] -
            Vector3.Normalize(freetrain_temp.wagon_dir[Real_wagon_count - 1]) * wagon_tc[Real_wagon_count - 1].third_axis;

        objgen.maintrain.ctrl.cleaner.transform.position = start_pos;
        objgen.maintrain.ctrl.cleaner.transform.rotation =
           Quaternion.LookRotation(freetrain_temp.wagon_pos_2[Real_wagon_count - 1] -
           freetrain_temp.wagon_pos[Real_wagon_count - 1]);
        objgen.maintrain.ctrl.cleaner.SetActive(true);
        float anim = 0f;

        // Goes from the last wagon to the first. Each sweep runs tail to head in about 2 s (anim
        // grows by half the frame time), and the return to the next wagon's tail takes about 0.5
        // s.
        for (int i = Real_wagon_count - 1; i >= 0; i--)
        {
            Vector3 end_pos = freetrain_temp.wagon_pos[i] +
                       Vector3.Normalize(freetrain_temp.wagon_dir[i]) * wagon_tc[i].first_axis;
            start_pos = freetrain_temp.wagon_pos_2[i] -
               Vector3.Normalize(freetrain_temp.wagon_dir[i]) * wagon_tc[i].third_axis;

            end_pos.y += objgen.maintrain.ctrl.cleaner.transform.localScale.y * 0.5f;
            start_pos.y += objgen.maintrain.ctrl.cleaner.transform.localScale.y * 0.5f;

            if (repair_train_state >= start_state)
            {
                yield return null;
                objgen.maintrain.ctrl.cleaner.transform.rotation =
                   Quaternion.LookRotation(freetrain_temp.wagon_pos_2[i] -
                   freetrain_temp.wagon_pos[i]);
                objgen.maintrain.ctrl.cleaner.transform.position = start_pos;
                anim = 0f;

                //Прошлый вагон
                while (anim < 1)
                {
                    anim += Time.deltaTime * 0.5f;
                    objgen.maintrain.ctrl.cleaner.transform.position = Vector3.Lerp(start_pos, end_pos, anim);
                    yield return null;
                }

                if (i != 0)
                {
                    start_pos = freetrain_temp.wagon_pos_2[i - 1] - Vector3.Normalize(freetrain_temp.wagon_dir[i - 1]) * wagon_tc[i - 1].third_axis;
                    start_pos.y += objgen.maintrain.ctrl.cleaner.transform.localScale.y * 0.5f;
                }
                else
                {
                    start_pos = freetrain_temp.wagon_pos[i] + Vector3.Normalize(freetrain_temp.wagon_dir[i]) * (wagon_tc[i].first_axis + 3);
                    start_pos.y += objgen.maintrain.ctrl.cleaner.transform.localScale.y * 0.5f;
                }
                audiomanager.Play_Positional_Sound(audiomanager.repair, freetrain_temp.wagon_pos[i], max_sound_distance, 0.6f);
                //Текущий вагон
                anim = 0f;
                while (anim < 1)
                {
                    anim += Time.deltaTime * 2f;
                    objgen.maintrain.ctrl.cleaner.transform.position = Vector3.Lerp(end_pos, start_pos, anim);
                    yield return null;
                }
            }

            repair_train_state++;

            //Свойства оригинальных поездов
            wagon_collided[i] = true;
            wagon_tc[i].ft = freetrain_temp;
            //Свойства фиктивных поездов
            freetrain_temp.wagon_tc[i].collided = true;
            freetrain_temp.wagon_collided[i] = true;
            freetrain_temp.wagon[i].gameObject.SetActive(false);
            freetrain_temp.wagon[i].transform.position = freetrain_temp.wagon_pos[i];
            freetrain_temp.wagon[i].transform.rotation = Quaternion.LookRotation(freetrain_temp.wagon_pos_2[i] - freetrain_temp.wagon_pos[i]);
            wagon[i].angularVelocity = Vector3.zero;
            wagon[i].velocity = Vector3.zero;
            wagon[i].useGravity = false;

            if (repair_train_state >= start_state)
            {
                yield return null;
            }

            repair_train_state++;
            freetrain_temp.wagon[i].gameObject.SetActive(true);
            freetrain_temp.wagon[i].isKinematic = true;
            //Задать ползунок
            objgen.maintrain.ctrl.recover_slider_control((float)(Real_wagon_count - i) / (Real_wagon_count + 1), true);
            if (repair_train_state >= start_state)
            {
                yield return null;
            }

            repair_train_state++;
        }

        objgen.maintrain.ctrl.cleaner.SetActive(false);

        if (repair_train_state >= start_state)
        {
            yield return null;
        }

        repair_train_state++;
        freetrain_temp.setpos();


        objgen.maintrain.ctrl.recover_slider_control(1, true);

        if (repair_train_state >= start_state)
        {
            yield return null;
        }

        repair_train_state++;
        Vector3 shift_pos = Vector3.zero;
        int last_train_id = -1;
        freetrain_temp.train_collided = false;
        for (int i = 0; i < freetrain_temp.Real_wagon_count; i++)
        {
            freetrain_temp.wagon[i].isKinematic = false;
            freetrain_temp.wagon[i].useGravity = false;
            freetrain_temp.wagon_tc[i].collided = false;
            freetrain_temp.wagon_tc[i].need_to_station = true;
            freetrain_temp.wagon_collided[i] = false;
            if ((last_train_id == -1) || (wagon_tc[i].dt.train_id != last_train_id))
            {
                for (int j = 0; j < objgen.maintrain.ctrl.ukazatel_pool.Length; j++)
                {
                    if (!objgen.maintrain.ctrl.ukazatel_pool[j].gameObject.activeSelf)
                    {
                        shift_pos.z = wagon_tc[i].second_axis * 0.5f;
                        shift_pos.y = 9;
                        objgen.maintrain.ctrl.ukazatel_pool[j].tc = wagon_tc[i];
                        objgen.maintrain.ctrl.ukazatel_pool[j].gameObject.SetActive(true);
                        objgen.maintrain.ctrl.ukazatel_pool[j].transform.position = wagon_tc[i].transform.TransformPoint(shift_pos);
                        objgen.maintrain.ctrl.ukazatel_pool[j].transform.parent = wagon_tc[i].transform;
                        break;
                    }
                }
            }
            last_train_id = wagon_tc[i].dt.train_id;
        }
        speed = 0;
        freetrain_temp.G_force_mult = 0;
        freetrain_temp.enabled = true;
        enabled = false;

        was_switch_in_same_direction = false;
        freetrain_temp.repair_train_functionality();
        objgen.maintrain.ctrl.RecoveryComplete();
        objgen.maintrain.ctrl.recover_slider_control_hide_invoke();
        repair_train_running = false;
    }

    //this function is just to start coroutine dummy_go_to_line, coroutine required to secure transition to trains list
    public void dummy_go_to_line_with_raycast()
    {
        reversed = wagon[0].transform.GetChild(0).localPosition.z != 0;
        if (increment == -1)
        {
            reverse();
        }
        else
        {
            next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out next_block_semaphore, out next_next_block_point);
        }
        station = false;
        StartCoroutine("dummy_go_to_line");
    }

    /// <summary>
    /// Crawls at 10 near the main train and 3 elsewhere, with the trigger on, until the head
    /// crosses a semaphore and next_block_point changes. A reversal in between resets the value
    /// being compared, because reverse() also changes next_block_point. Afterwards the normal cap
    /// and collider rules are restored.
    /// </summary>
    private IEnumerator dummy_go_to_line()
    {
        dummy_go_to_line_running = true;
        if (controls.CTRL.night_mode_value > 0)
        {
            if (controls.CTRL.IsTimeToLight())
            {
                TurnOnLights();
            }
            TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
            yield return null;
        }
        int next_block_point_save = next_block_point;
        bool reversed_save = reversed;
        collider.enabled = true;
        speed_max_cur = 10;
        yield return null;
        while (next_block_point_save == next_block_point)
        {
            if (train_collided)
            {
                yield break;
            }
            if (near_main_status)
            {
                speed_max_cur = 10;
            }
            else
            {
                speed_max_cur = 3;
            }
            collider.enabled = true;
            yield return check_occupation_delay;
            if (reversed_save != reversed)
            {
                next_block_point_save = next_block_point;
                reversed_save = reversed;
            }
        }
        if (!near_main_status && !near_collision_status)
        {
            collider.enabled = CrashCollidersManager.CCM.enabled;
        }
        if (reversed && !doudleSided && !reverse_not_double_sided_train_running) //Если состав реверсивный и увидел семафор при езде, но пошел дальше прямо (либо станция, когда проехали ставку, или вытеснили с блокпоста и поехали обратно по инерции)
        {
            StartCoroutine(reverse_not_double_sided_train());
        }
        speed_max_cur = speed_max;
        dummy_go_to_line_running = false;
    }

    /// <summary>
    /// Creeps at 4 (0.1 far from the main train) while a 7-unit ray ahead is clear. Otherwise it
    /// brakes, with 1.4× engine force near the main train and full brake force elsewhere, and
    /// checks again after 10 s. It ends when the head crosses a semaphore.
    /// </summary>
    private IEnumerator dummy_go_to_line_with_raycast_coroutine()
    {
        dummy_go_to_line_with_raycast_running = true;
        if (controls.CTRL.night_mode_value > 0)
        {
            if (controls.CTRL.IsTimeToLight())
            {
                TurnOnLights();
            }
            TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
            yield return null;
        }
        int next_block_point_save = next_block_point;
        bool reversed_save = reversed;
        speed_max_cur = 4;
        yield return null;
        while (next_block_point_save == next_block_point)
        {
            if (train_collided)
            {
                yield break;
            }
            if (pathanalizer.check_path_is_free_ahead_raycast(pos, Vector3.Normalize(wagon_pos[0] - wagon_pos_2[0]), 7))
            {
                crash_brake_force = 0;
                if (near_main_status)
                {
                    speed_max_cur = 4;
                }
                else
                {
                    speed_max_cur = 0.1f;
                }
                yield return check_occupation_delay;
            }
            else
            {
                if (near_main_status)
                {
                    crash_brake_force = engine_force * 1.4f;
                }
                else
                {
                    crash_brake_force = brake_force;
                }
                yield return emergency_stop_delay;
            }
            if (reversed_save != reversed)
            {
                next_block_point_save = next_block_point;
                reversed_save = reversed;
            }
        }
        speed_max_cur = speed_max;
        dummy_go_to_line_with_raycast_running = false;
    }

    /// <summary>
    /// Finds the head position one train length plus 1 ahead of pos, moving cur and the ring
    /// forward as it goes. This changes the state of the train it is called on, and repair calls it
    /// on the free train. length_not_enough_for_repair is set when a point marked -10 lies within
    /// that span.
    /// </summary>
    private Vector3 first_axis_pos_for_repair()
    {
        float local_calc_speed = Vector3.Magnitude(points[cur] - pos);
        int local_cur = 0;
        float additional_length = 0;
        float left_length = calculate_train_length() + 1;
        length_not_enough_for_repair = 0;

        // The whole train fits before cur, so the head lands on the current segment. Only the
        // point after cur is checked for a border.
        if (local_calc_speed >= left_length)
        {
            pathanalizer.get_next_point(cur, increment, out local_cur, out int local_inc);
            if (station_border[local_cur] == -10)
            {
                length_not_enough_for_repair = left_length - (local_calc_speed - Vector3.Magnitude(points[cur] - points[local_cur]));
            }
            return pos + Vector3.Normalize(points[cur] - pos) * left_length;
        }
        while (local_calc_speed < left_length)
        {
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;
            pathanalizer.get_next_point(cur, increment, out cur, out increment); //берем следующую точку

            if (semaphore_passed) //если проехали семафор
            {
                semaphore_passed = false;
            }
            if (semaphore[cur] != -1) //если выехали на семафор
            {
                semaphore_passed = true;
            }

            // Before the segment is added, additional_length holds what remains to be covered, so
            // the result lies that far along the last segment.
            additional_length = left_length - local_calc_speed;
            local_calc_speed += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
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
        return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * additional_length;
    }

    public void dereserve()
    {
        if (reserved)
        {
            pathanalizer.dereserve(last_reserved_next_block_point, train_id);
            reserved = false;
        }
    }

    /// <summary>
    /// Turns one wagon end for end: negates reversed_int, swaps the first and third axes, and flips
    /// the mesh child between 0° with no offset and 180° shifted by second_axis. The box center is
    /// mirrored about the wagon's middle: with second_axis 20, a center z of 4 becomes 16. A
    /// crashed wagon is also moved and turned in world space. Bad_colliders are off during the
    /// change.
    /// </summary>
    private void reverseByWagon(int index)
    {
        wagon_tc[index].reversed_int = -wagon_tc[index].reversed_int;
        //Disable collider
        if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0)
        {
            for (int i = 0; i < wagon_tc[index].Bad_colliders.Length; i++)
            {
                wagon_tc[index].Bad_colliders[i].enabled = false;
            }
        }

        float temp_axis = wagon_tc[index].first_axis;
        wagon_tc[index].first_axis = wagon_tc[index].third_axis;
        wagon_tc[index].third_axis = temp_axis;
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
        reverse_collider.z = 2 * (wagon_tc[index].second_axis * 0.5f - wagon[index].GetComponent<BoxCollider>().center.z);
        wagon[index].GetComponent<BoxCollider>().center += reverse_collider;
        if (wagon_collided[index])
        {
            wagon[index].transform.position += wagon[index].transform.forward * wagon_tc[index].second_axis;
            wagon[index].transform.Rotate(0, 180, 0, Space.World);
        }
        //Enable collider
        if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0)
        {
            for (int i = 0; i < wagon_tc[index].Bad_colliders.Length; i++)
            {
                wagon_tc[index].Bad_colliders[i].enabled = true;
            }
        }
    }

    /// <summary>
    /// Turns the whole train round: releases all reservations, reverses the wagon order, flips
    /// every wagon and rebuilds the axis distances. It then builds a new ring from the tail, makes
    /// the old tail position the new head, and places every wagon again.
    /// </summary>
    public void reverse()
    {
        if (reserved)
        {
            pathanalizer.dereserve(last_reserved_next_block_point, train_id);
            reserved = false;
        }
        if (reserved_point != -1)
        {
            pathanalizer.dereserve(reserved_point, train_id);
            reserved_point = -1;
        }
        if (early_reserved_point != -1)
        {
            pathanalizer.dereserve(early_reserved_point, train_id);
            early_reserved_point = -1;
            need_early_reserve = false;
        }

        float temp_axis;
        int temp_point_cur;
        int[] temp_points_passed = new int[points_passed_count + 2], temp_points_passed_increment = new int[points_passed_count + 2];
        // Swaps pairs from both ends. For 5 wagons, i runs 0 to 2 and the middle wagon swaps with
        // itself.
        for (int i = 0; i <= ((Real_wagon_count - 1) >> 1); i++)
        {
            tempwagon = wagon[i];
            wagon[i] = wagon[Real_wagon_count - 1 - i];
            wagon[Real_wagon_count - 1 - i] = tempwagon;

            tempwagon_tc = wagon_tc[i];
            wagon_tc[i] = wagon_tc[Real_wagon_count - 1 - i];
            wagon_tc[Real_wagon_count - 1 - i] = tempwagon_tc;
        }
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_parent[i] = wagon[i].transform.GetChild(0).gameObject;

            wagon_tc[i].index = i;

            wagon_tc[i].reversed_int = -wagon_tc[i].reversed_int;
            temp_axis = wagon_tc[i].first_axis;
            wagon_tc[i].first_axis = wagon_tc[i].third_axis;
            wagon_tc[i].third_axis = temp_axis;
            if (i == 0)
            {
                first_axis_distance[i] = wagon_tc[i].first_axis;
            }
            else
            {
                first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + between_wagon_distance;
            }
            second_axis_distance[i] = wagon_tc[i].second_axis;
            if (wagon[i].transform.GetChild(0).localPosition.z != 0)
            {
                wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
                wagon[i].transform.GetChild(0).localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0, 180, 0);
                wagon[i].transform.GetChild(0).localPosition = new Vector3(0, 0, second_axis_distance[i]);
            }

            reverse_collider.z = 2 * (second_axis_distance[i] * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
            wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
            if (wagon_collided[i])
            {
                wagon[i].transform.position += wagon[i].transform.forward * second_axis_distance[i];
                wagon[i].transform.Rotate(0, 180, 0, Space.World);
            }
        }
        last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;

        reversed = !reversed;

        temp_point_cur = -1;
        // points_passed_wagon_cur is the ring slot just behind the tail, left there by the last
        // axis_pos calls. The point stored there with negated increment becomes the new cur.
        int point_cur = points_passed_wagon_cur;

        lastpoint = cur;
        lastblock = points_block[cur];

        int temp_cur_next = points_passed[point_cur];
        int temp_increment_next = -points_passed_increment[point_cur];

        // Fills the new ring from its newest slot downward. First come the old ring points from
        // behind the tail up to the old head, with negated increments; beyond the old head, points
        // are added by walking forward from cur, which moves cur and increment only for this loop.
        for (int i = points_passed.Length - 1; i >= 0; i--) //последовательность точек в массиве задним ходом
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

        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            points_passed[i] = temp_points_passed[i];
            points_passed_increment[i] = temp_points_passed_increment[i];
        }

        cur = temp_cur_next;
        increment = temp_increment_next;

        points_passed_cur = points_passed_count + 1;
        pos_temp = pos;
        // The old tail point becomes the new head.
        pos = pos_for_reverse;
        pos_for_reverse = pos_temp;
        calc_speed = 0;
        speed = 0;
        deltaCount = 0;
        // With calc_speed at 0, first_axis_pos returns pos unchanged.
        pos = first_axis_pos();

        axis_P = pos;
        points_passed_wagon_cur = points_passed_cur;
        for (int i = 0; i < Real_wagon_count; i++)
        {

            wagon_pos[i] = axis_pos(first_axis_distance[i], axis_P);
            axis_P = axis_pos(second_axis_distance[i], wagon_pos[i]);
            wagon_pos_2[i] = axis_P;
            if (!wagon_collided[i])
            {
                wagon[i].transform.position = wagon_pos[i];
                wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon_pos[i]);
            }
        }
        axis_P = axis_pos(last_axis_distance, axis_P);
        if (!train_collided)
        {
            next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out next_block_semaphore, out next_next_block_point);
        }
        collider_pos();
        // Makes the next FixedUpdate run an update at once.
        deltaCount = deltaTime;
        if (!doudleSided && reversed && !reverse_and_go_away_running && !reverse_not_double_sided_train_running) //Check if this train double sided
        {
            StartCoroutine(reverse_not_double_sided_train());
        }
        if (headlight_status)
        {
            TurnOnLights();
        }
    }

    /// <summary>
    /// Any trigger contact caps speed at 24 and switches a far train to 12-step updates so the
    /// contact is simulated more finely. A wagon in front also starts an emergency stop and sets
    /// collider_ahead. Crazy trains ignore all of this.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (crazy_train)
        {
            return;
        }
        speed_max_cur = 24;
        near_collision_status = true;
        if (!near_main_status)
        {
            curMult = deltaMultNearCollision;
            deltaTime = Time.fixedDeltaTime * deltaMultNearCollision;
        }
        if (other.CompareTag("wagon"))
        {
            if (!emergency_stop_running && !crazy_train)
            {
                StartCoroutine("Emergency_Stop");
            }
            collider_ahead = true;
        }
    }

    /// <summary>
    /// Puts the trigger center at braking distance plus 6 ahead of the head, following the track,
    /// and 3.5 up. For speed 20, a fixed step of 0.02 and max_brake_accel 1.3 that is 0.02·400/1.3
    /// + 6 ≈ 12.2. While disabled it is parked 200 above pos.
    /// </summary>
    private void collider_pos()
    {
        Vector3 pos_temp = Vector3.zero;
        if (!collider.enabled)
        {
            pos_temp = pos;
            pos_temp.y += 200;
            collider.center = pos_temp;
            return;
        }
        float cur_dist = Vector3.Magnitude(points[cur] - pos);
        float dist;
        dist = Time.fixedDeltaTime * speed * speed / (2 * max_brake_accel * 0.5f) + 6;
        float temp_dist = 0;
        if (cur_dist >= dist)
        {
            pos_temp = pos + Vector3.Normalize(points[cur] - pos) * dist;
        }
        else
        {

            int loc_point_cur = points_passed[points_passed_cur];
            int loc_cur_next;
            int loc_increment_next;
            int loc_cur = cur;
            int loc_increment = increment;

            // Follows the graph beyond cur when the look-ahead is longer than the current segment.
            // temp_dist holds the length still to cover on the last segment.
            while (cur_dist < dist)
            {
                loc_point_cur = loc_cur;
                pathanalizer.get_next_point(loc_cur, loc_increment, out loc_cur_next, out loc_increment_next);
                loc_cur = loc_cur_next;
                loc_increment = loc_increment_next;
                temp_dist = dist - cur_dist;
                cur_dist += Vector3.Magnitude(points[loc_cur] - points[loc_point_cur]);
            }

            pos_temp = points[loc_point_cur] + Vector3.Normalize(points[loc_cur] - points[loc_point_cur]) * temp_dist;
        }
        pos_temp.y += 3.5f;
        collider.center = pos_temp;
    }

    /// <summary>
    /// Moves the head backward by calc_speed. Each point passed becomes cur, and its ring slot is
    /// refilled with the point before the oldest entry (the slot after the newest), so the ring
    /// keeps its length. Then the newest index moves back one slot.
    /// </summary>
    private Vector3 first_axis_pos_backward()
    {
        float cur_dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
        float temp_dist = 0;
        if (cur_dist >= calc_speed)
        {
            return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos) * calc_speed;
        }
        int local_point_cur = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
        while (cur_dist < calc_speed)
        {
            cur = points_passed[points_passed_cur];
            increment = points_passed_increment[points_passed_cur];
            int local_point_next = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            pathanalizer.get_next_point(points_passed[local_point_next], -points_passed_increment[local_point_next],
                                            out points_passed[points_passed_cur], out points_passed_increment[points_passed_cur], out electric_power_mult);
            points_passed_increment[points_passed_cur] = -points_passed_increment[points_passed_cur];
            points_passed_cur = local_point_cur;
            local_point_cur = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
            temp_dist = calc_speed - cur_dist;
            cur_dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
        }

        return points[cur] - Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * temp_dist;
    }

    /// <summary>
    /// Scans the ring from the newest slot backward to sec_point, the tail, and reports whether any
    /// point lies in the given block.
    /// </summary>
    public bool CheckTrainIsInBlock(int test_block)
    {
        bool result = false;
        if (points_block[points_passed[points_passed_cur]] == test_block)
        {
            result = true;
            return result;
        }
        int local_cur = points_passed_cur;
        while (local_cur != sec_point)
        {
            local_cur = local_cur > 0 ? local_cur - 1 : points_passed_count + 1;
            if (points_block[points_passed[local_cur]] == test_block)
            {
                result = true;
                return result;
            }
        }
        return result;
    }

    /// <summary>
    /// Moves the head forward by calc_speed. Each point crossed is pushed into the ring as the
    /// newest entry, and at semaphore points it runs station, route, reservation and speed-cap
    /// logic. Passing a semaphore marks the following point occupied and reserves the next block.
    /// </summary>
    private Vector3 first_axis_pos()
    {
        float cur_dist = Vector3.Magnitude(points[cur] - pos);
        float temp_dist = 0;

        //без стрелок calc_speed < dist_for_point_change, иначе пропущенные точки
        if (cur_dist >= calc_speed)
        {
            return pos + Vector3.Normalize(points[cur] - pos) * calc_speed;
        }

        while (cur_dist < calc_speed)
        {
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;

            points_passed[points_passed_cur] = cur;
            points_passed_increment[points_passed_cur] = increment;

            pathanalizer.get_next_point(cur, increment, out cur, out increment, out electric_power_mult); //берем следующую точку

            if (semaphore_passed) //если проехали семафор
            {
                pathanalizer.occupy(cur, train_id);
                semaphore_passed = false;
                // The block is not reserved while stopping at a station, because the station
                // routine reserves it when leaving.
                if (!station && !pathanalizer.checkoccupation_and_reservation(next_block_point, train_id))
                {
                    pathanalizer.reserve(next_block_point, train_id);
                    last_reserved_next_block_point = next_block_point;
                    reserved = true;
                }
                else
                {
                    reserved = false;
                }
                if (was_switch_in_same_direction)
                {
                    // After a same-direction switch the train is capped at 15 with a 70% chance
                    // per block. Otherwise the flag is cleared.
                    if (Random.value > 0.7f)
                    {
                        speed_max_cur = 15;
                    }
                    else
                    {
                        was_switch_in_same_direction = false;
                    }
                }
            }

            // At a signal: decide whether to stop (station), set switches and find the next block,
            // set switches early for the block after, pick the yellow or full speed cap, and let
            // PathAnalizer check whether the train must turn round.
            if (this.semaphore[cur] != -1) //если выехали на семафор
            {
                if (station_border[cur] == increment) //если станция
                {
                    station_side_cur = -station_side[cur][0] * increment;
                    station_num_cur = pathanalizer.station_num_by_point(cur, out station_path_cur);
                    station = station_check(station_type[cur][0]); //если станция нужного типа
                    if (station)
                    {
                        horn_station();
                        if (station_type_to_use <= 2)
                        {
                            Station_Stop_state = 0;
                            StartCoroutine("Station_Stop");
                        }
                        else
                        {
                            StartCoroutine("Station_Stop_Cargo");
                        }
                    }
                }

                if (was_switch_in_same_direction && !emergency_stop_running)
                {
                    StartCoroutine(Service_Stop());
                }

                last_next_block_point = next_block_point;
                next_block_point = set_switch_to_free_way_and_find_next_block_point(cur, increment, out next_block_semaphore);

                next_next_block_point = early_set_switch_to_free_way(next_block_semaphore, increment, train_id);
                if (pathanalizer.checkoccupation_and_reservation(next_next_block_point, train_id))
                {
                    speed_max_cur = yellow_speed_limit;
                }
                else
                {
                    speed_max_cur = speed_max;
                }

                check_if_need_to_turn(next_block_semaphore, increment, train_id);

                // A coarse-updating train whose next block is busy ends this loop with temp_dist
                // 0, so the rest of this large update is dropped.
                if (deltaTime != Time.fixedDeltaTime && pathanalizer.checkoccupation_and_reservation(next_block_point, train_id))
                {
                    cur_dist = calc_speed;
                }
                near_collision_status = false;
                semaphore_passed = true;
                collider.enabled = CrashCollidersManager.CCM.enabled || (near_main_status && controls.CTRL.realistic_mode_value);
                // Having passed the signal, a far train goes back to coarse updates. The trigger
                // contact may have set a finer rate before.
                if (!near_main_status)
                {
                    curMult = deltaMult;
                    deltaTime = Time.fixedDeltaTime * deltaMult;
                }
            }

            // Remaining distance into the new segment. For example, with calc_speed 5 and 3 left
            // to the old cur, the head ends 2 units past that point if the next segment is longer.
            temp_dist = calc_speed - cur_dist;
            cur_dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
        }

        return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * temp_dist;
    }

    /// <summary>
    /// Finds the track point at straight-line distance use_dist behind pos. It walks the ring
    /// backward from points_passed_wagon_cur to the first point at least that far away (squared
    /// comparison), then interpolates between it and the next newer point by their distances. With
    /// distances 12 and 8 and use_dist 10, lambda is 0.5, giving the midpoint. It sets sec_point
    /// and moves the search start back.
    /// </summary>
    private Vector3 axis_pos(float use_dist, Vector3 pos)
    {
        sec_point = -1;
        float use_dist_2 = use_dist * use_dist;
        int local_point_curr = points_passed_wagon_cur;

        int reagons_counter = 0;
        while (Vector3.SqrMagnitude(pos - points[points_passed[local_point_curr]]) < use_dist_2)
        {
            local_point_curr = local_point_curr > 0 ? local_point_curr - 1 : points_passed_count + 1;
            reagons_counter++;
        }

        sec_point = local_point_curr;

        // The first point tried is already far enough, so the result lies on the straight line
        // toward it, and the search start stays where it was.
        if (reagons_counter == 0)
        {
            ret_pos = pos - use_dist * Vector3.Normalize(pos - points[points_passed[sec_point]]);
            return ret_pos;
        }

        sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
        float cur_dist_1 = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
        float cur_dist_2 = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
        float lambda = (use_dist - cur_dist_2) / (cur_dist_1 - cur_dist_2);
        ret_pos = points[points_passed[sec_point_next]] + lambda * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);

        points_passed_wagon_cur = sec_point;

        return ret_pos;
    }

    /// <summary>
    /// Immediately switches a far train to full-rate updates and shows its wagons.
    /// </summary>
    public void DummyOnBecameVisible()
    {
        if (!near_main_status)
        {
            curMult = 1;
            deltaTime = Time.fixedDeltaTime;
            near_main_status = true;
            near_main_status_last = true;
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_parent[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Prepares the train once per object: ring arrays, sounds, seed, the trigger collider, the
    /// force and door-animation delegates, and the door tables. Start then resets the per-use
    /// state.
    /// </summary>
    private void Awake()
    {
        points_passed_count = DataSettings.DS.points_passed_count;
        points_passed = new int[points_passed_count + 2];
        points_passed_increment = new int[points_passed_count + 2];
        dist_to_main_for_refresh = DataSettings.DS.dummy_dist_to_main_for_refresh;

        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        max_sound_distance = audiomanager.max_dummy_sound_distance;
        tifon = audiomanager.Get_Sound_Index(tifon_sound);
        svistok = audiomanager.Get_Sound_Index(svistok_sound);
        seed = System.DateTime.Now.Millisecond;
        Random.InitState(seed);
        //Ignore unneccessary collisions
        mask = LayerMask.GetMask("UI", "Ignore Raycast");
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        //Add trigger needed for avoid collisions between dummy trains
        collider = gameObject.AddComponent<BoxCollider>();
        collider.size = new Vector3(2.5f, 5f, 2.5f);
        collider.enabled = false;
        collider.isTrigger = true;
        Real_wagon_count = transform.childCount;
        if (Real_wagon_count > Max_wagon_count)
        {
            Max_wagon_count = Real_wagon_count;
        }
        wagon = new Rigidbody[Max_wagon_count];
        wagon_parent = new GameObject[Max_wagon_count];

        wagon = transform.GetComponentsInChildren<Rigidbody>();
        // The float range cast to int truncates, so a speed_max of 55 becomes a whole number from
        // 52 to 58.
        speed_max = (int)Random.Range(speed_max - 3, speed_max + 3);

        Force_Calculate = new delegate_Force_Calculate(Force_Calculate_Electric);
        if (!is_electric)
        {
            Force_Calculate = new delegate_Force_Calculate(Force_Calculate_Diesel);
        }
        door_animation = new delegate_door_animation(door_animation_type_0);
        if (door_open_type == 1)
        {
            door_animation = new delegate_door_animation(door_animation_type_1);
        }
        if (door_open_type == 2)
        {
            door_animation = new delegate_door_animation(door_animation_type_2);
        }

        // First pass only counts doors, to size the arrays. The second pass fills them.
        int doors_count = 0;
        for (int c1 = 0; c1 < Real_wagon_count; c1++)
        {
            Transform doors = wagon[c1].transform.Find("parent").transform.Find("doors");
            if (doors)
            {
                for (int i = 1; i <= 8; i++)
                {
                    string name = "dver00" + i.ToString();
                    Transform dver = doors.transform.Find(name);
                    if (dver)
                    {
                        doors_count++;
                    }
                }
            }
        }
        doors_trans = new Transform[doors_count];
        door_start_pos = new Vector3[doors_count];
        door_end_pos = new Vector3[doors_count];
        doors_side = new int[doors_count];
        door_mult = new float[doors_count];

        doors_count = 0;
        for (int c1 = 0; c1 < Real_wagon_count; c1++)
        {
            Transform doors = wagon[c1].transform.Find("parent").transform.Find("doors");
            if (doors)
            {
                int doors_count_real = 0;
                for (int i = 1; i <= doors.childCount; i++)
                {
                    string name = "dver00" + i.ToString();
                    Transform dver_temp = doors.transform.Find(name);
                    if (dver_temp)
                    {
                        doors_count_real++;
                    }
                }
                for (int i = 1; i <= doors_count_real; i++)
                {
                    string name = "dver00" + i.ToString();
                    Transform dver = doors.transform.Find(name);
                    if (dver)
                    {
                        doors_side[doors_count] = 1;
                        float side_mult;
                        // side_mult alternates with the global door index. Doors in the second
                        // half of a wagon's numbered set get side −1 and the opposite sign, and
                        // doors_side_invert flips both. The end position shifts along local z by
                        // door_open_ampl·side_mult·the wagon's multiplier. For door 0, number 1 of
                        // 4: side 1, shift +0.45·multiplier, door_mult −1.
                        if (doors_count % 2 == 0)
                        {
                            side_mult = 1;
                        }
                        else
                        {
                            side_mult = -1;
                        }

                        if (i > doors_count_real / 2)
                        {
                            doors_side[doors_count] = -1;
                            side_mult = -side_mult;
                        }
                        if (doors_side_invert)
                        {
                            doors_side[doors_count] = doors_side[doors_count] * -1;
                            side_mult = -side_mult;
                        }


                        doors_trans[doors_count] = dver;
                        door_start_pos[doors_count] = dver.localPosition;
                        door_end_pos[doors_count] = door_start_pos[doors_count] + new Vector3(0, 0, door_open_ampl * side_mult * wagon[c1].GetComponent<TrainCollisionMain>().door_open_ampl_mult);
                        door_mult[doors_count] = -side_mult * doors_side[doors_count];
                        doors_count++;
                    }
                }
            }
        }
    }

    //когда был выбран инстайс у пула
    private void OnDisable()
    {
        emergency_stop_running = false;
        service_stop_running = false;
        hide_train_running = false;
        check_collision_running = false;
        reverse_and_go_away_running = false;
        ask_reverse_action_running = false;
        repair_train_running = false;
        convert_to_freetrain_running = false;
        reverse_not_double_sided_train_running = false;
        force_crash_train_running = false;
        dummy_go_to_line_with_raycast_running = false;
        dummy_go_to_line_running = false;
        brakedown_train_running = false;
    }

    //когда получен инстайс из пула
    public void Start()
    {
        enabled = true;
        if (first_start)
        {
            Random.InitState(seed);
        }

        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        if (use_yellow_speed_limit)
        {
            // A negative value from ObjectsGenerator means use speed_max, capped at 58.
            yellow_speed_limit = objgen.Yellow_speed_limit;
            if (yellow_speed_limit < 0)
            {
                yellow_speed_limit = speed_max;
                if (speed_max > 58)
                {
                    yellow_speed_limit = 58;
                }
            }
        }
        else //если скорость верхового светофора ограничиваться не будет
        {
            yellow_speed_limit = speed_max;
        }

        reserved = false;
        emergency_stop_running = false;
        service_stop_running = false;
        hide_train_running = false;
        check_collision_running = false;
        reverse_and_go_away_running = false;
        ask_reverse_action_running = false;
        repair_train_running = false;
        convert_to_freetrain_running = false;
        reverse_not_double_sided_train_running = false;
        force_crash_train_running = false;
        dummy_go_to_line_with_raycast_running = false;
        dummy_go_to_line_running = false;
        brakedown_train_running = false;
        near_main_status_last = true;
        near_collision_status = false;
        collider_ahead = false;
        was_switch_in_same_direction = false;
        first_axis = new delegate_first_axis(this.first_axis_pos);
        station_num_cur = -1;
        station_stops_count = 0;
        cur_station_to_stop_in_list = 0;
        reserved_point = -1;
        early_reserved_point = -1;
        need_early_reserve = false;
        dist_to_semaphore = 4f;

        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();

        station_check = new delegate_station_check(station_check_all_passenger_stations);
        set_switch_to_free_way_and_find_next_block_point = new delegate_set_switch_to_free_way_and_find_next_block_point(set_switch_to_free_way_and_find_next_block_point_simple);
        early_set_switch_to_free_way = new delegate_early_set_switch_to_free_way(early_set_switch_to_free_way_simple);

        // Delegate choice: simple routing by default, station 1/2 priority on side-station lines,
        // station 3 priority (with service variant), crazy routing, and list-based stops for type
        // −1.
        if (pathanalizer.sidePassengerStations)
        {
            if (station_type_to_use == 1 || station_type_to_use == 2)
            {
                set_switch_to_free_way_and_find_next_block_point = new delegate_set_switch_to_free_way_and_find_next_block_point(set_switch_to_free_way_and_find_next_block_point_station_1_2_priority);
            }

        }
        if (station_type_to_use == 2 || station_type_to_use == 3)
        {
            station_check = new delegate_station_check(station_check_simple);
        }
        if (station_type_to_use == 3)
        {
            set_switch_to_free_way_and_find_next_block_point = new delegate_set_switch_to_free_way_and_find_next_block_point(set_switch_to_free_way_and_find_next_block_point_station_3_priority);
            early_set_switch_to_free_way = new delegate_early_set_switch_to_free_way(early_set_switch_to_free_way_station_3_priority);
            if (service_train)
            {
                set_switch_to_free_way_and_find_next_block_point = new delegate_set_switch_to_free_way_and_find_next_block_point(set_switch_to_free_way_and_find_next_block_point_station_3_priority_service);
            }
        }
        if (station_type_to_use == -1)
        {
            station_check = new delegate_station_check(station_check_passenger_stations_by_list);
        }
        if (crazy_train)
        {
            set_switch_to_free_way_and_find_next_block_point = new delegate_set_switch_to_free_way_and_find_next_block_point(set_switch_to_free_way_and_find_next_block_point_crazy);
            // Crazy trains run under train_id −1.
            train_id = -1;
        }
        speed = 0;
        calc_speed = 0;
        cur = start_cur;
        increment = start_increment;
        points_passed_cur = points_passed_count + 1;
        train_collided = false;
        train_hidden = false;
        station = false;
        station_loading = false;
        speed_sign = 1;
        speed_max_cur = speed_max;
        crash_brake_force = 0;

        wagon_collided = new bool[Real_wagon_count];
        wagon_vel = new Vector3[Real_wagon_count];
        wagon_pos = new Vector3[Real_wagon_count];
        wagon_pos_2 = new Vector3[Real_wagon_count];
        wagon_dir = new Vector3[Real_wagon_count];
        first_axis_distance = new float[Real_wagon_count];
        second_axis_distance = new float[Real_wagon_count];
        wagon_tc = new TrainCollisionMain[Real_wagon_count];

        points = pathanalizer.points;
        station_border = pathanalizer.station_border;
        station_type = pathanalizer.station_type;

        prev_point = pathanalizer.prev_point;
        next_point = pathanalizer.next_point;
        is_switch = pathanalizer.is_switch;
        switch_increment = pathanalizer.switch_increment;
        points_block = pathanalizer.points_block;
        blocks = pathanalizer.blocks;
        semaphore = pathanalizer.semaphore;
        next_block_point = pathanalizer.init_block_point_dummy(cur, increment, out next_block_semaphore, out next_next_block_point);
        station_side = pathanalizer.station_side;
        check_if_need_to_turn = new delegate_check_if_need_to_turn(pathanalizer.check_if_need_to_turn_electric);
        if (!is_electric)
        {
            check_if_need_to_turn = new delegate_check_if_need_to_turn(pathanalizer.check_if_need_to_turn);
        }

        //set pos & speed cicles & etc
        deltaCount = Random.Range(0, deltaMult) * Time.fixedDeltaTime; //diff start speed like in 1.28
        // A start on a signal point is moved one point on, so the first semaphore handling comes
        // from first_axis_pos.
        if (semaphore[cur] != -1)
        {
            pathanalizer.get_next_point(cur, increment, out cur, out increment);
        }
        pos = points[cur];

        distToMaintrain = Vector3.SqrMagnitude(objgen.maintrain.wagon[0].position - pos);
        if (distToMaintrain > dist_to_main_for_refresh)
        {
            curMult = deltaMult;
            deltaTime = Time.fixedDeltaTime * deltaMult;
        }
        else
        {
            curMult = 1;
            deltaTime = Time.fixedDeltaTime;
        }


        int local_cur = cur;
        int local_increment = -increment;
        for (int i = points_passed.Length - 1; i >= 0; i--) //последовательность точек в массиве задним ходом
        {
            pathanalizer.get_next_point(local_cur, local_increment, out local_cur, out local_increment);
            points_passed[i] = local_cur;
            points_passed_increment[i] = -local_increment;
        }

        for (int i = 0; i < Real_wagon_count; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
        // Read again after activating the children, because GetComponentsInChildren skips inactive
        // objects by default.
        wagon = transform.GetComponentsInChildren<Rigidbody>();

        for (int i = 0; i < Real_wagon_count; i++)
        {
            //for original types with collisions/////////////////////////////
            wagon[i].tag = "wagon";
            wagon_parent[i] = wagon[i].transform.GetChild(0).gameObject;

            wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>();
            wagon_tc[i].reversed_int = 1;
            wagon_tc[i].need_to_station = false;
            wagon_tc[i].has_broken_wheels = false;
            // A mesh child still offset from a previous run is set back to forward: the axes are
            // swapped and the collider is mirrored before the child transform is reset.
            if (wagon[i].transform.GetChild(0).localPosition.z != 0) //change positions of coliders
            {
                float temp_axis = wagon_tc[i].first_axis;
                wagon_tc[i].first_axis = wagon_tc[i].third_axis;
                wagon_tc[i].third_axis = temp_axis;
                reverse_collider.z = 2 * (wagon_tc[i].second_axis * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
                wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
            }
            wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0, 0, 0);
            wagon[i].transform.GetChild(0).localPosition = new Vector3(0, 0, 0);


            wagon_tc[i].train_brakeable = false;

            //cancel reverse if train have new pos etc
            wagon_tc[i].set_collision_func_to_dummy();
            wagon_tc[i].set_to_dummy_color();
        }
        if (allow_random_wagon_reverse)
            for (int i = 0; i < Real_wagon_count; i++)
            {
                if (wagon_tc[i].allow_random_reverse)
                {
                    // On the first start each wagon that allows it is turned with a 50% chance and
                    // remembers it. Later starts repeat the same choice.
                    if (first_start)
                    {
                        if (Random.value > 0.5f)
                        {
                            reverseByWagon(i);
                            wagon_tc[i].reversed_at_start = true;
                        }
                    }
                    else
                    {
                        if (wagon_tc[i].reversed_at_start)
                        {
                            reverseByWagon(i);
                        }
                    }
                }
            }

        for (int i = 0; i < Real_wagon_count; i++)
        {
            if (i == 0)
                first_axis_distance[i] = wagon_tc[i].first_axis;
            else
                first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + between_wagon_distance;
            second_axis_distance[i] = wagon_tc[i].second_axis;
        }
        last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis; //additional props

        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_parent[i].SetActive(true);
            wagon[i].detectCollisions = true;
        }

        reversed = false; //reserved case simple train was reversed before using it again, messed with different wagon modells

        // pos equals points[cur] here and calc_speed is 0, so this returns pos and only settles
        // the ring state.
        pos = first_axis_pos();
        pathanalizer.occupy(cur, train_id); //пометили что на этой точке стоит поезд
                                            //cur_next пометили тоже тоже в first_axis_pos
        points_passed_wagon_cur = points_passed_cur;
        electric_power_mult = pathanalizer.get_current_point_electricity(cur);

        axis_P = pos;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon[i].transform.position = axis_pos(first_axis_distance[i], axis_P);
            wagon_pos[i] = wagon[i].transform.position;
            axis_P = axis_pos(second_axis_distance[i], wagon[i].transform.position);
            wagon_pos_2[i] = axis_P;
            // Marks every wagon's second-axis point as occupied by this train.
            pathanalizer.occupy(points_passed[sec_point], train_id);
            wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon[i].transform.position);
            wagon_dir[i] = wagon_pos[i] - wagon_pos_2[i];
        }
        // The last axis is placed only to record pos_for_reverse and the tail's sec_point.
        axis_P = axis_pos(last_axis_distance, axis_P); //provide last point pos is occupied
        pos_for_reverse = axis_P;

        lastpoint = points_passed[sec_point];
        lastblock = points_block[points_passed[sec_point]];

        for (int i = 0; i < doors_trans.Length; i++)
        {
            doors_trans[i].localPosition = door_start_pos[i];
            doors_trans[i].localRotation = Quaternion.identity;
        }
        door_anim = 0;
        for (int i = 0; i < Real_wagon_count; i++)
        {
            wagon_tc[i].collided = false;
            wagon_tc[i].index = i;
            wagon[i].velocity = Vector3.zero;
            wagon[i].angularVelocity = Vector3.zero;
            wagon[i].useGravity = false;
            wagon[i].isKinematic = false;
        }

        //На время, оставлено для загрузок из 1.28
        if (first_start && door_mult.Length != 0)
        {
            for (int i = 0; i < Real_wagon_count; i++)
            {
                wagon_tc[i].init_doors_for_dummy();
            }
        }

        // The trigger follows realistic mode. In night mode the lights are set to the clock, and
        // listeners are added only once per object so pooled reuse does not add duplicates.
        if (controls.CTRL != null)
        {
            collider.enabled = controls.CTRL.realistic_mode_value;
            if (controls.CTRL.night_mode_value > 0)
            {
                if (controls.CTRL.IsTimeToLight())
                {
                    TurnOnLights();
                }
                else
                {
                    TurnOffLights();
                }
                if (first_start)
                {
                    light_switch_time_shift = new WaitForSeconds(Random.Range(1, 40));
                    controls.CTRL.TurnOnOffHeadLightsEvent.AddListener(OnTurnOnOffHeadLightsEvent);
                    controls.CTRL.TurnOnOffInsideLightsEvent.AddListener(OnTurnOnOffInsideLightsEvent);
                }
                else
                {
                    TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
                }
            }
        }

        //because only here we can be sure that all variables are ok it function called twice
        collider_pos();

        // set_cargo must run before set_texture, since set_texture clears first_start, which both
        // check.
        set_cargo();
        set_texture();

        CoupleActionWithWagon();
    }
    /// <summary>
    /// When deltaCount reaches deltaTime, speed is updated: it drives freely if the next block is
    /// free and no station stop is pending (or during an emergency stop, where the crash brake does
    /// the braking), otherwise it brakes toward the semaphore. Then the cap and sign are applied. A
    /// moving train then moves its head and wagons, updates block occupation, and picks its update
    /// rate by distance to the main train.
    /// </summary>
    private void FixedUpdate()
    {
        deltaCount += Time.fixedDeltaTime;
        if (deltaCount >= deltaTime)
        {
            curoccupation = pathanalizer.checkoccupation_and_reservation(next_block_point, train_id);
            if ((!curoccupation && !station) || emergency_stop_running) //если след блок обработка точка не учатсок пути
            {
                if (!reserved)
                {
                    pathanalizer.reserve(next_block_point, train_id);
                    last_reserved_next_block_point = next_block_point;
                    reserved = true;
                }
                if (need_early_reserve)
                {
                    // Tries to set switches before the terminal station. −1 means try again next
                    // update, −2 means nothing to do, and any other value is taken as the block
                    // after next if it is free.
                    early_reserved_point = pathanalizer.early_switch_before_end_station(next_block_semaphore, increment, train_id);
                    if (early_reserved_point != -1)
                    {
                        if (early_reserved_point == -2)
                        {
                            need_early_reserve = false;
                        }
                        else
                        if (!pathanalizer.checkoccupation_and_reservation(early_reserved_point, train_id))
                        {
                            next_next_block_point = early_reserved_point;
                            pathanalizer.reserve(next_next_block_point, train_id);
                            need_early_reserve = false;
                        }
                    }
                }
                force_air_resistance = koef_air_resistance * speed * speed;
                force_friction = koef_friction * speed;
                if (reserved)
                {
                    Force_Calculate();
                    engine_force_mult = 1;
                }
                else
                {
                    Force_Calculate_No_Engines();
                }
                accel = R_force / mass;
                speed = speed + accel * curMult;
            }
            else
            {
                if (reserved && !emergency_stop_running && !train_collided)//резерв больше не нужен, мы останови или число движения равно нулю
                {
                    pathanalizer.dereserve(next_block_point, train_id);
                    reserved = false;
                }
                // Speed drop per update needed to stop dist_to_semaphore before the signal. With
                // deltaTime 0.02, speed 20 and 30 left it is 0.02·400/60 ≈ 0.13, above 0.1, so
                // braking starts. At 40 left it is 0.1, so the engine still pulls.
                dist_to_brake = Vector3.Magnitude(pos - points[next_block_semaphore]) - dist_to_semaphore;
                if (dist_to_brake <= 0)
                {
                    brake_accel = 0.2f;
                }
                else
                {
                    brake_accel = deltaTime * speed * speed / (2 * dist_to_brake); //замедление
                }
                if (curMult == 1)
                {

                    if (brake_accel > 0.1f) //торможение если замедление достаточно
                    {
                        if (near_main_status && brake_accel > max_brake_accel && speed > 5)
                        {
                            if (!emergency_stop_running)
                            {
                                StartCoroutine("Emergency_Stop");
                            }
                            brake_accel = max_brake_accel;
                        }
                        speed = speed > brake_accel ? speed - brake_accel : 0;
                        engine_force_mult = 0;
                    }
                    else
                    {
                        force_air_resistance = koef_air_resistance * speed * speed;
                        force_friction = koef_friction * speed;
                        Force_Calculate();
                        accel = R_force / mass;
                        speed = speed + accel * curMult;
                        engine_force_mult = 1;
                    }
                }
                else
                {
                    // Coarse updates use a higher threshold and also brake a slow train close to
                    // the signal. Below speed 1 they stop dead.
                    if (brake_accel > 0.3f || (speed < 2f && dist_to_brake < 10)) //торможение если замедление достаточно
                    {
                        speed = speed > brake_accel ? speed - brake_accel : 0;
                        if (speed < 1)
                        {
                            speed = 0;
                        }
                    }
                    else
                    {
                        force_air_resistance = koef_air_resistance * speed * speed;
                        force_friction = koef_friction * speed;
                        Force_Calculate();
                        accel = R_force / mass;
                        speed = speed + accel * curMult;
                        engine_force_mult = 1;
                    }
                }
            }
            if (speed > speed_max_cur) // огрничение скорости
            {
                if (curMult == 1)
                {
                    // More than 10 over the cap brakes with half brake_force, a smaller excess
                    // loses 1 per update, and coarse updates simply clamp to the cap.
                    if (speed > speed_max_cur + 10)
                    {
                        R_force = 0 - brake_force * 0.5f;
                        accel = R_force / mass;
                        speed = speed + accel * curMult;
                        engine_force_mult = 0;
                    }
                    else
                    {
                        speed--;
                        engine_force_mult = 1;
                    }
                }
                else
                {
                    engine_force_mult = 1;
                    speed = speed_max_cur;
                }
            }
            // Negative speed means a backward-pushed train has stopped, so forward motion and its
            // tail bookkeeping are restored.
            if (speed < 0)//разворот поезда, когда стоит и начал ехать в другом направлении, расчет согласно положительному направлению
            {
                if (speed_sign == -1)
                {
                    speed_sign = 1;
                    first_axis = new delegate_first_axis(this.first_axis_pos);

                    //add additional coordingation changes
                    lastpoint = points_passed[sec_point];
                    lastblock = points_block[points_passed[sec_point]];
                }
                speed = 0;
            }
        }
        if (speed > 0.01f && deltaCount >= deltaTime)
        {
            calc_speed = speed * deltaTime;
            pos = first_axis.Invoke();
            points_passed_wagon_cur = points_passed_cur;
            axis_P = pos;
            for (int i = 0; i < Real_wagon_count; i++)
            {
                pos_temp = axis_pos(first_axis_distance[i], axis_P);
                axis_P = axis_pos(second_axis_distance[i], pos_temp);
                wagon_vel[i] = (pos_temp - wagon_pos[i]) / deltaTime;
                wagon_pos[i] = pos_temp;
                wagon_pos_2[i] = axis_P;
                wagon_dir[i] = pos_temp - axis_P;
                if (!wagon_collided[i])
                {
                    // deltaCount equals fixedDeltaTime only on full-rate updates, so rigidbody
                    // velocity is set only then. Coarse jumps leave it at zero.
                    if (deltaCount == Time.fixedDeltaTime)
                    {
                        wagon[i].velocity = wagon_vel[i];
                    }
                    else
                    {
                        wagon[i].velocity = Vector3.zero;
                    }
                    wagon[i].transform.position = pos_temp;
                    wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
                }
            }
            axis_P = axis_pos(last_axis_distance, axis_P);
            pos_for_reverse = axis_P;
            collider_pos();

            if (speed_sign == 1)
            {
                // When the tail enters a new block, each block passed since lastblock is released
                // by walking the ring back from the tail. The walk is limited to one ring length.
                if (lastblock != points_block[points_passed[sec_point]] && points_block[points_passed[sec_point]] != -1)
                {
                    pathanalizer.deoccupy_and_switch(lastpoint, train_id);
                    int index = 0;
                    point_to_check = sec_point;
                    block_to_check = points_block[points_passed[sec_point]];
                    while (lastblock != points_block[points_passed[point_to_check]])
                    {
                        point_to_check = point_to_check > 0 ? point_to_check - 1 : points_passed_count + 1;
                        if (points_block[points_passed[point_to_check]] != block_to_check && points_block[points_passed[point_to_check]] != -1)
                        {
                            pathanalizer.deoccupy_and_switch(points_passed[point_to_check], train_id);
                            block_to_check = points_block[points_passed[point_to_check]];
                        }
                        index++;
                        //attempt to prevent stucking
                        if (index > points_passed.Length)
                        {
                            break;
                        }
                    }
                    lastpoint = points_passed[sec_point];
                    lastblock = points_block[points_passed[sec_point]];
                }
            }
            else
            {
                // Moving backward, the tail point is occupied each update, and the previous point
                // is released when cur changes block.
                pathanalizer.occupy(points_passed[sec_point], train_id);
                if (lastblock != points_block[cur] && points_block[cur] != -1)
                {
                    pathanalizer.deoccupy_and_switch(lastpoint, train_id);
                    lastpoint = cur;
                    lastblock = points_block[cur];
                }
            }
            deltaCount = 0;
            distToMaintrain = Vector3.SqrMagnitude(objgen.maintrain.wagon[0].position - pos);
            if (distToMaintrain > dist_to_main_for_refresh)
            {
                curMult = deltaMult;
                deltaTime = Time.fixedDeltaTime * deltaMult;
                near_main_status = false;
                collider.enabled = CrashCollidersManager.CCM.enabled && controls.CTRL.realistic_mode_value;
            }
            else
            {
                // Coming back into range shows the wagons, restores the trigger and may sound a
                // greeting horn.
                if (!near_main_status_last)
                {
                    StartCoroutine("horn_greetings");
                    for (int i = 0; i < Real_wagon_count; i++)
                    {
                        wagon_parent[i].SetActive(true);
                    }
                    collider.enabled = controls.CTRL.realistic_mode_value;
                }

                curMult = 1;
                deltaTime = Time.fixedDeltaTime;
                near_main_status = true;
                near_main_status_last = true;
            }
        }
        else
        {
            // A standing train close to the main train goes to full rate, is shown, and marks its
            // head and tail points occupied again.
            if (speed < 0.01f)
            {
                distToMaintrain = Vector3.SqrMagnitude(objgen.maintrain.wagon[0].position - pos);
                if (distToMaintrain <= dist_to_main_for_refresh)
                {
                    curMult = 1;
                    deltaTime = Time.fixedDeltaTime;
                    near_main_status = true;
                    if (near_main_status != near_main_status_last)
                    {
                        for (int i = 0; i < Real_wagon_count; i++)
                            wagon_parent[i].SetActive(true);
                    }
                    near_main_status_last = true;
                    if (!train_collided)
                    {
                        pathanalizer.occupy(points_passed[points_passed_cur], train_id);
                        pathanalizer.occupy(points_passed[sec_point], train_id);
                    }
                }
            }
            // When this branch sets near_main_status_last back to false, intact wagons are snapped
            // to their track poses with zero velocity, and hidden when the train is out of range.
            if (near_main_status_last) //Зануляем положение и скорость поезда, если он далеко. Для того чтобы он не падал при столкновении на землю по нулевым координатам.
            {
                near_main_status_last = false;
                for (int i = 0; i < Real_wagon_count; i++)
                {
                    if (!wagon_collided[i])
                    {
                        wagon[i].velocity = Vector3.zero;
                        wagon[i].angularVelocity = Vector3.zero;

                        wagon[i].transform.position = wagon_pos[i];
                        wagon[i].transform.rotation = Quaternion.LookRotation(wagon_pos_2[i] - wagon_pos[i]);
                    }
                    if (distToMaintrain > dist_to_main_for_refresh) //Убираем фары
                    {
                        wagon_parent[i].SetActive(false);
                    }
                }
            }
        }
    }
}
