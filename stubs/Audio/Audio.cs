// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener (play state and settings as plain data; no sound).
namespace UnityEngine
{

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // A blank clip (what a missing asset becomes).
        public AudioClip() { }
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
        public float spatialBlend;
        public float time;
        public bool ignoreListenerPause;
        public float maxDistance = 500f;

        bool playing;
        bool paused;
        float endsAt;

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

        public void Stop()
        {
            playing = false;
            paused = false;
        }
    }
}
