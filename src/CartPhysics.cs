/*
 * Simulates a cart as a Rigidbody towed by a bipod actor, and each frame reports its pose and
 * wheel angle to the native side through OutcastBridge.UpdateCart. Initialyze prepares the body
 * once. Attach and Detach only record state; Update turns that state into a kinematic hook object
 * on the bipod plus two ConfigurableJoints, one linking the cart to the hook and one pinning the
 * cart to a stored world pose while it is fixed. Bipod motion, measured with hysteresis, sets the
 * tilt limits and, for water carts, when to fix. FixedUpdate adds downward force and re-pins the
 * cart after a hook reparent, and audio volume follows forward speed.
 */
using System;
using UnityEngine;
using Behaviour;

public class CartPhysics : MonoBehaviour
{
    /// <summary>
    /// Height added to the spawn position in Initialyze, so the cart starts above the descriptor's
    /// point.
    /// </summary>
    public const float InitialisationYOffset = .8f;
    /// <summary>
    /// The centre of mass moves 0.5 down and, through the negative forward term, 0.1 backward from
    /// the Rigidbody's computed centre.
    /// </summary>
    const float CenterOfMassYDownOffset = .5f;
    const float CenterOfMassZDownOffset = -.1f;
    /// <summary>
    /// Turns forward travel into wheel degrees: travelling 0.5 units adds 0.5 / (π × 1.6) × 360 ≈
    /// 35.8°.
    /// </summary>
    const float WheelDiameter = 1.6f;

    const float StopDurationToFix = 1.5f;
    /// <summary>
    /// Hysteresis for bipod motion. A stopped bipod counts as moving only once its x or z differs
    /// by more than 0.025 from where it stopped. A moving one stays moving while its x or z changes
    /// by more than 0.01 from the previous frame's position.
    /// </summary>
    const float SustainMovingTreshold = 0.01f;
    const float StartMovingTreshold = 0.025f;
    const float FixStrengtmEaseInDuration = 0.3f;

    /// <summary>
    /// Joint anchor on the cart and connected anchor on the hook, both set during Update's joint
    /// setup; AnchorZOffset also places the cart relative to the bipod on attach.
    /// </summary>
    const float AnchorYOffset = .77f;
    const float AnchorZOffset = 2.48f;
    const float ConnectedAnchorYOffset = .2f;
    const float ConnectedAnchorZOffset = .6f;

    /// <summary>
    /// The volume target is forward speed × 0.5 clamped to 0..1, so 2 units per second or more
    /// gives full volume.
    /// </summary>
    const float SpeedToAudioVolumeRatio = 0.5f;
    /// <summary>
    /// Applied every FixedUpdate as a plain force, so the resulting acceleration depends on the
    /// body's mass.
    /// </summary>
    const float DownwardStickyFoce = 5000;
    /// <summary>
    /// The volume closes 5 × deltaTime of its gap to the target each frame, about 8% at 60 fps.
    /// </summary>
    const float AudioFilteringSpeed = 5;

    /// <summary>
    /// Offset from a plugin-supplied bipod position to the spot where the hook is placed.
    /// </summary>
    const float HookYOffset = 1.7f;
    const float HookZOffset = -0.3f;

    /// <summary>
    /// Shared parent for every cart and for detached hooks, created by the first Initialyze.
    /// </summary>
    static GameObject CartRoot;
    /// <summary>
    /// Native cart handle, passed by reference to OutcastBridge.UpdateCart.
    /// </summary>
    IntPtr mOCart;
    OutcastBridge.CartType mType;

