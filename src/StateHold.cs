/*
 * Each update while a gun is held, sets the heavy-weapon animator values and moves the aim IK
 * weight toward 1 when effectively aiming, or toward 0 otherwise, at 3 per second. It mirrors that
 * weight onto the "Aiming" layer and aims the IK from the gun toward a point fixed relative to
 * Gorgor.
 */
using UnityEngine;

public class StateHold : StateBase {
    private int mAimingLayerId;

    public override void OnFirstEnter()
    {
        base.OnFirstEnter();
        mAimingLayerId = mAnimator.GetLayerIndex("Aiming");
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (mActor.CurrentGun)
        {
            mAnimator.SetFloat(StateMoveBase.HasLigthWeaponId, 0f);
            mAnimator.SetFloat(StateAim.HeavyAimingId, 1f);
            mAnimator.SetBool(StateMoveBase.IsAimingId, mActor.IsEffectivelyAiming);

            float targetIkWeight = mActor.IsEffectivelyAiming ? 1f : 0f;

            mActor.AimIkWeight = Mathf.MoveTowards(mActor.AimIkWeight, targetIkWeight, Time.deltaTime * 3f);
            mAnimator.SetLayerWeight(mAimingLayerId, mActor.AimIkWeight);
            mActor.LinkedAimIk.solver.transform = mActor.CurrentGun.transform;
            
            // The aim point is 10 units up and 100 units behind Gorgor in Gorgor's local space.
            mActor.LinkedAimIk.solver.target.position = Actor.Gorgor.transform.TransformPoint(new Vector3(0f, 10f, -100f));
        }
    }
}
