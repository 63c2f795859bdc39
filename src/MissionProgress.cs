using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On "Image_MISSION_PROGRESS" in mission scenes: fills its image with the share of mission
/// targets reached. controls calls Start again on a restart and Complete when the mission is
/// won; mission_complete then stops the mission's time limit from failing it.
/// </summary>
public class MissionProgress : MonoBehaviour
{
    public bool mission_complete;

    private Image image;

    public void Start()
    {
        image = GetComponent<Image>();
        mission_complete = false;
        if (image != null)
            image.fillAmount = 0f;
    }

    void Update()
    {
        if (mission_complete || image == null || controls.CTRL == null || controls.CTRL.targets == null || controls.CTRL.targets.Length == 0)
            return;
        // currentTarget counts the targets already reached; -10 (no target) shows as empty.
        image.fillAmount = Mathf.Clamp01((float)controls.CTRL.currentTarget / controls.CTRL.targets.Length);
    }

    public void Complete()
    {
        mission_complete = true;
        if (image != null)
            image.fillAmount = 1f;
    }
}
