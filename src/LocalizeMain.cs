/*
 * Picks the language at startup and applies later changes. Awake uses, in order, the saved
 * PlayerPrefs value, Chinese when the Advertisment on "Adv" reports Is_Chinese, or the system
 * language, and loads the choice into LocalDictionary. SetCurrentLanguage loads and saves a new
 * choice and refreshes every LocalizeText and LocalizeImage in the scene.
 */
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine.Events;

public class LocalizeMain : MonoBehaviour {

    string language = "Language";
    private string set_language = "";

    private void Awake()
    {    
        if (PlayerPrefs.HasKey(language))
            set_language = PlayerPrefs.GetString(language);
        else if (GameObject.Find("Adv").GetComponent<Advertisment>().Is_Chinese)
            set_language = SystemLanguage.Chinese.ToString();
        if (set_language == "")
        {
            set_language = Application.systemLanguage.ToString();
            // Belarusian maps to Russian, and both Chinese variants map to Chinese. Other system
            // languages are passed on as they are, and LocalDictionary falls back to English if it
            // has no file for them.
            if (Application.systemLanguage == SystemLanguage.Belarusian)
                set_language = SystemLanguage.Russian.ToString();
            if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
                set_language = SystemLanguage.Chinese.ToString();
            if (Application.systemLanguage == SystemLanguage.ChineseTraditional)
                set_language = SystemLanguage.Chinese.ToString();
        }
        LocalDictionary.CurrentLanguage = set_language;
    }
    
    public void SetCurrentLanguage(string language)

    {
        if(LocalDictionary.CurrentLanguage != language)
        {
            LocalDictionary.CurrentLanguage = language;
            SaveLanguage(language);
        }
        // The refresh runs even when the language did not change.
        var localizeTexts = FindObjectsOfType<LocalizeText>();
        foreach (var curText in localizeTexts)
        {
            curText.UpdateLocale();
        }
        var localizeImages = FindObjectsOfType<LocalizeImage>();
        foreach (var curIm in localizeImages)
        {
            curIm.UpdateLocale();
        }
    }

    public void SaveLanguage(string language_to_set)
    {
        set_language = language_to_set;
        PlayerPrefs.SetString(language, set_language);
    }

    public string GetLanguage()
    {
        return set_language;
    }

    private void Update()
    {
    }
}
