// Stand-in for the Unity engine's Application (the editor in play mode: platform LinuxEditor),
// SystemInfo, PlayerPrefs (a JSON file in persistentDataPath), QualitySettings, Debug (prints to
// Console.Out) and the script attributes SerializeField and RequireComponent.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        static string dataPath;

        // Player settings; the host sets them.
        public static string productName { get; set; } = "Product";
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// The platform is fixed in this stub, whatever machine runs it, unlike Unity, which
        /// reports the platform the editor or player is actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        // ~/.config/unity3d/<productName>, created on use; the setter (host API, for tests) replaces it.
        public static string persistentDataPath
        {
            get
            {
                var path = dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", productName);
                Directory.CreateDirectory(path);
                return path;
            }
            set => dataPath = value;
        }

        /// <summary>
        /// In this stub Quit only raises a flag for the host, while Unity ignores Quit in the
        /// editor.
        /// </summary>
        public static void Quit() => EngineLoop.QuitRequested = true;
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }

    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Read()
        {
            try { return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>(); }
            catch (Exception) { return new Dictionary<string, string>(); }
        }

        public static string GetString(string key, string defaultValue = "") => Read().TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            // This stub writes the file on every SetString, unlike Unity, which holds changes in
            // memory until PlayerPrefs.Save or quit.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs, Formatting.Indented));
        }
    }

    public static class QualitySettings
    {
        internal const int defaultLevel = 5;
        internal static int level = defaultLevel;

        // Six levels, "Very Low" (0) to "Ultra" (5), as Unity's default settings.
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, defaultLevel);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.Out.WriteLine("Exception: " + exception);
        public static void Break() => Console.Out.WriteLine("Debug.Break (the stand-in does not pause)");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }
}
