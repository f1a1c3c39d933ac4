/*
 * Runs the actor's on-ground locomotion: each frame, OnUpdate turns gamepad input into a world
 * move direction, and OnStateMove turns animator root motion into rigidbody velocity. OnUpdate
 * adjusts that direction in stages: a crouch or fight input cap, a nearby-collider scan that picks
 * something to face or stop at, ground-attribute probes for stairs and slopes, and frontal
 * obstacle handling that either slides along a wall or stops. It then picks a rotation mode and
 * writes the animator's forward, turn, strafe, roll and start/stop parameters. Both methods share
 * WorldSpaceMoveDirection, the neutral-input flags, mIsStrafing, mIsFast, mLastTransitionTime and
 * mMaxVelovity. OnEnter and OnExit register the state on the actor, while OnFootUp and
 * StartTransitionExit are called from outside to report animation progress.
 */
using System.Linq;
using UnityEngine;

/// <summary>
///     State permettant au personnage de se déplacer à terre.
/// </summary>
public class StateMoveOnGround : StateMoveBase
{
    #region Nested types

    /// <summary>
    /// Chosen in OnUpdate. DrivenByTurnAmount is the only mode in which this class itself rotates
    /// the transform. ToRequestedYAngle comes paired with RequestedRotationYAngle, and once set it
    /// is not overwritten by OnUpdate. In this class only Reset clears it.
    /// </summary>
    public enum RotateModes
    {
        None,
        DrivenByCamera,
        DrivenByTurnAmount,
        ToRequestedYAngle
    }

    #endregion

    #region Constants

    /// <summary>
    /// Used when aiming: the camera-local input x is scaled to 5 m/s and z to 3 m/s, so a full
    /// sideways stick gives a 5 m/s horizontal velocity.
    /// </summary>
    private const float StrafeVelocityX = 5f;
    /// <summary>
    /// Equals 10; in Torvora mode OnStateMove multiplies the actor-local forward velocity by this.
    /// </summary>
    public const float StrafeVelocityXRolling = StrafeVelocityX * 2f;
    private const float StrafeVelocityZ = 3f;

    /// <summary>
    /// Degrees per second applied to mTurnAmount. It is doubled while the plugin reports an attack,
    /// and raised to 900 (180 × 5) after 0.3 s of cruise running.
    /// </summary>
    private const float DefaultTurnSpeed = 180f;
    private const float TurnSpeedScaleAtCruiseRunSpeed = 5f;
    /// <summary>
    /// Used only as a forward-parameter damp time in OnUpdate: when start/stop animations are
    /// enabled, input is neutral and the actor is not idle.
    /// </summary>
    private const float TurnSpeedInterpolationSpeed = 1000f;
    /// <summary>
    /// Probe height passed to DetectFrontalObstacle; the stair value below replaces it whenever
    /// IsOnStairs is true.
    /// </summary>
    public const float ObstacleDetectionHeight = 0.6f;

    private const float ObstacleDetectionHeightOnStairs = 1.2f;

    /// <summary>
    /// Horizontal offset in metres for the ground-attribute samples taken around the feet.
    /// </summary>
    private const float ProbingDistance = 0.5f;

    /// <summary>
    /// Allowed rise per metre of probe distance. With the usual 0.5 m probe the allowed rise is 1
    /// m, and 0.5 m when a front obstacle halves the probe.
    /// </summary>
    private const float DeltaYTolerancePerMeter = 2f;

    /// <summary>
    /// Dot product between the move direction and the obstacle tangent above which the actor slides
    /// along a wall; at or below it the actor stops. The second value is used when a climbable
    /// ledge was found, so sliding then needs a much more parallel input.
    /// </summary>
    private const float SlidingToMoveIntentionAlignementTreshold = 0.17f;

    private const float SlidingToMoveIntentionAlignementTresholdWhenClimbLedgePossible = 0.7f;

    /// <summary>
    /// Lerp factor per second toward the obstacle tangent; at dt 0.05 it reaches 1, so the move
    /// snaps fully to the tangent.
    /// </summary>
    private const float SlidingAlignmentSpeed = 20f;
    /// <summary>
    /// Height and tolerance handed to DetectHandHold when looking for a ledge above a frontal
    /// obstacle.
    /// </summary>
    private const float LedgeTestY = 2.5f;
    private const float LedgeTestYTolerance = 1.5f;
    /// <summary>
    /// Slerp factor per second used to face the wall when a ledge climb is possible.
    /// </summary>
    private const float RotateSpeedToClimbLedge = 5f;
    /// <summary>
    /// Base damp time in seconds for the strafe and turn animator parameters. Strafe axes damp 2–3
    /// times slower once their value is at 0.8 or beyond.
    /// </summary>
    private const float StrafeDampTime = 0.2f;

    /// <summary>
    /// Peak downward force; the slope code scales it by a weight that stays well below 1 on usual
    /// slopes.
    /// </summary>
    private const float MaximumSlopeDownwardForce = 30000f;

    /// <summary>
    /// How long JustChangedFootPhase stays true after OnFootUp.
    /// </summary>
    private const float FootPhaseJustChangedFlagDuration = 0.15f;

    /// <summary>
    /// Overlap radius for the surroundings scan. It is 1.8 while bare-hand fighting, ×1.25 when an
    /// interactor was kept from the last scan (2.25), and ×1.5 on a ground prop while the
    /// contextual action is Talk (2.5 becomes 3.75).
    /// </summary>
    private const float SurroundingTestRadius = 2.5f;

    private const float SurroundingTestRadiusWhenHandFigthing = 1.8f;

    /// <summary>
    /// Compared against squared distances, so the actual test is sqrDistance &lt; 1.69.
    /// </summary>
    private const float InteractableStopRadius = 1.3f;
    /// <summary>
    /// Per-axis horizontal speed cap in m/s. For 0.5 s after a transition it is 3 instead, and
    /// sprinting doubles either value.
    /// </summary>
    public const float MaxVelocity = 4f;

    private const float MaxVelocityAfterTransition = 3f;

    /// <summary>
    /// Move input with magnitude above 0.5 (sqrMagnitude &gt; 0.25) is rescaled to exactly 0.5
    /// while crouching or fighting bare-handed.
    /// </summary>
    private const float CrouchAndHandFigthingMaximumInput = 0.5f;

    /// <summary>
    /// Animator parameter hashes computed once. The strings must match the controller's parameter
    /// names exactly as spelled.
    /// </summary>
    private static readonly int RigthFootUpId = Animator.StringToHash("RigthFootUp");
    private static readonly int StrafeOnZId = Animator.StringToHash("StrafeOnZ");
    private static readonly int StrafeOnXId = Animator.StringToHash("StrafeOnX");
    public static readonly int CarryObjectInLeftHandParamId = Animator.StringToHash("CarryObjectInLeftHand");
    private static readonly int StartStopAnimationsEnabledId = Animator.StringToHash("StartStopAnimationsEnabled");
    private static readonly int InCloseUpId = Animator.StringToHash("InCloseUp");
    private static readonly int TurnWhileIdleId = Animator.StringToHash("TurnWhileIdle");
    public static readonly int FastId = Animator.StringToHash("Fast");
    public static readonly int RightRollId = Animator.StringToHash("RightRoll");
    public static readonly int LeftRollId = Animator.StringToHash("LeftRoll");
    private static readonly int BareHandsFightingId = Animator.StringToHash("BareHandsFighting");
    private static readonly int NotCrouchingNotHandFightingId = Animator.StringToHash("NotCrouchingNotHandFighting");

    #endregion

    #region Fields

