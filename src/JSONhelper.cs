/*
 * Lets arrays pass through Unity's JsonUtility, which cannot take a top-level array, by wrapping
 * them in an object with a single Items field. FromJson reads that same wrapper shape back.
 */
using System;
using UnityEngine;

public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = UnityEngine.JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper, prettyPrint);
    }

    /// <summary>
    /// Items is the JSON key used in both directions.
    /// </summary>
    [Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
