/*
 * Receives commands from the native plugin bridge and turns them into animation, IK, audio, camera
 * and physics changes on this actor, alongside per-frame helpers that smooth IK targets. Plugin
 * callbacks such as Goto, UpdateSwiming, Say, Dead, ReactionToImpact and AddOrientationRequest
 * read descriptor structs and either set animator parameters, forward to the navigator or
 * cinematic state, or store values in fields. OnPostRidedTwonHaIK, HandleLookAt and
 * HandlePointingOut keep state in fields between frames and ease positions and weights with
 * MoveTowards, Slerp and SmoothDamp. Start/stop pairs for dialog, speech and cinematics must be
 * called in order, because each stop undoes or restores what its start changed.
 */
using Outcast;
using RootMotion.FinalIK;
using System;
using UnityEngine;
using HumanBodyBones = UnityEngine.HumanBodyBones;

public partial class Actor : MonoBehaviour
{
    /// <summary>
    /// Does nothing unless IsRiding. It sets the stirrups, pommel and rider from the mount's pose
    /// and blends the rider's foot and left-hand effector weights in by the snap transition factor.
    /// </summary>
    private void OnPostRidedTwonHaIK()
    {
        // t is elapsed time over the in or out duration, clamped to [0,1]. For example, with a 0.5
        // s duration and 0.25 s elapsed, t is 0.5. On transition out it is inverted below, so it
        // runs from 1 down to 0.
        if (IsRiding)
        {
            // pass off for FinalIK that start apply after Update but before late update
            float t = Mathf.Clamp((Time.time - mRideSnapTransitionStartTime) / (mRideSnapTransitionOut ? RideSnapTransitionOutDuration : RideSnapTransitionInDuration), 0, 1);
            // The mount grounder's pelvis height offset is read once per frame and raises the
            // stirrups and pommel below. It falls back to 0 when the solver has no pelvis.
            mYOffsetFromBipodGrounding = RidedTwonHa.LinkedGrounderIK.solver.pelvis != null ? RidedTwonHa.LinkedGrounderIK.solver.pelvis.heightOffset : 0;

            // The rider's position is only recomputed while snapping in. During transition out,
            // only t is inverted, and the representation is not moved by this method.
            if (mRideSnapTransitionOut)
            {
                t = 1 - t;
            }
            else
            {
                // This is a seat point on mTwonHaBack, taken relative to the mount's
                // ground-interpenetration transform and expressed in the mount representation's
                // local axes. InverseTransformVector removes rotation and scale but not
                // translation.
                Vector3 twonHaReference = RidedTwonHa.RepresentationGameObject.transform.InverseTransformVector(mTwonHaBack.TransformPoint(new Vector3(0, 0.4f, 0.1f)) - RidedTwonHa.TransformForGroundInterpenetrations.position);
                // This is the matching point on the actor's own back, relative to the actor's
                // ground transform and expressed in the actor's local axes.
                Vector3 cutterReference = transform.InverseTransformVector(BackTransform.TransformPoint(new Vector3(0.2f, 0.1f, -0.04f)) - TransformForGroundInterpenetrations.position);
                // The difference is the local offset that would bring the actor's back point onto
                // the mount's seat point.
                Vector3 finalSnapedPosition = twonHaReference - cutterReference;
                // Each axis eases at its own rate in units per second: x at 5, y at 1 and z at 3.
                // At 60 fps, x moves at most about 0.083 per frame.
                mRideSnapedLocalPosition.x = Mathf.MoveTowards(mRideSnapedLocalPosition.x, finalSnapedPosition.x, Time.deltaTime * 5);

                // prevent smoothing when is above
                mRideSnapedLocalPosition.y = Mathf.MoveTowards(mRideSnapedLocalPosition.y, finalSnapedPosition.y, Time.deltaTime);
                // Upward corrections apply at once and only downward ones are eased. With current
                // 0.2 and target 0.5, y becomes 0.5 immediately. With current 0.5 and target 0.2
                // at 60 fps, y becomes about 0.483.
                if (mRideSnapedLocalPosition.y < finalSnapedPosition.y)
                {
                    mRideSnapedLocalPosition.y = finalSnapedPosition.y;
                }

                mRideSnapedLocalPosition.z = Mathf.MoveTowards(mRideSnapedLocalPosition.z, finalSnapedPosition.z, Time.deltaTime * 3);

                // The offset is scaled by t, so while snapping in the rider slides from the mount
                // representation's origin (t = 0) to the full offset (t = 1). It is then converted
                // to world space through the mount's transform.
                RepresentationGameObject.transform.position = RidedTwonHa.RepresentationGameObject.transform.TransformPoint(mRideSnapedLocalPosition * t);
                if (!mRideSnapTransitionOut)
                {
                    // since Cutter's state gizmo controled by Unity animation is disabled, we have to apply our self
                    transform.position = RepresentationGameObject.transform.position;
                }
            }

            if (RidedTwonHa != null)
            {
                // This copies the mount's ground-interpenetration offset onto the actor's, so both
                // are corrected by the same amount.
                TransformForGroundInterpenetrations.localPosition = RidedTwonHa.TransformForGroundInterpenetrations.localPosition;
            }

            // When the mount has no controlled-move state, its rigidbody velocity is zeroed every
            // frame so it does not drift under the rider.
            if (RidedTwonHa.CurrentStateTwonHaControledMove == null)
            {
                RidedTwonHa.LinkedRigidbody.velocity = Vector3.zero;
            }

            float footWeight;
            // Going out, the feet release along t to the sixth power: at t = 0.5 the weight is
            // about 0.016 of RideCutterFootIKWeight. Going in, the blend is linear, giving 0.5 of
            // it at the same t.
            if (mRideSnapTransitionOut)
            {
                footWeight = Mathf.Pow(t, 6.0f) * RideCutterFootIKWeight;
            }
            else
            {
                footWeight = t * RideCutterFootIKWeight;
            }
            // The stirrups and pommel are rebuilt each frame from their stored initial local
            // positions plus the pelvis offset, so the offset never accumulates across frames.
            RidedTwonHa.LeftStirrupTransform.localPosition = RidedTwonHa.mRideInitialLeftStirupLocalPosition + Vector3.up * mYOffsetFromBipodGrounding;
            RidedTwonHa.RightStirrupTransform.localPosition = RidedTwonHa.mRideInitialRightStirupLocalPosition + Vector3.up * mYOffsetFromBipodGrounding;
            RidedTwonHa.PommelTransform.localPosition = RidedTwonHa.mRideInitialPommelLocalPosition + Vector3.up * mYOffsetFromBipodGrounding;

            // pass off for main thread Unity IK
            LinkedFullBodyBipedIk.solver.leftFootEffector.positionWeight = footWeight;
            LinkedFullBodyBipedIk.solver.rightFootEffector.positionWeight = footWeight;
            // The left-hand weight follows t directly and is not scaled by RideCutterFootIKWeight.
            LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = t;
        }
    }

