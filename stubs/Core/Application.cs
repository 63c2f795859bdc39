// Stand-in for the Unity engine: Application and SystemLanguage.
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

        // The language of the environment's locale (LC_ALL, else LC_MESSAGES, else LANG, as
        // "ru_RU.UTF-8"); Unknown when none is set or it names a language the scripts do not name.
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
                switch (code)
                {
                    case "en": return SystemLanguage.English;
                    case "ru": return SystemLanguage.Russian;
                    case "be": return SystemLanguage.Belarusian;
                    case "zh": return region == "TW" || region == "HK" || region == "MO" ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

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

    public enum SystemLanguage
    {
        English,
        Russian,
        Belarusian,
        Chinese,
        ChineseSimplified,
        ChineseTraditional,
        Unknown
    }
}
