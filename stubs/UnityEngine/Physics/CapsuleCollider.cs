// Stand-in for UnityEngine.CapsuleCollider (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    // Along the local Y axis (Unity's default direction).
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // The world segment and radius of the capsule.
        void EngineShape(out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = transform;
            Vector3 scale = EngineScale;
            r = Math.Abs(radius) * Math.Max(scale.x, scale.z);
            float inner = Math.Max(0f, Math.Abs(height) * scale.y * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 up = t.rotation * Vector3.up;
            a = c - up * inner;
            b = c + up * inner;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            return len2 == 0f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float disc = b * b - (m.sqrMagnitude - r * r);
            t = disc < 0f ? 0f : -b - (float)Math.Sqrt(disc);
            return disc >= 0f && t >= 0f;
        }

        internal override bool EngineRaycast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 a, b;
            float r;
            EngineShape(out a, out b, out r);
            r += inflate;
            // An origin inside the capsule is no hit, as in Unity.
            if ((origin - ClosestOnSegment(a, b, origin)).sqrMagnitude <= r * r)
            {
                return false;
            }
            float t;
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 0f)
            {
                axis /= len;
                Vector3 ao = origin - a;
                Vector3 dp = direction - axis * Vector3.Dot(direction, axis);
                Vector3 op = ao - axis * Vector3.Dot(ao, axis);
                float qa = dp.sqrMagnitude;
                float qb = Vector3.Dot(op, dp);
                float disc = qb * qb - qa * (op.sqrMagnitude - r * r);
                if (qa > 0f && disc >= 0f)
                {
                    t = (-qb - (float)Math.Sqrt(disc)) / qa;
                    float s = Vector3.Dot(ao + direction * t, axis);
                    if (t >= 0f && s >= 0f && s <= len)
                    {
                        distance = t;
                    }
                }
            }
            if (RaySphere(origin, direction, a, r, out t) && t < distance)
            {
                distance = t;
            }
            if (RaySphere(origin, direction, b, r, out t) && t < distance)
            {
                distance = t;
            }
            if (float.IsPositiveInfinity(distance))
            {
                return false;
            }
            Vector3 hit = origin + direction * distance;
            normal = (hit - ClosestOnSegment(a, b, hit)).normalized;
            return true;
        }

        internal override bool EngineClosestPoint(Vector3 point, out Vector3 closest)
        {
            Vector3 a, b;
            float r;
            EngineShape(out a, out b, out r);
            Vector3 s = ClosestOnSegment(a, b, point);
            Vector3 v = point - s;
            float m = v.magnitude;
            closest = m <= r ? point : s + v * (r / m);
            return true;
        }
    }
}
