/*
 * Drives an actor's per-frame visual, audio and HUD upkeep, together with how props attach to its
 * hand bones and how its aiming state follows the plugin. UpdateEffects handles the hero-only
 * effects: invisibility material swaps and a splash when crossing the water line. Other actors get
 * a hammer-hit effect instead, and every actor gets the booster and travelling healing effects.
 * Aiming state is rebuilt from PluginState each call to UpdatePropsFromPlugin, and
 * AttachPropToHand and DetachPropFromHand keep CurrentGun and the interaction system in step with
 * what is held. The HUD code shares timestamps through GUIManager, so one actor showing its HUD
 * delays HUDs for other actors.
 */
using System;
using static OutcastBridge;
using UnityEngine;
using Random = UnityEngine.Random;

public partial class Actor : MonoBehaviour
{
    #region Boosters
    /// <summary>
    /// The hero branch and the hammer-hit branch exclude each other, so the mHammerHit flag is only
    /// read for non-hero actors. The booster and healing code after them runs for every actor.
    /// </summary>
    void UpdateEffects()
    {
        if (Type == ActorTypes.Hero)
        {
            // Only the hero publishes its position as the global shader reference, refreshed every
            // frame.
            Shader.SetGlobalVector("_ScanningEffectReferencePosition", transform.position);

            Flies.gameObject.SetActive(PluginState.flies);

            #region Invisibility

            // A request time of 0 means no request is pending. Resetting it to 0 makes the swap
            // happen once, InvisibilityDelayAfterEffect seconds after the request.
            if (mBecomeInvisibleRequestTime != 0 && Time.time - mBecomeInvisibleRequestTime > InvisibilityDelayAfterEffect)
            {
                mBecomeInvisibleRequestTime = 0f;
                foreach (var skinnedMeshRenderer in mSkinnedMeshRenderers)
                {
                    // A fresh array is built and assigned back, because the renderer's materials
                    // getter returns a copy and editing that copy would change nothing.
                    var materials = new Material[skinnedMeshRenderer.materials.Length];
                    for (var i = 0; i < skinnedMeshRenderer.materials.Length; ++i)
                    {
                        materials[i] = EffectManager.Instance.InvisibilityMaterial;
                    }
                    skinnedMeshRenderer.materials = materials;
                }
            }
                
            if (mBecomeVisibleRequestTime != 0 && Time.time - mBecomeVisibleRequestTime > InvisibilityDelayAfterEffect)
            {
                mBecomeVisibleRequestTime = 0f;
                // The originals are read from one flat list, renderer by renderer and slot by
                // slot. For example, renderers with 2 and 3 slots consume indices 0–1 and then
                // 2–4.
                var materialIndex = 0;
                foreach (var skinnedMeshRenderer in mSkinnedMeshRenderers)
                {
                    var materials = new Material[skinnedMeshRenderer.materials.Length];
                    for (var i = 0; i < skinnedMeshRenderer.materials.Length; ++i)
                    {
                        materials[i] = mOriginalMaterials[materialIndex++];
                    }
                    skinnedMeshRenderer.materials = materials;
                }
            }
                
            if (mIsInvisible)
            {
                // The scroll wraps to 0 after passing 1. With a speed of 0.5 it completes a cycle
                // in about two seconds.
                mInvisibilityEffectUVOffset += Time.deltaTime * InvisibilityEffectSpeed;
                if (mInvisibilityEffectUVOffset > 1f)
                {
                    mInvisibilityEffectUVOffset = 0f;
                }
                foreach (var skinnedMeshRenderer in mSkinnedMeshRenderers)
                {
                    // The same value drives both the bump map offset and the height map float, so
                    // the two layers scroll together.
                    foreach (var material in skinnedMeshRenderer.materials)
                    {                          
                        var offset = new Vector2(0, mInvisibilityEffectUVOffset);
                        material.SetTextureOffset("_BumpMap", offset);
                        material.SetFloat("_OffsetYHeightMap", mInvisibilityEffectUVOffset);
                    }
                }
            }
            #endregion

            #region Bubbles

            // The previous flag is kept so that only the frame crossing from above to below
            // WaterAltitude triggers the splash, not every frame spent underwater.
            var previousAboveWater = mAboveWatter;
            mAboveWatter = transform.position.y > WaterAltitude;
            // There is no splash when no ripple system exists, when standing on a prop, or when
            // the ground is stone.
            if (previousAboveWater && !mAboveWatter && WaterRipples.Current != null && CurrentGroundProp == null && GroundType != GroundTypes.Stone)
            {
                Instantiate(EffectManager.Instance.SplashPrefab, transform.position, Quaternion.identity);
                WaterRipples.Current.CreateRippleByPosition(transform.position, 4f);
                // The dive sound is only played when no ground-move state is active.
                if (CurrentStateMoveOnGround == null)
                {
                    PlaySound(CurrentStateMoveOnGround == null ? SoundManager.Instance.DiveInWaterSplash : SoundManager.Instance.ContactAfterFallInWater, SoundManager.Instance.DiveInWaterSplashVolume, false);    
                }
            }
            #endregion
        }
        else if (mHammerHit)
        {
            // The flag is consumed at once, so one hammer event yields one sound and one impact.
            mHammerHit = false;
            if (RightHandProp != null)
            {
                if (SoundManager.Instance.HammerHit != null)
                {
                    // The integer overload of Random.Range excludes its maximum, so this picks
                    // clip 0, 1 or 2.
                    PlaySound(SoundManager.Instance.HammerHit[Random.Range(0,3)], 0.35f, false);
                }
                // The impact point is given in the prop's local space, so it follows the hammer's
                // orientation.
                Instantiate(EffectManager.Instance.TracerGunImpactPrefab, RightHandProp.transform.TransformPoint(.23f, .17f, 0f), Quaternion.identity);
            }
        }
        
        if (BoosterParticleSystem)
        {
            var module = BoosterParticleSystem.emission;
            module.enabled = BoosterActive;
            // Audio is only started or stopped when its state differs from BoosterActive, which
            // avoids restarting the clip every frame.
            if (BoosterAudioSource.isPlaying != BoosterActive)
            {
                if (BoosterActive)
                {
                    BoosterAudioSource.Play();
                }
                else
                {
                    BoosterAudioSource.Stop();
                }
            }
        }
        switch (mCurrentEffect)
        {
            case ActorEffect.None:
                break;
            case ActorEffect.LaunchHealing:
                // The target defaults to one unit above the partner's origin and is replaced by
                // the head bone when a humanoid animator provides one.
                var destination = mCurrentEffectPartner.transform.position + Vector3.up;
                if (mCurrentEffectPartner.LinkedAnimator)
                {
                    var headTransform = mCurrentEffectPartner.LinkedAnimator.GetBoneTransform(HumanBodyBones.Head);
                    if (headTransform != null)
                    {
                        destination = headTransform.position;
                    }
                }
                if (mHealingEffectGameObject == null)
                {
                    // If the healing object was destroyed elsewhere, the effect simply ends.
                    mCurrentEffect = ActorEffect.None;
                }
                else
                {
                    // The effect moves at 8 units per second. MoveTowards never overshoots, so the
                    // distance check below is eventually met.
                    mHealingEffectGameObject.transform.position = Vector3.MoveTowards(mHealingEffectGameObject.transform.position, destination, Time.deltaTime * 8f);
                    // A squared distance of 0.01 means the effect is within 0.1 units of the
                    // target.
                    if ((destination - mHealingEffectGameObject.transform.position).sqrMagnitude < .01f)
                    {
                        // Destruction is delayed 2 seconds and emission is stopped, so the
                        // particles already emitted can fade out instead of vanishing.
                        Destroy(mHealingEffectGameObject, 2f);
                        foreach (var healingStepParticleSystem in mHealingEffectGameObject.GetComponentsInChildren<ParticleSystem>())
                        {
                            healingStepParticleSystem.enableEmission = false;
                        }
                        var healedEffectGameObject = Instantiate(EffectManager.Instance.HealedEffectPrefabs);

                        // The healed particles are shaped by the partner's skinned mesh, taken
                        // from its representation object when there is one.
                        var targetSkinnedMeshRenderer = (mCurrentEffectPartner.RepresentationGameObject != null ? mCurrentEffectPartner.RepresentationGameObject.GetComponentInChildren<SkinnedMeshRenderer>() : mCurrentEffectPartner.GetComponentInChildren<SkinnedMeshRenderer>());
                        foreach (var healedStepParticleSystem in healedEffectGameObject.GetComponentsInChildren<ParticleSystem>())
                        {
                            var module = healedStepParticleSystem.shape;
                            module.skinnedMeshRenderer = targetSkinnedMeshRenderer;
                        }
                        mCurrentEffect = ActorEffect.None;
                    }
                }
                break;
        }
    }
    
