using UnityEngine;

/// <summary>
/// The sorting hill of a level (braker.BR): which track of the sorting yard each wagon type
/// goes to, and where the player's train stops to push the wagons over the hill. The scene
/// sets station (1-based station of the sorting yard), path_by_type (per wagon type, or per
/// type the player chose when sortType is 1: the 1-based track of that station) and
/// point_for_target (the track point of the stop place; pos_for_target is taken from it).
/// </summary>
public class braker : MonoBehaviour
{
    public static braker BR;

    public int station = 1;
    public int[] path_by_type = new int[] { 1 };
    public int point_for_target;
    public Vector3 pos_for_target;

    private void Awake()
    {
        BR = this;
    }

    private void Start()
    {
        restart();
    }

    private void OnDestroy()
    {
        if (BR == this)
        {
            BR = null;
        }
    }

    /// <summary>
    /// A wagon passing the hill (this object's trigger box) starts the check of the sorting
    /// targets, which watches the yard for a while, as the wagons roll in and stop.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (controls.CTRL != null && other.GetComponent<TrainCollisionMain>() != null)
        {
            controls.CTRL.Start_Check_Not_Fully_Complete_Sorting_Targets();
        }
    }

    /// <summary>
    /// The track (1-based) of the sorting yard a wagon of cargo type 'type' belongs on: by the
    /// type the player gave it (userType) when sortType is 1, else by its own type.
    /// </summary>
    public int get_station_path_by_type(byte type, byte userType, int sortType)
    {
        if (path_by_type == null || path_by_type.Length == 0)
        {
            return -1;
        }
        int index = sortType == 1 ? userType : type;
        return path_by_type[Mathf.Clamp(index, 0, path_by_type.Length - 1)];
    }

    /// <summary>
    /// Back to the level start: the stop place is put back on its track point.
    /// </summary>
    public void restart()
    {
        PathAnalizer pa = PathAnalizer.PA;
        if (pa != null && pa.points != null && point_for_target >= 0 && point_for_target < pa.points.Length)
        {
            pos_for_target = pa.points[point_for_target];
        }
    }
}
