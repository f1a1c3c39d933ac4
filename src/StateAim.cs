/*
 * Runs an actor's aiming each frame. For the hero, PostCharacterRotationUpdate picks an aim point
 * from a ray through the crosshair or from a locked target's bounds, and smooths that point in
 * camera space. It then places the aim IK target and pole, ramps the "Aiming" layer weight, and
 * raises the gun when short probes hit obstacles. Non-hero actors take their aim point from the
 * plugin state instead. OnPostIKUpdate decides acquisition and lock from the plugin's targeted
 * object, and the next PostCharacterRotationUpdate reads that result. OnFirstEnter must run first,
 * since it caches the IK transforms, the layer index and the obstacle mask.
 */
using UnityEngine;

public class StateAim : StateBase
{
    /// <summary>
    /// Rates per second for the Aiming layer weight: going from 0 to 1 takes about 0.33 s normally
    /// and 1 s while reloading, and going from 1 to 0 takes 0.5 s.
    /// </summary>
    private const float IKEnablingSpeed = 3f;
    private const float IKEnablingSpeedWhenReloading = 1f;
    private const float IKDisablingSpeed = 2f;
    /// <summary>
    /// Local z of the aiming collider's centre at full aiming weight, scaled down by mAimingWeight.
    /// </summary>
    private const float AimingColliderZ = 0.6f;
    /// <summary>
    /// Height of the IK pole target above the rough gun position.
    /// </summary>
    private const float PoleTargetDistance = 100f;
    private const float RandomPoleTargetDistanceRatio = 0.1f;
    /// <summary>
    /// Farthest distance from the actor at which a target may be locked; it is compared squared, as
    /// 1225.
    /// </summary>
    private const float MaximumTargetLockingDistance = 35f;
    /// <summary>
    /// Margins that widen the target's viewport rectangle in the lock test of OnPostIKUpdate.
    /// </summary>
    private const float ViewportHorizontalBoundLockMargin = 0.06f;
    private const float ViewportVerticalBoundLockMargin = 0.1f;
    /// <summary>
    /// Length of the crosshair ray; half of it (40) seeds the filtered aim point before the first
    /// snap.
    /// </summary>
    private const float TargetSearchMaximumDistance = 80f;
    /// <summary>
    /// Heights above the actor's position for the obstacle probes; the standard height is also used
    /// by the facing test and the head-height test.
    /// </summary>
    private const float StandardAimingHeight = 1.2f;
    private const float QuarterAimingHeight = 1.375f;
    private const float MidAimingHeight = 1.55f;
    private const float HighAimingHeight = 1.9f;
    private const float VeryHighAimingHeight = 2.5f;
    
    public const float ViewportTargetYCenter = 0.5f;
    public const float ViewportTargetYHigh = 0.58f;
    /// <summary>
    /// Set on every hero aiming update from the CrosshairPosition option (0 gives 0.5, anything
    /// else 0.58); it is static, so all instances share it.
    /// </summary>
    public static float ViewportTargetY;

    /// <summary>
    /// Rough gun position in actor space (0.2 right, 1.5 up, 1 forward), used for the facing test
    /// and the pole target.
    /// </summary>
    private static readonly Vector3 LocalSpaceRougthGunPosition = new Vector3(0.2f, 1.5f, 1.0f);

    [System.NonSerialized]
    public OutcastBridge.ObjectInstance TargetedObjectInstanceFromPlugin;

    [System.NonSerialized]
    public Transform LockedTargetTransform;

    [System.NonSerialized]
    public Actor AquiredTargetActor;

    [System.NonSerialized]
    public bool TargetTooFast;

