/*
 * Runs ground locomotion while a TwonHa is ridden and controlled. Each OnStateUpdate takes the
 * gamepad move direction, scales it down when the ground rises ahead and cancels it near
 * obstacles, world limits, indoor or some flagged ground, and water ahead. It then feeds forward,
 * turn, fast and aiming parameters to both mAnimator and the Cutter animator and adds downward
 * forces. CancelMoveInput sets mClearVelocityRequest, which the next OnStateMove consumes.
 * OnStateMove otherwise sets the rigidbody's horizontal velocity from root motion or a direct
 * aiming speed, and applies yaw turning. OnFirstEnter builds the collision mask once for the
 * frontal obstacle probe.
 */
using UnityEngine;

public class StateTwonHaControledMove : StateMoveBase {
    public const float ObstacleDetectionHeight = 1.2f;
    private const float ProbingDistance = 1.5f;
    /// <summary>
    /// A rise ahead larger than this many units is treated as zero, so only moderate rises slow the
    /// move.
    /// </summary>
    private const float DeltaYTolerancePerMeter = 2f;
    /// <summary>
    /// Full downward push in the default force mode, scaled by slope and rise coefficients in
    /// OnStateUpdate.
    /// </summary>
    private const float MaximumSlopeDownwardForce = 30000f;
    /// <summary>
    /// Yaw speed in degrees per second at full mTurnAmount.
    /// </summary>
    private const float TurnSpeed = 180f;

    /// <summary>
    /// Extra downward acceleration applied every update regardless of mass.
    /// </summary>
    public float AdditionalGravtity;

    [HideInInspector]
    public Vector3 WorldSpaceMoveDirection;
    [HideInInspector]
    public bool IsOnStairs;
    [HideInInspector]
    public float CycleNormalizedTime;
    [HideInInspector]
    public bool AtWorldLimit;

    bool mIsFast;
    bool mClearVelocityRequest;
    /// <summary>
    /// Last input direction with squared magnitude above 0.09 (length 0.3), so the rise probe still
    /// has a heading when the stick is centred.
    /// </summary>
    Vector3 mLastNonNeutralWorldSpaceMoveNormalizedDirection;
    Vector3 mVelicityFilteringSpeed;
    LayerMask mCollisionLayerMask;
    OutcastBridge.GroundAtributes mGroundAtributes;

    public override void OnFirstEnter() {
        base.OnFirstEnter();
        // Built once on first entry and used only by DetectFrontalObstacle here.
        mCollisionLayerMask = LayerMask.GetMask(
            "Static Environment - far clipping",
            "Static Environment - medium clipping",
            "Static Environment - close clipping",
            "Static Environment - very close clipping",
            "Static Environment - ignored by carts",
            "Static Environment - indoor",
            "Player blocker ignored by camera",
            "Ignored by bullets",
            "Props",
            "RidedTwonHa"
        );
    }

    public override void OnEnter() {
        base.OnEnter();

        mActor.CurrentStateTwonHaControledMove = this;

        CycleNormalizedTime = 0f;

        Actor.Cutter.SetCurrentActionStepOnPluginSide(false, 2);
    }

