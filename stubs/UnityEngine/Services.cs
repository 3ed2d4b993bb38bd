// Stand-ins for Unity's static services: Time, Input (state set from outside for the coming
// frames), Debug (to stdout), Application, Screen, Cursor, QualitySettings and the attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // Unity caps deltaTime at Time.maximumDeltaTime. Here the scaled step is used as
            // given, however large dt is.
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, Alpha1, Alpha2, Alpha3, A, C, D, E, F, Q, R, S, W, LeftShift, LeftControl, Mouse0, Mouse1 }

    /// <summary>Keys, mouse buttons and axes as the host or a test sets them.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetMouseButton(int button) => s_held.Contains(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => s_down.Contains(MouseKey(button));
        /// <summary>
        /// Unity throws for an axis name that is not set up and smooths keyboard axes. This stub
        /// returns 0 for any name never set and returns a set value exactly, with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out var v) ? v : 0f;

        /// <summary>
        /// Every button number other than 0 maps to Mouse1 here. Unity reads 1 as the right button
        /// and 2 as the middle one.
        /// </summary>
        private static KeyCode MouseKey(int button) => button == 0 ? KeyCode.Mouse0 : KeyCode.Mouse1;

        /// <summary>Stand-in API: the key goes down on the coming frame and stays held until released.</summary>
        public static void Press(KeyCode key)
        {
            if (s_held.Add(key)) s_down.Add(key);
        }

        /// <summary>Stand-in API: a key (or Mouse0/Mouse1) down for one frame.</summary>
        public static void Tap(KeyCode key)
        {
            s_held.Add(key);
            s_down.Add(key);
            s_tapped.Add(key);
        }

        private static readonly HashSet<KeyCode> s_tapped = new HashSet<KeyCode>();

        public static void Release(KeyCode key) => s_held.Remove(key);

        /// <summary>Stand-in API: an axis value ("Mouse X", "Horizontal", "Mouse ScrollWheel" ...).</summary>
        public static void SetAxis(string axisName, float value) => s_axes[axisName] = value;

        internal static void EndFrame()
        {
            s_down.Clear();
            foreach (var k in s_tapped) s_held.Remove(k);
            s_tapped.Clear();
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_down.Clear();
            s_tapped.Clear();
            s_axes.Clear();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Stand-in API: every logged line, for the host and tests.</summary>
        public static event Action<string, LogType> OnLog;

        public static void Log(object message) => Write(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogWarningFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Warning);
        public static void LogError(object message) => Write(message?.ToString() ?? "Null", LogType.Error);
        public static void LogException(Exception exception) => Write(exception?.ToString() ?? "Null", LogType.Exception);

        private static void Write(string line, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception) lock (Engine.Errors) Engine.Errors.Add(line);
            Console.Out.WriteLine(type == LogType.Log ? line : $"{type}: {line}");
            OnLog?.Invoke(line, type);
        }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Ends the host's loop.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public override string ToString() => $"{width} x {height}";
    }

    /// <summary>
    /// The window: 1920 x 1080 full screen until set; like the Unity player, it keeps the last size
    /// and mode in PlayerPrefs (the Screenmanager keys) and starts with them the next time.
    /// </summary>
    public static class Screen
    {
        private const string WIDTH = "Screenmanager Resolution Width";
        private const string HEIGHT = "Screenmanager Resolution Height";
        private const string FULLSCREEN = "Screenmanager Is Fullscreen mode";

        public static int width => PlayerPrefs.GetInt(WIDTH, 1920);
        public static int height => PlayerPrefs.GetInt(HEIGHT, 1080);
        public static bool fullScreen { get { return PlayerPrefs.GetInt(FULLSCREEN, 1) == 1; } set { PlayerPrefs.SetInt(FULLSCREEN, value ? 1 : 0); } }

        /// <summary>
        /// This is a fixed list of three sizes, while Unity reports the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1600, height = 900 },
            new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            PlayerPrefs.SetInt(WIDTH, width);
            PlayerPrefs.SetInt(HEIGHT, height);
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        public static readonly string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int level { get; private set; } = 5;

        public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1);
        public static int GetQualityLevel() => level;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute() { }
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }
}
