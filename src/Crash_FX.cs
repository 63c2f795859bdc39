/*
 * Pools crash effects: each particle system under this object is paired by index with a
 * Smoke_Crash from the same hierarchy, so both arrays must have the same order and length, at
 * least 30 for set_to_gamobject. Start stops every system and tags explosion and dust entries by
 * object name. For a winter material suffix it also tints the dust. set_to_gamobject picks one of
 * three groups of ten slots, takes the first idle system, parents it to the crashed object,
 * randomizes it and enables its Smoke_Crash. return_to_pool_invoker puts one slot back after a
 * frame, and restart puts all of them back at once.
 */
using System.Collections;
using UnityEngine;

public class Crash_FX : MonoBehaviour
{
    public static Crash_FX FX = null;

    /// <summary>
    /// Channels are written as 0–255 values divided by 255, so the dust alpha is 117/255, about
    /// 0.46.
    /// </summary>
    public Color dust_color = new Color(101.0f / 255.0f, 88.0f / 255.0f, 63.0f / 255.0f, 117.0f / 255.0f);
    public Color dust_color_winter = new Color(201.0f / 255.0f, 239.0f / 255.0f, 1.0f, 117.0f / 255.0f);

    /// <summary>
    /// Scratch colour, reused by case 0 on every call.
    /// </summary>
    Color color = new Color(1f, 1f, 1f, 1f);

    ParticleSystem[] particles;

    /// <summary>
    /// Module structs cached in fields; setting a property through them changes the particle system
    /// they were read from.
    /// </summary>
    ParticleSystem.MainModule main;
    ParticleSystem.EmissionModule emission;

    Smoke_Crash[] smoke_crash;

    private void OnDestroy()
    {
        if (FX == this) FX = null;
    }


