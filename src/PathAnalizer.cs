using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track network of a level and its signalling, on the scene object "path" (PathAnalizer.PA).
///
/// Points. Every track point has an id, its index in points. A train stands between two points
/// and moves "+1" (towards next_point) or "-1" (towards prev_point); that direction is the
/// increment. get_next_point gives the point after p and the increment there, which flips where
/// two runs of points meet head to head. At a dead end it turns back (flipped increment), so it
/// never returns the point it was given.
///
/// Switches. Switch k sits at point switch_point_number[k] and faces switch_increment[point]:
/// moving that way, state 0 goes straight on to the index neighbour (point + increment) and
/// state 1 takes the branch, which is next_point[point] (facing +1) or prev_point[point]
/// (facing -1). Coming from the other side (trailing), a switch is passed whatever its state.
///
/// Blocks and signals. A signal (semaphore[p] != -1) bounds the blocks. The block point of a
/// block is the first point after its signal. A block is free when blocks[b] reads -1, else it
/// holds the id of the train in it; blocks_reserve[b] holds the id of the train that booked it.
/// paths/paths_reserve are the same for the coarser routes of points_path. A train's own claims
/// never stop it. Ids: AI trains 1..N, free trains 11000+ and 15000+, the main train its own
/// train_id (MainTrain's), the crazy train -1 (its claims are no claims), the dead-end blockers
/// blocker_id. A switch set for a train's route is locked for that train (switch_last_switcher)
/// until the train leaves the switch's block (deoccupy_and_switch).
///
/// Stations. stations[s] lists the tracks of station s as pairs of border points:
/// track k runs from stations[s][2k] to stations[s][2k+1]. Geometry helpers take 0-based
/// (station, track); everything that takes a Targets' station/path takes them 1-based
/// (path -1 = any track), and station_init / station_num_by_point return 1-based numbers (0 =
/// not on a station). Spans are percent of the track length from its first border point.
/// </summary>
public class PathAnalizer : MonoBehaviour
{
    public static PathAnalizer PA;

    // ===================== TRACK DATA =====================
    // SET BY THE SCENE (before the object comes alive):
    //   points               world position of each point (index = point id)
    //   next_point,          neighbour in the +1 / -1 direction. -1 = the index neighbour i+1 / i-1
    //   prev_point           (the ends of the array are dead ends); a value equal to i = dead end.
    //                        Where a run does not simply continue (run ends, branches, joins)
    //                        the scene must give the link; at a switch the facing side holds the branch.
    //   switch_point_number  point of each switch k
    //   switch_increment     per point: the direction a switch at that point faces (+1/-1)
    //   semaphore            per point: -1 no signal, anything else a signal
    //   electricity          per point: >0.5 electrified (missing: all electrified)
    //   points_block         per point: block id, -1 = no block (missing: cut at the signals,
    //                        signal points -1)
    //   stations, station_border (per point: +1/-1 border entered moving that way, -10 buffer
    //                        stop, 0 none), station_type and station_side (per point [0]: type
    //                        1,2 passenger 3 cargo; platform side +1/-1; read at border points)
    //   sidePassengerStations, blocker_id
    //   optional: points_path (missing: = points_block), entrance_blocker (per point 255 = none,
    //   else index into stationBlockers), stationBlockers, stationPoints (missing: one point per
    //   station track), is_switch (used when switch_point_number is missing)
    // DERIVED HERE in Awake (allocated, or filled in place; restart/LoadData refill in place):
    //   is_switch (per point: switch index k or -1), switch_block (per switch: its block),
    //   blocks, blocks_reserve, paths, paths_reserve (all -1), switch_info, cur_switch,
    //   switch_num, switch_side_last, and every optional array left missing.
    public Vector3[] points;
    public int[] next_point;
    public int[] prev_point;
    public int[] is_switch;
    public int[] switch_increment;
    public int[] switch_point_number;
    public int[] semaphore;
    public float[] electricity;
    public int[] points_block;
    public int[] points_path;
    public int[][] stations;
    public int[] station_border;
    public int[][] station_type;
    public int[][] station_side;
    public int[] stationPoints;
    public Blocker[] stationBlockers;
    public byte[] entrance_blocker;
    public bool sidePassengerStations;
    public int blocker_id = 100000;

    public int[] switch_block;
    public int[] blocks;
    public int[] blocks_reserve;
    public int[] paths;
    public int[] paths_reserve;

    // ===================== MAIN TRAIN: SWITCH AHEAD, TARGET DISPLAY =====================
    // switch_info: [0] state of the switch ahead (0 straight, 1 branch), [1] its index k,
    // [2] its point, [3] the direction it faces, [4] side of its branch, [5] the route
    // (paths index) the branch leads into, or -1.
    public int[] switch_info = new int[6];
    public int cur_switch = -1;          // point of the facing switch ahead of the main train, -1 none
    public int switch_num;               // its index k
    public int switch_side_last;         // 1: its branch goes to the right
    public MainTrain train;
    public float station_length;         // length of the station track of the target shown last
    public Vector3 target_pos_for_signal_arrow;
    public Target_wagons_indicator target_wagons_indicator_full;

    // ===================== INTERNAL STATE =====================
    private bool initialized;
    private int point_count;
    private int[] switch_state;          // per switch: 0 straight, 1 branch
    private int[] switch_state_start;
    private int[] switch_last_switcher;  // per switch: id of the train the switch is set for, -1 none
    private List<int>[] block_switches;  // per block: its switches
    private List<int>[] path_blocks;     // per route: its blocks
    private int block_count;
    private int path_count;

    // stations, derived: the points of each track from its first to its second border point
    private int[][][] st_points;
    private float[][][] st_dist;
    private Dictionary<int, int>[][] st_index;
    private int[] point_station;
    private int[] point_station_path;

    // display queue (saved as PA_*)
    private Targets_Queue[] targets_queue = new Targets_Queue[64];
    private int target_number_cur;
    private int target_number_last_added;
    private int last_type = -1;
    private float queue_wait = -1;

    // in-world interface objects
    private GameObject target_marker;
    private GameObject path_highlight;
    private GameObject repair_highlight;
    private GameObject stop_position;
    private GameObject direction_arrow;
    private Transform minimap_target;
    private bool target_marker_shown;
    private bool path_highlight_shown;
    private bool repair_highlight_shown;
    private float stop_position_alpha;
    private float direction_arrow_alpha;
    private float interface_opacity = 1f;
    private readonly List<int> highlighted_points = new List<int>();
    private readonly List<int> repair_points = new List<int>();
    private const float repair_path_length = 300f;

    private const float track_tolerance = 3f;      // how far a position may lie off a track to count as on it
    private const float ray_height = 2f;           // rays for wagons run this high above the rails

    private void Awake()
    {
        init();
        create_interface_objects();
    }

    private void Start()
    {
        if (train == null && GameObject.Find("train"))
        {
            train = GameObject.Find("train").GetComponent<MainTrain>();
        }
        if (target_wagons_indicator_full == null)
        {
            // controls hides the indicator in its Start, so inactive objects are searched too
            Target_wagons_indicator[] found = FindObjectsOfType<Target_wagons_indicator>(true);
            if (found.Length > 0)
            {
                target_wagons_indicator_full = found[0];
            }
        }
    }

    private void OnDestroy()
    {
        if (PA == this)
        {
            PA = null;
        }
    }

    private void Update()
    {
        track_main_train_switch();
        process_display_queue();
    }

    // =====================================================================================
    // Set-up
    // =====================================================================================

    /// <summary>
    /// Derives and allocates everything the scene did not set. Runs once, from Awake or from the
    /// first call that needs the data (DummyTrainGenerator_v2 uses the network in its Awake).
    /// </summary>
    private void init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;
        PA = this;

        if (points == null) points = new Vector3[0];
        int n = points.Length;
        point_count = n;

        next_point = fit(next_point, n, -1);
        prev_point = fit(prev_point, n, -1);
        semaphore = fit(semaphore, n, -1);
        switch_increment = fit(switch_increment, n, 0);
        station_border = fit(station_border, n, 0);
        if (electricity == null || electricity.Length < n)
        {
            float[] e = new float[n];
            for (int i = 0; i < n; i++) e[i] = electricity != null && i < electricity.Length ? electricity[i] : 1f;
            electricity = e;
        }
        if (entrance_blocker == null || entrance_blocker.Length < n)
        {
            byte[] e = new byte[n];
            for (int i = 0; i < n; i++) e[i] = entrance_blocker != null && i < entrance_blocker.Length ? entrance_blocker[i] : (byte)255;
            entrance_blocker = e;
        }
        if (stationBlockers == null) stationBlockers = new Blocker[0];
        if (stations == null) stations = new int[0][];
        station_type = fit_jagged(station_type, n);
        station_side = fit_jagged(station_side, n);

        // links: -1 becomes the index neighbour, anything out of range a dead end
        for (int i = 0; i < n; i++)
        {
            if (next_point[i] < 0 || next_point[i] >= n) next_point[i] = next_point[i] == -1 && i + 1 < n ? i + 1 : i;
            if (prev_point[i] < 0 || prev_point[i] >= n) prev_point[i] = prev_point[i] == -1 && i > 0 ? i - 1 : i;
        }

        // switches
        if ((switch_point_number == null || switch_point_number.Length == 0) && is_switch != null)
        {
            List<int> found = new List<int>();
            for (int i = 0; i < Mathf.Min(n, is_switch.Length); i++) if (is_switch[i] >= 0) found.Add(i);
            switch_point_number = found.ToArray();
        }
        if (switch_point_number == null) switch_point_number = new int[0];
        if (is_switch == null || is_switch.Length != n) is_switch = new int[n];
        for (int i = 0; i < n; i++) is_switch[i] = -1;
        int sw = switch_point_number.Length;
        for (int k = 0; k < sw; k++)
        {
            int p = switch_point_number[k];
            if (p < 0 || p >= n) continue;
            if (is_switch[p] < 0) is_switch[p] = k;
            if (switch_increment[p] == 0) switch_increment[p] = 1;
        }
        switch_state = new int[sw];
        switch_state_start = new int[sw];
        switch_last_switcher = new int[sw];
        for (int k = 0; k < sw; k++) switch_last_switcher[k] = -1;

        if (points_block == null || points_block.Length < n)
        {
            derive_blocks_from_signals();
        }
        if (points_path == null || points_path.Length < n)
        {
            points_path = new int[n];
            for (int i = 0; i < n; i++) points_path[i] = points_block[i];
        }

        updateBlockPoints();
        build_stations();

