/*
 * Puts a tinted marker just behind the wagon at the train's disconnect index, facing that wagon.
 * The marker fades out as the train's speed rises above the decoupling limit. It is hidden while
 * the train is collided.
 */
using UnityEngine;
using UnityEngine.UI;

public class Disconnect_Indicator : MonoBehaviour
{
    private controls ctrl;

    private Vector3 shift_pos = new Vector3(0, 0, 0);
    /// <summary>
    /// 100/255, about 0.39, then scaled by top_interface.alpha.
    /// </summary>
    private float max_alpha = 1.0f / 255 * 100;
    private Color color = new Color(1, 90.0f/255, 0, 1);

    Renderer rend;
    int color_id;

    void Start()
    {
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        rend = GetComponentInChildren<Renderer>();
        color_id = Shader.PropertyToID("_TintColor");
        color.a = 0.0f;
        // Writing to sharedMaterial changes every renderer that uses this material.
        rend.sharedMaterial.SetColor(color_id, color);
    }

    // Update is called once per frame
    void Update()
    {
        if (!ctrl.train.train_collided)
        {
            // Steps back past the wagon's first axle by first_axis plus 0.2 units along the
            // wagon's local z axis.
            shift_pos.z = -ctrl.train.wagon_tc[ctrl.train.disconnect_index].first_axis - 0.2f;
            transform.position = ctrl.train.wagon[ctrl.train.disconnect_index].transform.TransformPoint(shift_pos);
            transform.LookAt(ctrl.train.wagon[ctrl.train.disconnect_index].transform.position);
            // Lerp clamps t to 0..1: at or below the decoupling limit the marker is fully visible,
            // and 2 units of speed above it it is gone.
            color.a = Mathf.Lerp(max_alpha * ctrl.top_interface.alpha, 0f, (ctrl.train.speed - ctrl.decouple_speed_limit) * 0.5f);
            rend.sharedMaterial.SetColor(color_id, color);
        }

        else
        {
            color.a = 0;
            rend.sharedMaterial.SetColor(color_id, color);
        }

        
        
        
    }
}
