// Stand-in for UnityEngine.Screen, Resolution, Cursor and CursorLockMode (Unity engine): see README.md.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    // A 1920x1080 desktop; SetResolution holds what is set.
    public sealed class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        public static Resolution currentResolution
        {
            // Always 1920x1080 at 60 Hz in this stub, whatever SetResolution set, unlike Unity,
            // which reports the display's real mode.
            get { return new Resolution { width = 1920, height = 1080, refreshRate = 60 }; }
        }

        /// <summary>
        /// Takes effect at once here; Unity applies the switch after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Clear()
        {
            SetResolution(1920, 1080, true);
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        internal static void Clear()
        {
            visible = true;
            lockState = CursorLockMode.None;
        }
    }
}
