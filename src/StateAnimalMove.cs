/*
 * Sets the animator's Speed parameter each update from the actor's smoothed velocity with its
 * vertical part removed.
 */
using UnityEngine;

public class StateAnimalMove : StateBase
{
    private static readonly int SpeedId = Animator.StringToHash("Speed");
    
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Replaces the base update, so OnUpdate and the activity frame numbers are not refreshed
        // here.
        if(this.mActor)
        {
            Vector3 v = mActor.LocalSmoothVelocityFromPlugin;
            v.y = 0.0f;
            // Speed is 1 plus the horizontal speed; for example, velocity (3,5,4) becomes (3,0,4),
            // so Speed is 1+5=6.
            mAnimator.SetFloat(SpeedId, 1.0f + v.magnitude);
        }
    }
    
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
