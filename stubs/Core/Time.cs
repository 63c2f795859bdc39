// Stand-in for the Unity engine: Time (advanced by the frame loop, PlayerLoop).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_time;
        internal static double s_fixedTime;
        internal static int s_frameCount;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static bool s_inFixedStep;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_unscaledDeltaTime; }
        }

        public static float time
        {
            get { return (float)(s_inFixedStep ? s_fixedTime : s_time); }
        }

        internal static void Reset()
        {
            s_time = s_fixedTime = 0;
            s_frameCount = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
