using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AiTrainTests
{
    static DummyTrain Ai() { return GameObject.Find("D_ai_1").GetComponent<DummyTrain>(); }

    // An AI train prefab of a locomotive and two wagons, registered under prefab/<name>.
    static GameObject AiPrefab(string name, bool electric)
    {
        GameObject holder = new GameObject("holder");
        holder.SetActive(false);
        GameObject t = Scenes.Go(name, holder.transform, typeof(DummyTrain));
        t.tag = "train";
        t.GetComponent<DummyTrain>().is_electric = electric;
        t.GetComponent<DummyTrain>().allow_random_wagon_reverse = false;
        for (int i = 0; i < 3; i++)
        {
            GameObject w = Scenes.Go(name + "_wagon_" + i, t.transform, typeof(Rigidbody), typeof(BoxCollider), typeof(TrainCollisionMain));
            w.tag = "wagon";
            w.GetComponent<BoxCollider>().center = new Vector3(0, 2, 7);
            w.GetComponent<BoxCollider>().size = new Vector3(3, 4, 19.6f);
            Scenes.Go("parent", w.transform);
        }
        Resources.Register("prefab/" + name, t);
        UnityEngine.Object.Destroy(holder);
        return t;
    }

    [Fact]
    public void Ai_trains_are_placed_by_difficulty_and_come_back_from_a_save()
    {
        // the free-play level with a generator of three trains in it
        Game.Fresh();
        SceneManager.Register(Scenes.Menu, Scenes.BuildMenu);
        SceneManager.Register(Scenes.FreePlay, () =>
        {
            Scenes.BuildLevel();
            UnityEngine.Object.DestroyImmediate(GameObject.Find("D_ai_1"));   // all AI trains come from the generator
            GameObject g = new GameObject("DummyTrainGenerator");
            g.SetActive(false);
            DummyTrainGenerator gen = g.AddComponent<DummyTrainGenerator>();
            gen.objs = new[] { AiPrefab("D_gen", false) };
            gen.quantitys = new[] { 3 };
            gen.points_in_main_line = Scenes.LoopN;
            g.SetActive(true);
        });
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        Freeplay_link link = GameObject.Find("Freeplay_link").GetComponent<Freeplay_link>();
        link.task = "free_hunt";
        link.train = "train";
        link.difficulty = 2;
        UnityEngine.Object.DontDestroyOnLoad(link.gameObject);
        DataPersistenceManager.DPM.NewGame(Scenes.FreePlay);
        SceneManager.LoadScene(Scenes.FreePlay);
        PlayerLoop.Run(5f);

        DummyTrain[] made = UnityEngine.Object.FindObjectsOfType<DummyTrain>().Where(d => d.sourceName == "D_gen").OrderBy(d => d.train_id).ToArray();
        Assert.Equal(new[] { "D_gen(Clone)_1", "D_gen(Clone)_2", "D_gen(Clone)_3" }, made.Select(d => d.name));
        Assert.Equal(new[] { 0, 371, 742 }, made.Select(d => d.start_cur));
        Assert.Contains(made, d => d.speed > 1);

        DataPersistenceManager.DPM.CheckIfFileExistAndSave("ai");
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Run(1f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Load").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(3f);

        DummyTrain[] back = UnityEngine.Object.FindObjectsOfType<DummyTrain>().Where(d => d.sourceName == "D_gen").OrderBy(d => d.train_id).ToArray();
        Assert.Equal(made.Select(d => d.name), back.Select(d => d.name));
        Assert.Equal(new[] { 0, 371, 742 }, back.Select(d => d.start_cur));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_stops_at_a_free_station_and_opens_its_doors()
    {
        Game.Load(Scenes.FreePlay);
        DummyTrain ai = Ai();
        Transform door = GameObject.Find("D_ai_1_coach_1/parent/doors/dver003").transform;
        Vector3 shut = door.localPosition;
        Input.SetAxis("Vertical", 1);          // the player leaves station 1
        PlayerLoop.Run(10f);
        Input.SetAxis("Vertical", 0);

        Assert.True(Game.RunUntil(() => ai.station_loading && ai.speed == 0, 30f));
        PlayerLoop.Run(2f);
        Assert.NotEqual(shut, door.localPosition);
        Assert.True(Game.RunUntil(() => ai.speed > 1, 40f));
        Assert.Equal(shut, door.localPosition);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_waiting_behind_the_player_backs_away_at_the_horn()
    {
        Game.Load(Scenes.FreePlay);
        DummyTrain ai = Ai();
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));

        Game.Press("Reverse");                       // the player's front now faces the AI train
        PlayerLoop.Run(1f);
        Game.Press("Horn");
        PlayerLoop.Run(15f);
        Assert.True(ai.reversed && ai.cur != 49, "cur " + ai.cur);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_brakes_for_a_wagon_before_its_front_trigger()
    {
        Game.Fresh();
        PlayerPrefs.SetInt("Realistic_Mode", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.FreePlay);
        DummyTrain ai = Ai();
        PlayerLoop.Run(6f);
        Assert.True(ai.speed > 20);
        // a wagon left on the curve ahead, in a block no one holds
        Vector3 ahead = PathAnalizer.PA.points[ai.cur + 40];
        GameObject w = new GameObject("lost_wagon", typeof(Rigidbody), typeof(BoxCollider));
        w.tag = "wagon";
        w.transform.position = ahead;
        w.GetComponent<BoxCollider>().size = new Vector3(3, 8, 3);

        Assert.True(Game.RunUntil(() => ai.speed == 0, 20f));
        Assert.True(Vector3.Distance(ai.wagon[0].position, ahead) < 30, "stopped at " + ai.wagon[0].position);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The derailment entry point: the stand-in sends no OnCollision messages, so a hard side hit is
    // handed to the wagon as the engine would.
    static void Derail(GameObject wagon)
    {
        object contact = new ContactPoint();
        typeof(ContactPoint).GetProperty("normal").SetValue(contact, Vector3.right);
        Collision hit = new Collision { impulse = new Vector3(2000, 0, 0), contacts = new[] { (ContactPoint)contact } };
        typeof(TrainCollisionMain).GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(wagon.GetComponent<TrainCollisionMain>(), new object[] { hit });
    }

    // Opens the messages panel, reads the rows (text, and whether the row offers its action), closes it.
    static string[] MessageRows()
    {
        Game.Click(GameObject.Find("Image_MESSAGES"));
        string[] rows = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "Text_Name" && t.transform.parent.name.StartsWith("Message"))
            .Select(t => t.text + (t.transform.parent.Find("Button_Action").gameObject.activeSelf ? " [show]" : "")).ToArray();
        Game.Click(GameObject.Find("Image_MESSAGES"));
        return rows;
    }

    [Fact]
    public void A_crashed_ai_train_is_reported_and_hidden_and_frees_its_track()
    {
        Game.Load(Scenes.FreePlay);
        DummyTrain ai = Ai();
        PlayerLoop.Run(4f);
        Derail(GameObject.Find("D_ai_1_loco"));
        Assert.True(Game.RunUntil(() => GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>().text == "Train 1 has crashed", 10f));
        Assert.True(ai.train_collided);
        Image lamp = GameObject.Find("Image_MESSAGES_lamp").GetComponent<Image>();
        Assert.Equal(1f, lamp.color.a);                // lit until the list is opened
        Assert.Contains("Train 1 has crashed", MessageRows());
        Assert.Equal(0f, lamp.color.a);

        Assert.True(Game.RunUntil(() => ai.train_hidden, 40f));
        Assert.False(GameObject.Find("D_ai_1_loco"));
        Assert.DoesNotContain(1, PathAnalizer.PA.blocks);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The player's level with something of the test's own added to it.
    static void LoadLevel(Action extra)
    {
        Game.Fresh();
        SceneManager.Register(Scenes.FreePlay, () => { Scenes.BuildLevel(); extra(); });
        SceneManager.LoadScene(Scenes.FreePlay);
        PlayerLoop.Frame(0.02f);
    }

    [Fact]
    public void In_crane_mode_a_click_on_the_crashed_wagon_recovers_it()
    {
        Game.FreePlay("train_diesel");
        DummyTrain ai = Ai();
        Game.Click(GameObject.Find("Image_PAUSE"));
        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        Game.Click(GameObject.Find("Image_PAUSE"));
        Assert.True(controls.CTRL.crane_mode);
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));
        Derail(GameObject.Find("D_ai_1_loco"));
        Assert.Contains("Train 1 has crashed [show]", MessageRows());
        // its row can be deleted
        Game.Click(GameObject.Find("Image_MESSAGES"));
        Transform row = UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == "Text_Name" && t.text == "Train 1 has crashed").transform.parent;
        row.Find("Button_Delete").GetComponent<Button>().onClick.Invoke();
        Assert.False(row.gameObject.activeSelf);
        Game.Click(GameObject.Find("Image_MESSAGES"));

        Game.Press("Reverse");                       // the player looks back at the wreck
        Game.Click(GameObject.Find("Image_CRANE"));
        Assert.True(Game.RunUntil(() => controls.CTRL.train.repair_mode > 0.999f, 10f));
        Game.Click(GameObject.Find("D_ai_1_loco"));
        Assert.True(Game.RunUntil(() => !ai.enabled && !ai.wagon_tc[0].collided, 60f));
        Assert.True(Game.RunUntil(() => !PathAnalizer.PA.blocks.Contains(1), 15f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_held_behind_the_player_for_two_minutes_turns_back()
    {
        Game.Load(Scenes.FreePlay);
        DummyTrain ai = Ai();
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));
        Assert.False(Game.RunUntil(() => ai.reversed, 100f));   // the player's block is a real claim
        Assert.True(Game.RunUntil(() => ai.reversed && ai.speed > 1, 40f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_red_hazard_on_the_line_shocks_the_players_train()
    {
        Game.Load(Scenes.FreePlay);
        GameObject hazard = new GameObject("ElectricShock");
        hazard.SetActive(false);
        Scenes.Go("sprite", hazard.transform, typeof(MeshRenderer));
        Scenes.Go("model", hazard.transform, typeof(MeshRenderer));
        BoxCollider box = hazard.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 6, 4);
        ElectricShock shock = hazard.AddComponent<ElectricShock>();
        shock.red_prob = 100;                   // always red
        hazard.transform.position = PathAnalizer.PA.points[Scenes.PlayerStart + 30];
        hazard.SetActive(true);

        Slider bar = GameObject.Find("Slider_Speed_Shock_Time").GetComponent<Slider>();
        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => bar.value > 0, 20f));
        Assert.Equal(-1, controls.CTRL.train.shock_type);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_wrecked_players_train_smokes_from_the_crash_pool()
    {
        Game.Fresh();
        PlayerPrefs.SetInt("Realistic_Mode", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.FreePlay);
        PlayerLoop.Frame(0.02f);
        UnityEngine.Random.InitState(3);
        GameObject loco = GameObject.Find("train_loco");
        Derail(loco);
        PlayerLoop.Run(1f);

        Assert.True(controls.CTRL.train.train_collided);
        ParticleSystem[] fx = GameObject.Find("Crash_FX").GetComponentsInChildren<ParticleSystem>().Concat(loco.GetComponentsInChildren<ParticleSystem>()).ToArray();
        Assert.Contains(fx, p => p.isPlaying && p.transform.parent == loco.transform);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_second_generator_keeps_electric_trains_under_the_wire()
    {
        Game.Fresh();
        PlayerPrefs.SetInt("Mission_Difficulty", 2);
        SceneManager.Register(Scenes.FreePlay, () =>
        {
            Scenes.BuildLevel();
            UnityEngine.Object.DestroyImmediate(GameObject.Find("D_ai_1"));
            PathAnalizer pa = GameObject.Find("path").GetComponent<PathAnalizer>();
            pa.electricity = Enumerable.Range(0, pa.points.Length).Select(p => p >= 500 && p < 1000 ? 0f : 1f).ToArray();   // no wire on the top straight
            GameObject g = new GameObject("DummyTrainGenerator_v2");
            g.SetActive(false);
            DummyTrainGenerator_v2 gen = g.AddComponent<DummyTrainGenerator_v2>();
            gen.trains = new[]
            {
                new DummyTrainGenerator_v2.TrainToGen { obj = AiPrefab("E", true), quantity = 1 },
                new DummyTrainGenerator_v2.TrainToGen { obj = AiPrefab("D", false), quantity = 1, station_type_override = 3 },
            };
            gen.not_electric_on_electric_path = 0;
            gen.points_in_main_line = Scenes.LoopN;
            g.SetActive(true);
        });
        SceneManager.LoadScene(Scenes.FreePlay);
        PlayerLoop.Run(2f);

        DummyTrain e = GameObject.Find("E(Clone)_1").GetComponent<DummyTrain>();
        DummyTrain d = GameObject.Find("D(Clone)_2").GetComponent<DummyTrain>();
        Assert.True(PathAnalizer.PA.electricity[e.start_cur] > 0.5f);
        Assert.True(PathAnalizer.PA.electricity[d.start_cur] < 0.5f);
        Assert.Equal(3, d.station_type_to_use);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void In_free_hunt_with_crane_mode_an_ai_train_left_without_power_becomes_a_free_train()
    {
        Game.Fresh();
        SceneManager.Register(Scenes.Menu, Scenes.BuildMenu);
        SceneManager.Register(Scenes.FreePlay, () =>
        {
            Scenes.BuildLevel();
            PathAnalizer pa = GameObject.Find("path").GetComponent<PathAnalizer>();
            pa.electricity = Enumerable.Range(0, pa.points.Length).Select(p => p >= 700 && p < 1000 ? 0f : 1f).ToArray();   // the AI train stands on a dead section
        });
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        for (int i = 0; i < 2 && GameObject.Find("Text_Task").GetComponent<Text>().text != "free_hunt"; i++)
            GameObject.Find("Button_Next_Task").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(1f);
        Assert.True(controls.CTRL.free_hunt_mode);
        Game.Click(GameObject.Find("Image_PAUSE"));
        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        Game.Click(GameObject.Find("Image_PAUSE"));

        DummyTrain ai = Ai();
        Assert.True(Game.RunUntil(() => !ai.enabled, 120f));
        Assert.Contains(controls.CTRL.freetrainpool, f => f.enabled && f.wagon[0] == ai.wagon[0]);
        Assert.Contains("Train 1 stopped: no power [show]", MessageRows());
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void In_realistic_mode_ai_trains_slow_down_in_the_zone_around_a_wreck()
    {
        Game.Fresh();
        PlayerPrefs.SetInt("Realistic_Mode", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.FreePlay);
        PlayerLoop.Run(10f);
        DummyTrain ai = Ai();
        Assert.False(ai.near_collision_status);

        // the zone is 1500 m square around the wreck at the cargo siding; the AI train runs into it
        Derail(GameObject.Find("FreeTrain_1_wagon_1"));
        Assert.True(Game.RunUntil(() => ai.near_collision_status, 90f));
        Assert.Equal(24f, ai.speed_max_cur);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_crane_recovered_ai_train_left_at_a_cargo_track_is_repaired_for_points()
    {
        Game.FreePlay("train_diesel");
        DummyTrain ai = Ai();
        Game.Click(GameObject.Find("Image_PAUSE"));
        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        Game.Click(GameObject.Find("Image_PAUSE"));
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));
        Derail(GameObject.Find("D_ai_1_loco"));
        Game.Press("Reverse");
        Game.Click(GameObject.Find("Image_CRANE"));
        Assert.True(Game.RunUntil(() => controls.CTRL.train.repair_mode > 0.999f, 10f));
        Game.Click(GameObject.Find("D_ai_1_loco"));
        Assert.True(Game.RunUntil(() => !ai.enabled && !ai.wagon_tc[0].collided, 60f));
        MainTrain train = controls.CTRL.train;

        // crane stowed, coupled, hauled into the short cargo track at the head of the siding, left there
        Game.Click(GameObject.Find("Image_CRANE"));
        Assert.True(Game.RunUntil(() => train.repair_mode < 0.001f, 10f));
        Game.Press("Couple");
        Assert.True(train.connect_status);
        Game.Press("Reverse");
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.cur_switch == Scenes.SwitchPoint, 2f));
        if (PathAnalizer.PA.switch_info[0] != 1) Game.Press("SwitchTrack");      // to the siding
        Transform coupler = GameObject.Find("D_ai_1_coach_2").transform;
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", train.speed < 5 ? 1 : 0);
            return coupler.position.z < -1 && coupler.position.x > 630;
        }, 120f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => train.speed == 0, 10f));
        Input.SetAxis("Vertical", 0);
        float score = controls.CTRL.score;
        Game.Press("Decouple");
        Assert.True(Game.RunUntil(() => train.Real_wagon_count == 2, 10f));
        Assert.True(Game.RunUntil(() => controls.CTRL.score - score > 99.5f, 20f));   // the depot repair
        Assert.Equal(100, Mathf.RoundToInt(controls.CTRL.score - score));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The player's level spread out (every track point's x and z doubled), with the player's train
    // moved to the far end of the depot track, out of the AI train's way (its locomotive removed).
    static void SpreadLevel(bool aiBreakdowns)
    {
        LoadLevel(() =>
        {
            PathAnalizer pa = GameObject.Find("path").GetComponent<PathAnalizer>();
            for (int i = 0; i < pa.points.Length; i++) pa.points[i] = new Vector3(pa.points[i].x * 2, pa.points[i].y, pa.points[i].z * 2);
            UnityEngine.Object.DestroyImmediate(GameObject.Find("M_loco_2"));
            GameObject.Find("train").GetComponent<MainTrain>().start_cur = Scenes.Depot + 40;
            GameObject.Find("Interface Camera").GetComponent<controls>().AI_trains_breakdown = aiBreakdowns;   // the level's setting
        });
        UnityEngine.Random.InitState(1);
    }

    // How many of the next frames moved the AI train's locomotive.
    static int MovingFrames(DummyTrain ai, int frames)
    {
        int moves = 0;
        for (int f = 0; f < frames; f++)
        {
            Vector3 before = ai.wagon[0].position;
            PlayerLoop.Frame(0.02f);
            if (ai.wagon[0].position != before) moves++;
        }
        return moves;
    }

    [Fact]
    public void A_far_ai_train_moves_once_a_second_unseen_and_shows_again_when_it_comes_round()
    {
        SpreadLevel(false);
        DummyTrain ai = Ai();
        GameObject model = ai.wagon[1].transform.Find("parent").gameObject;
        Assert.True(Game.RunUntil(() => !ai.near_main_status, 30f));
        PlayerLoop.Run(2f);
        Assert.True(Vector3.Distance(ai.wagon[0].position, controls.CTRL.train.wagon[0].position) > 1200);
        Assert.False(model.activeSelf);
        Assert.InRange(MovingFrames(ai, 150), 2, 3);       // one step a second

        Assert.True(Game.RunUntil(() => ai.near_main_status, 60f));
        Assert.True(model.activeSelf);
        Assert.Equal(50, MovingFrames(ai, 50));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void With_ai_breakdowns_on_a_far_ai_train_breaks_down_after_ten_minutes_and_is_reported()
    {
        SpreadLevel(true);
        DummyTrain ai = Ai();
        Assert.False(Game.RunUntil(() => !ai.enabled, 600f));
        Assert.True(Game.RunUntil(() => !ai.enabled, 300f));   // stopped and left on the line as a free train
        Assert.Equal(0, ai.speed);
        Assert.True(Vector3.Distance(ai.wagon[0].position, controls.CTRL.train.wagon[0].position) > 1200);
        Assert.Contains(controls.CTRL.freetrainpool, f => f.enabled && f.wagon[0] == ai.wagon[0]);
        Ukazatel_repair marker = ai.wagon[0].GetComponentInChildren<Ukazatel_repair>();
        Assert.True(marker && marker.gameObject.activeInHierarchy);
        Assert.Contains("Train 1 has broken down [show]", MessageRows());
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
