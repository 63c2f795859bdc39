using System.Collections;
using UnityEngine;

/// <summary>
/// Rain, or snow in winter, added by controls at run time. It makes its own particle system, kept
/// above the main camera. controls switches it on and off and sets opacityMult (0..1, the weather
/// strength) every second; the emission rate and the particle alpha follow it. After a camera jump
/// the precipitation is hidden and faded back in.
/// </summary>
public class Sediment : MonoBehaviour
{
    public bool isWinter;            // set by controls right after AddComponent, so read from Start on
    public bool sedimentEnabled;
    public float opacityMult;

    public float rain_rate = 800f;
    public float snow_rate = 400f;
    public float height_above_camera = 12f;
    public float fast_move_hold_time = 0.5f;
    public float fast_move_fade_time = 1.5f;

    private GameObject sediment_object;
    private ParticleSystem ps;
    private ParticleSystem.MainModule main;
    private ParticleSystem.EmissionModule emission;
    private Color base_color;
    private Color cur_color;
    private float max_rate;
    private float substractOpacity;
    private float fast_move_hold_left;
    private Transform cam;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        if (ps != null) return;
        sediment_object = new GameObject();
        sediment_object.name = isWinter ? "Sediment_Snow" : "Sediment_Rain";
        ps = sediment_object.AddComponent<ParticleSystem>();
        ps.Stop(true);
        main = ps.main;
        if (isWinter)
        {
            // Slow, large, white flakes.
            main.startSpeed = 2f;
            main.startSize = 0.15f;
            main.startLifetime = 8f;
            base_color = new Color(1f, 1f, 1f, 0.9f);
            max_rate = snow_rate;
        }
        else
        {
            // Fast, thin, pale blue drops.
            main.startSpeed = 20f;
            main.startSize = 0.05f;
            main.startLifetime = 1.2f;
            base_color = new Color(0.75f, 0.82f, 0.9f, 0.6f);
            max_rate = rain_rate;
        }
        Apply();
    }

    public void enableSediment()
    {
        Init();
        sedimentEnabled = true;
        Apply();
        ps.Play();
    }

    public void disableSediment()
    {
        Init();
        sedimentEnabled = false;
        ps.Stop(true);
    }

    /// <summary>
    /// Started by controls when the camera jumps far or changes cab side: the precipitation left at
    /// the old place is cleared and hidden, then faded back in. A newer jump takes over from an
    /// older one. The fade runs in LateUpdate, so it ends even when controls stops its coroutines
    /// (a restart right after a jump).
    /// </summary>
    public IEnumerator SetMaximumSubstractOpacityDuringFastMove()
    {
        Init();
        substractOpacity = 1f;
        fast_move_hold_left = fast_move_hold_time;
        ps.Clear(true);
        Apply();
        yield break;
    }

    private void Apply()
    {
        float k = Mathf.Clamp01(opacityMult) * (1f - substractOpacity);
        emission = ps.emission;
        emission.rateOverTime = max_rate * k;
        cur_color = base_color;
        cur_color.a = base_color.a * k;
        main = ps.main;
        main.startColor = cur_color;
    }

    private void LateUpdate()
    {
        if (ps == null) return;
        if (cam == null)
        {
            Camera c = Camera.main;
            if (c != null) cam = c.transform;
            else
            {
                GameObject go = GameObject.Find("Main Camera");
                if (go != null) cam = go.transform;
            }
        }
        if (cam != null) sediment_object.transform.position = cam.position + Vector3.up * height_above_camera;
        if (fast_move_hold_left > 0f) fast_move_hold_left -= Time.deltaTime;
        else if (substractOpacity > 0f) substractOpacity = Mathf.Max(0f, substractOpacity - Time.deltaTime / fast_move_fade_time);
        Apply();
    }

    private void OnDestroy()
    {
        if (sediment_object != null) Destroy(sediment_object);
    }
}
