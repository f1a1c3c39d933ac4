/*
 * Shared locomotion support for movement states: it turns stick input into a camera-relative world
 * direction, then into an actor-local move vector and a turn amount, and drives animator
 * parameters and footstep sounds. The GamepadWorldSpaceMove getter updates mMoveInputIsNeutral and
 * MoveInputIsNeutralAndQuiet, which UpdateLocalSpaceMoveData then reads, so the getter should run
 * first each frame. A strafe-before-rotating mode keeps the actor strafing, without turning, when
 * a large turn is asked while actor and camera face the same way. Raycast helpers probe for
 * frontal walls, ledge handholds and ground height. The input-block latch and the last obstacle
 * normal are static, so every instance shares them.
 */
using UnityEngine;

public class StateMoveBase : StateBase
{
    protected const float ObstacleDetectionDistance = 0.8f;
    protected const float ObstacleDetectionDistanceWhenAiming = 1.2f;
    /// <summary>
    /// Rays start this far behind the actor so a wall already touching its front is still hit; the
    /// same amount is added to the ray length so the reach ahead is unchanged.
    /// </summary>
    protected const float ObstacleRayBackupDistance = 0.2f;
    protected const float ObstacleRayDelta = .25f;
    /// <summary>
    /// Dot product above which two wall normals count as the same surface, about 11.5 degrees
    /// apart.
    /// </summary>
    protected const float ObstacleNormalAlignementTreshold = 0.98f;
    /// <summary>
    /// About 0.966: two flattened directions within 15 degrees of each other count as aligned.
    /// </summary>
    static readonly float StrafingBeforeOrientingCameraAlignmentTreshold = Mathf.Cos(15f * Mathf.Deg2Rad);
    const float SlowDownWhenOutOfWorldLimits = 0.7f;
    /// <summary>
    /// Radians of mTurnAmount that start strafe-before-rotating; half of it, 0.15, re-arms the
    /// trigger.
    /// </summary>
    const float StrafeBeforeRotatingTurningTreshold = 0.3f;
    const float StrafeBeforeRotatingDuration = 3f;
    const float StrafeBeforeRotatingWeightExponent = 10f;
    /// <summary>
    /// Change in height, in world units, after which a strafe-before-rotating is cancelled.
    /// </summary>
    const float StrafeBeforeRotatingMaximalDenivelation = .8f;
    const float NearestGroundAltitudeSearchDistance = 100f;

    public static readonly int ForwardParamId = Animator.StringToHash("Forward");
    public static readonly int ForwardUnfilteredParamId = Animator.StringToHash("ForwardUnlitered");
    public static readonly int ForwardLongTermParamId = Animator.StringToHash("ForwardLongTerm");
    public static readonly int TurnParamId = Animator.StringToHash("Turn");
    public static readonly int ConstrastedTurnParamId = Animator.StringToHash("ContrastedTurn");
    public static readonly int StrafeId = Animator.StringToHash("Strafe");
    public static readonly int StrafeUnfliteredId = Animator.StringToHash("StrafeUnfiltered");
    public static readonly int ClimbLedgeParamId = Animator.StringToHash("ClimbLedge");
    public static readonly int MoveInputNeutralId = Animator.StringToHash("MoveInputNeutral");
    public static readonly int MoveInputNeutralAndQuietId = Animator.StringToHash("MoveInputNeutralAndQuiet");
    public static readonly int HasLigthWeaponId = Animator.StringToHash("HasLightWeapon");
    public static readonly int IsAimingId = Animator.StringToHash("IsAiming");

    /// <summary>
    /// Minimum seconds between two sounds from the same foot.
    /// </summary>
    const float MinimalFootStepInterval = 0.2f;

    [System.NonSerialized]
    public bool MoveInputIsNeutralAndQuiet = true;
    [System.NonSerialized]
    public bool StartTransitionAnimationInProgress;

    //Saved for optimization purpose
    protected bool mMoveInputIsNeutral = true;

