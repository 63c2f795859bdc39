/*
 * Replaces this object's sprite with the Resources sprite "textures/<key>_<language>", or with the
 * English one when none exists. LocalizeMain calls UpdateLocale again after a language change.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;

public class LocalizeImage : MonoBehaviour
{

    private Image image;
    public string key;
   
    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        UpdateLocale();
    }

    public void UpdateLocale()
    {
        image.sprite = Resources.Load<Sprite>("textures/" + key + "_" + LocalDictionary.CurrentLanguage);
        if(image.sprite == null)
            image.sprite = Resources.Load<Sprite>("textures/" + key + "_" + SystemLanguage.English.ToString());

    }
}
