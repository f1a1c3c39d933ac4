// Stand-in for UnityEngine.Collision (Unity engine): see README.md.
namespace UnityEngine
{
    // Nothing simulates contacts, so the engine never makes one; it holds the other body's object.
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
    }
}
