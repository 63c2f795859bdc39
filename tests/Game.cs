using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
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

    // The player's scenes, with the given one loaded and its objects alive.
    public static void Load(string scene)
    {
        Fresh();
        Scenes.RegisterAll();
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame(0.02f);
    }

    // Runs frames until the condition holds, at most the given game seconds; says whether it held.
    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f)
        {
            if (condition()) return true;
            PlayerLoop.Frame(0.02f);
        }
        return condition();
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