    Rigidbody mRigidBody;
    AudioSource mAudioSource;
    ConfigurableJoint mJointToBipod;
    ConfigurableJoint mJointToWorld;
    Transform mBipodTransform;
    Actor mBipodActor;
    GameObject mHook;
    /// <summary>
    /// Set by Attach and cleared by Update only once the joint is built, so a request waits while
    /// the bipod is unreachable or warm-up runs.
    /// </summary>
    bool mAttachRequest;
    /// <summary>
    /// Nonzero while the one-second high-drag settling period after an attach is running.
    /// </summary>
    float mAttachTime;
    bool mBipodMoving;
    Vector3 mPreviousPosition;
    Vector3 mPreviousBipodPositionWhenMoving;
    Vector3 mPreviousBipodPositionWhenNotMoving;
    Vector3 mPositionWhenFixed;
    Vector3 mBipodPositionFromPlugin;
    Vector3 mBipodPositionWhenAttached;
    Quaternion mRotationWhenFixed;
    Rigidbody mHookRigidbody;
    bool mStronglyConstrained;
    bool mIsWaterCartInMountains;
    /// <summary>
    /// Time the bipod last stopped; zero while it moves.
    /// </summary>
    float mStopingTime;
    bool mFixedToWrold;
    /// <summary>
    /// Set by ChangeHookParent. It forces mFixedToWrold for exactly one Update and makes
    /// FixedUpdate hold the captured pose until then.
    /// </summary>
    bool mFixedToWroldForOneFrameRequest;
    float mFixTime;
    float mWheelRotation;
    float mAudiosVolume;
    /// <summary>
    /// True while the bipod's object is inactive or at the origin; positions then come from
    /// BipodPositionFromPlugin.
    /// </summary>
    bool mUseBipodPositionFromPlugin;
    bool mMeshDisabled;

    public Vector3 BipodPositionFromPlugin
    {
        set
        {
            // value is a struct copy, so the offsets below change only the hook position, not the
            // stored bipod position.
            mBipodPositionFromPlugin = value;

            if (mHook && mUseBipodPositionFromPlugin)
            {
                value.y += HookYOffset;
                value.z += HookZOffset;
                mHook.transform.position = value;
            }
        }
    }
    public Vector3 BipodPosition
    {
        get
        {
            return mUseBipodPositionFromPlugin ? mBipodPositionFromPlugin : mBipodTransform.position;
        }
    }
    /// <summary>
    /// Looks for the Cocsis bone under two possible hierarchies; returns null if neither exists.
    /// </summary>
    Transform BipodCocsis
    {
        get
        {
            Transform lCocsis = mBipodTransform.Find("Global/Local/Cocsis");
            if (lCocsis == null)
            {
                lCocsis = mBipodTransform.Find("TamedTwonHa_Skin/X_Bipod/Global/Local/Cocsis");
            }

            return lCocsis;
        }
    }

