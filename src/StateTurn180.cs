/*
 * Runs a 180-degree turn animator state. Each update ends the turn by clearing Turn180 once an
 * obstacle or unsuitable ground blocks the way or the actor faces Turn180TargetedDirection closely
 * enough. Each animator move applies root-motion displacement projected onto that direction, plus
 * the root yaw scaled by 1.15. OnExit restores the root-motion flags the update may switch off.
 */
using UnityEngine;

public class StateTurn180 : StateMoveBase {

    public static readonly int Turn180Id = Animator.StringToHash("Turn180");
    public static readonly int Turn180ByRightId = Animator.StringToHash("Turn180ByRight");

    float mAlignementToTarget;

    Vector3 mWorldSpaceMoveDirection;

    public override void OnEnter() {
        base.OnEnter();
        mActor.CurrentStateTurn180 = this;

        mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Crouch);

        // With MinValue as the previous alignment, the "stopped improving" test cannot end the
        // turn on the first update.
        mAlignementToTarget = float.MinValue;
    }

    public override void OnExit() {
        base.OnExit();
        mActor.CurrentStateTurn180 = null;

        // Re-enables the root motion that OnUpdate turns off when the turn ends while aiming.
        mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = true;
        mAnimator.applyRootMotion = true;

        mAnimator.SetBool(Turn180Id, false);
    }

    public override void OnUpdate() {
        mWorldSpaceMoveDirection = GamepadWorldSpaceMove;

        if (mActor.CurrentStateMoveOnGround == null) {
            SetAnimatorForward(mWorldSpaceMoveDirection.magnitude, 0.05f, Time.deltaTime);
        }

        Vector3 hitNormal;
        bool fronteObstacleIsVeryCloseToLowerHeight;
        DetectFrontalObstacle(mActor.Turn180TargetedDirection, 0.6f, out hitNormal, out fronteObstacleIsVeryCloseToLowerHeight, Actor.StaticObstaclesLayerMask);

        var attr = mActor.GetGroundAttributes(mActor.transform.position);
        // Samples ground at the actor and at the point offset by the target direction, so the spot
        // being turned toward is checked too.
        var attrForward = mActor.GetGroundAttributes(mActor.transform.position + mActor.Turn180TargetedDirection);

        bool moveForwardNotAllowed = fronteObstacleIsVeryCloseToLowerHeight
            || (attr & OutcastBridge.GroundAtributes.Slope) != 0
            || (attrForward & OutcastBridge.GroundAtributes.Slope) != 0
            || (attr & OutcastBridge.GroundAtributes.NotSuitable) != 0
            || (attrForward & OutcastBridge.GroundAtributes.NotSuitable) != 0
            || (attr & OutcastBridge.GroundAtributes.Stair) != 0
            || (attrForward & OutcastBridge.GroundAtributes.Stair) != 0
            || mActor.LinkedPlatformingArea != null && !mActor.IsEffectivelyAiming;

        // Dot of forward and target is 1 when facing it and -1 when opposite, for a unit target.
        // The turn ends above 0.95 (about 18 degrees off) or once past 0 without improving, e.g.
        // 0.7 then 0.6.
        float previousAligment = mAlignementToTarget;
        mAlignementToTarget = Vector3.Dot(mActor.transform.forward, mActor.Turn180TargetedDirection);

        if (moveForwardNotAllowed || mAlignementToTarget > 0.95f || mAlignementToTarget > 0f && previousAligment >= mAlignementToTarget) {
            if (mActor.IsEffectivelyAiming) {
                mAnimator.applyRootMotion = false;
                mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = false;
            }
            mAnimator.SetBool(Turn180Id, false);

            // Only blocked turns are timestamped, not ones ending by alignment.
            if (moveForwardNotAllowed) {
                mActor.LastTurn180BrokeTime = Time.time;
            }
        }

        if (mActor.CurrentStateMoveOnGround == null) {
            mActor.HandleGroundInterpenetration(1f);
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (!mActor.IsAimingIntention) {
            if (mActor.CurrentStateMoveOnGround == null || mAlignementToTarget < 0f) {
                // Keeps only the displacement along the target direction, dropping sideways drift.
                // This is skipped while aiming is intended, or when a move-on-ground state is
                // active and alignment is at least 0.
                mActor.LinkedRigidbody.position += Vector3.Project(mAnimator.deltaPosition, mActor.Turn180TargetedDirection);
            }
        }

        Vector3 deltaAngles = mAnimator.deltaRotation.eulerAngles;
        // eulerAngles yields y in 0..360; mapping 350 to -10 makes the scale act on the real turn,
        // not on 350.
        if (deltaAngles.y > 180f) {
            deltaAngles.y -= 360f;
        }

        deltaAngles.y *= 1.15f;

        mActor.LinkedRigidbody.rotation *= Quaternion.Euler(deltaAngles);
    }
}
