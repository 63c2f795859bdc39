/*
 * Checks audio, weather, stored settings and interface effects in running levels. LoadWith resets
 * the engine, registers the scenes, applies stored preferences and then loads a scene, so the
 * level finds the preferences when it starts. Audio finds the AudioManager that the tests inspect.
 * The tests drive input, click pause-menu images, or seed the random generator so that weather
 * events repeat. They then check audio sources, particle systems, lights and canvas values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SoundAndMarkerTests
{
    // The level with these stored settings (a clean engine, the player's scenes).
    static void LoadWith(string scene, System.Action prefs)
    {
        Game.Fresh();
        Scenes.RegisterAll();
        prefs();
        SceneManager.LoadScene(scene);
        PlayerLoop.Frame(0.02f);
    }

    static AudioManager Audio() { return GameObject.Find("AudioManager").GetComponent<AudioManager>(); }

    [Fact]
    public void Pausing_silences_the_game_but_not_the_interface_click()
    {
        LoadWith(Scenes.Mission, () => { });
        PlayerLoop.Run(1f);
        AudioManager am = Audio();
        // The menu click sound, found by its index in the manager's sound list.
        AudioSource click = am.sounds[am.menu_click].source;

        Game.Press("Pause");
        Assert.True(AudioListener.pause);
        Assert.Equal(0f, Time.timeScale);
        // The click plays through the pause because its source ignores the listener pause; every
        // other playing source must not ignore it.
        Assert.True(click.isPlaying && click.ignoreListenerPause);
        AudioSource[] game = Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s != click).ToArray();
        Assert.True(game.Length >= 2);   // the music and the engine
        Assert.All(game, s => Assert.False(s.ignoreListenerPause));
        // The sound image belongs to the pause menu, so finding it shows the menu is open. After
        // resuming, Find no longer returns it, because Find skips inactive objects.
        Assert.True(GameObject.Find("Image_FXSOUND").activeInHierarchy);

        Game.Click(GameObject.Find("Image_PAUSE"));
        Assert.False(AudioListener.pause);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(am.sounds[am.music].source.isPlaying);
        Assert.Null(GameObject.Find("Image_FXSOUND"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_target_arrow_gives_a_shrinking_distance_as_the_train_drives_to_the_next_station()
    {
        Game.Load(Scenes.Mission);
        var arrow = GameObject.Find("Image_TARGET_ARROW").GetComponent<Signal_Arrow_on_screen>();
        PlayerLoop.Run(1f);
        Assert.True(arrow.target_dist < 0.05f);   // the first stop is where the train stands

        Game.Press("Opendoors");
        Assert.True(Game.RunUntil(() => controls.CTRL.currentTarget == 1, 10f));
        Game.Press("Opendoors");
        PlayerLoop.Run(1f);
        float before = arrow.target_dist;
        // Once the doors close on the first target, the arrow points at the next station, between
        // 0.1 and 1 away.
        Assert.InRange(before, 0.1f, 1f);

        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(5f);
        // Five seconds at full throttle must cut the distance by more than 0.05.
        Assert.True(arrow.target_dist < before - 0.05f);
        Assert.True(arrow.GetComponent<Image>().enabled);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Rain_with_lightning_and_thunder_or_snow_in_winter_follows_the_weather_setting()
    {
        LoadWith(Scenes.Mission, () => PlayerPrefs.SetInt("Missions_Sediment", 1));
        Random.InitState(3);   // after the AI train seeds it from the clock
        PlayerLoop.Run(1f);
        Assert.True(GameObject.Find("Sediment_Rain").GetComponent<ParticleSystem>().isPlaying);
        Light sun = GameObject.Find("Directional Light").GetComponent<Light>();
        AudioManager am = Audio();
        // thunder: a world voice at 0.85 (short) or 0.9 (long) of full volume
        System.Func<bool> thunder = () => am.GetComponentsInChildren<AudioSource>().Any(v => v.name.StartsWith("voice") && v.isPlaying && (v.volume == 0.85f || v.volume == 0.9f));
        // Waits up to 300 seconds for a lightning flash, seen as the sun above intensity 1.1.
        // Thunder is not playing at that moment and must start within 3 seconds after it.
        Assert.True(Game.RunUntil(() => sun.intensity > 1.1f, 300f));
        Assert.False(thunder());
        Assert.True(Game.RunUntil(thunder, 3f));
        Assert.Empty(PlayerLoop.Exceptions);

        // free play in winter, chosen in the menu
        LoadWith(Scenes.Menu, () =>
        {
            PlayerPrefs.SetFloat("Version", 1f);   // not a first start, so the menu keeps these
            PlayerPrefs.SetInt("Season", 2);
            PlayerPrefs.SetInt("Freeplay_Sediment", 1);
        });
        // The free-play panel starts with the winter season stored above, so snow plays and no
        // rain object exists.
        GameObject.Find("Button_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame(0.02f);
        GameObject.Find("Button_Start_FreePlay").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(2f);
        Assert.True(GameObject.Find("Sediment_Snow").GetComponent<ParticleSystem>().isPlaying);
        Assert.Null(GameObject.Find("Sediment_Rain"));
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Rain_hidden_by_a_change_of_cab_side_comes_back_after_a_restart()
    {
        LoadWith(Scenes.Mission, () => PlayerPrefs.SetInt("Missions_Sediment", 1));
        Random.InitState(3);
        PlayerLoop.Run(2f);
        ParticleSystem rain = GameObject.Find("Sediment_Rain").GetComponent<ParticleSystem>();
        Game.Press("Reverse");
        // Reversing sets the rain's emission rate to zero; after a confirmed restart and three
        // seconds it is back above 100.
        Assert.Equal(0f, rain.emission.rateOverTime.constant);
        Game.Press("Restart");
        GameObject.Find("Button_1").GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Run(3f);
        Assert.True(rain.emission.rateOverTime.constant > 100f);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void Stored_settings_apply_at_level_start()
    {
        LoadWith(Scenes.Mission, () =>
        {
            PlayerPrefs.SetFloat("FXVolume", 0.4f);
            PlayerPrefs.SetFloat("MusicVolume", 0f);
            PlayerPrefs.SetInt("Post_Process", 0);
            // A stored anti-aliasing value of 2 ends up as 4 in the quality settings.
            PlayerPrefs.SetInt("AntiAliasing", 2);
            // The best score is stored under the scene's name, and 1234 is padded to five digits
            // as 01234.
            PlayerPrefs.SetInt(Scenes.Mission, 1234);
        });
        PlayerLoop.Run(1f);
        AudioManager am = Audio();
        // The effects volume becomes the listener's master volume.
        Assert.Equal(0.4f, AudioListener.volume);
        Assert.False(am.sounds[am.music].source.isPlaying);
        Assert.False(GameObject.Find("Main Camera").GetComponent<CameraPostProcess>().enabled);
        Assert.Equal(4, QualitySettings.antiAliasing);
        Assert.Equal("01234", GameObject.Find("Text_BEST_SCORES").GetComponent<Text>().text);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_pause_menu_switches_sound_music_and_crane_mode_and_saves_the_volumes()
    {
        LoadWith(Scenes.Mission, () =>
        {
            PlayerPrefs.SetFloat("FXVolume", 0.4f);
            PlayerPrefs.SetFloat("MusicVolume", 0.5f);
        });
        PlayerLoop.Run(1f);
        AudioSource music = Audio().sounds[Audio().music].source;
        Game.Press("Pause");

        Game.Click(GameObject.Find("Image_FXSOUND"));
        // The effects image toggles between silence and full volume and stores each value; the
        // second click gives 1, not the 0.4 stored before.
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal(0f, PlayerPrefs.GetFloat("FXVolume"));
        Game.Click(GameObject.Find("Image_FXSOUND"));
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(1f, PlayerPrefs.GetFloat("FXVolume"));

        Game.Click(GameObject.Find("Image_MUSIC"));
        Assert.False(music.isPlaying);
        Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume"));
        Game.Click(GameObject.Find("Image_MUSIC"));
        Assert.True(music.isPlaying);
        // The music toggle likewise comes back at volume 1 rather than the stored 0.5.
        Assert.Equal(1f, music.volume);
        Assert.Equal(1f, PlayerPrefs.GetFloat("MusicVolume"));

        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        // The crane image switches crane mode on and off.
        Assert.True(controls.CTRL.crane_mode);
        Game.Click(GameObject.Find("Image_CRANE_MODE"));
        Assert.False(controls.CTRL.crane_mode);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_interface_fades_in_at_level_start()
    {
        Game.Load(Scenes.Mission);
        CanvasGroup hud = GameObject.Find("Panel_transparent_interface").GetComponent<CanvasGroup>();
        Assert.Equal(0f, hud.alpha);
        Assert.True(Game.RunUntil(() => hud.alpha > 0.9f, 1.5f));
        PlayerLoop.Run(1.5f);
        // After rising past 0.9, the interface settles at 0.6, compared to two decimal places.
        Assert.Equal(0.6f, hud.alpha, 2);
        Assert.Empty(PlayerLoop.Exceptions);
    }

    [Fact]
    public void The_engine_sound_follows_the_driven_train_on_its_anchor()
    {
        Game.Load(Scenes.Mission);
        Input.SetAxis("Vertical", 1);
        PlayerLoop.Run(3f);
        Transform anchor = GameObject.Find("AudioManager").GetComponentInChildren<Main_train_sound_position>().transform;
        // The sound anchor sits within 0.01 units of the driven train's middle point and carries
        // at least one playing source.
        Assert.True(Vector3.Distance(controls.CTRL.train.averagePos, anchor.position) < 0.01f);
        Assert.Contains(anchor.gameObject.GetComponents<AudioSource>(), s => s.isPlaying);
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
