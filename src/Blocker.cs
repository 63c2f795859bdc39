using UnityEngine;

/// <summary>
/// A blocker closes a track: the dead-end blockers under the scene object "tupiki", and the
/// station entrance blockers listed in PathAnalizer.stationBlockers. When the level starts it
/// closes with the chance propability (controls sets it from the difficulty); a closed blocker
/// with a track point holds that point's block with PathAnalizer.blocker_id, so AI trains stop
/// before it and reverse (TrainChecker). Its children (the barrier models) are shown while it is
/// closed. After a load the blocker is disabled and its state comes from the save
/// (PathAnalizer.SaveData/LoadData, GameData.blockersState).
/// </summary>
public class Blocker : MonoBehaviour
{
    public float propability = 1f;
    public int point = -1;        // scene: a track point inside the block this blocker closes, -1 none
    public bool blocked;          // current state: closed

    private void Start()
    {
        // disabled after a load: the state comes from the save
        if (!enabled)
        {
            return;
        }
        // Random.value is 0..1, so a chance of 1 or more always closes the blocker.
        Set_blocked(Random.value <= propability);
    }

    /// <summary>
    /// Opens or closes the blocker: shows its barrier and takes or frees its block.
    /// </summary>
    public void Set_blocked(bool state)
    {
        blocked = state;
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(state);
        }
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || point < 0 || pa.points_block == null || point >= pa.points_block.Length)
        {
            return;
        }
        if (state)
        {
            pa.occupy(point, pa.blocker_id);
        }
        else
        {
            pa.deoccupy(point, pa.blocker_id);
        }
    }

    /// <summary>
    /// True when the way past this blocker is closed for the train train_id: the blocker is
    /// closed, or its block is held by another train.
    /// </summary>
    public bool CheckBlockerState(int train_id)
    {
        if (blocked)
        {
            return true;
        }
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || point < 0)
        {
            return false;
        }
        return pa.check_block_held_by_other(point, train_id);
    }
}