    #endregion

    #region Lifecycle

    void SpawnBodyTransitionEffect()
    {
        // Each effect is pulled half a unit toward the camera so it is drawn in front of the body
        // rather than inside it.
        foreach (var transform in mTransformsForBodyTransitionEffect)
        {
            Instantiate(EffectManager.Instance.BodyTransitionEffectPrefab, transform.position - Cameraman.Instance.Camera.transform.forward * 0.5f, Quaternion.identity);
        }
    }

    #endregion

    #region Swim

    public void UpdateSwimingEffect(ref cmdCutterUpdateSwim desc)
    {
        // Ripples need the EmitWaves flag from the command and the DragHero swim mode.
        if (WaterRipples.Current != null && (desc.flags & SwimFlags.EmitWaves) != 0 && SwimMode == SwimMode.DragHero)
        {
            WaterRipples.Current.CreateRippleByPosition(transform.position, .5f);
        }

        // Bubbles are tied to the HUD's life and air values, so they stop once either reaches
        // zero.
        BubblesParticleSystem.enableEmission = (SwimFlags & SwimFlags.EmitBubles) != 0 && (SwimFlags & SwimFlags.IsUnderwater) != 0 && HUD.Instance.Life > 0 && HUD.Instance.AirLevel > 0;
        if (BubblesParticleSystem.enableEmission)
        {
            // Moving collision plane 0 to the swim water altitude keeps the bubbles colliding at
            // the surface.
            BubblesParticleSystem.collision.GetPlane(0).position = Vector3.up * SwimWaterAltitude;
        }
    }

