using UnityEngine;

/// <summary>
/// Exhaust smoke of an AI diesel train, on a ParticleSystem under its locomotive. It smokes while
/// the DummyTrain drives (enabled, not crashed, not hidden, not broken down) and puffs harder while
/// the train pulls (engine_force_mult 1).
/// </summary>
public class Smoke_Diesel_Dummy : MonoBehaviour
{
    public float idle_rate = 4f;
    public float full_rate = 30f;

    private ParticleSystem ps;
    private ParticleSystem.EmissionModule emission;
    private DummyTrain dt;
    private bool smoking;

    private void Start()
    {
        ps = GetComponent<ParticleSystem>();
        if (ps == null) ps = GetComponentInChildren<ParticleSystem>();
        dt = GetComponentInParent<DummyTrain>();
        if (ps != null) ps.Stop(true);
        smoking = false;
    }

    private void Update()
    {
        if (ps == null || dt == null) return;
        bool engine_works = dt.enabled && !dt.is_electric && !dt.train_collided && !dt.train_hidden
            && !dt.brakedown_train_running;

        if (engine_works != smoking)
        {
            smoking = engine_works;
            if (smoking) ps.Play();
            else ps.Stop(true);
        }
        if (smoking)
        {
            emission = ps.emission;
            emission.rateOverTime = Mathf.Lerp(idle_rate, full_rate, Mathf.Clamp01(dt.engine_force_mult));
        }
    }

    private void OnDisable()
    {
        if (ps != null) ps.Stop(true);
        smoking = false;
    }

    /// <summary>Level restart: the old smoke is cleared and the train state is read again.</summary>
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
