using System.Collections;
using UnityEngine;

/// <summary>
/// The turntable of a level (rotation_switch.RS, null when the level has none); the object
/// stands at the turntable's centre and turns with the bridge. The scene sets
/// rotation_switch_points (the bridge's track points in order, a run of PathAnalizer points)
/// and target_points (per connection c, the end point of radial track c at the pit; -1 where
/// there is none), and rotation_increment (turning speed, degrees a second). The bridge's last
/// point meets connection cur_connection; its first point meets the connection straight
/// opposite, if there is one. While the bridge turns both its ends are dead ends and
/// cur_connection is -1. The bridge points move with the bridge (PathAnalizer.points).
/// </summary>
public class rotation_switch : MonoBehaviour
{
    public static rotation_switch RS;

    public int[] rotation_switch_points = new int[0];
    public int[] target_points = new int[0];
    public float rotation_increment = 10f;
    public int cur_connection = -1;

    // turning state (saved as RS_*)
    private bool Rotate_To_Next_Line_running;
    private int curAngleIndex;       // connection the bridge turns (or stands) to
    private int lastAngleIndex;      // connection it came from
    private float angle;             // bridge angle to reach
    private float curAngle;          // bridge angle now
    private int last_connection;

    private bool prepared;
    private Vector3 centre;
    private Vector3[] bridge_offsets;
    private float start_angle;
    private Quaternion start_rotation;
    private int start_connection = -1;
    private float[] connection_angle;
    private int[] connection_side;   // per connection: link slot of its end point facing the pit (+1 next_point, -1 prev_point)

    private void Awake()
    {
        RS = this;
    }

    private void Start()
    {
        prepare();
    }

    private void OnDestroy()
    {
        if (RS == this)
        {
            RS = null;
        }
    }

    private static float yaw(Vector3 v)
    {
        return Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
    }

    private int bridge_first { get { return rotation_switch_points[0]; } }
    private int bridge_last { get { return rotation_switch_points[rotation_switch_points.Length - 1]; } }

