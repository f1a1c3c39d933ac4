using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Actor : MonoBehaviour
{
    /// <summary>
    /// Per-frame sync of animator, colliders, IK weights and velocity; hero and other humans take
    /// separate branches, and the state timeout and velocity run for every actor type.
    /// </summary>
    private void UpdateActions()
    {
        if (UseMecanim)
        {
            if (Type == OutcastBridge.ActorTypes.Hero)
            {

                LinkedAnimator.SetFloat(NormalizedSpeedId, NormalizedSpeed);
                LinkedAnimator.SetBool(SwimingId, PluginState.swiming);

                // exhaustion
                if (Exhaustion >= 1)
                {
                    Exhausted = true;
                }
                // Exhaustion neither decays nor clears while paused.
                if (!OutcastBridge.paused)
                {
                    Exhaustion -= Time.deltaTime * 0.1f;
                    if (Exhaustion < 0)
                    {
                        Exhaustion = 0;
                    }
                    if (Exhaustion < 0.66f)
                    {
                        Exhausted = false;
                    }
                }

                Vector3 xzForward = transform.forward;
                // y is zeroed before Normalize so the dot compares yaw only; a vector pointing
                // straight up normalizes to zero and gives a dot of 0.
                xzForward.y = 0;
                xzForward.Normalize();

                Vector3 xzCameraForward = Cameraman.Instance.Camera.transform.forward;
                xzCameraForward.y = 0;
                xzCameraForward.Normalize();

                // Positive if the cutter is looking the same diretion as the camera
                AllignementXZToCamera = Vector3.Dot(xzForward, xzCameraForward);

                // CRUOCH
                if (CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch && CurrentPluginPrimaryAction == OutcastBridge.HumanActions.Crouch)
                {
                    if (CrouchActionEndRequest)
                    {
                        // stop crouch requested. Nothing to do anymore. Wait for plugin to transmit stop confirmation
                    }
                    else
                    {
                        bool crouchPressed = (InputControler.Instance.GetButton(InputControler.ButtonId.Crouch)
                                              || InputControler.Instance.DoubleClickCrouch); // don't use GetButtonDown() because if we press attack then crouch next frame at the same time, the buton down assignement will be hide by the attack event

                        // the stick has to be released to be pressed again to stop the crouch
                        if (!crouchPressed)
                        {
                            mCrouchEndAuthorized = true;
                        }

                        if (mCrouchEndAuthorized && crouchPressed)
                        {
                            StopCrouching();
                        }
                        else
                        {
                            // stop crouching while aiming if character is running
                            // start crouching if the character stopped running
                            if (NormalizedSpeed < MaximumNormalizedSpeedWhileAiming)
                            {
                                // detect change from aiming to crouch
                                if (!AimWhileCrouching && IsEffectivelyAiming)
                                {
                                    LinkedAnimator.SetTrigger(CrouchEndId);
                                    AimWhileCrouchingStartingPosition = transform.position;
                                }

                                // detect change from walk to crouch
                                if (AimWhileCrouching && !IsEffectivelyAiming)
                                {
                                    LinkedAnimator.SetTrigger(CrouchId);
                                }
                            }
                            // the crouch while running will leave if the cutter travel a certain distance
                            else
                            {
                                if (IsEffectivelyAiming)
                                {
                                    // The distance is measured from where the crouch, or the
                                    // switch to aiming, began.
                                    if ((transform.position - AimWhileCrouchingStartingPosition).sqrMagnitude > 2.25f) // 2.25f => 1.5 meter
                                    {
                                        StopCrouching();
                                    }
                                }
                            }
                            // Kept for next frame's edge detection of aim on and off.
                            AimWhileCrouching = IsEffectivelyAiming;
                        }
                    }
                }
                else
                {
                    IsFullyCrouching = false;

                    // Crouching fades to 0 over about 0.15 s rather than snapping.
                    LinkedAnimator.SetFloat(CrouchingId, 0, 0.15f, Time.deltaTime);

                    // To handle the crouch then press jump scenario with the cutter.
                    if (CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch)
                    {
                        EndCurrentUnityPrimaryAction();
                    }
                }


                // Scale Foot collider with knees
                Vector3 scale = FootCollider.transform.localScale;
                // Scale moves 1 unit per second toward the target; z copies x so the collider
                // stays round in plan.
                scale.x = Mathf.MoveTowards(scale.x, ColliderScaleTarget, Time.deltaTime);
                scale.z = scale.x;
                FootCollider.transform.localScale = scale;

                // ground under the character
                GroundRaycastHited = Physics.Raycast(transform.position + Vector3.up, Vector3.down, out GroundRaycastHit, float.MaxValue, GroundLayerMask);

                // in water?
                WaterAltitude = OutcastBridge.GetWaterAltitude(transform.position);
                // InWater only once the actor origin is more than 1 m under the water surface.
                LinkedAnimator.SetBool(InWaterId, transform.position.y - WaterAltitude < -1);
            }
            else if (IsHuman)
            {
                // Soldiers and commanders use the configurable distance; other humans use 30 m.
                float maximumHUDDistance = (Type == OutcastBridge.ActorTypes.Soldier || Type == OutcastBridge.ActorTypes.Commander) ? MaximumSoldierHUDDistanceFromCamera : 30;

                // update physics capsule collider
                if (mMainCollider)
                {
                    // Dead actors lose the main collider altogether.
                    if (IsDead)
                    {
                        mMainCollider.enabled = false;
                    }
                    else if (Head == null)
                    {
                        // Without a head bone the capsule takes a height of 1 centred 1.2 above
                        // the origin.
                        mMainCollider.center = Vector3.up * 1.2f;
                        mMainCollider.height = 1f;
                    }
                    else
                    {
                        if (IsVisible)
                        {
                            // Squared distances avoid a square root; 30 m compares against 900.
                            if ((Cameraman.Instance.Camera.transform.position - transform.position).sqrMagnitude < maximumHUDDistance * maximumHUDDistance)
                            {
                                // Height snaps to buckets: 0.5 when low or when the head is within
                                // 0.3 of both feet, 1 below 1.2, 1.3 for soldiers below 1.4, else
                                // 2.
                                float heightTraget = Head.position.y - transform.position.y + 0.2f;
                                if (heightTraget < 0.8f || (LeftFootTransform && RightFootTransform && Head.position.y - LeftFootTransform.position.y < 0.3f && Head.position.y - RightFootTransform.position.y < 0.3f))
                                {
                                    heightTraget = 0.5f;
                                }
                                else if (heightTraget < 1.2f)
                                {
                                    heightTraget = 1f;
                                }
                                else
                                {
                                    if (Type == OutcastBridge.ActorTypes.Soldier && heightTraget < 1.4f)
                                    {
                                        heightTraget = 1.3f;
                                    }
                                    else
                                    {
                                        heightTraget = 2f;
                                    }
                                }

                                // The capsule is only rewritten when the bucket changes, and
                                // centred at half height so its bottom stays at the actor origin.
                                if (mMainCollider.height != heightTraget)
                                {
                                    mMainCollider.height = heightTraget;
                                    mMainCollider.center = Vector3.up * heightTraget * 0.5f;
                                }
                            }
                        }
                    }
                }

                // Update anim controler
                LinkedAnimator.SetFloat(FightingId, PluginState.isFighting && !IsInCinematic ? 1f : 0f, 1f, Time.deltaTime);

                HandlePointingOut();

                // turn off IK when dead
                if (LinkedGrounderFBBIK != null && LinkedFullBodyBipedIk != null)
                {
                    // The grounder runs in low CPU mode only during cinematics, and never when
                    // dead, a hologram, or interpenetrating ground by -0.1 or less.
                    LinkedGrounderFBBIK.enabled = (!DynamicLowCpuMode || IsInCinematic) && !IsDead && !IsHologram && GroundInterpenetrationFromPlugin > -0.1f;
                    if (IsDead || IsHologram)
                    {
                        LinkedFullBodyBipedIk.enabled = false;
                    }
                }
            }


            // Make sure not to keep too long a state active whithout activity
            if (!OutcastBridge.paused && ActiveStates != null)
            {
                // A state counts as inactive only after more than 3 frames and more than 3 fixed
                // frames without activity, so neither counter alone drops it.
                List<StateBase> InactiveStates = null;

                foreach (StateBase activeState in ActiveStates)
                {
                    if ((OutcastBridge.frameCounter - activeState.LastActivityFrameNumber) > 3 && (OutcastBridge.fixedFrameCounter - activeState.LastActivityFixedFrameNumber) > 3) // pause frames don't take into account the unity frame that have run the pause
                    {
                        if (InactiveStates == null)
                        {
                            InactiveStates = new List<StateBase>();
                        }

                        InactiveStates.Add(activeState);
                    }
                }
                if (InactiveStates != null)
                {
                    // Exits run in a second pass so no exit is called while ActiveStates is being
                    // enumerated.
                    foreach (StateBase inactiveState in InactiveStates)
                    {
                        inactiveState.OnStateOrStateMachineExit();
                    }
                }
            }

            // Grounder
            if (LinkedGrounderFBBIK && Type == OutcastBridge.ActorTypes.Hero)
            {
                // The reset is retried every frame until the solver has a pelvis; the grounder is
                // then left disabled here and updated by hand in LateUpdate.
                if (mResetGrounderRequest)
                {
                    // the reset of grounder can fail if the avatar is not ready, so we try again at each frame till solver is initialized
                    if (LinkedGrounderFBBIK.solver.pelvis != null)
                    {
                        // Reset grounder feet IK
                        LinkedGrounderFBBIK.ResetPosition();
                        LinkedGrounderFBBIK.enabled = false;
                        mResetGrounderRequest = false;
                    }
                }

                // Weight control
                bool grounderEnabled = (EnableGrounderBecauseMovingOnGround && !IsEffectivelyAiming) || IsInCinematic;
                // Weight ramps at GrounderEnablingSpeed per second and is clamped to the 0 to 1
                // range in both directions.
                if (grounderEnabled && LinkedGrounderFBBIK.weight < 1)
                {
                    LinkedGrounderFBBIK.weight += GrounderEnablingSpeed * Time.deltaTime;
                    if (LinkedGrounderFBBIK.weight > 1)
                    {
                        LinkedGrounderFBBIK.weight = 1;
                    }

                }
                if (!grounderEnabled && LinkedGrounderFBBIK.weight > 0)
                {
                    LinkedGrounderFBBIK.weight -= GrounderEnablingSpeed * Time.deltaTime;
                    if (LinkedGrounderFBBIK.weight <= 0)
                    {
                        LinkedGrounderFBBIK.weight = 0;
                    }
                }

                // MaxStep
                float targetMaxStep = NormalizedSpeed > 0.2f ? 0 : 0.3f;
                // increasing has to be immediate if the character goes in a very steep hole.  It should be smoothed for raise to avoid discomfort.
                LinkedGrounderFBBIK.solver.maxDownStep = Mathf.MoveTowards(LinkedGrounderFBBIK.solver.maxDownStep, targetMaxStep, (targetMaxStep < LinkedGrounderFBBIK.solver.maxDownStep ? 2f : 0.5f) * Time.deltaTime);
            }
        }

        // twonha
        if (Type == OutcastBridge.ActorTypes.FirstAnimal)
        {
            if (TransformForGroundInterpenetrations != null)
            {
                // The twonha can enter in interaction with an unseen wall when collision with world limit is done.
                // insure the twonha is not to high when a collision occurs.
                float speedMultiplier;
                if (CurrentStateTwonHaControledMove != null && CurrentStateTwonHaControledMove.AtWorldLimit)
                {
                    speedMultiplier = 0.1f;
                }
                else
                {
                    speedMultiplier = 1 ;
                }
                HandleGroundInterpenetration(speedMultiplier);
            }
        }

        // Velocity
        if (LinkedRigidbody == null || LinkedRigidbody.isKinematic || IsInCinematic)
        {
            // workaround to calculate velocity manually
            if (OutcastBridge.deltaTime != 0)
            {
                Velocity = (transform.position - mPreviousPosition) / OutcastBridge.deltaTime;

                // when switch between kinematic and non kinematic state, the velocity can be wrong
                if (Velocity.sqrMagnitude > 20 * 20)
                {
                    Velocity = Vector3.zero;
                }
            }
            else
            {
                Velocity = Vector3.zero;
            }

        }
        else
        {
            Velocity = LinkedRigidbody.velocity;
        }
        // Stored every frame, even with a rigidbody, so switching to the manual path starts from a
        // fresh position.
        mPreviousPosition = transform.position;

    }

    /// <summary>
    /// Moves the interpenetration child at 2 units per second toward the ground offset; climbing, a
    /// ground over 4 away, a Platform tag or a ground prop all aim it back at 0.
    /// </summary>
    public void HandleGroundInterpenetration(float speedMultiplier = 1)
    {
        if (Type == OutcastBridge.ActorTypes.Gorgor)
        {
            // gorgor has no colider. and animals are translated by their own animation graph
            return;
        }

        float groundInterpenetration;
        if (CurrentStateClimbLedge != null || (CurrentStateGroundChecker != null && (CurrentStateGroundChecker.GroundDistance > 4 || (CurrentStateGroundChecker.GroundGameObject != null && CurrentStateGroundChecker.GroundGameObject.tag == "Platform"))))
        {
            // climbing ledges and falling disable compenssation of ground interpenetration
            groundInterpenetration = 0;
        }
        else if (CurrentGroundProp != null)
        {
            // on platform, the ground attributes are no more computed, because shadow follow the platform. Should be improved to cooperate fine with climableLedge transitions on newMan platform
            groundInterpenetration = 0;
        }
        else if (Type == OutcastBridge.ActorTypes.FirstAnimal)
        {
            groundInterpenetration = GetGroundInterpenetration();
        }
        else
        {
            groundInterpenetration = GroundInterpenetrationFromPlugin;
        }

        // Soldier, ert and ofom are translated over ground interpenetration by their anim.
        TransformForGroundInterpenetrations.localPosition = Vector3.MoveTowards(TransformForGroundInterpenetrations.localPosition, new Vector3(0, groundInterpenetration, 0), Time.deltaTime * 2f);
    }


    /// <summary>
    /// Returns -1.3 at the world limit and -0.48 otherwise when the ground attribute test matches,
    /// else 0.
    /// </summary>
    public float GetGroundInterpenetration()
    {
        // when twonha is on a place where ground is twonha, generally inside terrain, twonha is translated over the ground by this method.
        if (((int)OutcastBridge.GetGroundAttributes(transform.position) >> 4) == 2)
        {
            if ((CurrentStateTwonHaControledMove != null && CurrentStateTwonHaControledMove.AtWorldLimit))
            {
                // add a translation to give a new locomotion mode where the twonha can go on cliff
                return -1.3f;
            }
            else
            {
                return -0.48f;
            }

        }

        return 0;
    }


    /// <summary>
    /// Slow enough: end the crouch by animation and wait for the plugin to confirm; faster: cancel
    /// it on the plugin side straight away.
    /// </summary>
    void StopCrouching()
    {
        // while aiming (or in a run) during a crouch, the aim have to be stopped during the change of crouch state
        if (NormalizedSpeed < MaximumNormalizedSpeedToStopCrouchWithAnimation) // to avoid any surprise while running in crouch mode, and then stubrdly stop it and then be surprised cos aiming animation is playing.
        {
            // transit to idle
            LinkedAnimator.SetTrigger(CrouchEndId);
            // Set the 'already triggered' flag to the CrouchEndId value instead of the CrouchId one. The goal is to force this action to be used next time CUT_CrouchPrepare
            // OR CUT_WeaponOut actions are called
            mLastPrimaryActionTriggerId = CrouchEndId;
            // While set, UpdateActions stops reading crouch input until the plugin reports the
            // crouch ended.
            CrouchActionEndRequest = true;
        }
        else
        {
            // Stop crouching: it is cancelled on plugin side and this cancellation is transmitted back to unity, so unity will restore animation.
            // the 'EndCurrentAction' of HumanActions.Crouch is not immediately used to change animation because without this, we could miss some frame where the trigger to end crouch while running should be used
            EndCurrentPluginAction(OutcastBridge.HumanActions.Crouch);
        }
    }

    /// <summary>
    /// Ignored until the animator is initialized. ActionDescriptors is indexed by the action value,
    /// so it needs an entry for every action sent.
    /// </summary>
    public void StartAction(ref OutcastBridge.cmdActorStartAction descriptor)
    {
        if (LinkedAnimator != null && LinkedAnimator.isInitialized)
        {
            if (Type == OutcastBridge.ActorTypes.Hero)
            {
                // For the cutter 'StartAction', we should run logic ONLY depending on descriptor.action values

                // Retrieve action data associated with this action
                ActionDescriptor actionDescriptor = ActionDescriptors[(int)descriptor.action];

                // Check if this action implies cut scene for this gauge
                if ((actionDescriptor.Flags & ActionFlags.FrontInteraction) != 0)
                {
                    // Setup specific front interaction data
                    SetupFrontInteraction(ref descriptor);
                }

                // Manage animation parameters and internal flags
                if (actionDescriptor.Type != ActionTypes.EndCurrentAction)
                {

                    if (!IsCutterActionAuthorized(ref descriptor))
                    {
                        // A refused action is ended on the plugin side, which also clears the
                        // Unity primary action.
                        EndCurrentPluginAction();
                    }
                    else
                    {
                        // Animator trigger stuffs
                        if (actionDescriptor.TriggerId != 0)
                        {
                            // Check if the given action is already the primary action with mechanim trigger param set
                            if (actionDescriptor.TriggerId != mLastPrimaryActionTriggerId ||
                                actionDescriptor.Type == ActionTypes.PrimaryPluginSecondaryUnity ||
                                actionDescriptor.Type == ActionTypes.Secondary)
                            {
                                if (descriptor.action != OutcastBridge.HumanActions.Move || LastNonStopPluginPrimaryActionStarted == null || (LastNonStopPluginPrimaryActionStarted.Flags & ActionFlags.DisableMoveTriggerAfterThisAction) == 0) // The last condition is an hack to support two_fingers_fire_control_mode correctly
                                {
                                    LinkedAnimator.SetTrigger(actionDescriptor.TriggerId);

                                    // Triggers are reset later in LateUpdate
                                    TriggerToReset triggerToReset = new TriggerToReset();
                                    triggerToReset.TriggerId = actionDescriptor.TriggerId;
                                    triggerToReset.TriggeringTime = Time.time;
                                    triggerToReset.ActionUsingIt = descriptor.action;
                                    mAnimatorTriggersToReset.Add(triggerToReset);
                                }

                                if (actionDescriptor.Type == ActionTypes.PrimaryPluginPrimaryUnity)
                                {
                                    // Only actions primary on both sides record the trigger for
                                    // this duplicate check.
                                    mLastPrimaryActionTriggerId = actionDescriptor.TriggerId;
                                }
                            }
                        }

                        // Saved for every non-ending action, so after a secondary one Previous
                        // equals Current.
                        PreviousPluginPrimaryAction = CurrentPluginPrimaryAction;

                        // Manage current actions
                        if (actionDescriptor.Type == ActionTypes.PrimaryPluginPrimaryUnity)
                        {
                            CurrentUnityPrimaryAction = descriptor.action;
                            CurrentPluginPrimaryAction = descriptor.action;
                        }
                        else if (actionDescriptor.Type == ActionTypes.PrimaryPluginSecondaryUnity)
                        {
                            CurrentPluginPrimaryAction = descriptor.action;
                        }

                        // Manage last plugin primary action
                        if (actionDescriptor.Type == ActionTypes.PrimaryPluginPrimaryUnity || actionDescriptor.Type == ActionTypes.PrimaryPluginSecondaryUnity)
                        {
                            if (descriptor.action != OutcastBridge.HumanActions.Stop) // stop is used by the shoot action
                            {
                                LastNonStopPluginPrimaryActionStarted = actionDescriptor;
                            }
                        }

                        // Trigger action on Unity side
                        OnCutterActionStarted(ref descriptor);
                    }
                }
            }
            else
            {
                PreviousPluginPrimaryAction = CurrentPluginPrimaryAction;

                // Enemies always send 0 on Unity side, level seems to indicate priority. 0 highest priority
                if (descriptor.level == OutcastBridge.ActionPriority.High)
                {
                    CurrentPluginPrimaryAction = descriptor.action;
                }
            }
        }
    }

    // return true to prevent cutter to do a bad crouch say bad here because human don't want it.
    bool IsCutterActionAuthorized(ref OutcastBridge.cmdActorStartAction descriptor)
    {
        OutcastBridge.HumanActions action = descriptor.action;

        switch (action)
        {
            case OutcastBridge.HumanActions.Crouch:
                {
                    bool AuthorizeCrouch = false;

                    // When running, we need to decelerate into a reduce set of move state, and with 'RotationControlledByAI' value disabled (this is gonna decelerate before plugin really detect a change of state).
                    if (CurrentStateMoveOnGround != null && (NormalizedSpeed < MaximumNormalizedSpeedToStartCrouch || CurrentStateMoveOnGround.MoveInputIsNeutralAndQuiet) && CurrentStateTurn180 == null && CurrentStateJump == null)
                    {
                        AuthorizeCrouch = true;
                    }

                    return AuthorizeCrouch;
                }
            default:
                {
                    return true;
                }
        }
    }

    void OnCutterActionStarted(ref OutcastBridge.cmdActorStartAction descriptor)
    {
        switch (descriptor.action)
        {
            case OutcastBridge.HumanActions.ReloadWeapon:
                {
                    // don't force aiming while reloading
                    if (CurrentUnityPrimaryAction != OutcastBridge.HumanActions.Crouch)
                    {
                        ForceAimingFrameDecounter = int.MaxValue;
                    }
                }
                break;

            case OutcastBridge.HumanActions.Crouch:
                {
                    // Reinit request to transit to idle before crouch and store 'Aim' state
                    mCrouchEndAuthorized = false;
                    AimWhileCrouching = IsEffectivelyAiming;
                    AimWhileCrouchingStartingPosition = transform.position;
                    CrouchActionEndRequest = false;
                }
                break;

            case OutcastBridge.HumanActions.Punch:
                {
                    // A gap over 3 s restarts the combo; otherwise the index cycles 0 to 5.
                    if (Time.time - LastPunchTime > 3)
                    {
                        PunchIndex = 0;
                    }
                    else
                    {
                        PunchIndex++;
                        if (PunchIndex == 6)
                        {
                            PunchIndex = 0;
                        }
                    }

                    StatePunch.AquireTarget(this);
                    // near punch
                    if (StatePunch.TargetedActor)
                    {
                        // A target more than 1 m away (squared above 1) shifts the animator index
                        // to 6 to 11.
                        if ((StatePunch.TargetedActor.transform.position - transform.position).sqrMagnitude > 1)
                        {
                            LinkedAnimator.SetInteger(PunchIndexId, PunchIndex + 6); // 6 = 3 for hand grasp - 3 for body grab
                        }
                        else
                        {
                            LinkedAnimator.SetInteger(PunchIndexId, PunchIndex);
                        }
                    }
                    else
                    {
                        LinkedAnimator.SetInteger(PunchIndexId, PunchIndex);
                    }
                    LastPunchTime = Time.time;

                }
                break;

            case OutcastBridge.HumanActions.Ride:
                {
                    LinkedAnimator.SetBool(RideId, true);
                    {
                        RidedTwonHa.LinkedAnimator.SetBool(RidedId, true);
                        RidedTwonHa.LinkedAnimator.SetTrigger(RideInId);
                        SetupRide(true);
                    }
                }
                break;

            case OutcastBridge.HumanActions.RideOut:
                {
                    LinkedAnimator.SetBool(RideId, false); // attention si pas de triggeer dans le RideIn

                    RidedTwonHa.LinkedAnimator.SetBool(RidedId, false);

                    LinkedAnimator.applyRootMotion = true;
                }
                break;

            case OutcastBridge.HumanActions.RideEject:
                {
                    // no more used
                    Debug.Log("*** EJECT");
                }
                break;


            case OutcastBridge.HumanActions.Grabbed:
                {
                    // the snap of hands happen when some action are processed.
                    SetUpGrabbed(true);
                }
                break;

            case OutcastBridge.HumanActions.Released:
                {
                    // Gorgor is released.
                    SetUpGrabbed(false);
                }
                break;

            case OutcastBridge.HumanActions.Eated:
                {
                    //Character is in Gorgor belly 

                    // Disengage from parent
                    transform.parent = ObjectInstance.rootContainer;

                    // Disengage animator
                    RepresentationGameObject.transform.parent = null;
                }
                break;
            case OutcastBridge.HumanActions.PlayAnim:
                {
                    switch (PlayedAnim)
                    {
                        case HumanAnimID.HAND_IN_POCKET:
                            LinkedAnimator.SetTrigger("LeftPropFromToBackPack");
                            break;
                        case HumanAnimID.GIVE_IN:
                            LinkedAnimator.SetTrigger("AnimGiveIn");
                            break;
                        case HumanAnimID.GIVE_OUT:
                            LinkedAnimator.SetTrigger("AnimGiveOut");
                            break;
                    }
                }
                break;
        }

        // specidic code for "The Hunter"
        if (CurrentGun != null && CurrentGun.ObjectType == OutcastBridge.ObjectTypes.DartGun && descriptor.action == OutcastBridge.HumanActions.BeSniper && PluginState.aiming) // On pourrait aussi activer le snipe mode si gun est le tranquilizer
        {
            ((DartGun)CurrentGun).CutterSniping = true;
        }

    }

    public void EndCurrentPluginAction(OutcastBridge.HumanActions action, bool secondary = false)
    {
        // With secondary set the action is ended whatever the current primary action is.
        if (CurrentPluginPrimaryAction == action || secondary)
        {
            EndCurrentPluginAction(secondary);
        }
    }

    public void EndCurrentPluginAction(bool secondary = false)
    {
        // Deferred to the plugin callbacks; pOActor is checked when the callback runs, not when it
        // is queued.
        OutcastBridge.Instance.PluginCallbacks += delegate ()
        {
            if (pOActor != IntPtr.Zero)
            {
                OutcastBridge.EndCurrentAction(pOActor, secondary);
            }
        };

        // The Unity primary action is cleared at once only for primary actions.
        if (!secondary)
        {
            EndCurrentUnityPrimaryAction();
        }

    }

    void EndCurrentUnityPrimaryAction()
    {
        CurrentUnityPrimaryAction = OutcastBridge.HumanActions.Undefined;
        // Clearing the last trigger lets the next primary action resend its trigger even if it is
        // the same one.
        mLastPrimaryActionTriggerId = 0;
    }

    public void SetCurrentActionStepOnPluginSide(bool secondary, int step)
    {
        OutcastBridge.Instance.PluginCallbacks += delegate ()
        {
            if (pOActor != IntPtr.Zero)
            {
                OutcastBridge.SetCurrentActionStep(pOActor, secondary, step);
            }
        };
    }

    public void SetMecanimAndPluginFlags(bool mechanimEnabled, bool drivenByPlugin)
    {
        if (mApplicationQuiting)
        {
            Debug.Log("Skiped SetMecanimAndPluginFlags because application is quiting");
            return;
        }

        // Bit 0 carries mechanimEnabled and bit 2 drivenByPlugin; both true gives 5.
        OutcastBridge.SetMecanimFlags(pOActor, Convert.ToInt32(mechanimEnabled) + Convert.ToInt32(drivenByPlugin) * 4);
        DrivenByPlugin = drivenByPlugin;
    }


    public void UpdateActionsFromPlugin()
    {
        // Eye shield
        if (Type == OutcastBridge.ActorTypes.Hero && !OutcastBridge.paused)
        {
            float eyeShieldTargetRotation = (((PluginState.flags & OutcastBridge.cmdActorUpdate.ActorUpdateFlags.eyeShieldClosed) != 0) && !DebugSettings.Instance.RemoveCutterHelmet) ? ClosedEyeShieldRotation : OpenEyeShieldRotation;
            // The eye shield turns at 400 degrees per second toward its target.
            mCurrentEyeShieldRotation = Mathf.MoveTowards(mCurrentEyeShieldRotation, eyeShieldTargetRotation, 400f * Time.deltaTime);
            EyeShieldTransform.localEulerAngles = new Vector3(mCurrentEyeShieldRotation, 0, 0);

            PluginState.flags |= OutcastBridge.cmdActorUpdate.ActorUpdateFlags.aiming;
        }
    }

    void OnPostIKUpdate()
    {
        if (mApplicationQuiting)
        {
            Debug.Log("Skiped OnPostIKUpdate and SetMecanimFeedback because application is quiting");
            return;
        }

        // Props are updated first, then the aim state, then feedback goes to the plugin, all after
        // IK has posed the body.
        PostIkUpdateProps();

        if (CurrentStateAim != null)
        {
            CurrentStateAim.OnPostIKUpdate();
        }

        SetMecanimFeedback(false);
    }

    void HandleRotationDrivenByCamera()
    {
        StateMoveOnGround.RotateModes rotateMode = StateMoveOnGround.RotateModes.None;
        // During a world file operation that is not a game load, the actor yaw snaps to the camera
        // and no smoothing runs.
        if (Cameraman.Instance && OutcastBridge.Instance.WorldFileOperationInProgress && !OutcastBridge.Instance.IsLoadingGame && !IsInCinematic)
        {
            transform.eulerAngles = new Vector3(0, Cameraman.Instance.transform.eulerAngles.y, 0);
            return;
        }

        if (CurrentStateMoveOnGround)
        {
            rotateMode = CurrentStateMoveOnGround.RotateMode;
        }


        // && binds tighter than ||, so scope mode or aiming on the ridden twonha rotates even in
        // dialog, while paused or just after a pause.
        if (!IsInDialog && !OutcastBridge.paused && OutcastBridge.Instance.FrameNumberSinceLastPause > 2 && (rotateMode == StateMoveOnGround.RotateModes.DrivenByCamera || rotateMode == StateMoveOnGround.RotateModes.ToRequestedYAngle) ||
                (Cameraman.Instance.IsInScopeMode ||
                (Cutter.IsEffectivelyAiming && Cutter.RidedTwonHa != null && Cutter.RidedTwonHa.gameObject == gameObject)) // WARNING: this condition is for the cutter only
                )
        {
            float cutterAngle = transform.eulerAngles.y;
            float targetAngle;

            // Retreive target angle
            if (rotateMode == StateMoveOnGround.RotateModes.ToRequestedYAngle)
            {
                targetAngle = CurrentStateMoveOnGround.RequestedRotationYAngle;
            }
            else
            {
                targetAngle = Cameraman.Instance.transform.eulerAngles.y;
            }

            float angleToGo = Mathf.Abs(Mathf.DeltaAngle(cutterAngle, targetAngle));

            // In close-up within 2 degrees the yaw is set exactly, with no smoothing.
            if (rotateMode == StateMoveOnGround.RotateModes.DrivenByCamera && Cameraman.Instance.IsInCloseUp && angleToGo < 2f)
            {
                // disable smoothing when in closeup to be more precise in this rotation mode
                cutterAngle = targetAngle;
            }

            else
            {
                // Attenue smooth factor depending of angle to go
                float rotationYSmoothFactorAdapted;
                if (angleToGo < 45f)
                {
                    // Smoothing time shrinks linearly under 45 degrees; at 22.5 degrees it is half
                    // of RotateYFilterTime.
                    rotationYSmoothFactorAdapted = RotateYFilterTime * angleToGo / 45f;
                }
                else
                {
                    rotationYSmoothFactorAdapted = RotateYFilterTime;
                }

                // Smooth the characteur rotation from his current angle to target angle
                cutterAngle = Mathf.SmoothDampAngle(cutterAngle, targetAngle, ref mRotationYFiterVelocity, rotationYSmoothFactorAdapted);

                // stop rotation by camera when aiming as the rotation is not needed in closeup
                if (CurrentStateMoveOnGround && rotateMode == StateMoveOnGround.RotateModes.ToRequestedYAngle && Mathf.Abs(Mathf.DeltaAngle(cutterAngle, targetAngle)) < 2f)
                {
                    CurrentStateMoveOnGround.RotateMode = StateMoveOnGround.RotateModes.None;
                }
            }

            // Obviously apply rotation to root
            transform.eulerAngles = new Vector3(0, cutterAngle, 0);

            // HACK: See OFND-933
            if (RepresentationGameObject)
            {
                RepresentationGameObject.transform.rotation = transform.rotation;
            }

        }
    }

    void LateUpdate ()
    {
        // Mecanim activated ?
        if (UseMecanim)
        {
            // handle punch node. update right forearm for punch in progress
            if (CurrentStatePunch != null)
            {
                CurrentStatePunch.LateUpdate();
            }

            // if cutter is not fighting, rotate gently to camera direction (à vérifier: le crouch pendant un saut en l'air tient la rotation ?)
            if (Type == OutcastBridge.ActorTypes.Hero || IsRided)
            {
                HandleRotationDrivenByCamera();
            }

            if (Type == OutcastBridge.ActorTypes.Hero)
            {
                // As specified in celebration of Aim.fbx, follow shoulder anim
                float shoulderGrowingScale = (1 + 0.15f * AimIkWeight);
                RightShoulderTransform.localScale = new Vector3(shoulderGrowingScale, shoulderGrowingScale, shoulderGrowingScale);
            }
            // Other soldier are forced to keep their gun in hand while aiming
            else if (IsHuman && CurrentGun != null)
            {
                PropHandles propHandles = CurrentGun.Handles;
                if (propHandles && propHandles.WeaponHandWhenAiming != null)
                {
                    RightHandTransform.localRotation = Quaternion.Slerp(propHandles.WeaponHandWhenNotAiming.localRotation, propHandles.WeaponHandWhenAiming.localRotation, AimIkWeight);
                }
            }

            // NewMan: handle hands.
            if (CurrentStateAim)
            {
                CurrentStateAim.PostCharacterRotationUpdate();
            }

            // LookAt and IK management only if frame update really happenned
            if (mFixedUpdateHappened || LinkedAnimator.updateMode == AnimatorUpdateMode.Normal)
            {
                if (MasterIKWeight > 0)
                {
                    // LookAt and IK management placed here to improve performance: no need to call IK compliation on CPU when master weight is null

                    // LookAt
                    HandleLookAt();

                    // Handle IK configuration
                    if (Type == OutcastBridge.ActorTypes.FirstAnimal)
                    {
                        if (IsRided || IsInCinematic)
                        {
                            // Enable grounder
                            LinkedGrounderIK.enabled = true;
                            // Solvers are updated here by hand and their components left disabled,
                            // so each solves once at this point rather than on its own.
                            LinkedGrounderIK.Update();

                            // disable limb grounder knee IK
                            LeftLimbIK.solver.Update();
                            LeftLimbIK.enabled = false;
                            RightLimbIK.solver.Update();
                            RightLimbIK.enabled = false;

                            // Update priority. NewMan: PostRidedTwonHaIK IK
                            Cutter.OnPostRidedTwonHaIK();
                        }
                    }

                    // Force grounder old as off. it should be switched to GrounderFBBIK in the future.
                    if (LinkedGrounderIK != null)
                    {
                        LinkedGrounderIK.enabled = false;
                    }

                    // Gamplay driven grounder does not apply on Gorgor. this condition could be managed C++ side
                    if (ManagedIK)
                    {
                        // Force grounding of characters with unmodified feet. Characters with unmodified feet walk on spline with side contact on terrain and see surface discontinuity
                        if (LinkedGrounderFBBIK != null)
                        {
                            LinkedGrounderFBBIK.enabled = !IsRiding && !IsGrabbed && !PrimaryAnimContext.isPlaying && !PluginState.disableMoves && !PluginState.isSnapingDisabled;
                            LinkedGrounderFBBIK.Update();
                        }
                        if (LinkedFullBodyBipedIk)
                        {
                            LinkedFullBodyBipedIk.solver.Update();
                            LinkedFullBodyBipedIk.enabled = false;
                        }

                        if (LinkedGrounderFBBIK != null)
                        {
                            LinkedGrounderFBBIK.enabled = false;
                        }

                    }

                    // Aiming
                    if (LinkedAimIk && !LinkedAimIk.solver.target == false && AimIkWeight * MasterIKWeight >
                    0)
                    { LinkedAimIk.solver.IKPositionWeight = AimIkWeight * MasterIKWeight * (1f -
                    Cameraman.Instance.BlurFlashWeight);
                        if (Type == OutcastBridge.ActorTypes.Hero)
                        {
                            // While being grabbed, the shoulders has to remainn fixed to allow upper body animation of the grabber
                            if (IsGrabbed)
                            {
                                // the aim IK seems to be stopped just by setting its weight to 0. So the 'bend' will not work on the gorgor when snapped to cutter shoulder. We need to set the poleweight this way.
                                LinkedAimIk.solver.poleWeight = 0;
                            }
                            else
                            {
                                // Pole weight falls with the cube of 1 - HighAimingWeight; at 0.5
                                // it keeps an eighth.
                                LinkedAimIk.solver.poleWeight = AimIkWeight * MasterIKWeight * Mathf.Pow(1 - HighAimingWeight, 3);
                            }
                        }

                        // disable components when not in foccus
                        LinkedAimIk.GetIKSolver().Update();
                        LinkedAimIk.enabled = false; // IK: can perturbate deformation if let activated
                    }

                    // ouput. Lookat IK should be disable while aiming (become 0 when aiming is fully on) for Hero
                    if (LinkedLookAtIk && !LinkedLookAtIk.solver.target == false && !IsGrabbed &&
                    LookAtIkWeight * MasterIKWeight > 0)
                    {
                        LinkedLookAtIk.solver.IKPositionWeight = LookAtIkWeight * MasterIKWeight;

                        // Body
                        if (LinkedAimIk)
                        {
                            // Body weight returns at 1 per second toward its initial value minus
                            // what the animation uses, then shrinks as the aim IK takes over.
                            float normalLookAtBodyWeight = Mathf.MoveTowards(LinkedLookAtIk.solver.bodyWeight, mInitialLookAtBodyWeight * (1f - BodyUsedByAnim), (Time.deltaTime * 1)); // use a smooth _initial value to make soldiers adapt faster after having stop anim
                            LinkedLookAtIk.solver.bodyWeight = normalLookAtBodyWeight * (1f - LinkedAimIk.solver.IKPositionWeight);
                        }

                        // Head
                        LinkedLookAtIk.solver.headWeight = Mathf.MoveTowards(LinkedLookAtIk.solver.headWeight, mInitialLookAtHeadWeight * (1f - HeadUsedByAnim), (Time.deltaTime * 1.2f));

                        // disable components when not in foccus
                        LinkedLookAtIk.GetIKSolver().Update();
                        LinkedLookAtIk.enabled = false;
                    }
                }
            }

            // update mecanim. done after IK to give to plugin 'actual' pose

            // Hero: update mecanim param for blending between walk and aim state machines
            if (Type == OutcastBridge.ActorTypes.Hero)
            {
                LinkedAnimator.SetFloat(CloseUpWeightId, Cameraman.Instance.FrameCoherentCloseUpWeight);
            }


            // Post IK update
            OnPostIKUpdate();


            // Reset triggers
            if (mAnimatorTriggersToReset != null)
            {
                List<TriggerToReset> triggersToRemove = null;
                foreach (TriggerToReset triggerToReset in mAnimatorTriggersToReset)
                {
                    ++triggerToReset.FrameCountSinceTriggering;
                    // A trigger is reset only when its action is no longer primary on either side,
                    // is not flagged KeepAllTriggers, and more than 5 frames and 0.2 s have
                    // passed.
                    if (triggerToReset.ActionUsingIt != CurrentUnityPrimaryAction &&
                        triggerToReset.ActionUsingIt != CurrentPluginPrimaryAction &&
                        (ActionDescriptors[(int)triggerToReset.ActionUsingIt].Flags & ActionFlags.KeepAllTriggers) == 0 &&
                        triggerToReset.FrameCountSinceTriggering > 5 &&
                        (Time.time - triggerToReset.TriggeringTime) > 0.2f)
                    {
                        LinkedAnimator.ResetTrigger(triggerToReset.TriggerId);

                        if (triggersToRemove == null)
                        {
                            triggersToRemove = new List<TriggerToReset>();
                        }
                        triggersToRemove.Add(triggerToReset);
                    } // else it will be done next frames
                }
                if (triggersToRemove != null)
                {
                    // Removed after the loop so mAnimatorTriggersToReset is not changed while
                    // enumerated.
                    foreach (TriggerToReset triggerToRemove in triggersToRemove)
                    {
                        mAnimatorTriggersToReset.Remove(triggerToRemove);
                    }
                }
            }

            // NewMan: RideMode
            if (RidedTwonHaRequest != null)
            {
                // The ride request is applied once here and then cleared.
                RidedTwonHa = RidedTwonHaRequest;
                RidedTwonHa.gameObject.SetActive(true);
                // force mecanim animation to snap on twonha (bypass XXtwonhaMoveweight)
                SetupRide(true);
                LinkedAnimator.SetBool(RideId, true);
                LinkedAnimator.SetTrigger(RideInId);
                RidedTwonHa.LinkedAnimator.SetBool(RidedId, true);
                RidedTwonHa.LinkedAnimator.SetTrigger(RideInId);
                OnSitedOnTwonHa(true);
                RidedTwonHaRequest = null;
            }
        } // endif (Plugin.UseMecanim) 

        // Cleared every frame so IK waits for the next fixed update.
        mFixedUpdateHappened = false;
    }

}
