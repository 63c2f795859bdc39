/*
 * Runs the game frame by frame with scripted mouse, axis and button input to check the camera and
 * HUD. It covers the camera views and their mouse control, the view held on a wreck and restored
 * from a save, the paused map, signal indicators, the coupler and locomotive markers, the
 * speed-limit badge, the overlays, night lighting with a smaller depth camera, diesel smoke and
 * the switching off of far tiles. The tests load a scene, step it with PlayerLoop.Frame or
 * PlayerLoop.Run, and read state from controls.CTRL and from scene objects found by name. Three
 * shared helpers do the common work: Drag, StartFreePlay and DriveToTheCut. Most tests end by
 * asserting that the loop recorded no exceptions.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CameraHudTests
{
    // A mouse button pressed at one screen point, moved to another and let go.
    static void Drag(int button, Vector3 from, Vector3 to, float seconds)
    {
        // The button goes down at the start point and is held for one 0.02 s frame before any
        // movement, so the press registers where it began.
        Input.SetMousePosition(from);
        Input.SetMouseButton(button, true);
        PlayerLoop.Frame(0.02f);
        // The number of steps comes from the duration. 0.3 s gives (int)(0.3 / 0.02) = 15 moves.
        // On the last step i equals frames, so the cursor ends exactly on the end point. A
        // duration under 0.02 s gives zero steps: the loop body never runs, so nothing is divided
        // by zero, and the button is released where it went down.
        int frames = (int)(seconds / 0.02f);
        for (int i = 1; i <= frames; i++)
        {
            Input.SetMousePosition(Vector3.Lerp(from, to, (float)i / frames));
            PlayerLoop.Frame(0.02f);
        }
        // One more frame after the release lets the game see the button go up.
        Input.SetMouseButton(button, false);
        PlayerLoop.Frame(0.02f);
    }

    static void StartFreePlay()
    {
        // Goes through the menu as a player would. The free-play button opens its panel, one frame
        // lets the panel appear, and its start button loads the level. Two seconds of play give
        // the load time to finish before the active scene is checked.
        Game.Load(Scenes.Menu);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(2f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
    }

    // With the switch set to the siding: towards the standing cut, fast while far, then creeping,
    // until the condition holds or the train stands at the cut.
    static void DriveToTheCut(Func<bool> until)
    {
        MainTrain train = controls.CTRL.train;
        FreeTrain cut = GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>();
        // Each step runs 0.1 s of play, so t counts simulated seconds and caps the approach at 120
        // of them. The condition is tested before every step, so one that already holds skips the
        // drive.
        for (float t = 0; t < 120 && !until(); t += 0.1f)
        {
            // The distance is measured to the cut's coupling point. Under 1.5 m the train counts
            // as arrived.
            float gap = Vector3.Distance(train.pos, cut.pos_for_reverse);
            if (gap < 1.5f) break;
            // The target speed is 15 while the train is more than 40 m away and 1.5 when nearer.
            // Below it the axis is full forward, at or above it full brake. A gap of 60 at speed
            // 10 accelerates; a gap of 20 at speed 3 brakes.
            Input.SetAxis("Vertical", train.speed < (gap > 40 ? 15 : 1.5f) ? 1 : -1);
            PlayerLoop.Run(0.1f);
        }
        // Whatever ended the loop, the train is braked to a standstill within 20 s and the axis is
        // released. Later steps therefore start with a stopped train and neutral input.
        Input.SetAxis("Vertical", -1);
        Game.RunUntil(() => train.speed == 0, 20f);
        Input.SetAxis("Vertical", 0);
        PlayerLoop.Frame(0.02f);
    }

    static float Flat(Vector3 a, Vector3 b)
    {
        // Both heights are zeroed on the struct copies, leaving the callers' vectors untouched.
        // (0,100,0) and (3,0,4) give 5.
        a.y = b.y = 0;
        return Vector3.Distance(a, b);
    }

    [Fact]
    public void The_camera_follows_the_train_in_three_views_from_its_points_and_turns_and_zooms_by_the_mouse()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);
        Camera cam = Camera.main;
        MainTrain train = controls.CTRL.train;
        var screen = new Vector3(960, 300, 0);

        // the orbit view: high above the middle of the train, looking at it
        Assert.Equal(40f, cam.fieldOfView, 1);
        Assert.Equal(600f, cam.farClipPlane);
        Assert.InRange(cam.transform.position.y, 80f, 200f);
        // A dot product over 0.99 between the camera's forward and the direction to the train's
        // average position keeps the train within about 8 degrees of the view's centre.
        Assert.True(Vector3.Dot(cam.transform.forward, (train.averagePos - cam.transform.position).normalized) > 0.99f);

        Input.SetMousePosition(screen);
        // One wheel notch up narrows the view from 40 to 38 degrees.
        Input.SetMouseScrollDelta(new Vector2(0, 1));
        PlayerLoop.Frame(0.02f);
        Assert.Equal(38f, cam.fieldOfView, 1);

        Vector3 before = cam.transform.position;
        // A 300-pixel drag to the right with the left button, then two seconds to settle. The
        // camera must swing more than 20 m sideways yet stay 100 to 250 m from the train
        // horizontally, so it orbits the train rather than panning away from it.
        Drag(0, screen, screen + new Vector3(300, 0, 0), 0.3f);
        PlayerLoop.Run(2f);
        Assert.True(Flat(before, cam.transform.position) > 20f);
        Assert.InRange(Flat(cam.transform.position, train.averagePos), 100f, 250f);

        // the chase view behind the middle wagon, with a farther horizon
        Game.Press("CameraView");
        // The far clip plane and the field of view change at the press, before any frame runs. The
        // height needs a second to settle.
        Assert.Equal(1000f, cam.farClipPlane);
        Assert.Equal(33f, cam.fieldOfView, 1);
        PlayerLoop.Run(1f);
        Assert.InRange(cam.transform.position.y, 30f, 50f);

        // the top-down view, 200 m over the middle wagon; then over the first and the last
        Game.Press("CameraView");
        PlayerLoop.Run(1f);
        Assert.Equal(600f, cam.farClipPlane);
        // A forward y below -0.99 means the camera looks almost straight down.
        Assert.True(cam.transform.forward.y < -0.99f);
        // Real_wagon_count >> 1 is the integer half, which picks the middle wagon: 5 wagons give
        // index 2, and 4 wagons also give index 2.
        Transform middle = train.wagon[train.Real_wagon_count >> 1];
        Assert.True(Flat(cam.transform.position, middle.position) < 2f);
        // Each CameraPosition press moves the top-down view on to the next point: middle, then
        // first, then last wagon, with two seconds to glide there.
        Game.Press("CameraPosition");
        PlayerLoop.Run(2f);
        Assert.True(Flat(cam.transform.position, train.wagon[0].position) < 2f);
        Game.Press("CameraPosition");
        PlayerLoop.Run(2f);
        Assert.True(Flat(cam.transform.position, train.wagon[train.Real_wagon_count - 1].position) < 2f);

        // A third CameraView press leaves the top-down view, and the far plane is still 600.
        Game.Press("CameraView");
        Assert.Equal(600f, cam.farClipPlane);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void After_a_crash_the_camera_holds_the_wreck_and_a_saved_game_brings_that_view_back()
    {
        StartFreePlay();
        MainTrain train = controls.CTRL.train;
        Camera cam = Camera.main;
        Transform middle = train.wagon[train.Real_wagon_count >> 1];
        // The middle wagon's position and the head's stored position are taken before the crash.
        // They are what the collision helper and the loaded view must match afterwards.
        Vector3 wreck = middle.position, head = train.wagon_pos[0];
        // Forces a collision on wagon_tc[1] and gives three seconds for the crash to be handled.
        train.wagon_tc[1].ForceCollide();
        PlayerLoop.Run(3f);
        Assert.True(train.train_collided);
        Transform helper = GameObject.Find("Cam_collision_helper_1").transform;
        // The collision helper stands exactly where the middle wagon stood before the crash.
        Assert.Equal(wreck, helper.position);
        Vector3 view = cam.transform.position;
        PlayerLoop.Run(2f);
        // Moving under 0.5 m in two seconds shows the camera holds still on the wreck.
        Assert.True(Vector3.Distance(view, cam.transform.position) < 0.5f);

        // The game is saved under the name wreck, then taken back to the menu and through the
        // free-play panel's load button. LoadInit reads that save back.
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("wreck");
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Load").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        DataPersistenceManager.DPM.LoadInit("wreck");
        PlayerLoop.Run(1f);
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        Assert.Equal(wreck, GameObject.Find("Cam_collision_helper_1").transform.position);
        // a loaded game turns the view on to the next point: the head of the wreck
        cam = Camera.main;
        // Camera.main is fetched again because the scene was reloaded. A dot product over 0.999
        // keeps the recorded head within about 2.6 degrees of the view's centre.
        Assert.True(Vector3.Dot(cam.transform.forward, (head - cam.transform.position).normalized) > 0.999f);
        view = cam.transform.position;
        PlayerLoop.Run(2f);
        Assert.True(Vector3.Distance(view, cam.transform.position) < 0.5f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_map_pauses_the_game_pans_zooms_follows_the_train_and_shows_the_target()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);
        MainTrain train = controls.CTRL.train;
        Game.Press("Map");
        Camera map = GameObject.Find("Camera_minimap").GetComponent<Camera>();
        Transform marker = GameObject.Find("minimapMainTrain").transform;
        Transform middle = train.wagon[train.Real_wagon_count >> 1];
        // Opening the map pauses the game by setting the time scale to 0. Frames still step, so
        // the map's mouse input is handled while play stands.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Flat(GameObject.Find("minimap_target").transform.position, GameObject.Find("path/target_marker").transform.position) < 1f);
        // The train's map marker floats exactly 40 m above the middle wagon.
        Assert.Equal(middle.position + new Vector3(0, 40, 0), marker.position);

        // the wheel zooms in, a drag pans the map by as much of it as the mouse crossed
        float full = map.orthographicSize;
        var screen = new Vector3(960, 400, 0);
        Input.SetMousePosition(screen);
        Input.SetMouseScrollDelta(new Vector2(0, 1));
        PlayerLoop.Frame(0.02f);
        // One wheel notch shrinks the orthographic size by 200.
        Assert.Equal(full - 200f, map.orthographicSize, 1);
        Vector3 before = map.transform.position;
        Drag(0, screen, screen + new Vector3(192, 0, 0), 0.2f);
        // An orthographic view is 2·aspect·size wide, so the expected shift 0.2·aspect·size is a
        // tenth of it; the 192-pixel drag is taken as a tenth of the screen width. Because the
        // drag is horizontal, z must stay put to three decimals.
        Assert.Equal(0.2f * map.aspect * map.orthographicSize, Math.Abs(map.transform.position.x - before.x), 1);
        Assert.Equal(before.z, map.transform.position.z, 3);

        Game.ClickAt(new Vector3(960 - 450, 540 - 420, 0));        // Image_FOLLOW_TRAIN
        PlayerLoop.Run(1f);
        // After a second the map is centred on the middle wagon, within 1 m.
        Assert.True(Flat(map.transform.position, middle.position) < 1f);

        Game.Press("Map");
        // Closing the map restores time scale 1. GameObject.Find returns null for objects that are
        // missing or inactive, so the minimap camera and target are gone or switched off.
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("Camera_minimap"));
        Assert.Null(GameObject.Find("minimap_target"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    static Color LampColor(Renderer r)
    {
        // Reads the lamp's colour from its renderer's property block rather than its material, so
        // the test sees the per-renderer value.
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        return block.GetColor("_Color");
    }

    [Fact]
    public void The_signal_ahead_shows_on_the_panel_on_the_track_and_in_the_cab()
    {
        Game.Load(Scenes.FreePlay);
        PlayerLoop.Run(1f);
        Image signal = GameObject.Find("Image_SIGNAL").GetComponent<Image>();
        Transform line = GameObject.Find("semaphore_line").transform;
        Material tint = line.GetComponentInChildren<Renderer>().material;
        Renderer lamp = GameObject.Find("HUD_next_semaphore").GetComponent<Renderer>();
        Assert.Equal("green", signal.sprite.name);
        Assert.Equal(Color.green, tint.GetColor("_TintColor"));
        Assert.Equal(Color.green, LampColor(lamp));
        // Vector3Close lets the position match within 1 m.
        Assert.Equal(new Vector3(260, 0, 0), line.position, new Vector3Close(1f));   // the end of the station

        // into the siding, where the free wagons stand: the lamp warns yellow a signal ahead,
        // and the signal before them shows red
        Game.Press("SwitchTrack");
        // yellow is or-ed in before the && is tested, so a yellow lamp seen at any step stays
        // recorded after the lamp has gone on to red. The drive ends when yellow has been seen and
        // the panel shows red, or when the train reaches the cut.
        bool yellow = false;
        DriveToTheCut(() => (yellow |= LampColor(lamp) == Color.yellow) && signal.sprite.name == "red");
        Assert.True(yellow);
        Assert.Equal("red", signal.sprite.name);
        Assert.Equal(Color.red, tint.GetColor("_TintColor"));
        Assert.Equal(Color.red, LampColor(lamp));
        // The signal line has moved to z = -20.
        Assert.Equal(-20f, line.position.z, 1);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    /// <summary>
    /// Equality within a distance d, for Assert.Equal on vectors. Every hash is 0, so any two
    /// vectors reach Equals and are compared by their distance.
    /// </summary>
    class Vector3Close : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float d;
        public Vector3Close(float d) { this.d = d; }
        public bool Equals(Vector3 a, Vector3 b) { return Vector3.Distance(a, b) < d; }
        public int GetHashCode(Vector3 v) { return 0; }
    }

    [Fact]
    public void The_decoupling_marker_stands_at_the_chosen_coupler_and_fades_with_speed()
    {
        Game.Load(Scenes.FreePlay);
        PlayerLoop.Run(1f);
        MainTrain train = controls.CTRL.train;
        // No decoupling marker exists before coupling.
        Assert.Null(GameObject.Find("disconnect_indicator"));
        Game.Press("SwitchTrack");
        // The condition never holds, so the drive ends at the coupler or at the 120-second cap.
        DriveToTheCut(() => false);
        Game.Press("Couple");
        PlayerLoop.Frame(0.02f);
        GameObject marker = GameObject.Find("disconnect_indicator");
        Assert.NotNull(marker);
        Material mat = marker.GetComponentInChildren<Renderer>().sharedMaterial;
        // Right after coupling the marker is drawn with alpha 100 of 255, checked to two decimals.
        Assert.Equal(100f / 255, mat.GetColor("_TintColor").a, 2);

        // a click on the locomotive puts the marker and the camera on its coupler
        Transform loco = GameObject.Find("train_loco").transform;
        Camera cam = Camera.main;
        // The click lands on the screen point of the locomotive's box-collider centre as the main
        // camera sees it.
        Game.ClickAt(cam.WorldToScreenPoint(loco.TransformPoint(loco.GetComponent<BoxCollider>().center)));
        PlayerLoop.Run(2f);
        Assert.Same(loco, train.wagon[train.disconnect_index]);
        Assert.True(Vector3.Distance(marker.transform.position, loco.position) < 5f);
        // The camera turns to the chosen coupler's entry in wagon_pos.
        Assert.True(Vector3.Dot(cam.transform.forward, (train.wagon_pos[train.disconnect_index] - cam.transform.position).normalized) > 0.99f);

        Input.SetAxis("Vertical", 1);
        // Accelerates to 2 above the decoupling speed limit, within at most 10 s. One more frame
        // lets the marker reach alpha 0.
        Game.RunUntil(() => train.speed > controls.CTRL.decouple_speed_limit + 2, 10f);
        PlayerLoop.Frame(0.02f);
        Assert.Equal(0f, mat.GetColor("_TintColor").a);
        // on the move the camera goes back to the middle of the train
        PlayerLoop.Run(3f);
        Assert.True(Vector3.Dot(cam.transform.forward, (train.averagePos - cam.transform.position).normalized) > 0.99f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_locomotive_marker_steps_over_the_train_and_hides_after_five_seconds()
    {
        Game.Load(Scenes.FreePlay);
        PlayerLoop.Run(1f);
        MainTrain train = controls.CTRL.train;
        // FindObjectsOfType with true also returns inactive objects, so the marker is found even
        // while it is switched off.
        Locomotive_Indicator marker = UnityEngine.Object.FindObjectsOfType<Locomotive_Indicator>(true)[0];
        marker.Show();
        PlayerLoop.Frame(0.02f);
        var seen = new System.Collections.Generic.HashSet<Vector3>();
        // Each frame's marker position goes into a set until the set holds as many positions as
        // there are wagons, within 2 s. Every wagon's position must then be among them exactly,
        // because the set compares vectors by exact hash and equality.
        Game.RunUntil(() => { seen.Add(marker.transform.position); return seen.Count == train.Real_wagon_count; }, 2f);
        for (int i = 0; i < train.Real_wagon_count; i++) Assert.Contains(train.wagon[i].position, seen);
        // The marker must switch itself off within 6 more seconds.
        Assert.True(Game.RunUntil(() => !marker.gameObject.activeSelf, 6f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Wheels_broken_by_hard_braking_show_the_speed_limit_badge()
    {
        Game.Load(Scenes.FreePlay);
        PlayerLoop.Run(1f);
        MainTrain train = controls.CTRL.train;
        // The coroutine is started by name with -1 as its argument.
        controls.CTRL.StartCoroutine("BreakWheelsOnBrake", -1f);   // as a breakdown roll arms it
        Input.SetAxis("Vertical", 1);
        // Accelerates to 60% of top speed, then brakes fully. The broken wheels must appear within
        // 2 s of braking, and 2 more seconds let the badge fade in fully.
        Game.RunUntil(() => train.speed > train.max_speed * 0.6f, 60f);
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => train.contains_broken_wheels_wagon, 2f));
        PlayerLoop.Run(2f);
        GameObject badge = GameObject.Find("Image_SPEED_LIMIT");
        Assert.NotNull(badge);
        Assert.True(badge.GetComponent<CanvasGroup>().alpha >= 1f);
        Assert.Equal("100", GameObject.Find("Text_SPEED_LIMIT_TEXT").GetComponent<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_focus_overlay_covers_the_screen_and_the_fps_overlay_shows_but_not_in_a_distribution_build()
    {
        Game.Load(Scenes.Mission);
        // The focus overlay is checked before any frame runs: it must be a 3840 square.
        Assert.Equal(new Vector2(3840, 3840), GameObject.Find("Image_BUTTON_FOCUS").GetComponent<RectTransform>().sizeDelta);
        PlayerLoop.Run(2f);
        // The single IMGUI label is the stored version to three decimals, then three spaces, then
        // 50.
        Assert.Equal(PlayerPrefs.GetFloat("Version").ToString("0.000") + "   50", Assert.Single(GUI.Labels));
        // the level's overlay woken as in a distribution build: hidden
        Advertisment.AD.For_Distribution = true;
        FPSDisplay fps = GameObject.Find("FPSDisplay").GetComponent<FPSDisplay>();
        typeof(FPSDisplay).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fps, null);
        Assert.False(fps.enabled);
        PlayerLoop.Run(1f);
        Assert.Empty(GUI.Labels);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_night_mission_lights_the_trains_and_renders_depth_at_half_resolution()
    {
        // Starts from a clean state and writes the preferences before loading the mission, so the
        // level starts with night, depth quality 0 and post-processing on.
        Game.Fresh();
        Scenes.RegisterAll();
        PlayerPrefs.SetInt("Missions_Time_Of_Day", 2);
        PlayerPrefs.SetInt("Z_Depth_Quality", 0);
        PlayerPrefs.SetInt("Post_Process", 1);
        SceneManager.LoadScene(Scenes.Mission);
        PlayerLoop.Run(1f);

        Light sun = GameObject.Find("Directional Light").GetComponent<Light>();
        // At night the sun's intensity is 1.1 and the ambient light a blue, and both the player's
        // and the AI's headlights are on.
        Assert.Equal(1.1f, sun.intensity, 3);
        Assert.Equal(new Color(0f, 144f / 255f, 238f / 255f), RenderSettings.ambientLight);
        Assert.True(controls.CTRL.train.headlight_status);
        Assert.True(GameObject.Find("D_ai_1").GetComponent<DummyTrain>().headlight_status);

        Camera main = Camera.main;
        Assert.True(main.GetComponent<CameraPostProcess>().enabled);
        Assert.Equal(1f, main.GetComponent<CameraPostProcess>().material.GetFloat("_RedMult"));
        // GetComponentsInChildren lists the main camera's own component first, so index 1 is the
        // first child camera, which renders depth.
        Camera depth = main.GetComponentsInChildren<Camera>()[1];
        Assert.Equal(960, depth.targetTexture.width);
        Assert.Equal(540, depth.targetTexture.height);
        Assert.Equal(main.fieldOfView, depth.fieldOfView);
        // The depth camera renders into a 960 by 540 texture with the main camera's field of view.
        // It publishes that texture globally under _CameraDepthTextureHalf.
        Assert.Same(depth.targetTexture, Shader.GetGlobalTexture("_CameraDepthTextureHalf"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_diesel_locomotive_smokes_harder_on_throttle_and_stops_when_its_engine_breaks()
    {
        Game.FreePlay("train_diesel");
        MainTrain train = controls.CTRL.train;
        var smoke = GameObject.Find("train_diesel_loco/smoke").GetComponent<ParticleSystem>();
        PlayerLoop.Run(1f);
        Assert.True(smoke.isPlaying);
        // Idle smoke emits 4 particles a second, and a second of full throttle raises that to 30.
        // One frame after the breakdown the particle system has stopped.
        Assert.Equal(4f, smoke.emission.rateOverTime.constantMax);
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(1f);
        Assert.Equal(30f, smoke.emission.rateOverTime.constantMax);
        train.BrakedownTrain();
        PlayerLoop.Frame(0.02f);
        Assert.False(smoke.isPlaying);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Far_tiles_are_switched_off_and_come_back_when_the_camera_view_sees_farther()
    {
        Game.Fresh();
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Mission);
        // Transform.Find also finds inactive children, unlike GameObject.Find, so the far tile is
        // taken before the first frame switches it off. The near tile 1x0 is still found by
        // GameObject.Find afterwards, so it stays active.
        GameObject far = GameObject.Find("objects").transform.Find("-3x-1").gameObject;   // by the long line
        PlayerLoop.Run(1f);
        Assert.False(far.activeSelf);
        Assert.NotNull(GameObject.Find("1x0"));

        Game.Press("CameraView");                 // the chase view sees four tiles away
        PlayerLoop.Run(1f);
        // In the chase view, with its 1000 m far plane, the tile and its first child come back.
        // The next press, to the top-down view, turns the tile off again.
        Assert.True(far.activeSelf);
        Assert.True(far.transform.GetChild(0).gameObject.activeSelf);
        Game.Press("CameraView");
        PlayerLoop.Run(1f);
        Assert.False(far.activeSelf);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_sort_type_selector_shown_again_after_a_hide_shows_its_image_and_hides_again()
    {
        StartFreePlay();
        GameObject selector = controls.CTRL.type_set_interface.gameObject;
        GameObject image = selector.transform.Find("Image_TYPE_SWITCH").gameObject;
        // Hiding at opacity 0 and showing again at 1 must bring back the inner image. A second 0
        // deactivates the whole selector.
        controls.CTRL.set_sort_type_controller_opacity(0f);
        controls.CTRL.set_sort_type_controller_opacity(1f);
        Assert.True(image.activeInHierarchy);
        controls.CTRL.set_sort_type_controller_opacity(0f);
        Assert.False(selector.activeSelf);
    }
}