    private void Start()
    {
        // A second instance removes both itself and its game object, leaving FX pointing at the
        // first.
        if (FX != null)
        {
            Destroy(this);
            Destroy(gameObject);
            return;
        }
        else FX = this;
        particles = GetComponentsInChildren<ParticleSystem>();

        smoke_crash = GetComponentsInChildren<Smoke_Crash>();

        // Needs a scene object named "objects" carrying an ObjectsGenerator, or this lookup
        // throws.
        string Material_sufix = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Material_sufix;

        for (int a = 0; a < particles.Length; a++)
        {
            particles[a].Stop(true);

            // The stored index is the shared position in both arrays, the one return_to_pool uses.
            smoke_crash[a].index = a;

            // Explosion entries get type 1 and dust entries type 2. Other names keep the type they
            // already had.
            if (particles[a].name.Contains("Explosion Particle System")) smoke_crash[a].type = 1;

            if (particles[a].name.Contains("Dust Particle System"))
            {
                smoke_crash[a].type = 2;
                if (Material_sufix == "_winter")
                {
                    main = particles[a].main;
                    main.startColor = dust_color_winter;
                    smoke_crash[a].color = dust_color_winter;
                }
            }
            // Smoke_Crash stays off until set_to_gamobject uses its slot.
            smoke_crash[a].enabled = false;
        }
    }
    public void set_to_gamobject(GameObject obj, Vector3 pos,float explosiable)
    {
        // About one call in ten shows no effect.
        if (Random.value > 0.1f)
        {
            // Flooring a value in 0–2.99 gives 0, 1 or 2, each with roughly equal odds.
            int r = (int)Mathf.Floor(Random.Range(0f, 2.99f));

            // With explosiable below 0.1, group 1 is replaced by group 2.
            if (r == 1 && explosiable < 0.1f) r = 2;

            // Group 0 uses slots 0–9, group 1 uses 10–19 and the default uses 20–29. If every slot
            // in the chosen group is playing, the call does nothing.
            switch (r)
            {
                case 0:
                    {
                        for (int a = 0; a < 10; a++)
                        {
                            if (!particles[a].isPlaying)
                            {
                                // One random value drives size, speed, alpha and rate together. At
                                // 0 the values are size 10, speed 2, alpha 0.2 and rate 9. At 1
                                // they are size 2, speed 0.3, alpha 0.03 and rate 26, so big puffs
                                // are slow, dense and sparse.
                                float value = Random.value;
                                particles[a].gameObject.transform.position = pos;
                                // Parenting makes the effect follow the crashed object until it is
                                // returned to the pool.
                                particles[a].gameObject.transform.parent = obj.transform;
                                main = particles[a].main;
                                main.startSize = Mathf.Lerp(10f, 2f, value);
                                main.startSpeed = Mathf.Lerp(2f, 0.3f, value);
                                main.startLifetime = Mathf.Lerp(2f, 7f, Random.value);
                                color.a = Mathf.Lerp(0.2f, 0.03f, value);
                                // r, g and b are set equal, so the tint is a grey between black
                                // and mid-grey.
                                color.r = Random.value * 0.5f;
                                color.g = color.r;
                                color.b = color.r;
                                main.startColor = color;
                                emission = particles[a].emission;
                                emission.rateOverTime = Mathf.Lerp(9f, 26f, value);
                                particles[a].Play();
                                smoke_crash[a].enabled = true;
                                return;
                            }
                        }
                        break;
                    }
                case 1:
                    {
                        for (int a = 10; a < 20; a++)
                        {
                            if (!particles[a].isPlaying)
                            {
                                float value = Random.value;
                                particles[a].gameObject.transform.position = pos;
                                particles[a].gameObject.transform.parent = obj.transform;
                                main = particles[a].main;
                                main.startSize = Mathf.Lerp(9f, 13f, value);
                                main.startSpeed = Mathf.Lerp(5f, 8f, value);
                                main.startLifetime = Mathf.Lerp(0.7f, 2.8f, Random.value);
                                emission = particles[a].emission;
                                emission.rateOverTime = Mathf.Lerp(12f, 18f, value);
                                particles[a].Play();
                                smoke_crash[a].enabled = true;
                                // Lifetime scales with explosiable. For example, explosiable 0.5
                                // and a random value of 0.5 give 0.5 × 2 = 1.
                                smoke_crash[a].life = explosiable * Mathf.Lerp(1f, 3f, Random.value);
                                smoke_crash[a].time = 0;
                                smoke_crash[a].return_to_pool_called = false;
                                // startSpeed was just set from a single float, so its constant
                                // holds that value.
                                smoke_crash[a].startSpeed = main.startSpeed.constant;
                                return;
                            }
                        }
                        break;
                    }
                default:
                    {
                        for (int a = 20; a < 30; a++)
                        {
                            if (!particles[a].isPlaying)
                            {
                                float value = Random.value;
                                particles[a].gameObject.transform.position = pos;
                                particles[a].gameObject.transform.parent = obj.transform;
                                main = particles[a].main;
                                main.startSize = Mathf.Lerp(5f, 12f, value);
                                main.startSpeed = Mathf.Lerp(5f, 8f, value);
                                main.startLifetime = Mathf.Lerp(2f, 4f, Random.value);
                                emission = particles[a].emission;
                                emission.rateOverTime = Mathf.Lerp(12f, 20f, value);
                                particles[a].Play();
                                smoke_crash[a].enabled = true;
                                // Unlike group 1, this lifetime ignores explosiable and stays
                                // between 1 and 3.
                                smoke_crash[a].life = Mathf.Lerp(1f, 3f, Random.value);
                                smoke_crash[a].time = 0;
                                smoke_crash[a].return_to_pool_called = false;
                                return;
                            }
                        }
                        break;
                    }
            }
        }
    }

    public void return_to_pool_invoker(int index)
    {
        // Unity's bool check on this is false for a destroyed component, and coroutines cannot
        // start on an inactive object. In either case the slot is not returned.
        if (this && gameObject.activeInHierarchy) StartCoroutine(return_to_pool(index));
    }

    IEnumerator return_to_pool(int index)
    {
        // Waits one frame before resetting the slot.
        yield return null;
        smoke_crash[index].enabled = false;
        // Moves the system back to the origin under this object, then stops it and clears its
        // particles so the slot reads as idle again.
        particles[index].gameObject.transform.position = Vector3.zero;
        particles[index].gameObject.transform.parent = transform;
        particles[index].Stop(true);
        particles[index].Clear(true);
    }

    public void restart()
    {
        // Stops pending return_to_pool coroutines so none of them acts on a slot after the reset.
        StopAllCoroutines();
        for (int a = 0; a < particles.Length; a++)
        {
            smoke_crash[a].enabled = false;
            particles[a].gameObject.transform.position = Vector3.zero;
            particles[a].gameObject.transform.parent = transform;
            particles[a].Stop(true);
            particles[a].Clear(true);
        }
    }

    void Update()
    {
    }
}
