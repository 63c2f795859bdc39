using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;

/// <summary>
/// Shifts this element by move[i] when language[i] matches the current language; both arrays are
/// paired by index.
/// </summary>
public class LocalizeTransform : MonoBehaviour
{

    public string[] language;
    public Vector3[] move;
    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < language.Length; i++)
            if (language[i] == LocalDictionary.CurrentLanguage)
            {
                RectTransform rt = GetComponent<RectTransform>();

                // Adds to the position, so running again would shift it twice.
                rt.localPosition += move[i];
            }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
