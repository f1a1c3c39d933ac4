// Stand-in for UnityEngine.Collider and PhysicMaterial (Unity engine): see README.md.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial material { get; set; }

        // Geometry for the Physics queries, in world space. `inflate` widens the shape by a radius (sphere casts).
        // A collider without geometry (MeshCollider: no mesh data here) is never hit.
        internal virtual bool EngineRaycast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool EngineClosestPoint(Vector3 point, out Vector3 closest)
        {
            closest = point;
            return false;
        }

        internal Rigidbody EngineAttachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        // Lengths of the world axes of the transform (its scale).
        internal Vector3 EngineScale
        {
            get
            {
                Transform t = transform;
                return new Vector3(t.TransformVector(Vector3.right).magnitude, t.TransformVector(Vector3.up).magnitude, t.TransformVector(Vector3.forward).magnitude);
            }
        }
    }

    public class PhysicMaterial : Object
    {
    }
}