        if (stationPoints == null || stationPoints.Length == 0)
        {
            List<int> sp = new List<int>();
            for (int s = 0; s < st_points.Length; s++)
            {
                for (int k = 0; k < st_points[s].Length; k++)
                {
                    int[] list = st_points[s][k];
                    int pick = list.Length > 1 ? list[1] : list[0];
                    if (points_block[pick] >= 0) sp.Add(pick);
                }
            }
            if (sp.Count == 0) sp.Add(first_point_with_block());
            stationPoints = sp.ToArray();
        }

        for (int i = 0; i < switch_info.Length; i++) switch_info[i] = -1;
        switch_info[0] = 0;
    }

    private static int[] fit(int[] a, int n, int fill)
    {
        if (a != null && a.Length >= n) return a;
        int[] r = new int[n];
        for (int i = 0; i < n; i++) r[i] = a != null && i < a.Length ? a[i] : fill;
        return r;
    }

    private static int[][] fit_jagged(int[][] a, int n)
    {
        int[][] r = a != null && a.Length >= n ? a : new int[n][];
        for (int i = 0; i < n; i++)
        {
            if (a != null && r != a && i < a.Length) r[i] = a[i];
            if (r[i] == null || r[i].Length == 0) r[i] = new int[] { 0 };
        }
        return r;
    }

    private int first_point_with_block()
    {
        for (int i = 0; i < point_count; i++) if (points_block[i] >= 0 && points_path[i] >= 0) return i;
        return 0;
    }

    /// <summary>
    /// Cuts the network at the signals: every stretch between signals becomes a block, and the
    /// signal points belong to no block.
    /// </summary>
    private void derive_blocks_from_signals()
    {
        int n = point_count;
        points_block = new int[n];
        for (int i = 0; i < n; i++) points_block[i] = -2;
        int next_id = 0;
        List<int> nb = new List<int>();
        Queue<int> q = new Queue<int>();
        for (int i = 0; i < n; i++)
        {
            if (points_block[i] != -2) continue;
            if (semaphore[i] != -1)
            {
                points_block[i] = -1;
                continue;
            }
            points_block[i] = next_id;
            q.Enqueue(i);
            while (q.Count > 0)
            {
                int p = q.Dequeue();
                nb.Clear();
                add_neighbours(p, nb);
                foreach (int x in nb)
                {
                    if (points_block[x] != -2) continue;
                    if (semaphore[x] != -1)
                    {
                        points_block[x] = -1;
                        continue;
                    }
                    points_block[x] = next_id;
                    q.Enqueue(x);
                }
            }
            next_id++;
        }
    }

    /// <summary>
    /// Every point reachable from p in one move, whatever the switches.
    /// </summary>
    private void add_neighbours(int p, List<int> list)
    {
        for (int d = -1; d <= 1; d += 2)
        {
            int link = d > 0 ? next_point[p] : prev_point[p];
            if (link != p && !list.Contains(link)) list.Add(link);
            if (is_switch[p] >= 0 && switch_increment[p] == d)
            {
                int s = p + d;
                if (s >= 0 && s < point_count && s != p && !list.Contains(s)) list.Add(s);
            }
        }
    }

    /// <summary>
    /// Rebuilds the block tables from points_block and points_path: which switches each block
    /// holds, which blocks each route holds, each switch's block, and the sizes of the occupancy
    /// arrays (kept in place when they are big enough).
    /// </summary>
    public void updateBlockPoints()
    {
        init();
        int n = point_count;
        block_count = 0;
        path_count = 0;
        for (int i = 0; i < n; i++)
        {
            if (points_block[i] + 1 > block_count) block_count = points_block[i] + 1;
            if (points_path[i] + 1 > path_count) path_count = points_path[i] + 1;
        }
        if (block_count == 0) block_count = 1;
        if (path_count == 0) path_count = 1;
        blocks = fit_free(blocks, block_count);
        blocks_reserve = fit_free(blocks_reserve, block_count);
        paths = fit_free(paths, path_count);
        paths_reserve = fit_free(paths_reserve, path_count);

        block_switches = new List<int>[block_count];
        for (int b = 0; b < block_count; b++) block_switches[b] = new List<int>();
        path_blocks = new List<int>[path_count];
        for (int r = 0; r < path_count; r++) path_blocks[r] = new List<int>();
        for (int i = 0; i < n; i++)
        {
            int b = points_block[i], r = points_path[i];
            if (b >= 0 && r >= 0 && !path_blocks[r].Contains(b)) path_blocks[r].Add(b);
        }

        int sw = switch_point_number.Length;
        if (switch_block == null || switch_block.Length != Mathf.Max(1, sw)) switch_block = new int[Mathf.Max(1, sw)];
        switch_block[0] = -2;   // never equals a block when the level has no switch
        for (int k = 0; k < sw; k++)
        {
            int p = switch_point_number[k];
            int b = p >= 0 && p < n ? points_block[p] : -1;
            switch_block[k] = b;
            if (b >= 0) block_switches[b].Add(k);
        }
    }

    private static int[] fit_free(int[] a, int n)
    {
        if (a == null || a.Length < n)
        {
            a = new int[n];
        }
        for (int i = 0; i < a.Length; i++) a[i] = -1;
        return a;
    }

    /// <summary>
    /// Finds the points of every station track, walking from its first border point to its
    /// second, and notes for each point the station track it lies on.
    /// </summary>
    private void build_stations()
    {
        int n = point_count;
        point_station = new int[n];
        point_station_path = new int[n];
        for (int i = 0; i < n; i++)
        {
            point_station[i] = -1;
            point_station_path[i] = -1;
        }
        st_points = new int[stations.Length][][];
        st_dist = new float[stations.Length][][];
        st_index = new Dictionary<int, int>[stations.Length][];
        for (int s = 0; s < stations.Length; s++)
        {
            int[] st = stations[s] ?? new int[0];
            int tracks = (st.Length + 1) / 2;
            st_points[s] = new int[tracks][];
            st_dist[s] = new float[tracks][];
            st_index[s] = new Dictionary<int, int>[tracks];
            for (int k = 0; k < tracks; k++)
            {
                int a = Mathf.Clamp(st[2 * k], 0, Mathf.Max(0, n - 1));
                int b = 2 * k + 1 < st.Length ? Mathf.Clamp(st[2 * k + 1], 0, Mathf.Max(0, n - 1)) : a;
                int[] list = n > 0 ? find_route_points(a, b) : new int[] { 0 };
                st_points[s][k] = list;
                float[] dist = new float[list.Length];
                st_index[s][k] = new Dictionary<int, int>();
                for (int i = 0; i < list.Length; i++)
                {
                    if (i > 0) dist[i] = dist[i - 1] + Vector3.Distance(points[list[i - 1]], points[list[i]]);
                    if (!st_index[s][k].ContainsKey(list[i])) st_index[s][k].Add(list[i], i);
                    if (n > 0 && point_station[list[i]] == -1)
                    {
                        point_station[list[i]] = s;
                        point_station_path[list[i]] = k;
                    }
                }
                st_dist[s][k] = dist;
            }
        }
    }

    /// <summary>
    /// The shortest chain of points from a to b (whatever the switches), a and b included.
    /// </summary>
    private int[] find_route_points(int a, int b)
    {
        if (a == b) return new int[] { a };
        Dictionary<int, int> from = new Dictionary<int, int>();
        Queue<int> q = new Queue<int>();
        List<int> nb = new List<int>();
        from[a] = -1;
        q.Enqueue(a);
        while (q.Count > 0 && !from.ContainsKey(b))
        {
            int p = q.Dequeue();
            nb.Clear();
            add_neighbours(p, nb);
            foreach (int x in nb)
            {
                if (from.ContainsKey(x)) continue;
                from[x] = p;
                q.Enqueue(x);
            }
        }
        if (!from.ContainsKey(b)) return new int[] { a };
        List<int> list = new List<int>();
        for (int p = b; p != -1; p = from[p]) list.Add(p);
        list.Reverse();
        return list.ToArray();
    }

    private void create_interface_objects()
    {
        target_marker = make_child("target_marker");
        path_highlight = make_child("path_highlight");
        repair_highlight = make_child("repair_path_highlight");
        stop_position = make_child("stop_position");
        direction_arrow = make_child("direction_arrow");
    }

    private GameObject make_child(string name)
    {
        GameObject go = new GameObject();
        go.name = name;
        go.transform.parent = transform;
        go.SetActive(false);
        return go;
    }

    // =====================================================================================
    // Moving along the track
    // =====================================================================================

    private bool valid(int p)
    {
        return p >= 0 && p < point_count;
    }

    /// <summary>
    /// A buffer stop or the end of a run (the links can change: the turntable relinks its ends).
    /// </summary>
    private bool is_dead_end(int p)
    {
        return next_point[p] == p || prev_point[p] == p || station_border[p] == -10;
    }

    private bool is_facing_switch(int p, int inc)
    {
        return is_switch[p] >= 0 && switch_increment[p] == inc;
    }

    /// <summary>
    /// The point reached from p moving inc, following the switch states; p itself at a dead end.
    /// </summary>
    private int forward_link(int p, int inc)
    {
        if (is_facing_switch(p, inc) && switch_state[is_switch[p]] == 0)
        {
            int s = p + inc;
            return s >= 0 && s < point_count ? s : p;
        }
        return inc > 0 ? next_point[p] : prev_point[p];
    }

    /// <summary>
    /// The direction of travel at 'to' after moving there from 'from': the one that goes on away
    /// from 'from'.
    /// </summary>
    private int arrival_increment(int from, int to, int inc)
    {
        bool from_prev = prev_point[to] == from;
        bool from_next = next_point[to] == from;
        if (from_prev && !from_next) return 1;
        if (from_next && !from_prev) return -1;
        if (is_switch[to] >= 0 && from == to + switch_increment[to]) return -switch_increment[to];
        if (from_prev) return 1;
        if (from_next) return -1;
        return inc;
    }

    private void step(int p, int inc, out int next, out int next_inc)
    {
        if (!initialized) init();
        if (inc == 0) inc = 1;
        int q = forward_link(p, inc);
        if (q == p)
        {
            // dead end: the way goes back
            int back = forward_link(p, -inc);
            if (back == p)
            {
                next = p;
                next_inc = inc;
                return;
            }
            next = back;
            next_inc = arrival_increment(p, back, -inc);
            return;
        }
        next = q;
        next_inc = arrival_increment(p, q, inc);
    }

    public int get_next_point(int p)
    {
        step(p, 1, out int next, out int next_inc);
        return next;
    }

    public int get_next_point(int p, int inc)
    {
        step(p, inc, out int next, out int next_inc);
        return next;
    }

    public void get_next_point(int p, int inc, out int next, out int next_inc)
    {
        step(p, inc, out next, out next_inc);
    }

    public void get_next_point(int p, int inc, out int next, out int next_inc, out float electricity_next)
    {
        step(p, inc, out next, out next_inc);
        electricity_next = electricity[next];
    }

    public float get_current_point_electricity(int p)
    {
        init();
        return valid(p) ? electricity[p] : 0f;
    }

    // =====================================================================================
    // Walking to signals, block points
    // =====================================================================================

    /// <summary>
    /// Result of a walk from a point to the next signal.
    /// </summary>
    private struct Walk
    {
        public int sig;          // the signal point reached (or the dead end)
        public int inc;          // direction of travel there
        public bool dead;        // the walk ended at a dead end, not at a signal
        public float min_elec;   // lowest electricity on the way
        public bool busy;        // a block on the way is held by another train
        public bool passed_switch;
        public bool all_straight;
    }

    /// <summary>
    /// Routing wishes of the train a walk sets switches for.
    /// </summary>
    private class Route
    {
        public int id;
        public bool is_electric;
        public int pref;        // station type wanted: 0 none, 1 passenger (1 or 2), 2, 3
        public bool crazy;
        public int mode;        // ROUTE_FREE choose a way, ROUTE_FIX only leave bad ways, ROUTE_OTHER flip
    }
    private const int ROUTE_FREE = 0;
    private const int ROUTE_FIX = 1;
    private const int ROUTE_OTHER = 2;

    /// <summary>
    /// Follows the track from 'from' in direction inc to the first signal after it (or to a dead
    /// end). With a route, each facing switch met on the way is first set for that route.
    /// </summary>
    private Walk walk(int from, int inc, Route route, int id)
    {
        if (!initialized) init();
        Walk w = new Walk();
        w.min_elec = 1000f;
        w.all_straight = true;
        int p = from, i = inc == 0 ? 1 : inc;
        int limit = point_count + 16;
        for (int c = 0; c < limit; c++)
        {
            if (is_facing_switch(p, i))
            {
                if (route != null) route_switch(p, i, route);
                w.passed_switch = true;
                if (switch_state[is_switch[p]] != 0) w.all_straight = false;
            }
            if (forward_link(p, i) == p)
            {
                w.sig = p;
                w.inc = i;
                w.dead = true;
                return w;
            }
            step(p, i, out int q, out int qi);
            p = q;
            i = qi;
            if (electricity[p] < w.min_elec) w.min_elec = electricity[p];
            if (id != int.MinValue && !w.busy && check_block_held_by_other(p, id)) w.busy = true;
            if (semaphore[p] != -1)
            {
                w.sig = p;
                w.inc = i;
                return w;
            }
            if (station_border[p] == -10)
            {
                w.sig = p;
                w.inc = i;
                w.dead = true;
                return w;
            }
        }
        w.sig = p;
        w.inc = i;
        w.dead = true;
        return w;
    }

    /// <summary>
    /// The block point after the signal sig for a train moving inc there: the first point past
    /// the signal that belongs to a block and a route.
    /// </summary>
    private int block_point_after(int sig, int inc)
    {
        int p = sig, i = inc;
        for (int c = 0; c < 8; c++)
        {
            step(p, i, out int q, out int qi);
            if (q == p) return sig;
            p = q;
            i = qi;
            if (points_block[p] >= 0 && points_path[p] >= 0) return p;
        }
        return p;
    }

    /// <summary>
    /// Where a walk leads: the block point behind its signal, or the dead end itself.
    /// </summary>
    private int walk_target(Walk w)
    {
        return w.dead ? w.sig : block_point_after(w.sig, w.inc);
    }

    /// <summary>
    /// The block point of the next block in direction inc from p (with -1: the block behind).
    /// </summary>
    public int get_next_block_point(int p, int inc)
    {
        init();
        if (!valid(p)) return first_point_with_block();
        int bp = walk_target(walk(p, inc, null, int.MinValue));
        return points_block[bp] >= 0 && points_path[bp] >= 0 ? bp : nearest_block_point(bp);
    }

    private int nearest_block_point(int p)
    {
        for (int d = 0; d < point_count; d++)
        {
            if (p - d >= 0 && points_block[p - d] >= 0 && points_path[p - d] >= 0) return p - d;
            if (p + d < point_count && points_block[p + d] >= 0 && points_path[p + d] >= 0) return p + d;
        }
        return 0;
    }

    /// <summary>
    /// Initial look-up for an AI train placed at cur or turned round: the next signal ahead,
    /// the block point behind it (returned) and the block point one block further. No switch is
    /// changed.
    /// </summary>
    public int init_block_point_dummy(int cur, int inc, out int next_block_semaphore, out int next_next_block_point)
    {
        init();
        Walk w1 = walk(cur, inc, null, int.MinValue);
        next_block_semaphore = w1.sig;
        int bp = walk_target(w1);
        if (w1.dead)
        {
            next_next_block_point = bp;
            return bp;
        }
        next_next_block_point = walk_target(walk(w1.sig, w1.inc, null, int.MinValue));
        return bp;
    }

    /// <summary>
    /// For the main train's signal display: from block_point (a point of the block the train is
    /// in) moving inc, p1 = the block point behind the next signal (red when taken), p2 = the
    /// block point one block further (yellow), p3 = that next signal and p4 = the point before
    /// it, towards the train (the on-track signal line stands at p3 and faces p4).
    /// </summary>
    public void find_next_2_block_point(int block_point, int inc, out int p1, out int p2, out int p3, out int p4)
    {
        init();
        if (!valid(block_point))
        {
            block_point = first_point_with_block();
            inc = 1;
        }
        Walk w1 = walk(block_point, inc, null, int.MinValue);
        p1 = walk_target(w1);
        p3 = w1.sig;
        p4 = forward_link(p3, -w1.inc);
        if (p4 == p3) p4 = block_point;
        p2 = w1.dead ? p1 : walk_target(walk(w1.sig, w1.inc, null, int.MinValue));
        if (points_block[p1] < 0 || points_path[p1] < 0) p1 = nearest_block_point(p1);
        if (points_block[p2] < 0 || points_path[p2] < 0) p2 = nearest_block_point(p2);
    }

    public void find_next_2_block_point(int block_point, int inc, out int p1, out int p2)
    {
        find_next_2_block_point(block_point, inc, out p1, out p2, out int p3, out int p4);
    }

    // =====================================================================================
    // Occupation and reservation
    // =====================================================================================

    private static bool other(int holder, int id)
    {
        return holder != -1 && holder != id;
    }

    private bool block_of(int p, out int b, out int r)
    {
        if (!initialized) init();
        b = -1;
        r = -1;
        if (!valid(p)) return false;
        b = points_block[p];
        r = points_path[p];
        return b >= 0 || r >= 0;
    }

    /// <summary>
    /// True when the block or the route of p is taken or booked by a train other than id, with
    /// no blocker check (the blockers use this themselves). A dead end (buffer stop, end of a
    /// run) counts as taken by the blocker, so trains stop before it and TrainChecker turns AI
    /// trains round.
    /// </summary>
    internal bool check_block_held_by_other(int p, int id)
    {
        if (valid(p) && is_dead_end(p) && id != blocker_id) return true;
        if (!block_of(p, out int b, out int r)) return false;
        if (b >= 0 && (other(blocks[b], id) || other(blocks_reserve[b], id))) return true;
        if (r >= 0 && (other(paths[r], id) || other(paths_reserve[r], id))) return true;
        return false;
    }

    private bool route_has_block_of(int r, int[] layer, int id)
    {
        foreach (int b in path_blocks[r])
        {
            if (layer[b] == id) return true;
        }
        return false;
    }

    /// <summary>
    /// Marks that train id stands in the block of p.
    /// </summary>
    public void occupy(int p, int id)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0) blocks[b] = id;
        if (r >= 0) paths[r] = id;
    }

    /// <summary>
    /// Frees the block of p, whoever holds it (with the switch locks of the train that held it).
    /// </summary>
    public void deoccupy(int p)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0)
        {
            int holder = blocks[b];
            blocks[b] = -1;
            if (holder != -1) release_switches(b, holder, false);
        }
        if (r >= 0) paths[r] = -1;
    }

    /// <summary>
    /// Frees the block of p if train id holds it.
    /// </summary>
    public void deoccupy(int p, int id)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0)
        {
            if (blocks[b] == id) blocks[b] = -1;
            release_switches(b, id, false);
        }
        if (r >= 0 && paths[r] == id && !route_has_block_of(r, blocks, id)) paths[r] = -1;
    }

    /// <summary>
    /// Train id has left the block of p: frees its occupation and booking there and unlocks the
    /// switches of that block it had set.
    /// </summary>
    public void deoccupy_and_switch(int p, int id)
    {
        deoccupy(p, id);
        dereserve(p, id);
        if (block_of(p, out int b, out int r) && b >= 0) release_switches(b, id, true);
    }

    /// <summary>
    /// Books the block of p for train id, if no other train has booked it.
    /// </summary>
    public void reserve(int p, int id)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0 && !other(blocks_reserve[b], id)) blocks_reserve[b] = id;
        if (r >= 0 && !other(paths_reserve[r], id)) paths_reserve[r] = id;
    }

    /// <summary>
    /// Cancels train id's booking of the block of p.
    /// </summary>
    public void dereserve(int p, int id)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0)
        {
            if (blocks_reserve[b] == id) blocks_reserve[b] = -1;
            release_switches(b, id, false);
        }
        if (r >= 0 && paths_reserve[r] == id && !route_has_block_of(r, blocks_reserve, id)) paths_reserve[r] = -1;
    }

    /// <summary>
    /// Cancels any booking of the block of p.
    /// </summary>
    public void dereserve_full(int p)
    {
        if (!block_of(p, out int b, out int r)) return;
        if (b >= 0)
        {
            int holder = blocks_reserve[b];
            blocks_reserve[b] = -1;
            if (holder != -1) release_switches(b, holder, false);
        }
        if (r >= 0) paths_reserve[r] = -1;
    }

    /// <summary>
    /// Unlocks the switches of block b set for train id: always when 'always', otherwise only
    /// once id neither stands in nor has booked that block.
    /// </summary>
    private void release_switches(int b, int id, bool always)
    {
        if (!always && (blocks[b] == id || blocks_reserve[b] == id)) return;
        foreach (int k in block_switches[b])
        {
            if (switch_last_switcher[k] == id) switch_last_switcher[k] = -1;
        }
    }

    /// <summary>
    /// True when anyone stands in the block (or the route) of p.
    /// </summary>
    public bool checkoccupation(int p)
    {
        if (valid(p) && is_dead_end(p)) return true;
        if (!block_of(p, out int b, out int r)) return false;
        return (b >= 0 && blocks[b] != -1) || (r >= 0 && paths[r] != -1);
    }

    /// <summary>
    /// True when the block or route of p is taken or booked by a train other than id, or a
    /// station blocker closes its entrance for id.
    /// </summary>
    public bool checkoccupation_and_reservation(int p, int id)
    {
        if (check_block_held_by_other(p, id)) return true;
        if (valid(p) && entrance_blocker[p] != 255 && entrance_blocker[p] < stationBlockers.Length
            && stationBlockers[entrance_blocker[p]] != null && stationBlockers[entrance_blocker[p]].CheckBlockerState(id))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The same test over the whole route of p: every block of that route, and the route.
    /// </summary>
    public bool checkoccupation_and_reservation_full_block(int p, int id)
    {
        if (checkoccupation_and_reservation(p, id)) return true;
        if (!block_of(p, out int b, out int r) || r < 0) return false;
        foreach (int blk in path_blocks[r])
        {
            if (other(blocks[blk], id) || other(blocks_reserve[blk], id)) return true;
        }
        return false;
    }

    public bool checkoccupation_by_blocker(int p)
    {
        if (valid(p) && is_dead_end(p)) return true;
        if (!block_of(p, out int b, out int r)) return false;
        return b >= 0 && (blocks[b] == blocker_id || blocks_reserve[b] == blocker_id);
    }

    /// <summary>
    /// The id standing in the block (or route) of p, -1 when free.
    /// </summary>
    public int checkoccupator(int p)
    {
        if (valid(p) && is_dead_end(p)) return blocker_id;
        if (!block_of(p, out int b, out int r)) return -1;
        if (b >= 0 && blocks[b] != -1) return blocks[b];
        if (r >= 0 && paths[r] != -1) return paths[r];
        return -1;
    }

    /// <summary>
    /// The id standing in the block of p, else the one that booked it, else -1.
    /// </summary>
    public int checkoccupator_and_reservator(int p)
    {
        int id = checkoccupator(p);
        if (id != -1) return id;
        if (!block_of(p, out int b, out int r)) return -1;
        if (b >= 0 && blocks_reserve[b] != -1) return blocks_reserve[b];
        if (r >= 0 && paths_reserve[r] != -1) return paths_reserve[r];
        return -1;
    }

    /// <summary>
    /// True when the block of p holds no switch.
    /// </summary>
    public bool check_if_block_is_simple(int p)
    {
        if (!block_of(p, out int b, out int r) || b < 0) return true;
        return block_switches[b].Count == 0;
    }

    // =====================================================================================
    // Switches
    // =====================================================================================

    /// <summary>
    /// Whether train id may set switch k now: the switch is not set for another train, and no
    /// other train stands in or has booked its block.
    /// </summary>
    private bool can_set_switch(int k, int id)
    {
        if (other(switch_last_switcher[k], id)) return false;
        int b = switch_block[k];
        if (b >= 0 && (other(blocks[b], id) || other(blocks_reserve[b], id))) return false;
        return true;
    }

    private void set_switch_state(int k, int state, int id)
    {
        switch_state[k] = state;
        if (id != -1) switch_last_switcher[k] = id;
        if (k == switch_num && cur_switch >= 0) switch_info[0] = state;
    }

    private bool station_type_matches(int type, int pref)
    {
        if (pref == 0) return false;
        if (pref == 1 || pref == -1) return type == 1 || type == 2;
        return type == pref;
    }

    /// <summary>
    /// How good the way through switch sw set to 'state' is for the route: 0 unusable (dead end,
    /// no power for an electric train), then more for a way that goes on beyond its signal, that
    /// is free, and that enters a wanted station.
    /// </summary>
    private int evaluate_way(int sw, int inc, int state, Route route, out bool enters_station)
    {
        int k = is_switch[sw];
        int saved = switch_state[k];
        switch_state[k] = state;
        Walk w = walk(sw, inc, null, route.id);
        enters_station = false;
        int score = 0;
        if (!w.dead && !(route.is_electric && w.min_elec < 0.5f))
        {
            score = 1;
            int bp = block_point_after(w.sig, w.inc);
            Walk w2 = walk(w.sig, w.inc, null, int.MinValue);
            if (!w2.dead) score += 1;
            if (route.crazy || (!w.busy && !checkoccupation_and_reservation(bp, route.id))) score += 2;
            if (station_border[w.sig] == w.inc && station_type_matches(station_type[w.sig][0], route.pref))
            {
                enters_station = true;
                score += 4;
            }
        }
        switch_state[k] = saved;
        return score;
    }

    /// <summary>
    /// Sets the facing switch at sw (moving inc) for the route, if the train may set it.
    /// </summary>
    private void route_switch(int sw, int inc, Route route)
    {
        int k = is_switch[sw];
        if (!can_set_switch(k, route.id)) return;
        int cur = switch_state[k];
        int score_cur = evaluate_way(sw, inc, cur, route, out bool st_cur);
        int score_other = evaluate_way(sw, inc, 1 - cur, route, out bool st_other);
        int choice = cur;
        if (route.mode == ROUTE_FIX)
        {
            if (score_cur == 0 && score_other > 0) choice = 1 - cur;
        }
        else if (route.mode == ROUTE_OTHER)
        {
            if (score_other > 0) choice = 1 - cur;
        }
        else if (route.crazy)
        {
            if (score_cur > 0 && score_other > 0) choice = Random.value < 0.5f ? 0 : 1;
            else if (score_other > 0) choice = 1 - cur;
        }
        else
        {
            if (score_other > score_cur) choice = 1 - cur;
            else if (score_other == score_cur && score_cur > 0 && Random.value < 0.5f) choice = 1 - cur;
        }
        set_switch_state(k, choice, route.id);
    }

    private Route make_route(int id, bool is_electric, int pref, int mode)
    {
        Route r = new Route();
        r.id = id;
        r.is_electric = is_electric;
        r.pref = pref;
        r.mode = mode;
        return r;
    }

    /// <summary>
    /// At the signal cur: sets the switches of the block ahead towards a free way (electrified
    /// for an electric train) and returns the block point behind the next signal, given in
    /// next_semaphore.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point(int cur, int inc, int id, bool is_electric, bool reversing, out int next_semaphore)
    {
        init();
        Walk w = walk(cur, inc, make_route(id, is_electric, 0, ROUTE_FREE), id);
        next_semaphore = w.sig;
        return walk_target(w);
    }

    /// <summary>
    /// The same, preferring ways into passenger stations of the train's type (1: types 1 and 2).
    /// When the way enters such a station, its track is booked at once and given in
    /// reserved_point (released by the train at its stop), if the train holds no such booking.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_1_2_priority(int cur, int inc, int id, bool is_electric, bool reversing, int station_type_to_use, out int next_semaphore, ref int reserved_point)
    {
        init();
        int pref = reversing ? 0 : (station_type_to_use == 2 ? 2 : 1);
        Walk w = walk(cur, inc, make_route(id, is_electric, pref, ROUTE_FREE), id);
        next_semaphore = w.sig;
        int bp = walk_target(w);
        if (pref != 0 && !w.dead && reserved_point == -1 && station_border[w.sig] == w.inc
            && station_type_matches(station_type[w.sig][0], pref) && !checkoccupation_and_reservation(bp, id))
        {
            reserve(bp, id);
            reserved_point = bp;
        }
        return bp;
    }

    /// <summary>
    /// The crazy train: switches set at random, free or not (only dead ends are avoided).
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_crazy(int cur, int inc, int id, out int next_semaphore)
    {
        init();
        Route r = make_route(id, false, 0, ROUTE_FREE);
        r.crazy = true;
        Walk w = walk(cur, inc, r, id);
        next_semaphore = w.sig;
        return walk_target(w);
    }

    /// <summary>
    /// The same as the free way, preferring ways into cargo stations (type 3).
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority(int cur, int inc, int id, bool is_electric, bool reversing, out int next_semaphore)
    {
        init();
        Walk w = walk(cur, inc, make_route(id, is_electric, reversing ? 0 : 3, ROUTE_FREE), id);
        next_semaphore = w.sig;
        return walk_target(w);
    }

    /// <summary>
    /// Service trains: as station_3_priority; was_switch_in_same_direction tells that the way
    /// passed facing switches and kept straight on through all of them (the train then makes a
    /// service stop).
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority_service(int cur, int inc, int id, bool is_electric, bool reversing, out int next_semaphore, out bool was_switch_in_same_direction)
    {
        init();
        Walk w = walk(cur, inc, make_route(id, is_electric, reversing ? 0 : 3, ROUTE_FREE), id);
        next_semaphore = w.sig;
        was_switch_in_same_direction = w.passed_switch && w.all_straight;
        return walk_target(w);
    }

    /// <summary>
    /// Sets in advance the switches of the block behind the next signal sem (unless another train
    /// holds that block) and returns the block point one signal further. need_early_reserve
    /// tells a passenger train (sidePassengerStations levels) that a switch there could lead it
    /// into a passenger station but is not set that way yet: the train then keeps asking
    /// early_switch_before_end_station.
    /// </summary>
    public int early_set_switch_to_free_way(int sem, int inc, int id, bool is_electric, int station_type_to_use, out bool need_early_reserve)
    {
        init();
        Walk w = walk(sem, inc, make_route(id, is_electric, 0, ROUTE_FREE), id);
        need_early_reserve = false;
        if (sidePassengerStations && station_type_to_use <= 2)
        {
            need_early_reserve = find_station_switch(sem, inc, 1, out int sw, out int st, out int sbp);
        }
        return walk_target(w);
    }

    /// <summary>
    /// The same, preferring cargo stations.
    /// </summary>
    public int early_set_switch_to_free_way_station_3_priority(int sem, int inc, int id, bool is_electric)
    {
        init();
        return walk_target(walk(sem, inc, make_route(id, is_electric, 3, ROUTE_FREE), id));
    }

    /// <summary>
    /// Looks in the block behind the signal sem for a facing switch whose other position would
    /// lead to a station of the wanted type at the next signal. Gives the switch point, that
    /// position and the station's block point.
    /// </summary>
    private bool find_station_switch(int sem, int inc, int pref, out int sw, out int state, out int station_bp)
    {
        sw = -1;
        state = 0;
        station_bp = -1;
        Route probe = make_route(int.MinValue + 1, false, pref, ROUTE_FREE);
        probe.crazy = true;
        int p = sem, i = inc;
        for (int c = 0; c < point_count + 16; c++)
        {
            if (is_facing_switch(p, i))
            {
                int k = is_switch[p];
                int other_state = 1 - switch_state[k];
                evaluate_way(p, i, switch_state[k], probe, out bool st_now);
                if (st_now) return false;
                evaluate_way(p, i, other_state, probe, out bool st_other);
                if (st_other)
                {
                    sw = p;
                    state = other_state;
                    int saved = switch_state[k];
                    switch_state[k] = other_state;
                    station_bp = walk_target(walk(p, i, null, int.MinValue));
                    switch_state[k] = saved;
                    return true;
                }
            }
            if (forward_link(p, i) == p) return false;
            step(p, i, out int q, out int qi);
            p = q;
            i = qi;
            if (semaphore[p] != -1 || station_border[p] == -10) return false;
        }
        return false;
    }

    /// <summary>
    /// For a passenger train waiting to be let into a station: sets the switch behind the signal
    /// sem towards the station when that is possible now and returns the station's block point
    /// (to be booked). -1: not possible yet, try later; -2: there is no such switch, give up.
    /// </summary>
    public int early_switch_before_end_station(int sem, int inc, int id)
    {
        init();
        if (!valid(sem)) return -2;
        if (!find_station_switch(sem, inc, 1, out int sw, out int state, out int station_bp)) return -2;
        int k = is_switch[sw];
        if (!can_set_switch(k, id)) return -1;
        if (checkoccupation_and_reservation(station_bp, id)) return -1;
        set_switch_state(k, state, id);
        return station_bp;
    }

    /// <summary>
    /// Checks the way behind the next signal sem again: a switch leading into a dead end is
    /// turned to its other way when that one is usable.
    /// </summary>
    public void check_if_need_to_turn(int sem, int inc, int id)
    {
        init();
        if (!valid(sem)) return;
        walk(sem, inc, make_route(id, false, 0, ROUTE_FIX), id);
    }

    /// <summary>
    /// The same for an electric train: a way without power counts as unusable too.
    /// </summary>
    public void check_if_need_to_turn_electric(int sem, int inc, int id)
    {
        init();
        if (!valid(sem)) return;
        walk(sem, inc, make_route(id, true, 0, ROUTE_FIX), id);
    }

    /// <summary>
    /// Side stations: turns the switches the train will meet to their other way, in the block
    /// behind the signal sem (full_block) or, when that block has no switch, in the block after
    /// it. The switches stay set for the train until it has passed them.
    /// </summary>
    public void set_switch_to_other_direction(int sem, int inc, int id, bool full_block)
    {
        init();
        if (!valid(sem)) return;
        int from = sem, i = inc;
        if (!full_block)
        {
            Walk w = walk(sem, inc, null, int.MinValue);
            if (w.dead) return;
            from = w.sig;
            i = w.inc;
        }
        walk(from, i, make_route(id, false, 0, ROUTE_OTHER), id);
    }

    /// <summary>
    /// The player throws switch switch_num, the switch ahead of the main train. Refused while
    /// another train stands in or has booked its block, or the switch is set for another train.
    /// </summary>
    public void switch_switch(int switch_num, int inc)
    {
        init();
        if (cur_switch < 0 || switch_num < 0 || switch_num >= switch_state.Length) return;
        int id = main_train_id();
        if (!can_set_switch(switch_num, id)) return;
        set_switch_state(switch_num, 1 - switch_state[switch_num], id);
        switch_info[0] = switch_state[switch_num];
        switch_info[5] = branch_route(switch_point_number[switch_num], switch_increment[switch_point_number[switch_num]]);
    }

    private int main_train_id()
    {
        return train != null ? train.train_id : 0;
    }

    /// <summary>
    /// Finds the facing switch ahead of the main train (up to 1500 along the set way) and keeps
    /// cur_switch, switch_num, switch_side_last and switch_info up to date. The lock the player
    /// put on a switch is lifted when it is no longer the switch ahead.
    /// </summary>
    private void track_main_train_switch()
    {
        if (train == null || !initialized) return;
        int p = train.cur, inc = train.increment == 0 ? 1 : train.increment;
        if (!valid(p)) return;
        int found = -1, found_inc = inc;
        float dist = 0;
        for (int c = 0; c < point_count + 16 && dist < 1500f; c++)
        {
            if (is_facing_switch(p, inc))
            {
                found = p;
                found_inc = inc;
                break;
            }
            if (forward_link(p, inc) == p) break;
            step(p, inc, out int q, out int qi);
            dist += Vector3.Distance(points[p], points[q]);
            p = q;
            inc = qi;
        }
        if (found != cur_switch)
        {
            if (cur_switch >= 0 && is_switch[cur_switch] >= 0 && switch_last_switcher[is_switch[cur_switch]] == main_train_id())
            {
                switch_last_switcher[is_switch[cur_switch]] = -1;
            }
            cur_switch = found;
            if (found >= 0)
            {
                switch_side_last = branch_side(found, found_inc);
                switch_info[5] = branch_route(found, found_inc);
            }
        }
        if (found >= 0)
        {
            int k = is_switch[found];
            switch_num = k;
            switch_info[0] = switch_state[k];
            switch_info[1] = k;
            switch_info[2] = found;
            switch_info[3] = found_inc;
            switch_info[4] = switch_side_last;
        }
        else
        {
            switch_info[0] = 0;
            for (int i = 1; i < switch_info.Length; i++) switch_info[i] = -1;
        }
    }

    /// <summary>
    /// 1 when the branch of the switch at sw (facing inc) goes off to the right, else -1.
    /// </summary>
    private int branch_side(int sw, int inc)
    {
        int k = is_switch[sw];
        int saved = switch_state[k];
        switch_state[k] = 0;
        Vector3 a = point_ahead(sw, inc, 5) - points[sw];
        switch_state[k] = 1;
        Vector3 b = point_ahead(sw, inc, 5) - points[sw];
        switch_state[k] = saved;
        return a.z * b.x - a.x * b.z > 0 ? 1 : -1;
    }

    private Vector3 point_ahead(int p, int inc, int count)
    {
        for (int c = 0; c < count; c++)
        {
            if (forward_link(p, inc) == p) break;
            step(p, inc, out int q, out int qi);
            p = q;
            inc = qi;
        }
        return points[p];
    }

    /// <summary>
    /// The route (paths index) the branch of the switch at sw leads into, when it differs from
    /// the switch's own route; -1 otherwise.
    /// </summary>
    private int branch_route(int sw, int inc)
    {
        int k = is_switch[sw];
        int saved = switch_state[k];
        switch_state[k] = 1;
        int own = points_path[sw];
        int result = -1;
        int p = sw, i = inc;
        bool after_signal = false;
        for (int c = 0; c < 400; c++)
        {
            if (forward_link(p, i) == p) break;
            step(p, i, out int q, out int qi);
            p = q;
            i = qi;
            if (points_path[p] >= 0 && points_path[p] != own)
            {
                result = points_path[p];
                break;
            }
            if (semaphore[p] != -1)
            {
                if (after_signal) break;
                after_signal = true;
            }
        }
        switch_state[k] = saved;
        return result;
    }

    // =====================================================================================
    // Stations
    // =====================================================================================

    private bool valid_track(int s0, int k0)
    {
        if (!initialized) init();
        return s0 >= 0 && s0 < st_points.Length && k0 >= 0 && k0 < st_points[s0].Length;
    }

    private float track_length(int s0, int k0)
    {
        float[] d = st_dist[s0][k0];
        return d[d.Length - 1];
    }

    /// <summary>
    /// The point of track (s0,k0) at distance dist from its first border point.
    /// </summary>
    private Vector3 position_on_track(int s0, int k0, float dist)
    {
        int[] list = st_points[s0][k0];
        float[] d = st_dist[s0][k0];
        if (list.Length == 1 || dist <= 0) return points[list[0]];
        for (int i = 1; i < list.Length; i++)
        {
            if (d[i] >= dist)
            {
                float seg = d[i] - d[i - 1];
                float t = seg > 0 ? (dist - d[i - 1]) / seg : 0;
                return Vector3.Lerp(points[list[i - 1]], points[list[i]], t);
            }
        }
        return points[list[list.Length - 1]];
    }

    /// <summary>
    /// Projects pos on track (s0,k0): the distance along the track of the nearest track point and
    /// how far pos is from it.
    /// </summary>
    private float project_on_track(int s0, int k0, Vector3 pos, out float along)
    {
        int[] list = st_points[s0][k0];
        float[] d = st_dist[s0][k0];
        along = 0;
        if (list.Length == 1) return Vector3.Distance(pos, points[list[0]]);
        float best = float.MaxValue;
        for (int i = 1; i < list.Length; i++)
        {
            Vector3 a = points[list[i - 1]], b = points[list[i]];
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            float t = len2 > 0 ? Mathf.Clamp01(Vector3.Dot(pos - a, ab) / len2) : 0;
            float dist = Vector3.Distance(pos, a + ab * t);
            if (dist < best)
            {
                best = dist;
                along = d[i - 1] + (d[i] - d[i - 1]) * t;
            }
        }
        return best;
    }

    /// <summary>
    /// Percent (0..100) of track (s0,k0) at which pos lies, or -1 when pos is not on that track.
    /// </summary>
    private float percent_on_track(int s0, int k0, Vector3 pos)
    {
        float off = project_on_track(s0, k0, pos, out float along);
        if (off > track_tolerance) return -1;
        float len = track_length(s0, k0);
        return len > 0 ? along / len * 100f : 0;
    }

    /// <summary>
    /// True when there is no wagon on track (s0,k0) between the distances d0 and d1.
    /// </summary>
    private bool track_free_between(int s0, int k0, float d0, float d1)
    {
        if (d1 < d0)
        {
            float t = d0;
            d0 = d1;
            d1 = t;
        }
        int[] list = st_points[s0][k0];
        float[] d = st_dist[s0][k0];
        Vector3 prev = position_on_track(s0, k0, d0);
        for (int i = 0; i < list.Length; i++)
        {
            if (d[i] <= d0) continue;
            Vector3 next = d[i] >= d1 ? position_on_track(s0, k0, d1) : points[list[i]];
            if (!check_path_is_free_between_two_points(prev, next)) return false;
            prev = next;
            if (d[i] >= d1) break;
        }
        return true;
    }

    public float calculate_station_legth(int s0, int k0)
    {
        return valid_track(s0, k0) ? track_length(s0, k0) : 0f;
    }

    /// <summary>
    /// Looks for a stretch of track (s0,k0), length long (plus 2 of room), with no wagon on it.
    /// start and end give the stretch in percent; false when there is none.
    /// </summary>
    public bool check_path_is_free_between_two_points_and_return_params(float length, int s0, int k0, out int start, out int end)
    {
        start = 0;
        end = 100;
        if (!valid_track(s0, k0)) return false;
        float len = track_length(s0, k0);
        float need = length + 2f;
        if (len <= 0 || need > len) return false;
        float stepd = Mathf.Max(1f, len / 50f);
        for (float x = 0; x + need <= len + 0.001f; x += stepd)
        {
            if (track_free_between(s0, k0, x, x + need))
            {
                start = Mathf.Clamp(Mathf.FloorToInt(x / len * 100f), 0, 100);
                end = Mathf.Clamp(Mathf.CeilToInt((x + need) / len * 100f), 0, 100);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when there is no wagon on track (s0,k0) between start and end percent.
    /// </summary>
    public bool check_station_is_free_between_two_points(int s0, int k0, int start, int end)
    {
        if (!valid_track(s0, k0)) return false;
        float len = track_length(s0, k0);
        return track_free_between(s0, k0, len * Mathf.Clamp(start, 0, 100) / 100f, len * Mathf.Clamp(end, 0, 100) / 100f);
    }

    /// <summary>
    /// The span in percent that a train from head to tail covers on track (s0,k0); 0..100 when
    /// the track does not exist.
    /// </summary>
    public void get_station_position_params(Vector3 head, Vector3 tail, int s0, int k0, out int start, out int end)
    {
        start = 0;
        end = 100;
        if (!valid_track(s0, k0)) return;
        float len = track_length(s0, k0);
        if (len <= 0) return;
        project_on_track(s0, k0, head, out float a);
        project_on_track(s0, k0, tail, out float b);
        start = Mathf.Clamp(Mathf.FloorToInt(Mathf.Min(a, b) / len * 100f), 0, 100);
        end = Mathf.Clamp(Mathf.CeilToInt(Mathf.Max(a, b) / len * 100f), 0, 100);
    }

    /// <summary>
    /// World position of the middle of the span start..end (percent) of station s1, track k1
    /// (1-based; a track of -1 means the first one).
    /// </summary>
    public Vector3 targetpos(int s1, int k1, float start, float end)
    {
        int s0 = s1 - 1, k0 = k1 > 0 ? k1 - 1 : 0;
        if (!valid_track(s0, k0)) return Vector3.zero;
        float len = track_length(s0, k0);
        return position_on_track(s0, k0, len * (start + end) * 0.5f / 100f);
    }

    /// <summary>
    /// The station and track (1-based) a train standing at cur is on: cur itself, then up to
    /// search points behind it (back != 0) and ahead of it. type and side are the station
    /// type and platform side at the track's border. 0 everywhere when it is on no station.
    /// </summary>
    public void station_init(int search, int cur, int inc, int back, out int station, out int path, out int type, out int side)
    {
        init();
        station = 0;
        path = 0;
        type = 0;
        side = 0;
        if (!valid(cur)) return;
        int found = point_station[cur] >= 0 ? cur : -1;
        for (int dir = back != 0 ? -1 : 1; found < 0 && dir <= 1; dir += 2)
        {
            int p = cur, i = dir * (inc == 0 ? 1 : inc);
            for (int c = 0; c < search && found < 0; c++)
            {
                if (forward_link(p, i) == p) break;
                step(p, i, out int q, out int qi);
                p = q;
                i = qi;
                if (point_station[p] >= 0) found = p;
            }
        }
        if (found < 0) return;
        int s0 = point_station[found], k0 = point_station_path[found];
        station = s0 + 1;
        path = k0 + 1;
        int border = st_points[s0][k0][0];
        type = station_type[border][0];
        side = station_side[border][0];
    }

    /// <summary>
    /// The station (1-based) the point p lies on, with its track in path; 0 when none.
    /// </summary>
    public int station_num_by_point(int p, out int path)
    {
        init();
        path = 0;
        if (!valid(p) || point_station[p] < 0) return 0;
        path = point_station_path[p] + 1;
        return point_station[p] + 1;
    }

    /// <summary>
    /// True when point p lies on station 'station', track 'path' (1-based; path 0 or -1: any
    /// track of the station).
    /// </summary>
    public bool check_train_point_is_on_station(int p, int station, int path)
    {
        init();
        if (!valid(p)) return false;
        int s0 = station - 1;
        if (s0 < 0 || s0 >= st_points.Length) return false;
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (path > 0 && k0 != path - 1) continue;
            if (st_index[s0][k0].ContainsKey(p)) return true;
        }
        return false;
    }

    /// <summary>
    /// The target n of controls, or null.
    /// </summary>
    private Targets get_target(int n)
    {
        controls c = controls.CTRL;
        if (c == null || c.targets == null || n < 0 || n >= c.targets.Length) return null;
        return c.targets[n];
    }

    private MainTrain main_train()
    {
        if (train != null) return train;
        return controls.CTRL != null ? controls.CTRL.train : null;
    }

    /// <summary>
    /// True when both ends of the main train are on one station track, sticking out by no more
    /// than lengthExceeding in all (any negative value: not at all).
    /// </summary>
    public bool check_train_is_on_station(float lengthExceeding = -1f)
    {
        init();
        MainTrain t = main_train();
        if (t == null) return false;
        float allowed = Mathf.Max(0f, lengthExceeding);
        for (int s0 = 0; s0 < st_points.Length; s0++)
        {
            for (int k0 = 0; k0 < st_points[s0].Length; k0++)
            {
                float off_head = project_on_track(s0, k0, t.pos, out float a);
                float off_tail = project_on_track(s0, k0, t.pos_for_reverse, out float b);
                if (off_head > track_tolerance + allowed || off_tail > track_tolerance + allowed) continue;
                float over = Mathf.Max(0f, off_head - track_tolerance) + Mathf.Max(0f, off_tail - track_tolerance);
                if (over <= allowed) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when both ends of the main train lie within start..end percent of station s1, track
    /// k1 (1-based; track -1 or 0: any track).
    /// </summary>
    public bool check_train_is_on_station(int s1, int k1, float start, float end)
    {
        init();
        MainTrain t = main_train();
        if (t == null) return false;
        return span_on_station(s1, k1, start, end, new Vector3[] { t.pos, t.pos_for_reverse }, out float lo, out float hi);
    }

    /// <summary>
    /// True when every position lies on one track of station s1 (track k1, or any track when k1
    /// is 0 or less) within start..end percent; lo and hi give the span they cover.
    /// </summary>
    private bool span_on_station(int s1, int k1, float start, float end, Vector3[] positions, out float lo, out float hi)
    {
        lo = 0;
        hi = 0;
        int s0 = s1 - 1;
        if (s0 < 0 || s0 >= st_points.Length || positions.Length == 0) return false;
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (k1 > 0 && k0 != k1 - 1) continue;
            bool ok = true;
            lo = 100;
            hi = 0;
            foreach (Vector3 pos in positions)
            {
                float pc = percent_on_track(s0, k0, pos);
                if (pc < 0 || pc < start - 0.5f || pc > end + 0.5f)
                {
                    ok = false;
                    break;
                }
                lo = Mathf.Min(lo, pc);
                hi = Mathf.Max(hi, pc);
            }
            if (ok) return true;
        }
        return false;
    }

    /// <summary>
    /// True when the head or the tail of the main train is on station s1 (track k1; any track
    /// when k1 is 0 or less).
    /// </summary>
    public bool check_train_is_near_right_station(int s1, int k1)
    {
        init();
        MainTrain t = main_train();
        if (t == null) return false;
        return span_on_station(s1, k1, 0, 100, new Vector3[] { t.pos }, out float a, out float b)
            || span_on_station(s1, k1, 0, 100, new Vector3[] { t.pos_for_reverse }, out a, out b);
    }

    /// <summary>
    /// Both axles of every wagon in the list.
    /// </summary>
    private Vector3[] wagon_axles(TrainCollisionMain[] wagons, int count)
    {
        Vector3[] result = new Vector3[count * 2];
        for (int i = 0; i < count; i++)
        {
            Transform tr = wagons[i].transform;
            result[2 * i] = tr.position;
            result[2 * i + 1] = tr.position + tr.forward * wagons[i].second_axis;
        }
        return result;
    }

    private bool wagons_in_target(Targets t, TrainCollisionMain[] wagons, int count)
    {
        if (t == null || wagons == null || count <= 0) return false;
        for (int i = 0; i < count; i++) if (wagons[i] == null) return false;
        float start = t.check_free_part ? 0 : t.start;
        float end = t.check_free_part ? 100 : t.end;
        if (!span_on_station(t.station, t.path, start, end, wagon_axles(wagons, count), out float lo, out float hi)) return false;
        t.start_checked = lo;
        t.end_checked = hi;
        return true;
    }

    /// <summary>
    /// True when every wagon of target n stands still within its span (the whole track for a
    /// check_free_part target); the span they cover goes to start_checked/end_checked.
    /// </summary>
    public bool check_wagons_is_on_station(int targetNum)
    {
        init();
        Targets t = get_target(targetNum);
        if (t == null || t.wagons_tc == null) return false;
        for (int i = 0; i < t.wagons_tc.Length; i++)
            if (t.wagons_tc[i] != null && wagon_speed(t.wagons_tc[i]) >= 0.001f) return false;
        return wagons_in_target(t, t.wagons_tc, t.wagons_tc.Length);
    }

    /// <summary>
    /// Speed of the train that moves the wagon now (collision_type 0 main, 1 free, 2 dummy).
    /// </summary>
    private static float wagon_speed(TrainCollisionMain tc)
    {
        if (tc.collision_type == 0 && tc.mtcur != null) return tc.mtcur.speed;
        if (tc.collision_type == 2 && tc.dt != null) return tc.dt.speed;
        return tc.ftcur != null ? tc.ftcur.speed : 0f;
    }

    /// <summary>
    /// True when every wagon of the main train stands within the span of target n.
    /// </summary>
    public bool check_wagons_of_maintrain_is_on_station(int targetNum)
    {
        init();
        MainTrain m = main_train();
        if (m == null || m.wagon_tc == null) return false;
        return wagons_in_target(get_target(targetNum), m.wagon_tc, Mathf.Min(m.Real_wagon_count, m.wagon_tc.Length));
    }

    /// <summary>
    /// Station type of the track of target n (-1 when it has none).
    /// </summary>
    public int get_station_type_by_target_num(int targetNum)
    {
        init();
        Targets t = get_target(targetNum);
        if (t == null) return -1;
        int s0 = t.station - 1, k0 = t.path > 0 ? t.path - 1 : 0;
        if (!valid_track(s0, k0)) return -1;
        return station_type[st_points[s0][k0][0]][0];
    }

    /// <summary>
    /// True when target n's span lies nearer the track's first border point than its last.
    /// </summary>
    public bool IsTargetStartIsCloserToStationStart(int targetNum)
    {
        Targets t = get_target(targetNum);
        if (t == null) return true;
        return t.start <= 100f - t.end;
    }

    /// <summary>
    /// Books station s1's track k1 (1-based; -1: the first track that is free) for train id:
    /// its routes and blocks. False when another train holds any of it.
    /// </summary>
    public bool reserve_station_path(int s1, int k1, int id)
    {
        init();
        int s0 = s1 - 1;
        if (s0 < 0 || s0 >= st_points.Length) return false;
        if (k1 > 0) return reserve_track(s0, k1 - 1, id);
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (track_reserved_by(s0, k0, id)) return true;
        }
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (reserve_track(s0, k0, id)) return true;
        }
        return false;
    }

    /// <summary>
    /// True when train id holds the booking of station s1's track k1 (any track for -1).
    /// </summary>
    public bool check_reserve_station_path(int s1, int k1, int id)
    {
        init();
        int s0 = s1 - 1;
        if (s0 < 0 || s0 >= st_points.Length) return false;
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (k1 > 0 && k0 != k1 - 1) continue;
            if (track_reserved_by(s0, k0, id)) return true;
        }
        return false;
    }

    /// <summary>
    /// Cancels train id's booking of station s1's track k1 (all tracks of the station for -1).
    /// </summary>
    public void dereserve_station_path(int s1, int k1, int id)
    {
        init();
        int s0 = s1 - 1;
        if (s0 < 0 || s0 >= st_points.Length) return;
        for (int k0 = 0; k0 < st_points[s0].Length; k0++)
        {
            if (k1 > 0 && k0 != k1 - 1) continue;
            foreach (int p in st_points[s0][k0])
            {
                int b = points_block[p], r = points_path[p];
                if (b >= 0 && blocks_reserve[b] == id) blocks_reserve[b] = -1;
                if (r >= 0 && paths_reserve[r] == id) paths_reserve[r] = -1;
            }
        }
    }

    private bool reserve_track(int s0, int k0, int id)
    {
        if (!valid_track(s0, k0)) return false;
        foreach (int p in st_points[s0][k0])
        {
            if (semaphore[p] == -1 && check_block_held_by_other(p, id)) return false;
        }
        foreach (int p in st_points[s0][k0])
        {
            if (semaphore[p] != -1) continue;
            int b = points_block[p], r = points_path[p];
            if (b >= 0) blocks_reserve[b] = id;
            if (r >= 0) paths_reserve[r] = id;
        }
        return true;
    }

    private bool track_reserved_by(int s0, int k0, int id)
    {
        bool any = false;
        foreach (int p in st_points[s0][k0])
        {
            if (semaphore[p] != -1) continue;
            int b = points_block[p], r = points_path[p];
            if (b >= 0)
            {
                if (blocks_reserve[b] != id) return false;
                any = true;
            }
            if (r >= 0 && paths_reserve[r] != id) return false;
        }
        return any;
    }

    // =====================================================================================
    // Wagons in the way (rays)
    // =====================================================================================

    private int wagon_ray_mask()
    {
        return ~LayerMask.GetMask("UI", "Ignore Raycast");
    }

    private bool ray_hits_wagon(Vector3 from, Vector3 dir, float dist)
    {
        if (dist <= 0.001f) return false;
        RaycastHit hit;
        if (Physics.Raycast(new Ray(from, dir), out hit, dist, wagon_ray_mask()))
        {
            return hit.collider.CompareTag("wagon") || hit.rigidbody != null;
        }
        return false;
    }

    /// <summary>
    /// True when no wagon lies on the straight line from a to b (taken at wagon height).
    /// </summary>
    public bool check_path_is_free_between_two_points(Vector3 a, Vector3 b)
    {
        Vector3 up = Vector3.up * ray_height;
        Vector3 d = b - a;
        float len = d.magnitude;
        if (len < 0.001f) return true;
        return !ray_hits_wagon(a + up, d / len, len);
    }

    /// <summary>
    /// True when no wagon lies within dist ahead of pos in direction dir.
    /// </summary>
    public bool check_path_is_free_ahead_raycast(Vector3 pos, Vector3 dir, float dist)
    {
        if (dir.magnitude < 0.001f) return true;
        Vector3 n = Vector3.Normalize(dir);
        return !ray_hits_wagon(pos + Vector3.up * ray_height + n * 0.5f, n, dist);
    }

    // =====================================================================================
    // Target display
    // =====================================================================================

    /// <summary>
    /// Asks to show target targetNum as 'type' (-1: hide the target). Requests are handled in
    /// order, one a frame; the newest waits delay seconds, with the old target hidden meanwhile.
    /// </summary>
    public void displaytarget_by_num_queue(int type, int targetNum, float delay = 1f)
    {
        init();
        targets_queue[target_number_last_added] = new Targets_Queue(type, targetNum, delay);
        target_number_last_added = (target_number_last_added + 1) % targets_queue.Length;
        if (target_number_last_added == target_number_cur)
        {
            // the ring is full: the oldest request is dropped
            target_number_cur = (target_number_cur + 1) % targets_queue.Length;
        }
    }

    private void process_display_queue()
    {
        if (target_number_cur == target_number_last_added)
        {
            return;
        }
        Targets_Queue q = targets_queue[target_number_cur];
        if (q == null)
        {
            target_number_cur = (target_number_cur + 1) % targets_queue.Length;
            return;
        }
        if (queue_wait < 0)
        {
            // only the newest request waits its delay; older ones are passed through at once
            bool newest = (target_number_cur + 1) % targets_queue.Length == target_number_last_added;
            queue_wait = newest ? Mathf.Max(0f, q.delay) : 0f;
            target_marker_shown = false;
            apply_visibility();
        }
        queue_wait -= Time.deltaTime;
        if (queue_wait > 0)
        {
            return;
        }
        queue_wait = -1;
        targets_queue[target_number_cur] = null;
        target_number_cur = (target_number_cur + 1) % targets_queue.Length;
        display_target(q.type, q.num);
    }

    /// <summary>
    /// Puts the target marker on target n shown as 'type': the span on its station track, the
    /// wagons or train to fetch, the sorting hill's stop place, or the first snowdrift left.
    /// </summary>
    private void display_target(int type, int n)
    {
        last_type = type;
        target_marker_shown = false;
        Targets t = get_target(n);
        if (type == -1 || t == null)
        {
            apply_visibility();
            return;
        }
        bool have = false;
        Vector3 pos = Vector3.zero;
        if (type == TargetType.train_switch)
        {
            if (braker.BR != null)
            {
                pos = braker.BR.pos_for_target;
                have = true;
            }
        }
        else if (type == TargetType.clear_snow_by_train)
        {
            if (Snowdrifts.SD != null)
            {
                int i = Snowdrifts.SD.GetFirstSnowdriftNotClear();
                if (i >= 0)
                {
                    pos = Snowdrifts.SD.GetSnowdriftPosition(i);
                    have = true;
                }
            }
        }
        else if (type != TargetType.spot_to_target && type != 4 && type != 6 && type != 8 && t.station > 0)
        {
            int s0 = t.station - 1, k0 = t.path > 0 ? t.path - 1 : 0;
            if (valid_track(s0, k0))
            {
                pos = targetpos(t.station, t.path, t.start, t.end);
                station_length = calculate_station_legth(s0, k0);
                have = true;
            }
        }
        if (!have)
        {
            if (t.wagons_tc != null && t.wagons_tc.Length > 0 && t.wagons_tc[0] != null)
            {
                pos = t.wagons_tc[0].transform.position;
                have = true;
            }
            else if (t.gameobject != null)
            {
                pos = t.gameobject.transform.position;
                have = true;
            }
        }
        if (have)
        {
            target_marker.transform.position = pos;
            target_pos_for_signal_arrow = pos;
            target_marker_shown = true;
            place_minimap_target(pos);
        }
        apply_visibility();
    }

    /// <summary>
    /// The map's target sprite (beside the minimap camera; controls shows and hides it) goes over
    /// the target, lifted 10 units so the minimap camera draws it above the track.
    /// </summary>
    private void place_minimap_target(Vector3 pos)
    {
        if (minimap_target == null && GameObject.Find("interface(Clone)") != null)
        {
            minimap_target = GameObject.Find("interface(Clone)").transform.Find("minimap_target");
        }
        if (minimap_target != null)
        {
            pos.y += 10;
            minimap_target.position = pos;
        }
    }

    /// <summary>
    /// Shows or hides the in-world interface objects after their state or the opacity changed.
    /// </summary>
    private void apply_visibility()
    {
        if (target_marker == null)
        {
            return;
        }
        bool on = interface_opacity > 0f;
        set_active(target_marker, on && target_marker_shown);
        set_active(path_highlight, on && path_highlight_shown);
        set_active(repair_highlight, on && repair_highlight_shown);
        set_active(stop_position, on && stop_position_alpha > 0f);
        set_active(direction_arrow, on && direction_arrow_alpha > 0f);
    }

    private static void set_active(GameObject go, bool state)
    {
        if (go != null && go.activeSelf != state)
        {
            go.SetActive(state);
        }
    }

    /// <summary>
    /// Fades the in-world interface objects (target marker, route highlights, stop place,
    /// direction arrow) to opacity a; 0 hides them all.
    /// </summary>
    public void set_interface_objects_opacity(float a)
    {
        interface_opacity = Mathf.Clamp01(a);
        apply_visibility();
    }

    /// <summary>
    /// Highlights the way from fromPoint (moving inc; the train stands at pos) through the points
    /// extraPoints, in order, to targetPoint; -1 means the track of controls' current target.
    /// </summary>
    public void highlight_path_to_station(int fromPoint, int inc, int targetPoint, Vector3 pos, int[] extraPoints)
    {
        init();
        highlighted_points.Clear();
        if (!valid(fromPoint))
        {
            return;
        }
        List<int> goals = new List<int>();
        if (extraPoints != null)
        {
            foreach (int e in extraPoints) if (valid(e)) goals.Add(e);
        }
        HashSet<int> last = new HashSet<int>();
        if (valid(targetPoint))
        {
            last.Add(targetPoint);
        }
        else
        {
            Targets t = get_target(controls.CTRL != null ? controls.CTRL.currentTarget : -1);
            if (t != null && valid_track(t.station - 1, t.path > 0 ? t.path - 1 : 0))
            {
                int[] list = st_points[t.station - 1][t.path > 0 ? t.path - 1 : 0];
                last.Add(list[0]);
                last.Add(list[list.Length - 1]);
            }
        }
        if (last.Count == 0)
        {
            return;
        }
        int p = fromPoint, i = inc == 0 ? 1 : inc;
        highlighted_points.Add(p);
        for (int g = 0; g <= goals.Count; g++)
        {
            HashSet<int> aim = g < goals.Count ? new HashSet<int> { goals[g] } : last;
            List<int> part = find_way(p, i, aim, out int end_inc);
            if (part == null)
            {
                break;
            }
            for (int j = 1; j < part.Count; j++) highlighted_points.Add(part[j]);
            p = part[part.Count - 1];
            i = end_inc;
        }
        path_highlight.transform.position = valid(fromPoint) && pos == Vector3.zero ? points[fromPoint] : pos;
        path_highlight_shown = highlighted_points.Count > 1;
        apply_visibility();
    }

    /// <summary>
    /// The way along the track (any switch position, no turning back) from p moving inc to the
    /// nearest of the aim points, or null.
    /// </summary>
    private List<int> find_way(int p, int inc, HashSet<int> aim, out int end_inc)
    {
        end_inc = inc;
        if (aim.Contains(p))
        {
            return new List<int> { p };
        }
        Dictionary<long, long> from = new Dictionary<long, long>();
        Queue<long> q = new Queue<long>();
        long start = state_key(p, inc);
        from[start] = -1;
        q.Enqueue(start);
        while (q.Count > 0)
        {
            long s = q.Dequeue();
            int sp = (int)(s >> 1), si = (s & 1) == 1 ? 1 : -1;
            int k = is_switch[sp];
            int options = is_facing_switch(sp, si) ? 2 : 1;
            for (int o = 0; o < options; o++)
            {
                int saved = k >= 0 ? switch_state[k] : 0;
                if (options == 2) switch_state[k] = o;
                int q1 = forward_link(sp, si);
                int qi = q1 != sp ? arrival_increment(sp, q1, si) : si;
                if (options == 2) switch_state[k] = saved;
                if (q1 == sp) continue;
                long ns = state_key(q1, qi);
                if (from.ContainsKey(ns)) continue;
                from[ns] = s;
                if (aim.Contains(q1))
                {
                    List<int> way = new List<int>();
                    for (long x = ns; x != -1; x = from[x]) way.Add((int)(x >> 1));
                    way.Reverse();
                    end_inc = qi;
                    return way;
                }
                q.Enqueue(ns);
            }
        }
        return null;
    }

    private static long state_key(int p, int inc)
    {
        return ((long)p << 1) | (inc > 0 ? 1L : 0L);
    }

    public void highlight_target_path_hide()
    {
        highlighted_points.Clear();
        path_highlight_shown = false;
        apply_visibility();
    }

    /// <summary>
    /// Crane mode: highlights the track ahead of the main train along the set switches, where the
    /// recovered wagons will be put (redrawn after a switch or a change of direction).
    /// </summary>
    public void highlight_repair_path()
    {
        init();
        repair_points.Clear();
        MainTrain t = main_train();
        if (t == null || !valid(t.cur))
        {
            return;
        }
        int p = t.cur, inc = t.increment == 0 ? 1 : t.increment;
        float dist = 0;
        repair_points.Add(p);
        while (dist < repair_path_length && forward_link(p, inc) != p && repair_points.Count <= point_count)
        {
            step(p, inc, out int q, out int qi);
            dist += Vector3.Distance(points[p], points[q]);
            p = q;
            inc = qi;
            repair_points.Add(p);
        }
        repair_highlight.transform.position = points[t.cur];
        repair_highlight_shown = true;
        apply_visibility();
    }

    public void highlight_repair_path_hide()
    {
        repair_points.Clear();
        repair_highlight_shown = false;
        apply_visibility();
    }

    public bool highlight_repair_path_state()
    {
        return repair_highlight_shown;
    }

    /// <summary>
    /// Shows (alpha 1) or hides (alpha 0) the mark of the place to stop, from point p1 to p2,
    /// carried by parent (the turntable); fades over half a second.
    /// </summary>
    public IEnumerator ShowStopPosition(int p1, int p2, float alpha, Transform parent)
    {
        init();
        float aim = Mathf.Clamp01(alpha);
        if (aim > 0 && valid(p1) && valid(p2))
        {
            stop_position.transform.parent = parent != null ? parent : transform;
            stop_position.transform.position = (points[p1] + points[p2]) * 0.5f;
            if (Vector3.Distance(points[p1], points[p2]) > 0.01f)
            {
                stop_position.transform.LookAt(points[p2]);
            }
        }
        while (!Mathf.Approximately(stop_position_alpha, aim))
        {
            stop_position_alpha = Mathf.MoveTowards(stop_position_alpha, aim, Time.deltaTime * 2f);
            apply_visibility();
            yield return null;
        }
        stop_position_alpha = aim;
        if (aim == 0)
        {
            stop_position.transform.parent = transform;
        }
        apply_visibility();
    }

    /// <summary>
    /// Shows an arrow at pos pointing at lookAt (alpha 1), or hides it (alpha 0); fades over half
    /// a second.
    /// </summary>
    public IEnumerator SetArrowToShowdirection(Vector3 pos, Vector3 lookAt, float alpha = 1f)
    {
        init();
        float aim = Mathf.Clamp01(alpha);
        if (aim > 0)
        {
            direction_arrow.transform.position = pos;
            if (Vector3.Distance(pos, lookAt) > 0.01f)
            {
                direction_arrow.transform.LookAt(lookAt);
            }
        }
        while (!Mathf.Approximately(direction_arrow_alpha, aim))
        {
            direction_arrow_alpha = Mathf.MoveTowards(direction_arrow_alpha, aim, Time.deltaTime * 2f);
            apply_visibility();
            yield return null;
        }
        direction_arrow_alpha = aim;
        apply_visibility();
    }

    // =====================================================================================
    // Restart, save, load
    // =====================================================================================

    private Blocker[] all_blockers()
    {
        List<Blocker> list = new List<Blocker>();
        GameObject tupiki = GameObject.Find("tupiki");
        if (tupiki)
        {
            list.AddRange(tupiki.GetComponentsInChildren<Blocker>());
        }
        foreach (Blocker b in stationBlockers)
        {
            if (b != null && !list.Contains(b)) list.Add(b);
        }
        return list.ToArray();
    }

    /// <summary>
    /// Back to the start of the level, arrays kept in place: every block and route free, the
    /// switches in their first position and unlocked, no target shown, no highlight; closed
    /// blockers take their blocks again.
    /// </summary>
    public void restart()
    {
        init();
        for (int i = 0; i < blocks.Length; i++) blocks[i] = -1;
        for (int i = 0; i < blocks_reserve.Length; i++) blocks_reserve[i] = -1;
        for (int i = 0; i < paths.Length; i++) paths[i] = -1;
        for (int i = 0; i < paths_reserve.Length; i++) paths_reserve[i] = -1;
        for (int k = 0; k < switch_state.Length; k++)
        {
            switch_state[k] = switch_state_start[k];
            switch_last_switcher[k] = -1;
        }
        for (int i = 0; i < targets_queue.Length; i++) targets_queue[i] = null;
        target_number_cur = 0;
        target_number_last_added = 0;
        last_type = -1;
        queue_wait = -1;
        target_marker_shown = false;
        highlighted_points.Clear();
        path_highlight_shown = false;
        repair_points.Clear();
        repair_highlight_shown = false;
        cur_switch = -1;
        switch_info[0] = 0;
        for (int i = 1; i < switch_info.Length; i++) switch_info[i] = -1;
        foreach (Blocker b in all_blockers())
        {
            if (b.blocked && b.point >= 0) occupy(b.point, blocker_id);
        }
        apply_visibility();
    }

    public void SaveData(ref GameData data)
    {
        init();
        data.PA_last_type = last_type;
        data.PA_target_number_cur = target_number_cur;
        data.PA_target_number_last_added = target_number_last_added;
        data.PA_targets_queue = new Targets_Queue[targets_queue.Length];
        for (int i = 0; i < targets_queue.Length; i++)
        {
            Targets_Queue q = targets_queue[i];
            data.PA_targets_queue[i] = q == null ? null : new Targets_Queue(q.type, q.num, q.delay);
        }
        if (data.switch_state == null) data.switch_state = new List<int>();
        if (data.switch_last_switcher == null) data.switch_last_switcher = new List<int>();
        for (int k = 0; k < switch_state.Length; k++)
        {
            data.switch_state.Add(switch_state[k]);
            data.switch_last_switcher.Add(switch_last_switcher[k]);
        }
        data.blocks = save_layer(blocks, data.blocks);
        data.blocks_reserve = save_layer(blocks_reserve, data.blocks_reserve);
        data.paths = save_layer(paths, data.paths);
        data.paths_reserve = save_layer(paths_reserve, data.paths_reserve);
        if (data.blockersState == null) data.blockersState = new List<string>();
        foreach (Blocker b in all_blockers())
        {
            data.blockersState.Add(b.name + ":" + (b.blocked ? "1" : "0"));
        }
    }

    private static Dictionary<int, int> save_layer(int[] layer, Dictionary<int, int> dict)
    {
        if (dict == null) dict = new Dictionary<int, int>();
        for (int i = 0; i < layer.Length; i++)
        {
            if (layer[i] != -1) dict[i] = layer[i];
        }
        return dict;
    }

    private static void load_layer(int[] layer, Dictionary<int, int> dict)
    {
        for (int i = 0; i < layer.Length; i++) layer[i] = -1;
        if (dict == null) return;
        foreach (KeyValuePair<int, int> e in dict)
        {
            if (e.Key >= 0 && e.Key < layer.Length) layer[e.Key] = e.Value;
        }
    }

    /// <summary>
    /// Applies a save: blockers, occupation and booking of blocks and routes, switch positions
    /// and locks, and the target display queue; arrays are refilled in place.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        init();
        if (data.blockersState != null)
        {
            Blocker[] blockers = all_blockers();
            foreach (string entry in data.blockersState)
            {
                int c = entry.LastIndexOf(':');
                if (c < 0) continue;
                string name = entry.Substring(0, c);
                bool state = entry.Substring(c + 1) == "1";
                foreach (Blocker b in blockers)
                {
                    if (b.name == name) b.Set_blocked(state);
                }
            }
        }
        load_layer(blocks, data.blocks);
        load_layer(blocks_reserve, data.blocks_reserve);
        load_layer(paths, data.paths);
        load_layer(paths_reserve, data.paths_reserve);
        for (int k = 0; k < switch_state.Length; k++)
        {
            if (data.switch_state != null && k < data.switch_state.Count) switch_state[k] = data.switch_state[k] == 1 ? 1 : 0;
            switch_last_switcher[k] = data.switch_last_switcher != null && k < data.switch_last_switcher.Count ? data.switch_last_switcher[k] : -1;
        }
        for (int i = 0; i < targets_queue.Length; i++)
        {
            Targets_Queue q = data.PA_targets_queue != null && i < data.PA_targets_queue.Length ? data.PA_targets_queue[i] : null;
            targets_queue[i] = q == null ? null : new Targets_Queue(q.type, q.num, q.delay);
        }
        target_number_cur = Mathf.Clamp(data.PA_target_number_cur, 0, targets_queue.Length - 1);
        target_number_last_added = Mathf.Clamp(data.PA_target_number_last_added, 0, targets_queue.Length - 1);
        last_type = data.PA_last_type;
        queue_wait = -1;
        cur_switch = -1;
        track_main_train_switch();
        // the marker that was shown comes back when nothing else is waiting to be shown
        if (last_type != -1 && target_number_cur == target_number_last_added && controls.CTRL != null)
        {
            displaytarget_by_num_queue(last_type, controls.CTRL.currentTarget, 0);
        }
    }
}
