using UnityEngine;

/// <summary>
/// One task target. station and path are 1-based (-1: none, path -1: any track of the station);
/// start and end are the span on the station track in percent of its length, 0..100, measured
/// from the track's first border point (PathAnalizer.stations[s][2k]). completeTime is -100
/// until the target is done. The wagon lists are filled by controls; start_checked and
/// end_checked get the span where PathAnalizer last found the target wagons.
/// </summary>
public class Targets
{
    public int type;
    public int station;
    public int path;
    public float start;
    public float end;
    public float start_checked;
    public float end_checked;
    public GameObject gameobject;
    public string targetString;
    public float completeTime;
    public float timeLimit;
    public float timeLimit2;
    public float timeLimit_fluctuation;
    public int train_id;
    public int wagonForFreetrainReference;
    public bool check_free_part;
    public TrainCollisionMain[] wagons_tc;
    public TrainCollisionMain[] wagons_tc_full;

    public Targets()
    {
        type = -100;
        station = -1;
        path = -1;
        start = 0;
        end = 100;
        targetString = "none";
        completeTime = -100;
        timeLimit = -100;
        timeLimit2 = -100;
        train_id = -1;
    }

    public Targets(int type, int station, int path, float start, float end, GameObject gameobject, string targetString,
        float completeTime, float timeLimit, float timeLimit2, float timeLimit_fluctuation, bool check_free_part = false)
    {
        this.type = type;
        this.station = station;
        this.path = path;
        this.start = start;
        this.end = end;
        this.start_checked = start;
        this.end_checked = end;
        this.gameobject = gameobject;
        this.targetString = targetString;
        this.completeTime = completeTime;
        this.timeLimit = timeLimit;
        this.timeLimit2 = timeLimit2;
        this.timeLimit_fluctuation = timeLimit_fluctuation;
        this.check_free_part = check_free_part;
        this.train_id = -1;
    }

    /// <summary>
    /// A copy of this target; the wagon arrays and the object are shared, not copied.
    /// </summary>
    public Targets Clone()
    {
        return (Targets)MemberwiseClone();
    }
}