    public override void OnExit() {
        base.OnExit();

        mActor.CurrentStateTwonHaControledMove = null;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateUpdate(animator, stateInfo, layerIndex);

        CycleNormalizedTime = stateInfo.normalizedTime;

        var position = mActor.transform.position;
        var forward = mActor.transform.forward;
        var right = mActor.transform.right;

        WorldSpaceMoveDirection = GamepadWorldSpaceMove;
        // This is a squared length, so 0.09 corresponds to a stick deflection of 0.3.
        var moveMagnitude = WorldSpaceMoveDirection.sqrMagnitude;
        var moveNormalizedDirection = WorldSpaceMoveDirection.normalized;
        if (moveMagnitude > 0.09f) {
            mLastNonNeutralWorldSpaceMoveNormalizedDirection = moveNormalizedDirection;
        }

        mIsFast = InputControler.Instance.PlayerWantToSprint && !MoveInputIsNeutralAndQuiet && !Actor.Cutter.IsEffectivelyAiming;
        // Fast is forced to 0 while exhausted. Both animators damp toward it over 0.3 s.
        var fastValue = mIsFast && !mActor.Exhausted ? 1f : 0f;
        mAnimator.SetFloat(StateMoveOnGround.FastId, fastValue, 0.3f, Time.deltaTime);
        Actor.Cutter.LinkedAnimator.SetFloat(StateMoveOnGround.FastId, fastValue, 0.3f, Time.deltaTime);

        mGroundAtributes = mActor.GetGroundAttributes(position);

        Vector3 hitNormal;
        bool forwardObstaclecloseToLowerHeight;
        bool forwardObstacleDetected = DetectFrontalObstacle(moveNormalizedDirection, ObstacleDetectionHeight, out hitNormal, out forwardObstaclecloseToLowerHeight, mCollisionLayerMask, ProbingDistance);

        float waterCoef = 1f;
        var forwardAttr = mActor.GetGroundAttributes(position + moveNormalizedDirection * ProbingDistance);
        var forwardAttr2 = mActor.GetGroundAttributes(position + moveNormalizedDirection * ProbingDistance);
        var forwardAttr3 = mActor.GetGroundAttributes(position + moveNormalizedDirection * 8f);

        // Stair is tested at the current position, at 1 and 1.5 units along the input, and at four
        // points 0.5 around the actor on its own axes. Any hit counts.
        IsOnStairs = (mGroundAtributes & OutcastBridge.GroundAtributes.Stair) != 0
            || (forwardAttr & OutcastBridge.GroundAtributes.Stair) != 0
            || (mActor.GetGroundAttributes(position + moveNormalizedDirection) & OutcastBridge.GroundAtributes.Stair) != 0
            || (mActor.GetGroundAttributes(position + forward * 0.5f) & OutcastBridge.GroundAtributes.Stair) != 0
            || (mActor.GetGroundAttributes(position - forward * 0.5f) & OutcastBridge.GroundAtributes.Stair) != 0
            || (mActor.GetGroundAttributes(position + right * 0.5f) & OutcastBridge.GroundAtributes.Stair) != 0
            || (mActor.GetGroundAttributes(position - right * 0.5f) & OutcastBridge.GroundAtributes.Stair) != 0;

        // Plus haut devant nous que derriere = monter de paliers
        if (!IsOnStairs) {
            // Ground height 1.5 units ahead along the last heading, sampled from one unit up,
            // minus current height. For example, a rise of 1.5 gives 1 - 0.5 = 0.5. A rise of 2.5
            // exceeds the tolerance, becomes 0 and gives 1. A drop clamps to 0 and also gives 1.
            float delta = GetNearestGroundAltitude(position + Vector3.up + mLastNonNeutralWorldSpaceMoveNormalizedDirection * ProbingDistance) - position.y;
            if (delta > DeltaYTolerancePerMeter) {
                delta = 0f;
            }
            float maxDelta = 3f;
            waterCoef = 1f - Mathf.Clamp(delta / maxDelta, 0f, 1f);

            WorldSpaceMoveDirection *= waterCoef;
        }

        // World limits are checked at 1, 3 and 5 units along the input. Any hit both cancels input
        // and sets AtWorldLimit.
        bool atWorldLimit = OutcastBridge.CheckWorldLimit(position + moveNormalizedDirection * 1f) != 0
            || OutcastBridge.CheckWorldLimit(position + moveNormalizedDirection * 3f) != 0
            || OutcastBridge.CheckWorldLimit(position + moveNormalizedDirection * 5f) != 0;
        if (atWorldLimit) {
            AtWorldLimit = true;
        } else if (moveNormalizedDirection != Vector3.zero) {
            AtWorldLimit = false;
        }
        // Input is cancelled for any of these cases. A frontal obstacle or world limit. A rise
        // giving a coefficient under 0.9 with no water here and NotSuitable plus Slope ground.
        // Indoor ground at any sample. Certain attribute values 1.5 or 8 units ahead. Water within
        // 2.8 units ahead while the current spot is dry, or water 3.5 ahead while on stairs.
        if (forwardObstacleDetected || atWorldLimit
            || (waterCoef < 0.9f && OutcastBridge.GetWaterAltitude(position) == 0f &&
                ((mGroundAtributes & (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope)) == (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope) ||
                    (forwardAttr & (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope)) == (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope)) &&
                (forwardAttr2 & (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope)) == (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope))
            || (mGroundAtributes & OutcastBridge.GroundAtributes.Indoor) != 0
            || (forwardAttr & OutcastBridge.GroundAtributes.Indoor) != 0
            || (forwardAttr2 & OutcastBridge.GroundAtributes.Indoor) != 0
            || (int)forwardAttr2 >> 4 == 11
            || (int)forwardAttr3 >> 4 == 11
            || !IsWater(position) && (IsWater(position + moveNormalizedDirection * 0.8f) || IsWater(position + moveNormalizedDirection * 1.8f) || IsWater(position + moveNormalizedDirection * 2.8f) || (IsOnStairs && OutcastBridge.GetWaterAltitude(position + moveNormalizedDirection * 3.5f) != 0))) {
            CancelMoveInput();
        }

        if (!IsOnStairs) {
            // Ajouter un poussee vers le bas si on est sur une surface trop inclinée
            var groundNormal = mActor.CurrentStateGroundChecker.GroundNormal;
            groundNormal.y = 0f;
            groundNormal = groundNormal.normalized;

            // The horizontal normal points downhill, so a negative dot means moving uphill. Water
            // or NotSuitable ground also qualifies, even with neutral input.
            if (mActor.CurrentStateGroundChecker.IsGrounded && (!mMoveInputIsNeutral && Vector3.Dot(groundNormal, WorldSpaceMoveDirection.normalized) < 0f || (mGroundAtributes & (OutcastBridge.GroundAtributes.Water | OutcastBridge.GroundAtributes.NotSuitable)) != 0)) {

                // Grows with tilt: a 30 degree slope gives (1 - 0.866)^1.5, about 0.049.
                var slopeCoef = Mathf.Pow(Mathf.Clamp(1f - Vector3.Dot(Vector3.up, mActor.CurrentStateGroundChecker.GroundNormal), 0f, 1f), 1.5f);
                // A coefficient above 0.5 maps to 1, making waterCoef2 zero and suppressing the
                // push. Below it, the value is doubled, for example 0.25 becomes 0.5 and gives
                // about 0.93. The push therefore only happens when the rise ahead is over 1.5
                // units.
                float waterReductionBySpeed = waterCoef;
                if (waterReductionBySpeed > 0.5f) {
                    waterReductionBySpeed = 1f;
                } else {
                    waterReductionBySpeed *= 2f;
                }

                var waterCoef2 = Mathf.Pow(1f - waterReductionBySpeed, 0.1f);
                var finalCoef = slopeCoef * waterCoef2;
                if (finalCoef > 0f) {
                    mActor.LinkedRigidbody.AddForce(MaximumSlopeDownwardForce * Vector3.down * finalCoef);
                }
            }
        }

        mActor.LinkedRigidbody.AddForce(Vector3.down * AdditionalGravtity, ForceMode.Acceleration);

        UpdateLocalSpaceMoveData(WorldSpaceMoveDirection, IsOnStairs);

        // While aiming the full local move length drives forward, so strafing still animates.
        // Otherwise only the forward component counts.
        float animatorForward = Actor.Cutter.IsEffectivelyAiming ? mLocalSpaceMove.magnitude : mLocalSpaceMove.z;
        // Remap: below 0.1 becomes 0, below 0.5 becomes 0.5, and above that it is stretched and
        // capped. For example 0.6 becomes 0.7 and 0.75 becomes 1.
        if (animatorForward < 0.1f) {
            animatorForward = 0f;
        } else if (animatorForward < 0.5f) {
            animatorForward = 0.5f;
        } else {
            animatorForward = Mathf.Min(0.5f + (animatorForward - 0.5f) * 2f, 1f);
        }

        float forwardDamping = Actor.Cutter.IsEffectivelyAiming ? 0.7f : 0.3f;
        mAnimator.SetFloat(ForwardParamId, animatorForward, forwardDamping, Time.deltaTime);
        Actor.Cutter.LinkedAnimator.SetFloat(ForwardParamId, animatorForward, forwardDamping, Time.deltaTime);

        // Turn is damped while aiming (0.5) and boosted otherwise (1.5), then clamped to the
        // animator's -1..1 range.
        float animatorTurn = Mathf.Clamp(mTurnAmount * (Actor.Cutter.IsEffectivelyAiming ? 0.5f : 1.5f), -1f, 1f);
        mAnimator.SetFloat(TurnParamId, animatorTurn, 0.3f, Time.deltaTime);
        Actor.Cutter.LinkedAnimator.SetFloat(TurnParamId, animatorTurn, 0.3f, Time.deltaTime);

        mAnimator.SetBool(IsAimingId, Actor.Cutter.IsEffectivelyAiming);

        RaycastHit hit;
        // The downward ray has unlimited length. When the ground hit below is Portal-tagged, the
        // foot collider is halved in height, and it is restored on any other ground.
        if (Physics.Raycast(mActor.transform.position + Vector3.up * 1f, Vector3.down, out hit, float.MaxValue, Actor.GroundLayerMask) && hit.transform.tag == "Portal") {
            mActor.FootCollider.transform.localScale = new Vector3(1f,0.5f,1f);
        } else {
            mActor.FootCollider.transform.localScale = Vector3.one;
        }
        
        mActor.SetMecanimFeedback(false);
    }

