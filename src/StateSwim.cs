/*
 * Drives a character through a swim state whose pose comes from the plugin side. On entry it ends
 * any plugin jump action, clears the received-pose flag, switches the foot material and notes
 * whether the character arrived airborne from a ground state. OnUpdate casts up to five horizontal
 * rays to refresh FrontObstacle. In OnStateMove, once no ground move state is registered, a plugin
 * pose has been received and 0.3 s have passed, it switches once to a kinematic, gravity-free
 * rigidbody and blends toward the plugin pose. Until then it applies built-in root motion. OnExit
 * restores root motion, physics and swim mode.
 */
using UnityEngine;

public class StateSwim : StateBase {
    /// <summary>
    /// Seconds after OnEnter during which the animator's root motion still moves the character,
    /// before the plugin pose takes over.
    /// </summary>
    private const float DelayBeforeSwiming = 0.3f;
    /// <summary>
    /// The position blend lasts 2 s and the rotation blend lasts 1 s, both counted from the
    /// one-time initialisation, not from entry.
    /// </summary>
    private const float PositionTransitionDuration = 2f;
    private const float RotationTransitionDuration = 1f;

    [System.NonSerialized]
    public bool FrontObstacle;

    private static readonly int MoveSwimingId = Animator.StringToHash("MoveSwiming");

    float mEnteringTime;
    float mInitialisationTime;
    bool mInitialized;
    /// <summary>
    /// True only when a ground move state was still registered and the ground checker reported not
    /// grounded at entry. It picks the position blend style.
    /// </summary>
    bool mCommingFromFall;

    public override void OnEnter() {
        base.OnEnter();

        mActor.CurrentStateSwim = this;

        mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Jump);

        // OnStateMove waits for this flag to be true again, so clearing it makes the takeover wait
        // for a pose that arrives after entry.
        mActor.ReceivedPositionAndRotationFromPlugin = false;

        mActor.FootCollider.material = mActor.BodyPhysicMaterial;

        mInitialized = false;
        // Start of the DelayBeforeSwiming window checked in OnStateMove.
        mEnteringTime = Time.time;

