using UnityEngine;

/// <summary>
/// Exhaust smoke of a player's diesel locomotive, on a ParticleSystem under the locomotive's wagon.
/// It smokes while the engine works: the locomotive is the driven train, or it is coupled into the
/// driven train with all-power on; it has fuel, its engine is not broken down and it has not
/// crashed. The rate follows the driver's throttle.
/// </summary>
public class Smoke_Diesel : MonoBehaviour
{
    public float idle_rate = 4f;
    public float full_rate = 30f;

    private ParticleSystem ps;
    private ParticleSystem.EmissionModule emission;
    private MainTrain mt;
    private TrainCollisionMain tc;
    private bool smoking;

    private void Start()
    {
        ps = GetComponent<ParticleSystem>();
        if (ps == null) ps = GetComponentInChildren<ParticleSystem>();
        mt = GetComponentInParent<MainTrain>();
        tc = GetComponentInParent<TrainCollisionMain>();
        if (ps != null) ps.Stop(true);
        smoking = false;
    }

    /// <summary>The train that drives this locomotive now, or null when nobody does.</summary>
    private MainTrain Driver()
    {
        MainTrain holder = (tc != null && tc.mtcur != null) ? tc.mtcur : mt;
        if (holder == null || !holder.enabled) return null;
        if (holder != mt && !holder.all_power_status) return null;
        return holder;
    }

    private void Update()
    {
        if (ps == null || mt == null) return;
        MainTrain driver = Driver();
        bool engine_works = driver != null && !mt.is_electric && !mt.train_collided
            && mt.engine_force_cur > 0.01f && mt.fuel > 0f;

        if (engine_works != smoking)
        {
            smoking = engine_works;
            if (smoking) ps.Play();
            else ps.Stop(true);
        }
        if (smoking)
        {
            emission = ps.emission;
            emission.rateOverTime = Mathf.Lerp(idle_rate, full_rate, Mathf.Clamp01(driver.engine_force_mult));
        }
    }

    private void OnDisable()
    {
        if (ps != null) ps.Stop(true);
        smoking = false;
    }

    /// <summary>Level restart: the old smoke is cleared and the engine state is read again.</summary>
    public void restart()
    {
        if (ps != null)
        {
            ps.Stop(true);
            ps.Clear(true);
        }
        smoking = false;
    }
}
