/*
 * Couples an Actor's transform, Animator, Rigidbody and state components with the OutcastBridge
 * layer in both directions. SetMecanimFeedback packs pose, head and hand positions, ground contact
 * and a set of 0/1 prevention flags into an OutcastBridge.MecanimFeedback struct and passes it by
 * reference. UpdatePositionFromPlugin goes the other way: it takes a position and rotation,
 * decides sleeping, snaps height using the navmesh and ground raycasts, and smooths the result
 * into the transform. OnPositionSetted clears the cached positions, velocities and filter state
 * that UpdatePositionFromPlugin reads, so it follows teleports and reparenting, as in SetUpGrabbed
 * and SetupRide. Animation events are forwarded to whichever CurrentState components exist,
 * FixedUpdate adds extra downward acceleration and drag, and SetupRide and SetUpGrabbed reparent
 * the actor and switch physics, root motion and IK.
 */
using UnityEngine;
using UnityEngine.AI;
using System;

public partial class Actor : MonoBehaviour
{
    public void SetMecanimFeedback(bool force = false)
    {
        // While the world is changing, no feedback is sent at all, except when arriving through
        // the underwater portal while a swim state exists.
        if (OutcastBridge.Instance.IsChangingWorld && !(OutcastBridge.Instance.CommingFromUnderwaterPortal && CurrentStateSwim!=null))
            return;

        // Booleans travel as 1/0 ints, and speeds under 0.01 are sent as exactly 0, so 0.005
        // becomes 0.0 while 0.02 passes unchanged.
        OutcastBridge.MecanimFeedback mecanimFeedback = new OutcastBridge.MecanimFeedback
        {
            ActorPosition = transform.position,
            ActorEulerRotation = transform.eulerAngles,
            NormalizedForwardSpeed = NormalizedForwardSpeed,
            NormalizedSpeed = NormalizedSpeed < 0.01f ? 0.0f : NormalizedSpeed, 
            pOActor = pOActor,
            force = force?1:0,
            inCinematic = IsInCinematic ? 1 :0
        };

        if (Head)
        {
            mecanimFeedback.HeadPosition    = Head.transform.position;
            mecanimFeedback.HeadDir         = Head.transform.up;

            // While the primary action is Crouch, the reported head sits 0.3 units lower than the
            // real head bone.
            if (CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch)
                mecanimFeedback.HeadPosition -= Vector3.up * 0.3f;
        }

        // A held prop takes precedence over the bare hand transform; with neither, the hand fields
        // keep the struct's default values.
        if (RightHandProp)
        {
            mecanimFeedback.RightHandObjectPosition = RightHandProp.transform.position;
            mecanimFeedback.RightHandObjectRotation = RightHandProp.transform.rotation;
        }
        else if (RightHandTransform)
        {
            mecanimFeedback.RightHandObjectPosition = RightHandTransform.position;
            mecanimFeedback.RightHandObjectRotation = RightHandTransform.rotation;
        }

        if (LeftHandProp)
        {
            mecanimFeedback.LeftHandObjectPosition = LeftHandProp.transform.position;
            mecanimFeedback.LeftHandObjectRotation = LeftHandProp.transform.rotation;
        }
        else if (LeftHandTransform)
        {
            mecanimFeedback.LeftHandObjectPosition = LeftHandTransform.position;
            mecanimFeedback.LeftHandObjectRotation = LeftHandTransform.rotation;
        }

        if (LinkedAnimator) 
        {
            mecanimFeedback.rootDeltaPos = LinkedAnimator.deltaPosition * 100; // Spoted a 10x scale problem
        } else {
            mecanimFeedback.rootDeltaPos = Vector3.zero;
        }

        // Ground, prevention and hazard fields are filled only for the Hero type; other actors
        // send their defaults.
        if (Type == OutcastBridge.ActorTypes.Hero)
        {
            // Three-way result: NotGrounded when there is no checker or it is not grounded, OnProp
            // when the checker reports a ground prop, otherwise OnGround.
            mecanimFeedback.onGround = 
                (!CurrentStateGroundChecker || !CurrentStateGroundChecker.IsGrounded) ? OutcastBridge.MecanimFeedback.GroundType.NotGrounded : 
                ((!CurrentStateGroundChecker.GroundProp) ? OutcastBridge.MecanimFeedback.GroundType.OnGround : OutcastBridge.MecanimFeedback.GroundType.OnProp);

            // Ground height is sent scaled by 100, the same factor as rootDeltaPos; without a
            // raycast hit the value is 0.
            mecanimFeedback.groundY = GroundRaycastHited ? GroundRaycastHit.point.y * 100 : 0;

            // && binds tighter than || and the conditional operator binds loosest, so any one of
            // the area flag, a front collision or an indoor camera yields 1.
            mecanimFeedback.preventDiving   = LinkedPlatformingArea && LinkedPlatformingArea.PreventDiving || (CurrentStateMoveOnGround && CurrentStateMoveOnGround.FrontCollisionFound) || Cameraman.Instance.IsIndoor ? 1 : 0;
            mecanimFeedback.swimingObstacle = CurrentStateSwim && CurrentStateSwim.FrontObstacle ? 1 : 0;

            // 10000 is 100 squared, so the squared distance uses the same ×100 scale as the other
            // lengths; actors 2 units apart give 4 × 10000 = 40000, and having no closest actor
            // gives float.MaxValue.
            mecanimFeedback.closestActorSqrDistance = CurrentStateMoveOnGround && CurrentStateMoveOnGround.ClosestActor ? 10000 * (CurrentStateMoveOnGround.ClosestActor.transform.position - transform.position).sqrMagnitude : float.MaxValue;

            // Any of these transitional states, burning or full crouch blocks dialog;
            // IsFullyCrouching is set by the crouchStart/crouchStop animation events in
            // StartTransitionExit.
            mecanimFeedback.preventDialog = CurrentStateRoll || CurrentStateClimbLedge || CurrentStateFrontInteraction || CurrentStateJump || CurrentStateLand || CurrentStateSaveGame || CurrentStateTurn180 || IsBurning || IsFullyCrouching ? 1 : 0;
            // An empty tag when nothing is under the actor makes both the Portal and Lava tests
            // below false.
            var hitedTag = CurrentStateGroundChecker && CurrentStateGroundChecker.GroundGameObject ? CurrentStateGroundChecker.GroundGameObject.tag : string.Empty;
            mecanimFeedback.preventSaving = (hitedTag == "Portal" || IsGrabbed || OutcastBridge.Instance.IsChangingWorld || AimIkWeight > 0 ? 1 : 0);
            mecanimFeedback.preventOnboardComputer = CurrentStateRoll || CurrentStateClimbLedge || CurrentStateFrontInteraction || CurrentStateJump || CurrentStateLand || (CurrentStateGroundChecker && !CurrentStateGroundChecker.IsGrounded) || CurrentStateSaveGame || IsInCinematic || Cameraman.Instance.IsInCinematic || ScreenFader.fadingInProgress || OutcastBridge.Instance.CurrentCutScene != null ? 1 : 0;


            mecanimFeedback.collidingWithGorgor = mCollidingWithGorgor ? 1 : 0;
            // Short-circuiting matters here: a "Lava" tag can only come from an existing ground
            // checker, so RayGroundDistance is read only when the checker exists; lava counts only
            // within 0.2 units.
            mecanimFeedback.onLava = hitedTag == "Lava" && CurrentStateGroundChecker.RayGroundDistance < .2f ? 1 : 0;

            // Both flags come from the linked platforming area and are 0 when the actor is in
            // none.
            mecanimFeedback.preventContextualActions = LinkedPlatformingArea && LinkedPlatformingArea.PreventContextualActions ? 1 : 0;
            mecanimFeedback.preventDroppingTeleport = LinkedPlatformingArea && LinkedPlatformingArea.preventDroppingTeleport ? 1 : 0;

        }

        // Special case for one named actor in one world, computing whether it can see Cutter's
        // head.
        if(OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Ranzaar && name == "vit_rebel_son")
        {
            var diffToCutter = Cutter.Head.transform.position - transform.position;
            var distToCutter = diffToCutter.magnitude;
            var normDiff = diffToCutter.normalized;
            // Facing is compared on the horizontal plane only, while the occlusion ray below uses
            // the full 3D direction.
            var normDiffXZ = normDiff;
            normDiffXZ.y = 0.0f;
            normDiffXZ.Normalize();
            var fwdXZ = transform.forward;
            fwdXZ.y = 0.0f;
            fwdXZ.Normalize();

            // A dot product above 0.92 means the head lies within about 23 degrees of the
            // flattened forward; an obstacle on StaticObstaclesLayerMask anywhere along the full
            // distance makes it 0.
            mecanimFeedback.seeCutter = Vector3.Dot(fwdXZ, normDiffXZ) > 0.92f && !Physics.Raycast(transform.position, normDiff, distToCutter, StaticObstaclesLayerMask) ? 1 : 0;
        }

        // The struct is built regardless, but it is handed over only when the actor has a non-zero
        // pOActor pointer.
        if (pOActor != IntPtr.Zero)
            OutcastBridge.SetMecanimFeedback(ref mecanimFeedback);
    }

