/*
 * Tests the track network: signals and block occupancy, switches, the turntable, the level
 * crossing and the saved track state. Positions are point indices along the paths held by
 * PathAnalizer. Each test compares a train's cur index with named points such as SwitchPoint or
 * LoopN, or asks get_next_point where a point leads in a given direction. Tests drive by setting
 * axes inside Game.RunUntil conditions and end by checking that no exception reached the loop.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TrackTests
{
    [Fact]
    public void An_AI_train_stops_at_a_red_signal_goes_on_when_the_block_is_free_and_takes_the_switch_set_for_it()
    {
        Random.InitState(4);
        Game.Load(Scenes.Mission);
        PathAnalizer pa = PathAnalizer.PA;
        DummyTrain ai = GameObject.Find("D_ai_1").GetComponent<DummyTrain>();
        MainTrain player = controls.CTRL.train;

        // The player's train stands in the block behind the signal the AI train comes to.
        Assert.True(Game.RunUntil(() => ai.speed == 0 && ai.cur < ai.next_block_semaphore && ai.cur > ai.next_block_semaphore - 10, 60));
        int signal = ai.next_block_semaphore;
        Assert.Equal(player.train_id, pa.checkoccupator(ai.next_block_point));
        PlayerLoop.Run(5);
        // Five more seconds change nothing while the block stays held.
        Assert.True(ai.cur < signal);

        Input.SetAxis("Vertical", 1);
        // Once the player drives away, the AI train passes the signal and is caught within 50
        // points past it.
        Assert.True(Game.RunUntil(() => ai.cur > signal && ai.cur < signal + 50, 30));
        Input.SetAxis("Vertical", 0);

        // At the switch it goes the way the switch is set.
        Assert.True(Game.RunUntil(() => ai.cur > Scenes.SwitchPoint - 5 && ai.cur <= Scenes.SwitchPoint, 200));
        // Direction 1 asks where the switch leads going forward; the AI train must be on the loop
        // exactly when the answer is LoopN.
        int way = pa.get_next_point(Scenes.SwitchPoint, 1);
        Assert.True(Game.RunUntil(() => ai.cur > Scenes.SwitchPoint + 5, 30));
        Assert.Equal(way == Scenes.LoopN, ai.cur >= Scenes.LoopN);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_switch_key_turns_the_switch_ahead_and_the_train_takes_the_siding()
    {
        Game.Load(Scenes.FreePlay);
        PathAnalizer pa = PathAnalizer.PA;
        MainTrain train = controls.CTRL.train;
        Assert.Equal(Scenes.SwitchPoint, pa.cur_switch);
        // Unswitched, the point after the switch is simply the next index.
        Assert.Equal(Scenes.SwitchPoint + 1, pa.get_next_point(Scenes.SwitchPoint, 1));

        Game.Press("SwitchTrack");
        // The key sets the first switch's state to 1, which sends forward traffic from SwitchPoint
        // to LoopN.
        Assert.Equal(1, pa.switch_info[0]);
        Assert.Equal(Scenes.LoopN, pa.get_next_point(Scenes.SwitchPoint, 1));

        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => train.cur >= Scenes.LoopN, 60));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_signal_shown_to_the_player_turns_red_when_another_train_holds_the_block_ahead()
    {
        Game.Load(Scenes.Mission);
        controls ctrl = controls.CTRL;
        Image signal = GameObject.Find("Image_SIGNAL").GetComponent<Image>();
        DummyTrain ai = GameObject.Find("D_ai_1").GetComponent<DummyTrain>();

        // The AI train comes up behind the player's train and waits at the signal.
        Assert.True(Game.RunUntil(() => ai.speed == 0 && ai.cur > ai.next_block_semaphore - 10 && ai.cur < ai.next_block_semaphore, 60));
        // Facing forward, away from the waiting AI train, the player's signal stays green.
        Assert.Equal(ctrl.green_sprite, signal.sprite);

        // Turned round, the player looks into the block the AI train stands in.
        Game.Press("Reverse");
        PlayerLoop.Run(0.5f);
        // Reverse flips the travel direction to -1; half a second later the signal shows the block
        // held by the AI train as red.
        Assert.Equal(-1, ctrl.train.increment);
        Assert.Equal(ctrl.red_sprite, signal.sprite);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_depot_locomotive_backs_onto_the_turntable_and_the_right_key_turns_it_to_the_east_track()
    {
        Game.FreePlay("train");
        PlayerLoop.Run(0.5f);
        Game.Press("SwitchTrack");
        TrainTests.DriveUpTo(GameObject.Find("FreeTrain_1").GetComponent<FreeTrain>());
        PlayerLoop.Run(3f);
        // Clicking the second locomotive through the main camera makes it the driven train.
        Game.Click(GameObject.Find("M_loco_2_loco"), GameObject.Find("Main Camera").GetComponent<Camera>());
        MainTrain loco = controls.CTRL.train;
        Assert.Equal("M_loco_2", loco.name);
        rotation_switch rs = rotation_switch.RS;
        PathAnalizer pa = PathAnalizer.PA;
        // westEnd is the bridge's first point, eastEnd its last point, and depotEnd the depot
        // track's last point.
        int westEnd = Scenes.Turntable, eastEnd = Scenes.Turntable + Scenes.BridgeN - 1, depotEnd = Scenes.Depot + Scenes.DepotN - 1;
        Assert.Equal(0, rs.cur_connection);                             // the bridge meets the depot track
        Assert.Equal(westEnd, pa.get_next_point(depotEnd, 1));

        // backwards off the depot's end, wholly onto the bridge
        Game.Press("Reverse");
        // The locomotive counts as on the bridge only when both its current point and the tracked
        // entry of points_passed lie on the turntable.
        System.Func<bool> on = () => rs.check_point_on_switch(loco.cur) && rs.check_point_on_switch(loco.points_passed[loco.points_passed_wagon_cur]);
        Assert.True(Game.RunUntil(() =>
        {
            // Off the bridge it creeps at up to speed 4; once on it, it brakes, and the loop ends
            // when it stands there.
            Input.SetAxis("Vertical", on() ? -1 : loco.speed < 4 ? 1 : 0);
            return on() && loco.speed == 0;
        }, 60f));
        Input.SetAxis("Vertical", 0);

        // the right arrow turns the bridge half round, the locomotive with it, to the east track
        Input.SetAxis("Horizontal", 1);
        // A single right-arrow press starts the turn, and connection -1 marks the bridge as
        // moving.
        Game.Press("Horizontal");
        Input.SetAxis("Horizontal", 0);
        Assert.Equal(-1, rs.cur_connection);
        Assert.Equal(depotEnd - 1, pa.get_next_point(depotEnd, 1));     // the depot track ends dead while it turns
        Assert.True(Game.RunUntil(() => rs.cur_connection == 1, 20f));
        // After the half turn, the east track's first point lies within 2.1 units of the bridge's
        // west end and leads back onto it, while the depot track now meets the bridge's east end.
        Assert.True(Vector3.Distance(pa.points[Scenes.TurntableEast], pa.points[westEnd]) < 2.1f);
        Assert.Equal(westEnd, pa.get_next_point(Scenes.TurntableEast, -1));
        Assert.Equal(eastEnd, pa.get_next_point(depotEnd, 1));

        // turned round, it drives on forwards onto the east track
        Game.Press("Reverse");
        Input.SetAxis("Vertical", 1);
        // Reversing again drives forward off the bridge, ending between TurntableEast and
        // TurntableSouth.
        Assert.True(Game.RunUntil(() => loco.cur >= Scenes.TurntableEast && loco.cur < Scenes.TurntableSouth, 20f));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_level_crossing_closes_for_a_train_and_opens_once_it_has_gone()
    {
        Game.FreePlay("train");
        MainTrain train = controls.CTRL.train;
        GameObject barrier = GameObject.Find("RoadPaths").transform.Find("crossing_barrier").gameObject;
        PlayerLoop.Run(1f);
        Assert.False(barrier.activeSelf);

        // it closes when the train books the crossing's block, before the train gets there
        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => barrier.activeSelf, 30f));
        // The barrier is already active while the train is still more than 100 units short of the
        // crossing.
        Assert.True(train.pos.x < Scenes.CrossingX - 100);
        Assert.True(Game.RunUntil(() =>
        {
            Input.SetAxis("Vertical", train.speed < 15 ? 1 : 0);
            return !barrier.activeSelf;
        }, 60f));
        // It opens again only once the train is more than 100 units beyond the crossing.
        Assert.True(train.pos.x > Scenes.CrossingX + 100);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Switches_blocks_and_reservations_come_back_from_a_save()
    {
        Game.Fresh();
        Scenes.RegisterAll();
        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Start_FreePlay");
        PlayerLoop.Run(10);
        Game.Press("SwitchTrack");
        PathAnalizer pa = PathAnalizer.PA;
        // The copies are taken before saving, so later changes cannot alter the expected values.
        int[] blocks = pa.blocks.ToArray(), reserve = pa.blocks_reserve.ToArray();
        int[] paths = pa.paths.ToArray(), pathsReserve = pa.paths_reserve.ToArray();
        Assert.Contains(1, blocks);
        Assert.Equal(Scenes.LoopN, pa.get_next_point(Scenes.SwitchPoint, 1));
        DataPersistenceManager.DPM.CheckIfFileExistAndSave("track");

        SceneManager.LoadScene(Scenes.Menu);
        PlayerLoop.Frame(0.02f);
        Game.PressUi("Button_FreePlay");
        Game.PressUi("Button_Load");
        Game.PressUi("Panel_Load/Scroll Parent/Scroll View/Viewport/Content/File/Button_Action");
        PlayerLoop.Run(0.06f);     // the level applies the save after its objects have started
        Assert.Equal(Scenes.FreePlay, SceneManager.GetActiveScene().name);
        // The loaded scene has its own path analyser, so the reference is fetched again.
        pa = PathAnalizer.PA;
        Assert.Equal(Scenes.LoopN, pa.get_next_point(Scenes.SwitchPoint, 1));
        Assert.Equal(blocks, pa.blocks);
        Assert.Equal(reserve, pa.blocks_reserve);
        Assert.Equal(paths, pa.paths);
        Assert.Equal(pathsReserve, pa.paths_reserve);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
