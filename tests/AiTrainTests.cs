using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class AiTrainTests
{
    /// <summary>
    /// Looked up by object name on each call, so it is only meaningful once the mission scene has
    /// been loaded.
    /// </summary>
    static DummyTrain Ai() { return GameObject.Find("D_ai_1").GetComponent<DummyTrain>(); }

    // Free play on the diesel in crane mode, with its first generated AI train (the passenger one,
    // born on the long line 100 m from the junction) crashed there at once, some 250 m behind the
    // player's train.
    static DummyTrain CraneGameWithWreck()
    {
        Game.FreePlay("train_diesel");
        DummyTrain ai = GameObject.Find("D_passenger(Clone)_1").GetComponent<DummyTrain>();
        // Crane mode is switched from the pause menu: pause, pick crane mode, unpause; the assert
        // then checks that the flag took.
        Game.Click(GameObject.Find("Image_PAUSE"));
        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        Game.Click(GameObject.Find("Image_PAUSE"));
        Assert.True(controls.CTRL.crane_mode);
        // Derailing the first wagon at once, before any frame runs, leaves the wreck where the
        // train was born.
        Derail(ai.wagon[0].gameObject);
        return ai;
    }

    // The player looks back at the wreck and backs up to within 130 m of it.
    static void BackUpTo(DummyTrain ai)
    {
        MainTrain train = controls.CTRL.train;
        Game.Press("Reverse");
        // The throttle is pulsed to hold speed near 10: full forward below 10, coasting above. The
        // wait ends when the AI's third wagon and the player's second wagon are under 130 apart,
        // and it fails after 60 s of game time.
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", train.speed < 10 ? 1 : 0);
            return Vector3.Distance(ai.wagon[2].position, train.wagon[1].position) < 130;
        }, 60f));
        // Full brake until standstill, then the axis is released so later steps start from
        // neutral.
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => train.speed == 0, 10f));
        Input.SetAxis("Vertical", 0);
    }

    static DummyTrain[] Generated()
    {
        // Generated trains are those with a non-empty sourceName. Ordering by train_id makes index
        // 0 the first one made, which the later assertions rely on.
        return UnityEngine.Object.FindObjectsOfType<DummyTrain>().Where(d => d.sourceName != "").OrderBy(d => d.train_id).ToArray();
    }

    [Fact]
    public void The_generator_places_its_ai_trains_on_the_line_and_round_the_ring_and_a_save_brings_them_back()
    {
        Game.FreePlay("train", "passenger");      // every AI train of the level, on the menu's default difficulty
        // Five seconds lets the generated trains get moving before the speed check below.
        PlayerLoop.Run(5f);
        DummyTrain[] made = Generated();
        Assert.Equal(new[] { "D_passenger(Clone)_1", "D_cargo(Clone)_2", "D_diesel(Clone)_3" }, made.Select(d => d.name));
        // InRange bounds are inclusive, so the first train must start before Scenes.Ring, and the
        // others within the RingN points from Scenes.Ring.
        Assert.InRange(made[0].start_cur, Scenes.Line, Scenes.Ring - 1);     // the first on the long line
        Assert.All(made.Skip(1), d => Assert.InRange(d.start_cur, Scenes.Ring, Scenes.Ring + Scenes.RingN - 1));
        Assert.Contains(made, d => d.speed > 1);

        // Saves under the name ai, then returns through the menu's Free Play, Load and the first
        // listed file's action button, as a player would.
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("ai");
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Run(1f);
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Load");
        Game.PressUi("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action");
        PlayerLoop.Run(3f);

        DummyTrain[] back = Generated();
        // Both lists are in train_id order, so the reload must restore each train's id as well as
        // its name and start point.
        Assert.Equal(made.Select(d => d.name), back.Select(d => d.name));
        Assert.Equal(made.Select(d => d.start_cur), back.Select(d => d.start_cur));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_generated_cargo_trains_stop_at_the_cargo_station_and_the_diesel_one_smokes()
    {
        Game.FreePlay("train", "passenger");
        ParticleSystem smoke = GameObject.Find("D_diesel(Clone)_3").GetComponentInChildren<ParticleSystem>();
        DummyTrain cargo = GameObject.Find("D_cargo(Clone)_2").GetComponent<DummyTrain>();
        Assert.True(Game.RunUntil(() => smoke.isPlaying, 2f));
        // The cargo train gets up to 300 s to start loading. Its stop must then lie within 60
        // points past Scenes.RingCargo, at a speed under 0.01.
        Assert.True(Game.RunUntil(() => cargo.station_loading, 300f));
        Assert.InRange(cargo.cur, Scenes.RingCargo, Scenes.RingCargo + 60);
        Assert.True(cargo.speed < 0.01f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_stops_at_a_free_station_and_opens_its_doors()
    {
        Game.Load(Scenes.Mission);
        DummyTrain ai = Ai();
        Transform door = GameObject.Find("D_ai_1_coach_1/parent/doors/dver003").transform;
        // The closed local position is captured before anything moves. It must differ while
        // loading and be exactly restored once the train pulls away.
        Vector3 shut = door.localPosition;
        Input.SetAxis("Vertical", 1);          // the player leaves station 1
        PlayerLoop.Run(10f);
        Input.SetAxis("Vertical", 0);

        // Loading and standing still together. The following 2 s give the doors time to open
        // before the position is compared.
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
        Game.Load(Scenes.Mission);
        DummyTrain ai = Ai();
        // Point 49 is where the AI train halts behind the player's train; this test and the
        // two-minute one both wait for it there.
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));

        Game.Press("Reverse");                       // the player's front now faces the AI train
        PlayerLoop.Run(1f);
        // The horn sounds only after Reverse and a one-second wait. The AI then has 15 s to
        // reverse and leave point 49.
        Game.Press("Horn");
        PlayerLoop.Run(15f);
        Assert.True(ai.reversed && ai.cur != 49, "cur " + ai.cur);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_brakes_for_a_wagon_before_its_front_trigger()
    {
        Game.Fresh();
        // The mission is loaded step by step so that Realistic_Mode is already in PlayerPrefs when
        // the scene builds.
        PlayerPrefs.SetInt("Realistic_Mode", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Mission);
        DummyTrain ai = Ai();
        PlayerLoop.Run(6f);
        // Above 20 after six seconds, so the stop that follows is real braking from speed.
        Assert.True(ai.speed > 20);
        // one of the level's free wagons left on the curve ahead, in a block no one holds
        Vector3 ahead = PathAnalizer.PA.points[ai.cur + 40];
        // The wagon is moved to the path point 40 ahead of the AI's current point. The AI must
        // stop within 20 s with its locomotive less than 30 from it.
        GameObject.Find("FreeTrain_1_wagon_1").transform.position = ahead;

        Assert.True(Game.RunUntil(() => ai.speed == 0, 20f));
        Assert.True(Vector3.Distance(ai.wagon[0].position, ahead) < 30, "stopped at " + ai.wagon[0].position);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The derailment entry point: the stand-in sends no OnCollision messages, so a hard side hit is
    // handed to the wagon as the engine would.
    static void Derail(GameObject wagon)
    {
        // ContactPoint is a struct, so it is boxed first; setting the property through reflection
        // changes the box, which would be lost on an unboxed copy.
        object contact = new ContactPoint();
        typeof(ContactPoint).GetProperty("normal").SetValue(contact, Vector3.right);
        // Casting the box back yields the struct with its normal set.
        Collision hit = new Collision { impulse = new Vector3(2000, 0, 0), contacts = new[] { (ContactPoint)contact } };
        // OnCollisionEnter is not public, so it is found with NonPublic instance binding flags and
        // invoked on the wagon's TrainCollisionMain.
        typeof(TrainCollisionMain).GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(wagon.GetComponent<TrainCollisionMain>(), new object[] { hit });
    }

    // Opens the messages panel, reads the rows (text, and whether the row offers its action), closes it.
    static string[] MessageRows()
    {
        // The same image is clicked before and after reading, opening the panel and then closing
        // it again.
        Game.Click(GameObject.Find("Image_MESSAGES"));
        // Rows are the Text_Name texts whose parent's name starts with Message. " [show]" is
        // appended when the row's Button_Action is active, giving for example "Train 1 has crashed
        // [show]".
        string[] rows = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.name == "Text_Name" && t.transform.parent.name.StartsWith("Message"))
            .Select(t => t.text + (t.transform.parent.Find("Button_Action").gameObject.activeSelf ? " [show]" : "")).ToArray();
        Game.Click(GameObject.Find("Image_MESSAGES"));
        return rows;
    }

    [Fact]
    public void A_crashed_ai_train_is_reported_and_hidden_and_frees_its_track()
    {
        Game.Load(Scenes.Mission);
        DummyTrain ai = Ai();
        PlayerLoop.Run(4f);
        Derail(GameObject.Find("D_ai_1_loco"));
        Assert.True(Game.RunUntil(() => GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>().text == "Train 1 has crashed", 10f));
        Assert.True(ai.train_collided);
        Image lamp = GameObject.Find("Image_MESSAGES_lamp").GetComponent<Image>();
        Assert.Equal(1f, lamp.color.a);                // lit until the list is opened
        Assert.Contains("Train 1 has crashed", MessageRows());
        // Opening the list in MessageRows turns the lamp's alpha from 1 to 0.
        Assert.Equal(0f, lamp.color.a);

        // Up to 40 s for the wreck to be hidden. Afterwards Find no longer yields a live
        // locomotive, and block 1 is gone from PA.blocks.
        Assert.True(Game.RunUntil(() => ai.train_hidden, 40f));
        Assert.False(GameObject.Find("D_ai_1_loco"));
        Assert.DoesNotContain(1, PathAnalizer.PA.blocks);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void In_crane_mode_a_click_on_the_crashed_wagon_recovers_it()
    {
        DummyTrain ai = CraneGameWithWreck();
        Assert.Contains("Train 1 has crashed [show]", MessageRows());
        // its row can be deleted
        Game.Click(GameObject.Find("Image_MESSAGES"));
        // The row is found again by its text, because MessageRows closed the panel; Delete is
        // fired straight through its onClick event.
        Transform row = UnityEngine.Object.FindObjectsOfType<Text>().First(t => t.name == "Text_Name" && t.text == "Train 1 has crashed").transform.parent;
        row.Find("Button_Delete").GetComponent<Button>().onClick.Invoke();
        Assert.False(row.gameObject.activeSelf);
        Game.Click(GameObject.Find("Image_MESSAGES"));

        BackUpTo(ai);
        Game.Click(GameObject.Find("Image_CRANE"));
        // repair_mode climbs toward 1 as the crane deploys, and anything above 0.999 counts as
        // ready.
        Assert.True(Game.RunUntil(() => controls.CTRL.train.repair_mode > 0.999f, 10f));
        Game.Click(ai.wagon[0].gameObject);
        // Recovery is done when the AI script is off and the first wagon's collided flag is
        // cleared; block 1 must then be freed within 15 s.
        Assert.True(Game.RunUntil(() => !ai.enabled && !ai.wagon_tc[0].collided, 60f));
        Assert.True(Game.RunUntil(() => !PathAnalizer.PA.blocks.Contains(1), 15f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void An_ai_train_held_behind_the_player_for_two_minutes_turns_back()
    {
        Game.Load(Scenes.Mission);
        DummyTrain ai = Ai();
        Assert.True(Game.RunUntil(() => ai.cur == 49 && ai.speed == 0, 40f));
        // Assert.False on RunUntil means the 100 s wait timed out without a reversal. The turn
        // must therefore come between 100 and 140 s after the halt.
        Assert.False(Game.RunUntil(() => ai.reversed, 100f));   // the player's block is a real claim
        Assert.True(Game.RunUntil(() => ai.reversed && ai.speed > 1, 40f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_hazard_on_a_switch_of_the_yard_ladder_shocks_the_players_train()
    {
        Game.FreePlay("train", "passenger");
        Transform hazard = GameObject.Find("ElectricShock(Clone)0").transform;
        // The hazard must sit exactly on one of the ten ladder switch points, m = 0..9.
        Assert.Contains(Enumerable.Range(0, 10), m => hazard.position == PathAnalizer.PA.points[Scenes.LadderSwitch(m)]);

        // backwards onto the long line and slowly over the hazard, a wagon every 8 s (it shows or
        // hides every 7 s, hidden about one time in five); back over it while it was hidden each time
        MainTrain train = controls.CTRL.train;
        Slider bar = GameObject.Find("Slider_Speed_Shock_Time").GetComponent<Slider>();
        PlayerLoop.Run(1f);
        Game.Press("Reverse");
        // Reverse first, then wait until the junction is the current switch, so that SwitchTrack
        // sends the train onto the long line.
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.cur_switch == Scenes.Junction, 2f));
        Game.Press("SwitchTrack");
        bool reached = false;
        // Target speed is 40 while more than 40 from the hazard and not yet reached, otherwise 9.
        // For example, a gap of 100 gives 40, a gap of 30 gives 9, and after reaching it a gap of
        // 50 still gives 9. Throttle is full below the target, braking above target+2, and neutral
        // between. reached latches once the gap drops under 5. The pass ends on a shock (bar above
        // 0) or once the train is more than 70 past after reaching.
        Func<bool> passOver = () =>
        {
            float gap = Vector3.Distance(train.pos, hazard.position);
            reached |= gap < 5;
            float target = gap > 40 && !reached ? 40 : 9;
            Input.SetAxis("Vertical", train.speed < target ? 1 : train.speed > target + 2 ? -1 : 0);
            return bar.value > 0 || reached && gap > 70;
        };
        Assert.True(Game.RunUntil(passOver, 200f));
        // Up to three more passes while no shock has shown: stop, reverse, reset reached, cross
        // again.
        for (int back = 0; back < 3 && bar.value == 0; back++)
        {
            Input.SetAxis("Vertical", -1);
            Assert.True(Game.RunUntil(() => train.speed == 0, 10f));
            Game.Press("Reverse");
            reached = false;
            Assert.True(Game.RunUntil(passOver, 100f));
        }
        Assert.True(bar.value > 0);
        Assert.NotEqual(0, train.shock_type);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_wrecked_players_train_smokes_from_the_crash_pool()
    {
        Game.Fresh();
        PlayerPrefs.SetInt("Realistic_Mode", 1);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.FreePlay);
        // One 0.02 s frame lets the level start; Random is then seeded with 3 so the run repeats.
        PlayerLoop.Frame(0.02f);
        UnityEngine.Random.InitState(3);
        // a second crash pool and a second crash-zone manager leave the first ones in service
        Crash_FX pool = Crash_FX.FX;
        CrashCollidersManager zones = CrashCollidersManager.CCM;
        UnityEngine.Object.Instantiate(GameObject.Find("Crash_FX"));
        GameObject.Find("Interface Camera").AddComponent<CrashCollidersManager>();
        PlayerLoop.Frame(0.02f);
        // Assert.Same checks identity, so if a later instance took over FX or CCM the test fails
        // here.
        Assert.Same(pool, Crash_FX.FX);
        Assert.Same(zones, CrashCollidersManager.CCM);
        GameObject loco = GameObject.Find("train_loco");
        Derail(loco);
        PlayerLoop.Run(1f);

        Assert.True(controls.CTRL.train.train_collided);
        // Effects are gathered from the pool and the locomotive, but the test passes only if a
        // playing system is parented directly to the locomotive.
        ParticleSystem[] fx = GameObject.Find("Crash_FX").GetComponentsInChildren<ParticleSystem>().Concat(loco.GetComponentsInChildren<ParticleSystem>()).ToArray();
        Assert.Contains(fx, p => p.isPlaying && p.transform.parent == loco.transform);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void In_free_hunt_with_crane_mode_an_ai_train_left_without_power_becomes_a_free_train()
    {
        Game.Fresh();
        SceneManager.Register(Scenes.Menu, Scenes.BuildMenu);
        // The free-play build is wrapped so the path's electricity is set before the level runs.
        // For example, point 699 gives 1, points 700 and 999 give 0, and point 1000 gives 1.
        SceneManager.Register(Scenes.FreePlay, () =>
        {
            Scenes.BuildLevel();
            PathAnalizer pa = GameObject.Find("path").GetComponent<PathAnalizer>();
            pa.electricity = Enumerable.Range(0, pa.points.Length).Select(p => p >= 700 && p < 1000 ? 0f : 1f).ToArray();   // the AI train stands on a dead section
        });
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        // Next task is pressed at most twice until Text_Task reads free_hunt; the free_hunt_mode
        // assert confirms it was found.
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
        // The AI's first wagon must head an enabled entry of freetrainpool, so the stopped train
        // now counts as a free train.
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
        SceneManager.LoadScene(Scenes.Mission);
        PlayerLoop.Run(10f);
        DummyTrain ai = Ai();
        Assert.False(ai.near_collision_status);

        // the zone is 1500 m square around the wreck at the cargo siding; the AI train runs into it
        Derail(GameObject.Find("FreeTrain_1_wagon_1"));
        // Once the AI is inside the zone, its current top speed must be exactly 24.
        Assert.True(Game.RunUntil(() => ai.near_collision_status, 90f));
        Assert.Equal(24f, ai.speed_max_cur);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_crane_recovered_ai_train_left_at_a_cargo_track_is_repaired_for_points()
    {
        DummyTrain ai = CraneGameWithWreck();
        BackUpTo(ai);
        Game.Click(GameObject.Find("Image_CRANE"));
        Assert.True(Game.RunUntil(() => controls.CTRL.train.repair_mode > 0.999f, 10f));
        Game.Click(ai.wagon[0].gameObject);
        Assert.True(Game.RunUntil(() => !ai.enabled && !ai.wagon_tc[0].collided, 60f));
        MainTrain train = controls.CTRL.train;

        // crane stowed, coupled, hauled into the short cargo track at the head of the siding, left there
        Game.Click(GameObject.Find("Image_CRANE"));
        // The crane must be stowed (repair_mode under 0.001) before coupling; connect_status
        // confirms the couple immediately.
        Assert.True(Game.RunUntil(() => train.repair_mode < 0.001f, 10f));
        Game.Press("Couple");
        Assert.True(train.connect_status);
        Game.Press("Reverse");
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.cur_switch == Scenes.SwitchPoint, 2f));
        // A switch_info[0] of 1 at Scenes.SwitchPoint is taken as the siding being set; otherwise
        // SwitchTrack flips it.
        if (PathAnalizer.PA.switch_info[0] != 1) Game.Press("SwitchTrack");      // to the siding
        Transform coupler = ai.wagon[2].transform;
        // The AI's third wagon is tracked while speed is held under 5. The haul ends once that
        // wagon is at z below -1 and x above 630.
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", train.speed < 5 ? 1 : 0);
            return coupler.position.z < -1 && coupler.position.x > 630;
        }, 120f));
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => train.speed == 0, 10f));
        Input.SetAxis("Vertical", 0);
        // The score is read before uncoupling so that only later gains count. Once Decouple leaves
        // 2 real wagons, the gain must exceed 99.5 and round to exactly 100.
        float score = controls.CTRL.score;
        Game.Press("Decouple");
        Assert.True(Game.RunUntil(() => train.Real_wagon_count == 2, 10f));
        Assert.True(Game.RunUntil(() => controls.CTRL.score - score > 99.5f, 20f));   // the depot repair
        Assert.Equal(100, Mathf.RoundToInt(controls.CTRL.score - score));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // How many of the next frames moved the AI train's locomotive.
    static int MovingFrames(DummyTrain ai, int frames)
    {
        int moves = 0;
        // Each frame is 0.02 s, so 50 frames make one second of game time.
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
        Game.FreePlay("train", "passenger");
        DummyTrain ai = GameObject.Find("D_diesel(Clone)_3").GetComponent<DummyTrain>();
        GameObject model = ai.wagon[1].transform.Find("parent").gameObject;
        // Waits for the diesel to be far (near_main_status off), then 2 s more. By then it must be
        // over 2000 from the player's train, with its model hidden.
        Assert.True(Game.RunUntil(() => !ai.near_main_status, 120f));
        PlayerLoop.Run(2f);
        Assert.True(Vector3.Distance(ai.wagon[0].position, controls.CTRL.train.wagon[0].position) > 2000);
        Assert.False(model.activeSelf);
        // 150 frames are 3 s, so one step a second gives 2 or 3 moving frames depending on where
        // the step falls.
        Assert.InRange(MovingFrames(ai, 150), 2, 3);       // one step a second

        Assert.True(Game.RunUntil(() => ai.near_main_status && ai.speed > 1, 200f));
        Assert.True(model.activeSelf);
        // Near again, it moves on every one of 50 frames.
        Assert.Equal(50, MovingFrames(ai, 50));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void In_free_play_a_far_ai_train_breaks_down_after_ten_minutes_and_is_reported()
    {
        Game.FreePlay("train", "passenger");
        Assert.True(controls.CTRL.AI_trains_breakdown);
        DummyTrain[] ai = Generated();
        // No breakdown in the first 600 s and one within the next 300, so the first breakdown
        // falls between 10 and 15 minutes.
        Assert.False(Game.RunUntil(() => ai.Any(d => !d.enabled), 600f));
        Assert.True(Game.RunUntil(() => ai.Any(d => !d.enabled), 300f));   // stopped and left on the line as a free train
        DummyTrain broken = ai.First(d => !d.enabled);
        Assert.Equal(0, broken.speed);
        Assert.True(Vector3.Distance(broken.wagon[0].position, controls.CTRL.train.wagon[0].position) > 2000);
        Assert.Contains(controls.CTRL.freetrainpool, f => f.enabled && f.wagon[0] == broken.wagon[0]);
        Ukazatel_repair marker = broken.wagon[0].GetComponentInChildren<Ukazatel_repair>();
        // Assert.True on the marker uses the engine object's bool conversion, which is false when
        // no component was found.
        Assert.True(marker && marker.gameObject.activeInHierarchy);
        // The row text uses the broken train's id, for example "Train 3 has broken down [show]".
        Assert.Contains("Train " + broken.train_id + " has broken down [show]", MessageRows());
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The free-play level loaded straight, every AI train made, with a change to its generator and
    // path before they wake; false if the load does not end.
    static bool FreePlayWith(Action<DummyTrainGenerator_v2, PathAnalizer> change)
    {
        Game.Fresh();
        // Difficulty 2 is stored before the level is registered and loaded.
        PlayerPrefs.SetInt("Mission_Difficulty", 2);
        SceneManager.Register(Scenes.FreePlay, () =>
        {
            Scenes.BuildFreePlayLevel();
            // The change runs after BuildFreePlayLevel, on the generator and path objects just
            // built.
            change(GameObject.Find("DummyTrainGenerator_v2").GetComponent<DummyTrainGenerator_v2>(), GameObject.Find("path").GetComponent<PathAnalizer>());
        });
        // The load runs on a separate task with a 20 s limit, so a load that never ends returns
        // false instead of hanging the test.
        return System.Threading.Tasks.Task.Run(() => SceneManager.LoadScene(Scenes.FreePlay)).Wait(20000);
    }

    [Fact]
    public void A_born_range_train_after_a_black_listed_one_is_placed_at_its_own_point()
    {
        Assert.True(FreePlayWith((gen, pa) =>
        {
            // The range runs from Line+50 to Line+70. With id 1 black-listed, the first generated
            // train must take the slot at Line+56, not the first slot at Line+50.
            gen.bornRangeString = (Scenes.Line + 50) + ":" + (Scenes.Line + 70) + ":";
            gen.ids_black_list = new[] { 1 };
        }));
        Assert.Equal(Scenes.Line + 56, Generated().First().start_cur);     // the second of three slots 6 points apart
    }

    [Fact]
    public void With_born_ranges_electric_ai_trains_get_slots_though_points_near_the_path_start_are_not_electrified()
    {
        Assert.True(FreePlayWith((gen, pa) =>
        {
            // Within 450..1113, every point outside 700..999 loses power; all three trains must
            // still be generated.
            for (int p = 450; p < 1114; p++) if (p < 700 || p >= 1000) pa.electricity[p] = 0f;
        }));
        Assert.Equal(3, Generated().Length);
    }
}
