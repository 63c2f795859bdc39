using UnityEngine;

/// <summary>
/// Marker "target_wagons_indicator" that shows the wagons of a task, stepping from one to the next
/// six times a second, like Locomotive_Indicator does with locomotives. Show(targetNum) marks the
/// wagons of the task picked on the map (time is stopped there, so it runs on unscaled time).
/// PathAnalizer keeps it as target_wagons_indicator_full: after each coupling or uncoupling,
/// Re_set_wagons_indicator_full_after_connect marks the wagons of the current task (its full wagon
/// list) that are not yet in the driven train, or hides it when none are left. It hides itself
/// after show_time seconds, or with Hide().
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
        Targets target = Get_Target(targetNum);
        Show_Wagons(target == null ? null : (target.wagons_tc != null && target.wagons_tc.Length > 0 ? target.wagons_tc : target.wagons_tc_full));
    }

    public void Hide()
    {
        wagons = null;
        gameObject.SetActive(false);
    }

    public void Re_set_wagons_indicator_full_after_connect()
    {
        Targets target = controls.CTRL != null ? Get_Target(controls.CTRL.currentTarget) : null;
        TrainCollisionMain[] full = target == null ? null : (target.wagons_tc_full != null ? target.wagons_tc_full : target.wagons_tc);
        if (full == null)
        {
            Hide();
            return;
        }
        int count = 0;
        for (int i = 0; i < full.Length; i++)
        {
            if (Not_Coupled(full[i])) count++;
        }
        TrainCollisionMain[] left = new TrainCollisionMain[count];
        count = 0;
        for (int i = 0; i < full.Length; i++)
        {
            if (Not_Coupled(full[i])) left[count++] = full[i];
        }
        Show_Wagons(left);
    }

    private Targets Get_Target(int targetNum)
    {
        Targets[] targets = controls.CTRL != null ? controls.CTRL.targets : null;
        if (targets == null || targetNum < 0 || targetNum >= targets.Length) return null;
        return targets[targetNum];
    }

    /// <summary>A wagon is in the driven train when that MainTrain holds and moves it.</summary>
    private bool Not_Coupled(TrainCollisionMain tc)
    {
        return tc != null && !(tc.mtcur == controls.CTRL.train && tc.collision_type == 0);
    }

    private void Show_Wagons(TrainCollisionMain[] list)
    {
        if (list == null || list.Length == 0)
        {
            Hide();
            return;
        }
        wagons = list;
        anim_time = 0;
        step_time = 0;
        wagon_cur = 0;
        gameObject.SetActive(true);
        Put_On_Wagon();
    }

    private void Put_On_Wagon()
    {
        // Missing or hidden wagons are skipped; with none left the marker hides.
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
