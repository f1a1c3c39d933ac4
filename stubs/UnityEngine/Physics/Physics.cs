// Stand-in for UnityEngine.Physics (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    // Queries against the active, enabled colliders of the scene (no simulation). Triggers are hit, as by Unity's default.
    public class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hitInfo;
            return Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in EngineColliders(layerMask))
            {
                Vector3 closest;
                if (collider.EngineClosestPoint(position, out closest) && (closest - position).sqrMagnitude <= radius * radius)
                {
                    found.Add(collider);
                }
            }
            return found.ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Quaternion inverse = Quaternion.Inverse(orientation);
            foreach (Collider collider in EngineColliders(layerMask))
            {
                // Alternating projections between two convex shapes meet when the shapes overlap.
                Vector3 p = center;
                Vector3 q;
                for (int i = 0; i < 32 && collider.EngineClosestPoint(p, out q); i++)
                {
                    Vector3 l = inverse * (q - center);
                    l = new Vector3(Mathf.Clamp(l.x, -halfExtents.x, halfExtents.x), Mathf.Clamp(l.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(l.z, -halfExtents.z, halfExtents.z));
                    p = center + orientation * l;
                    if ((p - q).sqrMagnitude < 1e-6f)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float length = direction.magnitude;
            if (!(length > 0f))
            {
                return false;
            }
            Vector3 dir = direction / length;
            bool found = false;
            foreach (Collider collider in EngineColliders(layerMask))
            {
                float distance;
                Vector3 normal;
                if (collider.EngineRaycast(origin, dir, radius, out distance, out normal) && distance <= maxDistance && (!found || distance < hitInfo.m_Distance))
                {
                    found = true;
                    hitInfo.m_Collider = collider;
                    hitInfo.m_Distance = distance;
                    hitInfo.m_Normal = normal;
                    hitInfo.m_Point = origin + dir * distance - normal * radius;
                }
            }
            return found;
        }

        // The enabled colliders of the player loop's active GameObjects in the mask's layers.
        static IEnumerable<Collider> EngineColliders(int layerMask)
        {
            foreach (GameObject go in PlayerLoop.s_GameObjects)
            {
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component component in go.m_Components)
                {
                    Collider collider = component as Collider;
                    if (collider != null && collider.enabled)
                    {
                        yield return collider;
                    }
                }
            }
        }
    }
}
