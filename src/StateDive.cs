/*
 * Drives a dive. The foot collider is off on entry. The first action animation event turns it back
 * on and marks the descent. The second event freezes the animation while the actor is above
 * WaterAltitude, and OnUpdate unfreezes it once the actor is below. While the animation is frozen,
 * the rigidbody keeps the last root-motion velocity plus a forward push. A collision during the
 * descent ends the plugin action, fires Exit and moves the body back to its last position before
 * contact. OnExit ends the action only if a collision has not already done so.
 */
using UnityEngine;

public class StateDive : StateBase
{
    private Vector3 mLastVelocity;
    private int mAnimEventNumber;
    private bool mCollided;
    private bool mDescending;
    private Vector3 mLastNonCollidingPosition;

    public override void OnEnter()
    {
        base.OnEnter();
        mActor.CurrentStateDive = this;
        mActor.FootCollider.enabled = false;
        mDescending = false;
        mLastNonCollidingPosition = mActor.transform.position;
        mAnimEventNumber = 0;
        mCollided = false;
    }

    public override void OnExit()
    {
        base.OnExit();
        mActor.CurrentStateDive = null;
        mActor.FootCollider.enabled = true;
        mDescending = false;

        if (!mCollided)
        {
            mActor.EndCurrentPluginAction(false);
        }
    }

    public void OnActionAnimEvent()
    {
        // Events are counted from entry, and any event after the second does nothing.
        switch (++mAnimEventNumber)
        {
            case 1:
                mActor.FootCollider.enabled = true;
                mDescending = true;
                break;
            case 2:
                if (mActor.WaterAltitude < mActor.transform.position.y)
                {
                    mAnimator.speed = 0f;
                }
                break;
        }
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (mActor.WaterAltitude > mActor.transform.position.y)
        {
            mAnimator.speed = 1f;
        }

        mActor.FootCollider.material = mActor.BodyPhysicMaterial;

        // Recording stops after a collision, so the position OnCollision restored stays the last
        // point before contact.
        if (!mCollided)
        {
            mLastNonCollidingPosition = mActor.transform.position;
        }
    }

    public void OnCollision()
    {
        if (mDescending)
        {
            mCollided = true;
            mActor.EndCurrentPluginAction(false);
            mActor.LinkedAnimator.SetTrigger("Exit");
            mActor.LinkedRigidbody.position = mLastNonCollidingPosition;
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateMove(animator, stateInfo, layerIndex);

        // A speed of exactly 1 means the animation is playing. The velocity is captured only then,
        // so the frozen phase reuses the last real value.
        if (mAnimator.speed == 1f)
        {
            mAnimator.ApplyBuiltinRootMotion();

            mLastVelocity = mAnimator.velocity;
        }
        else {
            // For example, a last velocity of (0,-3,4) while facing +z gives (0,-3,6).
            mActor.LinkedRigidbody.velocity = mLastVelocity + mActor.transform.forward * 2f;
        }
    }
}
