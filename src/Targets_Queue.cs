using System;

/// <summary>
/// One waiting request of PathAnalizer.displaytarget_by_num_queue: show target num as type
/// (type -1 hides the marker) after delay seconds. Saved in GameData.PA_targets_queue.
/// </summary>
[Serializable]
public class Targets_Queue
{
    public int type;
    public int num;
    public float delay;

    public Targets_Queue(int type, int num, float delay)
    {
        this.type = type;
        this.num = num;
        this.delay = delay;
    }
}