    /// <summary>
    /// Resets all history used by UpdatePositionFromPlugin so the next update treats the current
    /// transform as the new origin instead of smoothing or measuring from the old place.
    /// </summary>
    public void OnPositionSetted()
    {
        if (UseMecanim)
            mResetGrounderRequest = true;

        // float.MinValue fails the "> 0" test in UpdatePositionFromPlugin, so the first navmesh
        // sample after a reset starts from the incoming y.
        mUnfilteredYposition = float.MinValue;
        mYPosition = transform.position.y;
        // All three cached positions are set equal so the next DeltaPositionFromPlugin is measured
        // from here rather than showing one large jump.
        FilteredPhysicsPosition = mPreviousPosition = LastPositionFromPlugin = transform.position;
        DeltaPositionFromPlugin = Vector3.zero;
        LocalVelocityFromPlugin = Vector3.zero;
        LastNavMeshPos = Vector3.zero;
        mPluginPositionFilteringVelocity = Vector3.zero;
        // Forces a ground snap on the next update even if the incoming XZ has not changed.
        mSnapToGroundRequest = true;

        // The separate representation object is moved too, keeping it aligned with the actor.
        if (RepresentationGameObject)
        {
            RepresentationGameObject.transform.position = transform.position;
            RepresentationGameObject.transform.rotation = transform.rotation;
        }
        
    }