    private Transform mIkTargetTransform;
    private Transform mIkPoleTargetTransform;
    private int mAimingLayerId;
    /// <summary>
    /// Current Aiming layer weight in [0, 1]; it also drives the aim IK, the look-at IK and the
    /// aiming collider.
    /// </summary>
    private float mAimingWeight;
    /// <summary>
    /// Random pole wobble: a new target is drawn every 0.5 s and SmoothDamp eases toward it.
    /// </summary>
    private Vector3 mRandomPoleOffsetTarget;
    private Vector3 mRandomPoleOffset;
    private Vector3 mRandomPoleOffsetFilteringVelocity;
    private float mRandomPoleOffsetTime;
    private Bounds mLockedTargetBounds;
    /// <summary>
    /// Aim point held in camera-local space, so it follows camera motion at once and only the
    /// remaining change is rate-limited.
    /// </summary>
    private Vector3 mFilteredTargetPositionInCameraSpace;
    /// <summary>
    /// When set, the next IK update snaps the filtered point to the new aim point instead of
    /// sliding toward it.
    /// </summary>
    private bool mResetFilteredTargetPositionInCameraSpace;
    /// <summary>
    /// Crosshair ray from the latest IK update; OnPostIKUpdate reuses it for the lock test.
    /// </summary>
    private Vector3 mTargetSearchOrigin;
    private Vector3 mTargetSearchEnd;
    private Vector3 mTargetSearchDirection;
    private LayerMask mObstacleLayerMask;
    /// <summary>
    /// Heavy-aiming blend noise: a random value redrawn on a speed-dependent period and smoothed
    /// into mFilteredHeavyAimingWeight.
    /// </summary>
    private float mLastHeavyAimingRandomisationTime;
    private float mLastHeavyAimingRandomisation;
    private float mFilteredHeavyAimingWeight;
    private float mHeavyAimingWeightFilteringSpeed;

    public static readonly int BlindAimingId = Animator.StringToHash("BlindAiming");
    public static readonly int HeavyAimingId = Animator.StringToHash("HeavyAiming");
    public static readonly int ShootShortRecoilId = Animator.StringToHash("ShootShortRecoil");
    public static readonly int ShootLongRecoilId = Animator.StringToHash("ShootLongRecoil");

    public int TargettedObjectIdFromPlugin
    {
        set
        {
            // Cleared first, so an id of -1, AimAssist turned off, or an id the bridge can't
            // resolve all leave no target.
            this.TargetedObjectInstanceFromPlugin = null;

            if (value != -1 && OptionsManager.Instance.GetBool("AimAssist"))
            {
                OutcastBridge.ObjectInstance theObject = OutcastBridge.Instance.GetObjectInstance(value);

                if (theObject != null)
                {
                    this.TargetedObjectInstanceFromPlugin = theObject;
                }
            }
        }
    }

    private Transform GunHotSpot
    {
        // Prefers the gun's hot spot, then the gun transform, then the actor when no gun is held.
        get
        {
            if (mActor.CurrentGun != null)
            {
                if (mActor.CurrentGun.HotSpot != null)
                {
                    return mActor.CurrentGun.HotSpot;
                }
                else
                {
                    return mActor.CurrentGun.transform;
                }
            }
            else
            {
                return mActor.transform;
            }
        }
    }

