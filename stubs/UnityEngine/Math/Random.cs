// Stand-in for UnityEngine.Random (Unity engine): see README.md.
namespace UnityEngine
{
    public sealed class Random
    {
        /// <summary>
        /// Draws come from System.Random, not Unity's generator, and no InitState seeds it here.
        /// </summary>
        private static System.Random generator = new System.Random();

        // In [0, 1], both ends included, as Unity.
        public static float value
        {
            get { return (float)(generator.Next(0x1000001) / (double)0x1000000); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? generator.Next(min, max) : min - generator.Next(0, min - max);
        }
    }
}
