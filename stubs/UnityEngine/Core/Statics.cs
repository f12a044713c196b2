// Stand-in for UnityEngine's Time, Debug, Application, Screen, QualitySettings and PlayerPrefs (Unity is not here): Debug prints to the console, PlayerPrefs lives in persistentDataPath/PlayerPrefs.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        internal static int frameCount { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void LogWarning(object message) { Log("Warning: " + (message ?? "Null")); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void LogError(object message) { Log("Error: " + (message ?? "Null")); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(CultureInfo.InvariantCulture, format, args)); }
        public static void LogException(Exception exception) { Log("Exception: " + exception); }
        /// <summary>
        /// Both DrawLine overloads draw nothing here, while Unity shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        /// <summary>
        /// Unity's persistentDataPath is read-only and set by the platform; here it is a plain
        /// settable property, and while it is null PlayerPrefs keeps its values in memory only.
        /// </summary>
        public static string persistentDataPath { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Engine.Quit(); }
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real window size; here they
        /// are plain settable values that nothing else updates.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public static class QualitySettings
    {
        internal static int s_Level;
        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_Path;

        internal static void Clear() { s_Values = null; s_Path = null; }

        static string FilePath { get { return Application.persistentDataPath == null ? null : Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values != null && path == s_Path) return s_Values;
                s_Path = path;
                s_Values = new Dictionary<string, object>();
                if (path != null && File.Exists(path))
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                            foreach (JsonProperty v in p.Value.EnumerateObject())
                                s_Values[p.Name] = v.Name == "int" ? v.Value.GetInt32() : v.Name == "float" ? v.Value.GetSingle() : (object)v.Value.GetString();
                return s_Values;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        /// <summary>
        /// Each Set call writes the whole file at once, while Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void Save()
        {
            string path = FilePath;
            if (path == null) return;
            Dictionary<string, Dictionary<string, object>> file = new Dictionary<string, Dictionary<string, object>>();
            foreach (KeyValuePair<string, object> p in Values)
                file[p.Key] = new Dictionary<string, object> { { p.Value is int ? "int" : p.Value is float ? "float" : "string", p.Value } };
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
