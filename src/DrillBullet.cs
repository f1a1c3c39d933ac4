/*
 * Spins the bullet about its local z axis at 1600 degrees per second, after the base bridge update
 * has placed it.
 */
using System;
using UnityEngine;

public class DrillBullet : TallanBullet
{
    private const float RotationSpeed = 1600.0f;

    private Single  mAngle;

    public override void OnPostOutcastBridgeUpdate()
    {
        base.OnPostOutcastBridgeUpdate();

        var     euler = transform.localEulerAngles;
        euler.z = mAngle;
        transform.localEulerAngles = euler;
        mAngle += RotationSpeed * Time.deltaTime;
    }
}