    /// <summary>
    /// Applies an incoming pose to the transform, with optional ground snapping and smoothing, and
    /// records the delta and local velocity for others to read.
    /// </summary>
    public void UpdatePositionFromPlugin(Vector3 position, Quaternion rotation)
    {
        float dt = Time.deltaTime;

        // Positions within 0.1 units of the world origin are ignored entirely; nothing, not even
        // the velocity, is updated.
        if (position.sqrMagnitude < 0.01f)
            return;


        // While riding the Ventilope, the actor copies its pose and returns before any snapping or
        // velocity bookkeeping.
        if (PluginState.ridingVentilop)
        {
            transform.SetPositionAndRotation(Ventilope.transform.position, Ventilope.transform.rotation);
            return;
        }

        // A hero in a cinematic keeps its current rotation and takes only the position.
        if (Type == OutcastBridge.ActorTypes.Hero && IsInCinematic)
            rotation = transform.rotation;


        // Sleep is evaluated only for non-heroes once the camera exists and warm-up is over.
        if(Cameraman.Instance != null && WarmUp.Instance != null && !WarmUp.Instance.WarmingUp && Type != OutcastBridge.ActorTypes.Hero)
        {
            // The local holds the previous sleep state; thresholds are looser for an actor already
            // asleep so it does not flicker at the boundary.
            var awake = IsSleeping;
            var posDir = position - Cameraman.Instance.Camera.transform.position;
            posDir.y = 0.0f;
            var posSqrDist = posDir.sqrMagnitude;
            var camFwdXZ = Cameraman.Instance.Camera.transform.forward;
            camFwdXZ.y = 0.0f;
            // An actor sleeps when behind the camera (dot under 0.0, or under 0.1 if already
            // asleep) and more than 2.5 units away in XZ, or when beyond the sleeping distance
            // outside scope mode; with a squared distance of 400, a sleeping actor stays asleep
            // beyond 380.
            IsSleeping = CanSleep && !IsInDialog && !IsInCinematic && (
                Vector3.Dot(camFwdXZ.normalized, posDir.normalized) < (awake ? 0.1f : 0.0f) && posSqrDist > 2.5f*2.5f 
                ||
                posSqrDist > Cameraman.Instance.ActorsSleepingSquareDistance*(awake ? 0.95f : 1.0f) && !Cameraman.Instance.IsInScopeMode );        

            // Only the sleeping-to-awake edge calls Enable(true); falling asleep calls nothing
            // here.
            if (awake && !IsSleeping)
                Enable(true);
        }

        if (name == "vit_mon_stuck")
        {
            // Horizontal offset from the fixed point (79, -225); within 10 units this named actor
            // uses highest-ground snapping.
            var diffXZ = transform.position - new Vector3(79.0f, transform.position.y, -225.0f);

            mSnapOnHighestGround = diffXZ.sqrMagnitude < 10.0f*10.0f;
        }

        bool snapOnHighestGround = IsInCinematic || mSnapOnHighestGround;

        // Snapping applies to active, awake actors when the type's ToSnapOnGround entry is set, or
        // for humans and holograms in highest-ground mode; otherwise the incoming y is used
        // directly.
        if (gameObject.activeSelf && !IsSleeping && !PluginState.isSnapingDisabled && (ToSnapOnGround[(int)Type] || (snapOnHighestGround && (IsHuman || IsHologram))))
        {
            // Ground is re-sampled only when XZ moved, in highest-ground mode, or after a request;
            // otherwise the previous mUnfilteredYposition is reused.
            if (LastPositionFromPlugin.x != position.x || 
                LastPositionFromPlugin.z != position.z ||
                snapOnHighestGround || 
                mSnapToGroundRequest)
            {
                mSnapToGroundRequest = false;

                if (!snapOnHighestGround)
                {
                    // Within 0.1 units of LastNavMeshPos in XZ, its cached height is reused
                    // instead of sampling the navmesh again.
                    if (Vector3.SqrMagnitude(Vector3.Scale(position - LastNavMeshPos, XZAxis))<0.01f)
                    {
                        position.y = LastNavMeshPos.y;
                    }
                    else
                    {
                        // The last ground height seeds the navmesh query only when it is positive;
                        // after a reset or at or below y = 0 the incoming y is used.
                        position.y = mUnfilteredYposition > 0? mUnfilteredYposition : position.y;

                        NavMeshHit navMeshHit;
                        if (NavMesh.SamplePosition(position, out navMeshHit, 10.0f, NavMesh.AllAreas))
                        {
                            position.y = navMeshHit.position.y;
                        }
                    }
                }

                // The cast reaches 20 units below for cinematics and Kroax and 0.5 otherwise,
                // though GetGroundY uses 20 whenever highest-ground mode is on.
                mUnfilteredYposition = GetGroundY(position, IsInCinematic || this == Kroax? 20.0f:.5f);
            }
            
            // Height jumps immediately when unset (0), when the gap exceeds 0.5 for the hero or
            // 2.0 for others, or in highest-ground mode; smaller gaps are eased.
            if (mYPosition == 0 || (Mathf.Abs(mYPosition - mUnfilteredYposition) > (Type == OutcastBridge.ActorTypes.Hero ? .5f : 2.0f) || mSnapOnHighestGround))
            {
                mYPosition = mUnfilteredYposition;
            }
            else
            {
                // Falling eases faster than rising: with a 0.4 drop, normalized speed 0.5 and dt
                // 0.02, the rate is 0.2 + 1 + 2 = 3.2, so y moves 0.064 this frame; rising at that
                // speed moves only 0.024.
                var accelToFallLerp = mUnfilteredYposition < mYPosition ? Mathf.Abs(mUnfilteredYposition - mYPosition) * 5.0f : 0.0f;
                mYPosition = Mathf.MoveTowards(mYPosition, mUnfilteredYposition, dt * (0.2f + PluginState.normalizedSpeed * 2f + accelToFallLerp));
            }
        }
        else
        {
            mYPosition = position.y;
        }


        // The delta uses the snapped position, not the raw input, and feeds the velocity below.
        DeltaPositionFromPlugin = position - LastPositionFromPlugin;
        LastPositionFromPlugin = position;

        // Skipping near-zero dt avoids dividing by zero when time is paused.
        if (dt > 0.00001f)
        {
            LocalVelocityFromPlugin = transform.InverseTransformVector(DeltaPositionFromPlugin) / dt;
            // The smoothing factor is dt × 5 capped at 1, so at dt 0.02 the smooth velocity moves
            // 10% toward the new value.
            LocalSmoothVelocityFromPlugin = Vector3.Lerp(LocalSmoothVelocityFromPlugin, LocalVelocityFromPlugin, Mathf.Min(1.0f, dt * 5.0f));
        }

        // An XZ jump over 0.5 units or a reset request places the actor directly, including the
        // unfiltered y; smaller moves are smoothed over about 0.1 s with the filtered height.
        if (mResetPluginPositionFilteringRequest || Vector3.Scale(DeltaPositionFromPlugin, XZAxis).sqrMagnitude > .25f)
        {
            mResetPluginPositionFilteringRequest = false;
            transform.SetPositionAndRotation(position, rotation);
        }
        else
        {
            var pos = Vector3.SmoothDamp(transform.position, position, ref mPluginPositionFilteringVelocity, .1f);
            pos.y = mYPosition;

            transform.SetPositionAndRotation(pos, rotation);
        }
    }

