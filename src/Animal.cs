/*
 * Base for creatures driven by a native plugin: bullet hits are passed to native collision, and
 * subclasses apply plugin update commands.
 */
using System;
using UnityEngine;

public abstract class Animal : MonoBehaviour
{
    [NonSerialized]
    public OutcastBridge.ObjectInstance ObjectInstance;

    [NonSerialized]
    public IntPtr pPMesh;

    public virtual void OnCollideWithBullet(CollidingBullets bullet, ref RaycastHit hit)
    {
        // Hits are ignored until a native mesh pointer is assigned.
        if (pPMesh != IntPtr.Zero)
        {
            Vector3 point = hit.point;
            OutcastBridge.CollideBulletWithObject(bullet.pOBullet, (int)bullet.Owner.CurrentGun.ObjectType, pPMesh, ref point);
        }
    }

    public abstract void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate cmd);
}
