// Stand-in for UnityEngine.Material (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    // Holds its properties by id (Shader.PropertyToID); nothing is drawn.
    public class Material : Object
    {
        readonly Dictionary<int, Color> mColors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> mFloats = new Dictionary<int, float>();
        readonly Dictionary<int, Texture> mTextures = new Dictionary<int, Texture>();
        readonly Dictionary<int, Vector2> mTextureOffsets = new Dictionary<int, Vector2>();

        /// <summary>
        /// The shader argument is ignored here, while a Unity material keeps it as its shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Texture mainTexture
        {
            get
            {
                Texture texture;
                return mTextures.TryGetValue(Shader.PropertyToID("_MainTex"), out texture) ? texture : null;
            }
            set { mTextures[Shader.PropertyToID("_MainTex")] = value; }
        }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { mColors[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public Color GetColor(int nameID)
        {
            Color value;
            return mColors.TryGetValue(nameID, out value) ? value : default(Color);
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { mFloats[nameID] = value; }
        public void SetTextureOffset(string name, Vector2 value) { mTextureOffsets[Shader.PropertyToID(name)] = value; }
    }
}