        mCommingFromFall = mActor.CurrentStateMoveOnGround != null && !mActor.CurrentStateGroundChecker.IsGrounded;
    }

    public override void OnExit() {
        base.OnExit();

        // Undoes the (true, true) flags set when OnStateMove initialised plugin control.
        mActor.SetMecanimAndPluginFlags(true, false);
        mAnimator.applyRootMotion = true;

        // Reverses the kinematic, gravity-free setup from initialisation so normal physics resumes
        // in the next state.
        mActor.LinkedRigidbody.isKinematic = false;
        mActor.LinkedRigidbody.useGravity = true;

        if (mActor.BubblesParticleSystem) {
            mActor.BubblesParticleSystem.enableEmission = false;
        }

        mActor.SwimMode = OutcastBridge.SwimMode.Out;

        mActor.CurrentStateSwim = null;
    }

    public override void OnUpdate() {
        base.OnUpdate();

        RaycastHit hit;

        // Forward is flattened to the horizontal plane so a pitched body still probes level.
        Vector3 obstacleDetectionDirection = mActor.transform.forward;
        obstacleDetectionDirection.y = 0f;
        obstacleDetectionDirection.Normalize();
        // The ray starts one unit behind a point 0.5 above the head and runs 1.8, so it reaches
        // 0.8 past that point. This straight-ahead ray counts any hit, including Stair-tagged
        // colliders.
        FrontObstacle = Physics.Raycast(mActor.HeadTransform.position + Vector3.up * 0.5f - obstacleDetectionDirection, obstacleDetectionDirection, out hit, 1.8f, Actor.StaticObstaclesLayerMask);

        if (!FrontObstacle) {
            // Diagonal of forward plus half of right, about 26.6 degrees off forward after
            // normalising. Later probes skip Stair-tagged hits.
            obstacleDetectionDirection = mActor.transform.forward + mActor.transform.right * 0.5f;
            obstacleDetectionDirection.y = 0f;
            obstacleDetectionDirection.Normalize();
            FrontObstacle = Physics.Raycast(mActor.HeadTransform.position + Vector3.up * 0.5f - obstacleDetectionDirection, obstacleDetectionDirection, out hit, 1.8f, Actor.StaticObstaclesLayerMask) &&
                hit.transform.tag != "Stair";
        }

        if (!FrontObstacle) {
            obstacleDetectionDirection = mActor.transform.forward - mActor.transform.right * 0.5f;
            obstacleDetectionDirection.y = 0f;
            obstacleDetectionDirection.Normalize();
            FrontObstacle = Physics.Raycast(mActor.HeadTransform.position + Vector3.up * 0.5f - obstacleDetectionDirection, obstacleDetectionDirection, out hit, 1.8f, Actor.StaticObstaclesLayerMask) &&
                hit.transform.tag != "Stair";
        }

        if (!FrontObstacle) {
            obstacleDetectionDirection = mActor.transform.forward + mActor.transform.right * 0.5f;
            obstacleDetectionDirection.y = 0f;
            obstacleDetectionDirection.Normalize();
            // Repeats the diagonal pair from the actor's root position plus 0.5 rather than from
            // the head, so low obstacles are caught too.
            FrontObstacle = Physics.Raycast(mActor.transform.position + Vector3.up * 0.5f - obstacleDetectionDirection, obstacleDetectionDirection, out hit, 1.8f, Actor.StaticObstaclesLayerMask) &&
                hit.transform.tag != "Stair";
        }

        if (!FrontObstacle) {
            obstacleDetectionDirection = mActor.transform.forward - mActor.transform.right * 0.5f;
            obstacleDetectionDirection.y = 0f;
            obstacleDetectionDirection.Normalize();
            FrontObstacle = Physics.Raycast(mActor.transform.position + Vector3.up * 0.5f - obstacleDetectionDirection, obstacleDetectionDirection, out hit, 1.8f, Actor.StaticObstaclesLayerMask) &&
                hit.transform.tag != "Stair";
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateMove(animator, stateInfo, layerIndex);

        // All three conditions must hold in the same frame; otherwise the else branch keeps root
        // motion driving the body.
        if (mActor.CurrentStateMoveOnGround == null && mActor.ReceivedPositionAndRotationFromPlugin && Time.time - mEnteringTime > DelayBeforeSwiming) {

            // Runs once per entry because OnEnter resets mInitialized, so the blend clocks restart
            // each time the state is entered.
            if (!mInitialized) {
                mInitialized = true;

                mInitialisationTime = Time.time;

                mAnimator.applyRootMotion = false;

                mActor.SetMecanimAndPluginFlags(true, true);

                mActor.LinkedRigidbody.isKinematic = true;
                mActor.LinkedRigidbody.useGravity = false;
            }

            float elapsedTime = Time.time - mInitialisationTime;

            if (elapsedTime < PositionTransitionDuration) {
                float alpha = Mathf.Min(elapsedTime / PositionTransitionDuration, 1f);
                // Coming from a fall lerps from the current position toward the target one unit
                // above the plugin position. Otherwise the body snaps to the plugin position and
                // its height offset ramps from 0 to 1, for example 0.5 above at 1 s.
                if (mCommingFromFall) {
                    mActor.LinkedRigidbody.position = Vector3.Lerp(mActor.LinkedRigidbody.position, mActor.PositionFromPlugin + Vector3.up, alpha);
                } else {
                    mActor.LinkedRigidbody.position = mActor.PositionFromPlugin + Vector3.up * alpha;
                }
            } else {
                mActor.LinkedRigidbody.position = mActor.PositionFromPlugin + Vector3.up;
            }

            if (elapsedTime < RotationTransitionDuration) {
                float alpha = Mathf.Min(elapsedTime / RotationTransitionDuration, 1f);
                // Slerp starts from the current rotation with a growing alpha, so the rotation
                // converges faster than linearly and is exact after 1 s.
                mActor.LinkedRigidbody.rotation = Quaternion.Slerp(mActor.LinkedRigidbody.rotation, mActor.RotationFromPlugin, alpha);
            } else {
                mActor.LinkedRigidbody.rotation = mActor.RotationFromPlugin;
            }

            mAnimator.SetBool(MoveSwimingId, mActor.SwimMode == OutcastBridge.SwimMode.Swim);
        } else {
            // Before takeover the animator's own root motion still moves the character.
            animator.ApplyBuiltinRootMotion();
        }
    }
}
