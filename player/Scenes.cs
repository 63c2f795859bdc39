using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scenes, built in code with only the objects the scripts look up: "main_menu", and one
/// small level (a loop line with three passenger stations, a switch to a cargo siding, signals,
/// the player's train, a cut of free wagons and an AI train) under the names the menu loads:
/// "mission_1", "mission_13" (whose help is the generic one) and the free-play level "free_play".
/// </summary>
public static class Scenes
{
    public const string Menu = "main_menu";
    public const string Mission = "mission_1";
    public const string FreePlay = "free_play";
    public const string AutoHelpMission = "mission_13";         // its help is the generic mission_auto_help
    public const string LevelName = "yard";                    // ObjectsGenerator.Level_name
    public static readonly string[] FreePlayTasks = { "free_hunt", "passenger" };
    // the player's trains a free-play game can start with (Freeplay_link.train), by
    // MenuPlayerPrefs.train_value; the index is the power type (0 electric, 1 diesel)
    public static readonly string[] FreePlayTrains = { "train", "train_diesel" };

    public static void RegisterAll()
    {
        Application.version = "0.824";     // the game's version, as DataPersistenceManager parses it
        SceneManager.Register(Menu, BuildMenu);
        SceneManager.Register(Mission, BuildLevel);
        SceneManager.Register(FreePlay, BuildFreePlayLevel);
        SceneManager.Register(AutoHelpMission, BuildLevel);
    }

    // ======================= helpers =======================

    const int UiLayer = 5;

