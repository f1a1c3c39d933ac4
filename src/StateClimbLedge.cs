/*
 * Moves an actor onto a ledge. On entry it switches off the collider and rigidbody physics, stops
 * the animator's forward and strafe input, and records a start pose and a target pose. For the
 * first quarter second it blends the actor toward the target pose, and after that it lets the
 * animation's root motion drive the actor. OnExit turns physics back on, clears the ledge position
 * and unregisters the state.
 */
using UnityEngine;

public class StateClimbLedge : StateMoveBase
{
    private const float EntryTransitionDuration = 0.25f;
    public Vector3 StartPositionRelativeToLedge;
    private Collider mCollider;
    private Vector3 mFromPosition;
    private Vector3 mToPosition;
    private Quaternion mFromRotation;
    private Quaternion mToRotation;
    private float mTransitionStartTime;

    public override void OnFirstEnter()
    {
        mCollider = mActor.GetComponent<Collider>();
    }

    public override void OnEnter()
    {
        mActor.CurrentStateClimbLedge = this;
        mCollider.enabled = false;
        mActor.LinkedRigidbody.isKinematic = true;
        mActor.LinkedRigidbody.velocity = Vector3.zero;
        mActor.CurrentStateGroundChecker.ApplyRootMotionWhenNotGrounded = true;
        mAnimator.applyRootMotion = true;
        SetAnimatorForward(0f, 0f, 0f);
        SetAnimatorStrafe(0f, 0f, 0f);

        mFromPosition = mActor.RepresentationGameObject.transform.position;
        // The target is StartPositionRelativeToLedge.y above the ledge point and .z back along the
        // ledge normal, and the x component is ignored. For example, with y = 1, z = 0.3 and
        // normal (0,0,-1), the target is the ledge point plus (0, 1, 0.3).
        mToPosition = mActor.LedgePosition + Vector3.up * StartPositionRelativeToLedge.y - mActor.LedgeNormal * StartPositionRelativeToLedge.z;
        mFromRotation = mActor.transform.rotation;
        // Faces the actor into the wall, opposite to the ledge normal.
        mToRotation = Quaternion.LookRotation(-mActor.LedgeNormal);
        mTransitionStartTime = Time.time;
    }

    public override void OnExit()
    {
        mCollider.enabled = true;
        mActor.LinkedRigidbody.isKinematic = false;
        mActor.LedgePosition = Vector3.zero;
        mActor.CurrentStateGroundChecker.ApplyRootMotionWhenNotGrounded = false;
        mActor.CurrentStateClimbLedge = null;
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // t runs from 0 to 1 over EntryTransitionDuration, so 0.1 s after entry t = 0.4.
        var t = (Time.time - mTransitionStartTime) / EntryTransitionDuration;

        if (t <= 1f)
        {
            mActor.transform.position = Vector3.Lerp(mFromPosition, mToPosition, t);
            mActor.transform.rotation = Quaternion.Slerp(mFromRotation, mToRotation, t);
        } else {
            // Once the blend is done, the animation's root motion moves the actor.
            mAnimator.ApplyBuiltinRootMotion();
        }

        mActor.HandleGroundInterpenetration(1f);
    }

    public void OnActionAnimEvent()
    {
        mActor.PlaySound(SoundManager.Instance.ContactAfterFallAudioClip, SoundManager.Instance.ContactAfterFallVolume * 0.5f, false);
    }
}
