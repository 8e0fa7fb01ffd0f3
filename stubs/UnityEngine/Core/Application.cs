// Stand-in for the engine's Application and Debug (UnityEngine): a playing, non-editor, release build on this machine;
// the game's data beside the program (Assets), saved data in a settable folder. Debug writes to the console.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Portuguese = 28, Russian = 30, Spanish = 34, Thai = 36,
        ChineseSimplified = 40, ChineseTraditional = 41
    }

    public static class Application
    {
        static string saves = Path.Combine(AppContext.BaseDirectory, "PersistentData");

        public static bool isPlaying => true;
        // The host may set it (a device running from its expansion file names that file).
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // The device's language; the host may set it.
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        // Made when first asked for.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(saves); return saves; }
            set => saves = value;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;

        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogError(object message) => Log("Error: " + message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => LogError(exception);
    }
}
