/*
 * Switches the Canvas's CanvasScaler between matching height and matching width based on the main
 * camera's aspect ratio. It sets the value once in Start, then again in Update whenever the aspect
 * has changed since the last check.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Main_menu_scaler : MonoBehaviour {

    /// <summary>
    /// Aspect seen at the last check, so that Update rewrites the scaler only when the screen shape
    /// changes.
    /// </summary>
    float last_aspect;
    float matchWidthOrHeight;

    IEnumerator AnimateMatchWidthOrHeight() {
        float anim = 0.0f;
        while (anim < 1.0f) {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = Mathf.SmoothStep(0.5f, matchWidthOrHeight, anim);
            anim += Time.deltaTime;
            yield return null;
        }
        GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = matchWidthOrHeight;
    }

    void Start () {
		// 1.78 sits just above 16:9 (16/9 is about 1.778). So a 2.0 screen matches height (1.0),
		// while a 16:9 or narrower screen matches width (0.0).
		if (Camera.main.aspect > 1.78f) {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1.0f;
        } else {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0.0f;
        }
        last_aspect = Camera.main.aspect;
    }

    void Update () {
        // Exact float comparison is enough here, because the value is only compared against the
        // last reading of the same property.
        if (last_aspect != Camera.main.aspect) {
            if (Camera.main.aspect > 1.78f) {
                GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 1.0f;
            } else {
                GameObject.Find("Canvas").GetComponent<CanvasScaler>().matchWidthOrHeight = 0.0f;
            }
            last_aspect = Camera.main.aspect;
        }          
    }
}