    /// <summary>
    /// Casts down against StaticNavMeshLayerMask from above the point and returns the hit height
    /// raised by the ground interpenetration, or the input y when nothing is hit.
    /// </summary>
    public float GetGroundY(Vector3 position, float maximumSearchDistance = 0.5f)
    {
        float upAmount;
        if (mSnapOnHighestGround)
        {
            upAmount = 20.0f;
            maximumSearchDistance = 20.0f;
        }
        else
        {
            // With interpenetration 0.1 outside cinematics, the ray starts 0.9 above and spans 1.4
            // units to 0.5 below; a hit at y = 3.0 returns 3.1.
            upAmount = (IsInCinematic ? 2.0f : 1.0f) - GroundInterpenetrationFromPlugin;
        }

        RaycastHit ray;
        if (Physics.Raycast(position + Vector3.up * upAmount, Vector3.down, out ray, upAmount + maximumSearchDistance, StaticNavMeshLayerMask))
        {
            return ray.point.y + GroundInterpenetrationFromPlugin;
        }

        return position.y;
    }

    void OnFootUp(AnimationEvent animationEvent)
    {
        // The event is passed on only for clips weighted above 0.1, and between 0.1 and 0.3 only
        // if it comes from the current state on layer 0, which filters events from clips being
        // blended out.
        if (CurrentStateMoveOnGround)
        {
            if (animationEvent.animatorClipInfo.weight > .1f &&
                (animationEvent.animatorClipInfo.weight > 0.3f || animationEvent.animatorStateInfo.fullPathHash == LinkedAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash))
                CurrentStateMoveOnGround.OnFootUp(animationEvent.intParameter == 0 ? false : true);
        }
    }

