/*
 * Keeps a pool of ten large kinematic trigger boxes on one object and places one at a train when
 * SetCollider is called in realistic mode. Each slot records its train id and TrainCollisionMain.
 * Update checks one slot per frame, turns off a box once its train is no longer collided or its
 * object is inactive, and disables itself after a full pass finds no box still in use. Awake must
 * run before SetCollider or Restart, because it builds the arrays they index.
 */
using UnityEngine;

public class CrashCollidersManager : MonoBehaviour
{
    public static CrashCollidersManager CCM = null;

    private void OnDestroy()
    {
        if (CCM == this) CCM = null;
    }

    void Awake()
    {
        if (CCM != null)
        {
            Destroy(this);
        }
        else
        {
            CCM = this;
        }

        // The three parallel arrays share the slot index. colliders_amount is a field initializer,
        // so it is already 10 when Awake runs.
        colliders = new BoxCollider[colliders_amount];
        train_ids = new int[colliders_amount];
        tcs = new TrainCollisionMain[colliders_amount];

        Vector3 size = new Vector3(1500, 100, 1500);
        // A kinematic Rigidbody lets the trigger boxes report overlaps without physics moving this
        // object.
        gameObject.AddComponent<Rigidbody>();
        gameObject.GetComponent<Rigidbody>().isKinematic = true;

        for (int a = 0; a < colliders_amount; a++)
        {
            colliders[a] = gameObject.AddComponent<BoxCollider>();
            colliders[a].size = size;
            colliders[a].enabled = false;
            colliders[a].isTrigger = true;
            train_ids[a] = -1;
        }

        // Update stays off until SetCollider places a box.
        this.enabled = false;
    }

    BoxCollider[] colliders;
    TrainCollisionMain[] tcs;

    int[] train_ids;

    int colliders_amount = 10;

    bool all_colliders_are_disabled = true;

    public void SetCollider(Vector3 pos, int train_id, TrainCollisionMain tc)
    {
        if (!controls.CTRL.realistic_mode_value) return;

        // Fast path for repeated calls from the same train: its last box is still enabled, so
        // there is nothing to place.
        if (last_id == train_id)
            if (colliders[last_id_collider_index].enabled)
                return;

        // Each box is 100 units tall, so a centre 20 below pos spans from pos.y - 70 to pos.y +
        // 30.
        pos.y -= 20;

        int availible_index = -1;
        // Returns at once if this train already owns an enabled box. Otherwise availible_index
        // ends as the highest disabled slot. If all ten are enabled, nothing is placed.
        for (int a = 0; a < colliders_amount; a++)
        {
            if (train_ids[a] == train_id)
                if (colliders[a].enabled)
                    return;
            if (!colliders[a].enabled) availible_index = a;
        }

        if (availible_index != -1)
        {
            colliders[availible_index].center = pos;
            colliders[availible_index].enabled = true;
            train_ids[availible_index] = train_id;
            tcs[availible_index] = tc;
            last_id = train_id;
            last_id_collider_index = availible_index;
            this.enabled = true;
        }
        // Resetting the flag and the cursor restarts the sweep at slot 0, so a new box gets a full
        // pass before Update can switch the component off.
        all_colliders_are_disabled = true;
        current_collider = 0;
    }

    public void Restart()
    {
        all_colliders_are_disabled = true;
        this.enabled = false;
        for (int a = 0; a < colliders_amount; a++)
        {
            colliders[a].enabled = false;
        }
        last_id = -1;
        last_id_collider_index = -1;
        current_collider = 0;
    }

    int last_id = -1;
    int last_id_collider_index = -1;

    int current_collider = 0;

    /// <summary>
    /// One slot per frame means a full sweep of ten slots takes ten frames.
    /// </summary>
    void Update()
    {
        if (colliders[current_collider].enabled)
        {
            if (!tcs[current_collider].collided || !tcs[current_collider].gameObject.activeSelf)
            {
                colliders[current_collider].enabled = false;
            }
            else all_colliders_are_disabled = false;
        }

        // At the end of a pass, the component turns off if no slot stayed in use. Otherwise the
        // flag is re-armed for the next pass.
        if (current_collider + 1 >= colliders_amount)
        {
            current_collider = 0;
            if (all_colliders_are_disabled)
            {
                this.enabled = false;
            }
            else
            {
                all_colliders_are_disabled = true;
            }
        }
        else current_collider++;
    }
}
