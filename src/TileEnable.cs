using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On each world tile "XxZ" under DisableFarObjects, for its smooth mode. enable() shows the tile
/// at once; enable_delayed() and disable_delayed() switch its children on or off a few per frame,
/// so a tile coming into range does not cost one long frame. They are called again every tick
/// while the tile is in or out of range, so a call that is already in effect does nothing.
/// </summary>
public class TileEnable : MonoBehaviour
{
    public int children_per_frame = 1;

    private bool enabling;
    private bool disabling;
    private bool self_activation;
    // Children this script switched off; only these are switched on again, so children that the
    // scene keeps off stay off.
    private List<GameObject> switched_off = new List<GameObject>();

    private void OnEnable()
    {
        // Switched on from outside (the hard mode): the whole tile shows.
        if (!self_activation) Set_Children(true);
    }

    private void OnDisable()
    {
        enabling = false;
        disabling = false;
    }

    private void Set_Children(bool state)
    {
        if (state)
        {
            for (int i = 0; i < switched_off.Count; i++)
            {
                if (switched_off[i] != null) switched_off[i].SetActive(true);
            }
            switched_off.Clear();
            return;
        }
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (!child.activeSelf) continue;
            child.SetActive(false);
            switched_off.Add(child);
        }
    }

    private void Activate_Self()
    {
        self_activation = true;
        gameObject.SetActive(true);
        self_activation = false;
    }

    public void enable()
    {
        if (gameObject.activeInHierarchy) StopAllCoroutines();
        enabling = false;
        disabling = false;
        Set_Children(true);
        if (!gameObject.activeSelf) Activate_Self();
    }

    public void enable_delayed()
    {
        if (enabling) return;
        if (gameObject.activeSelf && !disabling) return;
        if (disabling)
        {
            StopAllCoroutines();
            disabling = false;
        }
        if (!gameObject.activeSelf)
        {
            Set_Children(false);
            Activate_Self();
        }
        if (!gameObject.activeInHierarchy)
        {
            // The parent is off, so no coroutine can run; the tile is simply made whole.
            Set_Children(true);
            return;
        }
        enabling = true;
        StartCoroutine(Enable_Children());
    }

    public void disable_delayed()
    {
        if (!gameObject.activeSelf || disabling) return;
        if (enabling)
        {
            StopAllCoroutines();
            enabling = false;
        }
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return;
        }
        disabling = true;
        StartCoroutine(Disable_Children());
    }

    private IEnumerator Enable_Children()
    {
        int n = 0;
        while (switched_off.Count > 0)
        {
            GameObject child = switched_off[switched_off.Count - 1];
            switched_off.RemoveAt(switched_off.Count - 1);
            if (child == null) continue;
            child.SetActive(true);
            if (++n % Mathf.Max(1, children_per_frame) == 0) yield return null;
        }
        enabling = false;
    }

    private IEnumerator Disable_Children()
    {
        int n = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            if (!child.activeSelf) continue;
            child.SetActive(false);
            switched_off.Add(child);
            if (++n % Mathf.Max(1, children_per_frame) == 0) yield return null;
        }
        disabling = false;
        gameObject.SetActive(false);
    }
}
