/*
 * Moves a marker from wagon to wagon for about five seconds. Show resets it to wagon 0. Each frame
 * it copies the current wagon's pose, and each time (int)(ctrl.timer * 6) changes it steps to the
 * next wagon and hides once anim_time passes 5.
 */
using UnityEngine;

public class Locomotive_Indicator : MonoBehaviour
{
    public float anim_time, last_timer_save;
    controls ctrl;
    int wagon_cur;

    public void Set_Locomotive_to_Display()
    {
        int start_wagon = wagon_cur;
        wagon_cur--;
        if (wagon_cur < 0)
        {
            wagon_cur = ctrl.train.Real_wagon_count - 1;
        }
        // Steps backwards, wrapping from 0 to Real_wagon_count - 1, until it finds a wagon
        // parented directly to the train, and stops after a full lap if none is.
        while(ctrl.train.wagon[wagon_cur].parent != ctrl.train.transform)
        {
            wagon_cur--;
            if (wagon_cur < 0)
            {
                wagon_cur = ctrl.train.Real_wagon_count - 1;
            }
            if (start_wagon == wagon_cur)
                break;
        }
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        anim_time = 0;
        wagon_cur = 0;
    }

    // Start is called before the first frame update
    void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = ctrl.train.wagon[wagon_cur].position;
        transform.rotation = ctrl.train.wagon[wagon_cur].rotation;
        anim_time += Time.deltaTime;
        if ((int)(ctrl.timer * 6) != last_timer_save)
        {
            Set_Locomotive_to_Display();
            last_timer_save = (int)(ctrl.timer * 6);
            if (anim_time > 5)
                this.gameObject.SetActive(false);
        }
    }
}
