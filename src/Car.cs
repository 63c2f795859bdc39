/*
 * Awake copies the route's child positions into points once and adds a forward trigger box; Start
 * then resets the car and aims it from its start point at the next point. Each physics step
 * FixedUpdate moves the private pos along points and places the transform and rigidbody there,
 * braking while OnTriggerStay or controls.CTRL reports something ahead. A strong collision sets
 * car_collided and hands the car to physics; hide_car then hides it and unhide_car calls Start to
 * bring it back. LoadData and SaveData store this state under the GameObject's name, and LoadData
 * restarts whichever coroutine was pending.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A road vehicle driving round its route: the children of route, in order, as a closed loop. It
/// keeps its distance from other cars and waits while a wagon stands in front of it (a level
/// crossing). A car hit hard by a train is wrecked, hidden after a while and brought back at its
/// start point once no other car is there.
/// </summary>
public class Car : MonoBehaviour, IDataPersistence
{
    public int car_id;
    public string sourceName = "";
    public Transform route;
    public int start_cur = 0;
    public int start_increment = 1;
    public float speed_max = 12f;
    public float accel = 2f;
    public float brake_accel = 6f;
    public float look_ahead = 16f;
    public float car_length = 4.5f;
    public float crash_impulse = 500f;

    /// <summary>
    /// The car's place on its route; FixedUpdate computes movement from it and the route points,
    /// not from the transform.
    /// </summary>
    public Vector3 pos;
    public float speed;
    public int speed_sign = 1;
    public int cur;
    public int increment = 1;
    public bool car_collided;
    public bool collider_ahead;
    public bool headlight_status;

    /// <summary>
    /// These flags keep a second copy of each coroutine from starting.
    /// </summary>
    private bool hide_car_running;
    private bool unhide_car_running;
    private Vector3[] points = new Vector3[0];
    private Rigidbody rb;
    private BoxCollider ahead_collider;
    private GameObject car_parent;
    private Light[] lights = new Light[0];
    private bool listeners_added;
    private WaitForSeconds hide_delay = new WaitForSeconds(20);
    private WaitForSeconds check_delay = new WaitForSeconds(1);

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // The first child is the visible model; hiding it hides the car while this component keeps
        // running. With no children the root object is used.
        car_parent = transform.childCount > 0 ? transform.GetChild(0).gameObject : gameObject;
        lights = GetComponentsInChildren<Light>();
        if (route != null)
        {
            points = new Vector3[route.childCount];
            for (int i = 0; i < points.Length; i++)
                points[i] = route.GetChild(i).position;
        }
        // A trigger box in front of the car sees wagons and cars ahead.
        ahead_collider = gameObject.AddComponent<BoxCollider>();
        ahead_collider.isTrigger = true;
        // With look_ahead 16 and car_length 4.5 the center is at z = 2.25 + 8 = 10.25, so the box
        // runs from the car's front, 2.25, to 18.25.
        ahead_collider.size = new Vector3(2f, 2f, look_ahead);
        ahead_collider.center = new Vector3(0, 1f, car_length * 0.5f + look_ahead * 0.5f);
        pos = points.Length > 0 ? points[Mathf.Clamp(start_cur, 0, points.Length - 1)] : transform.position;
    }

    /// <summary>
    /// Also run again on a restart: the car goes back to its start point, whole and visible.
    /// </summary>
    public void Start()
    {
        // A load may have disabled the component, so the reset turns it back on.
        enabled = true;
        car_collided = false;
        collider_ahead = false;
        hide_car_running = false;
        unhide_car_running = false;
        speed = 0;
        speed_sign = 1;
        car_parent.SetActive(true);
        if (rb != null)
        {
            // Gravity stays off while driving because the position is set directly;
            // OnCollisionEnter turns it on only for a wreck.
            rb.useGravity = false;
            rb.isKinematic = false;
            rb.detectCollisions = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        increment = start_increment;
        if (points.Length >= 2)
        {
            int start = Mathf.Clamp(start_cur, 0, points.Length - 1);
            pos = points[start];
            // cur is always the point being driven toward.
            cur = next_index(start);
            place(Vector3.zero);
        }
        else
        {
            pos = transform.position;
        }
        if (controls.CTRL != null)
        {
            if (controls.CTRL.night_mode_value > 0 && controls.CTRL.IsTimeToLight())
                set_lights(true);
            else
                set_lights(false);
            // Start runs again on every respawn, so the listener is added only once.
            if (!listeners_added)
            {
                controls.CTRL.TurnOnOffHeadLightsEvent.AddListener(OnTurnOnOffHeadLightsEvent);
                listeners_added = true;
            }
        }
    }

    /// <summary>
    /// Wraps in both directions: with 5 points, 4 + 1 gives 0, and 0 - 1 gives 4.
    /// </summary>
    private int next_index(int i)
    {
        int n = i + increment;
        if (n >= points.Length)
            n = 0;
        if (n < 0)
            n = points.Length - 1;
        return n;
    }

    /// <summary>
    /// A car counts as present while it is active and shown; a wrecked car that was hidden does
    /// not block others.
    /// </summary>
    public bool CheckCarEnabled()
    {
        return enabled && gameObject.activeInHierarchy && car_parent.activeSelf;
    }

    private void FixedUpdate()
    {
        // A wrecked or hidden car does not drive and forgets anything it saw ahead.
        if (car_collided || points.Length < 2 || !car_parent.activeSelf)
        {
            collider_ahead = false;
            return;
        }
        float delta = Time.fixedDeltaTime;
        Vector3 dir = Vector3.Normalize(points[cur] - pos);
        // collider_ahead comes from the trigger callbacks of the previous physics step. It is
        // cleared here, so the car stays blocked only while something keeps standing in the box.
        bool blocked = collider_ahead || (controls.CTRL != null && controls.CTRL.CheckIfOtherCarNear(car_id, pos + dir * look_ahead));
        collider_ahead = false;

        // With brake_accel 6 and a step of 0.02 s, speed drops by 0.12 per step and never goes
        // below 0, so 12 stops in 100 steps.
        if (blocked)
            speed = speed > brake_accel * delta ? speed - brake_accel * delta : 0;
        else if (speed < speed_max)
            speed = Mathf.Min(speed_max, speed + accel * delta);

        if (speed <= 0)
        {
            if (rb != null)
                rb.velocity = Vector3.zero;
            return;
        }

        // Speed 12 with a step of 0.02 s gives left 0.24. If the next point is 0.1 away, the loop
        // moves onto it, advances cur, and the last 0.14 is spent on the new segment.
        float left = speed * delta;
        Vector3 old_pos = pos;
        float dist = Vector3.Magnitude(points[cur] - pos);
        while (dist < left)
        {
            left -= dist;
            pos = points[cur];
            cur = next_index(cur);
            dist = Vector3.Magnitude(points[cur] - pos);
        }
        pos = pos + Vector3.Normalize(points[cur] - pos) * left;
        // The rigidbody gets the real displacement per second, so collisions see the car's actual
        // motion.
        place((pos - old_pos) / delta);
    }

    private void place(Vector3 velocity)
    {
        transform.position = pos;
        Vector3 dir = points[cur] - pos;
        // LookRotation needs a nonzero direction, so the car keeps its rotation when standing on
        // its target point.
        if (dir.sqrMagnitude > 0.0001f)
            transform.rotation = Quaternion.LookRotation(dir);
        if (rb != null)
            rb.velocity = velocity;
    }

    private void OnTriggerStay(Collider other)
    {
        // Colliders belonging to this car are skipped.
        Car other_car = other.GetComponentInParent<Car>();
        if (other_car == this)
            return;
        // A car counts only when it is in front; its own trigger may reach this car from behind.
        if (other.CompareTag("wagon") ||
            (other_car != null && Vector3.Dot(other_car.transform.position - pos, transform.forward) > 0))
        {
            collider_ahead = true;
        }
    }

    /// <summary>
    /// A hard hit, such as a train at a level crossing, wrecks the car.
    /// </summary>
    private void OnCollisionEnter(Collision col)
    {
        if (car_collided)
            return;
        // Only an impulse above crash_impulse wrecks the car; smaller bumps leave it driving.
        if (col.impulse.magnitude > crash_impulse)
        {
            car_collided = true;
            speed = 0;
            // From here physics moves the wreck, since FixedUpdate no longer places it.
            if (rb != null)
                rb.useGravity = true;
            set_lights(false);
            StartCoroutine(hide_car());
        }
    }

    private IEnumerator hide_car()
    {
        if (hide_car_running)
            yield break;
        hide_car_running = true;
        // The wreck stays in view for 20 seconds before it is hidden.
        yield return hide_delay;
        car_parent.SetActive(false);
        if (rb != null)
        {
            rb.detectCollisions = false;
            rb.useGravity = false;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        hide_car_running = false;
        StartCoroutine(unhide_car());
    }

    /// <summary>
    /// Brings a hidden car back at its start point as soon as no other car stands there.
    /// </summary>
    private IEnumerator unhide_car()
    {
        if (unhide_car_running)
            yield break;
        unhide_car_running = true;
        Vector3 start_pos = points.Length > 0 ? points[Mathf.Clamp(start_cur, 0, points.Length - 1)] : transform.position;
        // Checks once a second until the start point is free of other cars.
        while (controls.CTRL.CheckIfOtherCarNear(car_id, start_pos))
        {
            yield return check_delay;
        }
        unhide_car_running = false;
        // Start makes the car visible, whole and back at its start point.
        Start();
    }

    public void OnTurnOnOffHeadLightsEvent()
    {
        // A wreck keeps its lights off.
        if (car_collided)
            return;
        set_lights(controls.CTRL.IsTimeToLight());
    }

    private void set_lights(bool on)
    {
        headlight_status = on;
        for (int i = 0; i < lights.Length; i++)
            lights[i].enabled = on;
    }

    public void LoadData(ref GameData data)
    {
        // Cars are keyed by GameObject name, so each car needs its own name to keep its own state.
        if (!data.Cars.ContainsKey(name))
            return;
        CarData d = data.Cars[name];
        // Coroutines from before the load are stopped, and the saved state decides which one
        // restarts below.
        StopAllCoroutines();
        hide_car_running = false;
        unhide_car_running = false;
        enabled = d.enabled;
        car_id = d.car_id;
        start_cur = d.start_cur;
        start_increment = d.start_increment;
        car_collided = d.car_collided || d.carCollision_collided;
        speed = d.speed;
        // A stored 0 is read as 1.
        speed_sign = d.speed_sign == 0 ? 1 : d.speed_sign;
        cur = d.cur;
        increment = d.increment == 0 ? 1 : d.increment;
        pos = d.pos;
        collider_ahead = d.collider_ahead;
        gameObject.SetActive(d.carGameObjectActive);
        car_parent.SetActive(d.carParentObjectActive);
        set_lights(d.headlight_status);
        // A wreck is restored from its saved transform and rigidbody state, not placed on the
        // route.
        if (car_collided)
        {
            transform.position = d.carRBPosition;
            transform.rotation = d.carRBRotation;
            if (rb != null)
            {
                // A hidden wreck gets no gravity or collisions, as hide_car leaves it.
                rb.useGravity = car_parent.activeSelf;
                rb.detectCollisions = car_parent.activeSelf;
                rb.velocity = d.carRBVelocity;
                rb.angularVelocity = d.carRBAngularVelocity;
            }
        }
        else if (points.Length >= 2 && cur < points.Length)
        {
            place(Vector3.zero);
        }
        // A coroutine cannot start on an inactive object.
        if (!gameObject.activeInHierarchy)
            return;
        // A wreck that is still visible starts hide_car again with its full delay, and a hidden
        // car waits to reappear.
        if (d.hide_car_running || (car_collided && car_parent.activeSelf))
            StartCoroutine(hide_car());
        else if (d.unhide_car_running || !car_parent.activeSelf)
            StartCoroutine(unhide_car());
    }

    public void SaveData(ref GameData data)
    {
        // If a car with the same name was already saved, this one is not saved.
        if (data.Cars.ContainsKey(name))
            return;
        CarData s = new CarData();
        s.sourceName = sourceName;
        s.enabled = enabled;
        s.car_id = car_id;
        s.start_cur = start_cur;
        s.start_increment = start_increment;
        s.car_collided = car_collided;
        // The same flag goes into both fields, and LoadData accepts either one.
        s.carCollision_collided = car_collided;
        s.speed = speed;
        s.speed_sign = speed_sign;
        s.cur = cur;
        s.increment = increment;
        s.pos = pos;
        s.collider_ahead = collider_ahead;
        s.headlight_status = headlight_status;
        s.hide_car_running = hide_car_running;
        s.unhide_car_running = unhide_car_running;
        s.carGameObjectActive = gameObject.activeSelf;
        s.carParentObjectActive = car_parent.activeSelf;
        s.carRBPosition = transform.position;
        s.carRBRotation = transform.rotation;
        if (rb != null)
        {
            s.carRBVelocity = rb.velocity;
            s.carRBAngularVelocity = rb.angularVelocity;
        }
        data.Cars.Add(name, s);
    }
}
