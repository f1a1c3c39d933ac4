// Stand-in for UnityEngine.ScriptableObject (Unity engine): see README.md.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