    void OnFootContact(int rigth)
    {
        // Only the first existing state of the three receives the contact; any non-zero int
        // becomes true.
        if (CurrentStateMoveOnGround)
            CurrentStateMoveOnGround.OnFootContact(rigth == 0 ? false : true);
        else if (CurrentStateTwonHaControledMove)
            CurrentStateTwonHaControledMove.OnFootContact(rigth == 0 ? false : true);
        else if (CurrentStateCinematic)
            CurrentStateCinematic.OnFootContact(rigth == 0 ? false : true);
    }

    void OnRollContact(int rigth)
    {
        if (CurrentStateRoll)
            CurrentStateRoll.OnRollContact();
    }

    void StartTransitionExit(AnimationEvent animationEvent)
    {
        // The move state only gets exits from clips with non-zero weight, while a punch state gets
        // every one.
        if (CurrentStateMoveOnGround)
        {
            if (animationEvent.animatorClipInfo.weight > 0)
                CurrentStateMoveOnGround.StartTransitionExit(animationEvent.stringParameter);
        }

        if (CurrentStatePunch != null)
            CurrentStatePunch.StartTransitionExit();

        // These two string markers drive IsFullyCrouching and the Crouching animator float, which
        // SetMecanimFeedback reads for preventDialog.
        if (animationEvent.stringParameter == "crouchStart")
        {
            IsFullyCrouching = true;
            LinkedAnimator.SetFloat(CrouchingId, 1);
        }
        else if (animationEvent.stringParameter == "crouchStop")
        {
            IsFullyCrouching = false;
            LinkedAnimator.SetFloat(CrouchingId, 0);
        }
    }    

    void OnJumpAnimEvent()
    {
        if (CurrentStateJump)
            CurrentStateJump.OnJumpAnimEvent();
    }

    void OnActionAnimEvent()
    {   
        // Unlike the foot handlers, every existing state here receives the event, not just the
        // first.
        if (CurrentStatePropFromToBackPack)
            CurrentStatePropFromToBackPack.OnActionAnimEvent();

        if (CurrentStateReloadGun)
            CurrentStateReloadGun.OnActionAnimEvent();

        if (CurrentStatePunch)
            CurrentStatePunch.OnActionAnimEvent();

        if (CurrentStateEndCurrentAction)
            CurrentStateEndCurrentAction.OnActionAnimEvent();

        if (CurrentStateClimbLedge)
            CurrentStateClimbLedge.OnActionAnimEvent();

        if (CurrentStateDive)
            CurrentStateDive.OnActionAnimEvent();
    }

    void OnBlowAnimEvent()
    {
        if (CurrentStateFrontInteraction)
            CurrentStateFrontInteraction.OnBlowAnimEvent();
    }

 void OnSitedAnimEvent(int sited)
    {
        // Only exactly 1 counts as seated, and the event is ignored unless riding.
        if (IsRiding)
            OnSitedOnTwonHa(sited == 1);
    } 

 void OnEffectAnimEvent()
    {   
        if (CurrentStatePropFromToBackPack)
            CurrentStatePropFromToBackPack.OnEffectAnimEvent();
    }

