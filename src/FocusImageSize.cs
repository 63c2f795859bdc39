/*
 * Makes the attached image a square twice the canvas's larger pixel side, converted to canvas
 * units; a 1920x1080 canvas at scale 1 gives 3840.
 */
using UnityEngine;
using UnityEngine.UI;

public class FocusImageSize : MonoBehaviour {

    void Start()
    {
        float temp = Mathf.Max(GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.width, GameObject.Find("Canvas").GetComponent<Canvas>().pixelRect.height) / GameObject.Find("Canvas").GetComponent<Canvas>().scaleFactor * 2f;
        GetComponent<Image>().rectTransform.sizeDelta = new Vector2(temp, temp);
    }
}
