/*
 * Places a rope from a plugin update: it is activated, sits at the origin, faces the end point,
 * and is stretched along local Z.
 */
using UnityEngine;
using static OutcastBridge;

public class Rope : Prop
{
    public void UpdateFromPlugin(ref cmdRopeUpdate update)
    {
        if (ObjectInstance != null)
        {
            ObjectInstance.updateTransformEnabled = false;
        }
        gameObject.SetActive(true);

        var deltaDistance = update.end - update.origin;

        transform.SetPositionAndRotation(update.origin, Quaternion.LookRotation(deltaDistance.normalized));

        // For example, origin (0,0,0) and end (0,3,4) give a length of 5, so the Z scale is 5.
        transform.localScale = new Vector3(1, 1, deltaDistance.magnitude);
    }
}