    public void OnShoot()
    {
        // With one shot animations and using a controler state for a weapon the animation events
        // is lost so we tell the AnimSet to notify the AnimController that a shoot occured
        if (CurrentStateAim != null)
            CurrentStateAim.OnShoot();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Collision reactions apply only to the hero.
        if( Type == OutcastBridge.ActorTypes.Hero)
        {
            if(CurrentStateRoll==null && collision.gameObject.tag == "Boulder")
            {
                var boulder = collision.gameObject.GetComponent<Boulder>();
                // When the boulder's DirectionOnX equals the sign of the actor's right x, the left
                // roll trigger fires; otherwise the right one. Outside a roll every such contact
                // triggers a roll.
                LinkedAnimator.SetTrigger(boulder.DirectionOnX == Mathf.Sign(transform.right.x) ? StateMoveOnGround.LeftRollId : StateMoveOnGround.RightRollId);
            }

            if (CurrentStateDive)
                CurrentStateDive.OnCollision();

            var otherActor = collision.gameObject.GetComponentInParent<Actor>();
            // Each collision enter overwrites the flag, and it keeps that value until the next
            // collision enter; SetMecanimFeedback reports it.
            mCollidingWithGorgor = otherActor && otherActor.Type == OutcastBridge.ActorTypes.Gorgor; 
        }
    }

    void FixedUpdate()
    {
        // Marks that a physics step ran this frame.
        mFixedUpdateHappened = true;

        if (LinkedRigidbody != null)
        {
            if (UseMecanim && !DrivenByPlugin)
            {
                float fwdSpeed = ForwardSpeed;
                // At or below SpeedXZConsideredNull the filtered speed drops straight to 0 instead
                // of easing down.
                if (fwdSpeed <= SpeedXZConsideredNull) 
                {
                    FilteredForwardSpeed = 0.0f;
                } else 
                {
                    FilteredForwardSpeed = Mathf.SmoothDamp(FilteredForwardSpeed, fwdSpeed, ref mFilterSpeedXZVelicity, FilterSpeedXZTime, float.PositiveInfinity, Time.fixedDeltaTime);
                }

                // Forces and drag apply only to a non-kinematic body; SetupRide and SetUpGrabbed
                // make the rider kinematic.
                if (!LinkedRigidbody.isKinematic)
                {
                    float additionalDownForce = ExtraGravity;
                    float drag = DefaultDrag;
                                        
                    // Extra grounded and stair pull, and the hop damping, are skipped while
                    // jumping or landing.
                    if (CurrentStateJump == null && CurrentStateLand == null)
                    {
                        if (CurrentStateMoveOnGround != null && CurrentStateGroundChecker.IsGrounded)
                        {
                            additionalDownForce += ExtraGravityWhenGrounded;
                            if (CurrentStateMoveOnGround.IsOnStairs)
                            {
                                additionalDownForce += ExtraGravityOnstairs;
                                drag = DragOnStairs;
                            }
                        }

                        // Slow down teh jumpHeight when hopping over small obstacles
                        Vector3 vel = LinkedRigidbody.velocity;
                        // Each fixed step while rising faster than 1 m/s removes 10% of vertical
                        // velocity; 3 m/s falls to about 1.77 after five steps.
                        if (Velocity.y > 1.0f)
                        {
                            vel.y *= 0.9f;
                            LinkedRigidbody.velocity = vel;
                        }
                    }

                    // For one second after AntiCheatClimbDownForeceRequestTime is set, 20 extra is
                    // added; afterwards, or when it is 0, the time is cleared.
                    if (AntiCheatClimbDownForeceRequestTime != 0 && (Time.time - AntiCheatClimbDownForeceRequestTime) < 1.0f)
                    {
                        additionalDownForce += 20;
                    }
                    else
                    {
                        AntiCheatClimbDownForeceRequestTime = 0;
                    }

                    // Add a force to be sure the actor is grounded
                    LinkedRigidbody.AddForce(new Vector3(0, -additionalDownForce, 0), ForceMode.Acceleration);
                    // Drag is written every step, so leaving the stairs restores DefaultDrag.
                    LinkedRigidbody.drag = drag;
                }
            }
        }
    }

    public OutcastBridge.GroundAtributes GetGroundAttributes(Vector3 position) 
    {
        // Queried attributes get the set mask ORed in, then the clear mask removed, so a bit in
        // both masks ends up cleared; on ground tagged "IgnoreNotSuitableAttributes" the two
        // NOT_SUITABLE flags are also stripped, otherwise the final AND with all bits changes
        // nothing.
        return ((OutcastBridge.GroundAtributes)(OutcastBridge.GetGroundAttributes(position)|AreaGroundAttributeToSet) & ~AreaGroundAttributeToClear) & 
            (LastGroundTag == "IgnoreNotSuitableAttributes" ? ~(OutcastBridge.GroundAtributes.NOT_SUITABLE_TO_LAST_MAN_STANDING|OutcastBridge.GroundAtributes.NOT_SUITABLE_TO_JUMP) : (OutcastBridge.GroundAtributes)~0);
    }

