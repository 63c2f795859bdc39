using UnityEngine;

/// <summary>
/// Marker "target_wagons_indicator" that shows the wagons of a task: Show(targetNum) puts it on
/// them one after another, six steps a second, like Locomotive_Indicator does with locomotives.
/// It is shown while the map is open (time stopped), so it runs on unscaled time, and it hides
/// itself after show_time seconds or with Hide().
/// </summary>
public class Target_wagons_indicator : MonoBehaviour
{
    public float show_time = 5f;
    public float anim_time;

    private TrainCollisionMain[] wagons;
    private int wagon_cur;
    private float step_time;

    public void Show(int targetNum)
    {
        wagons = null;
        Targets[] targets = controls.CTRL != null ? controls.CTRL.targets : null;
        if (targets != null && targetNum >= 0 && targetNum < targets.Length && targets[targetNum] != null)
        {
            wagons = targets[targetNum].wagons_tc;
            if (wagons == null || wagons.Length == 0) wagons = targets[targetNum].wagons_tc_full;
        }
        if (wagons == null || wagons.Length == 0)
        {
            Hide();
            return;
        }
        anim_time = 0;
        step_time = 0;
        wagon_cur = 0;
        gameObject.SetActive(true);
        Put_On_Wagon();
    }

    public void Hide()
    {
        wagons = null;
        gameObject.SetActive(false);
    }

    private void Put_On_Wagon()
    {
        // Missing wagons are skipped; with none left the marker hides.
        for (int n = 0; n < wagons.Length; n++)
        {
            TrainCollisionMain tc = wagons[wagon_cur];
            if (tc != null && tc.gameObject.activeInHierarchy)
            {
                transform.position = tc.transform.position;
                transform.rotation = tc.transform.rotation;
                return;
            }
            wagon_cur = (wagon_cur + 1) % wagons.Length;
        }
        Hide();
    }

    private void Update()
    {
        if (wagons == null)
        {
            Hide();
            return;
        }
        anim_time += Time.unscaledDeltaTime;
        step_time += Time.unscaledDeltaTime;
        if (anim_time > show_time)
        {
            Hide();
            return;
        }
        if (step_time >= 1f / 6f)
        {
            step_time = 0;
            wagon_cur = (wagon_cur + 1) % wagons.Length;
        }
        Put_On_Wagon();
    }
}
