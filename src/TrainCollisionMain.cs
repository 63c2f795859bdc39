using UnityEngine;

/// <summary>
/// Sits on every wagon. Holds the wagon's axle geometry, ids and owners, and passes hits on to
/// whichever train moves the wagon now: collision_type 0 a MainTrain (mtcur), 1 a FreeTrain
/// (ftcur), 2 a DummyTrain (dt). It also drives the wagon's lights, couplers and highlight colour.
/// </summary>
public class TrainCollisionMain : MonoBehaviour
{
    //////////GEOMETRY//////////
    // Front overhang (coupler to front bogie), bogie spacing and rear overhang, set by the scene.
    // Turning the wagon round swaps first_axis and third_axis.
    public float first_axis = 3f;
    public float second_axis = 14f;
    public float third_axis = 3f;
    public Collider[] Bad_colliders;
    public int reversed_int = 1;

    //////////IDS//////////
    public int wagon_id;
    public int train_id;
    public int index;
    public byte type;
    public byte userType;

    //////////OWNERS//////////
    public DummyTrain dt;
    public FreeTrain ft;
    public FreeTrain ftcur;
    public MainTrain mt_this_train;
    public MainTrain mtcur;
    public bool is_mt_train;
    public byte collision_type = 1;

    //////////STATE//////////
    public bool collided;
    public bool need_to_station;
    public bool has_broken_wheels;
    public bool alreadyLoaded;
    public bool allow_random_reverse = true;
    public bool reversed_at_start;
    public bool train_brakeable = true;

    //////////VISUALS//////////
    public bool coupleActionIsRequired;
    public bool someLightsAreExistOnWagon;
    public bool with_doors_for_dummy;
    public float door_open_ampl_mult = 1f;
    public Color dummy_color = Color.black;
    public Color free_color = Color.black;
    public Color selected_color = new Color(0f, 0.35f, 0f, 1f);
    public Color emission_color = new Color(1f, 0.9f, 0.6f, 1f);

    private Rigidbody rb;
    private Light[] head_lights = new Light[0];
    private Light[] red_lights = new Light[0];
    private Light[] inside_lights = new Light[0];
    private Transform[] couplers = new Transform[0];
    private Renderer[] renderers;
    private MaterialPropertyBlock block;
    private Texture emission_left;
    private Texture emission_right;

    private float imp;
    private float angle;
    private float low_imp = 100;
    private float hi_imp = 1000;
    private float cur_imp;

    private delegate void delegate_collision(Collision col);
    private delegate_collision collision_func;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        dt = GetComponentInParent<DummyTrain>();
        ft = GetComponentInParent<FreeTrain>();
        ftcur = ft;
        mt_this_train = GetComponentInParent<MainTrain>();
        mtcur = mt_this_train;
        is_mt_train = mt_this_train != null;
        block = new MaterialPropertyBlock();
        renderers = GetComponentsInChildren<Renderer>();

        System.Collections.Generic.List<Light> head = new System.Collections.Generic.List<Light>();
        System.Collections.Generic.List<Light> red = new System.Collections.Generic.List<Light>();
        System.Collections.Generic.List<Light> inside = new System.Collections.Generic.List<Light>();
        Light[] lights = GetComponentsInChildren<Light>();
        for (int i = 0; i < lights.Length; i++)
        {
            string n = lights[i].name.ToLower();
            if (n.Contains("inside"))
                inside.Add(lights[i]);
            else if (n.Contains("red") || (lights[i].color.r > 0.5f && lights[i].color.g < 0.3f))
                red.Add(lights[i]);
            else
                head.Add(lights[i]);
        }
        head_lights = head.ToArray();
        red_lights = red.ToArray();
        inside_lights = inside.ToArray();
        someLightsAreExistOnWagon = head_lights.Length + red_lights.Length > 0;

        System.Collections.Generic.List<Transform> found = new System.Collections.Generic.List<Transform>();
        find_couplers(transform, found);
        couplers = found.ToArray();
        coupleActionIsRequired = couplers.Length > 0;

