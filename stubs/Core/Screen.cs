// Stand-in for the Unity engine: Screen, SleepTimeout and QualitySettings (plain values).
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// 1920 by 1080 here unless set; Unity reports the real window size, read-only.
        /// </summary>
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
    }
}