    /// <summary>
    /// Public so other code can read or set the mode and target angle.
    /// </summary>
    [System.NonSerialized] public RotateModes RotateMode;
    /// <summary>
    /// Recomputed on every update that passes the early-out guard.
    /// </summary>
    [System.NonSerialized] public bool IsOnStairs;
    /// <summary>
    /// Starts each update as the raw gamepad move, then may be capped, redirected along a wall,
    /// scaled by slope, or zeroed by CancelMoveInput. OnStateMove reads the final value.
    /// </summary>
    [System.NonSerialized] public Vector3 WorldSpaceMoveDirection;
    /// <summary>
    /// Yaw in degrees, valid only when RotateMode is ToRequestedYAngle.
    /// </summary>
    [System.NonSerialized] public float RequestedRotationYAngle;
    /// <summary>
    /// Reset to false each update and filled by DetectFrontalObstacle. It stays false inside a
    /// linked platforming area, where detection is skipped.
    /// </summary>
    [System.NonSerialized] public bool FrontCollisionFound;
    /// <summary>
    /// Nearest Actor among all overlapping colliders, taken before any filtering, so it can be an
    /// actor the interactable logic skips. Cleared by OnExit.
    /// </summary>
    [System.NonSerialized] public Actor ClosestActor;
    /// <summary>
    /// Set on enter and whenever a start transition or 180 turn is triggered. It spaces triggers at
    /// least 0.5 s apart and selects the lower velocity cap.
    /// </summary>
    private float mLastTransitionTime;
    private bool mIsIdle;
    private float mLastIdleStartTime;
    /// <summary>
    /// Set during the surroundings scan; suppresses start/stop transitions and forces camera-driven
    /// rotation and full strafing.
    /// </summary>
    private bool mIsCloseToInteracable;
    /// <summary>
    /// Sticky: set whenever the target strafe weight is positive, but cleared only while idle or
    /// with non-neutral input.
    /// </summary>
    private bool mIsStrafing;
    /// <summary>
    /// Mirrors whether a Turn180 state is active; Initiate180Turn also sets it early, before that
    /// state exists.
    /// </summary>
    private bool mIsRotating180;
    private bool mFootPhaseChanged;
    private float mFootPhaseChangeTime;

    /// <summary>
    /// Guards OnUpdate so it runs at most once per OutcastBridge.frameCounter value.
    /// </summary>
    private int mLastUpdateFrameNumber;
    /// <summary>
    /// Time of the previous update, used to derive dt.
    /// </summary>
    private float mLastUpdateTime;
    /// <summary>
    /// Lets StartTransitionExit detect a second call within 1 s.
    /// </summary>
    private float mLastStartTransitionExitEventTime;
    private float mTurnSpeed;
    private bool mIsRuningForwardAtCruiseSpeed;
    private float mRuningAtCruiseSpeedStartTime;
    /// <summary>
    /// Start/stop animations enable only when the counter exceeds 3, i.e. on the fourth consecutive
    /// qualifying update, so one-frame conditions do not toggle them.
    /// </summary>
    private bool mStartStopAnimationsEnabled;
    private int mStartStopAnimationsEnablingCounter;
    /// <summary>
    /// Current per-axis speed cap; OnStateMove eases it toward the target cap instead of jumping.
    /// </summary>
    private float mMaxVelovity;

    /// <summary>
    /// Updated only when raw input magnitude exceeds 0.3 (sqr 0.09), so it keeps pointing where the
    /// player last pushed. It falls back to the actor's forward when still zero.
    /// </summary>
    private Vector3 mLastNonNeutralWorldSpaceMoveNormalizedDirection;

    private bool mIsFast;
    /// <summary>
    /// Time sprint input began; 0 while not sprinting. Dodge rolls are only allowed within 1 s of
    /// it.
    /// </summary>
    private float mIsFastSinceTime;
    /// <summary>
    /// Re-armed when the roll stick direction changes, input goes quiet or sprint is released, so
    /// holding one direction triggers only one roll.
    /// </summary>
    private bool mDodgeRollAllowed;
    private float mDodgeRollLastStickDirection;
    /// <summary>
    /// Tracks on-the-spot turning; its start time delays the animator value by 0.1 s.
    /// </summary>
    private bool mTurnWhileIdle;
    private float mTurnWhileIdleStartTime;

    /// <summary>
    /// Target chosen by the last scan, the "target" child when one exists. It persists while the
    /// scan is skipped, for example while aiming.
    /// </summary>
    private Transform mInteractorTransform;

    /// <summary>
    /// True only with cheat mode on, the Torvora button held and demo mode off. It disables sprint,
    /// the scan, obstacle and slope handling, and changes velocity in OnStateMove.
    /// </summary>
    private bool mTorvoraMode;

    #endregion

    #region Methods

    /// <summary>
    /// Registers this state on the actor and enables the grounder. Riding resets move and turn.
    /// Otherwise RotateMode drops to None unless a Turn180 state is active or a requested angle is
    /// pending. Stamping both times makes the first dt near zero and starts the speed cap at 3 m/s.
    /// </summary>
    public override void OnEnter()
    {        
        mActor.CurrentStateMoveOnGround = this;
        mActor.EnableGrounderBecauseMovingOnGround = true;

        if (mActor.IsRiding)
        {
            Reset();
        }
        else if (mActor.CurrentStateTurn180 == null && RotateMode != RotateModes.ToRequestedYAngle)
        {
            RotateMode = RotateModes.None;
        }

        mLastUpdateTime = mLastTransitionTime = Time.time;
        mMaxVelovity = MaxVelocityAfterTransition;
    }

    /// <summary>
    /// Leaves the grounder enabled when a Turn180 state or dialog is taking over, and forgets the
    /// closest actor.
    /// </summary>
    public override void OnExit()
    {      
        mActor.CurrentStateMoveOnGround = null;
        if (mActor.CurrentStateTurn180 == null && !mActor.IsInDialog)
        {
            mActor.EnableGrounderBecauseMovingOnGround = false;
        }

        ClosestActor = null;
    }

    public override void OnUpdate()
    {
        // Skips the update when it already ran this frame or when another state (jump, save, ledge
        // climb, riding, grabbed, cinematic) owns the actor.
        if (mLastUpdateFrameNumber == OutcastBridge.frameCounter || mActor.CurrentStateJump ||
            mActor.CurrentStateSaveGame || mActor.CurrentStateClimbLedge || mActor.IsRiding ||
            mActor.IsGrabbed || mActor.IsInCinematic)
        {
            return;
        }

        mLastUpdateFrameNumber = OutcastBridge.frameCounter;
        // dt is capped at 0.1 s, so after a 0.5 s gap the damps, slerps and heading integration
        // advance as if 0.1 s passed.
        float dt = Mathf.Min(Time.time - mLastUpdateTime, 0.1f);
        mLastUpdateTime = Time.time;
        Vector3 position = mActor.transform.position;
        Vector3 direction = mActor.transform.forward;
        Vector3 right = mActor.transform.right;
        // Each update closes any Jump plugin action, so it does not persist while walking.
        mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Jump, false);

