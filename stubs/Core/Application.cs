// Stand-in for the Unity engine: Application, RuntimePlatform and SystemLanguage.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // The game's version, in the form DataPersistenceManager parses (an invariant float); the
        // game's scenes set it (Scenes.RegisterAll).
        public static string version { get; set; }

        // GAME_DATA_DIR, else a folder in the temp dir.
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "railway-yard-game");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        // ISO 639-1 codes in the order of SystemLanguage's values 0 to 39.
        static readonly string[] s_languageCodes = { "af", "ar", "eu", "be", "bg", "ca", "zh", "cs", "da", "nl", "en", "et", "fo", "fi", "fr",
            "de", "el", "he", "hu", "is", "id", "it", "ja", "ko", "lv", "lt", "no", "pl", "pt", "ro", "ru", "sh", "sk", "sl", "es", "sv", "th", "tr", "uk", "vi" };

        // The language of the environment's locale (LC_ALL, else LC_MESSAGES, else LANG, as
        // "ru_RU.UTF-8"); Unknown when none is set or it names no language of the list.
        public static SystemLanguage systemLanguage
        {
            get
            {
                string locale = null;
                foreach (string v in new[] { "LC_ALL", "LC_MESSAGES", "LANG" })
                    if (string.IsNullOrEmpty(locale)) locale = Environment.GetEnvironmentVariable(v);
                if (string.IsNullOrEmpty(locale)) return SystemLanguage.Unknown;
                string[] parts = locale.Split('.', '@')[0].Split('_', '-');
                string code = parts[0].ToLowerInvariant();
                string region = parts.Length > 1 ? parts[1].ToUpperInvariant() : "";
                if (code == "zh") return region == "TW" || region == "HK" || region == "MO" ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (code == "nb" || code == "nn") return SystemLanguage.Norwegian;
                if (code == "hr" || code == "sr" || code == "bs") return SystemLanguage.SerboCroatian;
                if (code == "hi") return SystemLanguage.Hindi;
                int i = Array.IndexOf(s_languageCodes, code);
                return i < 0 ? SystemLanguage.Unknown : (SystemLanguage)i;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        // The last URL the scripts asked to open (nothing is opened).
        public static string openedURL { get; private set; }

        public static void OpenURL(string url)
        {
            openedURL = url;
        }

        // Sends OnApplicationQuit, writes PlayerPrefs and sets PlayerLoop.QuitRequested; the
        // player stops.
        public static void Quit()
        {
            Lifecycle.SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
            PlayerLoop.QuitRequested = true;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Hindi = 42,
        Unknown = 43,
        Hungarian = 18
    }
}
