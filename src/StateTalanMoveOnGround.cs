/*
 * Drives a ground-movement animator state. It records itself on the actor while active. While
 * moves are disabled, each update forces layer 0 to weight 0 and layer 1 to weight 1 and sets the
 * context's dontChangeLayerWeight flag. Otherwise it clears that flag and feeds the actor's local
 * velocity and a move flag to the animator.
 */
using UnityEngine;

public class StateTalanMoveOnGround : StateBase {
    private static readonly int IsAimingId = Animator.StringToHash("IsAiming");
    private static readonly int VelocXId = Animator.StringToHash("VelocX");
    private static readonly int VelocYId = Animator.StringToHash("VelocY");
    private static readonly int ShouldMoveId = Animator.StringToHash("ShouldMove");

    bool mIgnoreMoves;

    public override void OnEnter() {
        base.OnEnter();

        mActor.CurrentStateTalanMoveOnGround = this;
    }

    public override void OnExit() {
        base.OnExit();

        // Clears the flag OnUpdate may have set while moves were disabled, so it does not outlive
        // this state.
        mActor.PrimaryAnimContext.dontChangeLayerWeight = false;

        mActor.CurrentStateTalanMoveOnGround = null;
    }

    public override void OnUpdate() {
        if (mActor.PluginState.disableMoves) {
            mAnimator.SetLayerWeight(0, 0f);
            mAnimator.SetLayerWeight(1, 1f);
            mActor.PrimaryAnimContext.dontChangeLayerWeight = true;
        } else {
            mActor.PrimaryAnimContext.dontChangeLayerWeight = false;
            // Converts world velocity into the actor's frame, so x is sideways and z is forward;
            // these become VelocX and VelocY.
            var localSpeed = mActor.transform.InverseTransformDirection(mActor.Velocity);
            mAnimator.SetBool(ShouldMoveId, mActor.PluginState.normalizedSpeed > 0.1f);
            // A 0.1 damp time eases the blend parameters toward the new value over several frames
            // instead of snapping.
            mAnimator.SetFloat(VelocXId, localSpeed.x, 0.1f, Time.deltaTime);
            mAnimator.SetFloat(VelocYId, localSpeed.z, 0.1f, Time.deltaTime);
        }
        mAnimator.SetBool(IsAimingId, mActor.IsEffectivelyAiming);
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
}
