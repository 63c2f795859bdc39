using UnityEngine;

/// <summary>
/// The arrow in the world under "display_target_arrow": it hovers over the main train and turns
/// towards the object given with Set_Train_to_Display (the map target of a mission). opacity is
/// its visibility, 0 hidden to 1 shown; controls sets it directly or through SetOpacity.
/// </summary>
public class Signal_Arrow : MonoBehaviour
{
    public float opacity;
    public float height_above_train = 8f;

    private GameObject train_to_display;
    private ObjectsGenerator objgen;
    private Renderer[] rends;
    private Color[] colors;
    private int color_id;
    private float applied_opacity = -1f;
    private Vector3 look_pos;

    private void Awake()
    {
        color_id = Shader.PropertyToID("_TintColor");
        rends = GetComponentsInChildren<Renderer>();
        colors = new Color[rends.Length];
        for (int i = 0; i < rends.Length; i++) colors[i] = rends[i].material.GetColor(color_id);
    }

    private void Start()
    {
        GameObject objects = GameObject.Find("objects");
        if (objects != null) objgen = objects.GetComponent<ObjectsGenerator>();
        Apply_Opacity();
    }

    public void SetOpacity(float value)
    {
        opacity = value;
        Apply_Opacity();
    }

    public void Set_Train_to_Display(GameObject go)
    {
        train_to_display = go;
    }

    private void Apply_Opacity()
    {
        if (applied_opacity == opacity) return;
        applied_opacity = opacity;
        Color c;
        for (int i = 0; i < rends.Length; i++)
        {
            if (rends[i] == null) continue;
            c = colors[i];
            c.a = colors[i].a * Mathf.Clamp01(opacity);
            rends[i].material.SetColor(color_id, c);
            rends[i].enabled = opacity > 0.001f;
        }
    }

    private void LateUpdate()
    {
        Apply_Opacity();
        if (opacity <= 0.001f || train_to_display == null || objgen == null || objgen.maintrain == null) return;
        transform.position = objgen.maintrain.averagePos + Vector3.up * height_above_train;
        look_pos = train_to_display.transform.position;
        look_pos.y = transform.position.y;
        if (Vector3.SqrMagnitude(look_pos - transform.position) > 0.01f) transform.LookAt(look_pos);
    }
}