    public static GameObject Go(string name, Transform parent, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) SerializedDefaults(mb);
        foreach (Renderer r in go.GetComponents<Renderer>()) r.sharedMaterial = new Material { name = name };
        return go;
    }

    public static Component Add(GameObject go, Type t)
    {
        Component c = go.AddComponent(t);
        if (c is MonoBehaviour mb) SerializedDefaults(mb);
        return c;
    }

    // As Unity's scene loading leaves them: serialized arrays, lists, strings and events are
    // never null.
    static void SerializedDefaults(MonoBehaviour mb)
    {
        if (mb.GetType().Assembly == typeof(Camera).Assembly) return;
        foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
            if (f.GetValue(mb) != null) continue;
            Type t = f.FieldType;
            if (t.IsArray) f.SetValue(mb, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(string)) f.SetValue(mb, "");
            else if (typeof(UnityEventBase).IsAssignableFrom(t) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)))
                f.SetValue(mb, Activator.CreateInstance(t));
        }
    }

    // A UI element at (x, y) canvas pixels from the centre, w by h pixels, in front of its parent.
    public static GameObject Ui(string name, Transform parent, float x, float y, float w, float h, params Type[] types)
    {
        GameObject go = Go(name, parent, typeof(RectTransform));
        foreach (Type t in types) Add(go, t);
        RectTransform rt = (RectTransform)go.transform;
        rt.localPosition = new Vector3(x, y, -1f);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    // A button whose click the interface camera's ray finds by name (a box on the UI layer).
    static GameObject Hit(string name, Transform parent, float x, float y)
    {
        GameObject go = Ui(name, parent, x, y, 120, 120, typeof(Image));
        go.AddComponent<BoxCollider>().size = new Vector3(120, 120, 1);
        return go;
    }

    static Button UiButton(string name, Transform parent, float x, float y, string label, UnityAction click, string textName = "Text")
    {
        GameObject go = Ui(name, parent, x, y, 300, 80, typeof(Image), typeof(Button));
        Ui(textName, go.transform, 0, 0, 300, 80, typeof(Text)).GetComponent<Text>().text = label;
        Button b = go.GetComponent<Button>();
        if (click != null) b.onClick.AddListener(click);
        return b;
    }

    static Text UiText(string name, Transform parent, float x, float y, string text = "")
    {
        Text t = Ui(name, parent, x, y, 300, 60, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    static Slider UiSlider(string name, Transform parent, float x, float y)
    {
        GameObject go = Ui(name, parent, x, y, 300, 30, typeof(Slider));
        Ui("Fill", Ui("Fill Area", go.transform, 0, 0, 300, 30).transform, 0, 0, 300, 30, typeof(Image));
        return go.GetComponent<Slider>();
    }

    // Save/load list row template "Scroll Parent/Scroll View/Viewport/Content/File": date, name,
    // action button, delete button.
    static void FileList(Transform panel, string rowName, string scrollRoot = "Scroll Parent")
    {
        Transform t = panel;
        foreach (string n in new[] { scrollRoot, "Scroll View", "Viewport", "Content" })
            if (n != null) t = Ui(n, t, 0, 0, 800, 400).transform;
        Transform row = Ui(rowName, t, 0, 150, 800, 60).transform;
        UiText("Text_Date", row, -300, 0);
        UiText("Text_Name", row, -100, 0);
        UiButton("Button_Action", row, 150, 0, "", null);
        UiButton("Button_Delete", row, 320, 0, "", null);
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        for (int i = 0; i < t.childCount; i++) SetLayer(t.GetChild(i), layer);
    }

    static void Show(GameObject on, GameObject off)
    {
        if (off != null) off.SetActive(false);
        if (on != null) on.SetActive(true);
    }

    // A wagon: a Rigidbody root tagged "wagon" with its TrainCollisionMain and box (origin at the
    // front bogie, forward to the tail), the model child "parent", and doors for a coach.
    static GameObject Wagon(string name, Transform train, bool doors)
    {
        GameObject w = Go(name, train, typeof(Rigidbody), typeof(BoxCollider), typeof(TrainCollisionMain));
        w.tag = "wagon";
        BoxCollider box = w.GetComponent<BoxCollider>();
        box.center = new Vector3(0, 2, 7);
        box.size = new Vector3(3, 4, 19.6f);
        Transform model = Go("parent", w.transform).transform;
        Go("body", model, typeof(MeshRenderer)).GetComponent<Renderer>().sharedMaterial.name = "train";
        if (doors)
        {
            Transform d = Go("doors", model).transform;
            for (int i = 1; i <= 4; i++) Go("dver00" + i, d, typeof(MeshRenderer)).transform.localPosition = new Vector3(i % 2 == 0 ? 1.5f : -1.5f, 1, 4 + 3 * i);
        }
        return w;
    }

    static GameObject Train(string name, Type driver, string[] wagons, bool doors)
    {
        GameObject t = Go(name, null, driver);
        t.tag = "train";
        for (int i = 0; i < wagons.Length; i++) Wagon(wagons[i], t.transform, doors && i > 0);
        return t;
    }

    // ======================= main menu =======================

    public static void BuildMenu()
    {
        Go("Adv", null, typeof(Advertisment));
        Go("LocalizeMain", null, typeof(LocalizeMain));
        MenuPlayerPrefs prefs = Go("MenuPlayerPrefs", null, typeof(MenuPlayerPrefs)).GetComponent<MenuPlayerPrefs>();
        Go("DataPersistenceManager", null, typeof(DataPersistenceManager), typeof(DataSettings));   // the settings go with the game's data
        Freeplay_link link = Go("Freeplay_link", null, typeof(Freeplay_link)).GetComponent<Freeplay_link>();
        Go("AudioManager", null, typeof(AudioManagerMenu));
        Go("LoadSceneWithProgress", null, typeof(LoadSceneWithProgress));
        GameObject cam = Go("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(230, 8, -40);
        cam.transform.LookAt(new Vector3(230, 0, 0));

        // the decorative train on a straight track
        PathAnalizerForMenu menuPath = Go("path", null, typeof(PathAnalizerForMenu)).GetComponent<PathAnalizerForMenu>();
        menuPath.points = new Vector3[150];
        for (int i = 0; i < 150; i++) menuPath.points[i] = new Vector3(2 * i, 0, 0);
        menuPath.Start_Point = 130;
        Train("FreeTrainForMenu", typeof(FreeTrainForMenu), new[] { "menu_loco", "menu_coach_1", "menu_coach_2" }, true);

        Transform canvas = Ui("Canvas", null, 0, 0, 1920, 1080, typeof(Canvas), typeof(CanvasScaler), typeof(Main_menu_scaler)).transform;
        UiSlider("Slider_Progress", canvas, 0, -500);

        GameObject menu = Ui("Panel_Menu", canvas, 0, 0, 1920, 1080, typeof(Panel_Menu));
        Mission_Menu missions = Ui("Panel_Mission_Menu", canvas, 0, 0, 1920, 1080, typeof(Mission_Menu)).GetComponent<Mission_Menu>();
        FreePlay_Menu freeplay = Ui("Panel_FreePlay_Menu", canvas, 0, 0, 1920, 1080, typeof(FreePlay_Menu)).GetComponent<FreePlay_Menu>();
        Settings_Menu settings = Ui("Panel_Settings_Menu", canvas, 0, 0, 1920, 1080, typeof(Settings_Menu)).GetComponent<Settings_Menu>();
        GameObject load = Ui("Panel_Load", canvas, 0, 0, 1920, 1080, typeof(LoadPanel));

        // the title, moved for the longer Russian one
        LocalizeTransform title = Label("Text_Title", menu.transform, 0, 400, "game_title").gameObject.AddComponent<LocalizeTransform>();
        title.language = new[] { "Russian" };
        title.move = new[] { new Vector3(0, 40, 0) };
        Labelled("Button_Missions", menu.transform, 0, 200, "missions", () => Show(missions.gameObject, menu));
        Labelled("Button_FreePlay", menu.transform, 0, 100, "free_play", () => Show(freeplay.gameObject, menu));
        Labelled("Button_Settings", menu.transform, 0, 0, "settings", () => Show(settings.gameObject, menu));
        Labelled("Button_Exit", menu.transform, 0, -100, "exit", menu.GetComponent<Panel_Menu>().Escape);

        // missions: the mission after the last one completed, up to the missions in the build
        missions.prefs = prefs;
        Label("Text_Mission_Label", missions.transform, 0, 300, "mission");
        missions.mission_text = UiText("Text_Mission", missions.transform, 0, 200);
        UiButton("Button_Next_Mission", missions.transform, 200, 200, ">", missions.next_mission);
        UiButton("Button_Prev_Mission", missions.transform, -200, 200, "<", missions.previous_mission);
        missions.time_of_day_text = Choice("Time_Of_Day", missions.transform, 100, "time_of_day", missions.next_time_of_day);
        missions.sediment_text = Choice("Sediment", missions.transform, 0, "sediment", missions.next_sediment);
        missions.difficulty_text = Choice("Difficulty", missions.transform, -100, "difficulty", missions.next_difficulty);
        Labelled("Button_Skip_Mission", missions.transform, -400, -200, "skip_mission", missions.skip_mission);
        Labelled("Button_Cheat", missions.transform, 400, -200, "open_all_missions", missions.cheat);
        Labelled("Button_Start_Mission", missions.transform, 0, -300, "start", missions.start_mission);
        Labelled("Button_Back_from_Missions", missions.transform, 0, -400, "back", missions.Escape);

        // free play: a task and the game's settings, then a new game of the free-play level
        freeplay.prefs = prefs;
        freeplay.link = link;
        freeplay.tasks = FreePlayTasks;
        freeplay.levels = new[] { FreePlay };
        freeplay.trains = FreePlayTrains;
        Transform dialog = Ui("Panel_Dialog", freeplay.transform, 0, 0, 800, 400).transform;
        UiText("Text_Message", dialog, 0, 100);
        UiButton("Button_1", dialog, -200, -100, "", null, "Text_btn1");
        UiButton("Button_2", dialog, 200, -100, "", null, "Text_btn2");
        Label("Text_Task_Label", freeplay.transform, 0, 400, "task");
        freeplay.task_text = UiText("Text_Task", freeplay.transform, 0, 300);
        UiButton("Button_Next_Task", freeplay.transform, 200, 300, ">", freeplay.next_task);
        UiButton("Button_Prev_Task", freeplay.transform, -200, 300, "<", freeplay.previous_task);
        freeplay.level_text = Choice("Level", freeplay.transform, 200, "level", freeplay.next_level);
        freeplay.train_text = Choice("Train", freeplay.transform, 130, "train", freeplay.next_train);
        freeplay.train_color_text = Choice("Train_Color", freeplay.transform, 60, "train_color", freeplay.next_train_color);
        freeplay.difficulty_text = Choice("Difficulty_FreePlay", freeplay.transform, -10, "difficulty", freeplay.next_difficulty);
        freeplay.season_text = Choice("Season", freeplay.transform, -80, "season", freeplay.next_season);
        freeplay.time_of_day_text = Choice("Time_Of_Day_FreePlay", freeplay.transform, -150, "time_of_day", freeplay.next_time_of_day);
        freeplay.sediment_text = Choice("Sediment_FreePlay", freeplay.transform, -220, "sediment", freeplay.next_sediment);
        Labelled("Button_Start_FreePlay", freeplay.transform, 0, -300, "start", freeplay.start_free_play);
        Labelled("Button_Load", freeplay.transform, -400, -400, "load", () => load.SetActive(true));
        Labelled("Button_Back_from_FreePlay", freeplay.transform, 0, -400, "back", freeplay.Escape);

        // saves: a slot's load button loads that save (LoadPanel wires the slots)
        FileList(load.transform, "File");
        Labelled("Button_Back_from_Load", load.transform, 0, -400, "back", () => load.SetActive(false));

        // settings: the language (its flag in the language's picture), the graphics and the sound
        settings.prefs = prefs;
        LocalizeMain localize = GameObject.Find("LocalizeMain").GetComponent<LocalizeMain>();
        Ui("Image_Flag", settings.transform, 0, 420, 120, 80, typeof(Image), typeof(LocalizeImage)).GetComponent<LocalizeImage>().key = "flag";
        UiButton("Button_English", settings.transform, -200, 320, "English", () => localize.SetCurrentLanguage("English"));
        UiButton("Button_Russian", settings.transform, 200, 320, "Русский", () => localize.SetCurrentLanguage("Russian"));
        settings.antialiasing_text = Choice("AntiAliasing", settings.transform, 240, "antialiasing", settings.next_antialiasing);
        settings.shadowquality_text = Choice("Shadows", settings.transform, 170, "shadows", settings.next_shadowquality);
        settings.fxvolume_text = Choice("FX_Volume", settings.transform, 100, "fx_volume", settings.next_fxvolume);
        settings.musicvolume_text = Choice("Music_Volume", settings.transform, 30, "music_volume", settings.next_musicvolume);
        settings.realistic_mode_text = Choice("Realistic_Mode", settings.transform, -40, "realistic_mode", settings.next_realistic_mode);
        settings.simple_terrain_shader_text = Choice("Simple_Terrain", settings.transform, -110, "simple_terrain", settings.next_simple_terrain_shader);
        settings.wagon_color_variation_text = Choice("Wagon_Color_Variation", settings.transform, -180, "wagon_color_variation", settings.next_wagon_color_variation);
        settings.postprocess_text = Choice("Post_Process", settings.transform, -250, "post_process", settings.next_postprocess);
        settings.z_depth_quality_text = Choice("Depth_Quality", settings.transform, -320, "depth_quality", settings.next_z_depth_quality);
        Labelled("Button_Back_from_Settings", settings.transform, 0, -420, "back", settings.Escape);

        // consent dialog (age, then consent), shown by the ad service on a first start
        GameObject gdpr = Ui("Panel_Dialog_GDPR", canvas, 0, 0, 800, 400);
        GameObject age = Ui("Panel_Age", gdpr.transform, 0, 0, 800, 400);
        GameObject consent = Ui("Panel_GDPR", gdpr.transform, 0, 0, 800, 400);
        Label("Text_Age", age.transform, 0, 100, "age_question");
        Labelled("Button_1_Age", age.transform, 0, -100, "okay", () => Show(consent, age));
        Label("Text_GDPR", consent.transform, 0, 100, "gdpr_question");
        Labelled("Button_2_GDPR", consent.transform, 0, -100, "okay", () => gdpr.SetActive(false));

        // regional start screens
        Transform chinese = Ui("MenuChineseStart", canvas, 0, 0, 1920, 1080, typeof(MenuChineseStart)).transform;
        Ui("Panel_Chinese", chinese, 0, 0, 1920, 1080, typeof(CanvasGroup)).SetActive(false);
        Ui("Panel_Chinese_Health", chinese, 0, 0, 1920, 1080, typeof(CanvasGroup)).SetActive(false);
        GameObject question = Ui("Panel_Chinese_Question", chinese, 0, 0, 1920, 1080);
        Transform qd = Ui("Image_DIALOG_Chinese", question.transform, 0, 0, 800, 400, typeof(Image)).transform;
        Label("Text_Terms", qd, 0, 100, "terms_question");
        Ui("Toggle_User_Agree_CQ", qd, 0, 0, 60, 60, typeof(Toggle));
        Labelled("CQ_Button_2", qd, 0, -100, "okay", () => { chinese.GetComponent<MenuChineseStart>().AcceptTerms(); question.SetActive(false); })
            .interactable = false;
        question.SetActive(false);

        foreach (GameObject p in new[] { missions.gameObject, freeplay.gameObject, settings.gameObject, load, consent, gdpr }) p.SetActive(false);
    }

    // A text whose words are the dictionary's for the key, in the current language.
    static Text Label(string name, Transform parent, float x, float y, string key)
    {
        Text text = UiText(name, parent, x, y);
        ((LocalizeText)Add(text.gameObject, typeof(LocalizeText))).key = key;
        return text;
    }

    static Button Labelled(string name, Transform parent, float x, float y, string key, UnityAction click)
    {
        Button b = UiButton(name, parent, x, y, "", click);
        ((LocalizeText)Add(b.transform.Find("Text").gameObject, typeof(LocalizeText))).key = key;
        return b;
    }

    // A setting's button "Button_<name>", which steps its value, and the value beside it ("Text_<name>").
    static Text Choice(string name, Transform parent, float y, string key, UnityAction next)
    {
        Labelled("Button_" + name, parent, -150, y, key, next);
        return UiText("Text_" + name, parent, 150, y);
    }

    // ======================= the level =======================
    // Track, 1 unit = 1 m. A loop (points 0..LoopN-1, about 2 m apart): the bottom straight
    // z = 0 from x = 0 to 800 (+1 runs towards +x), a half circle, the top straight z = 200 back,
    // a half circle. Passenger stations 1 (x 100..260) and 2 (x 400..560) on the bottom
    // straight, 3 on the top straight; at x = 620 a switch facing +1 leads to the siding
    // (points LoopN..LoopN+79, z = -20, dead end at x = 780) with the cargo station 4. Beside
    // the siding a depot track (points Depot..Depot+49, z = -30, x = 700 to 798, its east end at
    // the turntable below), joined at its west end by a switch at DepotSwitch facing +1, where a second locomotive stands.

    const float StraightLength = 800f, Radius = 100f;
    public const int LoopN = 1114, SidingN = 80, Depot = LoopN + SidingN, DepotN = 50;
    public const int SwitchPoint = 310, PlayerStart = 120, DepotSwitch = LoopN + 20;
    static readonly float Perimeter = 2 * StraightLength + 2 * Mathf.PI * Radius;
    static float Spacing { get { return Perimeter / LoopN; } }

    static Vector3 LoopPos(float s)
    {
        if (s < StraightLength) return new Vector3(s, 0, 0);
        s -= StraightLength;
        if (s < Mathf.PI * Radius) return new Vector3(StraightLength + Radius * Mathf.Sin(s / Radius), 0, Radius - Radius * Mathf.Cos(s / Radius));
        s -= Mathf.PI * Radius;
        if (s < StraightLength) return new Vector3(StraightLength - s, 0, 2 * Radius);
        s -= StraightLength;
        return new Vector3(-Radius * Mathf.Sin(s / Radius), 0, Radius + Radius * Mathf.Cos(s / Radius));
    }

    // Loop point at x on the bottom straight, or at x on the top straight.
    static int Bottom(float x) { return Mathf.RoundToInt(x / Spacing); }
    static int Top(float x) { return Mathf.RoundToInt((StraightLength + Mathf.PI * Radius + StraightLength - x) / Spacing); }

    static void BuildTrack(PathAnalizer pa)
    {
        int n = Depot + DepotN;
        pa.points = new Vector3[n];
        pa.next_point = new int[n];
        pa.prev_point = new int[n];
        pa.semaphore = new int[n];
        pa.station_border = new int[n];
        pa.station_type = new int[n][];
        pa.station_side = new int[n][];
        for (int i = 0; i < n; i++)
        {
            pa.next_point[i] = pa.prev_point[i] = pa.semaphore[i] = -1;
            pa.station_type[i] = new[] { 0 };
            pa.station_side[i] = new[] { 0 };
        }
        for (int i = 0; i < LoopN; i++) pa.points[i] = LoopPos(i * Spacing);
        pa.next_point[LoopN - 1] = 0;
        pa.prev_point[0] = LoopN - 1;
        for (int j = 0; j < SidingN; j++)
            pa.points[LoopN + j] = new Vector3(pa.points[SwitchPoint].x + 2 * (j + 1), 0, -Mathf.Min(j + 1, 20));
        pa.next_point[SwitchPoint] = LoopN;                 // the branch of the switch, facing +1
        pa.prev_point[LoopN] = SwitchPoint;
        pa.next_point[Depot - 1] = Depot - 1;               // buffer stop
        pa.station_border[Depot - 1] = -10;
        for (int j = 0; j < DepotN; j++)
            pa.points[Depot + j] = new Vector3(700 + 2 * j, 0, -30);
        pa.prev_point[Depot] = DepotSwitch;                 // its west end: the branch of a switch on the siding
        pa.next_point[DepotSwitch] = Depot;
        pa.semaphore[Depot] = 0;                            // the depot is a block of its own
        pa.next_point[n - 1] = n - 1;
        pa.station_border[n - 1] = -10;
        pa.switch_point_number = new[] { SwitchPoint, DepotSwitch };
        pa.switch_increment = new int[n];
        pa.switch_increment[SwitchPoint] = pa.switch_increment[DepotSwitch] = 1;

        // stations: 1, 2 and 3 passenger (platform on the right going +1), 4 cargo, 5 a short
        // cargo track at the head of the siding (random tasks draw from all stations)
        int[][] st = { new[] { Bottom(100), Bottom(260) }, new[] { Bottom(400), Bottom(560) }, new[] { Top(560), Top(400) }, new[] { LoopN + 25, LoopN + 75 }, new[] { LoopN + 2, LoopN + 12 } };
        pa.stations = st;
        for (int s = 0; s < st.Length; s++)
        {
            for (int e = 0; e < 2; e++)
            {
                int p = st[s][e];
                pa.station_border[p] = e == 0 ? 1 : -1;
                pa.station_type[p] = new[] { s >= 3 ? 3 : 1 };
                pa.station_side[p] = new[] { 1 };
                pa.semaphore[p] = 0;
            }
        }
        // block signals: before and after the switch, on the siding, on the curves, the top straight
        foreach (int p in new[] { SwitchPoint - 10, SwitchPoint + 20, LoopN + 15, Bottom(780), Top(760), Top(200), Top(20), LoopN - 40 })
            pa.semaphore[p] = 0;
    }

    public static void BuildLevel() { BuildLevel(false); }

    // The free-play level: its AI trains all come from a generator (its save loader brings back
    // every AI train of a save by its prefab), with the sorting yard and the level's settings.
    public static void BuildFreePlayLevel() { BuildLevel(true); }

    static void BuildLevel(bool freePlay)
    {
        // resources the level loads: the minimap picture of the level (the whole track, x -1960..900,
        // z -1020..200, with 100 m around) and the depth camera
        GameObject scheme = Go(LevelName + "_scheme", null);
        Go("map", scheme.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().localBounds = new Bounds(new Vector3(-530, 0, -410), new Vector3(3060, 1, 1420));
        Resources.Register(LevelName + "_scheme", scheme);
        GameObject depth = Go("DepthCamera", null, typeof(Camera), typeof(DepthCamera));
        depth.GetComponent<Camera>().targetTexture = new RenderTexture(960, 540, 16);
        depth.GetComponent<DepthCamera>().depthShader = new Shader();
        Resources.Register("DepthCamera", depth);

        Go("Adv", null, typeof(Advertisment));
        Go("LocalizeMain", null, typeof(LocalizeMain));
        Go("DataSettings", null, typeof(DataSettings));
        Go("AudioManager", null, typeof(AudioManager));
        Go("Directional Light", null, typeof(Light)).GetComponent<Light>().type = LightType.Directional;
        Go("return_in_menu_link", null, typeof(return_in_menu));

        PathAnalizer pa = Go("path", null, typeof(PathAnalizer)).GetComponent<PathAnalizer>();
        BuildTrack(pa);
        BuildLongLine(pa);

        ObjectsGenerator objgen = Go("objects", null, typeof(ObjectsGenerator), typeof(DisableFarObjects)).GetComponent<ObjectsGenerator>();
        objgen.Level_name = LevelName;
        for (int x = -1; x <= 1; x++)
            for (int z = -1; z <= 0; z++)
                Go(x + "x" + z, objgen.transform, typeof(TileEnable));
        GameObject terrain = Go("terrain0", GameObject.Find("0x0").transform, typeof(MeshRenderer));
        terrain.tag = "terrain";
        BuildFarTiles(objgen.transform);

        // the player's electric train: locomotive and two coaches, at passenger station 1
        GameObject train = Train("train", typeof(MainTrain), new[] { "train_loco", "train_coach_1", "train_coach_2" }, true);
        FreeTrain mirror = (FreeTrain)Add(train, typeof(FreeTrain));
        mirror.train_id = 11000;
        MainTrain mt = train.GetComponent<MainTrain>();
        mt.start_cur = PlayerStart;
        mt.allow_door_open = true;
        // the next-signal lamp in the cab
        HUD_next_semaphore lamp = Go("HUD_next_semaphore", GameObject.Find("train_loco").transform, typeof(MeshRenderer), typeof(HUD_next_semaphore)).GetComponent<HUD_next_semaphore>();
        lamp.color_red_on = Color.red;
        lamp.color_yellow_on = Color.yellow;
        lamp.color_green_on = Color.green;

        // free wagons at the cargo station, and an AI passenger train on the top straight
        FreeTrain cut = Train("FreeTrain_1", typeof(FreeTrain), new[] { "FreeTrain_1_wagon_1", "FreeTrain_1_wagon_2" }, false).GetComponent<FreeTrain>();
        cut.train_id = 11001;
        cut.start_cur = LoopN + 70;
        // its first wagon is a snowplow: the plough and its lower blade
        foreach (string part in new[] { "Plug", "PlugNiz" }) Go(part, GameObject.Find("FreeTrain_1_wagon_1/parent").transform);
        // a second drivable locomotive on the depot track, facing its west end; undriven, its
        // FreeTrain holds it until the player switches to it
        GameObject loco2 = Train("M_loco_2", typeof(MainTrain), new[] { "M_loco_2_loco" }, false);
        MainTrain mt2 = loco2.GetComponent<MainTrain>();
        mt2.base_train = false;
        mt2.train_id = 10001;
        FreeTrain ft2 = (FreeTrain)Add(loco2, typeof(FreeTrain));
        ft2.train_id = 11002;
        ft2.start_cur = Depot + 20;
        ft2.start_increment = -1;
        if (!freePlay)          // free play's AI trains all come from its generator
        {
            DummyTrain ai = Train("D_ai_1", typeof(DummyTrain), new[] { "D_ai_1_loco", "D_ai_1_coach_1", "D_ai_1_coach_2" }, true).GetComponent<DummyTrain>();
            ai.train_id = 1;
            ai.start_cur = Top(300);
            ai.station_type_to_use = 1;
            ai.allow_random_wagon_reverse = false;
        }
        BuildPlayerTrains();

        // a road car driving round a small block inside the loop and, on the way, down a road over
        // the level crossing on the bottom straight and back (route: its corners in order)
        Transform road = Go("road_1", null).transform;
        foreach (Vector3 corner in new[] { new Vector3(300, 0, 60), new Vector3(CrossingX - 2, 0, 60), new Vector3(CrossingX - 2, 0, -40), new Vector3(CrossingX + 2, 0, -40),
            new Vector3(CrossingX + 2, 0, 64), new Vector3(400, 0, 64), new Vector3(400, 0, 120), new Vector3(300, 0, 120) })
            Go("point", road).transform.position = corner;
        Car car = Go("car_1", null, typeof(Rigidbody), typeof(Car)).GetComponent<Car>();
        car.car_id = 1;
        car.route = road;
        Go("body", car.transform, typeof(MeshRenderer));

        Go("TrainChecker", null, typeof(TrainChecker));
        GameObject fx = Go("Crash_FX", null, typeof(Crash_FX));
        foreach (string kind in new[] { "Smoke", "Explosion", "Dust" })
            for (int i = 0; i < 10; i++) Go(kind + " Particle System", fx.transform, typeof(ParticleSystem), typeof(Smoke_Crash));
        Go("ElectricShockGenerator", null, typeof(ElectricShockGenerator));
        BuildHazards();
        BuildAiTrains(freePlay);
        Go("Messages", null, typeof(Messages));

        // dead-end blocker at the end of the siding
        Blocker tupik = Go("tupik", Go("tupiki", null).transform, typeof(Blocker)).GetComponent<Blocker>();
        tupik.point = LoopN + SidingN - 3;
        tupik.transform.position = pa.points[tupik.point];
        Go("barrier", tupik.transform, typeof(MeshRenderer));

        // markers in the world
        Go("arrow", Go("display_target_arrow", null).transform, typeof(MeshRenderer), typeof(Signal_Arrow));
        foreach (string marker in new[] { "disconnect_indicator", "locomotive_indicator", "target_wagons_indicator", "ukazatel", "cleaner", "semaphore_line" })
            Go("model", Go(marker, null).transform, typeof(MeshRenderer));
        Add(GameObject.Find("disconnect_indicator"), typeof(Disconnect_Indicator));
        Add(GameObject.Find("locomotive_indicator"), typeof(Locomotive_Indicator));
        Add(GameObject.Find("target_wagons_indicator"), typeof(Target_wagons_indicator));
        Add(GameObject.Find("ukazatel"), typeof(Ukazatel_repair));

        GameObject main = Go("Main Camera", null, typeof(Camera), typeof(CameraControl), typeof(CameraPostProcess));
        main.tag = "MainCamera";
        main.GetComponent<Camera>().cullingMask = ~(1 << UiLayer);
        main.GetComponent<Camera>().farClipPlane = 3000;
        main.GetComponent<CameraPostProcess>().material = new Material { name = "postprocess" };
        Go("FPSDisplay", null, typeof(FPSDisplay));

        BuildInterface();
        if (freePlay) BuildSortingYard();
        BuildTurntable(pa);
        BuildCrossing(pa);
    }

    // ======================= the long line, the yard fan and the far ring =======================
    // Appended after the depot track. At Junction (x = 40 on the bottom straight) a switch facing
    // -1 leads onto the long line (points Line..Line+LineN-1, +1 going west, z = -20, to x = -1460).
    // Along it a ladder of YardTracks switches facing +1, each to a short dead-end yard track
    // south-west of the line (points Yard.., YardTrackN each); the last ten of them, and the line
    // under them, have no catenary. At the line's end (point Ring-1) a switch facing -1 closes a
    // ring of radius 500 m south of it (points Ring..Ring+RingN-1, +1 leaving the line westwards
    // and coming back from the east), with a cargo station; the AI-train generators place their
    // trains on it. Its far side is more than 2000 m from the start: an AI train that far counts as
    // far (DataSettings' distance, on the 100 wagons a game starts with).

    public const int Line = Depot + DepotN, LineN = 750, Ring = Line + LineN, RingN = 1570, Yard = Ring + RingN;
    public const int YardTracks = 30, YardTrackN = 8, Junction = 20;
    public const int RingCargo = Ring + 1200;                      // the ring's cargo station, 60 points
    public static int LadderSwitch(int m) { return Line + 25 + 8 * m; }

    // Grows the track's arrays to n points; the new ones join nothing, are in no station and have
    // catenary. Returns the old count.
    static int GrowTrack(PathAnalizer pa, int n)
    {
        int old = pa.points.Length;
        Array.Resize(ref pa.points, n);
        Array.Resize(ref pa.next_point, n);
        Array.Resize(ref pa.prev_point, n);
        Array.Resize(ref pa.semaphore, n);
        Array.Resize(ref pa.station_border, n);
        Array.Resize(ref pa.station_type, n);
        Array.Resize(ref pa.station_side, n);
        Array.Resize(ref pa.switch_increment, n);
        Array.Resize(ref pa.electricity, n);
        for (int i = old; i < n; i++)
        {
            pa.next_point[i] = pa.prev_point[i] = pa.semaphore[i] = -1;
            pa.station_type[i] = new[] { 0 };
            pa.station_side[i] = new[] { 0 };
            pa.electricity[i] = 1f;
        }
        return old;
    }

    static void BuildLongLine(PathAnalizer pa)
    {
        pa.electricity = new float[pa.points.Length];
        for (int i = 0; i < pa.electricity.Length; i++) pa.electricity[i] = 1f;
        GrowTrack(pa, Yard + YardTracks * YardTrackN);

        // the line, joined head to head with the loop at the junction
        for (int k = 0; k < LineN; k++)
            pa.points[Line + k] = new Vector3(40 - 2 * (k + 1), 0, -Mathf.Min(k + 1, 20));
        pa.prev_point[Junction] = Line;
        pa.prev_point[Line] = Junction;
        pa.switch_increment[Junction] = -1;

        // the ring: a circle through the line's end, leaving it westwards
        int end = Ring - 1;
        float r = (RingN + 1) * 2f / (2 * Mathf.PI);
        Vector3 centre = pa.points[end] + new Vector3(0, 0, -r);
        for (int k = 0; k < RingN; k++)
        {
            float a = 2 * Mathf.PI * (k + 1) / (RingN + 1);
            pa.points[Ring + k] = centre + new Vector3(-r * Mathf.Sin(a), 0, r * Mathf.Cos(a));
        }
        pa.next_point[Ring + RingN - 1] = end;
        pa.prev_point[end] = Ring + RingN - 1;
        pa.switch_increment[end] = -1;

        // the yard fan
        int[] switches = new int[YardTracks + 2];
        for (int m = 0; m < YardTracks; m++)
        {
            int sw = LadderSwitch(m), first = Yard + m * YardTrackN, last = first + YardTrackN - 1;
            for (int s = 0; s < YardTrackN; s++)
            {
                pa.points[first + s] = pa.points[sw] + new Vector3(-2 * (s + 1), 0, -2 * (s + 1));
                if (m >= 20) pa.electricity[first + s] = 0f;
            }
            pa.next_point[sw] = first;
            pa.prev_point[first] = sw;
            pa.switch_increment[sw] = 1;
            pa.next_point[last] = last;
            pa.station_border[last] = -10;
            switches[m] = sw;
        }
        for (int p = LadderSwitch(20) - 4; p <= LadderSwitch(YardTracks - 1) + 4; p++) pa.electricity[p] = 0f;
        // the yard's switches first: the hazards are placed on the first of the list
        switches[YardTracks] = Junction;
        switches[YardTracks + 1] = end;
        pa.switch_point_number = switches.Concat(pa.switch_point_number).ToArray();

        // block signals along the line and round the ring, and the ring's cargo station
        foreach (int p in new[] { Line + 10, Ring - 30, Ring - 10 }) pa.semaphore[p] = 0;
        for (int k = 0; k < 8; k++) pa.semaphore[Ring + 100 + 196 * k] = 0;
        int[] cargo = { RingCargo, RingCargo + 60 };
        for (int e = 0; e < 2; e++)
        {
            pa.station_border[cargo[e]] = e == 0 ? 1 : -1;
            pa.station_type[cargo[e]] = new[] { 3 };
            pa.station_side[cargo[e]] = new[] { 1 };
            pa.semaphore[cargo[e]] = 0;
        }
        pa.stations = pa.stations.Concat(new[] { cargo }).ToArray();
    }

    // World tiles along the line and round the ring, each with something on it.
    static void BuildFarTiles(Transform objects)
    {
        for (int x = -4; x <= -1; x++)
            for (int z = -3; z <= -1; z++)
                if (x != -1 || z != -1)
                    Go("trees", Go(x + "x" + z, objects, typeof(TileEnable)).transform, typeof(MeshRenderer));
    }

    // The electric-shock hazard (sprite, model and its trigger) that the generator places on a
    // switch of the yard ladder.
    static void BuildHazards()
    {
        GameObject hazard = Go("ElectricShock", null);
        Go("sprite", hazard.transform, typeof(MeshRenderer));
        Go("model", hazard.transform, typeof(MeshRenderer));
        BoxCollider box = hazard.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 6, 4);
        Add(hazard, typeof(ElectricShock));
        Resources.Register("prefab/ElectricShock", hazard);
        ElectricShockGenerator esg = GameObject.Find("ElectricShockGenerator").GetComponent<ElectricShockGenerator>();
        esg.obj = hazard;
        esg.quantity = 1;
    }

    // An AI train prefab of a locomotive and two wagons, registered under prefab/<name>, as the
    // generators' save loader loads it.
    static GameObject AiPrefab(string name, bool electric, int stationType, bool doors)
    {
        GameObject t = Train(name, typeof(DummyTrain), new[] { name + "_loco", name + "_wagon_1", name + "_wagon_2" }, doors);
        DummyTrain dt = t.GetComponent<DummyTrain>();
        dt.is_electric = electric;
        dt.station_type_to_use = stationType;
        dt.allow_random_wagon_reverse = false;
        if (!electric) Go("smoke", t.transform.GetChild(0), typeof(ParticleSystem), typeof(Smoke_Diesel_Dummy));
        Resources.Register("prefab/" + name, t);
        return t;
    }

    // The AI-train generators: in a mission the first, placing its trains on the ring by slots
    // along all the points before the yard fan (those off the ring, and D_ai_1's id, black-listed);
    // in free play the second, by its born ranges: the first train on the long line, 100 m from the
    // junction, whence it runs out to the ring; the others round the ring.
    static void BuildAiTrains(bool freePlay)
    {
        GameObject passenger = AiPrefab("D_passenger", true, 1, true);
        GameObject cargo = AiPrefab("D_cargo", true, 3, false);
        GameObject diesel = AiPrefab("D_diesel", false, 3, false);
        if (!freePlay)
        {
            DummyTrainGenerator gen = Go("DummyTrainGenerator", null, typeof(DummyTrainGenerator)).GetComponent<DummyTrainGenerator>();
            gen.objs = new[] { passenger, cargo };
            gen.quantitys = new[] { 4, 4 };
            gen.points_in_main_line = Yard;             // slots 445 points apart: 5 and 6 on the ring
            gen.ids_black_list = new[] { 1, 2, 3, 4, 5, 8 };
            gen.seed = 2;                               // a passenger train in slot 5, a cargo one in 6
            return;
        }
        DummyTrainGenerator_v2 gen2 = Go("DummyTrainGenerator_v2", null, typeof(DummyTrainGenerator_v2)).GetComponent<DummyTrainGenerator_v2>();
        gen2.trains = new[]
        {
            new DummyTrainGenerator_v2.TrainToGen { obj = passenger, quantity = 1 },
            new DummyTrainGenerator_v2.TrainToGen { obj = cargo, quantity = 1 },
            new DummyTrainGenerator_v2.TrainToGen { obj = diesel, quantity = 1 },
        };
        gen2.not_electric_on_electric_path = 1f;        // the diesel may run under the wire
        gen2.points_in_main_line = LoopN;
        gen2.bornRangeString = (Line + 50) + ":" + (Line + 70) + ":" + Ring + ":" + (Ring + RingN - 1) + ":";
    }

    // The free-play settings (the sorting hill, AI breakdowns) and the sorting yard: track 1 the
    // cargo siding, track 2 the main line past the switch; the hill with its braker before the
    // switch, the post beside it (a click asks for the sort type); the cut on the siding is mixed
    // (its second wagon of type 1), and a cut of five on the top straight west of station 3 has its
    // wagons' types alternating (1 0 1 0 1), as a sorting task from the messages asks.
    static void BuildSortingYard()
    {
        controls ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        ctrl.level_with_sorting_hill = true;
        ctrl.AI_trains_breakdown = true;
        PathAnalizer pa = GameObject.Find("path").GetComponent<PathAnalizer>();
        pa.stations = pa.stations.Concat(new[] { new[] { LoopN + 25, LoopN + 75, 330, 390 } }).ToArray();
        GameObject hill = Go("braker", null, typeof(BoxCollider), typeof(braker));
        hill.transform.position = pa.points[300];
        hill.GetComponent<BoxCollider>().isTrigger = true;
        hill.GetComponent<BoxCollider>().size = new Vector3(8, 8, 8);
        braker br = hill.GetComponent<braker>();
        br.station = pa.stations.Length;
        br.path_by_type = new[] { 1, 2 };
        br.point_for_target = 300;
        GameObject post = Go("post", null, typeof(BoxCollider), typeof(MeshRenderer));
        post.transform.position = pa.points[300] + new Vector3(0, 0, 8);
        post.GetComponent<BoxCollider>().center = new Vector3(0, 2, 0);
        post.GetComponent<BoxCollider>().size = new Vector3(1, 4, 1);
        GameObject.Find("FreeTrain_1_wagon_2").GetComponent<TrainCollisionMain>().type = 1;
        FreeTrain mixed = Train("FreeTrain_2", typeof(FreeTrain), Enumerable.Range(1, 5).Select(i => "FreeTrain_2_wagon_" + i).ToArray(), false).GetComponent<FreeTrain>();
        mixed.train_id = 11003;
        mixed.start_cur = Top(240);
        for (int i = 0; i < 5; i++) mixed.transform.GetChild(i).GetComponent<TrainCollisionMain>().type = (byte)(1 - i % 2);
    }

    // The other train a free-play game can start with, standing where the electric train stands: a
    // diesel locomotive with a crane wagon (ObjectsGenerator keeps the one the game starts with). The
    // depot locomotive is a diesel too. The engine sound follows the driven train.
    static void BuildPlayerTrains()
    {
        GameObject diesel = Train(FreePlayTrains[1], typeof(MainTrain), new[] { "train_diesel_loco", "train_diesel_wagon" }, false);
        ((FreeTrain)Add(diesel, typeof(FreeTrain))).train_id = 11000;
        diesel.GetComponent<MainTrain>().start_cur = PlayerStart;
        diesel.GetComponent<MainTrain>().is_electric = false;
        GameObject.Find("M_loco_2").GetComponent<MainTrain>().is_electric = false;
        foreach (string loco in new[] { "train_diesel_loco", "M_loco_2_loco" })
            Go("smoke", GameObject.Find(loco).transform, typeof(ParticleSystem), typeof(Smoke_Diesel));
        Go("crane", GameObject.Find("train_diesel_wagon/parent").transform);
        HUD_next_semaphore lamp = Go("HUD_next_semaphore", GameObject.Find("train_diesel_loco").transform, typeof(MeshRenderer), typeof(HUD_next_semaphore)).GetComponent<HUD_next_semaphore>();
        lamp.color_red_on = Color.red;
        lamp.color_yellow_on = Color.yellow;
        lamp.color_green_on = Color.green;
        GameObject.Find("objects").GetComponent<ObjectsGenerator>().Main_trains = new[] { GameObject.Find(FreePlayTrains[0]), diesel };
        Go("main_train_sound", GameObject.Find("AudioManager").transform, typeof(Main_train_sound_position));
    }

    // The interface: its camera (with controls) at the world's origin, where CrashCollidersManager
    // on it places its zones by world position, looking at the canvas; the minimap camera and
    // markers. Everything a click must find has a box on the UI layer, which world rays skip.
    static void BuildInterface()
    {
        Transform root = Go("interface(Clone)", null).transform;
        Camera mc = Go("Camera_minimap", root, typeof(Camera), typeof(CameraMinimap)).GetComponent<Camera>();
        mc.orthographic = true;
        mc.cullingMask = ~(1 << UiLayer);
        mc.depth = 0.5f;
        mc.transform.rotation = Quaternion.Euler(90, 0, 0);
        Go("minimap_target", root, typeof(SpriteRenderer));
        Go("minimap_freetrain_disp_target", root, typeof(SpriteRenderer));
        Go("minimapMainTrain", root, typeof(SpriteRenderer), typeof(MainTrainMinimap));

        // the canvas fills the interface camera's view: 1920 x 1080 pixels, 0.01 m each
        Transform c = Ui("Canvas", root, 0, 0, 1920, 1080, typeof(Canvas)).transform;
        c.localPosition = new Vector3(0, 0, 5.4f / Mathf.Tan(30 * Mathf.Deg2Rad));
        c.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        Transform hud = Ui("Panel_transparent_interface", c, 0, 0, 1920, 1080, typeof(CanvasGroup)).transform;
        hud.localPosition = Vector3.zero;
        hud.gameObject.AddComponent<BoxCollider>().size = new Vector3(1920, 1080, 1);
        Transform top = Ui("Panel_top_interface", c, 0, 0, 1920, 1080, typeof(CanvasGroup)).transform;
        top.localPosition = Vector3.zero;

        // buttons in a grid, each with its lamp and highlight at the same place
        // (the driving controls fade with the transparent panel, which the pause menu hides)
        string[] hits = { "GO", "STOP", "REVERSE", "SWITCH", "SWITCH_ROTATION", "HORN", "OPEN_DOOR", "CONNECT", "DISCONNECT",
            "MAP", "CAMERA_v2", "CAMERA_POINT", "CRANE", "SNOWBLADE",
            "SIGNAL", "MESSAGES", "SETTINGS", "PAUSE", "RESTART", "MENU", "SAVE", "FXSOUND", "MUSIC", "CRANE_MODE" };
        for (int i = 0; i < hits.Length; i++) Hit("Image_" + hits[i], i < 14 ? hud : top, -810 + 180 * (i % 10), 420 - 180 * (i / 10));
        foreach (string hl in new[] { "OPEN_DOOR", "CONNECT", "DISCONNECT", "GO", "REVERSE", "STOP", "SWITCH", "SWITCH_ROTATION", "CAMERA", "HORN", "MAP", "CRANE", "SETTINGS", "SNOWBLADE" })
            Ui("Image_" + hl + "_HL", hud, 0, 0, 120, 120, typeof(Image));
        foreach (string lamp in new[] { "OPEN_DOOR", "CONNECT", "DISCONNECT", "CRANE", "SNOWBLADE", "SETTINGS", "MESSAGES" })
            Ui("Image_" + lamp + "_lamp", hud, 0, 0, 120, 120, typeof(Image));
        foreach (string img in new[] { "Image_TARGET_HL", "Image_OPEN_DOOR_door_1", "Image_OPEN_DOOR_door_2", "Image_OPEN_DOOR_PROGRESS", "Image_BUTTON_FOCUS", "Image_VINETKA" })
            Ui(img, hud, 0, 0, 120, 120, typeof(Image));
        Add(GameObject.Find("Image_BUTTON_FOCUS"), typeof(FocusImageSize));
        Ui("Image_MISSION_PROGRESS", top, 0, 500, 600, 20, typeof(Image), typeof(MissionProgress));
        Ui("Image_TARGET_ARROW", hud, 0, 300, 120, 120, typeof(Image), typeof(Signal_Arrow_on_screen));
        Transform settings = Ui("SETTINGS_PARENT", hud, 0, 0, 600, 200).transform;
        Hit("Image_HEADLIGHT", settings, -630, -300);
        Hit("Image_INSIDELIGHT", settings, -450, -300);
        Hit("Image_ALL_POWER", settings, -270, -300);
        foreach (string lamp in new[] { "HEADLIGHT", "INSIDELIGHT", "ALL_POWER" }) Ui("Image_" + lamp + "_lamp", settings, 0, 0, 120, 120, typeof(Image));
        Ui("Image_ALL_POWER_HL", settings, 0, 0, 120, 120, typeof(Image));
        Transform typeSet = Ui("TYPE_SET", hud, 0, -300, 300, 120, typeof(CanvasGroup)).transform;
        Hit("Image_TYPE_SWITCH", typeSet, 90, -300);
        UiText("Text_PATH_NUMBER", typeSet, 0, 0);
        Transform limit = Ui("Image_SPEED_LIMIT", top, 600, 300, 120, 120, typeof(Image), typeof(CanvasGroup)).transform;
        UiText("Text_SPEED_LIMIT_TEXT", limit, 0, 0);

        foreach (string t in new[] { "Text_SPEED", "Text_SCORES", "Text_BEST_SCORES", "Text_TIME", "Text_TIMELIMIT_NAME", "Text_TIMELIMIT" })
            UiText(t, top, 700, 0);
        Ui("Text_SCREEN_MESSAGE", top, 0, 200, 1200, 80, typeof(Text), typeof(ScreenMessages));
        UiSlider("Slider_FUEL", Ui("FUEL_PARENT", top, 0, 0, 300, 30).transform, 0, 0);
        UiSlider("Slider_RECOVER", Ui("RECOVER_PARENT", top, 0, 0, 300, 30).transform, 0, 0);
        UiSlider("Slider_REPAIR", Ui("REPAIR_PARENT", top, 0, 0, 300, 30).transform, 0, 0);
        UiSlider("Slider_Speed_Shock_Time", top, 0, -400);

        // minimap panel with its own buttons
        Transform map = Ui("Panel_Minimap", c, 0, 0, 1920, 1080, typeof(Image)).transform;
        map.gameObject.AddComponent<BoxCollider>().size = new Vector3(1920, 1080, 1);
        Hit("Image_MAP_ON", map, -810, -420);
        Hit("Image_MAP_OFF", map, -630, -420);
        Hit("Image_FOLLOW_TRAIN", map, -450, -420);
        Ui("Image_MAP_OFF_lamp", map, -630, -420, 120, 120, typeof(Image));
        Ui("Image_FOLLOW_TRAIN_lamp", map, -450, -420, 120, 120, typeof(Image));
        UiText("Text_USE_ZOOM", map, 0, -300);
        UiButton("Button_Minimap", c, 600, -420, "", null);

        // dialogs, messages, save panel, banner
        GameObject dialog = Ui("Panel_Dialog", c, 0, 0, 1000, 500, typeof(CanvasGroup));
        dialog.transform.localPosition = new Vector3(0, 0, -5);
        dialog.AddComponent<BoxCollider>().size = new Vector3(1000, 500, 1);
        UiText("Text_Message", dialog.transform, 0, 100);
        UiButton("Button_1", dialog.transform, -250, -100, "", null, "Text_btn1");
        UiButton("Button_2", dialog.transform, 250, -100, "", null, "Text_btn2");
        UiButton("Button_Close", dialog.transform, 450, 200, "X", null);
        Transform dialog2 = Ui("Panel_Dialog_v2", c, 0, 0, 1000, 500).transform;
        UiText("Text_Message_v2", dialog2, 0, 100);
        for (int i = 1; i <= 3; i++) UiButton("Button_" + i + "_v2", dialog2, -350 + 350 * (i - 1), -100, "", null, "Text_btn" + i + "_v2");
        UiButton("Button_Close_v2", dialog2, 450, 200, "X", null);
        GameObject messages = Ui("Panel_Messages", c, 0, 0, 1000, 800);
        FileList(messages.transform, "Message", null);
        GameObject save = Ui("Panel_Save", c, 0, 0, 1000, 800, typeof(SavePanel));
        Ui("InputField_File_Name", save.transform, 0, 300, 600, 60, typeof(InputField));
        UiButton("Button_Save", save.transform, 350, 300, "Save", null);
        FileList(save.transform, "File");
        UiButton("Banner", c, 0, -500, "", null);

        // the interface camera, with the level's controls; made last, so every object it looks
        // up in its Awake is there and awake
        Camera ic = Go("Interface Camera", root, typeof(Camera)).GetComponent<Camera>();
        ic.cullingMask = 1 << UiLayer;
        ic.depth = 1;
        ic.farClipPlane = 100;
        SetLayer(c, UiLayer);
        ic.gameObject.layer = UiLayer;
        controls ctrl = (controls)Add(ic.gameObject, typeof(controls));
        ctrl.freetrainpool = new FreeTrain[100];
        ctrl.simpleTrainMaterial = new Material();
        ctrl.shadowCasterTrainMaterial = new Material();
        ctrl.red_sprite = new Sprite { name = "red" };
        ctrl.yellow_sprite = new Sprite { name = "yellow" };
        ctrl.green_sprite = new Sprite { name = "green" };
        ctrl.red_color = Color.red;
        ctrl.yellow_color = Color.yellow;
        ctrl.green_color = Color.green;
    }

    // ======================= the turntable and the level crossing =======================
    // Appended after the yard tracks. East of the depot's end a turntable (centre TurntableCentre):
    // its bridge (points Turntable..Turntable+BridgeN-1, +1 going east, 2 m apart) meets the
    // depot track (connection 0) at its west end and the east track (connection 1) at its east end
    // at the start; it turns to a south track (connection 2). The radial tracks (TurntableTrackN
    // points each, +1 leaving the pit) end in buffer stops. The level turns it with the keys
    // (level_with_rotation_switch).

    public const int Turntable = Yard + YardTracks * YardTrackN, BridgeN = 15, TurntableTrackN = 12;
    public const int TurntableEast = Turntable + BridgeN, TurntableSouth = TurntableEast + TurntableTrackN;
    public static readonly Vector3 TurntableCentre = new Vector3(814, 0, -30);

    static void BuildTurntable(PathAnalizer pa)
    {
        GrowTrack(pa, TurntableSouth + TurntableTrackN);
        int half = BridgeN / 2;
        for (int k = 0; k < BridgeN; k++) pa.points[Turntable + k] = TurntableCentre + new Vector3(2 * (k - half), 0, 0);
        for (int k = 0; k < TurntableTrackN; k++)
        {
            pa.points[TurntableEast + k] = TurntableCentre + new Vector3(2 * (half + 1 + k), 0, 0);
            pa.points[TurntableSouth + k] = TurntableCentre + new Vector3(0, 0, -2 * (half + 1 + k));
        }
        // every run ends dead; the turntable links the bridge's ends to the pit ends of the tracks
        int depotEnd = Depot + DepotN - 1;
        pa.station_border[depotEnd] = 0;
        foreach (int first in new[] { Turntable, TurntableEast, TurntableSouth }) pa.prev_point[first] = first;
        pa.next_point[Turntable + BridgeN - 1] = Turntable + BridgeN - 1;
        foreach (int last in new[] { TurntableEast + TurntableTrackN - 1, TurntableSouth + TurntableTrackN - 1 })
        {
            pa.next_point[last] = last;
            pa.station_border[last] = -10;
        }

        GameObject table = Go("rotation_switch", null, typeof(rotation_switch));
        table.transform.position = TurntableCentre;
        Go("bridge", table.transform, typeof(MeshRenderer));
        rotation_switch rs = table.GetComponent<rotation_switch>();
        rs.rotation_switch_points = Enumerable.Range(Turntable, BridgeN).Reverse().ToArray();     // its last point the west end
        rs.target_points = new[] { depotEnd, TurntableEast, TurntableSouth };
        rs.rotation_increment = 30;
        GameObject.Find("Interface Camera").GetComponent<controls>().level_with_rotation_switch = true;
    }

    // A level crossing where the road leaves the loop's inside southwards over the bottom
    // straight (at CrossingX) and comes back: its barrier shows while a train holds or books the
    // crossing's block.
    public const float CrossingX = 580;

    static void BuildCrossing(PathAnalizer pa)
    {
        RoadPaths rp = Go("RoadPaths", null, typeof(RoadPaths)).GetComponent<RoadPaths>();
        rp.stop_block_points = new[] { Bottom(CrossingX) };
        GameObject barrier = Go("crossing_barrier", rp.transform, typeof(MeshRenderer));
        barrier.transform.position = pa.points[Bottom(CrossingX)] + new Vector3(0, 1, -5);
        barrier.SetActive(false);
        rp.stop_block_objects = new[] { barrier };
    }
}
