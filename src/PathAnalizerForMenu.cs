using UnityEngine;

/// <summary>
/// The track of the main menu's decorative train, on the menu scene's object "path".
/// The scene sets points (world positions; index = point id) and Start_Point. next_point and
/// prev_point give the neighbour in the +1 and -1 direction; an entry of -1 (or a missing
/// array) means the plain neighbour i+1 / i-1, and the ends of the array close the line into a
/// loop. They are resolved in place in Awake, before the train copies them in its Start.
/// </summary>
public class PathAnalizerForMenu : MonoBehaviour
{
    public Vector3[] points;
    public int[] next_point;
    public int[] prev_point;
    public int Start_Point;

    private bool initialized;

    private void Awake()
    {
        init();
    }

    private void init()
    {
        if (initialized)
        {
            return;
        }
        initialized = true;
        if (points == null)
        {
            points = new Vector3[0];
        }
        int n = points.Length;
        if (next_point == null || next_point.Length != n)
        {
            next_point = new int[n];
            for (int i = 0; i < n; i++) next_point[i] = -1;
        }
        if (prev_point == null || prev_point.Length != n)
        {
            prev_point = new int[n];
            for (int i = 0; i < n; i++) prev_point[i] = -1;
        }
        for (int i = 0; i < n; i++)
        {
            if (next_point[i] < 0 || next_point[i] >= n)
            {
                next_point[i] = i + 1 < n ? i + 1 : 0;
            }
            if (prev_point[i] < 0 || prev_point[i] >= n)
            {
                prev_point[i] = i > 0 ? i - 1 : n - 1;
            }
        }
        if (n > 0)
        {
            Start_Point = Mathf.Clamp(Start_Point, 0, n - 1);
        }
    }

    /// <summary>
    /// The point after p when moving in direction inc (+1 along next_point, -1 along prev_point).
    /// </summary>
    public int get_next_point(int p, int inc)
    {
        init();
        return inc >= 0 ? next_point[p] : prev_point[p];
    }

    /// <summary>
    /// The point before p for a train moving in direction inc.
    /// </summary>
    public int get_prev_point(int p, int inc)
    {
        init();
        return inc >= 0 ? prev_point[p] : next_point[p];
    }
}
