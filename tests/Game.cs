using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A clean engine for each test: nothing loaded, no PlayerPrefs, a save folder of its own.
static class Game
{
    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "railway-yard-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        PlayerLoop.Reset();
        return dir;
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