    /// <summary>
    /// Static, so blocking input here blocks it for every instance at once.
    /// </summary>
    static bool mInactiveTillQuietInput = false;
    static float mInactiveTillQuietInputTime;

    /// <summary>
    /// Setting true also stamps the time that the one-second release below counts from.
    /// </summary>
    public static bool InactiveTillQuietInput
    {
        get { return mInactiveTillQuietInput; }
        set
        {
            mInactiveTillQuietInput = value;
            if (mInactiveTillQuietInput)
            {
                mInactiveTillQuietInputTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Holds the frame counter of the last computation, so the input is worked out once per frame.
    /// </summary>
    float mLastGamepadWorldSpaceMoveGetFrameNumber;
    Vector3 mLastGamepadWorldSpaceMove;
    public Vector3 GamepadWorldSpaceMove
    {
        get
        {
            // A pause lasting over one second, or the pie menu deployed past 0.8, latches input
            // off so a held stick doesn't move the actor once the menu or pause ends.
            if (((OutcastBridge.paused && Time.time - OutcastBridge.Instance.pausedTime > 1f) || (PieMenu.Instance.IsActive && PieMenu.Instance.Deployement > 0.8f)))
            {
                InactiveTillQuietInput = true;
            }
            else if (InactiveTillQuietInput && ((Mathf.Abs(InputControler.Instance.GetAxis(InputControler.AxisId.MoveX)) < 0.4f && Mathf.Abs(InputControler.Instance.GetAxis(InputControler.AxisId.MoveY)) < 0.4f) || (Time.time - mInactiveTillQuietInputTime > 1f)))
            {
                // Released once both axes are under 0.4, or one second after it was latched, even
                // if the stick is still held.
                InactiveTillQuietInput = false;
            }
            // While any blocking condition holds, zero is returned and both neutral flags are
            // forced true; the cached frame number is left alone, so the first unblocked call
            // recomputes.
            if (OutcastBridge.paused || OutcastBridge.Instance.IsTeleporting || Cameraman.Instance.IsInScopeMode || Cameraman.Instance.IsInCinematic || Actor.Cutter.IsDead || mActor .IsInDialog || mActor.IsInteractingWithFrontProp || (!mActor.PluginState.userControlEnabled && mActor.Type == OutcastBridge.ActorTypes.Hero) || InactiveTillQuietInput || TheEnd.GameCompletlyFinished)
            {
                mMoveInputIsNeutral = MoveInputIsNeutralAndQuiet = true;

                // Animator bools are written only for the hero.
                if (mActor.Type == OutcastBridge.ActorTypes.Hero)
                {
                    mAnimator.SetBool(MoveInputNeutralId, mMoveInputIsNeutral);
                    mAnimator.SetBool(MoveInputNeutralAndQuietId, MoveInputIsNeutralAndQuiet);
                }
                return Vector3.zero;
            }
            else
            {
                // Later calls in the same frame return the cached vector without stamping the
                // transition times again.
                if (mLastGamepadWorldSpaceMoveGetFrameNumber != OutcastBridge.frameCounter)
                {
                    mLastGamepadWorldSpaceMoveGetFrameNumber = OutcastBridge.frameCounter;
                    // Camera axes are flattened onto the ground plane so camera pitch doesn't
                    // change the speed.
                    Vector3 camForward = Vector3.Scale(Cameraman.Instance.transform.forward, new Vector3(1, 0, 1)).normalized;
                    Vector3 camRight = Vector3.Scale(Cameraman.Instance.transform.right, new Vector3(1, 0, 1)).normalized;

                    // The Y axis is negated: MoveY = -1 and MoveX = 0 give exactly camForward.
                    mLastGamepadWorldSpaceMove = -InputControler.Instance.GetAxis(InputControler.AxisId.MoveY) * camForward + InputControler.Instance.GetAxis(InputControler.AxisId.MoveX) * camRight;
                    bool previousMoveInputIsNeutral = mMoveInputIsNeutral;
                    // Dead zone: a vector shorter than 0.1 counts as neutral.
                    mMoveInputIsNeutral = (mLastGamepadWorldSpaceMove.sqrMagnitude < 0.1f * 0.1f);
                    if (previousMoveInputIsNeutral == false && mMoveInputIsNeutral == true)
                    {
                        mMoveInputBecomeNeutralTime = Time.time;
                    }

                    if (previousMoveInputIsNeutral == true && mMoveInputIsNeutral == false)
                    {
                        mMoveEndedToBeNeutralTime = Time.time;
                    }

                    // Quiet means neutral for over 0.1 s; released at t = 5.00, quiet from t >
                    // 5.10, on the next frame the getter runs.
                    MoveInputIsNeutralAndQuiet = mMoveInputIsNeutral && (Time.time - mMoveInputBecomeNeutralTime) > 0.1f;

                    if (mActor.Type == OutcastBridge.ActorTypes.Hero)
                    {
                        mAnimator.SetBool(MoveInputNeutralId, mMoveInputIsNeutral);
                        mAnimator.SetBool(MoveInputNeutralAndQuietId, MoveInputIsNeutralAndQuiet);
                    }
                }

                return mLastGamepadWorldSpaceMove;
            }
        }
    }

    protected Vector3 mLocalSpaceMove;

    protected float mMoveInputBecomeNeutralTime;
    protected float mMoveEndedToBeNeutralTime;
    bool mMovingInCameraDirection;
    float mMovingInCameraDirectionStartTime;

    /// <summary>
    /// Relies on mMoveInputIsNeutral from the getter, so the getter must have run this frame.
    /// </summary>
    public void UpdateLocalSpaceMoveData(Vector3 worldSpaceMoveInput, bool onStairs = false)
    {
        if (!mMoveInputIsNeutral)
        {
            // Only lengths above 1 are clamped, so diagonals don't go faster and partial stick
            // tilt stays analog.
            if (worldSpaceMoveInput.sqrMagnitude > 1f)
            {
                worldSpaceMoveInput.Normalize();
            }
            // With the actor facing world +x, an input of (0,0,1) becomes local (-1,0,0); outside
            // world limits, except in one world, it is scaled by 0.7.
            mLocalSpaceMove = mActor.transform.InverseTransformDirection(worldSpaceMoveInput) * ((mActor.IsOutOfWorldLimits && OutcastBridge.Instance.worldId != OutcastBridge.WorldId.Shamazaar) ? SlowDownWhenOutOfWorldLimits : 1f);
            // Radians from the actor's forward, positive to the right; the example above gives
            // -π/2.
            mTurnAmount = Mathf.Atan2(mLocalSpaceMove.x, mLocalSpaceMove.z);
        }
        else
        {
            mLocalSpaceMove = Vector3.zero;
            mTurnAmount = 0f;
        }

        Vector3 actorDir = mActor.transform.forward;
        actorDir.y = 0;
        Vector3 camDir = Cameraman.Instance.transform.forward;
        camDir.y = 0;

        bool previousMovingInCameraDirection = mMovingInCameraDirection;
        // A zero input normalizes to zero, so the dot is 0 and this stays false.
        mMovingInCameraDirection = Vector3.Dot(worldSpaceMoveInput.normalized, camDir.normalized) > StrafingBeforeOrientingCameraAlignmentTreshold;
        if (previousMovingInCameraDirection == false && mMovingInCameraDirection)
        {
            mMovingInCameraDirectionStartTime = Time.time;
        }
        // Strafe-before-rotating is off when actor and camera differ by over 15 degrees, when
        // moving toward the camera's facing for over 0.5 s, when input is quiet, or on stairs.
        if ((Vector3.Dot(actorDir.normalized, camDir.normalized) < StrafingBeforeOrientingCameraAlignmentTreshold) ||
            (mMovingInCameraDirection && Time.time - mMovingInCameraDirectionStartTime > .5f) ||
            MoveInputIsNeutralAndQuiet || onStairs)
        {
            mStrafingBeforeRotatingWeight = 0f;
            mStrafingBeforeOrientating = false;
        }
        else
        {
            // Hysteresis: below 0.15 rad re-arms, above 0.3 rad triggers once per arming, and in
            // between nothing changes.
            if (Mathf.Abs(mTurnAmount) < (StrafeBeforeRotatingTurningTreshold / 2f))
            {
                mHadStrafedBeforeOrientating = false;
                if (!mStrafingBeforeOrientating)
                {
                    mStrafingBeforeRotatingWeight = 0f;
                }
            }
            else if (Mathf.Abs(mTurnAmount) > StrafeBeforeRotatingTurningTreshold && !mHadStrafedBeforeOrientating)
            {
                mHadStrafedBeforeOrientating = true;
                mStrafingBeforeOrientating = true;
                mStrafedBeforeOrientatingStartTime = Time.time;
                // Starting height, checked each frame against the allowed change.
                mStrafingBeforeRotatingInitialY = mActor.transform.position.y;
            }

            if (mStrafingBeforeOrientating)
            {
                //Strafing for ever until the rotation has been applied
                mStrafingBeforeRotatingWeight = 1;

                // Ends once height moves over 0.8 from the start; starting at y = 2.0, it ends
                // above 2.8 or below 1.2.
                if (mStrafingBeforeRotatingWeight == 0f
                    || Mathf.Abs(mActor.transform.position.y - mStrafingBeforeRotatingInitialY) > StrafeBeforeRotatingMaximalDenivelation)
                {
                    mStrafingBeforeRotatingWeight = 0f;
                    mStrafingBeforeOrientating = false;
                }
            }
        }

        // An orientation request replaces the input turn amount.
        if (mActor.HasOrientationRequest)
        {
            float angle = Mathf.Atan2(mActor.transform.forward.x, mActor.transform.forward.z);
            mTurnAmount = mActor.OrientationRequestAngle - angle;
            // Wraps the difference into [-π, π]: requested 3.0 while facing -3.0 gives 6.0, then
            // 6.0 - 2π ≈ -0.28.
            if (mTurnAmount > Mathf.PI)
            {
                mTurnAmount -= 2 * Mathf.PI;
            }
            else if (mTurnAmount < -Mathf.PI)
            {
                mTurnAmount += 2 * Mathf.PI;
            }

            // The request is cleared within 2 degrees, but this frame still applies the small
            // residual turn.
            if (Mathf.Abs(mTurnAmount) < 2 * Mathf.Deg2Rad)
            {
                mActor.HasOrientationRequest = false;
            }

            mTurnAmount *= 4f; //request orientation have a smaller value
        }
    }

    /// <summary>
    /// Shared by all instances; seeds the normal slots on the next detection.
    /// </summary>
    static Vector3 LastObstacleNormal;
    protected bool mHadStrafedBeforeOrientating = false;
    protected bool mStrafingBeforeOrientating = false;
    protected float mStrafedBeforeOrientatingStartTime;

    protected float mStrafingBeforeRotatingWeight;
    protected float mStrafingBeforeRotatingInitialY;

    protected float mTurnAmount;

    //MovementbasedOrientation
    public bool DetectFrontalObstacle(Vector3 normalizedMoveDirection, float ObstacleDetectionHeight, out Vector3 bestObstacleNormal, out bool rawCollisionFound, LayerMask layerMask, float detectionDistance = -1f)
    {
        // Casts three horizontal rays along the move direction at the given height and reports
        // whether a near-vertical wall faces against the movement; bestObstacleNormal gets the
        // most consistent wall normal.
        Vector3 actorPos = mActor.transform.position;
        // Slots without a fresh hit fall back to the last remembered normal.
        Vector3[] normals = new Vector3[3] { LastObstacleNormal, LastObstacleNormal, LastObstacleNormal };
        int count = 0;
        int currentNormalIndex = 0;
        // -1 is the sentinel for picking the default distance, which is longer while aiming.
        if (detectionDistance == -1f)
        {
            detectionDistance = (mActor.IsEffectivelyAiming ? ObstacleDetectionDistanceWhenAiming : ObstacleDetectionDistance) + ObstacleRayBackupDistance;
        }
        else
        {
            detectionDistance += ObstacleRayBackupDistance;
        }
        rawCollisionFound = false;
        // Three rays, offset -0.25, 0 and 0.25 sideways; these steps are exact in binary floating
        // point, so exactly three run.
        for (float delta = -ObstacleRayDelta ; delta <= ObstacleRayDelta ; delta += ObstacleRayDelta)
        {
            RaycastHit ret;
            Vector3 ortho = Vector3.Cross(normalizedMoveDirection,Vector3.up);
            if (Physics.Raycast(actorPos + Vector3.up * ObstacleDetectionHeight - normalizedMoveDirection * ObstacleRayBackupDistance + ortho * delta, normalizedMoveDirection, out ret, detectionDistance, layerMask))
            {
                // Normals with |y| < 0.1 set the raw flag; only |y| < 0.01 are stored, at most
                // three, so the index stays within the array.
                if(Mathf.Abs(ret.normal.y) < 0.1f)
                {
                    rawCollisionFound = true;
                    if(Mathf.Abs(ret.normal.y) < 0.01f)
                    {
                        normals[currentNormalIndex++] = ret.normal;
                        ++count;
                    }
                }
            }
        }

        // The first stored normal wins if it matches the third or the second; otherwise the middle
        // slot is used.
        if ((Vector3.Dot(normals[0], normals[2]) > ObstacleNormalAlignementTreshold) || (Vector3.Dot(normals[0], normals[1]) > ObstacleNormalAlignementTreshold))
            bestObstacleNormal = normals[0];
        else
            bestObstacleNormal = normals[1];

        // With no strict hit the memory is cleared, so the next call starts from zero vectors.
        if (count == 0)
        {
            LastObstacleNormal = Vector3.zero;
        }
        else
        {
            LastObstacleNormal = bestObstacleNormal;
            // True when the normal's sign opposes the move on x or z: moving (1,0,0) into normal
            // (-1,0,0) is true, while along a wall with normal (0,0,-1) it is false.
            if ((normalizedMoveDirection.x > 0f && bestObstacleNormal.x < 0f) ||
                (normalizedMoveDirection.x < 0f && bestObstacleNormal.x > 0f) ||
                (normalizedMoveDirection.z > 0f && bestObstacleNormal.z < 0f) ||
                (normalizedMoveDirection.z < 0f && bestObstacleNormal.z > 0f))
            {
                return true;
            }
        }
        return false;
    }

    // Looks for a ledge a hand can hold: a wall ahead of position (along direction, lateralOffset to the right) whose flat top
    // lies between ledgeY - ledgeYTolerance and ledgeY + ledgeYTolerance above position. edge is that top, at the wall.
    protected bool DetectHandHold(Vector3 position, Vector3 direction, float ledgeY, float ledgeYTolerance, float lateralOffset, out Vector3 edge)
    {
        edge = Vector3.zero;
        direction.y = 0f;
        direction.Normalize();
        // Cross(up, direction) points to the right of direction.
        Vector3 origin = position + Vector3.Cross(Vector3.up, direction) * lateralOffset - direction * ObstacleRayBackupDistance;
        RaycastHit hit;
        // The first ray runs at the bottom of the tolerance band.
        if (!Physics.Raycast(origin + Vector3.up * (ledgeY - ledgeYTolerance), direction, out hit, ObstacleDetectionDistance + ObstacleRayBackupDistance, Actor.StaticObstaclesLayerMask))
            return false;
        // Steps 5 cm past the wall face and casts down across the whole band: with ledgeY 1.5 and
        // tolerance 0.2, down from 1.7 to 1.3.
        Vector3 above = hit.point + direction * 0.05f + Vector3.up * (2f * ledgeYTolerance);
        // The top must be fairly flat, normal.y at least 0.7.
        if (!Physics.Raycast(above, Vector3.down, out hit, 2f * ledgeYTolerance, Actor.StaticObstaclesLayerMask) || hit.normal.y < 0.7f)
            return false;
        edge = hit.point;
        return true;
    }

    /// <summary>
    /// Returns the height of the ground below position, or float.MinValue if none is found within
    /// range.
    /// </summary>
    public float GetNearestGroundAltitude(Vector3 position)
    {
        RaycastHit hitInfo;
        Vector3 startPos = position + NearestGroundAltitudeSearchDistance * Vector3.up;
        // If a ceiling lies within 100 units above, the downward cast starts under it, so the roof
        // isn't taken for ground.
        if (Physics.Raycast(position, Vector3.up, out hitInfo, NearestGroundAltitudeSearchDistance, Actor.GetAltLayerMask))
        {
            startPos = hitInfo.point;
        }

        // A thin sphere cast of 200 units reaches well below the starting point.
        if (Physics.SphereCast(startPos, 0.05f, -Vector3.up, out hitInfo, 200.0f, Actor.GetAltLayerMask))
        {
            return hitInfo.point.y;
        }
        else
        {
            return float.MinValue;
        }
    }

    /// <summary>
    /// Writes the damped Forward value and an undamped copy for states that need the raw value.
    /// </summary>
    protected void SetAnimatorForward(float forward, float dampTime, float deltaTime)
    {
        // A zero damp time sets the value at once.
        if (dampTime == 0f)
        {
            mAnimator.SetFloat(ForwardParamId, forward);
        }
        else
        {
            mAnimator.SetFloat(ForwardParamId, forward, dampTime, deltaTime);
        }
        mAnimator.SetFloat(ForwardUnfilteredParamId, forward);
    }

    protected void SetAnimatorStrafe(float strafe, float dampTime, float deltaTime)
    {
        if (dampTime == 0f)
        {
            mAnimator.SetFloat(StrafeId, strafe);
        }
        else
        {
            mAnimator.SetFloat(StrafeId, strafe, dampTime, deltaTime);
        }
        mAnimator.SetFloat(StrafeUnfliteredId, strafe);
    }

    protected void UpdateAiming(float deltaTime)
    {
        // Blend target is the larger of the aim IK weight and 1 for a heavy gun, 0.1 for any other
        // gun, 0 with none, damped over 0.3 s.
        mAnimator.SetFloat(HasLigthWeaponId, Mathf.Max(mActor.AimIkWeight, mActor.CurrentGun ? (mActor.CurrentGun.Weight == DesignParameters.Gun.Weight.Heavy ? 1f : 0.1f) : 0f), 0.3f, deltaTime);

        mAnimator.SetBool(IsAimingId, mActor.IsEffectivelyAiming);
    }

    float mLastLeftFootContactTime;
    float mLastRightFootContactTime;
    /// <summary>
    /// Plays a ground contact sound unless jumping, or on water indoors, with each foot throttled
    /// on its own.
    /// </summary>
    public void OnFootContact(bool right)
    {
        if (mActor.CurrentStateJump == null
            && ((right && (Time.time - mLastRightFootContactTime) > MinimalFootStepInterval) || (!right && (Time.time - mLastLeftFootContactTime) > MinimalFootStepInterval))
            && !(Cameraman.Instance.IsIndoor && mActor.GroundType == OutcastBridge.GroundTypes.Water)
            )
        {
            mActor.PlayGoundContactSound(0f);
        }

        // The time is stamped even when the sound was skipped, so contacts every 0.15 s on one
        // foot never sound.
        if (right)
            mLastRightFootContactTime = Time.time;
        else
            mLastLeftFootContactTime = Time.time;
    }
}
