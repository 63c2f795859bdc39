/*
 * Fills this object's Text with the dictionary entry for key, turns literal "\n" into line breaks,
 * and sets line spacing by language.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{

    private Text text;
    public string key;
    /// <summary>
    /// This is captured once in Start, so each update scales the original spacing and repeated
    /// calls don't compound.
    /// </summary>
    private float lineSpacing;



    public void UpdateLocale()
    {
       
        if (text != null)
        {
            text.text = LocalDictionary.dictionary[key].Replace("\\n", "\n");
            // Japanese and Korean get 5% more than the Text's own spacing, other languages its own.
            text.lineSpacing = lineSpacing;
            if(LocalDictionary.CurrentLanguage == "Japanese" || LocalDictionary.CurrentLanguage == "Korean")
                text.lineSpacing = lineSpacing * 1.05f;
        }
    }
    public void Start()
    {
        text = GetComponent<Text>();
        if (text != null) lineSpacing = text.lineSpacing;
        UpdateLocale();
    }
}
