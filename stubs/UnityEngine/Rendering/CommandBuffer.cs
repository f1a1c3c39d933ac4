// Stand-in for UnityEngine.Rendering's CommandBuffer, CameraEvent, RenderTargetIdentifier and BuiltinRenderTextureType (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    // Records its blits; nothing executes them.
    public class CommandBuffer
    {
        internal readonly List<KeyValuePair<RenderTargetIdentifier, RenderTargetIdentifier>> blits = new List<KeyValuePair<RenderTargetIdentifier, RenderTargetIdentifier>>();

        public string name { get; set; }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
            blits.Add(new KeyValuePair<RenderTargetIdentifier, RenderTargetIdentifier>(source, dest));
        }

        public void Release()
        {
            blits.Clear();
        }
    }

    public enum CameraEvent
    {
        AfterImageEffects = 19
    }

    public enum BuiltinRenderTextureType
    {
        CurrentActive = 1
    }

    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType mType;
        readonly Texture mTexture;

        RenderTargetIdentifier(BuiltinRenderTextureType type, Texture texture)
        {
            mType = type;
            mTexture = texture;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type, null); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(0, tex); }
    }
}
