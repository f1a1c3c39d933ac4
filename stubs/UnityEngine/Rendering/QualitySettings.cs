// Stand-in for UnityEngine.QualitySettings and its enums (Unity engine): see README.md.
namespace UnityEngine
{
    // Holds what is set. The level names are the three the scripts know (Cameraman.DistanceSetting);
    // the game's own quality levels are project settings that are not here.
    public sealed class QualitySettings : Object
    {
        static readonly string[] sNames = { "Good", "Beautiful", "Fantastic" };
        static int sLevel = sNames.Length - 1;

        QualitySettings()
        {
        }

        public static string[] names { get { return (string[])sNames.Clone(); } }

        public static int GetQualityLevel() { return sLevel; }

        /// <summary>
        /// Only the index is kept, and applyExpensiveChanges is ignored. The settings below keep
        /// their values, while Unity loads the chosen level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            sLevel = Mathf.Clamp(index, 0, sNames.Length - 1);
        }

        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 150f;
        public static float shadowCascade2Split { get; set; } = 1f / 3f;
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public enum ShadowProjection
    {
        CloseFit = 0,
        StableFit = 1
    }

    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum ShadowResolution
    {
        Low = 0,
        Medium = 1,
        High = 2,
        VeryHigh = 3
    }
}
