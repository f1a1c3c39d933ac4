/*
 * Decides each frame whether the actor is on the ground, then shares the result with other states
 * and, for the hero, with the animator. Distance, normal and contact point come from the actor's
 * ground raycast. The actor counts as grounded if it swam within the last second, if the ray
 * distance is under 0.34, or if a sphere of radius 0.34 touches the ground layers. While grounded
 * it tracks the Prop underfoot and marks it as the player platform. While airborne it tracks the
 * highest point reached and may enable the booster or shrink the collider. On the first grounded
 * update it plays landing feedback.
 */
using UnityEngine;

public class StateGroundChecker : StateBase
{
    #region Fields

    /// <summary>
    /// Used both as the ray distance threshold and as the radius of the overlap sphere.
    /// </summary>
    private const float GroundCheckRadius = 0.34f;

    [HideInInspector]
    public bool ApplyRootMotionWhenGrounded = true;

    [HideInInspector]
    public bool IsGrounded;

    [HideInInspector]
    public float GroundDistance;

    [HideInInspector]
    public float RayGroundDistance;

    [HideInInspector]
    public Vector3 GroundNormal;

    [HideInInspector]
    public Vector3 GroundContact;

    [HideInInspector]
    public GameObject GroundGameObject;

    [HideInInspector]
    public Prop GroundProp;

    /// <summary>
    /// Drop from the highest point since leaving the ground. It keeps its last value while
    /// grounded, so the landing code can read the height of the fall.
    /// </summary>
    [HideInInspector]
    public float PeakGroundDistance;

    [HideInInspector]
    public bool ApplyRootMotionWhenNotGrounded;

    private bool mOnPlatform;
    /// <summary>
    /// False from leaving the ground until the first grounded update. Swimming sets it to true, so
    /// coming out of water plays no landing.
    /// </summary>
    private bool mLanded;
    private float mNonGroundedPeekY;
    /// <summary>
    /// For one second after swimming the actor counts as grounded, and no landing sound or damage
    /// is applied.
    /// </summary>
    private float mLastSwimTime;
    private static readonly int GroundedParamId = Animator.StringToHash("Grounded");
    private static readonly int GroundDistanceParamId = Animator.StringToHash("GroundDistance");
    private static readonly int AscendingParamId = Animator.StringToHash("Ascending");
    private static readonly int PeakGroundDistanceParamId = Animator.StringToHash("PeakGroundDistance");
    /// <summary>
    /// Stops a second run within the same bridge frame count.
    /// </summary>
    private int mLastUpdateFrameNumber;
    private bool mStuckInAir;
    /// <summary>
    /// Time of the last switch between stuck and moving vertically; both collider-scale timers
    /// measure from it.
    /// </summary>
    private float mStuckInAirStateChangeTime;

    #endregion

    #region Methods

    public override void OnEnter()
    {
        // Registers this state on the actor, where the jump and other states read its flags.
        mActor.CurrentStateGroundChecker = this;
        mStuckInAir = false;
    }

    public override void OnExit()
    {
        base.OnExit();
        // Restores a collider that may have been shrunk while stuck in the air.
        mActor.ColliderScaleTarget = 1f;
    }

