/*
 * Keeps a scene prop in step with an object driven through OutcastBridge. On first registration it
 * adds colliders, a navmesh obstacle and a kinematic Rigidbody, and it keeps a parent/child prop
 * tree whose active state follows the parent. Per-frame work runs only in UpdateOnRequest, after
 * PropsManager.RequestUpdate; each stage that still has work (falling to the ground, waiting to go
 * physical, settling back to kinematic, platform tracking) requests the next pass itself.
 * Attaching to an actor's hand turns off plugin-driven transform updates and the navmesh obstacle;
 * detaching reverses this, notifies the plugin if asked, and may start ground snapping or the
 * physical countdown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// OnDetachFromActorHand and Activate are virtual so derived props can extend them; Activate does
/// nothing here.
/// </summary>
public class Prop : MonoBehaviour
{
    /// <summary>
    /// Plugin-side record for this prop; its updateTransformEnabled flag is switched off whenever
    /// Unity takes over the transform: in hand, snapped on ground or gone physical.
    /// </summary>
    [NonSerialized]
    public OutcastBridge.ObjectInstance ObjectInstance;


    //==========================================================================================

    [NonSerialized]
    public bool DesactivatedByParentActor;
    /// <summary>
    /// Set by the parent prop's OnDisable and cleared by its OnEnable, so the child can tell its
    /// inactive state came from the parent.
    /// </summary>
    [NonSerialized]
    public bool DesactivatedByParentProp;


    /// <summary>
    /// Guards InitializeInRegistery so the components are added only on the first call.
    /// </summary>
    private bool mInitializedInRegistery;
    protected Prop mParent;
    /// <summary>
    /// Created by the Parent setter when the first child is linked, so it stays null for a prop
    /// that never had children; OnEnable and OnDisable check for that.
    /// </summary>
    [UnityEngine.HideInInspector]
    public List<Prop> Childs { get; private set; }

    /// <summary>
    /// Compared against the squared bounds diagonal: bounds (0.4, 0.35, 0.2) give 0.16 + 0.1225 +
    /// 0.04 = 0.3225, which is above 0.25, and the height 0.35 is above 0.3, so that mesh
    /// qualifies.
    /// </summary>
    const float MinimumObstacleSize = 0.5f;
    const float MinimumObstacleHeight = 0.3f;
    /// <summary>
    /// A factor of 1 keeps the mesh bounds as they are for both the navmesh obstacle and the box
    /// collider.
    /// </summary>
    const float NavigationObstacleSizeScaling = 1f;

    public bool NoCollider;     // by default, a collider is created when the mesh is wider than the MinimumObstacleSize, set that to true to forbid this
    public bool UseMeshCollider;     // create a box collider if unset, or a mesh collider if set
    public bool IsStatic; // this is used to optimize pathfinding
    public bool NoNavMeshObstacle; // by default, a navmesh obstacle is created when the mesh is wider than the MinimumObstacleSize, set that to true to forbid this

    public bool SnapToGround;
    public bool RotateWhenFallingOnGround;
    public Vector3 RotationOnGround;
    public float DropGroundInterpenetration;
    public bool EyeCatchingEffectWhenDropped;
    public bool EyeCatchingEffectOnGround;

    public Vector3 ScaleInHand = Vector3.one;
    public bool InteractorNeedingLeftHandObject;
    public bool InteractorCameraCutOnTheRight;

    public float BecomePhysicalAfter; // if 0, never a phyisical behaviour, if > 0, seconds to wait before going physical, and is going to use a Rigidbody for that
    public bool BecomePhysicalFromHand; // the prop go physical only after being taken in hand then dropped

    /// <summary>
    /// Used as the SmoothDamp time in UpdatePositionFromPlugin; when it is positive, OnStopMoving
    /// also jumps to the last plugin position.
    /// </summary>
    public float PositionFilteringTime; // in case a prop is not driven by animation but just by updates from the plugins, this added some smoothing when crossing door
    public Vector3 PositionInHand;

    public PropHandles Handles;

    private bool mIsPlayerPlatform;

    /// <summary>
    /// Pose from the previous pass, used to derive per-pass deltas while the prop is a player
    /// platform.
    /// </summary>
    private Vector3 mPreviousPosition;
    private Quaternion mPreviousRotation;

    /// <summary>
    /// Sum of platform movement across passes; this class zeroes it only when IsPlayerPlatform is
    /// set to true.
    /// </summary>
    [NonSerialized]
    public Vector3 LastDeltaPositionForCutterMovement;
    [NonSerialized]
    public Quaternion LastDeltaRotationForCutterMovement;

    /// <summary>
    /// Platform displacement divided by frame time, recomputed on each platform pass.
    /// </summary>
    [NonSerialized]
    public Vector3 Velocity;

    [NonSerialized]
    public Actor Owner;

    private Vector3 mPositionFilteringSpeed;
    private Vector3 mLastLocalPositionFromPlugin;

    /// <summary>
    /// Native handle passed to OutcastBridge; the hand and drop notifications are skipped while it
    /// is IntPtr.Zero.
    /// </summary>
    [NonSerialized]
    public System.IntPtr pPMesh;

    [NonSerialized]
    public bool IsInHand;

    /// <summary>
    /// Defers Owner.AddActivityChild from attach time to the next UpdateOnRequest pass.
    /// </summary>
    private bool mOwnerRequest;
    protected bool mFallingOnGround;
    protected bool mSnapedOnGround;
    /// <summary>
    /// Landing rotation captured at detach from the owner's facing; identity means no rotation
    /// target, and it is reset to identity once the prop lands.
    /// </summary>
    private Quaternion mRotationOnGroundRelativeToLastOwner;
    [NonSerialized]
    public bool HavePendingUpdateRequest;
    private bool mHaveBeenInHand;
    /// <summary>
    /// Zero means no countdown is pending; otherwise it holds the Time.time at which the countdown
    /// started.
    /// </summary>
    private float mBecomePhysicalStartTime;
    /// <summary>
    /// Zero means idle; otherwise it holds the time, one second after going physical, at which the
    /// body turns kinematic again.
    /// </summary>
    private float mBecomeKinematicAgainTime;
    /// <summary>
    /// Assigned in Awake by the prop whose object name matches; when several props match, the last
    /// one to wake is kept.
    /// </summary>
    public static GameObject CutterHelmet;
    public static GameObject CutterBag;
    public static GameObject CutterBagHook;


    /// <summary>
    /// Created on the first visible ShowHUD call.
    /// </summary>
    InOutAnimation mHUDInOutAnimation;
    LayerMask mHUDOcclusionTestLayers;

    [NonSerialized]
    public GameObject LootEffect;

    /// <summary>
    /// Assigned by InitializeInRegistery for non-static props and by Awake when BecomePhysicalAfter
    /// is positive, so whichever of them runs last decides the reference.
    /// </summary>
    Rigidbody mLinkedRigidbody;

    public bool DesactivatedByParent => DesactivatedByParentActor || DesactivatedByParentProp;

    public Prop Parent
    {
        get { return mParent; }
        // Removes the prop from the old parent's list before adding it to the new one, so it is
        // listed under at most one parent. With no parent it moves under ObjectInstancesRoot,
        // unless it is in hand, in which case its transform parent stays as it is.
        set
        {
            Prop oldParent = mParent;
            mParent = value;
            if (oldParent)
            {
                oldParent.Childs.Remove(this);
            }

            if (mParent == null)
            {
                if (IsInHand == false)
                {
                    transform.parent = OutcastBridge.Instance.ObjectInstancesRoot.transform;
                }
            }
            else
            {
                if (mParent.Childs == null)
                {
                    mParent.Childs = new List<Prop>();
                }

                mParent.Childs.Add(this);

                transform.parent = mParent.transform;
            }
        }
    }

    static LayerMask SnapToGroundLayerMask;

    public bool IsPlayerPlatform { get => mIsPlayerPlatform;
        // Turning the flag on takes a baseline pose and clears the deltas, so the first pass
        // measures movement from this moment; turning it off only clears the flag, and
        // UpdateOnRequest then stops requesting passes for it.
        set 
        {
            mIsPlayerPlatform = value;

            if (mIsPlayerPlatform)
            {
                PropsManager.Instance.RequestUpdate(this);
                mPreviousPosition = transform.position;
                mPreviousRotation = transform.rotation;
                LastDeltaPositionForCutterMovement = Velocity = Vector3.zero;
                LastDeltaRotationForCutterMovement = Quaternion.identity;
            }
        }
    }
    //==========================================================================================

    public void InitializeInRegistery()
    {
        // Qualifying meshes (UseMeshCollider, or bounds taller than MinimumObstacleHeight with a
        // diagonal over MinimumObstacleSize) get, unless NoCollider is set, a carving obstacle
        // unless NoNavMeshObstacle is set, a collider when the prop's object has none, and a
        // gravity-free kinematic Rigidbody when not static. Components go on the MeshFilter's
        // object, which may be a child.
        if (mInitializedInRegistery == false)
        {
            mInitializedInRegistery = true;

            gameObject.isStatic = IsStatic;

            var meshFilter = GetComponentInChildren<MeshFilter>();
            if (meshFilter && meshFilter.sharedMesh)
            {
                if (UseMeshCollider || (meshFilter.sharedMesh.bounds.size.y > MinimumObstacleHeight && meshFilter.sharedMesh.bounds.size.sqrMagnitude > MinimumObstacleSize * MinimumObstacleSize))
                {
                    if (NoCollider == false)
                    {
                        if (NoNavMeshObstacle == false)
                        {
                            var navMeshObstacle = meshFilter.gameObject.AddComponent<UnityEngine.AI.NavMeshObstacle>();
                            navMeshObstacle.shape = UnityEngine.AI.NavMeshObstacleShape.Box;
                            navMeshObstacle.center = meshFilter.sharedMesh.bounds.center;
                            navMeshObstacle.size = meshFilter.sharedMesh.bounds.size * NavigationObstacleSizeScaling;
                            // The obstacle counts as stationary after 0.5 seconds, and a carved
                            // hole is updated only after the obstacle moves more than 0.3 units.
                            navMeshObstacle.carving = true;
                            navMeshObstacle.carveOnlyStationary = true;
                            navMeshObstacle.carvingTimeToStationary = 0.5f;
                            navMeshObstacle.carvingMoveThreshold = 0.3f;
                        }

                        if (GetComponent<Collider>() == null)
                        {
                            if (UseMeshCollider)
                            {
                                // Non-static props get a convex collider, so a mesh with 256 or
                                // more vertices is logged and left without a collider; static
                                // props get a non-convex collider with no vertex check.
                                if (!IsStatic && meshFilter.sharedMesh.vertexCount >= 256)
                                {
                                    Debug.LogError($"Too much vertexes ({meshFilter.sharedMesh.vertexCount}) in {name} to create a convex mesh collider (max 256)");
                                }
                                else
                                {
                                    var meshCollider = meshFilter.gameObject.AddComponent<MeshCollider>();
                                    meshCollider.convex = IsStatic == false;
                                }
                            }
                            else
                            {
                                var boxCollider = meshFilter.gameObject.AddComponent<BoxCollider>();
                                boxCollider.center = meshFilter.sharedMesh.bounds.center;
                                boxCollider.size = meshFilter.sharedMesh.bounds.size * NavigationObstacleSizeScaling;
                            }
                        }

                        if (IsStatic == false)
                        {
                            // Kinematic and gravity-free, so the body follows transform writes
                            // until the physical countdown releases it.
                            mLinkedRigidbody = meshFilter.gameObject.AddComponent<Rigidbody>();
                            mLinkedRigidbody.useGravity = false;
                            mLinkedRigidbody.isKinematic = true;
                        }
                    }
                }
            }
        }
    }

    private void Awake()
    {
        // Static mask shared by all props, rebuilt from the same layer names on each Awake and
        // used by the ground raycasts.
        SnapToGroundLayerMask = LayerMask.GetMask(
            "Static Environment - far clipping",
            "Static Environment - medium clipping",
            "Static Environment - close clipping",
            "Static Environment - very close clipping",
            "Ignored by bullets",
            "Static Environment - indoor");

        // Props left on Default are moved to the Props layer, the same layer OnDetachFromActorHand
        // restores.
        if (gameObject.layer == LayerMask.NameToLayer("Default"))
        {
            gameObject.layer = LayerMask.NameToLayer("Props");
        }

        switch(name)
        {
            case "HMD":
                CutterHelmet = gameObject;
                break;

            case "bag":
                CutterBag = gameObject;
                break;

            case "bag_hook":
                CutterBagHook = gameObject;
                break;
        }

        // The ground layers plus the carts layer; any hit between the camera and the prop hides
        // the HUD.
        mHUDOcclusionTestLayers = LayerMask.GetMask(
            "Static Environment - far clipping",
            "Static Environment - medium clipping",
            "Static Environment - close clipping",
            "Static Environment - very close clipping",
            "Static Environment - ignored by carts",
            "Ignored by bullets",
            "Static Environment - indoor");

        // Props that go physical without a hand start their countdown at wake; the others start it
        // on detach.
        if (BecomePhysicalFromHand == false && BecomePhysicalAfter > 0 && PropsManager.Instance != null)
        {
            mBecomePhysicalStartTime = Time.time;
            PropsManager.Instance.RequestUpdate(this);
        }

        if (EyeCatchingEffectOnGround && LootEffect == null)
        {
            AddLoopingLootEffect();
        }

        // Physical props use the Rigidbody on their own object.
        if (BecomePhysicalAfter > 0)
        {
            mLinkedRigidbody = GetComponent<Rigidbody>();
        }
    }

    void OnEnable()
    {
        // Synchronize the disabled state with parent
        if (Childs != null)
        {
            // Reactivates children that are inactive, undoing OnDisable so children follow the
            // parent's active state.
            foreach(var item in Childs)
            {
                if (item)
                {
                    if (item.gameObject.activeSelf == false)
                    {
                        item.gameObject.SetActive(true);
                    }
                    // enabled too soon, this doesn't had effect on child yet!
                    // Instead, deactivate the DesactivatedByParent flag, disable take care of it
                    item.DesactivatedByParentProp = false;
                }
            }
        }
    }

    void OnDisable()
    {
        // Synchronize the disabled state with parent
        if (Childs != null)
        {
            foreach(var item in Childs)
            {
                if (item)
                {
                    if (item.gameObject.activeSelf == true)
                    {
                        item.gameObject.SetActive(false);
                    }
                    item.DesactivatedByParentProp = true;
                }
            }
        }

        // The HUD is hidden and deactivated along with the prop.
        if (mHUDInOutAnimation)
        {
            mHUDInOutAnimation.MustBeVisible = false;
            mHUDInOutAnimation.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity calls this when no camera renders the prop any longer, and the HUD is hidden the same
    /// way as in OnDisable.
    /// </summary>
    void OnBecameInvisible()
    {
        if (mHUDInOutAnimation)
        {
            mHUDInOutAnimation.MustBeVisible = false;
            mHUDInOutAnimation.gameObject.SetActive(false);
        }
    }

    public void UpdatePositionFromPlugin(Vector3 localPosiiton)
    {
        mLastLocalPositionFromPlugin = localPosiiton;

        // Snaps when filtering is off or the jump is over 10 units (squared distance over 100): a
        // 12-unit jump teleports, while a 3-unit one is smoothed. Resetting the speed on a snap
        // makes the next smoothed step start from rest.
        if (PositionFilteringTime == 0 || (transform.localPosition - mLastLocalPositionFromPlugin).sqrMagnitude > 100.0f)
        {
            transform.localPosition = mLastLocalPositionFromPlugin;
            mPositionFilteringSpeed = Vector3.zero;
        }
        else
        {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, mLastLocalPositionFromPlugin, ref mPositionFilteringSpeed, PositionFilteringTime);
        }
    }

    /// <summary>
    /// Puts the prop in the owner's hand slot, disables its obstacle, takes the owner's layer,
    /// cancels any fall or snap, and turns off plugin transform and mesh frame updates so Unity
    /// drives the pose. The plugin is told only when notifyPlugin is set and both native handles
    /// are non-zero.
    /// </summary>
    public void OnAttachToActorHand(Actor owner, bool rightHand, bool notifyPlugin = false)
    {
        Owner = owner;

        if (rightHand)
        {
            Owner.RightHandProp = this;
        }
        else
        {
            Owner.LeftHandProp = this;
        }

        mOwnerRequest = true;

        var navigationObstacle = gameObject.GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>(true);
        if (navigationObstacle)
        {
            navigationObstacle.enabled = false;
        }

        gameObject.layer = Owner.gameObject.layer;

        IsInHand = true;
        mHaveBeenInHand = true;

        mSnapedOnGround = false;
        mFallingOnGround = false;

        PropsManager.Instance.RequestUpdate(this);

        gameObject.SetActive(true);

        ObjectInstance.updateTransformEnabled = false;
        OutcastBridge.EnableMeshFrameUpdate(pPMesh, false);

        if (notifyPlugin && pPMesh != IntPtr.Zero && Owner.pOActor != IntPtr.Zero)
        {
            OutcastBridge.SetObjectInHandFromUnity(Owner.pOActor, pPMesh, rightHand ? 1 : 0);
        }

        if (LootEffect)
        {
            Destroy(LootEffect);
            LootEffect = null;
        }

        // OnDetachFromActorHand restores unit scale.
        transform.localScale = ScaleInHand;

        if (BecomePhysicalAfter > 0)
        {
            // A physical prop is held still while in hand; mLinkedRigidbody must be set whenever
            // BecomePhysicalAfter is positive.
            mLinkedRigidbody.isKinematic = true;
        }
    }

    public virtual void OnDetachFromActorHand(Actor owner, bool notifyPlugin)
    {
        // Does nothing unless both the passed owner and the current Owner are set.
        if (owner == null || Owner == null)
        {
            return;
        }

        if (notifyPlugin)
        {
            var position = transform.position;
            var rotation = transform.rotation;
            // 1 when the prop sits in the right-hand slot, else 0; it is read before the slot is
            // cleared below.
            int rightHand = Owner == null ? 0 : (Owner.RightHandProp == this ? 1 : 0);
            if (pPMesh != IntPtr.Zero && owner.pOActor != IntPtr.Zero)
            {
                OutcastBridge.DropObjectFromUnity(owner.pOActor, pPMesh, rightHand, ref position, ref rotation);
            }
        }

        // A crossbow gun dropped during a cinematic gets plugin-driven updates back, and its
        // current pose is pushed to the plugin.
        if (owner.IsInCinematic && this is Gun && ((Gun)this).ObjectType == OutcastBridge.ObjectTypes.CrossbowGun) // put BACK prop to correct position
        {
            ObjectInstance.updateTransformEnabled = true;
            OutcastBridge.EnableMeshFrameUpdate(pPMesh, true);

            var pos = transform.position;
            var rot = transform.rotation;
            if (pPMesh != IntPtr.Zero)
            {
                OutcastBridge.SetObjectPosition(pPMesh, ref pos, ref rot);
            }
        }

        if (Owner.RightHandProp == this)
        {
            Owner.RightHandProp = null;
        }
        else if (Owner.LeftHandProp == this)
        {
            Owner.LeftHandProp = null;
        }

        // Computed before Owner is cleared: an owner facing yaw 30 with RotationOnGround (0, 90,
        // 0) gives a landing yaw of 120.
        mRotationOnGroundRelativeToLastOwner = Owner.transform.rotation * Quaternion.Euler(RotationOnGround);
        Owner = null;

        owner.RemoveActivityChild(gameObject);

        var navigationObstacle = gameObject.GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>(true);
        if (navigationObstacle)
        {
            navigationObstacle.enabled = true;
        }

        // Reactivates a prop that its actor had turned off.
        if (DesactivatedByParentActor)
        {
            DesactivatedByParentActor = false;
            gameObject.SetActive(true);
        }

        gameObject.layer = LayerMask.NameToLayer("Props");

        IsInHand = false;

        // Only a prop with exactly this name gets plugin updates back on drop; other props keep
        // them off.
        if (name == "Caisfrui")
        {
            ObjectInstance.updateTransformEnabled = true;
            OutcastBridge.EnableMeshFrameUpdate(pPMesh, true);
        }
        transform.localScale = Vector3.one;

        // Snapping starts outside dialogs, and for a hero owner only when Cutter is not
        // interacting with a front prop.
        if (SnapToGround && Cameraman.Instance.IsInDialog == false)
        {
            if (owner.Type != OutcastBridge.ActorTypes.Hero ||
                !Actor.Cutter.IsInteractingWithFrontProp)
            {
                mFallingOnGround = true;
                PropsManager.Instance.RequestUpdate(this);

                // we don't want an object to rotate using euler angle around x and z, aka change its verticality!!
                var angles = transform.eulerAngles;
                angles.x = 0;
                angles.z = 0;
                transform.eulerAngles = angles;
            }
        }

        // Hand-triggered physical props start their countdown at the drop.
        if (BecomePhysicalFromHand && BecomePhysicalAfter > 0)
        {
            mBecomePhysicalStartTime = Time.time;
            PropsManager.Instance.RequestUpdate(this);
        }

        // Drops by non-hero actors mark the prop with a looping loot effect.
        if (EyeCatchingEffectWhenDropped && owner.Type != OutcastBridge.ActorTypes.Hero)
        {
            AddLoopingLootEffect();
        }
    }

    /// <summary>
    /// Spawns the loot-appear prefab at the prop and parents it there so it moves with the prop;
    /// nothing happens without an EffectManager, and the prefab root must carry a ParticleSystem.
    /// </summary>
    public void AddLoopingLootEffect()
    {
        if (EffectManager.Instance)
        {
            LootEffect = Instantiate<GameObject>(EffectManager.Instance.LootAppearPrefab,
                                                    transform.position,
                                                    Quaternion.identity);
            LootEffect.transform.parent = transform;

            // main is a struct handle whose setters write through to the particle system, so
            // setting loop on this copy takes effect.
            var mainModule = LootEffect.GetComponent<ParticleSystem>().main;
            mainModule.loop = true;
        }
    }

    // ---------------------
    // Updates
    // ---------------------

    public void UpdateOnRequest()
    {
        // One pass; each stage requests another pass while it has work left, so a prop with no
        // pending stage gets no further passes.
        if (mOwnerRequest && Owner)
        {
            Owner.AddActivityChild(gameObject);
            mOwnerRequest = false;
        }

        if (mFallingOnGround)
        {
            RaycastHit hitInfo;
            // Casts 3.5 units down from half a unit above, finding ground up to 3 units below the
            // prop; with no hit the fall ends where the prop is.
            if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out hitInfo, 3.5f, SnapToGroundLayerMask))
            {
                var desiredPosition = hitInfo.point;

                if (Handles && Handles.GroundPivot)
                {
                    // A ground pivot offsets where the prop rests on the hit point.
                    desiredPosition += Handles.GroundPivot.localPosition;
                }

                // Moves at 2 units per second, so 0.6 units above the target takes about 0.3
                // seconds; MoveTowards returns the target exactly once it is within one step,
                // which the equality test below relies on.
                transform.position = Vector3.MoveTowards(transform.position, desiredPosition, Time.deltaTime * 2.0f);

                if (RotateWhenFallingOnGround)
                {
                    if (mRotationOnGroundRelativeToLastOwner != Quaternion.identity)
                    {
                        // Rotation eases toward the landing rotation by a factor of 8 × frame
                        // time, so it only finishes when the position does.
                        transform.rotation = Quaternion.Slerp(transform.rotation,
                                                              mRotationOnGroundRelativeToLastOwner,
                                                              Time.deltaTime * 8.0f);
                    }
                }

                if (transform.position == desiredPosition)
                {
                    mFallingOnGround = false;
                    mSnapedOnGround = true;
                    mRotationOnGroundRelativeToLastOwner = Quaternion.identity;
                    // A landed prop keeps its Unity pose instead of taking plugin updates.
                    ObjectInstance.updateTransformEnabled = false;
                }
                else
                {
                    PropsManager.Instance.RequestUpdate(this);
                }
            }
            else
            {
                mFallingOnGround = false;
            }
        }

        if (BecomePhysicalAfter > 0)
        {
            if (IsInHand == false)
            {
                if (mHaveBeenInHand || BecomePhysicalFromHand == false)
                {
                    // The countdown fires on the first pass after BecomePhysicalAfter seconds:
                    // with 2 seconds and a start at 10.0, it fires on the first pass after 12.0,
                    // and zeroing the start makes it fire once.
                    if (mBecomePhysicalStartTime != 0 && (Time.time - mBecomePhysicalStartTime) > BecomePhysicalAfter)
                    {
                        mBecomePhysicalStartTime = 0;

                        // Hand-dropped props go physical only over ground found by the snapping
                        // raycast; the countdown is used up either way.
                        if (BecomePhysicalFromHand == false ||
                            Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, 3.5f, SnapToGroundLayerMask))
                        {
                            mLinkedRigidbody.useGravity = true;
                            mLinkedRigidbody.isKinematic = false;
                            ObjectInstance.updateTransformEnabled = false;
                            // Gravity acts for one second, then the block below makes the body
                            // kinematic again.
                            mBecomeKinematicAgainTime = Time.time + 1.0f;

                            PropsManager.Instance.RequestUpdate(this);
                        }
                    }
                    else
                    {
                        PropsManager.Instance.RequestUpdate(this);
                    }
                }
            }

            if (mBecomeKinematicAgainTime != 0)
            {
                if (Time.time > mBecomeKinematicAgainTime)
                {
                    mLinkedRigidbody.isKinematic = true;
                    mBecomeKinematicAgainTime = 0;
                }
                else
                {
                    PropsManager.Instance.RequestUpdate(this);
                }
            }
        }

        if (mIsPlayerPlatform)
        {
            // Accumulates the change of the forward axis between passes; comparing only forward
            // vectors ignores roll around that axis.
            LastDeltaRotationForCutterMovement = Quaternion.FromToRotation(mPreviousRotation * Vector3.forward, transform.rotation * Vector3.forward) * LastDeltaRotationForCutterMovement;

            Vector3 deltaPosition = transform.position - mPreviousPosition;
            LastDeltaPositionForCutterMovement += deltaPosition;

            // Near-zero frame times are skipped to avoid dividing by zero, and the last velocity
            // is kept.
            if (Time.deltaTime > 1e-05f)
            {
                Velocity = deltaPosition / Time.deltaTime;
            }

            mPreviousPosition = transform.position;
            mPreviousRotation = transform.rotation;

            // Tracking continues every pass while the prop stays a platform.
            PropsManager.Instance.RequestUpdate(this);
        }
    }

    /// <summary>
    /// Creates the HUD under the actor HUD root on the first visible call and links it back to this
    /// prop. Visibility is recomputed on each call: the HUD shows only when Cutter is not aiming
    /// and no occluding layer lies between the camera and a point one unit above the prop. Empty
    /// text keeps the previous title.
    /// </summary>
    public void ShowHUD( bool visible, string text )
    {
        if ( visible )
        {
            if ( mHUDInOutAnimation == null )
            {
                GameObject newHUDObject = Instantiate( GUIManager.Instance.PropHUDPrefab );
                newHUDObject.transform.SetParent( GUIManager.Instance.ActorHUDRoot.transform, false );
                newHUDObject.GetComponent<PropHUD>().LinkedProp = this;
                mHUDInOutAnimation = newHUDObject.GetComponent<InOutAnimation>();
            }

            {
                Vector3 toObject = transform.position + Vector3.up  - Cameraman.Instance.Camera.transform.position;
                RaycastHit hitInfo;
                mHUDInOutAnimation.MustBeVisible = !Actor.Cutter.IsEffectivelyAiming && !Physics.Raycast( Cameraman.Instance.Camera.transform.position
                                                                                                          , toObject.normalized
                                                                                                          , out hitInfo
                                                                                                          , toObject.magnitude
                                                                                                          , mHUDOcclusionTestLayers );
            }

            if ( string.IsNullOrEmpty( text ) == false )
            {
                mHUDInOutAnimation.GetComponent<PropHUD>().Title = text;
            }
        }
        else if ( mHUDInOutAnimation != null )
        {
            mHUDInOutAnimation.MustBeVisible = false;
        }
    }

    /// <summary>
    /// No-op here, for derived props to override.
    /// </summary>
    public virtual void Activate(bool actif)
    {
    }

    public void OnPickup()
    {
        // The effect sits on the prop when the prop is more than one unit above Cutter; otherwise
        // it is raised by 0.3 and pulled 0.5 toward the camera, so a prop 0.2 below Cutter gets
        // the offset.
        var diff = (transform.position - Actor.Cutter.transform.position).y;
        bool ignoreOffset = diff > 1;

        Instantiate<GameObject>(EffectManager.Instance.PropDesintegrationEffectPrefab,
                                transform.position + (ignoreOffset ? Vector3.zero : Vector3.up * 0.3f - Cameraman.Instance.Camera.transform.forward * 0.5f),
                                Quaternion.identity);

        if (LootEffect)
        {
            Destroy(LootEffect);
            LootEffect = null;
        }
    }

    public void OnStopMoving()
    {
        // Snapping props start a fall unless they are already on the ground, held, or parented to
        // another prop.
        if (SnapToGround)
        {
            if (mSnapedOnGround == false && IsInHand == false && Parent == null)
            {
                mFallingOnGround = true;
                PropsManager.Instance.RequestUpdate(this);
            }
        }
        else
        {
            // With filtering on, this jumps to the last plugin position to remove any smoothing
            // lag; a zero stored position counts as no update received yet.
            if (mLastLocalPositionFromPlugin != Vector3.zero && PositionFilteringTime > 0)
            {
                transform.localPosition = mLastLocalPositionFromPlugin;
            }
        }
    }

    public Transform GetObjectHandle(PropHandles.ActorType actorType, int hand)
    {
        // Returns null when the prop has no PropHandles.
        return Handles ? Handles.GetObjectHandle(actorType, hand) : null;
    }
}
