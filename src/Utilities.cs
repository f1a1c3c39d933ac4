using System.Collections.Generic;
using UnityEngine;

public static class Utilities
{
    // Squared distance in the horizontal (XZ) plane.
    public static float DistanceSquare2D(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    // Adds every descendant of root (not root itself), depth first.
    public static void ListAllChildTransforms(Transform root, List<Transform> result)
    {
        foreach (Transform child in root)
        {
            result.Add(child);
            ListAllChildTransforms(child, result);
        }
    }

    // Replaces the local position and rotation by their inverse: the parent's pose seen from this transform.
    public static Transform InvertLocal(this Transform transform)
    {
        Quaternion inverse = Quaternion.Inverse(transform.localRotation);
        transform.localPosition = inverse * -transform.localPosition;
        transform.localRotation = inverse;
        return transform;
    }

    public static void SetSizeWithCurrentAnchors(this Transform transform, RectTransform.Axis axis, float size)
    {
        ((RectTransform)transform).SetSizeWithCurrentAnchors(axis, size);
    }
}
