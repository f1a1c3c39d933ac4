/*
 * Shows the HUD scope only while aiming, while CutterSniping is set and while the camera is in
 * scope mode. mShowScope tracks what the HUD shows, so ShowScope is called only when that changes.
 */
using UnityEngine;

public class DartGun : Gun
{
    public bool CutterSniping;

    private bool mAiming;
    private bool mShowScope;

    public override void AimingStart(ref OutcastBridge.cmdActorUpdate actorUpdate)
    {
        mAiming = true;
        mShowScope = false;
    }

    public override void AimingStop(ref OutcastBridge.cmdActorUpdate actorUpdate)
    {
        mAiming = false;
        CutterSniping = false;
    }

    private void OnDisable()
    {
        if (mShowScope)
            HUD.Instance.ShowScope(false);
        mShowScope = false;
        mAiming = false;
        CutterSniping = false;
    }

    private void Update()
    {
        if (mAiming && CutterSniping && Cameraman.Instance.IsInScopeMode)
        {
            if (!mShowScope)
            {
                HUD.Instance.ShowScope(true);
                mShowScope = true;
            }
        }
        else
        {
            // If any condition drops, aiming and sniping are both cleared. The scope then needs a
            // new AimingStart and CutterSniping before it reopens.
            if (mShowScope)
            {
                HUD.Instance.ShowScope(false);
                mShowScope = false;
                mAiming = false;
                CutterSniping = false;
            }
        }
    }
}