    /// <summary>
    /// Teleports the actor in front of FrontInteractor, facing it, and then cuts the camera to a
    /// side view. The interactor's child named "target" is preferred as the reference; otherwise
    /// the interactor's own transform is used.
    /// </summary>
    private void SetupFrontInteraction(ref OutcastBridge.cmdActorStartAction descriptor)
    {
        float distanceFromInteractor;
        Transform firstTarget = FrontInteractor.transform.Find("target");
        // This relies on Unity object truthiness, so a missing child falls back to the interactor
        // itself.
        Transform referenceTransform = firstTarget ? firstTarget : FrontInteractor.transform;

        // The Blow action stands the actor closer, at 0.3 units along the reference's local +z;
        // every other action uses 0.8.
        distanceFromInteractor = descriptor.action == OutcastBridge.HumanActions.Blow ? 0.3f : 0.8f;

        Vector3 newPosition = referenceTransform.TransformPoint(0, 0, distanceFromInteractor);
        newPosition.y = GetGroundY(newPosition, 2.0f);
        // Only the height is replaced, by GetGroundY at the computed point. x and z stay on the
        // reference's forward axis.
        transform.position = newPosition;

        Vector3 newRotation = Vector3.zero;

        // Only yaw is kept, so the actor stays upright even when the reference point is higher or
        // lower than the actor.
        newRotation.y = Quaternion.LookRotation((referenceTransform.position - transform.position).normalized).eulerAngles.y;

        transform.eulerAngles = newRotation;

        // OnPositionSetted is called only after both position and rotation have been written.
        OnPositionSetted();

        Prop prop = FrontInteractor.GetComponent<Prop>();
        // Without a Prop component, or when the prop's flag is false, the camera goes to local x =
        // +1.5.
        bool cameraOnTheRight = prop != null && prop.InteractorCameraCutOnTheRight;

        // The camera position is taken in the reference's local frame: x = ±1.5, y = 1, z = the
        // same distance as the actor. For Blow on the default side this is (1.5, 1, 0.3), aimed at
        // the reference position.
        Cameraman.Instance.Cut(referenceTransform.TransformPoint(cameraOnTheRight ? -1.5f : 1.5f, 1.0f, distanceFromInteractor), referenceTransform.position, 2.0f, 1.0f);
    }

    /// <summary>
    /// Replaces whatever clip the shared source holds and restarts it. Clearing the footstep flag
    /// stops PlayGoundContactSound from playing over this sound until it ends.
    /// </summary>
    public void PlaySound(AudioClip clip, float volume = 1f, bool loop = false)
    {
        LinkedAudioSource.clip = clip;
        LinkedAudioSource.volume = volume;
        LinkedAudioSource.loop = loop;
        LinkedAudioSource.Play();
        mLastSoundPlayedIsFootStep = false;
    }

    /// <summary>
    /// Leaves the source with no clip, volume 0 and looping off. The next PlaySound call sets all
    /// three again.
    /// </summary>
    public void StopSound()
    {
        LinkedAudioSource.Stop();
        LinkedAudioSource.clip = null;
        LinkedAudioSource.volume = 0;
        LinkedAudioSource.loop = false;
    }

    /// <summary>
    /// Plays a random footstep from the FirstAnimal set or from the set for the current GroundType.
    /// It only plays when the source is idle or is itself playing footsteps, so clips started by
    /// PlaySound are not talked over.
    /// </summary>
    public void PlayGoundContactSound(float volumeOverride = 0.0f)
    {
        AudioClip[] sounds;

        if (Type == OutcastBridge.ActorTypes.FirstAnimal)
        {
            sounds = SoundManager.Instance.TwonHaFootStepSounds;
        }
        else
        {
            // GroundType is cast to an index into the same table order as mFootStepSoundVolumes
            // below.
            sounds = mFootStepSounds[(int)GroundType];
        }

        if (sounds != null)
        {
            bool canPlay = !LinkedAudioSource.isPlaying || mLastSoundPlayedIsFootStep;

            if (canPlay)
            {
                // The int overload of Random.Range excludes its upper bound, so the index lies in
                // [0, Length - 1].
                LinkedAudioSource.PlayOneShot(sounds[UnityEngine.Random.Range(0, sounds.Length)]);

                // A positive override wins. Otherwise the volume is the ground's volume times
                // NormalizedSpeed: a ground volume of 0.8 at speed 0.5 gives 0.4. It is set after
                // PlayOneShot on the shared source.
                if (volumeOverride > 0.0f)
                {
                    LinkedAudioSource.volume = volumeOverride;
                }
                else
                {
                    LinkedAudioSource.volume = mFootStepSoundVolumes[(int)GroundType] * NormalizedSpeed;
                }
                mLastSoundPlayedIsFootStep = true;
            }
        }
    }

