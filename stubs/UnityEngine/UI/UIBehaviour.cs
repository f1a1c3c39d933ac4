// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): see README.md.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
