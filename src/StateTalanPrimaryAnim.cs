/*
 * Animator state applying the animator's built-in root motion each move.
 */
using UnityEngine;

public class StateTalanPrimaryAnim : StateBase {

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        animator.ApplyBuiltinRootMotion();
    }
}
