// Stand-in for UnityEngine.BoxCollider (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        static float[] Axes(Vector3 v)
        {
            return new float[] { v.x, v.y, v.z };
        }

        // Slab test in the box's local space; the parameter stays a world distance since the mapping is affine.
        internal override bool EngineRaycast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Transform t = transform;
            float[] o = Axes(t.InverseTransformPoint(origin));
            float[] d = Axes(t.InverseTransformVector(direction));
            float[] scale = Axes(EngineScale);
            float[] c = Axes(center);
            float[] s = Axes(size);
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (scale[i] == 0f)
                {
                    return false;
                }
                // For a sphere cast each half-extent grows by the radius, so the box stays a box
                // with square corners instead of the rounded shape that Unity sweeps. Near an edge
                // or corner this can report a hit where Unity would miss.
                float half = Math.Abs(s[i]) * 0.5f + inflate / scale[i];
                if (d[i] == 0f)
                {
                    if (Math.Abs(o[i] - c[i]) > half)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (c[i] - half - o[i]) / d[i];
                float t1 = (c[i] + half - o[i]) / d[i];
                if (t0 > t1)
                {
                    float swap = t0;
                    t0 = t1;
                    t1 = swap;
                }
                if (t0 > enter)
                {
                    enter = t0;
                    axis = i;
                }
                exit = Math.Min(exit, t1);
            }
            // An origin inside the box is no hit, as in Unity.
            if (axis < 0 || enter < 0f || enter > exit)
            {
                return false;
            }
            float sign = d[axis] > 0f ? -1f : 1f;
            Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            normal = t.rotation * n;
            distance = enter;
            return true;
        }

        internal override bool EngineClosestPoint(Vector3 point, out Vector3 closest)
        {
            Transform t = transform;
            Vector3 p = t.InverseTransformPoint(point);
            Vector3 h = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            Vector3 min = center - h;
            Vector3 max = center + h;
            p = new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
            closest = t.TransformPoint(p);
            return true;
        }
    }
}
