// Stand-in for UnityEngine.Light and LightShadows (Unity engine): see README.md.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public enum LightShadows
    {
        None = 0,
        Soft = 2
    }
}
