// Stand-in for the Unity engine (UnityEngine): Application. The paths lie under the data folder set with
// EngineLoop.SetDataFolder (by the start or a test; until then a "GameData" folder beside the program):
// dataPath = <root>/Data, streamingAssetsPath = <root>/Data/StreamingAssets, persistentDataPath = <root>/persistent,
// temporaryCachePath = <root>/cache. Quit() is handled by the frame loop at the end of the frame: every
// wantsToQuit handler is asked, and if none refuses, OnApplicationQuit is sent, `quitting` raised, all objects are
// destroyed and EngineLoop.IsQuitting becomes true. OpenURL opens nothing; it records the address (EngineLoop.OpenedUrls).
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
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
        WebGLPlayer = 17,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        internal static bool s_Focused = true;

        public static string dataPath { get { return EngineLoop.DataPath; } }
        public static string streamingAssetsPath { get { return EngineLoop.StreamingAssetsPath; } }
        public static string persistentDataPath { get { return EngineLoop.PersistentDataPath; } }
        public static string temporaryCachePath { get { return EngineLoop.TemporaryCachePath; } }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isFocused { get { return s_Focused; } }

        public static int targetFrameRate { get; set; } = -1;

        public static RuntimePlatform platform
        {
            get
            {
                // The value is picked from the host OS alone, so editor, mobile and console values
                // never appear, and any OS other than Windows or macOS reports LinuxPlayer. Unity
                // reports the platform actually running.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                // The language comes from the .NET UI culture, not the OS language Unity reads.
                // The English name is cut before any region, so "French (Canada)" gives French,
                // and a name not in the enum gives Unknown.
                string english = CultureInfo.CurrentUICulture.EnglishName;
                string name = CultureInfo.CurrentUICulture.Name;
                if (name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                {
                    return name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                if (CultureInfo.CurrentUICulture.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
                string neutral = english;
                int paren = neutral.IndexOf(" (", StringComparison.Ordinal);
                if (paren > 0) neutral = neutral.Substring(0, paren);
                if (neutral == "Norwegian Bokmål" || neutral == "Norwegian Nynorsk") neutral = "Norwegian";
                SystemLanguage lang;
                if (Enum.TryParse(neutral, out lang)) return lang;
                return SystemLanguage.Unknown;
            }
        }

        public static void Quit() { EngineLoop.RequestQuit(); }

        public static void OpenURL(string url)
        {
            lock (EngineLoop.OpenedUrls) EngineLoop.OpenedUrls.Add(url);
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            Raise(logMessageReceivedThreaded, condition, stackTrace, type);
            // Both events fire on the logging thread, the threaded one first. Unity raises
            // logMessageReceived only for messages logged on the main thread.
            Raise(logMessageReceived, condition, stackTrace, type);
        }

        private static void Raise(LogCallback handlers, string condition, string stackTrace, LogType type)
        {
            if (handlers == null) return;
            foreach (LogCallback h in handlers.GetInvocationList())
            {
                try
                {
                    h(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    // not logged again through Debug: that would call the failing handler again
                    if (EngineLoop.LogToConsole) Console.WriteLine("Exception in a log handler: " + e);
                }
            }
        }

        /// <summary>Asks every wantsToQuit handler; false if one refuses.</summary>
        internal static bool AskWantsToQuit()
        {
            Func<bool> handlers = wantsToQuit;
            if (handlers == null) return true;
            bool allow = true;
            foreach (Func<bool> h in handlers.GetInvocationList())
            {
                try
                {
                    if (!h()) allow = false;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return allow;
        }

        internal static void RaiseQuitting()
        {
            Action q = quitting;
            if (q == null) return;
            try
            {
                q();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
