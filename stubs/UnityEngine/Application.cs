// Stand-in for Unity engine's Application, Debug, Time, Input, SystemInfo and the Android/WWW helpers: settings of this
// machine come from environment variables, read at each access.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Assert (1) is not declared here.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    // Unity's SystemLanguage names (SEABATTLE_SYSTEM_LANGUAGE takes any of them).
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Always false here, whereas Unity gives true inside the Editor.
        /// </summary>
        public static bool isEditor => false;

        /// <summary>
        /// Taken from SEABATTLE_DATA_PATH, else from a SeaBattle folder under HOME or the temp
        /// folder, and created on each read; Unity gives a fixed per-platform folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SEABATTLE_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    string home = Environment.GetEnvironmentVariable("HOME");
                    path = string.IsNullOrEmpty(home)
                        ? Path.Combine(Path.GetTempPath(), "SeaBattle")
                        : Path.Combine(home, ".local", "share", "SeaBattle");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Read from SEABATTLE_SYSTEM_LANGUAGE, with English as the default, not from the operating
        /// system as in Unity.
        /// </summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse(Environment.GetEnvironmentVariable("SEABATTLE_SYSTEM_LANGUAGE"), out SystemLanguage language) &&
            Enum.IsDefined(typeof(SystemLanguage), language)
                ? language
                : SystemLanguage.English;

        /// <summary>
        /// Read from SEABATTLE_INTERNET, defaulting to NotReachable, instead of from the device's
        /// network state as in Unity.
        /// </summary>
        public static NetworkReachability internetReachability =>
            Enum.TryParse(Environment.GetEnvironmentVariable("SEABATTLE_INTERNET"), out NetworkReachability reachability) &&
            Enum.IsDefined(typeof(NetworkReachability), reachability)
                ? reachability
                : NetworkReachability.NotReachable;

        // StandIn.Version, else the game assembly's [AssemblyMetadata("UnityEngine.Application.version", ...)].
        public static string version =>
            StandIn.Version ?? AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes<AssemblyMetadataAttribute>())
                .FirstOrDefault(m => m.Key == "UnityEngine.Application.version")?.Value ?? string.Empty;

        /// <summary>
        /// Opens nothing: the URL is only recorded and logged, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            StandIn.LastOpenedUrl = url;
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>
        /// Only sets a flag, whereas Unity's Quit ends the player.
        /// </summary>
        public static void Quit()
        {
            StandIn.QuitRequested = true;
        }

        static bool dispatching;

        // A message logged by a logMessageReceived handler is printed but not sent to the handlers again (as Unity).
        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null || dispatching)
            {
                return;
            }
            dispatching = true;
            try
            {
                handlers(condition, stackTrace, type);
            }
            finally
            {
                dispatching = false;
            }
        }

        internal static void ClearLogHandlers()
        {
            logMessageReceived = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");

        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");

        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
            Application.Raise($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? string.Empty, LogType.Exception);
        }

        static void Write(LogType type, string message)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            // Plain logs reach the handlers with an empty stack trace, whereas Unity normally
            // includes one.
            string stackTrace = type == LogType.Log ? string.Empty : new StackTrace(2, true).ToString();
            Application.Raise(message, stackTrace, type);
        }
    }

    public static class Time
    {
        static float timeScaleValue = 1f;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = Math.Max(0f, value); }
        }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScaleValue;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            timeScaleValue = 1f;
        }
    }

    /// <summary>
    /// Only three keys are declared here; Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27,
        RightArrow = 275,
        LeftArrow = 276,
    }

    // Input as set by the frame driver (StandIn.SetKey/SetMouse/SetAcceleration); mouse button 0 only.
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static bool mouseHeld;
        static bool mouseDown;
        static bool mouseUp;

        public static Vector3 mousePosition { get; private set; }

        public static Vector3 acceleration { get; private set; }

        public static bool GetKey(KeyCode key) => keys.Contains(key);

        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                keys.Add(key);
            }
            else
            {
                keys.Remove(key);
            }
        }

        internal static void SetMouse(Vector3 position, bool down)
        {
            mousePosition = position;
            mouseDown |= down && !mouseHeld;
            mouseUp |= !down && mouseHeld;
            mouseHeld = down;
        }

        internal static void SetAcceleration(Vector3 value) => acceleration = value;

        // The press and release edges last one frame.
        internal static void EndFrame()
        {
            mouseDown = false;
            mouseUp = false;
        }

        internal static void Reset()
        {
            keys.Clear();
            mouseHeld = false;
            EndFrame();
            mousePosition = Vector3.zero;
            acceleration = Vector3.zero;
        }
    }

    public static class SystemInfo
    {
        // The stand-in's accelerometer is StandIn.SetAcceleration.
        public static bool supportsAccelerometer => true;

        /// <summary>
        /// A SHA-1 of the machine and user names, not a device identifier as in Unity.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Gives the architecture and core count, whereas Unity reports the processor's model name.
        /// </summary>
        public static string processorType => $"{RuntimeInformation.ProcessArchitecture} ({Environment.ProcessorCount} cores)";
    }

    // Off Android there is no Java VM: creating one throws, as Unity's does outside Android.
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw NoJava(className);
        }

        public T Call<T>(string methodName, params object[] args) => throw NoJava(methodName);

        public void Call(string methodName, params object[] args) => throw NoJava(methodName);

        public T CallStatic<T>(string methodName, params object[] args) => throw NoJava(methodName);

        public T GetStatic<T>(string fieldName) => throw NoJava(fieldName);

        public void Dispose()
        {
        }

        static PlatformNotSupportedException NoJava(string name) =>
            new PlatformNotSupportedException($"AndroidJavaObject ({name}): Java is only available on Android.");
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }

    public sealed class WWW : CustomYieldInstruction
    {
        WWW()
        {
        }

        /// <summary>
        /// Never waits, and the private constructor allows no request, unlike Unity's WWW, which
        /// downloads.
        /// </summary>
        public override bool keepWaiting => false;

        // As Unity's: UTF-8, percent-encoded, spaces as '+'.
        public static string EscapeURL(string s) => Uri.EscapeDataString(s).Replace("%20", "+");
    }
}