        if (dt != null)
            set_collision_func_to_dummy();
        else if (mt_this_train != null && mt_this_train.enabled)
            set_collision_func_to_main();
        else
            set_collision_func_to_free_simple();
    }

    private void find_couplers(Transform t, System.Collections.Generic.List<Transform> found)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform c = t.GetChild(i);
            if (c.name.Contains("scepka"))
                found.Add(c);
            find_couplers(c, found);
        }
    }

    /// <summary>
    /// True when the point lies on the half of the wagon that faces the head of the train. The
    /// wagon's forward points to the tail, and its origin is the front bogie.
    /// </summary>
    private bool is_front_end(Vector3 point)
    {
        return Vector3.Dot(point - transform.position, transform.forward) < second_axis * 0.5f;
    }

    //////////COLLISIONS//////////
    public void set_collision_func_to_main()
    {
        collision_type = 0;
        collision_func = new delegate_collision(collision_main);
    }

    public void set_collision_func_to_free_simple()
    {
        collision_type = 1;
        collision_func = new delegate_collision(collision_free);
    }

    public void set_collision_func_to_dummy()
    {
        collision_type = 2;
        collision_func = new delegate_collision(collision_dummy);
    }

    void OnCollisionEnter(Collision col)
    {
        if (collision_func != null)
            collision_func(col);
    }

    /// <summary>
    /// Same test as OnCollisionEnter, so a push held over time can also derail the wagon.
    /// </summary>
    void OnCollisionStay(Collision col)
    {
        if (collision_func != null)
            collision_func(col);
    }

    /// <summary>
    /// The contact angle is folded into 0..90 against the wagon axis. Contacts more than 20 degrees
    /// off the axis derail at impulse 100, nearly head-on ones only at 1000.
    /// </summary>
    private bool hard_hit(Collision col, Vector3 wagon_dir)
    {
        imp = col.impulse.magnitude;
        angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);
        cur_imp = (angle > 20) ? low_imp : hi_imp;
        return imp > cur_imp;
    }

    /// <summary>
    /// A wagon already derailed loses 3% of its speed per contact while moving faster than 5.
    /// </summary>
    private void slow_derailed()
    {
        if (rb.velocity.sqrMagnitude > 25)
        {
            rb.velocity = rb.velocity * 0.97f;
        }
    }

    private void collision_dummy(Collision col)
    {
        if (dt == null)
            return;
        if (!dt.wagon_collided[index])
        {
            if (hard_hit(col, dt.wagon_dir[index]))
                dt.crash_wagon(index);
            else
                dt.collision(index);
        }
        else
            slow_derailed();
    }

    private void collision_free(Collision col)
    {
        if (ftcur == null || !ftcur.enabled)
            return;
        if (!ftcur.wagon_collided[index])
        {
            if (hard_hit(col, ftcur.wagon_dir[index]))
                ftcur.crash_wagon(index);
            else
                ftcur.collision(index);
        }
        else
            slow_derailed();
    }

    /// <summary>
    /// Like TrainCollisionFree's main-train branch: a weak hit has no further effect.
    /// </summary>
    private void collision_main(Collision col)
    {
        if (mtcur == null)
            return;
        if (!mtcur.wagon_collided[index])
        {
            if (hard_hit(col, mtcur.wagon_dir[index]))
                crash_in_main();
        }
        else
            slow_derailed();
    }

    private void crash_in_main()
    {
        collided = true;
        rb.useGravity = true;
        mtcur.wagon_collided[index] = true;
        mtcur.train_collided = true;
    }

    /// <summary>
    /// Derails the wagon at once through its current owner.
    /// </summary>
    public void ForceCollide()
    {
        switch (collision_type)
        {
            case 0:
                if (mtcur != null && !mtcur.wagon_collided[index])
                {
                    crash_in_main();
                    rb.velocity = rb.velocity * 0.25f;
                }
                break;
            case 1:
                if (ftcur != null)
                    ftcur.crash_wagon(index);
                break;
            case 2:
                if (dt != null)
                    dt.crash_wagon(index);
                break;
        }
    }

    /// <summary>
    /// Puts a wagon that was saved as crashed back into its crashed physics state.
    /// </summary>
    public void SetCollidedProperties()
    {
        collided = true;
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.detectCollisions = true;
    }

    //////////COUPLERS//////////
    /// <summary>
    /// Shows the coupling parts at an end only while a neighbour is coupled there.
    /// </summary>
    public void CoupleAction(bool hasFront, bool hasRear)
    {
        for (int i = 0; i < couplers.Length; i++)
        {
            couplers[i].gameObject.SetActive(is_front_end(couplers[i].position) ? hasFront : hasRear);
        }
    }

    //////////LIGHTS//////////
    /// <summary>
    /// Head lights of the end facing the train's head on; all other head and red lights off.
    /// </summary>
    public void TurnOnLights()
    {
        for (int i = 0; i < head_lights.Length; i++)
            head_lights[i].enabled = is_front_end(head_lights[i].transform.position);
        for (int i = 0; i < red_lights.Length; i++)
            red_lights[i].enabled = false;
    }

    /// <summary>
    /// Red lights of the end facing the train's tail on; other lights are left as they are, so a
    /// single wagon can show both.
    /// </summary>
    public void TurnOnLightsRed()
    {
        for (int i = 0; i < red_lights.Length; i++)
            red_lights[i].enabled = !is_front_end(red_lights[i].transform.position);
        for (int i = 0; i < head_lights.Length; i++)
            if (!is_front_end(head_lights[i].transform.position))
                head_lights[i].enabled = false;
    }

    public void TurnOffAllLights()
    {
        for (int i = 0; i < head_lights.Length; i++)
            head_lights[i].enabled = false;
        for (int i = 0; i < red_lights.Length; i++)
            red_lights[i].enabled = false;
    }

    //////////DOORS AND INSIDE LIGHT//////////
    /// <summary>
    /// A dummy wagon counts as one with doors when its model has parent/doors; only such wagons get
    /// inside light from their train.
    /// </summary>
    public void init_doors_for_dummy()
    {
        Transform model = transform.Find("parent");
        with_doors_for_dummy = model != null && model.Find("doors") != null;
        EnableInsideLight(false);
    }

    public void EnableInsideLight(bool enable)
    {
        for (int i = 0; i < inside_lights.Length; i++)
            inside_lights[i].enabled = enable;
    }

    /// <summary>
    /// Lit windows at night. Trains pick one of two window textures so neighbouring trains differ.
    /// </summary>
    public void SetEmissionTex(bool on, bool leftVariant)
    {
        Texture t = null;
        if (on)
        {
            if (leftVariant)
            {
                if (emission_left == null)
                    emission_left = Resources.Load("textures\\trains\\emission_left") as Texture;
                t = emission_left;
            }
            else
            {
                if (emission_right == null)
                    emission_right = Resources.Load("textures\\trains\\emission_right") as Texture;
                t = emission_right;
            }
        }
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].GetPropertyBlock(block);
            block.SetColor("_EmissionColor", on ? emission_color : Color.black);
            if (t != null)
                block.SetTexture("_EmissionTex", t);
            renderers[i].SetPropertyBlock(block);
        }
    }

    //////////COLOURS//////////
    private void set_color(Color c)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].GetPropertyBlock(block);
            block.SetColor("_SelectColor", c);
            renderers[i].SetPropertyBlock(block);
        }
    }

    public void set_to_dummy_color()
    {
        set_color(dummy_color);
    }

    public void set_free_to_defaultcolor()
    {
        set_color(free_color);
    }

    /// <summary>
    /// Highlight of a target wagon; set_free_to_defaultcolor takes it off.
    /// </summary>
    public void set_selected_color()
    {
        set_color(selected_color);
    }
}
