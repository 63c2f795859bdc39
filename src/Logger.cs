/*
 * Logs to Unity's console, and calls compile away unless UNITY_EDITOR is defined.
 */
using System.Diagnostics;
using UnityEngine;
public static class Logger
{
    [Conditional("UNITY_EDITOR")]
    public static void Log(string logMsg)
    {
        UnityEngine.Debug.Log(logMsg);
    }
}
