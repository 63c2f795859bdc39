/*
 * Runs a registered scene headlessly and prints what happens on screen as text. Main reads timed
 * input lines from stdin, sorts them, loads the scene, then steps PlayerLoop in fixed frames until
 * the requested time passes or a quit is requested. Before each frame it fires the input actions
 * that are due. After each frame it prints scene changes and new exceptions, and once per game
 * second it prints the texts and labels that changed. Parse turns each line into press and release
 * actions, Click and PressUi look up their object by name only when they fire, and ShowTexts keeps
 * what it last printed from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The engine player's part: `dotnet run --project player -- &lt;scene&gt; &lt;seconds&gt; &lt; input.txt`.
/// Loads the scene, runs 0.02 s frames for the game time given, applies the input lines of stdin
/// (`&lt;seconds&gt; key|button &lt;name&gt; [hold &lt;s&gt;]`, `&lt;seconds&gt; axis &lt;name&gt; &lt;value&gt;`,
/// `&lt;seconds&gt; click &lt;object&gt;`, `&lt;seconds&gt; ui &lt;object&gt;`) and shows the screen as text: every
/// second the active Text components and the GUI labels whose text changed, and the scene name
/// when it changes.
/// </summary>
public static class Program
{
    /// <summary>
    /// Fixed frame length, so 50 frames make one game second, which is the reporting period used in
    /// Main.
    /// </summary>
    const float Dt = 0.02f;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: dotnet run --project player -- <scene> <seconds> < input.txt");
            return 2;
        }
        List<(float time, Action act)> input = new List<(float, Action)>();
        if (Console.IsInputRedirected)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) Parse(line, input);
        }
        // The loop below only moves the cursor forward, so the actions must be in time order.
        input = input.OrderBy(e => e.time).ToList();    // stable: a press stays before its release

        Scenes.RegisterAll();
        SceneManager.LoadScene(args[0]);
        // Seconds become a frame count, so "3" gives 3 / 0.02 = 150 frames; rounding absorbs float
        // error such as 149.99.
        int frames = (int)Math.Round(float.Parse(args[1], Inv) / Dt);
        Dictionary<Text, string> shown = new Dictionary<Text, string>();
        string scene = null;
        int errors = 0, next = 0;
        for (int f = 0; f < frames && !PlayerLoop.QuitRequested; f++)
        {
            float now = f * Dt;
            while (next < input.Count && input[next].time <= now + Dt * 0.5f) input[next++].act();
            PlayerLoop.Frame(Dt);
            // The stamp is the frame's end time, so frame index 49 prints "t=1s".
            string t = "t=" + ((f + 1) * Dt).ToString("0.##", Inv) + "s  ";
            if (SceneManager.GetActiveScene().name != scene)
            {
                scene = SceneManager.GetActiveScene().name;
                Console.WriteLine(t + "scene: " + scene);
            }
            // errors counts the exceptions already printed, so each one is printed once.
            for (; errors < PlayerLoop.Exceptions.Count; errors++)
            {
                Exception e = PlayerLoop.Exceptions[errors];
                Console.WriteLine(t + "exception: " + e.GetType().Name + ": " + e.Message + " " + FirstFrame(e));
            }
            if ((f + 1) % 50 == 0) ShowTexts(t, shown);
        }
        if (PlayerLoop.QuitRequested) Console.WriteLine("quit");
        PlayerPrefs.Save();    // as the engine does when the player ends
        Console.WriteLine("exceptions: " + PlayerLoop.Exceptions.Count);
        // The exit code is 0 only when no exception was recorded; a wrong argument count returns 2
        // instead.
        return PlayerLoop.Exceptions.Count == 0 ? 0 : 1;
    }

    // One input line into timed actions (a press is released one frame later, or after its hold).
    static void Parse(string line, List<(float, Action)> input)
    {
        // With null separators, Split breaks the line on any run of whitespace.
        string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Lines with fewer than three words, # comments and lines without a numeric time are
        // dropped; only the non-comment, non-empty ones are reported.
        if (w.Length < 3 || w[0].StartsWith("#") || !float.TryParse(w[0], NumberStyles.Float, Inv, out float at))
        {
            if (w.Length > 0 && !w[0].StartsWith("#")) Console.Error.WriteLine("input line skipped: " + line);
            return;
        }
        string name = w[2];
        float hold = w.Length >= 5 && w[3] == "hold" ? float.Parse(w[4], Inv) : 0f;
        // The release comes at least one frame after the press, so "2 key Space" releases at 2.02
        // and "2 key Space hold 1" releases at 3.
        float release = at + Math.Max(hold, Dt);
        switch (w[1])
        {
            case "key":
                // Key names match case-insensitively; an unknown name is reported through the
                // default branch.
                if (!Enum.TryParse(name, true, out KeyCode key)) goto default;
                input.Add((at, () => Input.SetKey(key, true)));
                input.Add((release, () => Input.SetKey(key, false)));
                break;
            case "button":
                input.Add((at, () => Input.SetButton(name, true)));
                input.Add((release, () => Input.SetButton(name, false)));
                break;
            case "axis":
                // An axis has no release; its value stays until a later axis line changes it.
                float value = w.Length > 3 ? float.Parse(w[3], Inv) : 0f;
                input.Add((at, () => Input.SetAxis(name, value)));
                break;
            case "click":
                input.Add((at, () => Click(name)));
                // The release is queued even if Click later finds no object or camera and never
                // presses.
                input.Add((release, () => Input.SetMouseButton(0, false)));
                break;
            case "ui":
                input.Add((at, () => PressUi(name)));
                break;
            default:
                Console.Error.WriteLine("input line skipped: " + line);
                break;
        }
    }

    // The mouse on the object's screen point, through the topmost camera whose culling mask and
    // view hold it, and the left button down.
    static void Click(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
        {
            Console.WriteLine("click: no active object " + name);
            return;
        }
        BoxCollider box = go.GetComponent<BoxCollider>();
        // The collider's centre in world space is the target when there is one; otherwise the
        // object's pivot is used.
        Vector3 world = box != null ? go.transform.TransformPoint(box.center) : go.transform.position;
        Camera best = null;
        Vector3 screen = Vector3.zero;
        foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>())
        {
            if (!cam.enabled || (cam.cullingMask & (1 << go.layer)) == 0) continue;
            Vector3 v = cam.WorldToViewportPoint(world);
            // The point must lie in front of the near plane and inside the 0..1 viewport on both
            // axes.
            if (v.z <= cam.nearClipPlane || v.x < 0 || v.x > 1 || v.y < 0 || v.y > 1) continue;
            // The highest camera depth wins; at equal depth the first camera found is kept.
            if (best != null && cam.depth <= best.depth) continue;
            best = cam;
            screen = cam.WorldToScreenPoint(world);
        }
        if (best == null)
        {
            Console.WriteLine("click: no camera sees " + name);
            return;
        }
        Input.SetMousePosition(new Vector3(screen.x, screen.y, 0f));
        Input.SetMouseButton(0, true);
    }

    static void PressUi(string name)
    {
        GameObject go = GameObject.Find(name);
        Toggle toggle = go != null ? go.GetComponent<Toggle>() : null;
        // A toggle on the object takes precedence over a button on the same object.
        if (toggle != null && toggle.enabled && toggle.interactable)
        {
            toggle.isOn = !toggle.isOn;   // a tap flips a toggle
            return;
        }
        Button b = go != null ? go.GetComponent<Button>() : null;
        if (b == null || !b.enabled) Console.WriteLine("ui: no active button " + name);
        else if (!b.interactable) Console.WriteLine("ui: " + name + " is not interactable");
        else b.onClick.Invoke();
    }

    /// <summary>
    /// Holds the labels printed by the previous ShowTexts call; only labels not in it are printed.
    /// </summary>
    static List<string> shownLabels = new List<string>();

    static void ShowTexts(string t, Dictionary<Text, string> shown)
    {
        Text[] all = UnityEngine.Object.FindObjectsOfType<Text>();
        // Iterates over a copy of the keys because entries are removed inside the loop; a removed
        // text is printed again when it comes back.
        foreach (Text text in new List<Text>(shown.Keys))
            if (!text || !text.enabled || !text.gameObject.activeInHierarchy) shown.Remove(text);   // shown again when back
        foreach (Text text in all)
        {
            if (!text.enabled || text.text == null) continue;
            // A known text prints only when its content changed; a new one prints unless it is
            // empty.
            if (shown.TryGetValue(text, out string last) ? last == text.text : text.text == "") continue;
            shown[text] = text.text;
            // Names starting with "Text_" and root objects print their own name; any other text is
            // prefixed with its parent's name.
            string name = text.name.StartsWith("Text_") || text.transform.parent == null ? text.name : text.transform.parent.name + "/" + text.name;
            Console.WriteLine(t + name + ": " + text.text.Replace("\r", "").Replace("\n", " / "));
        }
        foreach (string label in GUI.Labels)
            if (!shownLabels.Contains(label)) Console.WriteLine(t + "label: " + label);
        shownLabels = new List<string>(GUI.Labels);
    }

    static string FirstFrame(Exception e)
    {
        string trace = e.StackTrace ?? "";
        // The first "at " marks the first stack frame; with no stack trace the result is an empty
        // string.
        int at = trace.IndexOf("at ", StringComparison.Ordinal);
        if (at < 0) return "";
        int end = trace.IndexOf('\n', at);
        return "(" + (end < 0 ? trace.Substring(at) : trace.Substring(at, end - at)).Trim() + ")";
    }
}
