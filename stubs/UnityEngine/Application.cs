// Unity stand-in: Application, Screen, SystemInfo, QualitySettings, Debug, PlayerPrefs, Profiler and Social.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum SystemLanguage
    {
        English = 10,
        Russian = 30,
    }

    public enum ThreadPriority
    {
        Low = 0,
        Normal = 2,
        High = 4,
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
    }

    /// <summary>The stand-in plays a Windows player; the host may set the paths and flags it needs.</summary>
    public class Application
    {
        private static readonly Dictionary<LogType, StackTraceLogType> s_stackTraceTypes = new Dictionary<LogType, StackTraceLogType>();
        private static string s_persistentDataPath;
        private static string s_dataPath;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message (from any thread), as in Unity.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Settable by the host; false plays edit mode (only [ExecuteInEditMode] scripts get messages).</summary>
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
        public static string version { get; set; } = "1.0";
        public static string bundleIdentifier { get; set; } = "com.company.heroes";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Writable folder for the game's files; a folder under the temp dir unless the host sets one.</summary>
        public static string persistentDataPath { get => EnsureFolder(ref s_persistentDataPath, "persistent"); set => s_persistentDataPath = value; }

        /// <summary>The "Assets" folder; a folder under the temp dir unless the host sets one.</summary>
        public static string dataPath { get => EnsureFolder(ref s_dataPath, "Assets"); set => s_dataPath = value; }

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), "unity-standin", "cache");

        private static string EnsureFolder(ref string path, string defaultName)
        {
            path ??= Path.Combine(Path.GetTempPath(), "unity-standin", defaultName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Only logs the address here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>Quits at the end of the current frame: OnApplicationQuit, PlayerPrefs saved, every object destroyed.</summary>
        public static void Quit() => FrameLoop.QuitRequested = true;
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => s_stackTraceTypes[logType] = stackTraceType;

        public static StackTraceLogType GetStackTraceLogType(LogType logType)
        {
            return s_stackTraceTypes.TryGetValue(logType, out StackTraceLogType type) ? type : StackTraceLogType.ScriptOnly;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public sealed class Screen
    {
        private Screen()
        {
        }

        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        /// <summary>The host sets the screen size this way too.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Takes effect at once and ignores the fullscreen flag, whereas Unity applies a
            // resolution change at the end of the frame.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public sealed class SystemInfo
    {
        private SystemInfo()
        {
        }

        public static int systemMemorySize { get; set; } = 4096;
        public static bool supportsGyroscope { get; set; }
    }

    public sealed class QualitySettings : Object
    {
        public static string[] names { get; set; } = { "sd", "hd" };
        public static int masterTextureLimit { get; set; }
    }

    /// <summary>Writes to the console: logs to standard output, errors and exceptions to standard error.</summary>
    public class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        /// <summary>
        /// The context object is dropped here; Unity uses it to select that object when the message
        /// is clicked in the Console.
        /// </summary>
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            var exception = message as Exception;
            string text = exception != null ? exception.GetType().Name + ": " + exception.Message : message?.ToString() ?? "Null";
            // Plain Log messages get an empty stack trace here, whereas Unity also gives them one
            // under its default ScriptOnly setting.
            string trace = exception != null ? exception.StackTrace ?? string.Empty
                : type != LogType.Log && Application.GetStackTraceLogType(type) != StackTraceLogType.None ? Environment.StackTrace : string.Empty;
            TextWriter writer = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
            writer.WriteLine(exception != null ? exception.ToString() : type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, trace, type);
        }
    }

    /// <summary>Kept in memory and written to "PlayerPrefs.txt" in persistentDataPath on Save() and on quit.</summary>
    public class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string s_loadedFrom;

        /// <summary>
        /// Unity's Windows player keeps these values in the registry rather than in a file.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                // Changing persistentDataPath reloads from the new folder's file, so values set
                // but not saved before the change are dropped, which Unity has no counterpart for.
                if (s_values == null || s_loadedFrom != path)
                {
                    s_values = Load(path);
                    s_loadedFrom = path;
                }
                return s_values;
            }
        }

        private static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return values;
            }
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Uri.UnescapeDataString(parts[1]);
                string value = Uri.UnescapeDataString(parts[2]);
                switch (parts[0])
                {
                    case "i":
                        values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        values[key] = value;
                        break;
                }
            }
            return values;
        }

        public static void Save()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                text.Append(pair.Value is int ? "i" : "s").Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
        }

        private static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object value) && value is T typed ? typed : defaultValue;
        private static void Set(string key, object value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static string GetString(string key) => Get(key, string.Empty);
        public static void SetString(string key, string value) => Set(key, value ?? string.Empty);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
    }
}

namespace UnityEngine.Profiling
{
    public sealed class Profiler
    {
        private Profiler()
        {
        }

        public static bool enabled { get; set; }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(System.Action<bool> callback);
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    /// <summary>No social service is reached off-device: the local user never signs in and reports fail.</summary>
    public static class Social
    {
        private sealed class LocalUser : ILocalUser
        {
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        }

        public static ILocalUser localUser { get; } = new LocalUser();
        public static void ReportScore(long score, string board, Action<bool> callback) => callback?.Invoke(false);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => callback?.Invoke(false);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
    }

    /// <summary>Nothing is sent anywhere.</summary>
    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) => AnalyticsResult.Ok;
    }
}
