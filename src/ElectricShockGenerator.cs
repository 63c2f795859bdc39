/*
 * Spreads electric shock objects over the path's switch points, one per evenly spaced group of
 * switches with a random offset, and hides those on non-electrified points. A single instance is
 * kept through a static field. restart moves the same objects to new offsets. In realistic mode,
 * neither Start nor restart does anything.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class ElectricShockGenerator : MonoBehaviour
{
    public static ElectricShockGenerator instance;
    public GameObject obj;
    private GameObject[] ElectricShocks;
    public int quantity;
    int switch_points;  /// кол-во стрелок
    int step;   /// шаг между стрелками из массива индексов
    Vector3[] points;
    int[] switch_point_number;
    int rnd_step;   /// рандомный шаг
    float[] electricity;

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    void Start()
    {
        // Returns before registering the instance or creating any shocks.
        if (GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value)
        {
            return;
        }
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            return;
        }

        ElectricShocks = new GameObject[quantity];
        points = GameObject.Find("path").GetComponent<PathAnalizer>().points;
        electricity = GameObject.Find("path").GetComponent<PathAnalizer>().electricity;
        switch_point_number = GameObject.Find("path").GetComponent<PathAnalizer>().switch_point_number;

        // With 50 switch points and 4 shocks, step is 10, so shock 2 lands on a switch index from
        // 20 to 29.
        step = switch_point_number.Length / (quantity + 1);

        for (int i = 0; i < quantity; i++)
        {
            rnd_step = UnityEngine.Random.Range(0, 10);
            ElectricShocks[i] = Instantiate(obj, new Vector3(0, 0, 0), Quaternion.identity);
            ElectricShocks[i].transform.position = points[switch_point_number[i * step + rnd_step]];
            // Only in this case is the shock turned toward the next path point.
            if(Advertisment.AD != null && Advertisment.AD.Is_Chinese){
                int next_pnt = PathAnalizer.PA.get_next_point(switch_point_number[i * step + rnd_step]);
                ElectricShocks[i].transform.LookAt(points[next_pnt]);
            }
            ElectricShocks[i].name += i.ToString();
            // Shocks on non-electrified points are created but left inactive.
            if (electricity[switch_point_number[i * step + rnd_step]] < 0.5f)
            {
                ElectricShocks[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Works on the objects created in Start and reactivates those that now sit on electrified
    /// points.
    /// </summary>
    public void restart()
    {
        if (GameObject.Find("Interface Camera").GetComponent<controls>().realistic_mode_value)
        {
            return;
        }
        for (int i = 0; i < quantity; i++)
        {
            // The offset is 0 to 9, as in Start.
            rnd_step = UnityEngine.Random.Range(0, 10);
            ElectricShocks[i].transform.position = points[switch_point_number[i * step + rnd_step]];
            if(Advertisment.AD != null && Advertisment.AD.Is_Chinese){
                int next_pnt = PathAnalizer.PA.get_next_point(switch_point_number[i * step + rnd_step]);
                ElectricShocks[i].transform.LookAt(points[next_pnt]);
            }
            if (electricity[switch_point_number[i * step + rnd_step]] < 0.5f)
            {
                ElectricShocks[i].SetActive(false);
            }
            else
            {
                ElectricShocks[i].SetActive(true);
            }
        }
    }

}
