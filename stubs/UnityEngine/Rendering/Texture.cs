// Stand-in for UnityEngine.Texture and RenderTexture (Unity engine): see README.md.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int mWidth;
        internal int mHeight;

        public int width { get { return mWidth; } }
        public int height { get { return mHeight; } }
    }

    // Holds its size only: nothing is rendered into it.
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            mWidth = width;
            mHeight = height;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always reports success here, as nothing is allocated.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }
    }
}
