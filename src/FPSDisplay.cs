/*
 * Draws the smoothed frame rate next to a stored version number in the top-left corner, unless the
 * build is for distribution. Labels for 0 to 254 fps are formatted once in Start, and OnGUI picks
 * one.
 */
using UnityEngine;
 
public class FPSDisplay : MonoBehaviour
{
    private float deltaTime;

    Rect rect;
    GUIStyle style;
    string text;
    int fps;
    float version;
    string[] cacheString;

    void Awake()
    {
        if(Advertisment.AD != null){
            if(Advertisment.AD.For_Distribution){
                enabled = false;
                return;
            }
        }
        float offset = 0;
        // PlayerPrefs gives 0 when no version is stored.
        version = PlayerPrefs.GetFloat("Version");
        int w = Screen.width, h = Screen.height;
        rect = new Rect(w / (42f - offset), 0, w, h * 2 / 100);
        style = new GUIStyle();
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color(1, 0.5f, 0.5f, 1);
    }

    void Start(){
        cacheString = new string[255];
        for (int i = 0; i < cacheString.Length; i++)
        {
            cacheString[i] = version.ToString("0.000") + "   " + i.ToString("00");
        }
    }

    void Update()
    {
        // Exponential smoothing: each frame moves the average a tenth of the way toward the new
        // unscaled delta.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        // Rounds to the nearest whole number: a delta of 0.0166 s gives 60.2, plus 0.5, cast to
        // 60.
        fps = (int)(1.0f / deltaTime + 0.5f);
        if (fps < 0) fps = 0;
        if (fps < cacheString.Length)
        {
            text = cacheString[fps];
        }
        else
        {
            // Rates of 255 and above show the 254 label.
            text = cacheString[cacheString.Length - 1];
        }
        GUI.Label(rect, text, style);
    }
}
