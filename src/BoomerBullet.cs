using UnityEngine;

public class BoomerBullet : CollidingBullets
{
    public GameObject[] Representations;

    Vector3 mLastFramePosition;
    LayerMask mGroundCheckLayerMask;

    protected override void Start()
    {
        base.Start();

        // Enable the correct representation for this level of projectile
        for (int i = 0; i < 3; ++i)
        {
            Representations[i].SetActive(i == WeaponManager.Instance.CurrentPlayerWeaponLevel);
        }

        mLastFramePosition = transform.position;

        mGroundCheckLayerMask = LayerMask.GetMask("Static Environment - far clipping", "Static Environment - medium clipping", "Static Environment - ignored by carts", "Static Environment - indoor");
    }

    protected override void Update()
    {
        base.Update();

        // Project the bullet impact position on the ground.
        // We want this to be consistent with the trajectory visualization made by the gun.
        if (transform.position.y < mLastFramePosition.y)
        {
            RaycastHit layerCastHit;
            Vector3 delta = transform.position - mLastFramePosition;
            if (Physics.Raycast(mLastFramePosition - delta * 0.5f, delta.normalized, out layerCastHit, delta.magnitude * 1.5f, mGroundCheckLayerMask))
            {
                transform.position = layerCastHit.point;
            }
        }

        mLastFramePosition = transform.position;
    }
}
