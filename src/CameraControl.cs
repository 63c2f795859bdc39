/*
 * Drives a game camera that follows a train in one of three framings: an orbit view around a
 * chosen point of the train, a chase view behind a wagon, and a top-down view. set_camera picks
 * the framing by swapping two delegates: Camera_Update, which runs every FixedUpdate, and
 * SetCamParams, which is reached through setcamparams. camerapointcur picks which wagon or point
 * is followed. When the train reports a collision, the first update copies the wagon poses into
 * three helper transforms, and from then on the camera frames that frozen snapshot instead of the
 * live train. Two coroutines ramp smoothtime to ease transitions, and the snapshot is written to
 * and read from GameData for saving and loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class CameraControl : MonoBehaviour, IDataPersistence
{
    public MainTrain train;
    /// <summary>
    /// Orbit offset built by setcamparams_1: x and z lie on a circle of radius 112 at angle alpha,
    /// and y is the clamped height.
    /// </summary>
    public Vector3 defPos;
    /// <summary>
    /// Speed-independent part of the orbit offset; defPosDynamic is the part that Camera_1_Update
    /// scales by speed. setcamparams_1 derives both from defPos.
    /// </summary>
    private Vector3 defPosStatic;
    private Vector3 defPosDynamic;
    private float height;
    private float radius;
    private float zoom;
    private float last_height_value;
    private float last_zoom_value;
    private float alpha;
    /// <summary>
    /// In radians, kept in (-2π, 2π) by the modulo in setcamparams_1.
    /// </summary>
    public float last_angle_value;
    private Vector3 toPos;
    public Vector3 curpos;
    private float speed;
    private float speed_mult;
    private float smoothtime;
    private float lastlength;
    private float lastaspect;
    private Vector3 multPos;
    private Vector3 lookPos;
    private Vector3 lastPos;
    private Vector3 velocity = Vector3.zero;
    private Vector3 velocity2 = Vector3.zero;
    private Vector3 cam_velocity;
    /// <summary>
    /// Look-ahead offset in train-rotation space. Camera_1_Update sets its z from speed, and the
    /// collision snapshot copies it into shiftPos_collided.
    /// </summary>
    public Vector3 shiftPos = Vector3.zero;
    private Vector3 train_averagePos_save;
    private Vector3 shiftPos_collided;
    private Vector3 train_last_wagon_pos_save;
    public Vector3 train_first_wagon_pos_save;
    private Quaternion train_averageQuat_save;
    private Quaternion camera_3_quat_save;
    private Camera camera;
    /// <summary>
    /// Active framing: 0 orbit, 1 chase, 2 top-down. Change it only through set_camera, so the two
    /// delegates stay in step with it.
    /// </summary>
    private int cameracur;
    /// <summary>
    /// Followed point: 0 middle wagon, 1 first wagon, 2 last wagon, 3 wagon at
    /// train.disconnect_index, 4 wagon_to_show. camerapoint_mem holds the last value below 3, to
    /// return to.
    /// </summary>
    private int camerapointcur;
    private int camerapoint_mem;
    /// <summary>
    /// Field of view for the chase and top-down framings, kept across framing switches because
    /// their setcamparams methods only add offsets to these.
    /// </summary>
    private float last_zoom_value_2 = 33f;
    private float last_zoom_value_3 = 40f;
    /// <summary>
    /// smoothtime ramps toward smoothtime_start. smoothtime_collided is the damping after a
    /// collision or a wagon click. smooth_quat_koef is the Slerp fraction applied per fixed step in
    /// the top-down framing.
    /// </summary>
    private float smoothtime_start = 0.3f;
    private float smoothtime_collided = 0.9f;
    private float smoothtime_cameracontrol = 0.15f;
    private float smooth_quat_koef = 0.05f;
    private float smoothtime_disconnect = 2f;
    /// <summary>
    /// Stays true until the collision snapshot is taken, so the snapshot happens once per
    /// collision; Start sets it back to true.
    /// </summary>
    public bool collided_just_now = true;
    private bool setsmoothrunning = false;
    private bool setsmoothafterwagonclickrunning = false;
    private bool first_start = true;
    private DisableFarObjects disablefarobjects;
    public Vector3 camera_2_toPos_save;
    public Vector3 camera_2_lookPos_save;
    public Vector3 camera_3_toPos_save;
    /// <summary>
    /// Offsets local to the followed wagon. Awake moves their y parts into camera_2_Y_pos and
    /// camera_2_Y_pos_dif, so height is applied in world space.
    /// </summary>
    public Vector3 camera_2_pos = new Vector3(0f, 40f, 80f);
    public Vector3 camera_2_target_pos = new Vector3(0f, 9f, 0f);
    private float camera_2_Y_pos;
    private float camera_2_Y_pos_dif;
    public Vector3 camera_3_pos = new Vector3(0f, 200f, 0f);
    public Transform wagon_to_show;
    /// <summary>
    /// Helper objects created in Awake. Their transforms hold the frozen wagon poses for points 0,
    /// 1 and 2 after a collision.
    /// </summary>
    private GameObject[] goForTransformSave = new GameObject[3] { null, null, null };
    private Transform[] transform_save = new Transform[3] { null, null, null };
    /// <summary>
    /// Used as the forward direction in LookRotation, so the top-down camera looks straight down.
    /// </summary>
    private Vector3 up = new Vector3(0f, -1f, 0f);
    private Vector3 train_velocity_koef = Vector3.zero;
    /// <summary>
    /// Cached delay of 2 seconds of scaled time, used before the smoothing ramps back down.
    /// </summary>
    private WaitForSeconds smooth_return_delay = new WaitForSeconds(2f);
    private controls ctrl;
    private delegate void Delegate_SetCamParams(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params);
    private Delegate_SetCamParams SetCamParams;
    private delegate void delegate_Camera_Update();
    private delegate_Camera_Update Camera_Update;

    /// <summary>
    /// Requires Awake to have created the helper transforms and the camera arrays in data to hold
    /// at least three entries; otherwise the loop throws.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        train_averagePos_save = data.train_averagePos_save;
        train_averageQuat_save = data.train_averageQuat_save;
        train_first_wagon_pos_save = data.train_first_wagon_pos_save;
        train_last_wagon_pos_save = data.train_last_wagon_pos_save;

        for (int i = 0; i < transform_save.Length; i++)
        {
            transform_save[i].transform.position = data.camera_transform_save_position[i];
            transform_save[i].transform.rotation = data.camera_transform_save_rotation[i];
            transform_save[i].transform.localScale = data.camera_transform_save_scale[i];
        }
    }

    public void SaveData(ref GameData data)
    {
        data.train_averagePos_save = train_averagePos_save;
        data.train_averageQuat_save = train_averageQuat_save;
        data.train_first_wagon_pos_save = train_first_wagon_pos_save;
        data.train_last_wagon_pos_save = train_last_wagon_pos_save;
        data.camera_transform_save_position = new Vector3[transform_save.Length];
        data.camera_transform_save_rotation = new Quaternion[transform_save.Length];
        data.camera_transform_save_scale = new Vector3[transform_save.Length];

        for (int i = 0; i < transform_save.Length; i++)
        {
            data.camera_transform_save_position[i] = transform_save[i].transform.position;
            data.camera_transform_save_rotation[i] = transform_save[i].transform.rotation;
            data.camera_transform_save_scale[i] = transform_save[i].transform.localScale;
        }
    }

    /// <summary>
    /// Snaps the camera onto the loaded snapshot. With smoothtime_collided at zero, the collided
    /// branch of the update reaches its target at once; the value stays zero through the next
    /// physics step and is then restored.
    /// </summary>
    public IEnumerator SetPositionAfterLoad()
    {
        float smoothtime_collided_save = smoothtime_collided;

        smoothtime_collided = 0f;
        FixedUpdate();
        yield return new WaitForFixedUpdate();
        smoothtime_collided = smoothtime_collided_save;
    }

    /// <summary>
    /// Values below 3 are remembered as the point to return to. Point 4 raises damping to
    /// smoothtime_collided, unless smoothtime is zero, and starts the ramp back down.
    /// </summary>
    public void set_camera_point(int setcamerapoint)
    {
        if (setcamerapoint < 3)
        {
            camerapoint_mem = setcamerapoint;
        }

        if (setcamerapoint == 4)
        {
            if (smoothtime > 0f)
            {
                smoothtime = smoothtime_collided;
            }

            if (!setsmoothafterwagonclickrunning)
            {
                StartCoroutine("SetSmoothAfterWagonClick");
            }
        }

        camerapointcur = setcamerapoint;
    }

    /// <summary>
    /// Only leaves the wagon_to_show view (point 4); any other current point is kept.
    /// </summary>
    public void set_camera_point_after_disconnect(int setcamerapoint)
    {
        if (camerapointcur == 4)
        {
            camerapointcur = setcamerapoint;
        }
    }

    /// <summary>
    /// Leaves points 3 and 4 for the remembered point, with heavier damping that
    /// SetSmoothAfterWagonClick eases back to smoothtime_start. Does nothing for points 0 to 2.
    /// </summary>
    public void set_camera_point_from_mem()
    {
        if (camerapointcur < 3) return;

        camerapointcur = camerapoint_mem;
        smoothtime = smoothtime_collided;

        if (!setsmoothafterwagonclickrunning)
        {
            StartCoroutine("SetSmoothAfterWagonClick");
        }
    }

    /// <summary>
    /// Zeroes the damping around one immediate Camera_Update call so the camera jumps straight into
    /// the new framing (SmoothDamp treats a zero smooth time as a tiny minimum). The saved damping
    /// values are then restored. The offset call setcamparams(0,0,0,true) reapplies the stored
    /// parameters of the new framing.
    /// </summary>
    public void set_camera(int setcamera)
    {
        var smoothtime_save = smoothtime;
        var smoothtime_collided_save = smoothtime_collided;
        var smooth_quat_koef_save = smooth_quat_koef;

        cameracur = setcamera;

        switch(cameracur)
        {
            case 0:
                disablefarobjects.dist = 3f;
                camera.farClipPlane = 600;
                Camera_Update = Camera_1_Update;
                SetCamParams = setcamparams_1;
                setcamparams(0f, 0f, 0f, true);
                // Clears leftover collision look-ahead and velocity so the orbit view does not
                // carry them into the new framing.
                shiftPos_collided *= 0;
                cam_velocity *= 0;
                smoothtime = 0f;
                smoothtime_collided = 0f;
                Camera_Update();
                smoothtime = smoothtime_save;
                smoothtime_collided = smoothtime_collided_save;
                break;
            case 1:
                disablefarobjects.dist = 4f;
                camera.farClipPlane = 1000;
                Camera_Update = Camera_2_Update;
                SetCamParams = setcamparams_2;
                setcamparams(0f, 0f, 0f, true);
                smoothtime = 0f;
                smoothtime_collided = 0f;
                Camera_Update();
                smoothtime = smoothtime_save;
                smoothtime_collided = smoothtime_collided_save;
                break;
            case 2:
                disablefarobjects.dist = 3f;
                camera.farClipPlane = 600;
                Camera_Update = Camera_3_Update;
                SetCamParams = setcamparams_3;
                setcamparams(0f, 0f, 0f, true);
                smoothtime = 0f;
                smoothtime_collided = 0f;
                // A Slerp fraction of 1 makes the rotation reach its target in this single update;
                // the value is restored below.
                smooth_quat_koef = 1f;
                Camera_Update();
                smoothtime = smoothtime_save;
                smoothtime_collided = smoothtime_collided_save;
                smooth_quat_koef = smooth_quat_koef_save;
                break;
        }
    }

    /// <summary>
    /// Top-down framing: 200 units above the wagon in its local space, pulled back along local z by
    /// 0.6 × speed. The wagon's right vector serves as screen-up, and rotation eases by
    /// smooth_quat_koef per step.
    /// </summary>
    private void Camera_3_Update()
    {
        if (!train.train_collided)
        {
            train_velocity_koef.z = -train.speed * 0.6f;
            toPos =  get_position_shifted(camera_3_pos + train_velocity_koef);

            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);
            cam_velocity = toPos - transform.position;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(up, get_transform_right()), smooth_quat_koef);

            curpos = get_position();
        }
        else
        {
            // The snapshot call also returns points 3 and 4 to a remembered point below 3, which
            // keeps the transform_save index below within range.
            if (collided_just_now)
            {
                save_positions_after_collision();
            }

            toPos = get_position_shifted_collided(camera_3_pos);

            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(up, transform_save[camerapointcur].right), smooth_quat_koef);

            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// Chase framing: the wagon-local offset is transformed first, then the world height is added.
    /// The look target sits camera_2_Y_pos_dif below the camera; with the defaults that is 9 − 40 =
    /// −31. The look point has its own SmoothDamp state (velocity2, lastPos).
    /// </summary>
    private void Camera_2_Update()
    {
        if (!train.train_collided)
        {
            train_velocity_koef.z = -train.speed * 0.2f;

            toPos = get_position_shifted(camera_2_pos + train_velocity_koef);
            toPos.y += camera_2_Y_pos;
            cam_velocity = toPos - transform.position;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);

            lookPos = get_position_shifted(camera_2_target_pos + train_velocity_koef);
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;

            curpos = get_position();
        }
        else
        {
            if (collided_just_now)
            {
                save_positions_after_collision();
            }

            toPos = get_position_shifted_collided(camera_2_pos);
            toPos.y += camera_2_Y_pos;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);

            lookPos = get_position_shifted_collided(camera_2_target_pos);
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime_collided * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;

            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// Orbit framing. At half of max speed, speed_mult is 0.5, so the look point shifts 42.5 units
    /// back along the train. The camera offset grows by a quarter of defPosDynamic. Both are
    /// rotated by the train's average rotation.
    /// </summary>
    private void Camera_1_Update()
    {
        if (!train.train_collided)
        {
            // Recomputes the offsets whenever train length or screen aspect has changed since the
            // last setcamparams_1 call.
            if (lastlength != train.length || lastaspect != camera.aspect)
            {
                setcamparams(0, 0, 0, true);
            }

            speed_mult = train.speed / train.max_speed;
            shiftPos.z = -speed_mult * 85;

            curpos = get_position();
            
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = curpos + train.averageQuat * (multPos + shiftPos);

            cam_velocity = toPos - transform.position;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime);
            
            lookPos = Vector3.SmoothDamp(lastPos, curpos + train.averageQuat * shiftPos, ref velocity2, smoothtime);
            transform.LookAt(lookPos);
            lastPos = lookPos;
        }
        else
        {
            if (collided_just_now)
            {
                save_positions_after_collision();
            }

            // speed_mult keeps its last pre-collision value here, so the frozen framing matches
            // the speed at impact.
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;

            toPos = get_position_collided() + train_averageQuat_save * (multPos + shiftPos_collided);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided);

            lookPos = Vector3.SmoothDamp(lastPos, get_position_collided() + train_averageQuat_save * shiftPos_collided, ref velocity2, smoothtime_collided);
            transform.LookAt(lookPos);
            lastPos = lookPos;

            // Per fixed step, this decays the look-ahead toward the saved centre, to about 37%
            // after 100 steps.
            shiftPos_collided *= 0.99f;
            cam_velocity *= 0.6f;
            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// For points 3 and 4, once the train moves faster than 0.15, the remembered point is restored.
    /// This frame still uses the old wagon, and the change takes effect on the next call.
    /// </summary>
    private Vector3 get_transform_right()
    {
        switch (camerapointcur)
        {
            case 0:
                // Middle wagon: with 7 wagons, 7 >> 1 gives index 3; with 6 wagons it also gives
                // 3.
                return train.wagon[train.Real_wagon_count >> 1].transform.right;
            case 1:
                return train.wagon[0].transform.right;
            case 2:
                return train.wagon[train.Real_wagon_count - 1].transform.right;
            case 3:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return train.wagon[train.disconnect_index].transform.right;
            case 4:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return wagon_to_show.right;
            default:
                return train.wagon[0].transform.right;
        }
    }

    /// <summary>
    /// Converts an offset local to the followed wagon into world space, with the same point
    /// selection and speed rule as get_transform_right.
    /// </summary>
    private Vector3 get_position_shifted(Vector3 pos)
    {
        switch(camerapointcur)
        {
            case 0:
                return train.wagon[train.Real_wagon_count >> 1].transform.TransformPoint(pos);
            case 1:
                return train.wagon[0].transform.TransformPoint(pos);
            case 2:
                return train.wagon[train.Real_wagon_count - 1].transform.TransformPoint(pos);
            case 3:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return train.wagon[train.disconnect_index].transform.TransformPoint(pos);
            case 4:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return wagon_to_show.TransformPoint(pos);
            default:
                return train.wagon[0].transform.TransformPoint(pos);
        }
    }

    /// <summary>
    /// Valid only while camerapointcur is 0, 1 or 2, matching the three helper transforms.
    /// </summary>
    private Vector3 get_position_shifted_collided(Vector3 pos)
    {
        return transform_save[camerapointcur].TransformPoint(pos);
    }

    /// <summary>
    /// Public entry point that takes the collision snapshot early; it does nothing once the
    /// snapshot for this collision exists.
    /// </summary>
    public void save_positions_after_collision_run()
    {
        if (collided_just_now)
        {
            save_positions_after_collision();
        }
    }

    /// <summary>
    /// Copies the middle, first and last wagon poses, including scale, into the helpers, so that
    /// TransformPoint later reproduces the wagon-local offsets exactly.
    /// </summary>
    private void save_positions_after_collision()
    {
        collided_just_now = false;
        set_camera_point_from_mem();
        shiftPos_collided = shiftPos;
        train_averagePos_save = train.averagePos;
        train_averageQuat_save = train.averageQuat;
        train_first_wagon_pos_save = train.wagon_pos[0];
        train_last_wagon_pos_save = train.wagon_pos[train.Real_wagon_count - 1];

        transform_save[0].transform.position = train.wagon[train.Real_wagon_count >> 1].transform.position;
        transform_save[0].transform.rotation = train.wagon[train.Real_wagon_count >> 1].transform.rotation;
        transform_save[0].transform.localScale = train.wagon[train.Real_wagon_count >> 1].transform.localScale;
        transform_save[1].transform.position = train.wagon[0].transform.position;
        transform_save[1].transform.rotation = train.wagon[0].transform.rotation;
        transform_save[1].transform.localScale = train.wagon[0].transform.localScale;
        transform_save[2].transform.position = train.wagon[train.Real_wagon_count - 1].transform.position;
        transform_save[2].transform.rotation = train.wagon[train.Real_wagon_count - 1].transform.rotation;
        transform_save[2].transform.localScale = train.wagon[train.Real_wagon_count - 1].transform.localScale;
    }

    /// <summary>
    /// Points 0 to 2 return frozen positions; other values fall back to the live train average.
    /// </summary>
    private Vector3 get_position_collided()
    {
        switch (camerapointcur)
        {
            case 0:
                return train_averagePos_save;
            case 1:
                return train_first_wagon_pos_save;
            case 2:
                return train_last_wagon_pos_save;
            default:
                return train.averagePos;
        }
    }

    private Vector3 get_position()
    {
        switch (camerapointcur)
        {
            case 0:
                return train.averagePos;
            case 1:
                return train.wagon_pos[0];
            case 2:
                return train.wagon_pos[train.Real_wagon_count - 1];
            case 3:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return train.wagon_pos[train.disconnect_index];
            case 4:
                if (train.speed > 0.15f)
                {
                    set_camera_point_from_mem();
                }
                return wagon_to_show.position;
            default:
                return train.averagePos;
        }
    }

    /// <summary>
    /// Splits the chase offsets into a horizontal local part and world-space height values before
    /// any update runs. It then creates the three collision helpers that LoadData and the snapshot
    /// write into.
    /// </summary>
    void Awake()
    {
        camera_2_Y_pos = camera_2_pos.y;
        camera_2_Y_pos_dif = camera_2_target_pos.y - camera_2_pos.y;
        camera_2_pos.y = 0f;
        camera_2_target_pos.y = 0f;

        goForTransformSave[0] = new GameObject();
        goForTransformSave[0].name = "Cam_collision_helper_1";
        goForTransformSave[1] = new GameObject();
        goForTransformSave[1].name = "Cam_collision_helper_2";
        goForTransformSave[2] = new GameObject();
        goForTransformSave[2].name = "Cam_collision_helper_3";

        transform_save[0] = goForTransformSave[0].transform;
        transform_save[1] = goForTransformSave[1].transform;
        transform_save[2] = goForTransformSave[2].transform;
    }

    /// <summary>
    /// Finds its collaborators by object name, applies the current framing, then starts smoothing
    /// from zero. It resets the coroutine flags itself, because the stopped coroutines never clear
    /// them. The initial orbit parameters (145°, height 94, field of view 40) apply only on the
    /// first call.
    /// </summary>
    public void Start()
    {
        train = GameObject.Find("train").GetComponent<MainTrain>();
        disablefarobjects = GameObject.Find("objects").GetComponent<DisableFarObjects>();
        camera = GetComponent<Camera>();
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();

        camerapoint_mem = camerapointcur;
        set_camera(cameracur);
        smoothtime = 0f;

        collided_just_now = true;
        setsmoothrunning = false;
        setsmoothafterwagonclickrunning = false;
        StopAllCoroutines();

        if (first_start)
        {
            setcamparams(145, 94, 40f);
            first_start = false;
        }

        StartCoroutine("SetSmooth");
    }

    public void setcamparams(float angle_value, float height_value, float zoom_value, bool offsetparams = false, bool reset_to_default_params = false)
    {
        SetCamParams(angle_value, height_value, zoom_value, offsetparams, reset_to_default_params);
    }

    /// <summary>
    /// Returns early without a train. Aspect influence is 1 at 4:3 and 0 at 16:9. Length influence
    /// is 0 at 100 or less and 1 at 150 or more. At 16:9 with length 125, the blend factor is 0.25:
    /// static becomes defPos × 1.1 and dynamic about defPos × 0.93.
    /// </summary>
    public void setcamparams_1(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        if (!train)
        {
            return;
        }

        float aspect_influence = Mathf.Clamp(camera.aspect, 1.333333f, 1.777778f);
        aspect_influence = (aspect_influence - 1.333333f) / 0.444445f;
        aspect_influence = 1 - aspect_influence;

        float length_influence = Mathf.Clamp(train.length, 100f, 150f);
        length_influence = (length_influence - 100f) / 50f;

        radius = 112;
        // Offsets add to the stored values; the angle offset is added as radians here, while the
        // absolute branch converts from degrees.
        if (offsetparams)
        {
            height = last_height_value + height_value;
            alpha = last_angle_value + angle_value;
            zoom = last_zoom_value + zoom_value;
        }
        else
        {
            alpha = angle_value * Mathf.Deg2Rad;
            height = height_value;
            zoom = zoom_value;
            defPos.y = height;
        }
        height = Mathf.Clamp(height, 85f, 135f);
        zoom = Mathf.Clamp(zoom, 28, 40);
        // For 145°, this gives x ≈ 112 × −0.819 ≈ −91.7 and z ≈ 112 × 0.574 ≈ 64.2.
        defPos.x = radius * Mathf.Cos(alpha);
        defPos.z = radius * Mathf.Sin(alpha);
        defPos.y = height;
        camera.fieldOfView = zoom;

        defPosStatic = Vector3.Lerp(defPos, defPos * 1.4f, (length_influence + aspect_influence) * 0.5f);
        defPosDynamic = Vector3.Lerp(defPos, defPos / 1.4f, (length_influence + aspect_influence) * 0.5f);

        lastlength = train.length;
        lastaspect = camera.aspect;
        last_angle_value = alpha % (2f * Mathf.PI);
        last_height_value = height;
        last_zoom_value = zoom;
    }

    /// <summary>
    /// Treats zoom_value as an offset to the stored chase field of view and ignores the other
    /// arguments.
    /// </summary>
    public void setcamparams_2(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_2 + zoom_value;
        zoom = Mathf.Clamp(zoom, 28, 33);
        camera.fieldOfView = zoom;
        last_zoom_value_2 = zoom;
    }

    public void setcamparams_3(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_3 + zoom_value;
        zoom = Mathf.Clamp(zoom, 20f, 60f);
        camera.fieldOfView = zoom;
        last_zoom_value_3 = zoom;
    }

    /// <summary>
    /// Applies only when following the first wagon: damping jumps to 2 and then eases back, unless
    /// smoothtime is zero.
    /// </summary>
    public void RunSetSmoothAfterWagonClick()
    {
        if (camerapointcur == 1)
        {
            if (smoothtime > 0f)
            {
                smoothtime = smoothtime_disconnect;
            }

            if (!setsmoothafterwagonclickrunning)
            {
                StartCoroutine("SetSmoothAfterWagonClick");
            }
        }
    }

    /// <summary>
    /// After the 2-second delay, this removes 0.05 per unpaused frame. From 2 it takes 34 frames to
    /// reach 0.3, and from 0.9 it takes 12; it then sets the value exactly. The flag stops
    /// duplicate runs.
    /// </summary>
    private IEnumerator SetSmoothAfterWagonClick()
    {
        setsmoothafterwagonclickrunning = true;

        yield return smooth_return_delay;
        while (smoothtime > smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0f)
            {
                smoothtime -= 0.05f;
            }
        }
        smoothtime = smoothtime_start;
        setsmoothafterwagonclickrunning = false;
    }

    /// <summary>
    /// Snaps the camera, then eases damping back in.
    /// </summary>
    public void SetSmoothZero()
    {
        smoothtime = 0f;
        if (!setsmoothrunning)
        {
            StartCoroutine("SetSmooth");
        }
    }

    /// <summary>
    /// Adds 0.01 per unpaused frame, about 30 frames from zero to smoothtime_start. Pausing with
    /// timeScale 0 freezes the ramp.
    /// </summary>
    private IEnumerator SetSmooth()
    {
        setsmoothrunning = true;
        yield return null;
        while (smoothtime < smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0f)
            {
                smoothtime += 0.01f;
            }
        }
        setsmoothrunning = false;
    }

    /// <summary>
    /// Camera movement runs on the physics step, so SmoothDamp's default delta time is the fixed
    /// delta time and the camera stays in step with physics-driven wagons.
    /// </summary>
    void FixedUpdate()
    {
        Camera_Update();
    }
}
