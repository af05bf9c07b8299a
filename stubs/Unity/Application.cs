// Stand-in for Unity's Time, Debug, Application and Screen. Game time runs in fixed steps of 1/60 s
// per frame; nothing reads the wall clock.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD;
        internal static double fixedTimeD;

        /// <summary>
        /// Always 1/60 s, where Unity gives the measured duration of the last frame.
        /// </summary>
        public static float deltaTime { get { return 1f / 60; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get { return (float)timeD; } }
        public static float fixedTime { get { return (float)fixedTimeD; } }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            timeD += 1.0 / 60;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Errors and exceptions logged since the host started, for the tests to check.
        /// </summary>
        internal static readonly List<string> Errors = new List<string>();

        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Errors.Add(message + "");
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Errors.Add(exception.ToString());
            Console.Error.WriteLine("Exception: " + exception);
        }
    }

    public static class Application
    {
        internal static string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
        internal static bool quitRequested;

        public static string persistentDataPath { get { return dataFolder; } }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs and sets a flag; a Unity player would close.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }
    }

    public static class Screen
    {
        static bool isFullScreen;

        /// <summary>
        /// Fixed at 1280x720, where Unity reports the current window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }

        public static bool fullScreen
        {
            get { return isFullScreen; }
            set { isFullScreen = value; }
        }

        /// <summary>
        /// The screen stays 1280x720; only the full-screen state is kept.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            isFullScreen = fullscreen;
        }
    }
}
