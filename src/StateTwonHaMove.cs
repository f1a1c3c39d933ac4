/*
 * Each state update sets the animator's Speed to the actor's smoothed local velocity length with y
 * zeroed, so vertical motion is ignored.
 */
using UnityEngine;

public class StateTwonHaMove : StateBase {
    private static readonly int SpeedId = Animator.StringToHash("Speed");

    public StateTwonHaMove() {
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        var speed = mActor.LocalSmoothVelocityFromPlugin;
        speed.y = 0f;
        mAnimator.SetFloat(SpeedId, speed.magnitude);
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
}
