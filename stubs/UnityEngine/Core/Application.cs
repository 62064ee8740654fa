// Stand-in for UnityEngine.Application, Screen, SystemInfo, PlayerPrefs and Resources (Unity engine).
// Saved data lives in Application.persistentDataPath: the folder MINDCONTROL_DATA names, else ./savedata.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("MINDCONTROL_DATA");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// The current directory; Unity gives the Assets folder in the Editor and the data folder
        /// in a build.
        /// </summary>
        public static string dataPath => Directory.GetCurrentDirectory();
        public static bool isPlaying => true;
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable and start at fixed defaults; in Unity, Screen sizes are read-only and
        /// report the real display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and returns an already finished operation; Unity unloads over later
        /// frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Read()
        {
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return prefs;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) prefs[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            return prefs;
        }

        static void Write(Dictionary<string, string> prefs)
        {
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "=" + p.Value));
        }

        static void Set(string key, string value) { Dictionary<string, string> p = Read(); p[key] = value; Write(p); }
        static string Get(string key) { return Read().TryGetValue(key, out string v) ? v : null; }

        public static bool HasKey(string key) { return Read().ContainsKey(key); }
        public static void DeleteAll() { if (File.Exists(FilePath)) File.Delete(FilePath); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static int GetInt(string key, int defaultValue = 0) { string v = Get(key); return int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key); return float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue; }
    }
}