    /// <summary>
    /// Reads the geometry once the track exists: the bridge's shape about the centre, the angle
    /// of each connection, and the connection the bridge meets at the start.
    /// </summary>
    private void prepare()
    {
        if (prepared)
        {
            return;
        }
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || rotation_switch_points == null || rotation_switch_points.Length < 2)
        {
            return;
        }
        prepared = true;
        centre = transform.position;
        start_rotation = transform.rotation;
        bridge_offsets = new Vector3[rotation_switch_points.Length];
        for (int i = 0; i < rotation_switch_points.Length; i++)
        {
            bridge_offsets[i] = pa.points[rotation_switch_points[i]] - centre;
        }
        start_angle = yaw(pa.points[bridge_last] - pa.points[bridge_first]);
        connection_angle = new float[target_points.Length];
        connection_side = new int[target_points.Length];
        for (int c = 0; c < target_points.Length; c++)
        {
            int t = target_points[c];
            if (t < 0)
            {
                continue;
            }
            connection_angle[c] = yaw(pa.points[t] - centre);
            // the pit side is the dead end or the link to the bridge; else the neighbour nearer
            // the centre
            int side;
            if (pa.next_point[t] == t || check_point_on_switch(pa.next_point[t])) side = 1;
            else if (pa.prev_point[t] == t || check_point_on_switch(pa.prev_point[t])) side = -1;
            else side = Vector3.Distance(pa.points[pa.next_point[t]], centre) < Vector3.Distance(pa.points[pa.prev_point[t]], centre) ? 1 : -1;
            connection_side[c] = side;
        }
        start_connection = connection_at(start_angle);
        curAngle = start_angle;
        angle = start_angle;
        cur_connection = start_connection;
        curAngleIndex = start_connection < 0 ? 0 : start_connection;
        lastAngleIndex = curAngleIndex;
        last_connection = cur_connection;
        connect(cur_connection);
    }

    /// <summary>
    /// The connection lying at angle a (within 3 degrees), or -1.
    /// </summary>
    private int connection_at(float a)
    {
        for (int c = 0; c < target_points.Length; c++)
        {
            if (target_points[c] >= 0 && Mathf.Abs(Mathf.DeltaAngle(a, connection_angle[c])) < 3f)
            {
                return c;
            }
        }
        return -1;
    }

    /// <summary>
    /// True when point is one of the bridge's points.
    /// </summary>
    public bool check_point_on_switch(int point)
    {
        if (rotation_switch_points == null)
        {
            return false;
        }
        for (int i = 0; i < rotation_switch_points.Length; i++)
        {
            if (rotation_switch_points[i] == point)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Both bridge ends become dead ends, and so do the pit ends of the connections they met.
    /// </summary>
    private void disconnect()
    {
        PathAnalizer pa = PathAnalizer.PA;
        int f = bridge_first, l = bridge_last;
        set_outward(pa, f, f, rotation_switch_points[1]);
        set_outward(pa, l, l, rotation_switch_points[rotation_switch_points.Length - 2]);
        for (int c = 0; c < target_points.Length; c++)
        {
            int t = target_points[c];
            if (t < 0)
            {
                continue;
            }
            if (connection_side[c] > 0 && check_point_on_switch(pa.next_point[t])) pa.next_point[t] = t;
            if (connection_side[c] < 0 && check_point_on_switch(pa.prev_point[t])) pa.prev_point[t] = t;
        }
    }

    /// <summary>
    /// Links the bridge end 'end' (whose inner neighbour is 'inner') to 'to'.
    /// </summary>
    private static void set_outward(PathAnalizer pa, int end, int to, int inner)
    {
        if (pa.prev_point[end] == inner)
        {
            pa.next_point[end] = to;
        }
        else
        {
            pa.prev_point[end] = to;
        }
    }

    /// <summary>
    /// The bridge's last point meets connection c, its first point the opposite connection.
    /// </summary>
    private void connect(int c)
    {
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || !prepared)
        {
            return;
        }
        disconnect();
        if (c < 0 || c >= target_points.Length || target_points[c] < 0)
        {
            return;
        }
        link(pa, c, bridge_last, rotation_switch_points[rotation_switch_points.Length - 2]);
        int opposite = connection_at(connection_angle[c] + 180f);
        if (opposite >= 0)
        {
            link(pa, opposite, bridge_first, rotation_switch_points[1]);
        }
    }

    private void link(PathAnalizer pa, int c, int end, int inner)
    {
        int t = target_points[c];
        set_outward(pa, end, t, inner);
        if (connection_side[c] > 0)
        {
            pa.next_point[t] = end;
        }
        else
        {
            pa.prev_point[t] = end;
        }
    }

    /// <summary>
    /// Puts the bridge (its points and this object) at curAngle.
    /// </summary>
    private void apply_angle()
    {
        PathAnalizer pa = PathAnalizer.PA;
        Quaternion turn = Quaternion.Euler(0, curAngle - start_angle, 0);
        for (int i = 0; i < rotation_switch_points.Length; i++)
        {
            pa.points[rotation_switch_points[i]] = centre + turn * bridge_offsets[i];
        }
        transform.rotation = turn * start_rotation;
    }

    /// <summary>
    /// The main train standing on the bridge goes round with it by 'turned' degrees: its head
    /// position turns about the centre (it places its wagons from there while it stands on the
    /// bridge).
    /// </summary>
    private void carry_main_train(float turned)
    {
        MainTrain t = controls.CTRL.train;
        if (check_point_on_switch(t.cur))
        {
            t.pos = centre + Quaternion.Euler(0, turned, 0) * (t.pos - centre);
        }
    }

    /// <summary>
    /// Whether the bridge may turn: no other train on it, and the main train either off it or
    /// standing wholly on it.
    /// </summary>
    private bool can_rotate()
    {
        PathAnalizer pa = PathAnalizer.PA;
        MainTrain t = controls.CTRL != null ? controls.CTRL.train : null;
        int main_id = t != null ? t.train_id : -1;
        bool head_on = false, tail_on = false;
        if (t != null)
        {
            head_on = check_point_on_switch(t.cur);
            tail_on = t.points_passed != null && check_point_on_switch(t.points_passed[t.points_passed_wagon_cur]);
            if (head_on != tail_on || (head_on && t.speed > 0.01f))
            {
                return false;
            }
        }
        foreach (int p in rotation_switch_points)
        {
            int occ = pa.checkoccupator(p);
            if (occ != -1 && occ != main_id && occ != pa.blocker_id)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Turns the bridge to the next connection, dir 1 one way round and -1 the other.
    /// </summary>
    public void Rotate_To_Next_Line_Start(int dir)
    {
        prepare();
        if (!prepared || Rotate_To_Next_Line_running || target_points.Length == 0 || !can_rotate())
        {
            return;
        }
        int n = target_points.Length;
        int next = -1;
        for (int i = 1; i <= n; i++)
        {
            int c = ((curAngleIndex + (dir >= 0 ? i : -i)) % n + n) % n;
            if (target_points[c] >= 0)
            {
                next = c;
                break;
            }
        }
        if (next < 0)
        {
            return;
        }
        lastAngleIndex = curAngleIndex;
        curAngleIndex = next;
        angle = curAngle + Mathf.DeltaAngle(curAngle, connection_angle[next]);
        rotation_increment = Mathf.Abs(rotation_increment) * (angle >= curAngle ? 1 : -1);
        last_connection = cur_connection;
        cur_connection = -1;
        disconnect();
        StartCoroutine(Rotate_To_Next_Line());
    }

    private IEnumerator Rotate_To_Next_Line()
    {
        Rotate_To_Next_Line_running = true;
        float speed = Mathf.Max(0.1f, Mathf.Abs(rotation_increment));
        while (!Mathf.Approximately(curAngle, angle))
        {
            float before = curAngle;
            curAngle = Mathf.MoveTowards(curAngle, angle, speed * Time.deltaTime);
            apply_angle();
            carry_main_train(curAngle - before);
            yield return null;
        }
        float last = curAngle;
        curAngle = angle;
        apply_angle();
        carry_main_train(curAngle - last);
        cur_connection = curAngleIndex;
        connect(cur_connection);
        Rotate_To_Next_Line_running = false;
    }

    /// <summary>
    /// Back to the start: the bridge at its first angle, meeting its first connection.
    /// </summary>
    public void restart()
    {
        prepare();
        if (!prepared)
        {
            return;
        }
        StopAllCoroutines();
        Rotate_To_Next_Line_running = false;
        curAngle = start_angle;
        angle = start_angle;
        cur_connection = start_connection;
        last_connection = start_connection;
        curAngleIndex = start_connection < 0 ? 0 : start_connection;
        lastAngleIndex = curAngleIndex;
        apply_angle();
        connect(cur_connection);
    }

    public void SaveData(ref GameData data)
    {
        data.RS_Rotate_To_Next_Line_running = Rotate_To_Next_Line_running;
        data.RS_curAngleIndex = curAngleIndex;
        data.RS_lastAngleIndex = lastAngleIndex;
        data.RS_angle = angle;
        data.RS_curAngle = curAngle;
        data.RS_last_connection = last_connection;
        data.RS_cur_connection = cur_connection;
        data.RS_rotation_increment = rotation_increment;
    }

    /// <summary>
    /// Puts the bridge where the save had it; a turn that was under way goes on in
    /// StartRotationAfterLoad.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        prepare();
        if (!prepared)
        {
            return;
        }
        StopAllCoroutines();
        Rotate_To_Next_Line_running = data.RS_Rotate_To_Next_Line_running;
        curAngleIndex = data.RS_curAngleIndex;
        lastAngleIndex = data.RS_lastAngleIndex;
        angle = data.RS_angle;
        curAngle = data.RS_curAngle;
        last_connection = data.RS_last_connection;
        cur_connection = data.RS_cur_connection;
        if (data.RS_rotation_increment != 0)
        {
            rotation_increment = data.RS_rotation_increment;
        }
        apply_angle();
        if (Rotate_To_Next_Line_running)
        {
            cur_connection = -1;
            disconnect();
        }
        else
        {
            connect(cur_connection);
        }
    }

    public void StartRotationAfterLoad()
    {
        if (Rotate_To_Next_Line_running)
        {
            StartCoroutine(Rotate_To_Next_Line());
        }
    }
}
