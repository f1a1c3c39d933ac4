// Stand-in for UnityEngine.UI.RawImage (Unity UI): see README.md.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