    /// <summary>
    /// Zeroes this frame's direction and marks input neutral. The velocity itself is zeroed by the
    /// next OnStateMove.
    /// </summary>
    public void CancelMoveInput() {
        WorldSpaceMoveDirection = Vector3.zero;
        mClearVelocityRequest = true;
        mMoveInputIsNeutral = true;
        MoveInputIsNeutralAndQuiet = true;
    }

    /// <summary>
    /// A water altitude of 0 means no water. Water above the point counts as water. Otherwise the
    /// ray runs from 2 above the point down to 0.5 above the water surface and reports water only
    /// when no nav mesh surface lies in between.
    /// </summary>
    bool IsWater(Vector3 position) {
        float waterLevel = OutcastBridge.GetWaterAltitude(position);
        if (waterLevel == 0f) {
            return false;
        }
        if (waterLevel > position.y) {
            return true;
        }
        return !Physics.Raycast(position + Vector3.up * 2f, Vector3.down, position.y - waterLevel + ProbingDistance, Actor.StaticNavMeshLayerMask);
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateMove(animator, stateInfo, layerIndex);

        Vector3 velocity;

        // Cancelled or quiet input stops horizontal motion and switches to the anchoring foot
        // material. The request is consumed once.
        if (mClearVelocityRequest || MoveInputIsNeutralAndQuiet) {
            mClearVelocityRequest = false;

            velocity = Vector3.zero;

            mActor.FootCollider.material = mActor.FootAnchroPhysicMaterial;
        } else {

            // Glisse verticale sur le faible coef de friction des pieds
            // Activer des que la moitie du gabarit est dans l'eau
            if ((mGroundAtributes & (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope))
                == (OutcastBridge.GroundAtributes.NotSuitable | OutcastBridge.GroundAtributes.Slope) &&
                (IsWater(mActor.transform.position + mActor.transform.forward * 2.5f) ||
                     IsWater(mActor.transform.position - mActor.transform.forward * 2.5f) ||
                     IsWater(mActor.transform.position + mActor.transform.right * 2.5f) ||
                     IsWater(mActor.transform.position - mActor.transform.right * 2.5f) ||
                     IsWater(mActor.transform.position + mActor.transform.forward * 2.5f * 0.7f + mActor.transform.right * 2.5f * 0.7f) ||
                     IsWater(mActor.transform.position + mActor.transform.forward * 2.5f * 0.7f - mActor.transform.right * 2.5f * 0.7f) ||
                     IsWater(mActor.transform.position - mActor.transform.forward * 2.5f * 0.7f + mActor.transform.right * 2.5f * 0.7f) ||
                     IsWater(mActor.transform.position - mActor.transform.forward * 2.5f * 0.7f - mActor.transform.right * 2.5f * 0.7f))) {
                mActor.FootCollider.material = mActor.FootAnchroPhysicMaterial;
            } else {
                mActor.FootCollider.material = mActor.BodyPhysicMaterial;
            }

            if (Actor.Cutter.IsEffectivelyAiming) {
                // Aiming moves directly at 4 units per second per unit of input instead of
                // following animation.
                velocity = WorldSpaceMoveDirection * 4f;
            } else {
                velocity = animator.velocity;
            }
        }

        // Vertical velocity is kept from the rigidbody so gravity and the added downward forces
        // still act.
        velocity.y = mActor.LinkedRigidbody.velocity.y;
        mActor.LinkedRigidbody.velocity = velocity;

        if (!Actor.Cutter.IsEffectivelyAiming) {

            // Yaw is integrated manually at the fixed step. Rebuilding the euler angles resets
            // pitch and roll to 0.
            var currentAngle = mActor.transform.eulerAngles.y;
            currentAngle += mTurnAmount * TurnSpeed * Time.fixedDeltaTime;

            mActor.transform.eulerAngles = new Vector3(0f, currentAngle, 0f);
        }
    }

    void OnEnable() {
        // Unity's object truthiness skips the reset before an actor is assigned. Otherwise the
        // Turn parameter and SetAnimatorForward are zeroed so re-enabling does not resume stale
        // values.
        if (mActor) {
            SetAnimatorForward(0f, 0f, 0f);
            mAnimator.SetFloat(TurnParamId, 0f);
        }
    }


}