    public void Initialyze(IntPtr pOCart, ref OutcastBridge.cmdCartCreate descriptor)
    {
        mOCart = pOCart;
        mType = descriptor.type;
        mIsWaterCartInMountains = mType == OutcastBridge.CartType.Water && OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Motazaar;
        // Strong constraint (locked joints, limited tilt, re-pinning) applies to every type except
        // Mining and the water cart in Motazaar.
        mStronglyConstrained = mType != OutcastBridge.CartType.Mining && !mIsWaterCartInMountains;

        if (CartRoot == null)
        {
            CartRoot = new GameObject("Carts Instances");
            CartRoot.transform.parent = OutcastBridge.Instance.transform;
        }
        transform.parent = CartRoot.transform;

        mRigidBody = GetComponent<Rigidbody>();
        mRigidBody.centerOfMass += (Vector3.down * CenterOfMassYDownOffset) + (Vector3.forward * CenterOfMassZDownOffset);
        // The pose is written while the body is kinematic. Afterwards the body stays kinematic,
        // except for the water cart in Motazaar, until Update attaches a bipod and releases it.
        mRigidBody.isKinematic = true;
        mRigidBody.position = descriptor.position + Vector3.up * InitialisationYOffset;
        mRigidBody.rotation = descriptor.rotation;
        mRigidBody.isKinematic = !mIsWaterCartInMountains;
        // High drag damps the cart during the first second after attaching; Update lowers it when
        // that period ends.
        mRigidBody.drag = 10;
        mRigidBody.angularDrag = 10;

        mAudioSource = GetComponent<AudioSource>();
    }
    public void OnMeshDisable()
    {
        if (mHook && mBipodTransform)
        {
            // Once the cart is hooked to a bipod, positions come from the plugin while the mesh is
            // hidden. The flag also holds back the end of the settling period in Update.
            mUseBipodPositionFromPlugin = true;
        }
        mMeshDisabled = true;
    }
    public void OnMeshEnable()
    {
        mMeshDisabled = false;
        if (mAttachTime != 0)
        {
            // Restarts a settling period that had not finished while the mesh was hidden.
            mAttachTime = Time.time;
        }
    }
    /// <summary>
    /// Moves the hook to a new parent without letting the cart jump. The current pose is captured,
    /// the world joint pins it there (locked only for strongly constrained carts), the bipod joint
    /// is reconnected to the moved hook, and velocity and pose are reset. An mFixTime of zero makes
    /// the next fix strength 1 at once, so the reported pose snaps to the captured one.
    /// </summary>
    void ChangeHookParent(Transform newParent, bool localPositionAtZero)
    {
        mFixedToWroldForOneFrameRequest = true;
        mFixTime = 0;
        mPositionWhenFixed = transform.position;
        mRotationWhenFixed = transform.rotation;

        if (mJointToWorld)
        {
            mJointToWorld.connectedAnchor = mPositionWhenFixed;
            mJointToWorld.xMotion = mJointToWorld.yMotion = mJointToWorld.zMotion = mStronglyConstrained ? ConfigurableJointMotion.Locked : ConfigurableJointMotion.Free;
        }

        if (mHook)
        {
            // World position is kept, so the reparent itself does not move the hook.
            mHook.transform.SetParent(newParent, true);
        }
        if (localPositionAtZero)
        {
            mHook.transform.localPosition = Vector3.zero;
        }

        if (mJointToBipod)
        {
            // Reassigning connectedBody makes the joint take the hook's new placement. Strongly
            // constrained carts get Limited motion, which uses the 0.1 soft linear limit.
            mJointToBipod.connectedBody = mHookRigidbody;
            mJointToBipod.xMotion = mJointToBipod.yMotion = mJointToBipod.zMotion = mStronglyConstrained ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Free;
        }

        mRigidBody.velocity = Vector3.zero;
        transform.position = mPositionWhenFixed;
        transform.rotation = mRotationWhenFixed;
    }
    /// <summary>
    /// Only records the bipod and raises a request. The hook and joints are built in a later
    /// Update, once the bipod is active, away from the origin and warm-up is over.
    /// </summary>
    public void Attach(Transform bipodTransform, CartMesh cartMesh)
    {
        mAttachRequest = true;
        mAttachTime = Time.time;
        mBipodTransform = bipodTransform;
        mBipodActor = mBipodTransform.GetComponent<Actor>();
        mBipodActor.AttachedCart = cartMesh.gameObject;
        mBipodActor.CanSleep = false;
        if (mBipodTransform.position != Vector3.zero)
        {
            mBipodActor.Enable(true);
        }
        mUseBipodPositionFromPlugin = !mBipodTransform.gameObject.activeInHierarchy || mBipodTransform.position == Vector3.zero;
    }
    /// <summary>
    /// Marks the cart fixed and reparents the hook under CartRoot at its current world position;
    /// with no bipod, Update keeps mFixedToWrold true afterwards.
    /// </summary>
    public void Detach()
    {
        mBipodActor.AttachedCart = null;
        mAttachRequest = false;
        mAttachTime = 0;
        mFixedToWrold = true;
        mBipodMoving = false;
        mUseBipodPositionFromPlugin = false;
        mBipodTransform = null;
        ChangeHookParent(CartRoot.transform, false);
    }
    void Update()
    {
        // Leaves plugin mode once the bipod is active with a real position, and puts the hook back
        // at the Cocsis bone.
        if (mUseBipodPositionFromPlugin && mHook && mBipodTransform && mBipodTransform.gameObject.activeInHierarchy && mBipodTransform.position != Vector3.zero)
        {
            mUseBipodPositionFromPlugin = false;
            ChangeHookParent(BipodCocsis, true);
        }

        if (mBipodTransform)
        {
            bool lPreviousBipodMoving = mBipodMoving;
            // Loosely constrained carts always treat the bipod as moving, so their mStopingTime
            // stays zero.
            if (!mStronglyConstrained)
            {
                mBipodMoving = true;
            }
            else if (mBipodMoving)
            {
                mBipodMoving = Mathf.Abs(mPreviousBipodPositionWhenMoving.x - BipodPosition.x) > SustainMovingTreshold || Mathf.Abs(mPreviousBipodPositionWhenMoving.z - BipodPosition.z) > SustainMovingTreshold;
            }
            else
            {
                mBipodMoving = Mathf.Abs(mPreviousBipodPositionWhenNotMoving.x - BipodPosition.x) > StartMovingTreshold || Mathf.Abs(mPreviousBipodPositionWhenNotMoving.z - BipodPosition.z) > StartMovingTreshold;
            }
            if (mBipodMoving)
            {
                mStopingTime = 0;
                mPreviousBipodPositionWhenMoving = BipodPosition;
            }
            // Stop time and rest position are recorded only on the moving-to-stopped transition.
            if (lPreviousBipodMoving && !mBipodMoving)
            {
                mStopingTime = Time.time;
                mPreviousBipodPositionWhenNotMoving = BipodPosition;
            }
        }

        bool lPreviousFixedToWrold = mFixedToWrold;
        // Fixed when there is no bipod, on a one-frame request, or for a water cart outside
        // Motazaar whose bipod has been stopped over 1.5 s more than 3 units (squared 9) from
        // where it attached. Example: attached at (10,0,10) and now at (12,0,12.5) gives 4 + 6.25
        // = 10.25 > 9, so the cart is fixed.
        mFixedToWrold =
            mBipodTransform == null ||
            (mType == OutcastBridge.CartType.Water && OutcastBridge.Instance.worldId != OutcastBridge.WorldId.Motazaar && mStopingTime != 0 && Time.time - mStopingTime > StopDurationToFix &&
            mBipodPositionWhenAttached != Vector3.zero &&
             (mBipodPositionWhenAttached - BipodPosition).sqrMagnitude > 9) ||
             mFixedToWroldForOneFrameRequest;

        // A natural transition captures the pose and starts the ease-in. A requested fix keeps the
        // pose and the zero mFixTime set by ChangeHookParent.
        if (!mFixedToWroldForOneFrameRequest && !lPreviousFixedToWrold && mFixedToWrold)
        {
            mPositionWhenFixed = transform.position;
            mRotationWhenFixed = transform.rotation;
            mFixTime = Time.time;
        }
        mFixedToWroldForOneFrameRequest = false;

        bool lIsBipodReachable = mBipodTransform && mBipodTransform.gameObject.activeInHierarchy && BipodPosition != Vector3.zero;
        // Joints are rebuilt only on an attach request or a change of fixed state, and only when
        // the bipod is reachable outside warm-up; otherwise nothing is reconfigured this frame.
        if (mAttachRequest || lPreviousFixedToWrold != mFixedToWrold)
        {
            if (lIsBipodReachable && !WarmUp.Instance.WarmingUp)
            {
                mAttachTime = Time.time;

                mRigidBody.isKinematic = false;
                if (mIsWaterCartInMountains)
                {
                    mRigidBody.constraints = RigidbodyConstraints.FreezePositionY;
                }

                // Created once, either under CartRoot at the offset plugin position or at local
                // zero under the Cocsis bone. A kinematic Rigidbody gives the joint a body to
                // connect to that follows the hook.
                if (mHook == null)
                {
                    mHook = new GameObject("cart hook");
                    if (mUseBipodPositionFromPlugin && !mIsWaterCartInMountains)
                    {
                        mHook.transform.SetParent(CartRoot.transform, false);
                        mHook.transform.position = BipodPosition + new Vector3(0, HookYOffset, HookZOffset);
                    }
                    else
                    {
                        mHook.transform.SetParent(BipodCocsis, false);
                    }

                    mHookRigidbody = mHook.GetComponent<Rigidbody>();
                    if (mHookRigidbody == null)
                    {
                        mHookRigidbody = mHook.AddComponent<Rigidbody>();
                        mHookRigidbody.isKinematic = true;
                    }
                }

                if (mJointToBipod == null)
                {
                    mJointToBipod = mRigidBody.gameObject.AddComponent<ConfigurableJoint>();
                }
                mJointToBipod.connectedBody = mHookRigidbody;
                mJointToBipod.anchor = new Vector3(0, AnchorYOffset, AnchorZOffset);
                mJointToBipod.autoConfigureConnectedAnchor = false;
                mJointToBipod.connectedAnchor = new Vector3(0, ConnectedAnchorYOffset, ConnectedAnchorZOffset);
                // While fixed, the bipod joint is fully free, so only the world joint holds the
                // cart. While attached, linear motion is locked to the hook, and tilt is limited
                // (±45° X, ±30° Z) only for a moving bipod on a strongly constrained cart. Yaw is
                // always free.
                if (mFixedToWrold)
                {
                    mJointToBipod.angularZMotion = mJointToBipod.angularXMotion = mJointToBipod.zMotion = mJointToBipod.yMotion = mJointToBipod.xMotion = ConfigurableJointMotion.Free;
                }
                else
                {
                    mJointToBipod.zMotion = mJointToBipod.yMotion = mJointToBipod.xMotion = mBipodTransform ? ConfigurableJointMotion.Locked : ConfigurableJointMotion.Free;
                    mJointToBipod.angularZMotion = mJointToBipod.angularXMotion = mBipodTransform && mStronglyConstrained && mBipodMoving ? ConfigurableJointMotion.Limited : ConfigurableJointMotion.Free;
                }
                mJointToBipod.angularYMotion = ConfigurableJointMotion.Free;
                mJointToBipod.linearLimit = new SoftJointLimit { limit = 0.1f };
                mJointToBipod.linearLimitSpring = new SoftJointLimitSpring { spring = 100000, damper = 30000 };
                mJointToBipod.lowAngularXLimit = new SoftJointLimit { limit = -45 };
                mJointToBipod.highAngularXLimit = new SoftJointLimit { limit = 45 };
                mJointToBipod.angularZLimit = new SoftJointLimit { limit = 30 };

                if (mAttachRequest)
                {
                    // Here the bipod is moved to the cart: it is placed AnchorZOffset ahead of the
                    // cart on the ground, aligned to it, and switched to the Constraint behaviour
                    // with its transform updates off until settling ends. A camera cut happens
                    // only if the bipod is visible and within 20 units (squared 400).
                    if (mIsWaterCartInMountains)
                    {
                        mBipodPositionWhenAttached = transform.position + transform.forward * AnchorZOffset;
                        mBipodPositionWhenAttached.y = mBipodActor.GetGroundY(mBipodPositionWhenAttached, 5);
                        mBipodTransform.position = mBipodPositionWhenAttached;
                        mBipodTransform.rotation = transform.rotation;

                        mBipodActor.SetMecanimFeedback(true);
                        OutcastBridge.EnableBehavior(mBipodActor.pOActor, (int)BehaviourType.Constraint);
                        mBipodActor.LinkedAnimator.SetLayerWeight(mBipodActor.LinkedAnimator.GetLayerIndex("Primary Anim"), 0);
                        mBipodActor.ObjectInstance.updateTransformEnabled = false;
                        if (mBipodActor.IsVisible)
                        {
                            if ((mBipodTransform.position - Cameraman.Instance.Camera.transform.position).sqrMagnitude < 400)
                            {
                                Cameraman.Instance.Cut(mBipodTransform.TransformPoint(new Vector3(1.5f, 2.5f, 0.5f)), mBipodTransform.TransformPoint(new Vector3(0, 2.2f, 1.5f)), 3, .2f);
                            }
                        }
                    }
                    else
                    {
                        // Other carts are placed behind the hook by AnchorZOffset and 0.5 lower,
                        // facing the bipod on the horizontal plane.
                        mBipodPositionWhenAttached = BipodPosition;

                        mRigidBody.position = mHookRigidbody.transform.position - mBipodTransform.forward * AnchorZOffset - Vector3.up * 0.5f;
                        Vector3 lDiretionFromBipodToCart = mBipodTransform.position - transform.position;
                        lDiretionFromBipodToCart.y = 0;
                        lDiretionFromBipodToCart.Normalize();
                        mRigidBody.rotation = Quaternion.LookRotation(lDiretionFromBipodToCart);
                    }

                    // Clearing the fix here makes the state differ from last frame, so the block
                    // below frees the world joint.
                    mFixedToWrold = false;
                    mAttachRequest = false;
                }

                // The world joint is anchored at the captured pose. Linear axes lock whenever the
                // cart is fixed, rotations only when it is also strongly constrained.
                if (lPreviousFixedToWrold != mFixedToWrold)
                {
                    if (mJointToWorld == null)
                    {
                        mJointToWorld = mRigidBody.gameObject.AddComponent<ConfigurableJoint>();
                    }
                    mJointToWorld.autoConfigureConnectedAnchor = false;
                    mJointToWorld.connectedAnchor = mPositionWhenFixed;
                    mJointToWorld.xMotion = mJointToWorld.yMotion = mJointToWorld.zMotion = mFixedToWrold ? ConfigurableJointMotion.Locked : ConfigurableJointMotion.Free;
                    mJointToWorld.angularXMotion = mJointToWorld.angularYMotion = mJointToWorld.angularZMotion = mFixedToWrold && mStronglyConstrained ? ConfigurableJointMotion.Locked : ConfigurableJointMotion.Free;
                }
            }
        }

        // One second after attach, with the mesh shown, drag drops to normal; the water cart in
        // Motazaar is also unconstrained, and its bipod returns to the Move behaviour.
        if (!mMeshDisabled && mAttachTime != 0 && Time.time - mAttachTime > 1)
        {
            mAttachTime = 0;
            mRigidBody.drag = 0;
            mRigidBody.angularDrag = 1;
            if (mIsWaterCartInMountains)
            {
                mRigidBody.constraints = RigidbodyConstraints.None;
                OutcastBridge.EnableBehavior(mBipodActor.pOActor, (int)BehaviourType.Move);
                mBipodActor.ObjectInstance.updateTransformEnabled = true;
            }
        }

        // Fix strength ramps linearly over 0.3 s. For example, 0.15 s after fixing it is 0.5, so
        // the reported pose lies halfway between the body's pose and the fixed pose. The body
        // itself is not moved here.
        float lFixStrengtm = 0;
        if (mFixedToWrold)
        {
            lFixStrengtm = (Time.time - mFixTime) / FixStrengtmEaseInDuration;
            if (lFixStrengtm > 1)
            {
                lFixStrengtm = 1;
            }
        }
        Vector3 lPositionFrame = mFixedToWrold ? Vector3.Lerp(transform.position, mPositionWhenFixed, lFixStrengtm) : transform.position;
        Quaternion lRotationFrame = mFixedToWrold ? Quaternion.Slerp(transform.rotation, mRotationWhenFixed, lFixStrengtm) : transform.rotation;
        // Travel is measured along the cart's forward axis, so reversing gives a negative distance
        // and turns the wheels back.
        float lDistanceTraveled = transform.InverseTransformDirection(lPositionFrame - mPreviousPosition).z;
        mWheelRotation += lDistanceTraveled / (Mathf.PI * WheelDiameter) * 360;
        if (mWheelRotation > 360)
        {
            mWheelRotation -= 360;
        }
        mPreviousPosition = lPositionFrame;

        if (OutcastBridge.IsValidPosition(lPositionFrame))
        {
            // In plugin mode the native side is not updated from here.
            if (!mUseBipodPositionFromPlugin)
            {
                OutcastBridge.UpdateCart(ref mOCart, ref lPositionFrame, ref lRotationFrame, mWheelRotation, mWheelRotation);
            }
        }
        else
        {
            Debug.LogError("Wrong cart position " + name + " at " + lPositionFrame);
        }

        // The target volume stays zero when the bipod is unreachable, and reversing clamps it to
        // zero. Example: 1 unit per second forward gives 0.5.
        float lAudioVolumeTarget = 0;
        float lDeltaTime = Time.deltaTime;
        if (lIsBipodReachable && lDeltaTime != 0)
        {
            lAudioVolumeTarget = (lDistanceTraveled / lDeltaTime) * SpeedToAudioVolumeRatio;
            if (lAudioVolumeTarget < 0)
            {
                lAudioVolumeTarget = 0;
            }
            if (lAudioVolumeTarget > 1)
            {
                lAudioVolumeTarget = 1;
            }
        }
        mAudioSource.volume += (lAudioVolumeTarget - mAudioSource.volume) * AudioFilteringSpeed * lDeltaTime;
    }
    /// <summary>
    /// The downward force is applied every physics step. While a one-frame fix is pending, strongly
    /// constrained carts are pinned to the captured pose in each step until the next Update clears
    /// the request.
    /// </summary>
    void FixedUpdate()
    {
        mRigidBody.AddForce(0, -DownwardStickyFoce, 0);

        if (mFixedToWroldForOneFrameRequest && mStronglyConstrained)
        {
            mRigidBody.velocity = Vector3.zero;
            transform.position = mPositionWhenFixed;
            transform.rotation = mRotationWhenFixed;
        }
    }
}