    void EmitWave()
    {
        // Waves are only emitted while swimming at the surface. The ripple is placed 0.8 units
        // ahead and the splash 1.2 units ahead.
        if (WaterRipples.Current != null && SwimMode == SwimMode.Swim && (SwimFlags & OutcastBridge.SwimFlags.IsUnderwater) == 0)
        {
            WaterRipples.Current.CreateRippleByPosition(transform.position + transform.forward * 0.8f, 2f);
            Instantiate(EffectManager.Instance.SplashSwimPrefab, transform.position + transform.forward * 1.2f, Quaternion.identity);
        }
    }
    
    #endregion
    
    public void OnEffectTalanAnimEvent()
    {
        // Types not listed here ignore the animation event.
        switch (Type)
        {
            case ActorTypes.Slave:
            case ActorTypes.Pickaxe:
                Instantiate(EffectManager.Instance.DiggingEffectPrefabs, transform.TransformPoint(new Vector3(-0.2f, 0.2f, 1f)), Quaternion.identity);
                break;
            case ActorTypes.Priest:
                OutcastBridge.AnimationEvent();
                break;
        }
    }
    #region Cutter: Weapon

    /// <summary>
    /// Aiming is either forced by the frame countdown or implied by holding a gun other than the
    /// dart gun. It also requires not being paused (unless in single-controller fly mode) and not
    /// riding, or riding under controlled movement.
    /// </summary>
    public bool IsAimingIntention => (ForceAimingFrameDecounter > 0 || (mAimingGun != null && mAimingGun.ObjectType != ObjectTypes.DartGun)) 
                                     && (!paused || Cameraman.Instance.IsInSingleControlerFlyMode)
                                     && (RidedTwonHa == null || RidedTwonHa.CurrentStateTwonHaControledMove != null);

