// Stand-in for the Unity engine: AudioSource, AudioClip, AudioListener (play state and settings as plain data; no sound).
namespace UnityEngine
{
    // A blank clip (what a missing asset becomes): no sound, no length.
    public class AudioClip : Object
    {
    }

    public class AudioListener : Behaviour
    {
        public static bool pause;
        public static float volume = 1f;
    }

    // Playing lasts from Play until Stop (the clips have no length to end it); switching the source
    // off or its object inactive stops it.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float m_Volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public bool ignoreListenerPause;
        public float maxDistance = 500f;

        bool playing;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        public bool isPlaying
        {
            get
            {
                if (playing && !CanPlay) playing = false;
                return playing;
            }
        }

        bool CanPlay { get { return enabled && gameObject.activeInHierarchy; } }

        public void Play()
        {
            if (!CanPlay) return;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