    /// <summary>
    /// Exhaustion is capped at 1 above but has no lower clamp, so negative effort can push it below
    /// 0.
    /// </summary>
    public void MakeEffort(float effort)
    {
        Exhaustion += effort;
        if (Exhaustion > 1)
            Exhaustion = 1;
    }

    /// <summary>
    /// Switches rider and mount between riding and walking together; RidedTwonHa is used
    /// unconditionally on both paths, so it must be set on entry.
    /// </summary>
    public void SetupRide(bool riding)
    {
        // The rider loses foot collision and root motion and becomes kinematic, so its pose comes
        // from the mount's hierarchy.
        FootCollider.enabled       = !riding;
        LinkedAnimator.applyRootMotion              = !riding;
        LinkedRigidbody.isKinematic                    = riding;

        if (CurrentStateGroundChecker != null)
        {
            CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = !riding;
        }

        if (riding)
        {
            //  Camera
            if (!OutcastBridge.Instance.IsChangingWorld)
            {
                // Camera cut to a point behind-left and above the mount, looking at its back;
                // skipped during world changes.
                Cameraman.Instance.Cut(RidedTwonHa.transform.position + RidedTwonHa.transform.right * -1.3f + RidedTwonHa.transform.forward * 1.0f + Vector3.up * 1.6f, RidedTwonHa.transform.position + Vector3.up * 1.2f, 3, .2f);

            }

            if (CurrentStateMoveOnGround != null)
            {
                CurrentStateMoveOnGround.Reset();
            }

            // Looks up the back bone under either the tamed or the wild skeleton path.
            mTwonHaBack = RidedTwonHa.transform.Find("TamedTwonHa_Skin/X_Bipod/Global/Local/Cocsis") ?? RidedTwonHa.transform.Find("WildTwonHa_Skin/X_Bipod/Global/Local/Cocsis");

            // float.MaxValue means no snap transition has begun; OnSitedOnTwonHa sets the real
            // start time.
            mRideSnapTransitionStartTime = float.MaxValue;
            mRideSnapTransitionOut = false;
           

            // During a world change the ride-in is bypassed on the rider's animator and, below, on
            // the mount's.
            LinkedAnimator.SetBool(BypassRideInId, OutcastBridge.Instance.IsChangingWorld);
        }
        else
        {
            // On dismount, the interpenetration transform is restored to the current ground
            // interpenetration offset.
            TransformForGroundInterpenetrations.localPosition = new Vector3(0, GetGroundInterpenetration(), 0);

            LinkedAnimator.SetFloat(StateMoveOnGround.FastId, 0);
            LinkedAnimator.SetBool(RideId, false);

            // All three IK targets are cleared and their weights zeroed so no limb stays pinned to
            // the departing mount.
            LinkedFullBodyBipedIk.solver.leftFootEffector.target    = null;
            LinkedFullBodyBipedIk.solver.rightFootEffector.target   = null;
            LinkedFullBodyBipedIk.solver.leftHandEffector.target    = null;
            LinkedFullBodyBipedIk.solver.leftFootEffector.positionWeight    = 0;
            LinkedFullBodyBipedIk.solver.rightFootEffector.positionWeight   = 0;
            LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight    = 0;

        }

        // Player collical with twonHa while riding so the layer need to be updated also
        // TamableMonster class could ask always RLayered but it would end with
        // willing collisions for every actor.
        RidedTwonHa.DrivenByPlugin                 = !riding;
        // The mount takes the opposite flags: no plugin driving, transform updates or activity
        // culling while ridden, a non-kinematic body, and animation timed with physics.
        RidedTwonHa.SetMecanimAndPluginFlags(riding, !riding);
        RidedTwonHa.ObjectInstance.updateTransformEnabled   = !riding;
        RidedTwonHa.ObjectInstance.activityCullingEnabled   = !riding;
        RidedTwonHa.EnableAnimationsFromPlugin(!riding);
        RidedTwonHa.LinkedAnimator.updateMode                    = riding ? AnimatorUpdateMode.AnimatePhysics : AnimatorUpdateMode.Normal;
        RidedTwonHa.LinkedRigidbody.isKinematic                     = !riding;

        // The layer switch is copied to the foot collider so both collide by the same layer rules.
        RidedTwonHa.gameObject.layer    = LayerMask.NameToLayer(riding ? "RidedTwonHa" : "Actors");
        RidedTwonHa.FootCollider.gameObject.layer = RidedTwonHa.gameObject.layer;

        if (riding)
        {
            // A new representation object becomes the shared parent: the mount's interpenetration
            // transform, the rider and the rider's representation all sit at its origin.
            RidedTwonHa.RepresentationGameObject = new GameObject("TwonHaRepresentation");
            RidedTwonHa.RepresentationGameObject.transform.position = RidedTwonHa.transform.position;
            RidedTwonHa.RepresentationGameObject.transform.rotation = RidedTwonHa.transform.rotation;

            RidedTwonHa.TransformForGroundInterpenetrations.parent        = RidedTwonHa.RepresentationGameObject.transform;
            RidedTwonHa.TransformForGroundInterpenetrations.localPosition = Vector3.zero;
            RidedTwonHa.TransformForGroundInterpenetrations.localRotation = Quaternion.identity;

            transform.parent         = RidedTwonHa.RepresentationGameObject.transform;
            transform.localPosition  = Vector3.zero;
            transform.localRotation  = Quaternion.identity;
            
            RepresentationGameObject.transform.parent        = RidedTwonHa.RepresentationGameObject.transform;
            RepresentationGameObject.transform.localPosition = Vector3.zero;
            RepresentationGameObject.transform.localRotation = Quaternion.identity;
            
            // Resets the mount's filters and caches after the reparenting.
            RidedTwonHa.OnPositionSetted();

            RidedTwonHa.LinkedAnimator.SetBool(BypassRideInId, OutcastBridge.Instance.IsChangingWorld);
        }
        else
        {
            RidedTwonHa.TransformForGroundInterpenetrations.parent  = RidedTwonHa.transform;

            // The mount's representation is destroyed and the reference cleared last, after its
            // animator flags are reset.
            GameObject.Destroy(RidedTwonHa.RepresentationGameObject);
            RidedTwonHa.RepresentationGameObject = null;

            RidedTwonHa.LinkedAnimator.SetFloat(StateMoveOnGround.FastId, 0);
            RidedTwonHa.LinkedAnimator.SetBool(RidedId, false);
            RidedTwonHa = null;
        }
    }
    /// <summary>
    /// Parents the grabbed actor under the Gorgor or releases it, switching collider, root motion,
    /// physics and camera config.
    /// </summary>
    void SetUpGrabbed(bool grabbed)
    {
        FootCollider.enabled = !grabbed;
        LinkedAnimator.applyRootMotion = !grabbed;
        LinkedRigidbody.isKinematic = grabbed;
        
        ObjectInstance.showHideAndParentingEnabled = grabbed;

        if (CurrentStateGroundChecker != null)
        {
            CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = !grabbed;
        }

        if ( grabbed)
        {
            if (CurrentStateMoveOnGround != null)
            {
                CurrentStateMoveOnGround.Reset();
            }

            // While held, actor and representation follow the Gorgor's interpenetration transform
            // at zero offset.
            transform.parent = Gorgor.TransformForGroundInterpenetrations;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;

            RepresentationGameObject.transform.parent = Gorgor.TransformForGroundInterpenetrations;
            RepresentationGameObject.transform.localPosition = Vector3.zero;
            RepresentationGameObject.transform.localRotation = Quaternion.identity;

            OutcastBridge.SetCameraConfig(3);
        }
        else
        {
            // On release, the actor is placed 2 units below the midpoint of its feet and re-rooted
            // under the object container.
            var pos = (LeftFootTransform.position+RightFootTransform.position) * 0.5f;

            transform.parent = ObjectInstance.rootContainer;
            RepresentationGameObject.transform.parent = null;
            transform.position = pos - Vector3.up * 2;

            // Clears the position history so smoothing does not interpolate from the held
            // position.
            OnPositionSetted();

            OutcastBridge.SetCameraConfig(1);
        }

        // Set last; preventSaving in SetMecanimFeedback reads it.
        IsGrabbed = grabbed;
    }

    private void OnSitedOnTwonHa(bool sited)
    {
        // A world change stores 0 rather than the current time as the transition start.
        mRideSnapTransitionStartTime = OutcastBridge.Instance.IsChangingWorld ? 0.0f: Time.time;
        mRideSnapTransitionOut = !sited;
        
        if (sited) 
        {
            // Stirrups and pommel become IK targets with weight 0, so assigning targets alone does
            // not yet move the limbs.
            LinkedFullBodyBipedIk.solver.leftFootEffector.target = RidedTwonHa.LeftStirrupTransform;
            LinkedFullBodyBipedIk.solver.rightFootEffector.target = RidedTwonHa.RightStirrupTransform;
            LinkedFullBodyBipedIk.solver.leftHandEffector.target = RidedTwonHa.PommelTransform;

            LinkedFullBodyBipedIk.solver.leftFootEffector.positionWeight = 0;
            LinkedFullBodyBipedIk.solver.rightFootEffector.positionWeight = 0;
            LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = 0;

        }
    }
}
