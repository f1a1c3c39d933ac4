// Stand-in for UnityEngine.EventSystems.BaseInputModule, PointerInputModule and StandaloneInputModule (Unity UI): see README.md.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }
}