        WorldSpaceMoveDirection = GamepadWorldSpaceMove;
        // Taken before the crouch cap, so the threshold below and the one at 184 test the raw
        // stick magnitude. For example, raw (0.8, 0, 0.6) has sqrMagnitude 1 and becomes magnitude
        // 0.5 here.
        var moveSqrMagnitude = WorldSpaceMoveDirection.sqrMagnitude;
        if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch ||
            mAnimator.GetFloat(Actor.CrouchingId) > 0.2f ||
            mActor.IsBareHandFighting)
        {
            if (WorldSpaceMoveDirection != Vector3.zero &&
                moveSqrMagnitude > 0.25f)
            {
                WorldSpaceMoveDirection = WorldSpaceMoveDirection.normalized *
                                          CrouchAndHandFigthingMaximumInput;
            }
        }

        Vector3 worldSpaceMoveNormalized = WorldSpaceMoveDirection.normalized;
        if (moveSqrMagnitude > 0.09f)
        {
            mLastNonNeutralWorldSpaceMoveNormalizedDirection = worldSpaceMoveNormalized;
        }

        Vector3 frontObstacleNormal = Vector3.zero;
        bool rotateForClimb = false;
        // Recomputed every update; the flag exists only while the button is held.
        mTorvoraMode = OutcastBridge.Instance.cheatMode &&
                     InputControler.Instance.GetButton(InputControler.ButtonId.Torvora) &&
                     !DebugSettings.Instance.DemoMode;
        bool oldFast = mIsFast;
        // Sprint needs the sprint input and non-quiet move input. mIsFastSinceTime records the
        // rising edge and resets to 0 when sprint ends.
        mIsFast = InputControler.Instance.PlayerWantToSprint && !MoveInputIsNeutralAndQuiet &&
                  !mTorvoraMode;
        if (mIsFast)
        {
            if (!oldFast)
            {
                mIsFastSinceTime = Time.time;
            }
        }
        else
        {
            mIsFastSinceTime = 0f;
        }

        // The Fast parameter damps toward 1 over 0.3 s only when sprinting and not exhausted.
        // Exhaustion hides the animation but does not stop the effort drain below.
        mAnimator.SetFloat(FastId, mIsFast && !mActor.Exhausted ? 1f : 0f, 0.3f, dt);
        if (mIsFast)
        {
            // Effort accrues at 0.2 per second at full normalized forward speed.
            mActor.MakeEffort(mActor.NormalizedForwardSpeed * dt * 0.2f);
        }

        // Uses the anchoring foot material while standing, turning 180 or in a start transition,
        // and the body material while moving.
        mActor.FootCollider.material = MoveInputIsNeutralAndQuiet || mIsRotating180 ||
                                       StartTransitionAnimationInProgress
            ? mActor.FootAnchroPhysicMaterial
            : mActor.BodyPhysicMaterial;

        mIsCloseToInteracable = false;
        // Stays null when the scan is skipped. That later blocks start/stop transitions, which
        // require a non-null, empty result.
        Collider[] surroundings = null;
        var surroundingTestRadius = mActor.IsBareHandFighting
            ? SurroundingTestRadiusWhenHandFigthing
            : SurroundingTestRadius;
        if (mActor.IsBareHandFighting && mInteractorTransform != null)
        {
            surroundingTestRadius *= 1.25f;
        }

        if (mActor.CurrentStateGroundChecker.GroundProp != null &&
            HUD.Instance.ContextualAction == OutcastBridge.ContextualActions.Talk)
        {
            surroundingTestRadius *= 1.5f;
        }

        if (!mActor.IsEffectivelyAiming && !mTorvoraMode)
        {
            // The sphere is pushed 0.3 radius ahead along the last move direction; with radius 2.5
            // its centre is 0.75 m ahead.
            surroundings = Physics.OverlapSphere(
                position + mLastNonNeutralWorldSpaceMoveNormalizedDirection *
                surroundingTestRadius *
                0.3f,
                surroundingTestRadius,
                Actor.SurroundingLayerMask);
            mInteractorTransform = null;
            ClosestActor = null;
            float closestActorDistance = float.MaxValue;
            float closestInteractableDistance = float.MaxValue;
            foreach (Collider collider in surroundings)
            {
                // A child named "target" is the point the actor approaches and measures distance
                // to; otherwise the collider's own transform is used.
                Transform attachTransform = collider.transform.Find("target");
                Transform candidateToStopBeforeTransform = attachTransform
                    ? attachTransform
                    : collider.transform;
                float sqrDistance =
                    (candidateToStopBeforeTransform.position - position).sqrMagnitude;
                var otherActor = collider.GetComponent<Actor>();
                var otherProp = collider.GetComponent<Prop>();

                if ((otherActor != null) && (sqrDistance < closestActorDistance))
                {
                    closestActorDistance = sqrDistance;
                    ClosestActor = otherActor;
                }

                // A candidate needs the right hand when it is the actor's FrontInteractor, or has
                // a "target" child within 2 m (sqr 4), and only outdoors. A prop requiring a
                // left-hand object cancels this unless the actor holds one.
                var needsRightHand = (((mActor.FrontInteractor != null) && (collider.gameObject == mActor.FrontInteractor.gameObject)) ||
                                      ((attachTransform != null) && (sqrDistance < 4))) &&
                                     !Cameraman.Instance.IsIndoor;

                if (otherProp == null || !otherProp.InteractorNeedingLeftHandObject || mActor.LeftHandProp != null)
                {
                    // Ok
                }
                else
                {
                    needsRightHand = false;
                }

                // With neutral input no interactable is selected or flagged, so
                // mInteractorTransform stays null after the scan.
                if (!mMoveInputIsNeutral)
                {
                    if (!needsRightHand)
                    {
                        // Candidates without right-hand need must be living actors that are not
                        // spiders; Cutter/Talan enemies count only while fighting bare-handed. On
                        // a ground prop they must also be within 0.3 m vertically.
                        if (otherActor == null || otherActor.IsDead ||
                            otherActor.Type == OutcastBridge.ActorTypes.Spider ||
                            (otherActor.IsCutterTalanEnemy && !mActor.IsBareHandFighting))
                        {
                            continue;
                        }

                        if (mActor.CurrentStateGroundChecker.GroundProp != null)
                        {
                            if (Mathf.Abs(otherActor.transform.position.y - position.y) >= 0.3f)
                            {
                                continue;
                            }
                        }
                    }

                    // Camera-space depth test: the dot with back equals candidate z minus actor z.
                    // So the flag is set when the candidate is over 0.2 m farther from the camera
                    // than the actor.
                    if (needsRightHand || Vector3.Dot(
                            Cameraman.Instance.Camera.transform.InverseTransformPoint(position) -
                            Cameraman.Instance.Camera.transform.InverseTransformPoint(
                                candidateToStopBeforeTransform.position), Vector3.back) >
                        0.2f)
                    {
                        mIsCloseToInteracable = true;
                    }

                    // Other candidates must lie ahead of the last move direction: dot above 0.8
                    // (about 37°) normally, above 0.2 (about 78°) when fighting.
                    if (!needsRightHand && (mActor.FrontInteractor == null ||
                        collider.gameObject != mActor.FrontInteractor.gameObject))
                    {
                        if (Vector3.Dot(mLastNonNeutralWorldSpaceMoveNormalizedDirection,
                            (candidateToStopBeforeTransform.position - position).normalized) <=
                            (mActor.IsBareHandFighting ? 0.2f : 0.8f))
                        {
                            continue;
                        }
                    }

                    if (sqrDistance < closestInteractableDistance)
                    {
                        closestInteractableDistance = sqrDistance;
                        mInteractorTransform = candidateToStopBeforeTransform;
                    }
                }
            }

            // Faces the chosen interactor unless a 180 turn is running. While fighting this also
            // needs the close flag. Movement stops within 1.3 m only for plain colliders: not
            // while fighting, not "target" anchors, not props.
            if ((mInteractorTransform != null) && (mActor.CurrentStateTurn180 == null))
            {
                if (mIsCloseToInteracable || !mActor.IsBareHandFighting)
                {
                    mAnimator.SetBool(StateTurn180.Turn180Id, false);
                    RotateMode = RotateModes.ToRequestedYAngle;
                    RequestedRotationYAngle =
                        Quaternion.LookRotation(
                            (mInteractorTransform.position - position).normalized).eulerAngles.y;
                    if (closestInteractableDistance < InteractableStopRadius * InteractableStopRadius &&
                        !mActor.IsBareHandFighting && mInteractorTransform.name != "target" &&
                        mInteractorTransform.GetComponent<Prop>() == null)
                    {
                        CancelMoveInput();
                    }
                }
            }
        }

        // If the move is zero the front sample equals the base sample.
        OutcastBridge.GroundAtributes baseGroundAttributes = mActor.GetGroundAttributes(position);
        OutcastBridge.GroundAtributes frontGroundAttributes =
            mActor.GetGroundAttributes(position +
                                       worldSpaceMoveNormalized * ProbingDistance);

        // Stairs are detected broadly: base, front and 1 m-ahead samples, a ground object tagged
        // "Stair", or samples 0.5 m in front, behind, left and right of the actor.
        IsOnStairs =
            ((baseGroundAttributes & OutcastBridge.GroundAtributes.Stair) != 0) ||
            ((frontGroundAttributes & OutcastBridge.GroundAtributes.Stair) != 0) ||
            mActor.CurrentStateGroundChecker.GroundGameObject != null &&
            mActor.CurrentStateGroundChecker.GroundGameObject.tag == "Stair" ||
            ((mActor.GetGroundAttributes(position + worldSpaceMoveNormalized) &
              OutcastBridge.GroundAtributes.Stair) !=
             0) ||
            ((mActor.GetGroundAttributes(position + direction * ProbingDistance) &
              OutcastBridge.GroundAtributes.Stair) != 0) ||
            ((mActor.GetGroundAttributes(position - direction * ProbingDistance) &
              OutcastBridge.GroundAtributes.Stair) != 0) ||
            ((mActor.GetGroundAttributes(position + right * ProbingDistance) &
              OutcastBridge.GroundAtributes.Stair) != 0) ||
            ((mActor.GetGroundAttributes(position - right * ProbingDistance) &
              OutcastBridge.GroundAtributes.Stair) != 0);

        FrontCollisionFound = false;
        var autoStopForFrontObstacle = false;
        // Frontal obstacles are ignored inside a linked platforming area.
        if (mActor.LinkedPlatformingArea == null)
        {
            if (mLastNonNeutralWorldSpaceMoveNormalizedDirection == Vector3.zero)
            {
                mLastNonNeutralWorldSpaceMoveNormalizedDirection = mActor.transform.forward;
            }

            autoStopForFrontObstacle =
                DetectFrontalObstacle(mLastNonNeutralWorldSpaceMoveNormalizedDirection,
                    IsOnStairs
                        ? ObstacleDetectionHeightOnStairs
                        : ObstacleDetectionHeight,
                    out frontObstacleNormal, out FrontCollisionFound,
                    Actor.StaticObstaclesLayerMask, -1f);
        }

        // Needs two hand holds at opposite lateral offsets whose heights differ by under 0.1 m
        // before a ledge climb counts as possible.
        if (autoStopForFrontObstacle && !mActor.IsEffectivelyAiming && !mTorvoraMode)
        {
            rotateForClimb = !mActor.IsEffectivelyAiming && DetectHandHold(position,
                                 -frontObstacleNormal,
                                 LedgeTestY, LedgeTestYTolerance, -StateFly.LedgeLateralOfffset,
                                 out Vector3 edge1) &&
                             DetectHandHold(position, -frontObstacleNormal,
                                 LedgeTestY, LedgeTestYTolerance, StateFly.LedgeLateralOfffset,
                                 out Vector3 edge2) && Mathf.Abs(edge2.y - edge1.y) < 0.1f;
            // The tangent is the wall normal crossed with up, flipped to follow the input. For
            // normal (0,0,-1) it is (1,0,0); input (0.6,0,0.8) then aligns at 0.6, so the actor
            // slides at √0.6 ≈ 0.77 of the input magnitude.
            Vector3 obstacleTangent = Vector3.Cross(frontObstacleNormal, Vector3.up);
            obstacleTangent.y = 0;
            obstacleTangent = obstacleTangent.normalized;
            float obstacleAlignment = Vector3.Dot(worldSpaceMoveNormalized, obstacleTangent);
            if (obstacleAlignment < 0)
            {
                obstacleTangent *= -1;
                obstacleAlignment *= -1;
            }

            if (obstacleAlignment >
                (rotateForClimb
                    ? SlidingToMoveIntentionAlignementTresholdWhenClimbLedgePossible
                    : SlidingToMoveIntentionAlignementTreshold))
            {
                // Lerps from the current facing, not from the input, so the slide direction turns
                // gradually while the actor faces the wall.
                WorldSpaceMoveDirection = Vector3.Lerp(direction, obstacleTangent.normalized,
                    SlidingAlignmentSpeed * dt).normalized * WorldSpaceMoveDirection.magnitude *
                                          Mathf.Sqrt(obstacleAlignment);
                WorldSpaceMoveDirection.y = 0;
            }
            else
            {
                // Too head-on to slide: the actor faces the last move direction (into the wall)
                // and the move is cancelled.
                if (!MoveInputIsNeutralAndQuiet)
                {
                    RotateMode = RotateModes.ToRequestedYAngle;
                    RequestedRotationYAngle =
                        Quaternion.LookRotation(mLastNonNeutralWorldSpaceMoveNormalizedDirection)
                            .eulerAngles.y;
                }

                CancelMoveInput();
            }
        }

        float weightMax = 1f;

        // The probe distance is 0.5 m, or 0.25 m when blocked, and the front attributes are
        // resampled at that closer point.
        float frontProbingCoeff = 0.5f * (autoStopForFrontObstacle ? 0.5f : 1f);
        if (autoStopForFrontObstacle)
        {
            frontGroundAttributes =
                mActor.GetGroundAttributes(position +
                                           worldSpaceMoveNormalized * frontProbingCoeff);
        }

        // Sample 1.5 m ahead; an unsuitable slope must extend here too before the move is
        // cancelled.
        OutcastBridge.GroundAtributes surroundingGroundAttributes =
            mActor.GetGroundAttributes(position + worldSpaceMoveNormalized * 1.5f);
        if (!IsOnStairs && !mTorvoraMode)
        {
            if ((mActor.LinkedPlatformingArea == null) ||
                !mActor.LinkedPlatformingArea.DontBlockOnSlope)
            {
                // Ground height ahead, probed from 1 m above, relative to the feet. Rises over 2 m
                // count as 0, and drops clamp to weight 1. Example: up 1 m, rise 0.3 m gives
                // weightMax 0.7 and scales the move to 70%.
                float height = GetNearestGroundAltitude(position +
                                                        Vector3.up +
                                                        mLastNonNeutralWorldSpaceMoveNormalizedDirection *
                                                        frontProbingCoeff) - position.y;
                if (height > 2f)
                {
                    height = 0;
                }

                float up = DeltaYTolerancePerMeter * frontProbingCoeff;
                weightMax = 1f - Mathf.Clamp(height / up, 0f, 1f);
                WorldSpaceMoveDirection *= weightMax;
                // Cancels only when both the feet or front and the 1.5 m sample carry NotSuitable
                // and Slope together.
                if ((weightMax < 0.9f) || autoStopForFrontObstacle)
                {
                    if (
                        ((baseGroundAttributes &
                          (OutcastBridge.GroundAtributes.NotSuitable |
                           OutcastBridge.GroundAtributes.Slope)) ==
                         (OutcastBridge.GroundAtributes.NotSuitable |
                          OutcastBridge.GroundAtributes.Slope)) ||
                        ((frontGroundAttributes &
                          (OutcastBridge.GroundAtributes.NotSuitable |
                           OutcastBridge.GroundAtributes.Slope)) ==
                         (OutcastBridge.GroundAtributes.NotSuitable |
                          OutcastBridge.GroundAtributes.Slope)))
                    {
                        if ((surroundingGroundAttributes &
                             (OutcastBridge.GroundAtributes.NotSuitable |
                              OutcastBridge.GroundAtributes.Slope)) ==
                            (OutcastBridge.GroundAtributes.NotSuitable |
                             OutcastBridge.GroundAtributes.Slope))
                        {
                            CancelMoveInput();
                        }
                    }
                }

                // A negative dot means the move opposes the normal's horizontal part, i.e. uphill.
                // Force applies only when weightMax is 0.5 or less, since otherwise 0^0.1 gives 0.
                // For a 30° slope (normal.y 0.866) and weightMax 0.25: 0.134^1.5 ≈ 0.049, times
                // 0.5^0.1 ≈ 0.93, gives about 1370 N down.
                Vector3 eventualSlope = mActor.CurrentStateGroundChecker.GroundNormal;
                eventualSlope.y = 0f;
                eventualSlope = eventualSlope.normalized;
                if (mActor.CurrentStateGroundChecker.IsGrounded)
                {
                    if (
                        ((!mMoveInputIsNeutral) &&
                         (Vector3.Dot(eventualSlope, WorldSpaceMoveDirection.normalized) <
                          0)) ||
                        ((baseGroundAttributes &
                          (OutcastBridge.GroundAtributes.NotSuitable |
                           OutcastBridge.GroundAtributes.Slope)) !=
                         0))
                    {
                        float averageProfundityAlignment = Mathf.Pow(
                            Mathf.Clamp(
                                1f - Vector3.Dot(
                                    Vector3
                                        .up,
                                    mActor.CurrentStateGroundChecker
                                        .GroundNormal),
                                0f, 1f), 1.5f);

                        float totalProfundityAlignment = averageProfundityAlignment;
                        float finalBrakingFactor = weightMax;
                        if (finalBrakingFactor > 0.5f)
                        {
                            finalBrakingFactor = 1f;
                        }
                        else
                        {
                            finalBrakingFactor *= 2.0f;
                        }

                        float speedToZeroWeight = Mathf.Pow(1 - finalBrakingFactor, 0.1f);
                        float downwardForceWeight = totalProfundityAlignment * speedToZeroWeight;
                        if (downwardForceWeight > 0)
                        {
                            mActor.LinkedRigidbody.AddForce(MaximumSlopeDownwardForce *
                                                            Vector3.down * downwardForceWeight);
                        }
                    }
                }
            }
        }

        // Runs after every adjustment above, so the base class works from the final move.
        UpdateLocalSpaceMoveData(WorldSpaceMoveDirection, IsOnStairs);

        // Strafing weight is dropped while blocked, letting turn input drive the animator fully.
        float weightStrafing = autoStopForFrontObstacle ? 0f : mStrafingBeforeRotatingWeight;

        mIsRotating180 = mActor.CurrentStateTurn180 != null;
        var turnLevel = mActor.CurrentUnityPrimaryAction != OutcastBridge.HumanActions.Crouch
            ? mTurnAmount
            : 0;
        // A requested angle blocks all mode selection, including the ledge-facing turn.
        if (RotateMode != RotateModes.ToRequestedYAngle)
        {
            RotateMode = RotateModes.None;
            // Turn in the direction of the ledge
            if (rotateForClimb && !MoveInputIsNeutralAndQuiet && frontObstacleNormal != Vector3.zero)
            {
                frontObstacleNormal.y = 0;
                frontObstacleNormal = frontObstacleNormal.normalized;
                mActor.transform.rotation = Quaternion.Slerp(mActor.transform.rotation,
                    Quaternion.LookRotation(-frontObstacleNormal),
                    RotateSpeedToClimbLedge * dt);
            }
            else
            {
                if (mActor.IsEffectivelyAiming)
                {
                    if (!mIsRotating180)
                    {
                        // While aiming with the camera more than slightly behind the actor's axis
                        // (alignment below -0.3), a 180 turn toward camera forward starts. This
                        // requires no crouch, no nearby interactable, and 2 s since a turn was
                        // last broken.
                        if ((mActor.AllignementXZToCamera < -0.3f)
                            && mActor.CurrentUnityPrimaryAction !=
                            OutcastBridge.HumanActions.Crouch && !mIsCloseToInteracable &&
                            (Time.time - mActor.LastTurn180BrokeTime > 2f))
                        {
                            Initiate180Turn(Cameraman.Instance.Camera.transform.forward);
                        }
                        else
                        {
                            RotateMode = RotateModes.DrivenByCamera;
                        }
                    }
                }
                else if ((Cameraman.Instance.IsInCloseUp && !Cameraman.Instance.CloseupOutPhase) ||
                         (mActor.CurrentUnityPrimaryAction ==
                          OutcastBridge.HumanActions.Crouch) || mIsCloseToInteracable)
                {
                    RotateMode = RotateModes.DrivenByCamera;
                }
                else
                {
                    RotateMode = RotateModes.DrivenByTurnAmount;
                }

                if (mIsRotating180 || (mActor.CurrentStateTurn180 != null))
                {
                    mAnimator.SetFloat(TurnParamId, 0f);
                }
                else
                {
                    // The turn parameter fades as strafing weight rises; it is forced to 0 during
                    // a 180 turn.
                    mAnimator.SetFloat(TurnParamId, turnLevel * (1 - weightStrafing), 0.2f,
                        dt);
                }
            }
        }

        bool oldR = mIsRuningForwardAtCruiseSpeed;
        // Cruise running starts above 0.6 normalized forward speed; the fast turn rate waits 0.3 s
        // past that.
        mIsRuningForwardAtCruiseSpeed = mActor.NormalizedForwardSpeed > 0.6f;
        if (!oldR && mIsRuningForwardAtCruiseSpeed)
        {
            mRuningAtCruiseSpeedStartTime = Time.time;
        }

        if (RotateMode == RotateModes.DrivenByTurnAmount)
        {
            if (!mIsRotating180)
            {
                var defaultTurnSpeed = DefaultTurnSpeed *
                                       (mActor.PluginState.isUnderAttack
                                           ? 2f
                                           : 1);
                if (!StartTransitionAnimationInProgress && mIsRuningForwardAtCruiseSpeed &&
                    Time.time - mRuningAtCruiseSpeedStartTime > 0.3f)
                {
                    mTurnSpeed = defaultTurnSpeed * TurnSpeedScaleAtCruiseRunSpeed;
                }
                else
                {
                    mTurnSpeed = defaultTurnSpeed * (StartTransitionAnimationInProgress ? 0.5f : 1f);
                }

                float angle = mActor.transform.eulerAngles.y;
                // Example: turn amount 0.5 at 180°/s with no strafing and dt 0.02 adds 1.8°. Pitch
                // and roll are zeroed.
                angle += mTurnAmount * mTurnSpeed * (1 - mStrafingBeforeRotatingWeight) * dt;
                mActor.transform.eulerAngles = new Vector3(0, angle, 0);
            }
        }
        else
        {
            mTurnSpeed = DefaultTurnSpeed;
        }

        if (mActor.RepresentationGameObject)
        {
            mActor.RepresentationGameObject.transform.rotation = mActor.transform.rotation;
        }

        // Idle turning uses the camera stick when pushed past 0.1. Otherwise, if the actor is off
        // the camera axis by more than 0.1 in camera-local x, a half-strength turn toward that
        // side is used.
        Vector3 localSpaceForward =
            Cameraman.Instance.Camera.transform.InverseTransformDirection(direction);
        float xAxisTurnAmount = 0;
        if (Mathf.Abs(InputControler.Instance.GetAxis(InputControler.AxisId.CameraX)) >
            0.1f)
        {
            xAxisTurnAmount = InputControler.Instance.GetAxis(InputControler.AxisId.CameraX);
        }
        else if (!mIsRotating180 &&
                 Mathf.Abs(localSpaceForward.x) > 0.1f)
        {
            xAxisTurnAmount = Mathf.Abs(localSpaceForward.x) > 0
                ? Mathf.Sign(localSpaceForward.x) * 0.5f
                : 0f;
        }

        var oldTurn = mTurnWhileIdle;
        // The idle turn parameter only moves after 0.1 s of continuous turning. |x|^0.2 boosts
        // small inputs: 0.5 becomes about 0.87.
        mTurnWhileIdle = mActor.NormalizedSpeed < 0.1f &&
                         RotateMode == RotateModes.DrivenByCamera &&
                         Mathf.Abs(xAxisTurnAmount) > 0.1f &&
                         (mActor.CurrentStateTurn180 == null) &&
                         !mActor.IsEffectivelyAiming && !mActor.IsInDialog && !mActor.IsInCinematic;
        if (!oldTurn && mTurnWhileIdle)
        {
            mTurnWhileIdleStartTime = Time.time;
        }

        if (mTurnWhileIdle &&
            Time.time - mTurnWhileIdleStartTime >
            0.1f)
        {
            mAnimator.SetFloat(TurnWhileIdleId,
                Mathf.Pow(Mathf.Abs(xAxisTurnAmount), 0.2f) *
                Mathf.Sign(xAxisTurnAmount), 0.5f, dt);
        }
        else
        {
            mAnimator.SetFloat(TurnWhileIdleId, 0f, 0.2f, dt);
        }

        UpdateAiming(dt);

        // Recomputed here, after the scan, so this frame's radius and filters used the previous
        // frame's value.
        mActor.IsBareHandFighting = (mActor.CurrentGun == null) &&
                                    InputControler.Instance.GetAxis(
                                        InputControler.AxisId.Aim) >
                                    0.5f &&
                                    mActor.CurrentPluginPrimaryAction !=
                                    OutcastBridge.HumanActions.Crouch;
        mAnimator.SetFloat(BareHandsFightingId, mActor.IsBareHandFighting ? 1 : 0, 0.2f, dt);

        // A diagonal local move of (0.707, 0, 0.707) becomes about (1, 0, 1). Values already at
        // 0.8 or beyond damp 3× slower on X and 2× on Z.
        Vector3 localVelocity = mLocalSpaceMove * 1.41f;
        mAnimator.SetFloat(StrafeOnXId, localVelocity.x,
            StrafeDampTime *
            (Mathf.Abs(mAnimator.GetFloat(StrafeOnXId)) <
             0.8f
                ? 1f
                : 3f), dt);
        mAnimator.SetFloat(StrafeOnZId, localVelocity.z,
            StrafeDampTime *
            (Mathf.Abs(mAnimator.GetFloat(StrafeOnZId)) <
             0.8f
                ? 1f
                : 2f), dt);
        float strafe = mAnimator.GetFloat(StrafeId);
        // Full strafing while aiming, in close-up or scope, crouching, or moving near an
        // interactable; otherwise the base strafing weight. Lowering the weight damps twice as
        // slowly.
        float targetWeight =
            (mActor.IsEffectivelyAiming || Cameraman.Instance.IsInCloseUp ||
             Cameraman.Instance.IsInScopeMode || mActor.CurrentUnityPrimaryAction ==
             OutcastBridge.HumanActions.Crouch ||
             (mIsCloseToInteracable && (localVelocity.sqrMagnitude > 0.01f) && !mMoveInputIsNeutral)
            )
                ? (1f)
                : (weightStrafing);
        SetAnimatorStrafe(targetWeight, StrafeDampTime * (targetWeight < strafe ? 2f : 1f), dt);
        if (targetWeight > 0f)
        {
            mIsStrafing = true;
        }
        else if (mActor.CurrentStateIdle != null || !mMoveInputIsNeutral)
        {
            mIsStrafing = false;
        }

        // Derived from the damped animator values, so it blends smoothly as crouch or fighting
        // fades.
        mAnimator.SetFloat(NotCrouchingNotHandFightingId,
            1f - Mathf.Max(mAnimator.GetFloat(BareHandsFightingId),
                mAnimator.GetFloat(Actor.CrouchingId)));
        mAnimator.SetBool(InCloseUpId, Cameraman.Instance.IsInCloseUp);

        // Stick X counts for rolling only past 0.6 and when the actor is not square to the camera
        // (|alignment| ≥ 0.05). It is then snapped to ±1 and flipped when alignment is negative.
        var gamepadAxisMoveX = InputControler.Instance.GetAxis(InputControler.AxisId.MoveX);
        if (Mathf.Abs(gamepadAxisMoveX) < 0.6f ||
            Mathf.Abs(mActor.AllignementXZToCamera) < 0.05f)
        {
            gamepadAxisMoveX = 0
                ;
        }

        if (gamepadAxisMoveX != 0)
        {
            gamepadAxisMoveX = Mathf.Sign(gamepadAxisMoveX);
        }

        if (mActor.AllignementXZToCamera < 0)
        {
            gamepadAxisMoveX = -gamepadAxisMoveX;
        }

        if (gamepadAxisMoveX != mDodgeRollLastStickDirection ||
            MoveInputIsNeutralAndQuiet || !mIsFast)
        {
            mDodgeRollAllowed = true;
        }

        // A roll fires on the sprint press while slow (forward speed below 0.5) or aiming, within
        // 1 s of sprint start, not turning 180, and with no listed contextual action shown.
        if (mDodgeRollAllowed && mIsFast && (mActor.NormalizedForwardSpeed < 0.5f ||
                                             mActor.IsEffectivelyAiming))
        {
            if (!mIsRotating180)
            {
                if ((mIsFastSinceTime == 0f) ||
                    (Time.time - mIsFastSinceTime < 1f))
                {
                    if (HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Talk
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Blow
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Insert
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Push
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Ride
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Save
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Take
                        && HUD.Instance.ContextualAction !=
                        OutcastBridge.ContextualActions.Take)
                    {
                        if (gamepadAxisMoveX > 0)
                        {
                            mAnimator.SetTrigger(RightRollId);
                            mDodgeRollAllowed = false;
                            mDodgeRollLastStickDirection = gamepadAxisMoveX;
                        }
                        else if (gamepadAxisMoveX < 0)
                        {
                            mAnimator.SetTrigger(LeftRollId);
                            mDodgeRollAllowed = false;
                            mDodgeRollLastStickDirection = gamepadAxisMoveX;
                        }
                    }
                }
            }
        }

        // True when the input points more than 130° away from facing (dot below about -0.64).
        // Neutral input normalizes to zero, giving dot 0 and false.
        bool isStartOrEndOfMove = Vector3.Dot(direction, worldSpaceMoveNormalized) <
            Mathf.Cos(Mathf.Deg2Rad * 130f);
        // Start/stop transitions need an empty scan, open flat suitable ground, no stairs,
        // strafing, aiming, dialog, close-up, scope or platforming area, and user control. On top
        // of that the input must be neutral while starting or for over 1 s, or reversing.
        bool shouldEnterIntoStartOrStopTransition =
            (surroundings != null) &&
            (surroundings.Length == 0) && !mIsStrafing && !FrontCollisionFound &&
            (weightMax > 0.6f) &&
            ((baseGroundAttributes & OutcastBridge.GroundAtributes.Slope) == 0) &&
            ((frontGroundAttributes & OutcastBridge.GroundAtributes.Slope) == 0) &&
            ((baseGroundAttributes & OutcastBridge.GroundAtributes.NotSuitable) == 0) &&
            ((frontGroundAttributes & OutcastBridge.GroundAtributes.NotSuitable) == 0) &&
            !IsOnStairs && !mActor.IsEffectivelyAiming &&
            !mActor.IsInDialog && mActor.PluginState.userControlEnabled &&
            !Cameraman.Instance.IsInCloseUp && !Cameraman.Instance.IsInScopeMode &&
            ((mActor.LinkedPlatformingArea == null)) &&
            ((mMoveInputIsNeutral &&
              ((mActor.CurrentStateStartMove != null) && (mActor.CurrentStateMoveCycle == null) ||
               (Time.time - mMoveEndedToBeNeutralTime >
                1f))) || isStartOrEndOfMove);
        if (shouldEnterIntoStartOrStopTransition)
        {
            mStartStopAnimationsEnablingCounter++;
        }
        else
        {
            mStartStopAnimationsEnablingCounter = 0;
        }

        mStartStopAnimationsEnabled = mStartStopAnimationsEnablingCounter > 3;
        mAnimator.SetBool(StartStopAnimationsEnabledId, mStartStopAnimationsEnabled);
        // With movement input and transitions enabled, either a 180 turn (reversal) or a start
        // transition (from idle) begins. Transitions are spaced 0.5 s apart and blocked for 2 s
        // after a broken turn.
        if (!mMoveInputIsNeutral && mStartStopAnimationsEnabled &&
            mActor.CurrentUnityPrimaryAction != OutcastBridge.HumanActions.Crouch &&
            !mIsCloseToInteracable)
        {
            if ((mActor.CurrentStateIdle != null) || isStartOrEndOfMove)
            {
                if (!mIsRotating180 && !mIsCloseToInteracable &&
                    (RotateMode == RotateModes.DrivenByTurnAmount) &&
                    (Time.time - mActor.LastTurn180BrokeTime >
                     2f) &&
                    (Time.time - mLastTransitionTime >
                     0.5f))
                {
                    mTurnSpeed = 0;
                    mLastTransitionTime = Time.time;
                    mMaxVelovity = MaxVelocityAfterTransition;
                    if (isStartOrEndOfMove)
                    {
                        {
                            Initiate180Turn(worldSpaceMoveNormalized);
                        }
                    }
                    else
                    {
                        StartTransitionAnimationInProgress = true;
                        mAnimator.SetFloat(TurnParamId, turnLevel);
                        mAnimator.SetFloat(ConstrastedTurnParamId,
                            Mathf.Pow(Mathf.Abs(turnLevel),
                                0.2f) *
                            Mathf.Sign(turnLevel));
                    }
                }
            }
        }

        // Any start transition is abandoned as soon as input goes quiet, transitions disable, or
        // rotation is camera-driven.
        if (MoveInputIsNeutralAndQuiet || !mStartStopAnimationsEnabled ||
            RotateMode == RotateModes.DrivenByCamera)
        {
            StartTransitionAnimationInProgress = false;
        }
        float forward;
        if (StartTransitionAnimationInProgress || mIsRotating180)
        {
            forward = WorldSpaceMoveDirection.magnitude;
        }
        else
        {
            forward = mLocalSpaceMove.z;
        }

        // The forward value is snapped: below 0.1 gives 0, and 0.1–0.5 becomes 0.5, so 0.3 feeds
        // the animator 0.5.
        if (forward < 0.1f)
        {
            forward = 0;
        }
        else if (forward < 0.5f)
        {
            forward = 0.5f;
        }

        float forwardDampTime;
        if (!mStartStopAnimationsEnabled)
        {
            forwardDampTime = StrafeDampTime;
        }
        else if (mMoveInputIsNeutral)
        {
            if (mActor.CurrentStateIdle != null)
            {
                // Once idle for over 0.5 s the forward parameter is set at once; just after
                // entering idle it eases over 1 s.
                if (Time.time - mActor.CurrentStateIdle.LastEntryTime >
                    0.5f)
                {
                    forwardDampTime = 0f;
                }
                else
                {
                    forwardDampTime = 1f;
                }
            }
            else
            {
                forwardDampTime = TurnSpeedInterpolationSpeed;
            }
        }
        else
        {
            forwardDampTime = 0.3f;
        }

        SetAnimatorForward(forward, forwardDampTime, dt);

        mAnimator.SetBool(CarryObjectInLeftHandParamId,
            (mActor.LeftHandProp != null) && !mActor.IsUsingLeftHandObjectToInteract &&
            (mActor.CurrentStateSaveGame == null));

        // True for 0.15 s after OnFootUp. The latched bool also covers a call that lands within
        // the same frame, and it is cleared after being read.
        mAnimator.SetBool("JustChangedFootPhase",
            mFootPhaseChanged ||
            Time.time - mFootPhaseChangeTime < FootPhaseJustChangedFlagDuration);
        mFootPhaseChanged = false;
        mActor.HandleGroundInterpenetration(1f);
    }

    /// <summary>
    /// Zeroes the move and forces both neutral flags in the fields and the animator. Later steps in
    /// the same update see neutral input, which suppresses interactable selection only on the next
    /// scan.
    /// </summary>
    public void CancelMoveInput()
    {
        WorldSpaceMoveDirection = Vector3.zero;
        mMoveInputIsNeutral = true;
        MoveInputIsNeutralAndQuiet = true;
        mAnimator.SetBool(MoveInputNeutralId, mMoveInputIsNeutral);
        mAnimator.SetBool(MoveInputNeutralAndQuietId, MoveInputIsNeutralAndQuiet);
    }

    /// <summary>
    /// The yaw difference is wrapped into [0, 360); values under 180 turn right. Example: facing
    /// 350°, target 10° gives -340 + 360 = 20, a right turn.
    /// </summary>
    private void Initiate180Turn(Vector3 targetDirection)
    {
        mIsRotating180 = true;
        mActor.Turn180TargetedDirection = targetDirection;
        float signedAngle = Quaternion.LookRotation(targetDirection).eulerAngles.y;
        float dangle = signedAngle - mActor.transform.eulerAngles.y;
        if (dangle < 0f)
        {
            dangle += 360f;
        }

        mAnimator.SetBool(StateTurn180.Turn180ByRightId, dangle < 180f);
        mAnimator.SetFloat(TurnParamId, 0);

        mAnimator.SetBool(StateTurn180.Turn180Id, true);
    }

    /// <summary>
    /// Builds the rigidbody velocity from root motion, keeping the current vertical velocity except
    /// in the platform carry, the minimum-speed floor and Torvora cases.
    /// </summary>
    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo,
        int layerIndex)
    {
        if (mActor == null || mActor.IsGrabbed)
        {
            return;
        }

        Vector3 newVelocity = mActor.LinkedRigidbody.velocity;
        bool isSmoothMoveOnMovingPlatform = false;

        if (animator.applyRootMotion)
        {
            // Horizontal velocity is zeroed when idle with neutral input and no stop animation off
            // a ground prop, or during dialog or pause.
            if ((mActor.CurrentStateIdle && mMoveInputIsNeutral &&
                 !mStartStopAnimationsEnabled && mActor.CurrentGroundProp == null) ||
                Cameraman.Instance.IsInDialog || OutcastBridge.paused)
            {
                newVelocity.x = 0;
                newVelocity.z = 0;
            }
            else if (mActor.CurrentGroundProp != null)
            {
                // Standing still on a moving prop: the actor is carried by the prop's last delta
                // rotation and position, and the rigidbody turns kinematic below. When moving, the
                // prop's velocity is added to root motion.
                if (MoveInputIsNeutralAndQuiet && (animator.velocity.sqrMagnitude < 0.01f))
                {
                    Vector3 deltaFromGroundPropPosition =
                        mActor.CurrentGroundProp.transform.InverseTransformPoint(
                            mActor.transform.position);
                    Transform representationTransform =
                        mActor.RepresentationGameObject.transform;
                    Vector3 interpolatedPosition =
                        mActor.CurrentGroundProp.transform.TransformPoint(
                            mActor.CurrentGroundProp.LastDeltaRotationForCutterMovement *
                            deltaFromGroundPropPosition) +
                        mActor.CurrentGroundProp.LastDeltaPositionForCutterMovement;
                    mActor.transform.position = interpolatedPosition;
                    representationTransform.position = interpolatedPosition;
                    mActor.transform.rotation = mActor.CurrentGroundProp
                        .LastDeltaRotationForCutterMovement *
                                                mActor.transform.rotation;
                    isSmoothMoveOnMovingPlatform = true;
                }
                else
                {
                    newVelocity.x = animator.velocity.x + mActor.CurrentGroundProp.Velocity.x;
                    newVelocity.z = animator.velocity.z + mActor.CurrentGroundProp.Velocity.z;
                }
            }
            else if (mActor.IsEffectivelyAiming)
            {
                // Aiming ignores root motion and maps camera-local input straight to m/s.
                Vector3 localMoveSpace = Cameraman.Instance.Camera.transform.InverseTransformVector(WorldSpaceMoveDirection);
                localMoveSpace.x *= StrafeVelocityX;
                localMoveSpace.z *= StrafeVelocityZ;
                Vector3 newWorldMove = Cameraman.Instance.Camera.transform.TransformVector(localMoveSpace);
                newVelocity.x = newWorldMove.x;
                newVelocity.z = newWorldMove.z;
            }
            else
            {
                // Root motion is halved when input is neutral. A floor then applies: 3 m/s under
                // attack, 2.5 when strafing, else 1.5 to 2.25 by forward alignment. The floor
                // replaces velocity only when input magnitude exceeds 0.6 and the projected speed
                // is below it.
                newVelocity.x = animator.velocity.x * (mMoveInputIsNeutral ? 0.5f : 1f);
                newVelocity.z = animator.velocity.z * (mMoveInputIsNeutral ? 0.5f : 1f);
                float minSpeed = mActor.PluginState.isUnderAttack
                    ? 3f
                    : (mIsStrafing ? 2.5f : 1.5f + 0.75f * Mathf.Max(0f, Vector3.Dot(GamepadWorldSpaceMove, mActor.transform.forward)));
                float oldY = newVelocity.y;
                Vector3 newVelocityXZ = newVelocity;
                newVelocityXZ.y = 0;
                if ((Vector3.Project(newVelocityXZ, mLastNonNeutralWorldSpaceMoveNormalizedDirection).sqrMagnitude < minSpeed * minSpeed) &&
                    WorldSpaceMoveDirection.sqrMagnitude > 0.36f)
                {
                    newVelocity = WorldSpaceMoveDirection * minSpeed;
                    newVelocity.y = oldY;
                }

                if (mActor.CurrentGroundProp == null)
                {
                    // The target cap is 3 within 0.5 s of a transition, else 4, doubled when
                    // sprinting. The current cap moves 2 m/s per second of fixed time, so going
                    // from 3 to 4 takes 0.5 s.
                    float maxVelovity = Time.time - mLastTransitionTime <
                                        0.5f
                        ? MaxVelocityAfterTransition
                        : MaxVelocity;
                    if (mIsFast)
                    {
                        maxVelovity *= 2f;
                    }

                    mMaxVelovity =
                        Mathf.MoveTowards(mMaxVelovity, maxVelovity,
                            2f *
                            Time.fixedDeltaTime);
                    if (Mathf.Abs(newVelocity.x) > mMaxVelovity)
                    {
                        newVelocity.x = mMaxVelovity * Mathf.Sign(newVelocity.x);
                    }

                    if (Mathf.Abs(newVelocity.z) > mMaxVelovity)
                    {
                        newVelocity.z = mMaxVelovity * Mathf.Sign(newVelocity.z);
                    }
                }

                // Torvora mode multiplies actor-local forward speed by 10 and forces -5 local
                // vertical velocity.
                if (mTorvoraMode)
                {
                    Vector3 localVelocity = mActor.transform.InverseTransformVector(newVelocity);
                    localVelocity.z *= StrafeVelocityXRolling;
                    localVelocity.y = -5;
                    newVelocity = mActor.transform.TransformVector(localVelocity);
                }
            }
        }

        if ((animator.speed > 0f) && !mActor.IsRiding && !mActor.IsInCinematic && !mActor.IsDead &&
            (mActor.CurrentStateClimbLedge == null) && (mActor.CurrentStateSwim == null))
        {
            // Kinematic only during the smooth platform carry; left untouched while the animator
            // is stopped or during riding, cinematics, death, ledge climbing or swimming.
            mActor.LinkedRigidbody.isKinematic = isSmoothMoveOnMovingPlatform;
        }

        mActor.LinkedRigidbody.velocity = newVelocity;
        if (mActor.CurrentGroundProp != null)
        {
            // The prop deltas are consumed here and reset, so the next call cannot apply them
            // twice.
            mActor.CurrentGroundProp.LastDeltaPositionForCutterMovement = Vector3.zero;
            mActor.CurrentGroundProp.LastDeltaRotationForCutterMovement = Quaternion.identity;
        }
    }

    /// <summary>
    /// Skipped during a jump. It records which foot rose for the animator and, when outdoors at
    /// over half speed on swamp or water off a prop, spawns a splash 0.5 m ahead of that foot. The
    /// splash sits at water height, or ground contact height when no water altitude is set.
    /// </summary>
    public void OnFootUp(bool rigth)
    {
        if (mActor.CurrentStateJump == null)
        {
            mAnimator.SetBool(RigthFootUpId, rigth);
            if (!Cameraman.Instance.IsIndoor && mActor.NormalizedSpeed > 0.5f)
            {
                if ((mActor.GroundType == OutcastBridge.GroundTypes.Swamp) ||
                    ((mActor.WaterAltitude != 0) && (mActor.CurrentGroundProp == null)))
                {
                    Vector3 splashPosition = rigth
                                                 ? mActor.RightFootTransform.position
                                                 : mActor.LeftFootTransform.position;
                    splashPosition += mActor.transform.forward * 0.5f;
                    splashPosition.y = mActor.WaterAltitude != 0
                                           ? mActor.WaterAltitude
                                           : mActor.CurrentStateGroundChecker.GroundContact.y;
                    Object.Instantiate(EffectManager.Instance.SplashWalkMudPrefab,
                        splashPosition, Quaternion.identity);
                }
            }

            mFootPhaseChanged = true;
            mFootPhaseChangeTime = Time.time;
        }
    }

    /// <summary>
    /// Ends the start transition when the animation is "run", input magnitude is under 0.7, or this
    /// is the second call within 1 s. The time is stamped on every call.
    /// </summary>
    public void StartTransitionExit(string animationName)
    {
        if ((animationName == "run") || (WorldSpaceMoveDirection.sqrMagnitude <
                0.7f * 0.7f) ||
            (Time.time - mLastStartTransitionExitEventTime <
             1f))
        {
            StartTransitionAnimationInProgress = false;
            mAnimator.SetTrigger("Exit");
        }

        mLastStartTransitionExitEventTime = Time.time;
    }

    private void OnEnable()
    {
        Reset();
    }

    /// <summary>
    /// Does nothing until mActor is set; it then zeroes the forward and turn parameters, the move
    /// and the rotation mode.
    /// </summary>
    public void Reset()
    {
        if (mActor)
        {
            SetAnimatorForward(0f, 0f, 0f);
            mAnimator.SetFloat(TurnParamId, 0f);
            mTurnAmount = 0f;
            WorldSpaceMoveDirection = Vector3.zero;
            RotateMode = RotateModes.None;
        }
    }

    #endregion
}
