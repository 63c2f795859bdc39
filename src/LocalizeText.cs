using UnityEngine;
using Newtonsoft.Json;
using System;
using UnityEngine.UI;

/// <summary>
/// Fills a Text from the dictionary entry for its key.
/// </summary>
public class LocalizeText : MonoBehaviour
{

    private Text text;
    public string key;



    public void UpdateLocale()
    {
       
        if (text != null)
        {
            // Turns the literal two-character \n into a real line break.
            text.text = LocalDictionary.dictionary[key].Replace("\\n", "\n");
            // Spacing is multiplied, so each further call widens it again by 5%.
            if(LocalDictionary.CurrentLanguage == "Japanese" || LocalDictionary.CurrentLanguage == "Korean")
                text.lineSpacing *= 1.05f;
        }
    }
    public void Start()
    {
        text = GetComponent<Text>();
        UpdateLocale();
    }
}
