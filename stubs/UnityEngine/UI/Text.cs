// Stand-in for UnityEngine.UI.Text (Unity UI): see README.md.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = string.Empty;
    }
}
