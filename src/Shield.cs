using UnityEngine;

// The Cutter's energy shield: an ellipsoid (the unit sphere of its transform scaled by Radius) that flashes when hit.
public class Shield : MonoBehaviour
{
    public float Radius = 0.5f;
    public float ShowDuration = 0.5f;

    private float mShowTime = float.MinValue;

    public void Show()
    {
        mShowTime = Time.time;
        gameObject.SetActive(true);
    }

    // The point of the shield's surface on the line from its centre to worldPosition.
    public Vector3 Snap(Vector3 worldPosition)
    {
        Vector3 local = transform.InverseTransformPoint(worldPosition);
        if (local == Vector3.zero)
            local = Vector3.forward;
        return transform.TransformPoint(local.normalized * Radius);
    }

    private void Update()
    {
        if (Time.time - mShowTime > ShowDuration)
            gameObject.SetActive(false);
    }
}
