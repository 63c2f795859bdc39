/*
 * Keeps the strings for the current language in a static key-to-text table. Setting
 * CurrentLanguage clears the table and reloads it from the Resources text asset
 * "<language>/dictionary", or from English when that asset is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Events;
using UnityEngine.UI;

public static class LocalDictionary 
{
    public static Dictionary<string, string> dictionary = new Dictionary<string, string>();

    private static TextAsset ta;
    private static string currentLanguage;
    
    public static string CurrentLanguage
    {
        get
        {
            return currentLanguage;
        }
        set
        {
            dictionary.Clear();
            currentLanguage = value;
            ta = Resources.Load<TextAsset>(string.Format("{0}/{1}", currentLanguage, "dictionary"));
            string strs;
            if (ta == null)
            {
                // The stored language also becomes English, so the getter reports the language
                // that was actually loaded.
                currentLanguage = SystemLanguage.English.ToString();
                ta = Resources.Load<TextAsset>(string.Format("{0}/{1}", currentLanguage, "dictionary"));
                strs = ta.text;
            }
            else
                strs = ta.text;
            // Entries are split on line breaks, blank lines skipped, and each line must be
            // key=value; a repeated key makes Add throw.
            foreach (string line in strs.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first two pieces are used, and a line without '=' makes split[1] throw.
                string[] split = line.Split('=');
                dictionary.Add(split[0].Trim(), split[1].Trim());
            }
        }
    }

}
