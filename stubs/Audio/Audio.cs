// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener (play state and settings as plain data; no sound).
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // A blank clip (what a missing asset becomes).
        public AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
        public static float volume = 1f;
    }

    // Playing lasts from Play or PlayOneShot until Stop; a clip with a length (not looping) also
    // ends after that length, in unscaled time. A missing or blank clip (length 0) plays until Stop.
    // Switching the source off or its object inactive stops it.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float m_Volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public float spatialBlend;
        public float time;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public bool ignoreListenerVolume;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float dopplerLevel = 1f;
        public float spread;
        public int priority = 128;

        bool playing;
        bool paused;
        float endsAt;
        float remaining;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused) return false;
                if (Time.unscaledTime < endsAt && CanPlay) return true;
                playing = false;
                return false;
            }
        }

        bool CanPlay { get { return enabled && gameObject.activeInHierarchy; } }

        float EndOf(AudioClip c, bool looping)
        {
            if (looping || c == null || c.length <= 0f || pitch == 0f) return float.PositiveInfinity;
            return Time.unscaledTime + c.length / System.Math.Abs(pitch);
        }

        public void Play()
        {
            if (!CanPlay) return;
            playing = true;
            paused = false;
            time = 0f;
            endsAt = EndOf(clip, loop);
        }

        public void PlayDelayed(float delay) { Play(); }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!CanPlay) return;
            float end = EndOf(clip, false);
            endsAt = isPlaying ? System.Math.Max(endsAt, end) : end;
            playing = true;
            paused = false;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            paused = true;
            remaining = endsAt - Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            endsAt = Time.unscaledTime + remaining;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }
}
