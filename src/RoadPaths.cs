using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The road side of the level crossings (RoadPaths.RP, null when the level has none). Each stop
/// block guards one crossing: the scene sets stop_block_points (the track point at the crossing)
/// and stop_block_objects (what shows the road closed: barrier, lights; may be shorter). A stop
/// block is triggered by the train that takes or books the crossing's block, and stays
/// triggered open_delay seconds after the block is free again. The triggered blocks (the id of
/// the train) are saved as GameData.RP_blocks.
/// </summary>
public class RoadPaths : MonoBehaviour
{
    public static RoadPaths RP;

    public int[] stop_block_points = new int[0];
    public GameObject[] stop_block_objects = new GameObject[0];
    public float open_delay = 3f;

    private int[] blocks;         // per stop block: id of the train that triggered it, -1 open
    private float[] free_time;    // per stop block: how long its track block has been free

    private void Awake()
    {
        RP = this;
        allocate();
    }

    private void OnDestroy()
    {
        if (RP == this)
        {
            RP = null;
        }
    }

    private void allocate()
    {
        if (stop_block_points == null)
        {
            stop_block_points = new int[0];
        }
        if (blocks == null || blocks.Length != stop_block_points.Length)
        {
            blocks = new int[stop_block_points.Length];
            free_time = new float[stop_block_points.Length];
            for (int i = 0; i < blocks.Length; i++)
            {
                blocks[i] = -1;
            }
        }
    }

    private void Update()
    {
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null)
        {
            return;
        }
        for (int i = 0; i < blocks.Length; i++)
        {
            int id = pa.checkoccupator_and_reservator(stop_block_points[i]);
            if (id != -1)
            {
                blocks[i] = id;
                free_time[i] = 0;
            }
            else if (blocks[i] != -1)
            {
                free_time[i] += Time.deltaTime;
                if (free_time[i] >= open_delay)
                {
                    blocks[i] = -1;
                }
            }
            show(i);
        }
    }

    private void show(int i)
    {
        if (stop_block_objects != null && i < stop_block_objects.Length && stop_block_objects[i] != null)
        {
            bool closed = blocks[i] != -1;
            if (stop_block_objects[i].activeSelf != closed)
            {
                stop_block_objects[i].SetActive(closed);
            }
        }
    }

    /// <summary>
    /// Every crossing open again.
    /// </summary>
    public void restart()
    {
        allocate();
        for (int i = 0; i < blocks.Length; i++)
        {
            blocks[i] = -1;
            free_time[i] = 0;
            show(i);
        }
    }

    public void SaveData(ref GameData data)
    {
        allocate();
        if (data.RP_blocks == null)
        {
            data.RP_blocks = new Dictionary<int, int>();
        }
        for (int i = 0; i < blocks.Length; i++)
        {
            if (blocks[i] != -1)
            {
                data.RP_blocks[i] = blocks[i];
            }
        }
    }

    public void LoadData(ref GameData data)
    {
        restart();
        if (data.RP_blocks == null)
        {
            return;
        }
        foreach (KeyValuePair<int, int> e in data.RP_blocks)
        {
            if (e.Key >= 0 && e.Key < blocks.Length)
            {
                blocks[e.Key] = e.Value;
                show(e.Key);
            }
        }
    }
}
