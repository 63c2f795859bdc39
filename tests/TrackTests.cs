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
        Assert.True(ai.cur < signal);

        Input.SetAxis("Vertical", 1);
        Assert.True(Game.RunUntil(() => ai.cur > signal && ai.cur < signal + 50, 30));
        Input.SetAxis("Vertical", 0);

        // At the switch it goes the way the switch is set.
        Assert.True(Game.RunUntil(() => ai.cur > Scenes.SwitchPoint - 5 && ai.cur <= Scenes.SwitchPoint, 200));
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
        Assert.Equal(Scenes.SwitchPoint + 1, pa.get_next_point(Scenes.SwitchPoint, 1));

        Game.Press("SwitchTrack");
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
        Assert.Equal(ctrl.green_sprite, signal.sprite);

        // Turned round, the player looks into the block the AI train stands in.
        Game.Press("Reverse");
        PlayerLoop.Run(0.5f);
        Assert.Equal(-1, ctrl.train.increment);
        Assert.Equal(ctrl.red_sprite, signal.sprite);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    // A turntable of its own: a bridge of 5 points about the centre and three radial tracks, at
    // 90 (x), 0 (z) and -90 (-x) degrees.
    static void BuildTurntable()
    {
        GameObject go = new GameObject("path");
        PathAnalizer pa = go.AddComponent<PathAnalizer>();
        pa.points = new Vector3[20];
        pa.next_point = Enumerable.Repeat(-1, 20).ToArray();
        pa.prev_point = Enumerable.Repeat(-1, 20).ToArray();
        for (int i = 0; i < 5; i++) pa.points[i] = new Vector3(-8 + 4 * i, 0, 0);
        for (int i = 0; i < 5; i++)
        {
            pa.points[5 + i] = new Vector3(10 + 2 * i, 0, 0);
            pa.points[10 + i] = new Vector3(0, 0, 10 + 2 * i);
            pa.points[15 + i] = new Vector3(-10 - 2 * i, 0, 0);
        }
        foreach (int end in new[] { 4, 9, 14, 19 }) pa.next_point[end] = end;
        foreach (int end in new[] { 5, 10, 15 }) pa.prev_point[end] = end;
        rotation_switch rs = new GameObject("rotation_switch").AddComponent<rotation_switch>();
        rs.rotation_switch_points = new[] { 0, 1, 2, 3, 4 };
        rs.target_points = new[] { 5, 10, 15 };
        rs.rotation_increment = 30;
    }

    [Fact]
    public void The_turntable_turns_to_the_next_line_and_joins_the_bridge_to_it()
    {
        Game.Fresh();
        SceneManager.Register("turntable", BuildTurntable);
        SceneManager.LoadScene("turntable");
        PlayerLoop.Frame(0.02f);
        PathAnalizer pa = PathAnalizer.PA;
        rotation_switch rs = rotation_switch.RS;
        Assert.Equal(0, rs.cur_connection);
        Assert.Equal(5, pa.get_next_point(4, 1));
        pa.get_next_point(0, -1, out int next, out int inc);     // the bridge's first end meets line 2 head to head
        Assert.Equal((15, 1), (next, inc));

        rs.Rotate_To_Next_Line_Start(1);
        PlayerLoop.Run(1);
        Assert.Equal(-1, rs.cur_connection);
        Assert.Equal(3, pa.get_next_point(4, 1));

        Assert.True(Game.RunUntil(() => rs.cur_connection == 1, 5));
        Assert.True(Vector3.Distance(new Vector3(0, 0, 8), pa.points[4]) < 0.01f);
        Assert.Equal(10, pa.get_next_point(4, 1));
        Assert.Equal(4, pa.get_next_point(10, -1));
        Assert.Equal(6, pa.get_next_point(5, -1));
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
        pa = PathAnalizer.PA;
        Assert.Equal(Scenes.LoopN, pa.get_next_point(Scenes.SwitchPoint, 1));
        Assert.Equal(blocks, pa.blocks);
        Assert.Equal(reserve, pa.blocks_reserve);
        Assert.Equal(paths, pa.paths);
        Assert.Equal(pathsReserve, pa.paths_reserve);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