    /// <summary>
    /// Rolling keeps the intention but suppresses effective aiming.
    /// </summary>
    public bool IsEffectivelyAiming => IsAimingIntention && CurrentStateRoll == null;

    public void UpdatePropsFromPlugin()
    {
        // The stop runs before the start. If the gun changes from A to B while aiming, A is
        // stopped and cleared here, and B is started in the next block within the same call.
        if (!PluginState.aiming || CurrentGun != mAimingGun)
        {
            if (mAimingGun != null)
            {
                mAimingGun.AimingStop(ref PluginState);
            }
            mAimingGun = null;
        }

        if (PluginState.aiming && mAimingGun == null && CurrentGun != null)
        {
            mAimingGun = CurrentGun;
            mAimingGun.AimingStart(ref PluginState);
            if (CurrentStateAim != null)
            {
                // The aim state is notified only when a new gun begins aiming, not on every frame
                // of aiming.
                CurrentStateAim.OnAimingStart();
            }
        }
        // The laser needs both the plugin flag and effective aiming, so it turns off during a
        // roll.
        LazerActive = PluginState.lazerActive && IsEffectivelyAiming;
        CookerFiring = PluginState.coockerFiring;
        if (CurrentGun != null)
        {
            CurrentGun.OverHeating = PluginState.weaponOverHeating;
        }
        // The collider is only ever disabled here. Enabling it happens elsewhere.
        if (AimingCollider != null && !IsAimingIntention)
        {
            AimingCollider.enabled = false;
        }
        // The counter drops on every call, so a positive value forces aiming for that many calls.
        ForceAimingFrameDecounter--;
    }

    private void PostIkUpdateProps()
    {
        if (mAimingGun != null)
        {
            mAimingGun.PostIkUpdate(this);
        }
    }

    public void SetObjectInHand(Prop prop, ref cmdHumanGetOrRemoveObjectInOrFromHand descriptor)
    {
        if (prop)
        {
            #region Weapons

            // The weapon ranges are CoockerGun through CoockerGun+6 (seven types) and MachineGun
            // through MachineGun+5 (six types). Any other object is attached without becoming
            // CurrentGun.
            if ((descriptor.objectType >= ObjectTypes.CoockerGun && descriptor.objectType <= ObjectTypes.CoockerGun + 6) ||
                (descriptor.objectType >= ObjectTypes.MachineGun && descriptor.objectType <= ObjectTypes.MachineGun + 5))
            {
                CurrentGun = prop.GetComponent<Gun>();
                CurrentGun.ObjectType = descriptor.objectType;
            }
           
            #endregion
            AttachPropToHand(prop, descriptor.rightHand != 0);
        }
    }

