// Stand-in for UnityEngine.Collision (Unity engine): see README.md.
namespace UnityEngine
{
    // Nothing simulates contacts, so the engine never makes one; it holds the other body's object.
    public class Collision
    {
        // Stand-in only: the contact with that object that the engine would report (sent as OnCollisionEnter).
        public Collision(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; internal set; }
    }
}
