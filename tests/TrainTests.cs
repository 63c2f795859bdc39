/*
 * These tests drive the train game through simulated input and stepped play time, then check scene
 * objects by name: locomotive position, the speed display, doors, horn audio, coupling, fuel, save
 * and load, and taking over another locomotive. Most tests load a scene and let it settle for a
 * second before acting. The "Vertical" axis serves as the control, with +1 to throttle and -1 to
 * brake. Every test ends by asserting that PlayerLoop recorded no exceptions. DriveUpTo is shared
 * by the coupling, fuel, save and takeover tests to bring the train to rest at a standing cut.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TrainTests
{
    /// <summary>
    /// Read through controls.CTRL on every access, so after the takeover in the last test it
    /// returns the newly controlled train; that test keeps `old` to reach the previous one.
    /// </summary>
    static MainTrain Train { get { return controls.CTRL.train; } }
    /// <summary>
    /// Looked up by name on each read, so it always means the "train_loco" object, even after
    /// control passes to another locomotive.
    /// </summary>
    static Transform Loco { get { return GameObject.Find("train_loco").transform; } }
    /// <summary>
    /// A stopped train shows "000", as the first test asserts in both directions.
    /// </summary>
    static string SpeedText { get { return GameObject.Find("Text_SPEED").GetComponent<Text>().text; } }

    // A short left click on the object where the main camera shows it.
    static void Click(GameObject go) { Game.Click(go, GameObject.Find("Main Camera").GetComponent<Camera>()); }

    [Fact]
    public void Throttle_moves_the_train_along_the_track_and_the_brake_stops_it()
    {
        Game.Load(Scenes.Mission);
        // Lets the scene settle so the start position is taken from a resting train.
        PlayerLoop.Run(1f);
        Vector3 start = Loco.position;

        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(5f);
        // Forward travel runs toward +x here; the reverse test checks the opposite, -x.
        Assert.True(Loco.position.x > start.x + 1);
        Assert.NotEqual("000", SpeedText);

        Input.SetAxis("Vertical", -1);
        // Braking has to bring speed to exactly zero within 60 seconds of play, or RunUntil yields
        // false and the test fails.
        Assert.True(Game.RunUntil(() => Train.speed == 0, 60f));
        // One extra second passes before sampling, so any last settling is not counted; the
        // following two seconds must then leave the position exactly equal.
        PlayerLoop.Run(1f);
        Vector3 stopped = Loco.position;
        PlayerLoop.Run(2f);
        Assert.Equal(stopped, Loco.position);
        Assert.Equal("000", SpeedText);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Under_the_stretch_without_catenary_the_electric_train_has_no_power_and_says_so()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);
        Game.Press("Reverse");                       // backwards onto the long line, to its yard ladder
        // SwitchTrack is pressed only once the path analyser reports the junction as the current
        // switch, with at most 2 seconds allowed.
        Assert.True(Game.RunUntil(() => PathAnalizer.PA.cur_switch == Scenes.Junction, 2f));
        Game.Press("SwitchTrack");
        Text screen = GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>();
        Assert.True(Game.RunUntil(() =>
        {
            // The predicate runs on every poll, so it also acts as a speed keeper: full throttle
            // below 30, coasting at or above it.
            Input.SetAxis("Vertical", Train.speed < 30 ? 1 : 0);
            return screen.text == LocalDictionary.dictionary["message_noelectricity"];
        }, 120f));
        // Both the track electricity at the train's current segment and the power multiplier have
        // to fall below 0.5.
        Assert.True(PathAnalizer.PA.electricity[Train.cur] < 0.5f);
        Assert.True(Train.power_mult < 0.5f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Reverse_runs_the_train_the_other_way()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);
        Vector3 start = GameObject.Find("train_coach_2").transform.position;

        Game.Press("Reverse");
        // The reversed flag must be set at once by the press, before any frame is run.
        Assert.True(Train.reversed);
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(5f);
        // Under throttle the coach moves toward -x, the reverse of the direction checked in the
        // first test.
        Assert.True(GameObject.Find("train_coach_2").transform.position.x < start.x - 1);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Doors_open_only_at_standstill()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);
        Transform door = GameObject.Find("train_coach_1/parent/doors/dver001").transform;
        // Baseline local position of one door leaf, used to tell whether the doors moved.
        Vector3 closed = door.localPosition;

        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(2f);
        // The press comes after two seconds of throttle, so the train is moving; 1.5 seconds is
        // the same wait that the standstill case needs for the door to move.
        Game.Press("Opendoors");
        PlayerLoop.Run(1.5f);
        Assert.False(Train.doors_status);
        Assert.Equal(closed, door.localPosition);

        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => Train.speed == 0, 60f));
        // The axis is zeroed before pressing, so the train is at rest with no input held.
        Input.SetAxis("Vertical", 0);
        Game.Press("Opendoors");
        PlayerLoop.Run(1.5f);
        Assert.True(Train.doors_status);
        Assert.NotEqual(closed, door.localPosition);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_horn_button_plays_the_horn_of_the_train()
    {
        Game.Load(Scenes.Mission);
        PlayerLoop.Run(1f);

        Input.SetButton("Horn", true);
        PlayerLoop.Run(0.5f);
        // The first AudioSource under the locomotive is taken to be the horn.
        AudioSource horn = Loco.GetComponentInChildren<AudioSource>();
        Assert.NotNull(horn);
        Assert.True(horn.isPlaying);
        // Train.tifon indexes AudioManager.sounds, and the chosen entry's name must begin with
        // "tifon".
        Assert.StartsWith("tifon", GameObject.Find("AudioManager").GetComponent<AudioManager>().sounds[Train.tifon].name);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // Drives up to the end of the standing cut and stops there: fast while far, then creeping.
    internal static void DriveUpTo(FreeTrain cut)
    {
        // Steps of 0.1 second, capped at 200 seconds of play; if the gap never drops below 1.5 the
        // loop ends and the train brakes anyway, with no assertion here.
        for (float t = 0; t < 200; t += 0.1f)
        {
            float gap = Vector3.Distance(Train.pos, cut.pos_for_reverse);
            if (gap < 1.5f) break;
            // Bang-bang control toward a target speed: with a gap of 100 and a speed of 10 the
            // throttle goes to +1, and with a gap of 20 and a speed of 3 the brake goes to -1.
            float target = gap > 40 ? 15 : 1.5f;
            Input.SetAxis("Vertical", Train.speed < target ? 1 : -1);
            PlayerLoop.Run(0.1f);
        }
        Input.SetAxis("Vertical", -1);
        // The RunUntil result is ignored; callers check the outcome by their own assertions.
        Game.RunUntil(() => Train.speed == 0, 20f);
        Input.SetAxis("Vertical", 0);
        // One frame with zero input, so the resting state holds before the caller presses a
        // button.
        PlayerLoop.Frame(0.02f);
    }

    [Fact]
    public void Coupling_takes_the_standing_wagons_along_and_uncoupling_leaves_them_as_a_free_train()
    {
        Game.Load(Scenes.FreePlay);
        PlayerLoop.Run(1f);
        FreeTrain cut = GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>();
        Game.Press("SwitchTrack");
        DriveUpTo(cut);
        Game.Press("Couple");
        // The count drops from 5 to 3 on uncoupling, so the cut adds two to Real_wagon_count.
        Assert.Equal(5, Train.Real_wagon_count);
        // The cut's FreeTrain is disabled while its wagons run with the main train and enabled
        // again after uncoupling.
        Assert.False(cut.enabled);
        Assert.NotNull(GameObject.Find("disconnect_indicator"));
        Transform wagon = GameObject.Find("FreeTrain_1_wagon_1").transform;

        // pulled out backwards, the wagons keep their place behind the locomotive
        Game.Press("Reverse");
        // The wagon must travel more than 10 units while its distance to the locomotive changes by
        // less than 1.
        float gap = Vector3.Distance(wagon.position, Loco.position);
        Vector3 was = wagon.position;
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => Train.speed == 0, 20f));
        Input.SetAxis("Vertical", 0);
        Assert.True(Vector3.Distance(was, wagon.position) > 10);
        Assert.True(Mathf.Abs(gap - Vector3.Distance(wagon.position, Loco.position)) < 1);

        // the coupler behind the locomotive: a click on it, then uncouple
        Click(GameObject.Find("train_loco"));
        Game.Press("Decouple");
        PlayerLoop.Run(1f);
        Assert.Equal(3, Train.Real_wagon_count);
        Assert.True(cut.enabled);
        Assert.Null(GameObject.Find("disconnect_indicator"));
        // The wagon left behind points back, through ftcur, to the same FreeTrain.
        Assert.Equal(cut, wagon.GetComponent<TrainCollisionMain>().ftcur);
        Vector3 left = wagon.position;
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        // The wagon must not move at all while the locomotive pulls more than 10 units beyond the
        // former gap.
        Assert.Equal(left, wagon.position);
        Assert.True(Vector3.Distance(Loco.position, left) > gap + 10);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // The doorless diesel gets the passenger task's diesel targets: the cut to couple and take to station 2.
    [Theory]
    [InlineData("train", new[] { 0, 0, 0 })]
    [InlineData("train_diesel", new[] { 2, 1 })]
    public void Free_play_starts_on_the_chosen_train_with_its_targets_and_the_other_leaves_the_level(string chosen, int[] targets)
    {
        Game.FreePlay(chosen, "passenger");
        PlayerLoop.Run(1f);
        Assert.Equal(targets, controls.CTRL.targets.Select(t => t.type).ToArray());
        // Index 0 is the electric train and index 1 the diesel, as the two asserts below show; 1 -
        // power picks the other entry.
        int power = System.Array.IndexOf(Scenes.FreePlayTrains, chosen);
        // The controlled train is always named "train"; only its locomotive object carries the
        // chosen prefix.
        Assert.Equal("train", Train.name);
        Assert.NotNull(GameObject.Find(chosen + "_loco"));
        Assert.Null(GameObject.Find(Scenes.FreePlayTrains[1 - power] + "_loco"));
        Assert.Equal(power == 0, Train.is_electric);
        Assert.Equal(power == 1, GameObject.Find("FUEL_PARENT") != null);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_diesel_burns_fuel_warns_when_low_and_refuels_standing_at_the_cargo_station()
    {
        Game.FreePlay("train_diesel");
        PlayerLoop.Run(1f);
        Slider fuel = GameObject.Find("Slider_FUEL").GetComponent<Slider>();
        Assert.Equal(1f, fuel.value);
        // The slider reads 1 with full fuel, so setting fuel to 0.15 of fuel_start and then
        // driving must leave the slider below 0.15.
        Train.fuel = 0.15f * Train.fuel_start;
        Text screen = GameObject.Find("Text_SCREEN_MESSAGE").GetComponent<Text>();
        Assert.True(Game.RunUntil(() => screen.text == LocalDictionary.dictionary["message_lowfuel"], 30f));

        Game.Press("SwitchTrack");
        DriveUpTo(GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        PlayerLoop.Run(1f);
        float burnt = fuel.value;
        Assert.True(burnt < 0.15f);
        // Standing at the cut places the train at station type 3, and six more seconds there must
        // raise the fuel.
        Assert.Equal(3, Train.station_type_cur);
        PlayerLoop.Run(6f);
        Assert.True(fuel.value > burnt);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_train_the_free_wagons_and_the_cars_come_back_from_a_save_as_they_were()
    {
        Game.Fresh();
        // Seeds Unity's random generator, so random use during setup repeats from run to run.
        Random.InitState(5);
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(0.5f);

        // couple the cut, leave its first wagon behind and back away
        Game.Press("SwitchTrack");
        DriveUpTo(GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        Game.Press("Couple");
        // With wagon_2 clicked, uncoupling keeps wagon_2 on the train and leaves wagon_1 behind,
        // as the collision types and the count of 4 later show.
        Click(GameObject.Find("FreeTrain_1_wagon_2"));
        Game.Press("Decouple");
        PlayerLoop.Run(0.5f);
        Game.Press("Reverse");
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => Train.speed == 0, 20f));
        Input.SetAxis("Vertical", 0);
        // Game paused while positions are recorded and saved, and resumed after the save.
        Game.Press("Pause");

        TrainCollisionMain left = GameObject.Find("FreeTrain_1_wagon_1").GetComponent<TrainCollisionMain>();
        TrainCollisionMain taken = GameObject.Find("FreeTrain_1_wagon_2").GetComponent<TrainCollisionMain>();
        // Collision type 1 marks a wagon of a free train, and 0 marks a wagon of the controlled
        // train.
        Assert.Equal(1, left.collision_type);
        Assert.Equal(0, taken.collision_type);
        string[] names = { "train_loco", "train_coach_2", "FreeTrain_1_wagon_1", "FreeTrain_1_wagon_2", "car_1" };
        Vector3[] was = new Vector3[names.Length];
        for (int i = 0; i < names.Length; i++) was[i] = GameObject.Find(names[i]).transform.position;
        string holder = left.ftcur.name;
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("yard");
        Game.Press("Pause");

        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Load").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        // Opens the first file entry listed in the load panel.
        GameObject.Find("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(0.1f);

        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        // Each object must come back within 1 unit of its saved place; the object name serves as
        // the failure message.
        for (int i = 0; i < names.Length; i++)
            Assert.True(Vector3.Distance(was[i], GameObject.Find(names[i]).transform.position) < 1f, names[i]);
        left = GameObject.Find("FreeTrain_1_wagon_1").GetComponent<TrainCollisionMain>();
        taken = GameObject.Find("FreeTrain_1_wagon_2").GetComponent<TrainCollisionMain>();
        Assert.Equal(4, Train.Real_wagon_count);
        Assert.Equal(Train, taken.mtcur);
        Assert.Equal(0, taken.collision_type);
        Assert.Equal(holder, left.ftcur.name);
        Assert.True(left.ftcur.enabled);
        Assert.Equal(1, left.collision_type);

        // it drives on the way it went, away from the wagon left behind
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        // After loading, the locomotive must end more than 1 unit farther from the left wagon than
        // before, so it drove on away from it.
        Assert.True(Vector3.Distance(Loco.position, was[2]) > Vector3.Distance(was[0], was[2]) + 1);
        // The wagon left behind stays within 0.01 of its position before the save.
        Assert.True(Vector3.Distance(was[2], left.transform.position) < 0.01f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void A_click_on_a_standing_locomotive_hands_the_keys_to_it_and_leaves_the_old_train_standing()
    {
        Game.Load(Scenes.Menu);
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(0.5f);
        Game.Press("SwitchTrack");
        DriveUpTo(GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        PlayerLoop.Run(3f);
        MainTrain old = Train;
        Transform loco2 = GameObject.Find("M_loco_2_loco").transform;
        Camera cam = Camera.main;
        // Dot product of the camera's forward direction and the direction to loco2; 0.999 means
        // within about 2.6 degrees.
        float Aim() { return Vector3.Dot(cam.transform.forward, (loco2.position - cam.transform.position).normalized); }

        Click(loco2.gameObject);
        Assert.Equal("M_loco_2", Train.name);
        Assert.False(old.enabled);
        // The old train is not disabled as a whole: its freetrainMirror is enabled, so it stays on
        // the track as a free train.
        Assert.True(old.freetrainMirror.enabled);
        GameObject marker = GameObject.Find("locomotive_indicator");
        Assert.NotNull(marker);
        PlayerLoop.Frame(0.02f);
        // After one frame the marker sits exactly on the clicked locomotive.
        Assert.Equal(loco2.position, marker.transform.position);

        // the camera glides over to the clicked locomotive
        Vector3 from = cam.transform.position;
        PlayerLoop.Run(0.2f);
        float part = Vector3.Distance(from, cam.transform.position);
        PlayerLoop.Run(4f);
        Assert.True(Aim() > 0.999f);
        // After 0.2 seconds the camera has moved at least 1 unit but at most 30% of its whole
        // path, so it glides rather than jumps.
        Assert.InRange(part, 1f, 0.3f * Vector3.Distance(from, cam.transform.position));

        Vector3 was = loco2.position, left = Loco.position;
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        Assert.NotEqual("000", SpeedText);
        Input.SetAxis("Vertical", -1);
        Assert.True(Game.RunUntil(() => Train.speed == 0, 20f));
        Input.SetAxis("Vertical", 0);
        Assert.True(Vector3.Distance(was, loco2.position) > 1);
        // The old locomotive must stay exactly where it stood while the new one drives.
        Assert.Equal(left, Loco.position);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
