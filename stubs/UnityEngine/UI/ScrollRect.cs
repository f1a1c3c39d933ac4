// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): see README.md.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// These are only stored here; Unity derives them from content bounds and moves the content
        /// when set.
        /// </summary>
        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }
    }
}