    #region PluginToUnity callbacks

    /// <summary>
    /// In a cinematic the descriptor is ignored and the cinematic state, if any, is told to start
    /// its goto. Otherwise the native pointer and descriptor go straight to the navigator.
    /// </summary>
    public void Goto(IntPtr pOActor, ref OutcastBridge.cmdActorGoto descriptor)
    {
        if (IsInCinematic)
        {
            if (CurrentStateCinematic != null)
            {
                CurrentStateCinematic.StartGoto();
            }
        }
        else
        {
            LinkedNavigator.Goto(pOActor, ref descriptor);
        }
    }

    /// <summary>
    /// Mirrors Goto: in a cinematic the cinematic state stops its goto; otherwise the navigator is
    /// stopped with a label naming the caller.
    /// </summary>
    public void StopGoto()
    {
        if (IsInCinematic)
        {
            if (CurrentStateCinematic != null)
            {
                CurrentStateCinematic.StopGoto();
            }
        }
        else
        {
            LinkedNavigator.Stop("c++ plugin");
        }
    }

    /// <summary>
    /// Stores the swim pose sent by the plugin. Rotation is built from the X and Y Euler angles
    /// with roll fixed at 0, and a flag marks that a fresh pose is stored.
    /// </summary>
    public void UpdateSwiming(ref OutcastBridge.cmdCutterUpdateSwim desc)
    {
        PositionFromPlugin = desc.position;
        RotationFromPlugin = UnityEngine.Quaternion.Euler(desc.rotationX, desc.rotationY, 0);
        ReceivedPositionAndRotationFromPlugin = true;

        SwimMode = desc.mode;
        SwimFlags = desc.flags;
        SwimWaterAltitude = desc.waterAltitude;

        // The effect update runs after the swim fields are written, with the same descriptor.
        UpdateSwimingEffect(ref desc);
    }

    /// <summary>
    /// CurrentDialogAnim is recorded even when the animation is not started. Lip sync is played
    /// whenever data is given, and the pause handler is subscribed on every call.
    /// </summary>
    public void Say(string sentenceKey, AudioSource audioSource, AnimationClip dialogAnim, LipSyncData lipSyncData)
    {
        CurrentDialogAnim = dialogAnim;

        if (dialogAnim != null && RightHandProp == null)
        {   // Do not start if a FrontInteraction is running, see IsonRightHandUsedForDialog description
            // The animation plays if the camera is in Story state, or if the actor is neither
            // running a PlayAnim primary action nor in a running talk plugin.
            if (Cameraman.Instance.StateInPlugin == OutcastBridge.CameraState.Story || (CurrentPluginPrimaryAction != OutcastBridge.HumanActions.PlayAnim && !PluginState.talkPluginRunnung))
            {
                DialogAnimContext.Play(this, dialogAnim);
            }
        }

        if (lipSyncData != null)
        {
            // The LipSync component is added once, on first use, wired to LinkedAnimator, and
            // reused for later lines.
            if (mLipSync == null)
            {
                mLipSync = gameObject.AddComponent<LipSync>();
                mLipSync.animator = LinkedAnimator;
            }

            mLipSync.Play(lipSyncData, audioSource, false);
        }

        // Each Say adds one subscription and each StopSay removes one, so the calls must be paired
        // to avoid duplicate pause handling.
        OutcastBridge.OnPauseEvent += OnPauseSay;

    }

    /// <summary>
    /// Unsubscribes the pause handler, clears the current dialog animation and stops it through
    /// DialogAnimContext.
    /// </summary>
    public void StopSay()
    {
        OutcastBridge.OnPauseEvent -= OnPauseSay;

        CurrentDialogAnim = null;

        DialogAnimContext.Stop(this);
    }

    /// <summary>
    /// On pause, the lip-sync audio is paused and the component is disabled so its updates halt;
    /// resuming reverses both. A null audio source is skipped, and nothing happens before the first
    /// Say creates mLipSync.
    /// </summary>
    private void OnPauseSay(bool paused)
    {
        if (mLipSync != null)
        {
            if (paused)
            {
                if (mLipSync.audioSource != null)
                {
                    mLipSync.audioSource.Pause();
                }
                mLipSync.enabled = false;
            }
            else
            {
                if (mLipSync.audioSource != null)
                {
                    mLipSync.audioSource.UnPause();
                }
                mLipSync.enabled = true;
            }
        }
    }

    /// <summary>
    /// The IsDead guard makes repeated calls harmless. The first call records the time, drops IK,
    /// dismounts, reparents the actor, detaches the representation to the scene root, and enables
    /// the ragdoll and dead collider where present.
    /// </summary>
    public void Dead()
    {
        if (!IsDead)
        {
            IsDead = true;
            DeathTime = Time.time;
            // MasterIKWeight is zeroed as well as disabling the solvers; Reborn sets it back to 1.
            MasterIKWeight = 0;

            if (LinkedFullBodyBipedIk != null)
            {
                LinkedFullBodyBipedIk.enabled = false;
            }
            if (LinkedGrounderFBBIK != null)
            {
                LinkedGrounderFBBIK.enabled = false;
            }

            if (IsRiding)
            {
                SetupRide(false);
            }

            transform.parent = ObjectInstance.rootContainer;

            if (RepresentationGameObject)
            {
                RepresentationGameObject.transform.parent = null;
            }

            // The ragdoll is skipped when the previous plugin action was Swim.
            if (mPuppetRagdoll && PreviousPluginPrimaryAction != OutcastBridge.HumanActions.Swim)
            {
                mPuppetRagdoll.EnableRagdoll();
            }

            if (Type == OutcastBridge.ActorTypes.Hero)
            {
                if (IsBurning)
                {
                    SetFlamesPositions();
                }

                // If the cutter is not touch recently, it hit the ground
                if (Time.time - LastHitTime > 2)
                {
                    PlaySound(SoundManager.Instance.CutterDie, 1);
                }
            }

            if (DeadCollider)
            {
                DeadCollider.enabled = true;
            }
        }
    }

