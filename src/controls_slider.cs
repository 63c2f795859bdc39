/*
 * Holds a camera control reference and two sliders, but its handler and Awake are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class controls_slider : MonoBehaviour
{
    private CameraControl cameracontrol;
    [SerializeField] private Slider slider_height, slider_angle;

    private void onValueChanged(float value)
    {
    }
    private void Awake()
    {
    }
}
