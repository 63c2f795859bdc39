using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Snowdrifts on the track (Snowdrifts.SD, set in Awake; controls adds the component for snow
/// levels). Drifts are laid along the track from a start point; each drift has a grid of
/// vertices across the rails that the main train clears when it runs through with its snowplow
/// down. A drift with every vertex cleared is clear and disappears. The drifts and the
/// generator's state are saved (GameData.snowdrifts, randomSnowdriftsGeneratorState).
/// </summary>
public class Snowdrifts : MonoBehaviour, IDataPersistence
{
    public static Snowdrifts SD;

    public bool generateSnowdrifts_running;

    private class Drift
    {
        public GameObject go;
        public GameObject selection;
        public bool enabled;
        public bool[] vertexCleaned;
        public float opacity;
    }

    private readonly List<Drift> drifts = new List<Drift>();
    private int randomSnowdriftsGeneratorState;     // 0 no drifts, 1 being laid, 2 laid
    private GameObject root;

    private const int vertices_across = 4;
    private const int vertices_along = 2;
    private const float drift_half_width = 1.5f;
    private const float drift_half_length = 2f;
    private const float clean_radius = 2.5f;
    private const float min_spacing = 15f;
    private const float run_length = 800f;

    private void Awake()
    {
        SD = this;
        root = new GameObject();
        root.name = "snowdrifts";
    }

    private void OnDestroy()
    {
        if (SD == this)
        {
            SD = null;
        }
        if (root != null)
        {
            Destroy(root);
        }
    }

    /// <summary>
    /// The main train clears the vertices it passes while its snowplow is down.
    /// </summary>
    private void Update()
    {
        MainTrain t = controls.CTRL != null ? controls.CTRL.train : null;
        if (t == null || t.snowplow_mode < 0.5f)
        {
            return;
        }
        Vector3 head = t.pos;
        for (int i = 0; i < drifts.Count; i++)
        {
            Drift d = drifts[i];
            if (!d.enabled || Vector3.SqrMagnitude(d.go.transform.position - head) > 100f)
            {
                continue;
            }
            int left = 0;
            for (int v = 0; v < d.vertexCleaned.Length; v++)
            {
                if (!d.vertexCleaned[v] && Vector3.Distance(vertex_position(d, v), head) < clean_radius)
                {
                    d.vertexCleaned[v] = true;
                }
                if (!d.vertexCleaned[v]) left++;
            }
            d.opacity = (float)left / d.vertexCleaned.Length;
            if (left == 0)
            {
                d.enabled = false;
                d.go.SetActive(false);
                // controls checks whether the task is done, or moves the arrow to the next drift
                controls.CTRL.Check_Snow_Pereodicaly_For_Clean_Run();
            }
        }
    }

    private Vector3 vertex_position(Drift d, int v)
    {
        int across = v % vertices_across, along = v / vertices_across;
        float x = -drift_half_width + 2f * drift_half_width * across / (vertices_across - 1);
        float z = -drift_half_length + 2f * drift_half_length * along / (vertices_along - 1);
        Transform tr = d.go.transform;
        return tr.position + tr.right * x + tr.forward * z;
    }

    private Drift add_drift(Vector3 position, Quaternion rotation)
    {
        Drift d = new Drift();
        d.go = new GameObject();
        d.go.name = "snowdrift_" + drifts.Count;
        d.go.transform.parent = root.transform;
        d.go.transform.position = position;
        d.go.transform.rotation = rotation;
        d.selection = new GameObject();
        d.selection.name = "selection";
        d.selection.transform.parent = d.go.transform;
        d.selection.transform.position = position;
        d.selection.SetActive(false);
        d.enabled = true;
        d.opacity = 1f;
        d.vertexCleaned = new bool[vertices_across * vertices_along];
        drifts.Add(d);
        return d;
    }

    /// <summary>
    /// Lays drifts along the track from startPoint moving inc, over up to 800 of track: at each
    /// point a drift with the chance density, at least 15 apart.
    /// </summary>
    public IEnumerator GenerateSnowdrifts(int startPoint, int inc, float density)
    {
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || pa.points == null || startPoint < 0 || startPoint >= pa.points.Length)
        {
            yield break;
        }
        generateSnowdrifts_running = true;
        randomSnowdriftsGeneratorState = 1;
        int p = startPoint, i = inc == 0 ? 1 : inc;
        float dist = 0, since_last = min_spacing;
        int count = 0;
        while (dist < run_length && count < pa.points.Length)
        {
            pa.get_next_point(p, i, out int q, out int qi);
            if (q == p)
            {
                break;
            }
            float seg = Vector3.Distance(pa.points[p], pa.points[q]);
            dist += seg;
            since_last += seg;
            if (since_last >= min_spacing && Random.value < density)
            {
                Vector3 dir = pa.points[q] - pa.points[p];
                add_drift(pa.points[q], dir.sqrMagnitude > 0 ? Quaternion.LookRotation(dir) : Quaternion.identity);
                since_last = 0;
            }
            p = q;
            i = qi;
            count++;
            if (count % 50 == 0)
            {
                yield return null;
            }
        }
        randomSnowdriftsGeneratorState = 2;
        generateSnowdrifts_running = false;
        // in free hunt the message list offers the drifts as a task
        if (controls.CTRL != null && controls.CTRL.free_hunt_mode && drifts.Count > 0 && Messages.MES != null)
        {
            Messages.MES.add_snow_task();
        }
    }

    /// <summary>
    /// Free play: the old drifts go and new ones are laid from a random point of the track.
    /// </summary>
    public void RunRandomSnowdriftsGenerator()
    {
        Restart();
        PathAnalizer pa = PathAnalizer.PA;
        if (pa == null || pa.points == null || pa.points.Length == 0)
        {
            return;
        }
        int start = Random.Range(0, pa.points.Length);
        for (int tries = 0; tries < pa.points.Length && pa.points_block[start] < 0; tries++)
        {
            start = (start + 1) % pa.points.Length;
        }
        StartCoroutine(GenerateSnowdrifts(start, Random.value < 0.5f ? 1 : -1, 0.12f));
    }

    public int GetFirstSnowdriftNotClear()
    {
        for (int i = 0; i < drifts.Count; i++)
        {
            if (drifts[i].enabled)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Marks every drift still to clear as selected (the target).
    /// </summary>
    public void SetDriftsToSelected()
    {
        foreach (Drift d in drifts)
        {
            d.selection.SetActive(d.enabled);
        }
    }

    public Vector3 GetSnowdriftPosition(int i)
    {
        return i >= 0 && i < drifts.Count ? drifts[i].go.transform.position : Vector3.zero;
    }

    public int GetSnowdriftsCount()
    {
        return drifts.Count;
    }

    public bool GetSnowdriftIsClear(int i)
    {
        return i < 0 || i >= drifts.Count || !drifts[i].enabled;
    }

    /// <summary>
    /// No drifts, generator stopped.
    /// </summary>
    public void Restart()
    {
        StopAllCoroutines();
        generateSnowdrifts_running = false;
        foreach (Drift d in drifts)
        {
            Destroy(d.go);
        }
        drifts.Clear();
        randomSnowdriftsGeneratorState = 0;
    }

    /// <summary>
    /// After a load: the drifts of the save come back once the save is read.
    /// </summary>
    public IEnumerator StartAfterLoad()
    {
        yield return null;
        if (DataPersistenceManager.DPM != null)
        {
            GameData data = DataPersistenceManager.DPM.GetData();
            if (data != null)
            {
                LoadData(ref data);
            }
        }
    }

    public void SaveData(ref GameData data)
    {
        data.randomSnowdriftsGeneratorState = randomSnowdriftsGeneratorState;
        data.snowdrifts = new SnowdriftsData[drifts.Count];
        for (int i = 0; i < drifts.Count; i++)
        {
            Drift d = drifts[i];
            SnowdriftsData s = new SnowdriftsData();
            s.enabled = d.enabled;
            s.vertexCleaned = (bool[])d.vertexCleaned.Clone();
            s.position = d.go.transform.position;
            s.rotation = d.go.transform.rotation;
            s.opacity = d.opacity;
            data.snowdrifts[i] = s;
        }
    }

    public void LoadData(ref GameData data)
    {
        if (data.snowdrifts == null)
        {
            return;
        }
        Restart();
        foreach (SnowdriftsData s in data.snowdrifts)
        {
            Drift d = add_drift(s.position, s.rotation);
            d.enabled = s.enabled;
            d.opacity = s.opacity;
            if (s.vertexCleaned != null)
            {
                for (int v = 0; v < d.vertexCleaned.Length && v < s.vertexCleaned.Length; v++)
                {
                    d.vertexCleaned[v] = s.vertexCleaned[v];
                }
            }
            d.go.SetActive(d.enabled);
        }
        // a generation cut short by the save counts as laid: its drifts are all back
        randomSnowdriftsGeneratorState = data.randomSnowdriftsGeneratorState == 0 ? 0 : 2;
    }
}
