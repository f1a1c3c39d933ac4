// Stand-in for UnityEngine.Application, RuntimePlatform and ThreadPriority (Unity engine): see README.md.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        PS4 = 25,
        XboxOne = 27
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    // The data folders lie under the folder named by OUTCAST_DATA, or the working directory; each is created when asked for.
    public class Application
    {
        public static string dataPath { get { return Folder("Data"); } }
        public static string streamingAssetsPath { get { return Folder(Path.Combine("Data", "StreamingAssets")); } }
        public static string persistentDataPath { get { return Folder("Persistent"); } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("OUTCAST_DATA");
                return Path.GetFullPath(string.IsNullOrEmpty(root) ? Directory.GetCurrentDirectory() : root);
            }
        }

        private static string Folder(string relative)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(path);
            return path;
        }

        // OnApplicationQuit runs at the end of the frame; PlayerLoop.QuitRequested then tells the host.
        public static void Quit()
        {
            PlayerLoop.RequestQuit();
        }

        // No image is rendered: an empty file stands for the screenshot.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Root, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[0]);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            CaptureScreenshot(filename);
        }

        internal static void Clear()
        {
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
        }
    }
}
