/*
 * Starts a jump on entry. It saves the ground checker's root-motion flag, registers itself on the
 * actor, works out a run-up factor, plays the jump sound and applies the impulse. The impulse is
 * cancelled on slope or unsuitable ground; otherwise it replaces the rigidbody velocity, at most
 * once per second. After take-off, each update adds stick acceleration at low speed and turns
 * toward a wall in the stick direction. OnExit restores the saved flag and unregisters the state.
 */
using UnityEngine;

public class StateJump : StateMoveBase
{
    private const float MinmumJumpImpulseInterval = 1f;
    public const float AdditionalControlVelocityTreshold = 1f;
    private const float WallDetectionHeight = 1.5f;
    private const float RotateToWallSpeed = 5f;
    public Vector3 JumpImpulseFromIdle;
    public Vector3 JumpImpulseFromRun;
    public float AdditionalControlForceAtLowVelocity;
    private bool mTookeOf;
    private static readonly int CancelJumpId = Animator.StringToHash("CancelJump");
    private float mLastTakeOfTime;
    private bool mWasApplyingRootMotionWhenGrounded;
    /// <summary>
    /// Starts at 0, so an impulse needs Time.time greater than 1 even for the first jump.
    /// </summary>
    private float mLastJumpImpusleTime;
    /// <summary>
    /// Weight that blends the idle and run impulses. It comes either from the stick or from the
    /// filtered forward speed.
    /// </summary>
    private float mRunUp;

    public override void OnEnter()
    {
        mTookeOf = false;
        mWasApplyingRootMotionWhenGrounded = mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded;
        mActor.CurrentStateJump = this;

        if (mActor.LinkedPlatformingArea != null && mActor.LinkedPlatformingArea.JumpForwardBasedOnStickInsteadOfSpeed)
        {
            // Full forward stick gives 0.8 or 0.55 times the area multiplicator; backward stick
            // clamps to 0.
            mRunUp = Mathf.Max(0f, mActor.transform.InverseTransformDirection(GamepadWorldSpaceMove).z * (mActor.LinkedPlatformingArea.JumpHigher ? 0.8f : 0.55f) * mActor.LinkedPlatformingArea.JumpForwardBasedOnStickMultiplicator);
        }
        else {
            mRunUp = mActor.NormalizedFiteredForwardSpeed;
        }

        SetAnimatorForward(mRunUp, 0f, 0f);
        mActor.PlaySound(SoundManager.Instance.JumpAudioClip, SoundManager.Instance.JumpVolume, false);

        Impulse();
    }

    public override void OnUpdate()
    {
        // Stays false when the impulse was cancelled or throttled, so no air control or wall
        // turning happens.
        if (mTookeOf && mActor.CurrentStateClimbLedge == null)
        {
            // Air control quand la vitesse est basse
            if (mActor.ForwardSpeed < AdditionalControlVelocityTreshold)
            {
                mActor.LinkedRigidbody.AddForce(GamepadWorldSpaceMove * AdditionalControlForceAtLowVelocity, ForceMode.Acceleration);
            }

            // The wall probe follows the stick rather than the facing; with no stick input the
            // direction is zero.
            Vector3 jumpDir = GamepadWorldSpaceMove.normalized;
            Vector3 wallPosition;
            bool wallCloseEnough;

            // Adjust look to wall
            if (DetectFrontalObstacle(jumpDir, WallDetectionHeight, out wallPosition, out wallCloseEnough, Actor.StaticObstaclesLayerMask, -1f))
            {
                wallPosition.y = 0f;
                wallPosition = wallPosition.normalized;
                mActor.transform.rotation = Quaternion.Slerp(mActor.transform.rotation, Quaternion.LookRotation(-wallPosition), RotateToWallSpeed * Time.deltaTime);
            }
        }
    }

    public override void OnExit()
    {
        // Undoes the false that the impulse wrote to the ground checker.
        mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = mWasApplyingRootMotionWhenGrounded;
        mActor.CurrentStateJump = null;
    }

    public void OnJumpAnimEvent()
    {
    }

    private void Impulse()
    {
        if ((mActor.GetGroundAttributes(mActor.transform.position) & (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope)) != 0)
        {
            // Cancelling ends the plugin jump action and fires CancelJump instead of applying any
            // velocity.
            mActor.AntiCheatClimbDownForeceRequestTime = Time.time;
            mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Jump, false);
            mAnimator.SetTrigger(CancelJumpId);
        } else if (Time.time - mLastJumpImpusleTime > MinmumJumpImpulseInterval)
        {
            mLastJumpImpusleTime = Time.time;
            mAnimator.applyRootMotion = false;
            mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = false;

            // With a run-up of 0.5, the result is half of each impulse; with 0, it is pure idle.
            Vector3 jumpVelocity = JumpImpulseFromIdle * (1f - mRunUp) + JumpImpulseFromRun * mRunUp;

            if (mActor.LinkedPlatformingArea != null && mActor.LinkedPlatformingArea.JumpHigher)
            {
                // In JumpHigher areas the height is 1.3 × the idle height, whatever the run-up.
                jumpVelocity.y = JumpImpulseFromIdle.y * 1.3f;
            }

            // Converts the local impulse to world space and replaces the velocity rather than
            // adding to it.
            mActor.LinkedRigidbody.velocity = mActor.transform.TransformVector(jumpVelocity);
            mActor.BoosterActive = true;
            mTookeOf = true;
        }
    }
}