    /// <summary>
    /// Handles are looked up for the Cutter rig for the hero and for the generic actor named "XUE",
    /// and for the Talan rig otherwise. Handle index 1 means the right hand and 0 the left.
    /// </summary>
    void SetPropLocalTransform(Prop prop, bool rightHand)
    {
        var actorType = PropHandles.ActorType.Talan;
        if (Type == ActorTypes.Hero || (Type == ActorTypes.Generic && name == "XUE"))
        {
            actorType = PropHandles.ActorType.Cutter;
        }

        var handle = prop.GetObjectHandle(actorType, rightHand ? 1 : 0);
        if (handle)
        {
            prop.transform.localRotation = handle.localRotation;
            prop.transform.localPosition = handle.localPosition;
        }
        else
        {
            prop.transform.localRotation = Quaternion.Euler(rightHand ? RightHandAttachRotation : LeftHandAttachRotation);
            // A zero PositionInHand is treated as unset, so the actor's default hand offset is
            // used instead.
            if (prop.PositionInHand == Vector3.zero)
            {
                prop.transform.localPosition = rightHand ? RightHandAttachPosition : LeftHandAttachPosition;
            }
            else
            {
                prop.transform.localPosition = prop.PositionInHand;
            }
        }
    }

    public void AttachPropToHand(Prop prop, bool rightHand = true, bool keepWorldPosition = false, bool notifyPlugin = false)
    {
        // Hand bones are resolved lazily on the first attach. If they still cannot be found, an
        // error is logged and the attach carries on.
        if (LeftHandTransform == null)
        {
            #region Initialize hand transforms
            if (LinkedAnimator)
            {
                LeftHandTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
                RightHandTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.RightHand);
            }
            if (LeftHandTransform == null)
            {
                UnityEngine.Debug.LogError(frameCounter + "> AttachPropToHand " + prop.name + " failed on actor " + name + ": Hand transforms not initialized");
            }
            
            #endregion
        }