    public override void OnUpdate()
    {
        if (mLastUpdateFrameNumber == OutcastBridge.frameCounter || mActor.IsInCinematic)
        {
            return;
        }

        mLastUpdateFrameNumber = OutcastBridge.frameCounter;
        var position = mActor.transform.position;

        if (mActor.GroundRaycastHited)
        {
            GroundDistance = position.y - mActor.GroundRaycastHit.point.y;
            GroundNormal = mActor.GroundRaycastHit.normal;
            GroundContact = mActor.GroundRaycastHit.point;
        }
        else {
            // With no hit, only the sphere check or the swim window can ground the actor.
            GroundDistance = float.MaxValue;
            GroundNormal = Vector3.up;
        }

        if (mActor.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.Swim || mActor.CurrentStateSwim != null)
        {
            mLastSwimTime = Time.time;
            mLanded = true;
        }

        // Keeps the raw ray distance before grounding zeroes GroundDistance.
        RayGroundDistance = GroundDistance;

        if (Time.time - mLastSwimTime < 1f || GroundDistance < GroundCheckRadius || Physics.CheckSphere(position, GroundCheckRadius, Actor.GroundLayerMask))
        {
            IsGrounded = true;
            mAnimator.applyRootMotion = ApplyRootMotionWhenGrounded;
            GroundDistance = 0f;

            // True only when the ray hit a collider whose object differs from the stored one, so
            // platform bookkeeping runs once per change.
            bool groundGameObjectIsNewOrIsPlatform = mActor.GroundRaycastHit.collider && mActor.GroundRaycastHit.collider.gameObject != GroundGameObject;

            if (groundGameObjectIsNewOrIsPlatform)
            {
                GroundGameObject = mActor.GroundRaycastHit.collider.gameObject;
                GroundProp = GroundGameObject.GetComponentInParent<Prop>();
                mActor.LastGroundTag = GroundGameObject.tag;

                if (GroundProp != null)
                {
                    // Releases the previous platform before taking the new one, so only one Prop
                    // is flagged at a time.
                    if (mOnPlatform)
                    {
                        mActor.CurrentGroundProp.IsPlayerPlatform = false;
                    }
                    mActor.CurrentGroundProp = GroundProp;
                    GroundProp.LastDeltaPositionForCutterMovement = Vector3.zero;
                    GroundProp.LastDeltaRotationForCutterMovement = Quaternion.identity;
                    GroundProp.IsPlayerPlatform = true;
                    mOnPlatform = true;
                }
                else if(mOnPlatform)
                {
                    mActor.CurrentGroundProp.IsPlayerPlatform = false;
                    mActor.CurrentGroundProp = null;
                    mOnPlatform = false;
                }
            }

            // The booster is cleared on ground except during a jump, which turns it on at
            // take-off.
            if (mActor.CurrentStateJump == null)
            {
                mActor.BoosterActive = false;
            }
        }
        else {
            // First airborne update: the peak starts at the current height.
            if (IsGrounded) {
                mNonGroundedPeekY = position.y;
                mLanded = false;
                mStuckInAir = false;
            }

            IsGrounded = false;
            mAnimator.applyRootMotion = ApplyRootMotionWhenNotGrounded;

            if (position.y > mNonGroundedPeekY)
            {
                mNonGroundedPeekY = position.y;
            }

            PeakGroundDistance = mNonGroundedPeekY - position.y;

            if (mOnPlatform)
            {
                mActor.CurrentGroundProp.IsPlayerPlatform = false;
                mActor.CurrentGroundProp = null;
                mOnPlatform = false;
            }

            GroundGameObject = null;
            GroundProp = null;
            mActor.LastGroundTag = string.Empty;

            // Set when falling or rising slower than 1 with more than 1.5 below the peak. For
            // example, vy = −2 and a peak 2 above the current height turns it on.
            if (mActor.LinkedRigidbody.velocity.y < 1f && PeakGroundDistance > 1.5f)
            {
                mActor.BoosterActive = true;
            }

            bool wasStuckInAir = mStuckInAir;
            // Vertical speed under 0.1 in magnitude counts as stuck. After 0.5 s stuck the
            // collider target shrinks to 0.6, and after 2 s of movement it goes back to 1.
            mStuckInAir = Mathf.Abs(mActor.LinkedRigidbody.velocity.y) < 0.1f;

            if (wasStuckInAir != mStuckInAir)
            {
                mStuckInAirStateChangeTime = Time.time;
            }
            if (mStuckInAir && Time.time - mStuckInAirStateChangeTime > 0.5f)
            {
                mActor.ColliderScaleTarget = 0.6f;
            }
            if(!mStuckInAir && Time.time - mStuckInAirStateChangeTime > 2f)
            {
                mActor.ColliderScaleTarget = 1f;
            }
        }

        // Only hero actors drive these animator parameters.
        if (mActor.Type == OutcastBridge.ActorTypes.Hero)
        {
            mAnimator.SetBool(GroundedParamId, IsGrounded);
            mAnimator.SetFloat(GroundDistanceParamId, GroundDistance);
            mAnimator.SetFloat(PeakGroundDistanceParamId, PeakGroundDistance);
            mAnimator.SetBool(AscendingParamId, mActor.LinkedRigidbody.velocity.y > 0f || mActor.CurrentStateJump != null);
        }

        if (IsGrounded)
        {
            if (!mLanded)
            {
                mLanded = true;
                mActor.ColliderScaleTarget = 1f;

                // Landing feedback needs no ledge climb, no swim in the last second, and a fall of
                // more than 1. A fall of more than 2 picks the high-fall clip.
                if (mActor.CurrentStateClimbLedge == null && Time.time - mLastSwimTime > 1f && PeakGroundDistance > 1f)
                {
                    var clip = PeakGroundDistance > 2f ? SoundManager.Instance.ContactAfterHighFallAudioClip : SoundManager.Instance.ContactAfterFallAudioClip;

                    if (mActor.GroundType == OutcastBridge.GroundTypes.Swamp || mActor.GroundType == OutcastBridge.GroundTypes.Water)
                    {
                        // Water gives a splash only outdoors; swamp gives one indoors too. In both
                        // cases the ground must not be a Prop.
                        if (!Cameraman.Instance.IsIndoor || mActor.GroundType != OutcastBridge.GroundTypes.Water)
                        {
                            if (GroundProp == null)
                            {
                                clip = SoundManager.Instance.ContactAfterFallInWater;
                                Object.Instantiate(EffectManager.Instance.SplashMudPrefab, GroundContact, Quaternion.identity);
                            }
                        }
                    }

                    mActor.PlaySound(clip, SoundManager.Instance.ContactAfterFallVolume, false);

                    // Falls of more than 3 pass their height to the damage routine.
                    if (PeakGroundDistance > 3f)
                    {
                        OutcastBridge.AddPlayerDamagesAfterFall(mActor.CurrentStateGroundChecker.PeakGroundDistance);
                    }
                }
            }
        }
    }

    #endregion
}
