/*
 * Handles collisions for one DummyTrain wagon. A hit whose impulse exceeds a threshold set by the
 * contact angle marks the wagon and the train collided and lets gravity act on the wagon. Weaker
 * hits are passed to DummyTrain.collision, and wagons that have already collided are damped on
 * further contact.
 */
using UnityEngine;

public class TrainCollision : MonoBehaviour
{
    Rigidbody rb;
    DummyTrain dt;
    int index;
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
        dt = GetComponentInParent<DummyTrain>();
        // Sibling order selects this wagon's entries in the DummyTrain wagon arrays.
        index = transform.GetSiblingIndex();


    }

    void LateUpdate()
    {
    }

    void OnTriggerEnter(Collider other)
    {


    }



    void OnCollisionEnter(Collision col)
    {

        if (dt.wagon_collided[index] == false)
        {
            imp = col.impulse.magnitude;
            wagon_dir = dt.wagon_dir[index];



            // Folds Vector3.Angle (0..180) into the 0..90 angle between the contact normal and the
            // wagon axis, whichever way the axis points; for example, 150° gives 30°.
            angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);

           

            // Contacts within 20° of the wagon axis need an impulse over 1000; all others need
            // over 100.
            cur_imp = (angle > 20) ? low_imp : hi_imp ;

            if (imp > cur_imp)
            {

                rb.useGravity = true;
                dt.wagon_collided[index] = true;
                dt.train_collided = true;
            }
           
                if (!dt.wagon_collided[index])
                {
                dt.collision(index);
                }
           

        }
        else
        {

            // Collided wagons moving faster than 5 units/s lose 3% of their velocity per contact
            // callback.
            if (rb.velocity.sqrMagnitude > 25)
            {

                rb.velocity = rb.velocity * 0.97f;
            }
        }



    }



    /// <summary>
    /// Same test as OnCollisionEnter, run on every frame of sustained contact.
    /// </summary>
    void OnCollisionStay(Collision col)
    {

        if (dt.wagon_collided[index] == false)
        {
            imp = col.impulse.magnitude;
            wagon_dir = dt.wagon_dir[index];

            angle = 90 - Mathf.Abs((Vector3.Angle(col.contacts[0].normal, wagon_dir)) - 90);



            cur_imp = (angle > 20) ? low_imp : hi_imp;

            if (imp > cur_imp)
            {

                rb.useGravity = true;
                dt.wagon_collided[index] = true;
                dt.train_collided = true;
            }
           
                if (!dt.wagon_collided[index])
                {

                    dt.collision(index);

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
