using UnityEngine;

/// <summary>
/// One effect of the Crash_FX pool, on the object of its ParticleSystem. Crash_FX enables it when
/// the effect starts and sets the fields. Smoke (type 0) stays with the wreck until restart.
/// Explosions (type 1) slow down and dust (type 2) fades over life; then emission stops, and once
/// the last particles are gone the effect goes back to the pool.
/// </summary>
public class Smoke_Crash : MonoBehaviour
{
    public int index;
    public int type;                  // 0 smoke, 1 explosion, 2 dust
    public Color color = new Color(101.0f / 255.0f, 88.0f / 255.0f, 63.0f / 255.0f, 117.0f / 255.0f);
    public float life;
    public float time;
    public bool return_to_pool_called;
    public float startSpeed;

    private ParticleSystem ps;
    private ParticleSystem.MainModule main;
    private bool stopped;
    private Color faded;

    private void Awake()
    {
        ps = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        time += Time.deltaTime;
        if (type == 0 || ps == null) return;

        main = ps.main;
        if (time < life)
        {
            stopped = false;
            float k = time / life;
            if (type == 1)
            {
                main.startSpeed = Mathf.Lerp(startSpeed, 0f, k);
            }
            else
            {
                faded = color;
                faded.a = color.a * (1f - k);
                main.startColor = faded;
            }
            return;
        }

        // Emission stops at the end of life; the particles already out live their own lifetime.
        if (!stopped)
        {
            stopped = true;
            ps.Stop(true);
        }
        if (time >= life + main.startLifetime.constant && !return_to_pool_called)
        {
            return_to_pool_called = true;
            if (Crash_FX.FX != null) Crash_FX.FX.return_to_pool_invoker(index);
        }
    }
}
