// Stand-in for UnityEngine.MeshCollider (Unity engine): see README.md.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }
}