    /// <summary>
    /// Partly reverses Dead: IK weight goes back to 1 and the ragdoll is turned off unless the
    /// current action is Swim. The IK components are re-enabled only when ManagedIK is false.
    /// </summary>
    public void Reborn()
    {
        if (IsDead)
        {
            IsDead = false;
            MasterIKWeight = 1.0f;
            if (mPuppetRagdoll && CurrentUnityPrimaryAction != OutcastBridge.HumanActions.Swim)
            {
                mPuppetRagdoll.DisableRagdoll();
            }
            if (!ManagedIK)
            {
                if (LinkedFullBodyBipedIk != null)
                {
                    LinkedFullBodyBipedIk.enabled = true;
                }
                if (LinkedGrounderFBBIK != null)
                {
                    LinkedGrounderFBBIK.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Ignored while the component is inactive. Heroes get a 2 s cooldown and a directional hit
    /// trigger; other actors pick an impact animation or die depending on desc.reaction.
    /// LastHitTime is updated on every path that does not return early.
    /// </summary>
    public void ReactionToImpact(ref OutcastBridge.cmdActorImpact desc)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (Type == OutcastBridge.ActorTypes.Hero)
        {
            // If the cutter touch something recently, there is no need for more impact
            if (Time.time - LastHitTime < 2.0f)
            {
                return;
            }

            CutterReactionToImpact(desc.veloc.normalized);
        }
        else
        {
            // This is the yaw of the horizontal impact velocity measured from the actor's right
            // around up, shifted into [0, 360).
            float angle = Vector3.SignedAngle(transform.right, Vector3.ProjectOnPlane(desc.veloc.normalized, Vector3.up), Vector3.up);
            if (angle < 0) angle += 360.0f;
            // The angle is rounded to a quadrant 0 to 3; Impact1Dir receives quadrant / 3. A hit
            // travelling along the actor's forward gives -90, then 270, then quadrant 3, so
            // Impact1Dir is 1. An angle of 350 rounds to 4, which wraps to 0.
            angle = Mathf.Round(angle / 90) % 4;

            switch (desc.reaction)
            {
                case Actor.ReactionTypes.Impact:
                    LinkedAnimator.SetFloat("Impact1Dir", angle / 3.0f);
                    // With a secondary animation context the state is played with a 0.1 blend.
                    // Otherwise a trigger is set on the animator.
                    if (SecondaryAnimContext != null)
                    {
                        SecondaryAnimContext.PlayState(this, "Impact1", 0.1f);
                    }
                    else
                    {
                        LinkedAnimator.SetTrigger("Impact1");
                    }
                    break;
                case Actor.ReactionTypes.Fall:
                case Actor.ReactionTypes.Shockwave:
                case Actor.ReactionTypes.Perforate:
                    LinkedAnimator.SetFloat("Impact1Dir", angle / 3.0f);
                    if (SecondaryAnimContext != null)
                    {
                        SecondaryAnimContext.PlayState(this, "Impact1", 0.1f);
                    }
                    else
                    {
                        LinkedAnimator.SetTrigger("Impact1");
                    }
                    break;
                case Actor.ReactionTypes.Burn:
                case Actor.ReactionTypes.Gaz:
                case Actor.ReactionTypes.Dead:
                    // Dead runs before LastHitTime is refreshed at the end, so the hero die-sound
                    // check inside it sees the previous hit time.
                    Dead();
                    break;
                default:
                    Debug.Log("Unhandled Actor Reaction " + desc.reaction.ToString());
                    break;
            }
        }

        // Shared by the hero cooldown above and the die-sound check in Dead.
        LastHitTime = Time.time;
    }

    /// <summary>
    /// Chooses one of four hit triggers from the impact direction in the actor's local frame.
    /// </summary>
    public void CutterReactionToImpact(Vector3 direction)
    {
        // Impacts are disabled when cutter is interacting with front prop
        if (IsInteractingWithFrontProp)
        {
            return;
        }

        // The direction is the impact's travel direction, so positive local z means the hit came
        // from behind.
        Vector3 localDirection = transform.InverseTransformDirection(direction);

        // Use the z axis as primary if it is greater than the x axis
        if (Mathf.Abs(localDirection.z) > Mathf.Abs(localDirection.x))
        {
            if (localDirection.z > 0)
            {
                LinkedAnimator.SetTrigger(HitBackId);
            }
            else
            {
                LinkedAnimator.SetTrigger(HitFrontId);
            }
        }
        else
        {
            // Ties between |z| and |x|, and a zero vector, fall through to this branch. A zero
            // vector ends on HitRight. For example, local (0.3, 0, -0.9) gives HitFront.
            if (localDirection.x > 0)
            {
                LinkedAnimator.SetTrigger(HitLeftId);
            }
            else
            {
                LinkedAnimator.SetTrigger(HitRightId);
            }
        }
    }

    /// <summary>
    /// Runs only once the animator is initialized. Heroes just store the requested angle. Humans
    /// may get an idle turn trigger and a turn speed multiplier; any other actor type is ignored.
    /// </summary>
    public void AddOrientationRequest(ref OutcastBridge.cmdActorAddOrientationRequest descriptor)
    {
        if (LinkedAnimator && LinkedAnimator.isInitialized)
        {
            if (Type == OutcastBridge.ActorTypes.Hero)
            {
                HasOrientationRequest = true;
                OrientationRequestAngle = descriptor.forwardAngle;
            }
            else if (IsHuman)
            {
                float targetAngle = descriptor.forwardAngle;

                // Atan2(x, z) gives yaw in radians, 0 along +z and increasing toward +x.
                // forwardAngle is therefore compared in radians.
                float t = Mathf.Atan2(transform.forward.x, transform.forward.z);
                float deltaOrientation = targetAngle - t;

                // A single wrap brings the difference into [-π, π] when both angles lie within one
                // turn. For example, target -170° and current 170° gives -340°, which wraps to
                // +20°.
                if (deltaOrientation > Mathf.PI)
                {
                    deltaOrientation -= Mathf.PI * 2;
                }
                else if (deltaOrientation < -Mathf.PI)
                {
                    deltaOrientation += Mathf.PI * 2;
                }

                // Turn triggers fire only beyond 60°. Smaller differences set no trigger.
                if (deltaOrientation < -Mathf.PI / 3)
                {
                    LinkedAnimator.SetTrigger(TurnLeftWhileIdleId);
                }
                else if (deltaOrientation > Mathf.PI / 3)
                {
                    LinkedAnimator.SetTrigger(TurnRightWhileIdleId);
                }

                // Turns under 130° use a 1.5 speed multiplier and larger ones use 1.0. The 20°
                // example above gets 1.5.
                LinkedAnimator.SetFloat(TurnSpeedMultiplierId, Mathf.Abs(deltaOrientation) < 130 * Mathf.Deg2Rad ? 1.5f : 1.0f);
            }
        }
    }

    #endregion PluginToUnity callbacks

    /// <summary>
    /// Picks a look target from the plugin's lookat mode, then eases both the direction and
    /// LookAtIkWeight. The result is written to the LookAt solver's target transform. It returns
    /// early if the solver, its target or the head is missing.
    /// </summary>
    public void HandleLookAt()
    {
        bool isCutter = Type == OutcastBridge.ActorTypes.Hero;

        if (LinkedLookAtIk == null || Head == null || LinkedLookAtIk.solver.target == null)
        {
            return;
        }

        TargetMode targetMode = (TargetMode)PluginState.lookatMode;

        Vector3 lookAtTargetPosition = LinkedLookAtIk.solver.target.position;

        float targetWeight = 0;

        switch (targetMode)
        {
            case TargetMode.Entity:
                // Entity ids of zero or less, unknown entities, and entities with neither a headed
                // actor nor a prop leave the weight at 0.
                if (PluginState.lookatEntity > 0)
                {
                    OutcastBridge.ObjectInstance entity = OutcastBridge.Instance.GetObjectInstance(PluginState.lookatEntity);
                    if (entity != null)
                    {
                        if (entity.actor && entity.actor.Head)
                        {
                            lookAtTargetPosition = entity.actor.Head.position;
                            targetWeight = 1.0f;
                        }
                        else if (entity.prop)
                        {
                            lookAtTargetPosition = entity.prop.transform.position;
                            targetWeight = 1.0f;
                        }
                    }
                }
                break;
            case TargetMode.Point:
                lookAtTargetPosition = PluginState.lookatPoint;
                targetWeight = 1.0f;
                break;
            case TargetMode.Euler:
                // Quaternion.Euler takes degrees, so lookatYAngle is a yaw in degrees. The point
                // is placed 100 units ahead of the head.
                lookAtTargetPosition = Head.position + UnityEngine.Quaternion.Euler(0, PluginState.lookatYAngle, 0) * UnityEngine.Vector3.forward * 100.0f;
                targetWeight = 1.0f;
                break;
            default:
                if (IsEffectivelyAiming)
                {
                    lookAtTargetPosition = LinkedAimIk.solver.target.position;
                    targetWeight = 1.0f;
                }
                else
                {
                    bool isHandledByHand = false;

                    // Non-hero actors look at the Cutter's head only when it is visible, the actor
                    // is not pointing out, no primary animation is playing, and the heads are
                    // within the maximum distance. The distance check compares squared values,
                    // avoiding a square root.
                    if (!isCutter && (Cutter.Head != null) && !Cutter.mIsInvisible && !PluginState.isPointingOut && !PrimaryAnimContext.isPlaying)
                    {
                        Vector3 cutterHeadPosition = Cutter.Head.position;

                        if (Vector3.SqrMagnitude(cutterHeadPosition - Head.transform.position) < (MaximumDistanceTalanAutomaticalyLookCutter * MaximumDistanceTalanAutomaticalyLookCutter))
                        {
                            lookAtTargetPosition = cutterHeadPosition;
                            targetWeight = 1.0f;
                            isHandledByHand = true;
                        }
                    }

                    // With no target the point is straight ahead and the weight is 0, so the IK
                    // fades out.
                    if (!isHandledByHand)
                    {
                        lookAtTargetPosition = Head.position + transform.forward;
                        targetWeight = 0;
                    }
                }
                break;
        }

        // Direction smoothing runs while a target is active or the weight is still fading.
        if ((targetWeight > 0) || (LookAtIkWeight > 0))
        {
            Vector3 wantedLookAtDirectionInLocalSpace = transform.InverseTransformDirection((lookAtTargetPosition - Head.position).normalized);

            // Directions behind or nearly sideways are pushed to z = 0.1 with y dropped, so the
            // head turns aside rather than backward. Local (0.6, 0.2, -0.77) becomes about (0.986,
            // 0, 0.164).
            if (wantedLookAtDirectionInLocalSpace.z < 0.1f)
            {
                wantedLookAtDirectionInLocalSpace.z = 0.1f;
                wantedLookAtDirectionInLocalSpace.y = 0.0f;
                wantedLookAtDirectionInLocalSpace.Normalize();
            }
            // The Slerp rate is 4 per second toward an active target and 1 per second when
            // releasing.
            mLookAtDirectionInLocalSpace = Vector3.Slerp(mLookAtDirectionInLocalSpace, wantedLookAtDirectionInLocalSpace, Time.deltaTime * (targetWeight > 0 ? 4.0f : 1));

            // Re-projecting the direction 100 units out keeps the target distance constant
            // whatever the source point was.
            lookAtTargetPosition = Head.position + transform.TransformDirection(mLookAtDirectionInLocalSpace) * 100.0f;
        }

        // The weight settles over 0.5 s toward a target and over 1 s when releasing.
        LookAtIkWeight = Mathf.SmoothDamp(LookAtIkWeight, targetWeight, ref mLookAtIkWeightFilteringVelocity, (targetWeight > 0 ? 0.5f : 1));
        // Below 0.01 the weight snaps to 0 and the direction resets to forward, so the next look
        // starts straight ahead.
        if (LookAtIkWeight < 0.01f)
        {
            LookAtIkWeight = 0;
            mLookAtDirectionInLocalSpace = Vector3.forward;
        }

        LinkedLookAtIk.solver.target.position = lookAtTargetPosition;
    }

    /// <summary>
    /// While the plugin reports pointing out, the left hand is driven toward a target near the
    /// aiming point. When pointing stops, the weight fades out, and the target is destroyed once
    /// the weight falls under 0.01.
    /// </summary>
    private void HandlePointingOut()
    {
        if (PluginState.isPointingOut)
        {
            // The target GameObject is created on the first pointing frame only, parented to the
            // actor, and FBBIK is enabled for it.
            if (!mIsPointingOut)
            {
                LinkedFullBodyBipedIk.solver.leftHandEffector.target = new GameObject("point out target").GetComponent<Transform>();
                LinkedFullBodyBipedIk.solver.leftHandEffector.target.parent = transform;
                LinkedFullBodyBipedIk.enabled = true;
            }

            mIsPointingOut = true;

            // The target sits 0.5 units from the actor toward aimingPoint in 3D, raised 1.5 and
            // shifted 0.2 to the actor's left. For a point straight ahead this is position +
            // forward·0.5 + up·1.5 − right·0.2.
            LinkedFullBodyBipedIk.solver.leftHandEffector.target.position = (PluginState.aimingPoint - transform.position).normalized * 0.5f + transform.position + Vector3.up * 1.5f - transform.right * 0.2f;
            mPointingOutWeightTarget = 1.0f;
        }
        else if (mIsPointingOut)
        {
            mPointingOutWeightTarget = 0.0f;
        }

        if (mIsPointingOut)
        {
            // A 0.2 s SmoothDamp blends the hand in and out.
            LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = Mathf.SmoothDamp(LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight, mPointingOutWeightTarget, ref mPointingOutWeightFilteringSpeed, 0.2f);

            if (LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight < 0.01f && mPointingOutWeightTarget == 0.0f)
            {
                Destroy(LinkedFullBodyBipedIk.solver.leftHandEffector.target.gameObject);
                LinkedFullBodyBipedIk.solver.leftHandEffector.target = null;
                LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = 0;

                // FBBIK stays disabled afterwards only in LowCpuMode.
                LinkedFullBodyBipedIk.enabled = !Loader.Instance.LowCpuMode;

                mIsPointingOut = false;
            }
        }
    }

    /// <summary>
    /// Rebinds the IK components and cached transforms to the current skeleton. All bone lookups go
    /// through mainAnimator, so its avatar must be assigned before the GetBoneTransform calls
    /// below.
    /// </summary>
    public void UpdateSkinMeshReferences()
    {
        // Hero has two animators, one for his skin, and one for his bones.
        // We use the skin animator as main one, but we need assign bones Avatar to it.

        var mainAnimator = GetComponent<Animator>();

        Animator childAnimator = null;
        Transform bonesTransform = null;
        // GetComponentsInChildren lists the root's own Animator first, so index 1 is the first
        // child animator.
        var allAnimators = transform.GetComponentsInChildren<Animator>();
        if (allAnimators.Length > 1)
        {
            childAnimator = allAnimators[1];
        }
        if (childAnimator != null)
        {
            // The child animator is disabled and only its avatar is used. Without one, the first
            // child transform is treated as the bone root.
            childAnimator.enabled = false;
            mainAnimator.avatar = childAnimator.avatar;
            bonesTransform = childAnimator.transform;
        }
        else
        {
            bonesTransform = transform.GetChild(0);
        }

        var fullBodyBipedIk = GetComponent<FullBodyBipedIK>();
        if (fullBodyBipedIk != null)
        {
            // We need to set every node individualy else it won't be updated
            fullBodyBipedIk.references.root = transform;
            fullBodyBipedIk.references.pelvis = mainAnimator.GetBoneTransform(HumanBodyBones.Hips);

            fullBodyBipedIk.references.leftThigh = mainAnimator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
            fullBodyBipedIk.references.leftCalf = mainAnimator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            fullBodyBipedIk.references.leftFoot = mainAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);

            fullBodyBipedIk.references.rightThigh = mainAnimator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
            fullBodyBipedIk.references.rightCalf = mainAnimator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
            fullBodyBipedIk.references.rightFoot = mainAnimator.GetBoneTransform(HumanBodyBones.RightFoot);

            fullBodyBipedIk.references.leftUpperArm = mainAnimator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
            fullBodyBipedIk.references.leftForearm = mainAnimator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            fullBodyBipedIk.references.leftHand = mainAnimator.GetBoneTransform(HumanBodyBones.LeftHand);

            fullBodyBipedIk.references.rightUpperArm = mainAnimator.GetBoneTransform(HumanBodyBones.RightUpperArm);
            fullBodyBipedIk.references.rightForearm = mainAnimator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            fullBodyBipedIk.references.rightHand = mainAnimator.GetBoneTransform(HumanBodyBones.RightHand);

            fullBodyBipedIk.references.head = mainAnimator.GetBoneTransform(HumanBodyBones.Head);

            // An existing spine array of length 2 is reused; otherwise a new one is allocated.
            if (fullBodyBipedIk.references.spine == null || fullBodyBipedIk.references.spine.Length != 2)
            {
                fullBodyBipedIk.references.spine = new Transform[2];
            }

            // The spine nodes are the Spine bone's first child and that child's first child.
            fullBodyBipedIk.references.spine[0] = mainAnimator.GetBoneTransform(HumanBodyBones.Spine).GetChild(0);
            fullBodyBipedIk.references.spine[1] = mainAnimator.GetBoneTransform(HumanBodyBones.Spine).GetChild(0).GetChild(0);

            // Use FBBIK hip as root
            fullBodyBipedIk.solver.rootNode = fullBodyBipedIk.references.pelvis = mainAnimator.GetBoneTransform(HumanBodyBones.Hips);
            fullBodyBipedIk.solver.SetToReferences(fullBodyBipedIk.references, fullBodyBipedIk.solver.rootNode);
        }

        var aimIk = GetComponent<AimIK>();
        if (aimIk != null)
        {
            // The bone array is reused only when it already has five entries.
            if (aimIk.solver.bones == null || aimIk.solver.bones.Length != 5)
            {
                aimIk.solver.bones = new IKSolver.Bone[5];
            }

            // Spine1, Spine2, Right Arm, Right ForeArm, Right Hand
            aimIk.solver.bones[0] = new IKSolver.Bone(mainAnimator.GetBoneTransform(HumanBodyBones.Spine).GetChild(0));
            aimIk.solver.bones[1] = new IKSolver.Bone(mainAnimator.GetBoneTransform(HumanBodyBones.Spine).GetChild(0).GetChild(0));
            aimIk.solver.bones[2] = new IKSolver.Bone(mainAnimator.GetBoneTransform(HumanBodyBones.RightShoulder));
            aimIk.solver.bones[3] = new IKSolver.Bone(mainAnimator.GetBoneTransform(HumanBodyBones.RightUpperArm));
            aimIk.solver.bones[4] = new IKSolver.Bone(mainAnimator.GetBoneTransform(HumanBodyBones.RightLowerArm));
        }

        var lookAtIk = GetComponent<LookAtIK>();
        if (lookAtIk != null)
        {
            lookAtIk.solver.head.transform = mainAnimator.GetBoneTransform(HumanBodyBones.Head);

            lookAtIk.solver.spine = new IKSolverLookAt.LookAtBone[]
                {
                    new IKSolverLookAt.LookAtBone() { transform = mainAnimator.GetBoneTransform(HumanBodyBones.Neck) },
                    new IKSolverLookAt.LookAtBone() { transform = mainAnimator.GetBoneTransform(HumanBodyBones.Spine) }
                };

            lookAtIk.solver.eyes = new IKSolverLookAt.LookAtBone[]
                {
                    new IKSolverLookAt.LookAtBone() { transform = mainAnimator.GetBoneTransform(HumanBodyBones.LeftEye) },
                    new IKSolverLookAt.LookAtBone() { transform = mainAnimator.GetBoneTransform(HumanBodyBones.RightEye) }
                };

            // Weights: body 0, head 0.75, eyes 1.
            lookAtIk.solver.bodyWeight = 0;
            lookAtIk.solver.headWeight = 0.75f;
            lookAtIk.solver.eyesWeight = 1;
        }

        var grounderIK = GetComponent<GrounderFBBIK>();
        if (grounderIK != null)
        {
            // Must be initialized with original one otherwise it does not manage leg offset
            grounderIK.ik = fullBodyBipedIk;
        }

        // Ground interpenetration and body transition effects now use the rebound skeleton. The
        // audio source is re-fetched as well.
        TransformForGroundInterpenetrations = bonesTransform;

        RootForBodyTransitionEffect = mainAnimator.GetBoneTransform(HumanBodyBones.Hips);
        LinkedAudioSource = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Keeps the interlocutor animating even when off screen and switches presence to Dialoging. It
    /// also arms a one-time position snap for the first dialog camera cut.
    /// </summary>
    public void OnStartDialog(Actor interlocutor)
    {
        // Disable root motion for interlocutor
        if (interlocutor.LinkedAnimator.cullingMode != AnimatorCullingMode.AlwaysAnimate)
        {
            interlocutor.LinkedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        OutcastBridge.SetPresence(OutcastBridge.PresenceMode.Dialoging);

        mDialogInterlocutor = interlocutor;
        mDialogFirstCameraCut = true;
    }

    /// <summary>
    /// Runs only on the first cut after OnStartDialog. If this actor is within 1 unit, it is pushed
    /// out to exactly 1 unit along the 3D direction away from the interlocutor and dropped to the
    /// ground. At 0.6 units along x it ends at 1.0 along x. If the positions coincide, the
    /// normalized delta is zero and the actor lands on the interlocutor's position.
    /// </summary>
    public void OnDialogCameraCut()
    {
        // Make a special snap in case of speaking to close instead of using root motion
        if (mDialogFirstCameraCut && mDialogInterlocutor)
        {
            mDialogFirstCameraCut = false;

            Vector3 delta = this.transform.position - mDialogInterlocutor.transform.position;
            if (delta.sqrMagnitude < 1 * 1) // one meter
            {
                Vector3 newPosition = mDialogInterlocutor.transform.position + delta.normalized * 1.0f;
                newPosition.y = GetGroundY(newPosition, 0.5f);

                this.transform.position = newPosition;
                OnPositionSetted();
            }
        }
    }

    /// <summary>
    /// Sets the interlocutor's culling to CullCompletely rather than to a saved value. Presence
    /// returns to Exploring and the interlocutor reference is cleared.
    /// </summary>
    public void OnStopDialog(Actor interlocutor)
    {
        // Disable root motion for interlocutor
        if (interlocutor.LinkedAnimator.cullingMode != AnimatorCullingMode.CullCompletely)
        {
            interlocutor.LinkedAnimator.cullingMode = AnimatorCullingMode.CullCompletely;
        }

        OutcastBridge.SetPresence(OutcastBridge.PresenceMode.Exploring);

        mDialogInterlocutor = null;
    }

    /// <summary>
    /// Activates the actor and saves its culling mode before forcing AlwaysAnimate. OnStopCinematic
    /// restores the saved mode, so a second start without a stop would save AlwaysAnimate over the
    /// original.
    /// </summary>
    public void OnStartCinematic()
    {
        IsInCinematic = true;

        gameObject.SetActive(true);

        mSavedCullingMode = LinkedAnimator.cullingMode;
        if (LinkedAnimator.cullingMode != AnimatorCullingMode.AlwaysAnimate)
        {
            LinkedAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        if (Type == OutcastBridge.ActorTypes.Hero)
        {
            Console.WriteLine("Cutter start cut scene");

            OnPositionSetted();
            TransformForGroundInterpenetrations.localPosition = Vector3.zero;
            // A representation detached earlier, for example by Dead, is reattached with a zero
            // local pose.
            if (RepresentationGameObject && RepresentationGameObject.transform.parent == null)
            {
                RepresentationGameObject.transform.parent = this.transform;
                RepresentationGameObject.transform.localPosition = Vector3.zero;
                RepresentationGameObject.transform.localRotation = Quaternion.identity;
            }
            LinkedRigidbody.isKinematic = true;

            LinkedAnimator.SetTrigger(EnableCinematicId);

            LinkedAnimator.SetLayerWeight(LinkedAnimator.GetLayerIndex("Aiming"), 0);

            AimIkWeight = 0;
        }
        else
        {
            // Plugin behavior is switched off with 0; OnStopCinematic passes 1 to switch it back
            // on for living actors.
            OutcastBridge.EnableBehavior(pOActor, 0);

            if (PrimaryAnimContext != null)
            {
                // Both animation contexts stop with a 0.5 blend when present.
                PrimaryAnimContext.Stop(this, 0.5f);
            }
            if (SecondaryAnimContext != null)
            {
                SecondaryAnimContext.Stop(this, 0.5f);
            }

            // Hide talanzaar aim sphere in cinematic
            if (LeftHandProp != null)
            {
                LeftHandProp.gameObject.SetActive(false);
            }

            // Hide gun for Citadel lieutenants in cinematics (they are like the cutter, but dont have any animation to handle prop apparition).
            if (Type == OutcastBridge.ActorTypes.Commander && CurrentGun != null
                && OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Talanzaar)
            {
                CurrentGun.transform.parent = null;
                CurrentGun.gameObject.SetActive(false);
            }

            // The fighting parameter is zeroed for enemies of the Cutter.
            if (IsCutterTalanEnemy)
            {
                LinkedAnimator.SetFloat(FightingId, 0.0f);
            }
        }
    }

    /// <summary>
    /// Restores the culling mode saved by OnStartCinematic and calls OnPositionSetted. Heroes get
    /// physics back with zero velocity, their animation layers and contexts reset, and the Move
    /// trigger set. Other actors regain plugin behavior only if alive.
    /// </summary>
    public void OnStopCinematic()
    {
        IsInCinematic = false;
        LinkedAnimator.cullingMode = mSavedCullingMode;
        OnPositionSetted();

        if (Type == OutcastBridge.ActorTypes.Hero)
        {
            Cameraman.Instance.OnPlayerPositionChanged();

            // The representation goes back to the scene root, as it was before OnStartCinematic
            // reattached it.
            if (RepresentationGameObject && RepresentationGameObject.transform.parent != null)
            {
                RepresentationGameObject.transform.parent = null;
            }

            LinkedRigidbody.isKinematic = false;
            LinkedRigidbody.velocity = Vector3.zero;

            PrimaryAnimContext.Stop(this, 0.1f);
            SecondaryAnimContext.Stop(this, 0.1f);

            // Head and body usage flags are cleared along with the animation contexts.
            HeadUsedByAnim = 0;
            BodyUsedByAnim = 0;

            LinkedAnimator.SetBool(StateCinematic.GotoId, false);

            LinkedAnimator.SetTrigger(MoveId);

            LinkedAnimator.SetLayerWeight(LinkedAnimator.GetLayerIndex("Aiming"), 0);
            LinkedAnimator.SetLayerWeight(LinkedAnimator.GetLayerIndex("Primary Anim"), 0);
            LinkedAnimator.SetLayerWeight(LinkedAnimator.GetLayerIndex("Secondary Anim"), 0);

            AimIkWeight = 0;
        }
        else
        {
            if (!IsDead)
            {
                OutcastBridge.EnableBehavior(pOActor, 1);
            }

            // Restore gun in Talanzaar
            if (LeftHandProp != null)
            {
                LeftHandProp.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Stores the inverse: enabling the backpack clears IsUnequiped.
    /// </summary>
    public void EnableBackPack(bool enable)
    {
        IsUnequiped = !enable;
    }

    /// <summary>
    /// The Conditional attribute removes calls to this method at compile time unless that symbol is
    /// defined, and the argument expressions are then not evaluated either.
    /// </summary>
    [System.Diagnostics.Conditional("__NEVER_DEFINED__")]
    public void DebugLog(string text)
    {
    }
}
