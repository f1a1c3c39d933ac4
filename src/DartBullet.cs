/*
 * Starts each dart at the camera position and passes that position to the bridge for this bullet.
 */
using UnityEngine;

public class DartBullet : CollidingBullets
{
    protected override void Start()
    {
        base.Start();

        var     cameraPosition = Cameraman.Instance.Camera.transform.position;
        transform.position = cameraPosition;
        OutcastBridge.SetDartPosition(pOBullet, ref cameraPosition);
    }
}
