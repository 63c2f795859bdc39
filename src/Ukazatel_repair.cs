using UnityEngine;

/// <summary>
/// The repair pointer ("указатель" = pointer), one of controls.ukazatel_pool. A broken-down train
/// takes a free one, sets tc to its wagon, switches it on and parents it above that wagon. When
/// the wagon no longer needs the repair station (tc.need_to_station false) or is gone, the pointer
/// goes back under its pool parent and switches off, free for the next breakdown.
/// </summary>
public class Ukazatel_repair : MonoBehaviour
{
    public TrainCollisionMain tc;

    private Transform pool_parent;

    private void OnEnable()
    {
        // Whoever takes the pointer switches it on first and parents it to the wagon after, so the
        // parent here is still the pool's.
        pool_parent = transform.parent;
    }

    private void Update()
    {
        if (tc == null || !tc.need_to_station)
        {
            tc = null;
            transform.parent = pool_parent;
            gameObject.SetActive(false);
        }
    }
}