        // Two-handed props are parented to the actor root and handed to the interaction system's
        // pickup. That pickup is skipped when the plugin is the one being notified.
        if (prop.Handles && prop.Handles.TwoHands)
        {
            prop.transform.parent = transform;
            if (!notifyPlugin && LinkedInteractionSystem)
            {
                LinkedInteractionSystem.PickupObject(prop, 0, true);    
            }
        }
        else
        {
            prop.transform.SetParent(rightHand ? RightHandTransform : LeftHandTransform, keepWorldPosition);
            // When keepWorldPosition is true, the prop stays where it was in the world instead of
            // snapping to its handle.
            if (!keepWorldPosition)
            {
                SetPropLocalTransform(prop, rightHand);
            }
            if (LinkedInteractionSystem)
            {
                LinkedInteractionSystem.OnAttachProp(prop, (rightHand ? 1 : 0));
            }
        }
        prop.OnAttachToActorHand(this, rightHand, notifyPlugin);
    }

    public void DetachPropFromHand(Prop prop, bool notifyPlugin = false)
    {
        // The prop is reparented to the shared object root, and the interaction system is told
        // which hand it left: 1 if it is RightHandProp, otherwise 0.
        if (prop)
        {
            prop.transform.parent = OutcastBridge.Instance.ObjectInstancesRoot.transform;
            if (LinkedInteractionSystem)
            {
                LinkedInteractionSystem.OnDetachProp(prop, (prop == RightHandProp ? 1 : 0));    
            }
            prop.OnDetachFromActorHand(this, notifyPlugin);
            #region Weapons

            // CurrentGun is cleared only when it is the prop being detached.
            if (CurrentGun == prop)
            {
                CurrentGun = null;
            }

            #endregion
        }
    }

    #endregion

    #region Cutter: UI

    public void ChargeGun(float charge, Transform rotatingPart, Color color, Vector3 localPosition)
    {
        // Charging is ignored while no gun is held.
        if (CurrentGun)
        {
            CurrentGun.Charge(charge, rotatingPart, color, localPosition);
        }
    }

    #endregion

    public void ChangeWeaponRepresentation(Prop prop, ref cmdChangeWeaponRepresentation descriptor)
    {
        // A new weapon representation always goes to the right hand and becomes CurrentGun.
        if (prop)
        {
            CurrentGun = prop.GetComponent<Gun>();
            AttachPropToHand(prop, true);
        }
    }

    #region Cutter: Cinematic

    private void OnFreeCameraChange()
    {
        // Held props hide their first child renderer in scope mode so they do not block the view.
        if (RightHandProp)
        {
            RightHandProp.GetComponentInChildren<Renderer>().enabled = !Cameraman.Instance.IsInScopeMode;
        }

        if (LeftHandProp)
        {
            LeftHandProp.GetComponentInChildren<Renderer>().enabled = !Cameraman.Instance.IsInScopeMode;
        } 
    }

    #endregion

    #region UI

    private void OnInitalizedByPluginUI()
    {
        // The creation time starts at float.MinValue, so any lifetime check before the first show
        // treats the HUD as long expired.
        mRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        mLastHUDCreationTime = float.MinValue;

        if (IsCutterTalanEnemy || IsImportant || Type == ActorTypes.Hero || Type == ActorTypes.FirstAnimal || Type == ActorTypes.Gamor)
        {
            mMapMarkerGameObject = Instantiate(GUIManager.Instance.MapMarkerPrefab);
            var mapMarker = mMapMarkerGameObject.GetComponent<MapMarker>();
            mapMarker.TargetTransform = transform;
            mapMarker.TargetActor = this;

            // The checks run in priority order, so an actor carrying both the wind and fire flags
            // gets the WindEssence marker. Only actors with none of these traits get Green or
            // Grey.
            if (Type == ActorTypes.Hero)
            {
                mapMarker.Type = MapMarker.Types.Player;
            }
            else if ((DramaFlags & ActorDramaFlags.WindEssence) != 0)
            {
                mapMarker.Type = MapMarker.Types.WindEssence;
            }
            else if ((DramaFlags & ActorDramaFlags.FireEssence) != 0)
            {
                mapMarker.Type = MapMarker.Types.FireEssence;
            }
            else if ((DramaFlags & ActorDramaFlags.WateEssence) != 0)
            {
                mapMarker.Type = MapMarker.Types.WateEssence;
            }
            else if ((DramaFlags & ActorDramaFlags.EarthEssence) != 0)
            {
                mapMarker.Type = MapMarker.Types.EarthEssence;
            }
            else if (Type == ActorTypes.FirstAnimal)
            {
                mapMarker.Type = MapMarker.Types.Green;
            }
            else
            {
                mapMarker.Type = MapMarker.Types.Grey;
            }

            if (IsImportant)
            {
                mExtendedMapMarkerGameObject = Instantiate(GUIManager.Instance.ExtendedMapMarkerPrefab);
                var extendedMapMarker = mExtendedMapMarkerGameObject.GetComponent<ExtendedMapMarker>();
                extendedMapMarker.LinkedActor = this;
            }
        }

        if (IsSoldier)
        {
            // The soldier HUD is created inactive, and UpdateUI toggles it by distance and fight
            // state.
            mSoldierHud = Instantiate(GUIManager.Instance.SoldierHUDPrefab).GetComponent<SoldierHUD>();
            mSoldierHud.transform.SetParent(GUIManager.Instance.ActorHUDRoot.transform, false);
            mSoldierHud.LinkedActor = this;
            mSoldierHud.gameObject.SetActive(false);
        }
    }

    private void CullUIActivity()
    {
        // The HUD is hidden and deactivated at once, and any pending delayed deactivation is
        // cancelled.
        if (mActorHud != null)
        {
            mActorHud.Hide();
            mActorHud.gameObject.SetActive(false);
            mHUDDesactivationTimeRequest = 0;
        }
    }

    private void UpdateUI()
    {
        // Nothing is updated during warm-up. Actor types flagged in mActorsWithHUD use the actor
        // HUD, and other types fall back to the soldier HUD if they have one.
        if (!WarmUp.Instance.WarmingUp)
        {
            if (mActorsWithHUD[(int)Type])
            {
                #region HUD

                // A change only counts when a previous nonzero value existed. For example, 0 then
                // 3 is not new, while 3 then 5 is.
                mHasNewRelationship = (mLastRelationship != 0 && PluginState.relationship != mLastRelationship);

                mLastRelationship = PluginState.relationship;

                if (mHasNewRelationship)
                {
                    if (mActorHud != null && mActorHud.gameObject.activeInHierarchy)
                    {   
                        // A relationship change on a visible HUD restarts its lifetime.
                        mLastHUDCreationTime = Time.time;
                    }
                }

                var distanceSquare = Utilities.DistanceSquare2D(transform.position, OutcastBridge.Instance.GetPlayerPosition());

                // Important actors become discovered when the full map is open, they are rendered,
                // and they are within 10 units (squared against 100).
                if (IsImportant && Map.Instance.FullScreenMapVisible &&
                    mRenderer.isVisible && distanceSquare < 10f * 10f)
                {
                    OutcastBridge.ActorIsDiscoveredByHero(pOActor);
                }

                if (IsActorHUDSustainable())
                {
                    if (mIsHUDAmorced || mHasNewRelationship)
                    {
                        if (mActorHud == null || !mActorHud.gameObject.activeSelf)
                        {
                            // Unimportant actors need to be in range and to respect both the
                            // global and the per-type creation intervals. Important actors only
                            // need to be in range.
                            if (mRenderer.isVisible &&
                                ((!IsImportant && distanceSquare < HUDAppearanceDistanceForUnimportantActors * HUDAppearanceDistanceForUnimportantActors && Time.time - GUIManager.Instance.LastGlobalActorHUDCreationTime > HUDMinimumTimeIntervalForUnimportantActors && Time.time - GUIManager.Instance.LastGlobalActorHUDCreationTimePerType[(int)Type] > HUDMinimumTimeIntervalForSameType) ||
                                (IsImportant && distanceSquare < HUDAppearanceDistanceImportantActors * HUDAppearanceDistanceImportantActors)))
                            {
                                ShowActorHUDIfPossible();
                            }
                        }
                    }
                }

                if (mActorHud != null && mActorHud.gameObject.activeSelf && mHUDDesactivationTimeRequest == 0f)
                {
                    // Hiding happens in two stages: Hide starts the disappearance, and
                    // deactivation follows after HUDDisappearanceEffectDurration.
                    if (!IsActorHUDSustainable() || Time.time - mLastHUDCreationTime > (IsImportant ? HUDLifeDurationeForImportantActors : HUDLifeDurationeForUnimportantActors))
                    {
                        mActorHud.Hide();
                        mHUDDesactivationTimeRequest = Time.time + HUDDisappearanceEffectDurration;
                    }
                }
                if (mHUDDesactivationTimeRequest != 0f && Time.time > mHUDDesactivationTimeRequest)
                {
                    mHUDDesactivationTimeRequest = 0f;
                    mActorHud.gameObject.SetActive(false);
                }
                // Moving beyond the re-arming distance lets the HUD show again.
                // ShowActorHUDIfPossible disarms it.
                if (distanceSquare > HUDReamorcingDistance * HUDReamorcingDistance)
                {
                    mIsHUDAmorced = true;
                }
                #endregion
            }
            else if (mSoldierHud != null)
            {
                #region Fight
                // The soldier HUD is shown only near the camera and only while fighting or dead.
                mSoldierHud.gameObject.SetActive((transform.position - Cameraman.Instance.Camera.transform.position).sqrMagnitude < MaximumSoldierHUDDistanceFromCamera * MaximumSoldierHUDDistanceFromCamera && (PluginState.isFighting || IsDead));
                #endregion
            }
        }
    }

    private void OnDestroyUI()
    {
        if (mActorHud != null)
        {
            Destroy(mActorHud.gameObject);
        }

        if (mSoldierHud != null)
        {
            Destroy(mSoldierHud.gameObject);
        }

        if (mMapMarkerGameObject != null)
        {
            DestroyObject(mMapMarkerGameObject);
        }

        if (mExtendedMapMarkerGameObject != null)
        {
            DestroyObject(mExtendedMapMarkerGameObject);
        }
    }

    public void ShowActorHUDIfPossible()
    {
        // The check passes forceImportant, so the 10-second gap between important HUDs does not
        // block an explicit show. Showing is also blocked shortly after the pie menu closes.
        if (IsActorHUDSustainable(true) && Time.time - PieMenu.Instance.LastHideTime > MinimumShowDelayAfterPieMenu)
        {
            if (mActorHud == null)
            {
                var go = Instantiate(GUIManager.Instance.ActorHUDPrefab);
                go.transform.SetParent(GUIManager.Instance.ActorHUDRoot.transform, false);
                mActorHud = go.GetComponent<ActorHUD>();
                mActorHud.LinkedActor = this;
            }
            else
            {
                mActorHud.gameObject.SetActive(true);
            }
            // Reactivating within MinimumTimeIntervalBetweenShowActorHUD leaves the object active
            // without calling Show or updating any timestamps.
            if (Time.time - mActorHud.LastShowTime > MinimumTimeIntervalBetweenShowActorHUD)
            {
                mActorHud.Show();
                mIsHUDAmorced = false;
                mHUDDesactivationTimeRequest = 0f;
                // The chained assignment stamps the actor, global and per-type times with the same
                // value, which UpdateUI later compares against.
                mLastHUDCreationTime = GUIManager.Instance.LastGlobalActorHUDCreationTime = GUIManager.Instance.LastGlobalActorHUDCreationTimePerType[(int)Type] = Time.time;
                if (IsImportant)
                {
                    // This stamp is the one the 10-second rule in IsActorHUDSustainable checks for
                    // all actors.
                    GUIManager.Instance.LastGlobalImportantActorHUDCreationTime = Time.time;
                }
            }
        }
    }

    private bool IsActorHUDSustainable(bool forceImportant = false) 
    {
        // The actor must be farther from the HUD camera than the camera's squared 2D distance from
        // the player, or farther than 2 units, and the plugin camera must be third-person.
        var distanceSquare = Utilities.DistanceSquare2D(transform.position, GUIManager.Instance.HUDCameraGameObject.transform.position);
        var isInValidActorRegion = (distanceSquare > Cameraman.Instance.Square2DDistanceFromPlayer || distanceSquare > 4f) && Cameraman.Instance.StateInPlugin == CameraState.ThirdPerson;
        if (isInValidActorRegion)
        {
            // The actor must also lie in front of the camera by more than
            // MinimumActorHUDDistanceFromCamera along its local z.
            isInValidActorRegion = Cameraman.Instance.Camera.transform.InverseTransformPoint(transform.position).z > MinimumActorHUDDistanceFromCamera;
        }
        // Beyond position, at least one essence flag is required, and the GUI, fly mode,
        // cinematics, map, pie menu and hero aiming must all be off. The camera must be idle and
        // below the Dialogue state. Finally, unimportant actors need a new relationship or 10
        // seconds since the last important HUD.
        return isInValidActorRegion && (DramaFlags & (ActorDramaFlags.WateEssence | ActorDramaFlags.FireEssence | ActorDramaFlags.WindEssence | ActorDramaFlags.EarthEssence)) != 0 &&
            !DebugSettings.Instance.RemoveGUI &&
            !Cameraman.Instance.IsInFlyMode &&
            !Cameraman.Instance.IsInCinematic &&
            !Map.Instance.FullScreenMapVisible &&
            !PieMenu.Instance.IsActive &&
            !Cutter.IsAimingIntention &&
            Cameraman.Instance.State == Cameraman.States.Idle &&
            Cameraman.Instance.StateInPlugin < CameraState.Dialogue &&
            (
             mHasNewRelationship ||
             IsImportant || forceImportant || Time.time - GUIManager.Instance.LastGlobalImportantActorHUDCreationTime > 10f);
    }

    #endregion
}
