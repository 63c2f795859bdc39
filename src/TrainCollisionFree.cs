/*
 * Handles collisions for one wagon of a FreeTrain, or of the main train while that FreeTrain
 * component is disabled. The same angle-dependent impulse test marks either the FreeTrain wagon at
 * its sibling index or the MainTrain wagon at mt_index as collided and turns on gravity. Wagons
 * that have already collided are damped on further contact. Unlike TrainCollision, a hit below the
 * threshold changes no state.
 */
using UnityEngine;

public class TrainCollisionFree : MonoBehaviour
{
    Rigidbody rb;
    FreeTrain ft;
    MainTrain mt;
    int index;
    /// <summary>
    /// Index of this wagon in the MainTrain wagon arrays, set from outside; used only while the
    /// FreeTrain component is disabled.
    /// </summary>
    public int mt_index;
    float imp;
    float angle;
    float low_imp = 100;
    float hi_imp = 1000;
    Vector3 wagon_dir;
    float cur_imp;


    // Use this for initialization
    void Start()
    {

        rb = GetComponent<Rigidbody>();
        ft = GetComponentInParent<FreeTrain>();
        index = transform.GetSiblingIndex();

        // Gets the MainTrain from the scene object named "train".
        mt = GameObject.Find("train").GetComponent<MainTrain>();

    }

    void LateUpdate()
    {
    }

    void OnTriggerEnter(Collider other)
    {


    }


    void OnCollisionEnter(Collision col)
    {

        // While the FreeTrain is enabled, the wagon's hits count for it; otherwise they are
        // recorded on the main train.
        if (ft.enabled)

        {


            if (ft.wagon_collided[index] == false)
            {
                imp = col.impulse.magnitude;
                wagon_dir = ft.wagon_dir[index];



                // Folds the 0..180 angle between the contact normal and the wagon axis into 0..90;
                // for example, 160° becomes 20°, which still uses the 1000 threshold because the
                // test is angle > 20.
                angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);



                cur_imp = (angle > 20) ? low_imp : hi_imp;

                // An impulse above the threshold derails the wagon: gravity is switched on, and
                // both the wagon and the train are flagged collided.
                if (imp > cur_imp)
                {

                    rb.useGravity = true;
                    ft.wagon_collided[index] = true;
                    ft.train_collided = true;
                }

                
            }
            else
            {

                // Already collided: speeds above 5 units/s are cut by 3% per callback.
                if (rb.velocity.sqrMagnitude > 25)
                {

                    rb.velocity = rb.velocity * 0.97f;
                }
            }

        }
        else
        {


            // The same test, applied to the main train's flags at mt_index.
            if (mt.wagon_collided[mt_index] == false)
            {
                imp = col.impulse.magnitude;
                wagon_dir = mt.wagon_dir[mt_index];



                angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);



                cur_imp = (angle > 20) ? low_imp : hi_imp;

                if (imp > cur_imp)
                {

                    rb.useGravity = true;
                    mt.wagon_collided[mt_index] = true;
                    mt.train_collided = true;
                }
               


            }
            else
            {

                if (rb.velocity.sqrMagnitude > 25)
                {

                    rb.velocity = rb.velocity * 0.97f;
                }
            }

        }



    }



    /// <summary>
    /// Repeats the OnCollisionEnter logic on every frame of sustained contact, so steady pressure
    /// above the threshold also derails a wagon.
    /// </summary>
    void OnCollisionStay(Collision col)
    {

        if (ft.enabled)
        {


            if (ft.wagon_collided[index] == false)
            {
                imp = col.impulse.magnitude;
                wagon_dir = ft.wagon_dir[index];

                angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);



                cur_imp = (angle > 20) ? low_imp : hi_imp;

                if (imp > cur_imp)
                {

                    rb.useGravity = true;
                    ft.wagon_collided[index] = true;
                    ft.train_collided = true;
                }
                





            }
            else
            {

                if (rb.velocity.sqrMagnitude > 25)
                {

                    rb.velocity = rb.velocity * 0.97f;
                }
            }

        }
        else
        {


            if (mt.wagon_collided[mt_index] == false)
            {
                imp = col.impulse.magnitude;
                wagon_dir = mt.wagon_dir[mt_index];



                angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);



                cur_imp = (angle > 20) ? low_imp : hi_imp;

                if (imp > cur_imp)
                {

                    rb.useGravity = true;
                    mt.wagon_collided[mt_index] = true;
                    mt.train_collided = true;
                }
               


            }
            else
            {

                if (rb.velocity.sqrMagnitude > 25)
                {

                    rb.velocity = rb.velocity * 0.97f;
                }
            }

        }




    }

}
