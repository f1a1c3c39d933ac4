using UnityEngine;

// A box area in the object's local space (Center, Size): Update tells whether TransformToCheck is in it.
public class AreaChecker : MonoBehaviour
{
    public Vector3 Center;
    public Vector3 Size = Vector3.one;

    [System.NonSerialized]
    public Transform TransformToCheck;

    [System.NonSerialized]
    public bool InArea;

    protected virtual void Update()
    {
        InArea = false;
        if (!TransformToCheck)
            return;
        Vector3 local = transform.InverseTransformPoint(TransformToCheck.position) - Center;
        InArea = Mathf.Abs(local.x) <= Size.x * 0.5f && Mathf.Abs(local.y) <= Size.y * 0.5f && Mathf.Abs(local.z) <= Size.z * 0.5f;
    }
}
