// Stand-in for UnityEngine.Application (a standalone player that is always playing).
using System;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public static class Application
    {
        internal static bool quitRequested;
        internal static bool quitMessageSent;

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string persistentDataPath { get; internal set; } = "";
        public static string productName { get; internal set; } = "NorlaNia";
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        internal static string lastOpenedURL;

        public static void Quit()
        {
            quitRequested = true;
        }

        /// <summary>
        /// exitCode is ignored in this stub, while in Unity's player it becomes the process exit
        /// code.
        /// </summary>
        public static void Quit(int exitCode)
        {
            quitRequested = true;
        }

        /// <summary>
        /// This stub only records the URL in lastOpenedURL, while Unity opens it with the system's
        /// handler, such as a web browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
        }

        internal static void Reset()
        {
            quitRequested = false;
            quitMessageSent = false;
            lastOpenedURL = null;
            runInBackground = false;
            targetFrameRate = -1;
        }
    }
}
