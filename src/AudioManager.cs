using System;
using UnityEngine;

/// <summary>
/// The level's sounds, on the object "AudioManager". Every sound is an index into sounds, and each
/// entry has its own AudioSource for plain (2-D) playback and the music. Sounds placed in the world
/// play on a small pool of 3-D voices; they stay silent when the listener (the main camera) is
/// farther than the given distance. The engine loop of the driven train, and of a second coupled
/// locomotive with another engine, plays on two looping sources that follow the main train.
/// With no sounds given by the scene, the list is built in Awake from the named indexes below.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [Serializable]
    public class Sound
    {
        public string name;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        [HideInInspector]
        public AudioSource source;
    }

    public Sound[] sounds;

    // Indexes into sounds, set in Awake from the sound names.
    public int music;
    public int menu_click;
    public int objective_complete;
    public int mission_complete;
    public int mission_fail;
    public int alert_red;
    public int alert_green;
    public int alert_yellow;
    public int alert_opendoor;
    public int arrow_switch;
    public int side_switch;
    public int door_open;
    public int door_close;
    public int brakedown;
    public int repair;
    public int wheels_break;
    public int thunder;
    public int thunder_long;

    // Beyond these distances from the listener, AI-train and main-train sounds are not played.
    public float max_dummy_sound_distance = 400f;
    public float max_main_sound_distance = 800f;

    // The driven train, set by controls when the player switches locomotives.
    public MainTrain maintrain;

    // Pool of 3-D voices for sounds placed in the world.
    public int voices_count = 16;
    private AudioSource[] voices;
    private int[] voice_sound;
    private float[] voice_start;
    private bool[] voice_busy;

    // Engine loops of the main train.
    private Transform engine_transform;
    private AudioSource engine_main;
    private AudioSource engine_secondary;
    private int engine_main_id = -1;
    private int engine_secondary_id = -1;

    private void Awake()
    {
        if (sounds == null) sounds = new Sound[0];

        // Index 0 is the default engine loop: a train whose engine id was never set (0) sounds
        // like a locomotive, not like the music.
        Get_Sound_Index("main_engine");
        music = Get_Sound_Index("music");
        menu_click = Get_Sound_Index("menu_click");
        objective_complete = Get_Sound_Index("objective_complete");
        mission_complete = Get_Sound_Index("mission_complete");
        mission_fail = Get_Sound_Index("mission_fail");
        alert_red = Get_Sound_Index("alert_red");
        alert_green = Get_Sound_Index("alert_green");
        alert_yellow = Get_Sound_Index("alert_yellow");
        alert_opendoor = Get_Sound_Index("alert_opendoor");
        arrow_switch = Get_Sound_Index("arrow_switch");
        side_switch = Get_Sound_Index("side_switch");
        door_open = Get_Sound_Index("door_open");
        door_close = Get_Sound_Index("door_close");
        brakedown = Get_Sound_Index("brakedown");
        repair = Get_Sound_Index("repair");
        wheels_break = Get_Sound_Index("wheels_break");
        thunder = Get_Sound_Index("thunder");
        thunder_long = Get_Sound_Index("thunder_long");
        sounds[music].loop = true;

        for (int i = 0; i < sounds.Length; i++) Set_Source(sounds[i]);

        voices = new AudioSource[voices_count];
        voice_sound = new int[voices_count];
        voice_start = new float[voices_count];
        voice_busy = new bool[voices_count];
        for (int i = 0; i < voices_count; i++) voices[i] = New_Voice(i);

        // The engine loops sit on the object under this one that Main_train_sound_position moves
        // with the driven train (else on this object).
        Main_train_sound_position follower = GetComponentInChildren<Main_train_sound_position>();
        engine_transform = follower != null ? follower.transform : transform;
        engine_main = New_Loop_Source(engine_transform.gameObject);
        engine_secondary = New_Loop_Source(engine_transform.gameObject);
    }

    private void Start()
    {
        // The saved effect volume and music volume apply from the level start; the pause menu
        // toggles change them later. Music under 0.05 counts as switched off.
        if (PlayerPrefs.HasKey("FXVolume")) AudioListener.volume = PlayerPrefs.GetFloat("FXVolume");
        float music_volume = PlayerPrefs.HasKey("MusicVolume") ? PlayerPrefs.GetFloat("MusicVolume") : 0.5f;
        sounds[music].source.volume = music_volume;
        if (music_volume >= 0.05f) Play(music);

        if (maintrain == null)
        {
            GameObject train = GameObject.Find("train");
            if (train != null) maintrain = train.GetComponent<MainTrain>();
        }
        if (maintrain != null) Smitch_Main_Train_Sound();
    }

    /// <summary>
    /// Index of the sound with this name. A name not in the list gets a new entry with its own
    /// source, so every name a train asks for (horns, engines) has an index.
    /// </summary>
    public int Get_Sound_Index(string name)
    {
        if (sounds == null) sounds = new Sound[0];
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i] != null && sounds[i].name == name) return i;
        }
        Sound s = new Sound();
        s.name = name;
        Array.Resize(ref sounds, sounds.Length + 1);
        sounds[sounds.Length - 1] = s;
        if (voices != null) Set_Source(s);   // after Awake the source is made at once
        return sounds.Length - 1;
    }

    private void Set_Source(Sound s)
    {
        if (s.source == null) s.source = gameObject.AddComponent<AudioSource>();
        else if (s.clip == null) s.clip = s.source.clip;
        s.source.clip = s.clip;
        s.source.volume = s.volume;
        s.source.pitch = s.pitch;
        s.source.loop = s.loop;
        s.source.spatialBlend = 0f;
    }

    private AudioSource New_Voice(int i)
    {
        GameObject go = new GameObject();
        go.name = "voice_" + i;
        go.transform.parent = transform;
        AudioSource source = go.AddComponent<AudioSource>();
        source.spatialBlend = 1f;
        voice_busy[i] = false;
        voice_sound[i] = -1;
        return source;
    }

    private AudioSource New_Loop_Source(GameObject go)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.loop = true;
        source.spatialBlend = 1f;
        source.maxDistance = max_main_sound_distance;
        return source;
    }

    private bool Valid(int id)
    {
        return id >= 0 && id < sounds.Length && sounds[id] != null && sounds[id].source != null;
    }

    /// <summary>Plays the sound on its own source at the volume the source has (the music).</summary>
    public void Play(int id)
    {
        if (!Valid(id)) return;
        sounds[id].source.Play();
    }

    public void Stop(int id)
    {
        if (!Valid(id)) return;
        sounds[id].source.Stop();
    }

    /// <summary>A 2-D interface sound; it is paused with the listener like the game sounds.</summary>
    public void Play_UI_Sound(int id, float volume = 1f)
    {
        if (!Valid(id)) return;
        AudioSource source = sounds[id].source;
        source.ignoreListenerPause = false;
        source.volume = sounds[id].volume * volume;
        source.Play();
    }

    /// <summary>A 2-D interface sound that still plays while the game (and the listener) is paused.</summary>
    public void Play_UI_Sound_Unpaused(int id)
    {
        if (!Valid(id)) return;
        AudioSource source = sounds[id].source;
        source.ignoreListenerPause = true;
        source.volume = sounds[id].volume;
        source.Play();
    }

    /// <summary>A one-shot sound at a point in the world.</summary>
    public void Play_Positional_Sound(int id, Vector3 pos, float maxDistance, float volume = 1f)
    {
        if (!Valid(id) || !In_Hearing_Range(pos, maxDistance)) return;
        AudioSource voice = Take_Voice(id);
        voice.transform.position = pos;
        Start_Voice(voice, id, maxDistance, volume);
    }

    /// <summary>A one-shot sound that moves with the object (horns, breakdowns).</summary>
    public void Play_Positional_Sound_Parented(int id, GameObject parent, float maxDistance, float volume)
    {
        if (!Valid(id) || parent == null || !In_Hearing_Range(parent.transform.position, maxDistance)) return;
        AudioSource voice = Take_Voice(id);
        voice.transform.parent = parent.transform;
        voice.transform.localPosition = Vector3.zero;
        Start_Voice(voice, id, maxDistance, volume);
    }

    /// <summary>
    /// Like Play_Positional_Sound_Parented, but a sound of this type that is still playing is not
    /// started a second time.
    /// </summary>
    public void Play_Positional_Sound_Parented_by_Type(int id, GameObject parent, float maxDistance)
    {
        if (!Valid(id)) return;
        for (int i = 0; i < voices.Length; i++)
        {
            if (voice_busy[i] && voice_sound[i] == id && voices[i] != null && voices[i].isPlaying) return;
        }
        Play_Positional_Sound_Parented(id, parent, maxDistance, 1f);
    }

    /// <summary>Starts the engine loop of the newly driven train (maintrain.engine).</summary>
    public void Smitch_Main_Train_Sound()
    {
        if (maintrain == null)
        {
            engine_main.Stop();
            engine_main_id = -1;
            return;
        }
        engine_main_id = Start_Loop(engine_main, maintrain.engine);
    }

    /// <summary>Adds the engine loop of a coupled locomotive that pushes with another engine.</summary>
    public void Smitch_Main_Train_Sound_Secondary(int engine)
    {
        engine_secondary_id = Start_Loop(engine_secondary, engine);
    }

    public void Stop_Main_Train_Sound_Secondary()
    {
        engine_secondary.Stop();
        engine_secondary_id = -1;
    }

    private int Start_Loop(AudioSource source, int id)
    {
        if (!Valid(id))
        {
            source.Stop();
            return -1;
        }
        if (source.clip != sounds[id].clip || !source.isPlaying)
        {
            source.clip = sounds[id].clip;
            source.volume = sounds[id].volume;
            source.pitch = sounds[id].pitch;
            source.Play();
        }
        return id;
    }

    private bool In_Hearing_Range(Vector3 pos, float maxDistance)
    {
        Camera cam = Camera.main;
        if (cam == null) return true;   // no listener to measure from
        return Vector3.Distance(cam.transform.position, pos) <= maxDistance;
    }

    /// <summary>A free voice, else the one that started longest ago.</summary>
    private AudioSource Take_Voice(int id)
    {
        int oldest = 0;
        for (int i = 0; i < voices.Length; i++)
        {
            if (voices[i] == null) voices[i] = New_Voice(i);
            if (!voice_busy[i])
            {
                oldest = i;
                break;
            }
            if (voice_start[i] < voice_start[oldest]) oldest = i;
        }
        AudioSource voice = voices[oldest];
        voice.Stop();
        voice.transform.parent = transform;
        voice_busy[oldest] = true;
        voice_sound[oldest] = id;
        voice_start[oldest] = Time.time;
        return voice;
    }

    private void Start_Voice(AudioSource voice, int id, float maxDistance, float volume)
    {
        voice.clip = sounds[id].clip;
        voice.volume = sounds[id].volume * volume;
        voice.pitch = sounds[id].pitch;
        voice.loop = false;
        voice.maxDistance = maxDistance;
        voice.Play();
    }

    private void Update()
    {
        // Voices that finished go back under this object, so they are not lost with a wagon.
        // While the listener is paused the voices only wait.
        for (int i = 0; i < voices.Length; i++)
        {
            if (voices[i] == null)
            {
                voices[i] = New_Voice(i);
                continue;
            }
            if (voice_busy[i] && !voices[i].isPlaying && !AudioListener.pause)
            {
                voice_busy[i] = false;
                voice_sound[i] = -1;
                voices[i].transform.parent = transform;
            }
        }

        if (maintrain == null) return;

        if (engine_main_id != maintrain.engine) Smitch_Main_Train_Sound();

        // The loops rise in pitch with speed and get louder with the throttle.
        float speed_part = maintrain.max_speed > 0f ? Mathf.Clamp01(maintrain.speed / maintrain.max_speed) : 0f;
        float throttle = Mathf.Clamp01(maintrain.engine_force_mult);
        float pitch = Mathf.Lerp(0.8f, 1.5f, speed_part);
        float volume = Mathf.Lerp(0.5f, 1f, throttle);
        if (engine_main_id >= 0)
        {
            engine_main.pitch = sounds[engine_main_id].pitch * pitch;
            engine_main.volume = sounds[engine_main_id].volume * volume;
        }
        if (engine_secondary_id >= 0)
        {
            engine_secondary.pitch = sounds[engine_secondary_id].pitch * pitch;
            engine_secondary.volume = sounds[engine_secondary_id].volume * volume;
        }
    }
}
