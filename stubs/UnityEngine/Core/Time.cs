// Stand-in for UnityEngine.Time (Unity engine): see README.md.
namespace UnityEngine
{
    // A fixed step of 1/60 s a frame; realtimeSinceStartup counts frames too (unscaled), so runs are repeatable.
    public class Time
    {
        internal const float kStep = 1f / 60f;
        internal static double s_Time;
        internal static double s_FixedTime;
        internal static double s_Realtime;
        internal static bool s_InFixedUpdate;

        public static float deltaTime { get { return s_InFixedUpdate ? kStep : kStep * timeScale; } }
        public static float fixedDeltaTime { get { return kStep; } }
        public static float time { get { return (float)s_Time; } }
        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            s_Time += kStep * timeScale;
            s_Realtime += kStep;
        }

        internal static void Clear()
        {
            s_Time = 0;
            s_FixedTime = 0;
            s_Realtime = 0;
            s_InFixedUpdate = false;
            timeScale = 1f;
        }
    }
}
