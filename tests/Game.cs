using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A clean engine for each test: nothing loaded, no PlayerPrefs, a save folder of its own.
static class Game
{
    // An English locale, no regional build.
    public static string Fresh()
    {
        string dir = Path.Combine(Path.GetTempPath(), "railway-yard-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        Environment.SetEnvironmentVariable("LC_ALL", null);
        Environment.SetEnvironmentVariable("LC_MESSAGES", null);
        Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8");
        Environment.SetEnvironmentVariable("GAME_REGION", null);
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

    // The game started again on the same stored settings and saves, as after a quit.
    public static void Restart(string scene)
    {
        PlayerLoop.Reset();
        Scenes.RegisterAll();
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame(0.02f);
    }

    // A new free-play game of the task on the named train of Scenes.FreePlayTrains, started from
    // the menu's free-play panel.
    public static void FreePlay(string train, string task = "free_hunt")
    {
        Load(Scenes.Menu);
        MenuPlayerPrefs prefs = GameObject.Find("MenuPlayerPrefs").GetComponent<MenuPlayerPrefs>();
        prefs.train_value = Array.IndexOf(Scenes.FreePlayTrains, train);
        prefs.task_value = Array.IndexOf(Scenes.FreePlayTasks, task);
        PressUi("Button_FreePlay");
        PressUi("Button_Start_FreePlay");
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

    // An input button (as the Input Manager names them) pressed for a frame and released.
    public static void Press(string button)
    {
        Input.SetButton(button, true);
        PlayerLoop.Frame(0.02f);
        Input.SetButton(button, false);
        PlayerLoop.Frame(0.02f);
    }

    // A UI button's onClick, as a tap on it.
    public static void PressUi(string name)
    {
        GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
    }

    // A short left click of the mouse at a screen point.
    public static void ClickAt(Vector3 screen)
    {
        Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
        Input.SetMouseButton(0, true);
        PlayerLoop.Frame(0.02f);
        Input.SetMouseButton(0, false);
        PlayerLoop.Frame(0.02f);
    }

    // A click on the object where the given camera shows it.
    public static void Click(GameObject go, Camera cam)
    {
        ClickAt(cam.WorldToScreenPoint(ClickPoint(go)));
    }

    // A click on the object where the topmost camera that shows it (by culling mask and view) has it.
    public static void Click(GameObject go)
    {
        Vector3 world = ClickPoint(go);
        Camera best = null;
        foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>())
        {
            if (!cam.enabled || (cam.cullingMask & (1 << go.layer)) == 0) continue;
            Vector3 v = cam.WorldToViewportPoint(world);
            if (v.z <= cam.nearClipPlane || v.x < 0 || v.x > 1 || v.y < 0 || v.y > 1) continue;
            if (best == null || cam.depth > best.depth) best = cam;
        }
        Assert.NotNull(best);
        Click(go, best);
    }

    static Vector3 ClickPoint(GameObject go)
    {
        BoxCollider box = go.GetComponent<BoxCollider>();
        return box != null ? go.transform.TransformPoint(box.center) : go.transform.position;
    }
}