    public override void OnFirstEnter()
    {
        base.OnFirstEnter();
        // Caches the aim IK solver's target and pole transforms, which the update methods move
        // each frame.
        mIkTargetTransform = mActor.LinkedAimIk.solver.target;
        mIkPoleTargetTransform = mActor.LinkedAimIk.solver.poleTarget;
        mActor.CurrentStateAim = this;
        mAimingLayerId = mAnimator.GetLayerIndex("Aiming");
        mFilteredTargetPositionInCameraSpace = Vector3.forward * StateAim.TargetSearchMaximumDistance * 0.5f;

        if (mActor.Type == OutcastBridge.ActorTypes.Hero)
        {
            // Only the hero gets an obstacle mask, since only the hero path runs the obstacle
            // probes.
            mObstacleLayerMask = UnityEngine.LayerMask.GetMask("Static Environment - far clipping", "Static Environment - medium clipping", "Static Environment - close clipping", "Static Environment - very close clipping", "Static Environment - ignored by carts", "Static Environment - indoor", "Props", "Carts");
        }

        if (mActor.Type != OutcastBridge.ActorTypes.Hero && mActor.AimingCollider != null)
        {
            // Non-hero actors never use the aiming collider, so it starts disabled.
            mActor.AimingCollider.enabled = false;
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();
        this.OnAimingStart();
    }

    public void OnAimingStart()
    {
        // Makes the next IK update snap to the current aim point instead of easing from a point
        // left over from earlier aiming.
        mResetFilteredTargetPositionInCameraSpace = true;
    }

    public override void OnExit()
    {
        base.OnExit();

        // Layer weight is set only on an initialized animator; the IK and cached weights are
        // zeroed in either case.
        if (mAnimator.isInitialized)
        {
            mAnimator.SetLayerWeight(mAimingLayerId, 0.0f);
        }

        mActor.AimIkWeight = 0.0f;
        mAimingWeight = 0.0f;
    }

    public void PostCharacterRotationUpdate()
    {
        // Skipped while paused or grabbed, leaving all weights as they were.
        if (OutcastBridge.paused || mActor.IsGrabbed) return;

        if (mActor.Type != OutcastBridge.ActorTypes.Hero)
        {
            this.PostCharacterRotationUpdateTalan();
            return;
        }

        Vector3 actorPosition = mActor.transform.position;
        Vector3 actorRight = mActor.transform.right;
        Vector3 actorForward = mActor.transform.forward;
        Vector3 cameraForward = Cameraman.Instance.Camera.transform.forward;

        ViewportTargetY = OptionsManager.Instance.GetInt("CrosshairPosition") == 0 ? ViewportTargetYCenter : ViewportTargetYHigh;

        // With no gun or a dart gun, the else branch at the end turns aim IK, collider and layer
        // off.
        if ((mActor.CurrentGun != null) && (mActor.CurrentGun.ObjectType != OutcastBridge.ObjectTypes.DartGun))
        {
            bool isAimingTowardsActor = false;
            RaycastHit raycastHit;

            // Probes 2 units along the camera's forward vector from 0.25 to the actor's right. For
            // light guns each higher probe runs only when the one below is blocked.
            bool isBlockedAtStandardAimingHeight = Physics.Raycast(actorPosition + actorRight * 0.25f + Vector3.up * StandardAimingHeight, cameraForward, out raycastHit, 2.0f, mObstacleLayerMask);
            bool isBlockedAtQuarterAimingHeight = false;
            bool isBlockedAtMidAimingHeight = false;
            bool isBlockedAtVeryHighAimingHeight = false;

            if (mActor.CurrentGun.Weight == Gun.Weights.Light)
            {
                if (isBlockedAtStandardAimingHeight)
                {
                    isBlockedAtQuarterAimingHeight = Physics.Raycast(actorPosition + actorRight * 0.25f + Vector3.up * StateAim.QuarterAimingHeight, cameraForward, out raycastHit, 2.0f, mObstacleLayerMask);

                    if (isBlockedAtQuarterAimingHeight)
                    {
                        isBlockedAtMidAimingHeight = Physics.Raycast(actorPosition + actorRight * 0.25f + Vector3.up * StateAim.MidAimingHeight, cameraForward, out raycastHit, 2.0f, mObstacleLayerMask);

                        if (isBlockedAtMidAimingHeight)
                        {
                            isBlockedAtVeryHighAimingHeight = Physics.Raycast(actorPosition + actorRight * 0.25f + Vector3.up * StateAim.VeryHighAimingHeight, cameraForward, out raycastHit, 2.0f, mObstacleLayerMask);
                        }
                    }
                }
            }
            else
            {
                // Heavy
                isBlockedAtMidAimingHeight = true;
                isBlockedAtVeryHighAimingHeight = true;
            }

            // Lowest free height chosen: blocked standard with free quarter gives 0.25, free mid
            // gives 0.5, free very high gives 1.0; all blocked or standard free gives 0.
            float highAimingWeightTarget = 0.0f;

            if (isBlockedAtStandardAimingHeight)
            {
                if (!isBlockedAtQuarterAimingHeight)
                {
                    highAimingWeightTarget = 0.25f;
                }
                else if (!isBlockedAtMidAimingHeight)
                {
                    highAimingWeightTarget = 0.5f;
                }
                else if (!isBlockedAtVeryHighAimingHeight)
                {
                    highAimingWeightTarget = 1.0f;
                }
            }

            // Rate is 0.3 + 1.5 × remaining gap per second, so going from 0 to 1 starts at 1.8/s
            // and slows to 0.3/s near the end.
            mActor.HighAimingWeight = Mathf.MoveTowards(mActor.HighAimingWeight, highAimingWeightTarget, Time.deltaTime * (0.3f + Mathf.Abs(highAimingWeightTarget - mActor.HighAimingWeight) * 1.5f));
            mAnimator.SetFloat(BlindAimingId, mActor.HighAimingWeight);

            // Aiming IK start.
            if (mActor.IsEffectivelyAiming && mActor.EnableAimingIK)
            {
                // Ray through the crosshair, from the near clip plane to a depth of 80 units.
                mTargetSearchOrigin = Cameraman.Instance.Camera.ViewportToWorldPoint(new Vector3(0.5f, StateAim.ViewportTargetY, Cameraman.Instance.Camera.nearClipPlane));
                mTargetSearchEnd = Cameraman.Instance.Camera.ViewportToWorldPoint(new Vector3(0.5f, StateAim.ViewportTargetY, StateAim.TargetSearchMaximumDistance));
                mTargetSearchDirection = (mTargetSearchEnd - mTargetSearchOrigin).normalized;
                OutcastBridge.AimingInfo aimingInfo;
                aimingInfo.position = mTargetSearchOrigin;
                aimingInfo.direction = mTargetSearchDirection;
                // The plugin receives the crosshair ray and the currently acquired actor each
                // aiming frame.
                aimingInfo.aquiredTargetOActor = (AquiredTargetActor != null) ? AquiredTargetActor.pOActor : System.IntPtr.Zero;
                OutcastBridge.SetAiming(ref aimingInfo);
                Debug.DrawLine(mTargetSearchOrigin, mTargetSearchEnd);
                Vector3 aimingPoint;

                if (LockedTargetTransform != null)
                {
                    // Aims slightly above the locked bounds' centre (0.3 of the half-height); if
                    // geometry blocks the line from the gun, it aims higher at 0.8.
                    aimingPoint = mLockedTargetBounds.center + Vector3.up * mLockedTargetBounds.extents.y * 0.3f;
                    Vector3 gunPosition;

                    if (mActor.CurrentGun.HotSpot)
                    {
                        gunPosition = mActor.CurrentGun.HotSpot.transform.position;
                    }
                    else
                    {
                        gunPosition = mActor.CurrentGun.transform.position;
                    }

                    Vector3 gunToTarget = aimingPoint - gunPosition;

                    if (Physics.Raycast(gunPosition, gunToTarget.normalized, out raycastHit, gunToTarget.magnitude, WeaponManager.Instance.BulletWithoutActorsCollisionsLayerMask))
                    {
                        aimingPoint = mLockedTargetBounds.center + Vector3.up * mLockedTargetBounds.extents.y * 0.8f;
                    }
                }
                else if (Physics.Raycast(mTargetSearchOrigin, mTargetSearchDirection, out raycastHit, StateAim.TargetSearchMaximumDistance, WeaponManager.Instance.BulletCollisionsLayerMask))
                {
                    aimingPoint = raycastHit.point;
                }
                else
                {
                    aimingPoint = mTargetSearchOrigin + mTargetSearchDirection * StateAim.TargetSearchMaximumDistance;
                }

                if (mResetFilteredTargetPositionInCameraSpace)
                {
                    mResetFilteredTargetPositionInCameraSpace = false;
                    mFilteredTargetPositionInCameraSpace = Cameraman.Instance.Camera.transform.InverseTransformPoint(aimingPoint);
                }
                else
                {
                    // Eases toward the new point at 10 units per second in camera space.
                    mFilteredTargetPositionInCameraSpace = Vector3.MoveTowards(mFilteredTargetPositionInCameraSpace, Cameraman.Instance.Camera.transform.InverseTransformPoint(aimingPoint), Time.deltaTime * 10.0f);
                }

                mIkTargetTransform.position = Cameraman.Instance.Camera.transform.TransformPoint(mFilteredTargetPositionInCameraSpace);

                // Facing test: the direction from a point one unit behind the rough gun must point
                // forward (dot > 0.3), and the aim point must be more than 1.2 units from the
                // point at standard height.
                Vector3 gunPos = mActor.transform.TransformPoint(LocalSpaceRougthGunPosition);
                Vector3 aimingDirection = (aimingPoint - (gunPos - actorForward)).normalized;
                isAimingTowardsActor = (Vector3.Dot(aimingDirection, actorForward) > 0.3f) && ((aimingPoint - (actorPosition + Vector3.up * StateAim.StandardAimingHeight)).sqrMagnitude > 1.44f);

                // Draws a new horizontal offset of up to ±10 on x and z every half second.
                if ((Time.time - mRandomPoleOffsetTime) > 0.5f)
                {
                    mRandomPoleOffsetTime = Time.time;
                    mRandomPoleOffsetTarget = new Vector3(Random.Range(-10.0f, 10.0f), 0.0f, Random.Range(-10.0f, 10.0f));
                }

                mRandomPoleOffset = Vector3.SmoothDamp(mRandomPoleOffset, mRandomPoleOffsetTarget, ref mRandomPoleOffsetFilteringVelocity, 0.5f);
                // Pole sits 100 units above the gun, and 25 units to the left for non-heavy guns.
                // The wobble is scaled by 1 − NormalizedSpeed, so it fades out at full speed.
                mIkPoleTargetTransform.position = gunPos + Vector3.up * PoleTargetDistance + mActor.transform.right * ((mActor.CurrentGun.Weight == Gun.Weights.Heavy) ? 0.0f : -25.0f) + mRandomPoleOffset * (1.0f - mActor.NormalizedSpeed);

                mActor.LinkedAimIk.solver.transform = mActor.CurrentGun.transform;
            }
            // Aiming IK end.

            if (mAimingLayerId <= 0)
            {
                Debug.LogError("Invalid Layer ID");
            }

            // Starts from the layer weight the animator currently holds, so the ramp continues
            // from its real value.
            mAimingWeight = mAnimator.GetLayerWeight(mAimingLayerId);

            if (isAimingTowardsActor && mAimingWeight < 1.0f)
            {
                // Ramps up at 1/s while a reload state exists, otherwise at 3/s, clamped at 1.
                mAimingWeight += ((mActor.CurrentStateReloadGun != null) ? IKEnablingSpeedWhenReloading : IKEnablingSpeed) * Time.deltaTime;

                if (mAimingWeight > 1.0f)
                {
                    mAimingWeight = 1.0f;
                }
            }

            if (!isAimingTowardsActor && mAimingWeight > 0.0f)
            {
                // Ramps down at 2/s when not facing the aim point, clamped at 0.
                mAimingWeight -= IKDisablingSpeed * Time.deltaTime;

                if (mAimingWeight <= 0.0f)
                {
                    mAimingWeight = 0.0f;
                }
            }

            mAnimator.SetLayerWeight(mAimingLayerId, mAimingWeight);

            mActor.AimIkWeight = mAimingWeight;

            // Look-at IK shares the aiming weight and looks at the same point as the aim IK
            // target.
            mActor.LookAtIkWeight = mAimingWeight;
            mActor.LinkedLookAtIk.solver.target.position = mIkTargetTransform.position;

            Vector3 aimingColliderCenter = mActor.AimingCollider.center;
            // Collider centre moves forward in proportion to the weight; the collider stays on
            // only while the weight is positive and the actor is not riding.
            aimingColliderCenter.z = AimingColliderZ *mAimingWeight;
            mActor.AimingCollider.center = aimingColliderCenter;
            mActor.AimingCollider.enabled = (mAimingWeight > 0.0f) && !mActor.IsRiding;

            if (mActor.CurrentGun != null)
            {
                bool isHeavyGun = mActor.CurrentGun.Weight == Gun.Weights.Heavy;
                // Redraw period runs from 0.7 s at standstill to 0.3 s at full speed. At full
                // speed with a heavy gun the draw is in [0, 0.6], so the blend target lies in
                // [0.4, 1].
                var randomisationDuration = (1.0f - mActor.NormalizedSpeed) * 0.4f + 0.3f;

                if (Time.time - mLastHeavyAimingRandomisationTime > randomisationDuration)
                {
                    mLastHeavyAimingRandomisation = Random.Range(0.0f, 0.3f + mActor.NormalizedSpeed * (isHeavyGun ? 0.3f : 0.1f));
                    mLastHeavyAimingRandomisationTime = Time.time;
                }

                mFilteredHeavyAimingWeight = Mathf.SmoothDamp(mFilteredHeavyAimingWeight, Mathf.Clamp(isHeavyGun ? 1.0f - mLastHeavyAimingRandomisation : mLastHeavyAimingRandomisation, 0.0f, 1.0f), ref mHeavyAimingWeightFilteringSpeed, randomisationDuration);
                mAnimator.SetFloat(HeavyAimingId, mFilteredHeavyAimingWeight);

                if (isHeavyGun)
                {
                    // Heavy guns use fixed bone weights regardless of aiming weight.
                    mActor.LinkedAimIk.solver.bones[0].weight = 0.2f;
                    mActor.LinkedAimIk.solver.bones[1].weight = 0.2f;
                    mActor.LinkedAimIk.solver.bones[2].weight = 0.2f;
                    mActor.LinkedAimIk.solver.bones[3].weight = 0.0f;
                    mActor.LinkedAimIk.solver.bones[4].weight = 1.0f;
                }
                else
                {
                    // Light guns scale the bones by w² when facing and by w otherwise. For
                    // example, w = 0.5 while facing gives 0.25, and the bones get 0.025, 0.05,
                    // 0.25, 0.75 and 0.75.
                    float gunWeightedIkWeight = mAimingWeight * (isAimingTowardsActor ? mAimingWeight : 1.0f);
                    mActor.LinkedAimIk.solver.bones[0].weight = 0.1f * gunWeightedIkWeight;
                    mActor.LinkedAimIk.solver.bones[1].weight = 0.2f * gunWeightedIkWeight;
                    mActor.LinkedAimIk.solver.bones[2].weight = gunWeightedIkWeight;
                    mActor.LinkedAimIk.solver.bones[3].weight = 1.0f - gunWeightedIkWeight;
                    mActor.LinkedAimIk.solver.bones[4].weight = 1.0f - gunWeightedIkWeight;
                }
            }
        }
        else
        {
            mActor.AimIkWeight = 0.0f;
            mActor.AimingCollider.enabled = false;
            mAnimator.SetLayerWeight(mAimingLayerId, 0.0f);
        }
    }

    public void PostCharacterRotationUpdateTalan()
    {
        // Non-hero actors aim at the plugin-supplied point, with no probes, filtering or reload
        // slowdown; the weight ramps at 3/s up and 2/s down.
        if (mActor.IsEffectivelyAiming)
        {
            mIkTargetTransform.position = mActor.PluginState.aimingPoint;
            mActor.LinkedAimIk.solver.transform = mActor.CurrentGun.transform;
        }

        if (mActor.IsEffectivelyAiming)
        {
            if (mAimingWeight < 1.0f)
            {
                mAimingWeight += IKEnablingSpeed * Time.deltaTime;
                if (mAimingWeight > 1.0f)
                {
                    mAimingWeight = 1.0f;
                }
            }
        }

        if ((!mActor.IsEffectivelyAiming) && (mAimingWeight > 0.0f))
        {
            mAimingWeight -= IKDisablingSpeed * Time.deltaTime;
            if (mAimingWeight <= 0.0f)
            {
                mAimingWeight = 0.0f;
            }
        }

        mAnimator.SetLayerWeight(mAimingLayerId, mAimingWeight);
        mActor.AimIkWeight = mAimingWeight;
    }

    public void OnShoot()
    {
        // Tracer and perforator guns play the short recoil, while the other three listed types
        // play the long recoil; any other type triggers no animation and no camera recoil.
        switch (mActor.CurrentGun.ObjectType)
        {
            case OutcastBridge.ObjectTypes.TracerGun:
            case OutcastBridge.ObjectTypes.PerforatorGun:
                mAnimator.SetTrigger(ShootShortRecoilId);
                Cameraman.Instance.Recoil = true;
                break;

            case OutcastBridge.ObjectTypes.FirstPlayerWeapon:
            case OutcastBridge.ObjectTypes.BoomerGun:
            case OutcastBridge.ObjectTypes.CrossbowGun:
                mAnimator.SetTrigger(ShootLongRecoilId);
                Cameraman.Instance.Recoil = true;
                break;
        }
    }

    public void OnPostIKUpdate()
    {
        if (OutcastBridge.paused || mActor.IsGrabbed) return;

        // Lock state is cleared on every hero frame with a non-dart gun; it survives only when
        // this frame's test passes again.
        if ((this.mActor.Type == OutcastBridge.ActorTypes.Hero) && (this.mActor.CurrentGun != null) && (this.mActor.CurrentGun.ObjectType != OutcastBridge.ObjectTypes.DartGun))
        {
            this.TargetTooFast = false;
            this.LockedTargetTransform = null;
            this.AquiredTargetActor = null;

            if (this.mActor.IsEffectivelyAiming && this.TargetedObjectInstanceFromPlugin != null)
            {
                if (this.TargetedObjectInstanceFromPlugin.actor != null)
                {
                    // Velocity is turned into camera space, so x is the target's sideways motion
                    // on screen.
                    Vector3 targetVelocity = Cameraman.Instance.Camera.transform.InverseTransformVector(this.TargetedObjectInstanceFromPlugin.actor.Velocity);
                    this.TargetTooFast = Mathf.Abs(targetVelocity.x) > 2.0f;
                }

                this.mLockedTargetBounds = this.TargetedObjectInstanceFromPlugin.renderer.bounds;
                Vector3 targetBoundsExtents = this.mLockedTargetBounds.extents;
                float targetBoundsExtentY = targetBoundsExtents.y;
                float targetBoundsHorizontalExtent;

                // Humans use a fixed half-width of 0.35; other targets use the smaller of their
                // bounds' x and z half-extents.
                if ((this.TargetedObjectInstanceFromPlugin.actor != null) && this.TargetedObjectInstanceFromPlugin.actor.IsHuman)
                {
                    targetBoundsHorizontalExtent = 0.35f;
                }
                else
                {
                    targetBoundsHorizontalExtent = targetBoundsExtents.x < targetBoundsExtents.z ? targetBoundsExtents.x : targetBoundsExtents.z;
                }

                // Point on the crosshair ray at the target's camera depth. Its viewport position
                // is compared with the target's lower-left and upper-right corners built along the
                // camera's right and up axes.
                Vector3 closestPointToScreenCenter = this.mTargetSearchOrigin + this.mTargetSearchDirection * Cameraman.Instance.Camera.transform.InverseTransformPoint(this.TargetedObjectInstanceFromPlugin.transform.position).z;
                Vector3 screenCenterLocationInViewport = Cameraman.Instance.Camera.WorldToViewportPoint(closestPointToScreenCenter);
                Vector3 targetLocationInViewport = Cameraman.Instance.Camera.WorldToViewportPoint(this.TargetedObjectInstanceFromPlugin.renderer.bounds.center - Cameraman.Instance.Camera.transform.right * targetBoundsHorizontalExtent - Cameraman.Instance.Camera.transform.up * targetBoundsExtentY);
                Vector3 targetLocationInViewportOther = Cameraman.Instance.Camera.WorldToViewportPoint(this.TargetedObjectInstanceFromPlugin.renderer.bounds.center + Cameraman.Instance.Camera.transform.right * targetBoundsHorizontalExtent + Cameraman.Instance.Camera.transform.up * targetBoundsExtentY);

                // Widened by 0.06 horizontally and 0.1 vertically in viewport units.
                if ((screenCenterLocationInViewport.x > (targetLocationInViewport.x - ViewportHorizontalBoundLockMargin)) && (screenCenterLocationInViewport.x < (targetLocationInViewportOther.x + ViewportHorizontalBoundLockMargin)) && (screenCenterLocationInViewport.y > (targetLocationInViewport.y - ViewportVerticalBoundLockMargin)) && (screenCenterLocationInViewport.y < (targetLocationInViewportOther.y + ViewportVerticalBoundLockMargin)))
                {
                    this.AquiredTargetActor = this.TargetedObjectInstanceFromPlugin.actor;

                    // Locking also needs a slow target, a distance under 35 and one of the three
                    // listed gun types.
                    if (!this.TargetTooFast)
                    {
                        if ((this.TargetedObjectInstanceFromPlugin.transform.position - this.mActor.transform.position).sqrMagnitude < MaximumTargetLockingDistance * MaximumTargetLockingDistance)
                        {
                            if ((this.mActor.CurrentGun.ObjectType == OutcastBridge.ObjectTypes.FirstPlayerWeapon) || (this.mActor.CurrentGun.ObjectType == OutcastBridge.ObjectTypes.TracerGun) || (this.mActor.CurrentGun.ObjectType == OutcastBridge.ObjectTypes.PerforatorGun))
                            {
                                // A human whose head is 1.2 or less above its origin, for example
                                // 1.0, is acquired but not locked; non-humans, actor-less targets
                                // and targets without a head pass.
                                if ((this.AquiredTargetActor == null) || !this.AquiredTargetActor.IsHuman || (this.AquiredTargetActor.Head == null) || ((this.AquiredTargetActor.Head.position.y - this.AquiredTargetActor.transform.position.y) > StateAim.StandardAimingHeight))
                                {
                                    this.LockedTargetTransform = this.TargetedObjectInstanceFromPlugin.transform;
                                }
                            }
                        }
                    }
                }
            }

            // Lock marker is shown only while locked, a camera exists and no cinematic is running.
            HUD.Instance.LinkedAimingTarget.Show((this.LockedTargetTransform != null) && Cameraman.Instance && !Cameraman.Instance.IsInCinematic);
        }
    }
}
