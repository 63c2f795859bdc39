/*
 * This part of the controls class holds the hint coroutines for missions and tutorials, plus many
 * fields used by the other parts: cached waits, UI colours, score values, setting name strings,
 * difficulty proportions and time-of-day data. mission_auto_help polls every second. When
 * currentTarget changes, it resets its per-target flags and posts messages matching the target's
 * type, then keeps checking train speed, doors and position to post follow-up hints once. The
 * other coroutines post one-off hints after a delay, and most of them skip this when the game was
 * loaded from a save. Highlight_Button animates a focus ring over a button image for three
 * seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    Vector3 horn_height = new Vector3(0, 3, 0);

    /// <summary>
    /// These WaitForSeconds objects are created once so that coroutines can yield them repeatedly
    /// without allocating. The 5.1 s wait is a little longer than the 5 s messages it follows.
    /// </summary>
    WaitForSeconds delay_5sec = new WaitForSeconds(5.1f);
    WaitForSeconds delay = new WaitForSeconds(2);
    WaitForSeconds time_check_delay = new WaitForSeconds(1);
    WaitForSeconds check_open_door_delay = new WaitForSeconds(2);
    WaitForSeconds fuel_check_delay = new WaitForSeconds(1);
    WaitForSeconds speed_check_delay = new WaitForSeconds(0.5f);

    Color positive_shock_color = new Color(0f, 0.7843137f, 1f, 1f); //#00C8FF
    Color negative_shock_color = new Color(1f, 0.5490196f, 0f, 1f); //#FF8C00
    Color fuel_normal_color = new Color(0f, 1f, 0f, 1f);
    Color fuel_warning_color = new Color(1f, 0f, 0f, 1f);
    /// <summary>
    /// The refuel colour has the same value as positive_shock_color.
    /// </summary>
    Color fuel_refuel_color = new Color(0f, 0.7843137f, 1f, 1f);

    /// <summary>
    /// A white with alpha 0. The status colours below that start like this begin fully transparent.
    /// </summary>
    Color transparent_color = new Color(1f, 1f, 1f, 0f);
    Color opaque_color = new Color(1f, 1f, 1f, 1f);
    Color rotation_switch_color = new Color(1f, 1f, 1f, 0f);
    Color sort_type_color = new Color(1f, 1f, 1f, 0f);
    Color follow_train_status_color = new Color(1f, 1f, 1f, 0f);
    Color crane_status_lamp_color = new Color(1f, 1f, 1f, 1f);
    Color messages_status_lamp_color = new Color(1f, 1f, 1f, 1f);
   
    Color snowplow_status_lamp_color = new Color(1f, 1f, 1f, 1f);

    /// <summary>
    /// These start at -1, below any array index.
    /// </summary>
    int laststatus = -1;
    int laststatus_reserve = -1;
    int laststatus_switch_next_path_reserve = 1;
    int lastpoint3 = -1;
    int last_switch = -1;
    int last_block_point_to_check = -1;
    int last_switch_state = -1;

    /// <summary>
    /// Starts 100 seconds in the past.
    /// </summary>
    float lastmessagetime = -100f;
    string targets_text = "";
    
    bool inverted_index_wagon_need_recalculate = true;

    public int lastActivePassenderTarget = -1;

    private int targetNumSave = -1;

    /// <summary>
    /// The shock scores are public but hidden in the inspector. They are +10 and -10.
    /// </summary>
    [HideInInspector] public int score_positive_shock = 10;
    [HideInInspector] public int score_negative_shock = -10;
    int score_free_train_connect = 100;
    int score_free_train_transportation = 200;
    int score_passenger_transportation = 200;
    int score_open_door_penalty = -50;
    int score_crazy_train_stop = 400;
   
    int score_horn = 30;
    int score_recovery = 200;
    int score_repair = 100;


    float timeMult = 1f;

    public int soundSecondaryEngineIndex = -1;

    private float loadedVersion = -1;

    #region levels helpers

    /// <summary>
    /// Never ends on its own. Each pass waits time_check_delay (1 s), and the 5.1 s waits inside a
    /// pass also pause the polling.
    /// </summary>
    IEnumerator mission_auto_help()
    //Флаг 0 - машинист должен остановить поезд в станции,
    //флаг 2 - машинист должен присоединить вагоны,
    //флаг 5 - машинист должен перемещать локомотив на станции, флаг 6 - машинист должен поменять локомотив
    {
        int last_target = -1;
        int target_1_station_message = -1;
        int target_0_station_message = -1;
        bool stop_last_wagons_showed = false;

        // Only the uncoupling prompts posted right after a target change check this flag. The
        // pending case further down posts them regardless.
        bool mission_with_disconnect_wagon_choose = true;
        if (Full_level_name == "mission_10") mission_with_disconnect_wagon_choose = false;
        while (true)
        {
            // A target change clears every "shown once" flag, so each target gets its own hints.
            if (last_target != currentTarget)
            {
                last_target = currentTarget;
                target_1_station_message = -1;
                target_0_station_message = -1;
                stop_last_wagons_showed = false;
                last_wagon_in_target = false;
                // A checkpoint with a negative timeLimit is handled as a stop-at-station target.
                // target_0_station_message = 0 marks the open-door hint as still pending.
                if (targets[currentTarget].type == TargetType.checkpoint && targets[currentTarget].timeLimit < 0)
                {
                    target_0_station_message = 0;
                    // If the train is already at the right station, the door hint is posted now.
                    // Otherwise the player is asked to close any open doors and is given
                    // directions.
                    if (pathanalizer.check_train_is_on_station(-1) &&
                        pathanalizer.check_train_is_near_right_station(targets[currentTarget].station,
                            targets[currentTarget].path))
                    {
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"],
                            0, 4f);
                    }
                    else
                    {
                        if (train.doors_status)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"],
                                0, 4f);
                        // For station type 3, the hint narrows down: same station and path means
                        // stop here, same station means go to the target path, and anything else
                        // means go to the siding.
                        if (pathanalizer.get_station_type_by_target_num(currentTarget) == 3)
                        {
                            if (targets[currentTarget].station == train.station_number_cur &&
                                targets[currentTarget].path == train.station_path_number_cur)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_stoptrainplace"],
                                    0, 5f);
                            else if (targets[currentTarget].station == train.station_number_cur)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_gototargetpath"], 0,
                                    5f);
                            else
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_gototargetsiding"],
                                    0,
                                    5f);
                        }
                        else
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_gototargetstation"], 0,
                                5f);
                    }
                }
                if (targets[currentTarget].type == TargetType.spot_to_target)
                {
                    ScreenMessages.SM.AddScreenMessage(
                        LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5f);
                }
                if (targets[currentTarget].type == TargetType.station)
                {
                    // Started by name, after last_wagon_in_target was cleared above.
                    StartCoroutine("check_last_wagon_in_target");
                    // If the wagons have not arrived yet, target_1_station_message = 0 leaves the
                    // uncoupling hint pending. Otherwise it is set to 1 and the hint is posted
                    // now.
                    if (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget))
                    {
                        if (train.doors_status)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"],
                                0, 4f);
                        target_1_station_message = 0;
                        if (pathanalizer.get_station_type_by_target_num(currentTarget) == 3)
                        {
                            if (targets[currentTarget].station == train.station_number_cur &&
                                targets[currentTarget].path == train.station_path_number_cur)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_stoptrainplace"],
                                    0, 5f);
                            else if (targets[currentTarget].station == train.station_number_cur)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_gototargetpath"], 0,
                                    5f);
                            else
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_gototargetsiding"],
                                    0,
                                    5f);
                        }
                        else
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_gototargetstation"], 0,
                                5f);
                    }
                    else
                    {
                        target_1_station_message = 1;
                        // Snapshot of the wagon count. If it is unchanged after the wait, nothing
                        // was uncoupled, so the click-to-choose hint follows.
                        int Real_wagon_count_last = train.Real_wagon_count;
                        // Equal lengths lead to the disconnect-all message. Otherwise only the
                        // highlighted wagons are asked for.
                        if (targets[currentTarget].wagons_tc.Length ==
                            targets[currentTarget].wagons_tc_full.Length)
                        {
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_disconnectallwagons"], 0,
                                5f);
                            yield return delay_5sec;
                            if (mission_with_disconnect_wagon_choose &&
                                Real_wagon_count_last == train.Real_wagon_count)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_choosedisconnectpointbyclick"],
                                    0, 5f);
                        }
                        else
                        {
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_disconnectwagonshighlighted"],
                                0, 5f);
                            yield return delay_5sec;
                            if (mission_with_disconnect_wagon_choose &&
                                Real_wagon_count_last == train.Real_wagon_count)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_choosedisconnectpointbyclick"],
                                    0, 5f);
                        }
                    }
                }
                // Started on every target change for as long as use_map_showed stays false.
                if (!use_map_showed)
                {
                    StartCoroutine("use_map_shower");
                }

                if (targets[currentTarget].type == 5)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movelocomotive"], 0,
                        5f);
                }

                // A type 6 target whose first wagon has collision_type 1 gets a click-the-train
                // hint, the map version when station is 2. Otherwise the change-locomotive hints
                // are posted.
                if (targets[currentTarget].type == 6)
                {
                    if (targets[currentTarget].wagons_tc[0].collision_type == 1)
                    {
                        if (targets[currentTarget].station == 2)
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrainmap"],
                                0, 5f);
                        else
                            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrain"],
                                0, 5f);
                    }
                    else
                    {
                        ScreenMessages.SM.AddScreenMessage(
                            LocalDictionary.dictionary["message_changemainlocomotive"], 0,
                            5f);
                        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrainlong"],
                            0, 5f);
                    }
                }
            }

            // The pending door hint fires once the train is nearly stopped (speed under 0.1) with
            // doors closed at the right station. Setting the flag to 1 keeps it from repeating.
            if (targets[currentTarget].type == TargetType.checkpoint && targets[currentTarget].timeLimit < 0 &&
                target_0_station_message == 0 && train.speed < 0.1f && !train.doors_status &&
                pathanalizer.check_train_is_on_station(-1) &&
                pathanalizer.check_train_is_near_right_station(targets[currentTarget].station,
                    targets[currentTarget].path))
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"], 0, 4f);
                target_0_station_message = 1;
            }

            if (targets[currentTarget].type == TargetType.station)
            {
                // Shown once per target, when target_dist drops below 0.8 while
                // last_wagon_in_target is set.
                if (!stop_last_wagons_showed && signal_arrow_on_screen.target_dist < 0.8f && last_wagon_in_target)
                {
                    ScreenMessages.SM.AddScreenMessage(
                        LocalDictionary.dictionary["message_stop_last_wagons"], 0, 5f);
                    stop_last_wagons_showed = true;
                }

                // Resolves the pending uncoupling hint from the target change. It also requires
                // the train to be nearly stopped.
                if (target_1_station_message == 0 && train.speed < 0.1f &&
                    pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget))
                {
                    target_1_station_message = 1;
                    int Real_wagon_count_last = train.Real_wagon_count;
                    if (targets[currentTarget].wagons_tc.Length == targets[currentTarget].wagons_tc_full.Length)
                    {
                        ScreenMessages.SM.AddScreenMessage(
                            LocalDictionary.dictionary["message_disconnectallwagons"], 0, 5f);
                        yield return delay_5sec;
                        {
                            if (Real_wagon_count_last == train.Real_wagon_count)
                                ScreenMessages.SM.AddScreenMessage(
                                    LocalDictionary.dictionary["message_choosedisconnectpointbyclick"], 0,
                                    5f);
                        }
                    }
                    else
                    {
                        ScreenMessages.SM.AddScreenMessage(
                            LocalDictionary.dictionary["message_disconnectwagonshighlighted"], 0,
                            5f);
                        yield return delay_5sec;
                        if (Real_wagon_count_last == train.Real_wagon_count)
                            ScreenMessages.SM.AddScreenMessage(
                                LocalDictionary.dictionary["message_choosedisconnectpointbyclick"], 0, 5f);
                    }
                }
            }

            yield return time_check_delay;
        }
    }
    #endregion

    /// <summary>
    /// A save load skips the hint. Otherwise it appears after 1 s.
    /// </summary>
    IEnumerator freehunt_help()
    {
        if (loadedFromSave) yield break;
        yield return new WaitForSeconds(1);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_freehunt"], 0, 5f);
    }

    /// <summary>
    /// Ends immediately without showing anything.
    /// </summary>
    IEnumerator mission_test_train_help()
    {
        yield break;
    }

    /// <summary>
    /// After 1 s it posts the go-to-wagons hint, and 6 s later the use-map hint with the B key
    /// appended.
    /// </summary>
    IEnumerator sequence_help()
    {
        if (loadedFromSave) yield break;
        string btn_str = "";
        yield return new WaitForSeconds(1);
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetwagons"], 0, 5f);
            yield return new WaitForSeconds(6f);
            btn_str = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + btn_str, 0, 5f);
        }
    }

    /// <summary>
    /// Checks every 2 s and tries horn_helper only below speed 5, repeating until horn_helper
    /// returns true.
    /// </summary>
    IEnumerator horn_help()
    {
        bool message_displayed = false;
        yield return delay;
        while (!message_displayed)
        {
            if (train.speed < 5)
            {
                message_displayed = horn_helper();
            }
            yield return delay;
        }
    }

    /// <summary>
    /// The body runs only when type is "target". The animation runs for 3 s of game time, one step
    /// per frame.
    /// </summary>
    IEnumerator Highlight_Button(string type)
    {
        if (type == "target")
        {

            bool button_from_setings = false;
            switch (type)
            {
                case "accelerate":
                    cur_image_hl = go_image_hl;
                    break;
                case "open_door":
                    cur_image_hl = opened_door_image_hl;
                    break;
                case "connect":
                    cur_image_hl = connect_image_hl;
                    break;
                case "disconnect":
                    cur_image_hl = disconnect_image_hl;
                    break;
                case "reverse":
                    cur_image_hl = reverse_image_hl;
                    break;
                case "stop":
                    cur_image_hl = stop_image_hl;
                    break;
                case "switch_switch":
                    cur_image_hl = switch_image_hl;
                    break;
                case "switch_rotation_switch":
                    cur_image_hl = switch_rotation_image_hl;
                    break;
                case "target":
                    cur_image_hl = target_image_hl;
                    break;
                case "camera":
                    cur_image_hl = camera_image_hl;
                    break;
                case "horn":
                    cur_image_hl = horn_image_hl;
                    break;
                case "map":
                    cur_image_hl = map_image_hl;
                    break;
                case "crane":
                    cur_image_hl = crane_image_hl;
                    break;
                case "settings":
                    cur_image_hl = settings_image_hl;
                    break;
                case "allpower":
                    cur_image_hl = all_power_hl;
                    button_from_setings = true;
                    break;
                case "snowplow":
                    cur_image_hl = snowplow_hl;
                    button_from_setings = true;
                    break;

            }
            focus_image.enabled = true;
            focus_image.rectTransform.localPosition = cur_image_hl.rectTransform.localPosition;
            float anim = 0;
            focus_color.a = 0f;
            hl_color.a = 0f;
            // Focus alpha is clamp(anim, 0, 0.5) × lerp(1, 0, anim - 2). At anim 1 this is 0.5, at
            // 2.5 it is 0.25 and at 3 it is 0. The ring radius eases from 1 to 0.08, and the
            // button alpha (anim × 2) mod 1 ramps up twice a second.
            while (anim < 3)
            {
                anim += Time.deltaTime;
                // For buttons in the settings panel, closing the panel ends the animation on the
                // next check.
                if (button_from_setings && !settings_parent.activeSelf)
                    anim = 3;
                focus_color.a = Mathf.Clamp(anim, 0, 0.5f) * Mathf.Lerp(1, 0, anim - 2);
                focus_image.color = focus_color;
                focus_image.material.SetFloat("_Radius", Mathf.SmoothStep(1.0f, 0.08f, anim));
                hl_color.a = (anim * 2f) % 1;
                cur_image_hl.color = hl_color;
                yield return null;
            }

            // Hides the ring and leaves the button highlight fully transparent.
            focus_image.enabled = false;
            hl_color.a = 0f;
            cur_image_hl.color = hl_color;
        }
    }

    #region different_variables

    /// <summary>
    /// Name strings for stored settings, kept in fields so each lookup uses the same text.
    /// </summary>
    string antialiasing = "AntiAliasing";
    string shadowquality = "ShadowQuality";
    string fxvolume = "FXVolume";
    string musicvolume = "MusicVolume";
    string cameraangle = "CameraAngle";
    string simple_terrain_shader = "Simple_Terrain_Shader";
    string realistic_mode = "Realistic_Mode";
    string use_different_wagon_color_multiplier = "Wagon_Color_Variation";
    string use_postprocess = "Post_Process";
    public bool use_different_wagon_color_multiplier_value = true;
    public bool use_postprocess_value = true;

    /// <summary>
    /// Per-difficulty proportions: 0.5, 0.75 and 1.0 for trains, and 0.2, 0.5 and 1.0 for blockers.
    /// </summary>
    float difficulty_train_prop_easy = 0.5f;
    float difficulty_train_prop_medium = 0.75f;
    float difficulty_train_prop_hard = 1.0f;

    float difficulty_blocker_prop_easy = 0.2f;
    float difficulty_blocker_prop_medium = 0.5f;
    float difficulty_blocker_prop_hard = 1.0f;

    string available_points = "Available_Points";
    string mission_complete = "MissionComplete";
    string time_of_day_missions = "Missions_Time_Of_Day";
    string sediment_missions = "Missions_Sediment";
    string z_depth_quality = "Z_Depth_Quality";
    string mission_difficulty = "Mission_Difficulty";

    #endregion

    #region TouchVectors

    /// <summary>
    /// Touch positions kept between frames for drag and zoom input.
    /// </summary>
    Vector3 touchpoint = Vector3.zero;
    Vector3 touchpointlast = Vector3.zero;
    Vector3 touchpoint2 = Vector3.zero;
    Vector3 touchpointlast2 = Vector3.zero;
    Vector3 zoompoint = Vector3.zero;
    Vector3 touchpointstart = Vector3.zero;
    #endregion

    #region camera_height_and_angle

    int cameranumber = 3;
    
    int camerapointnumber = 3;

    #endregion

    float reversed_last_time = -1;

    string Full_level_name = "";
    string check_train_name = "";

    bool first_play = true;

    /// <summary>
    /// Public but NonSerialized, so Unity neither saves it nor shows it in the inspector. It starts
    /// at 0.5 each run.
    /// </summary>
    [System.NonSerialized] public float decouple_speed_limit = 0.5f;

    /// <summary>
    /// A bundle of lighting values for one time of day. timeOfDaySettingsArray holds four of them.
    /// </summary>
    public class TimeOfDaySettings
    {
        public float lightIntensity;
        public Color lightColor;
        public Color environmentColor;
        public Color fogColor;
        public float materialOpacityMultiplier;

        public TimeOfDaySettings(float _lightIntensity, Color _lightColor, Color _environmentColor, Color _fogColor, float _materialOpacityMultiplier)
        {
            lightIntensity = _lightIntensity;
            lightColor = _lightColor;
            environmentColor = _environmentColor;
            fogColor = _fogColor;
            materialOpacityMultiplier = _materialOpacityMultiplier;
        }
    }

    /// <summary>
    /// usesDepth is not set by the constructor and stays false unless changed afterwards.
    /// </summary>
    [System.Serializable]
    public class TimeOfDayMaterial
    {
        public Material material;
        public bool needToSwitchOnOff = false;
        public byte paramToChangeType;
        public float Opacity;
        public Color Emission;
        public byte timeCheckType;
        public bool usesDepth = false;

        public TimeOfDayMaterial(Material _material, bool _needToSwitchOnOff, byte _paramToChangeType, float _Opacity, Color _Emission, byte _timeCheckType)
        {
            material = _material;
            needToSwitchOnOff = _needToSwitchOnOff;
            paramToChangeType = _paramToChangeType;
            Opacity = _Opacity;
            Emission = _Emission;
            timeCheckType = _timeCheckType;
        }
    }

    TimeOfDaySettings[] timeOfDaySettingsArray = new TimeOfDaySettings[4];
    float TimeOfDayLightnessMultiplier = 0.25f;

    /// <summary>
    /// The clock's steps, scaled by the check time: 1/360 through day and night, 1/180 through a
    /// sunrise or sunset, so the clock runs through those twice as fast.
    /// </summary>
    static float dayNightDuration = 0.0027777778f;
    static float sunriseSunsetDuration = 0.0055555557f;

    #region Timer_and_Score_variables

    /// <summary>
    /// The last shown timer, score and speed values, with their cached text. Starting at -1 makes
    /// them differ from any non-negative timer or speed value.
    /// </summary>
    int timerMinutesLast = -1;
    int timerSecondsLast = -1;
    int scoreIntLast = -1;
    int currentSpeedLast = -1;

    /// <summary>
    /// Two-digit text, starting at zero.
    /// </summary>
    string timerMinutesString = "00";
    string timerSecondsString = "00";

    #endregion
}
