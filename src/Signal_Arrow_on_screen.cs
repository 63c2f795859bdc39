using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The on-screen arrow "Image_TARGET_ARROW": it turns towards what the player has to reach and
/// keeps target_dist, the distance in km from the main train to it. What it points at:
/// - a wagon given with Set_Wagon_to_Display;
/// - a train given with Set_Train_to_Display; the main train itself means nothing to reach, and
///   the arrow hides;
/// - with Set_Train_to_Display(null), the current target, at the place the path analyser keeps
///   for the arrow (target_pos_for_signal_arrow).
/// With nothing to reach, target_dist is far (no_target_dist), so waits for arrival keep waiting.
/// </summary>
public class Signal_Arrow_on_screen : MonoBehaviour
{
    public MainTrain maintrain;
    public Targets[] targets;
    public float target_dist = no_target_dist;

    private const float no_target_dist = 9999f;

    private GameObject train_to_display;
    private GameObject wagon_to_display;
    private Image image;
    private PathAnalizer pathanalizer;
    private Transform cam;
    private Vector3 target_pos;
    private Vector3 dir;

    private void Start()
    {
        image = GetComponent<Image>();
        GameObject path = GameObject.Find("path");
        if (path != null) pathanalizer = path.GetComponent<PathAnalizer>();
        if (maintrain == null)
        {
            GameObject train = GameObject.Find("train");
            if (train != null) maintrain = train.GetComponent<MainTrain>();
        }
        re_set_targets();
    }

    public void Set_Train_to_Display(GameObject go)
    {
        train_to_display = go;
        wagon_to_display = null;
    }

    public void Set_Wagon_to_Display(GameObject go)
    {
        wagon_to_display = go;
        train_to_display = null;
    }

    /// <summary>Takes controls' target list again after controls made a new one.</summary>
    public void re_set_targets()
    {
        if (controls.CTRL != null) targets = controls.CTRL.targets;
    }

    /// <summary>Where a train is: the middle of a main train, the head of an AI train.</summary>
    private Vector3 Train_Position(GameObject go)
    {
        MainTrain mt = go.GetComponent<MainTrain>();
        if (mt != null) return mt.averagePos;
        DummyTrain dt = go.GetComponent<DummyTrain>();
        if (dt != null) return dt.pos;
        TrainCollisionMain tc = go.GetComponentInChildren<TrainCollisionMain>();
        if (tc != null) return tc.transform.position;
        return go.transform.position;
    }

    private bool Find_Target()
    {
        if (wagon_to_display != null)
        {
            target_pos = wagon_to_display.transform.position;
            return true;
        }
        if (train_to_display != null)
        {
            if (train_to_display == maintrain.gameObject) return false;
            target_pos = Train_Position(train_to_display);
            return true;
        }
        if (controls.CTRL == null || pathanalizer == null || targets == null) return false;
        int n = controls.CTRL.currentTarget;
        if (n < 0 || n >= targets.Length || targets[n] == null) return false;
        target_pos = pathanalizer.target_pos_for_signal_arrow;
        return true;
    }

    private void Update()
    {
        bool shown = maintrain != null && Find_Target();
        if (image != null) image.enabled = shown;
        if (!shown)
        {
            target_dist = no_target_dist;
            return;
        }

        dir = target_pos - maintrain.averagePos;
        target_dist = dir.magnitude * 0.001f;

        // The arrow turns in the screen plane: up on the screen is straight ahead of the camera
        // along the ground.
        if (cam == null)
        {
            Camera c = Camera.main;
            if (c != null) cam = c.transform;
        }
        if (cam == null) return;
        dir = target_pos - cam.position;
        Vector3 forward = cam.forward;
        forward.y = 0f;
        Vector3 right = cam.right;
        right.y = 0f;
        float angle = Mathf.Atan2(Vector3.Dot(dir, right), Vector3.Dot(dir, forward)) * Mathf.Rad2Deg;
        transform.localRotation = Quaternion.Euler(0f, 0f, -angle);
    }
}
