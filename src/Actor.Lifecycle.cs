/*
 * Runs an actor's lifecycle on the Unity side. OnInitalizedByPlugin performs the one-time setup:
 * it sets flags and layers, runs the actions, effects and UI initializers, picks a material
 * variation, and gives the hero a separate smoothed representation object. Enable and the
 * OnEnable/OnDisable callbacks switch activity children and animation contexts with the
 * GameObject's active state. Each frame, Update either culls an actor that has stopped getting
 * updates or smooths the representation, swaps the hero's body meshes, and then calls the actions,
 * anims, UI and effects updates in that order. Static layer masks, pause handling and read-only
 * views of PluginState complete the partial class.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using ActorTypes = OutcastBridge.ActorTypes;

public partial class Actor : MonoBehaviour
	{
        /// <summary>
        /// Setup order matters here. Flags come first, then components are enabled, then the
        /// sub-initializers run, and only after that are the material variation and the hero-only
        /// representation objects created.
        /// </summary>
        public void OnInitalizedByPlugin()
        {
            // Must run before OnInitalizedByPluginActions, which branches on UseMecanim to choose
            // between the IK/animator setup and the plain capsule-and-kinematic-rigidbody setup.
            SetMecanimAndPluginFlags(UseMecanim, DrivenByPlugin);

            //For easy acess from other object scripts
            
            if (Type == ActorTypes.Gorgor) Gorgor = this;
            else if (Type == ActorTypes.Ventilop) Ventilope = this;
            else if (name == "marion") Marion = this;
            else if (name == "kroax") Kroax = this;

            // Enable 'Script' component
            enabled = true;

            // Unity's object bool test is false for a missing or destroyed Animator, so actors
            // without one skip this step.
            if (LinkedAnimator)
            {
                // Enable 'Animator' component
                LinkedAnimator.enabled = true;
            }

            // Runs after the Animator has been enabled, so a FirstAnimal that starts inside a
            // cinematic gets its plugin-driven animations switched off again.
            if (Type == ActorTypes.FirstAnimal && IsInCinematic) EnableAnimationsFromPlugin(false);

            // IsEnabled mirrors the component state here, which is true at this point; Enable
            // keeps it in step with later activation changes.
            IsEnabled = enabled;

            // Get skinned mesh renderers
            mSkinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            // Set actor layer
            if (gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // Only actors still on the Default layer are moved, so a layer set on the prefab
                // is kept.
                gameObject.layer = LayerMask.NameToLayer("Actors");
            }

            // Actions initialization goes first; it creates the collider, rigidbody, IK targets,
            // navigator and footstep tables that later per-frame code reads.
            OnInitalizedByPluginActions();
            OnInitalizedByPluginEffects();
            OnInitalizedByPluginUI();

			//HACK
			if (name == "vit_for_shamaz") ObjectInstance.activityCullingEnabled = false;

			// The whole material-variation block is skipped for this one name, so that actor keeps
			// its authored materials.
			if (name != "vit_hunter")
            {
                // The lookup is built on first use and reused by later actors. Keys are
                // lower-cased material names, and the first material seen for a key wins.
                if (PerTalanNameMaterials == null)
                {
                    PerTalanNameMaterials = new Dictionary<string, Material>();
                    // SpecialVariation names
                    foreach (Material mat in OutcastBridge.Instance.ActorTextureVariations.PerTalanNameMaterials)
                    {
                        // The global list is merged before the world-specific one. If both hold a
                        // material named "Foo", the global one stays under key "foo" and the world
                        // one is ignored.
                        if (!PerTalanNameMaterials.ContainsKey(mat.name.ToLower())) PerTalanNameMaterials.Add(mat.name.ToLower(), mat);
                    }
                    // World-specific materials are merged only when a WorldSpecifics instance
                    // exists and its list is non-empty.
                    if (WorldSpecifics.Instance != null && WorldSpecifics.Instance.ActorTextureVariations.PerTalanNameMaterials != null && WorldSpecifics.Instance.ActorTextureVariations.PerTalanNameMaterials.Count > 0)
                    {
                        foreach (Material mat in WorldSpecifics.Instance.ActorTextureVariations.PerTalanNameMaterials)
                        {
                            if (!PerTalanNameMaterials.ContainsKey(mat.name.ToLower())) PerTalanNameMaterials.Add(mat.name.ToLower(), mat);
                        }
                    }
                }
                // Priority for picking a material: a match on the lower-cased NameId, then a match
                // on the lower-cased object name, then names containing "_ammo", then type-based
                // variations.
                Material newMat = null;
                // SpecialVariation names
                var lname = NameId.ToString().ToLower();
                // Example: an actor whose NameId lower-cases to "foo" gets the material keyed
                // "foo", even if its GameObject name differs.
                if (PerTalanNameMaterials.ContainsKey(lname))
                {
                    newMat = PerTalanNameMaterials[lname];
                }
                else if (PerTalanNameMaterials.ContainsKey(name.ToLower()))
                {
                    newMat = PerTalanNameMaterials[name.ToLower()];
                }
                else if (!string.IsNullOrEmpty(name) && name.Contains("_ammo"))
                {
                    // Name-based fallback used before any type-based choice. Because of the
                    // else-if chain, it only applies when neither name lookup matched.
                    newMat = OutcastBridge.Instance.ActorTextureVariations.RecreatorsVariation;
                }
                else
                {
                    // Random variation
                    List<Material> nonSpecialVariations = null;
                    // World-specific variations are used only when a WorldSpecifics instance
                    // exists. The Soldier switch below reads OutcastBridge lists and runs either
                    // way.
                    if (WorldSpecifics.Instance)
                    {
                        switch (Type)
                        {
                            // Types given a list here get a random pick at the end. Types given
                            // newMat directly keep nonSpecialVariations null, so their material is
                            // not overwritten later.
                            case ActorTypes.Farmer: nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.FarmersRandomVariations; break;
                            case ActorTypes.Trader:
                                // A trader inside a cinematic gets no variation and keeps its
                                // current material.
                                if (!IsInCinematic)
                                {
                                    // Transform.Find checks for a child called FatTrader_Skin; its
                                    // presence selects the fat-trader list instead of the regular
                                    // one.
                                    if (transform.Find("FatTrader_Skin")) nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.FatTraderRandomVariations;
                                    else nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.TraderRandomVariations;
                                }
                                break;
                            case ActorTypes.Slave: nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.SlavesRandomVariations; break;
                            case ActorTypes.Beggar: newMat = WorldSpecifics.Instance.ActorTextureVariations.BeggarsVariation; break;
                            case ActorTypes.WeaponTrader: newMat = WorldSpecifics.Instance.ActorTextureVariations.WeaponTraderVariation; break;
                            // A bartender with a FatTrader_Skin child gets no direct material and
                            // keeps its own.
                            case ActorTypes.Bartender: if (!transform.Find("FatTrader_Skin")) newMat = WorldSpecifics.Instance.ActorTextureVariations.BarTenderVariation; break;
                            case ActorTypes.Artist: newMat = WorldSpecifics.Instance.ActorTextureVariations.ArtistVariation; break;
                            // Rowers are given the same single material as artists.
                            case ActorTypes.Rower: newMat = WorldSpecifics.Instance.ActorTextureVariations.ArtistVariation; break;
                            case ActorTypes.Fisher: nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.FishersRandomVariations; break;
                            case ActorTypes.Rebel: nonSpecialVariations = WorldSpecifics.Instance.ActorTextureVariations.RebelsRandomVariations; break;
                        }
                    }
                    // This switch is independent of WorldSpecifics, so soldiers are styled even
                    // when no world instance exists.
                    switch (Type)
                    {
                        case ActorTypes.Soldier:
                            {
                                // A Palette value from 11 to 15 inclusive takes precedence over
                                // every name prefix. Each prefix test needs a name strictly longer
                                // than the prefix, so a name equal to "spat" does not match the
                                // "spat" branch.
                                if (Palette >= 11 && Palette <= 15) nonSpecialVariations = OutcastBridge.Instance.ActorTextureVariations.EliteSoldierRandomVariations;
                                else if (name.Length > 4 && name.Substring(0, 4) == "ssit") nonSpecialVariations = OutcastBridge.Instance.ActorTextureVariations.SiteSoldierRandomVariations;
                                else if (name.Length > 3 && name.Substring(0, 3) == "sup") nonSpecialVariations = OutcastBridge.Instance.ActorTextureVariations.SupervisorSoldierRandomVariations;
                                else if (name.Length > 4 && name.Substring(0, 4) == "spat")
                                {
                                    nonSpecialVariations = OutcastBridge.Instance.ActorTextureVariations.PatrolSoldierRandomVariations;
                                }
                                else if (name.Length > 9 && name.Substring(0, 9) == "convoydef") nonSpecialVariations = OutcastBridge.Instance.ActorTextureVariations.ConvoyDefenceSoldierRandomVariations;
                                else if (name.Length > 11 && name.Substring(0, 11) == "convoybipod") newMat = OutcastBridge.Instance.ActorTextureVariations.ConvoyDriverSoldierVariation;
                            }
                            break;
                    }
                    // Random.Range with int arguments excludes the maximum. For a list of 3, it
                    // returns index 0, 1 or 2. A null or empty list leaves newMat unchanged.
                    if (nonSpecialVariations != null && nonSpecialVariations.Count > 0) newMat = nonSpecialVariations[UnityEngine.Random.Range(0, nonSpecialVariations.Count)];
                }
                // When no material was chosen, the renderers keep what they already have.
                if (newMat != null)
                {
                    foreach (var skin in mSkinnedMeshRenderers)
                    {
                        // Every skinned mesh renderer gathered earlier in this method receives the
                        // same material.
                        skin.material = newMat;
                    }
                }
            }

            // Below components added for hero only
            if (Type == ActorTypes.Hero)
            {
                // The representation is created as a root object, not as a child of the actor.
                // Update moves it each frame, OnShowDialog reparents it, and OnDestroy destroys it
                // explicitly.
                RepresentationGameObject = new GameObject("CutterRepresentation");
                RepresentationGameObject.transform.position = transform.position;
                RepresentationGameObject.transform.rotation = transform.rotation;
                RepresentationGameObject.layer = LayerMask.NameToLayer("Player");
                // The ground-interpenetration transform is moved under the representation with a
                // zero local offset, so it follows the smoothed position instead of the physics
                // one.
                TransformForGroundInterpenetrations.parent = RepresentationGameObject.transform;
                TransformForGroundInterpenetrations.localPosition = Vector3.zero;
                TransformForGroundInterpenetrations.localRotation = Quaternion.identity;
                TransformForGroundInterpenetrations.gameObject.layer = LayerMask.NameToLayer("Player");
                // Renderers are collected after the reparenting step, so the list includes those
                // under TransformForGroundInterpenetrations.
                RepresentationRenderers = RepresentationGameObject.GetComponentsInChildren<Renderer>();

                // While a dialog is shown, OnShowDialog parents the representation to the actor.
                Cameraman.OnShowDialogEvent += OnShowDialog;
            }
		}

        // Custom version of SetActive.
        // When the Actor component is enabled updates will get added to Unity's update order list.
        // When the Actor component is diabled updates will get removed from Unity's update order list.
        // Since update order ordering is done on a flat list that works just like the script execution
        // order inspection settings, adding and removing actor updates frequently trashes this ordering.
        // See https://docs.unity3d.com/Manual/class-ScriptExecution.html
        // Also note that reordering update orders triggers Behaviour's internal script caching mechanism
        // which further increases the performance hit of doing this.
        //
        // The new methodology uses the game object's hierarchy accessors to achieve Unity's regular
        // SetActive functionality but keeping the Unity components enabled and hence the cost of update
        // order ordering shifting to a minimum when using this.
        //
        // The main advantage is that children components' awake, start, and update calls get executed in
        // the same order they appear in the hierarchy inspector.
        //
        // Warning: ctors of actors will not get called implicitly, I haven't found any other simple solution
        // for that problem.
        public void Enable(bool enable)
        {
            // During warm-up, a deactivation request for the ridden Twon-Ha is ignored. Activation
            // requests and all other actors always go through.
            if (WarmUp.Instance.WarmingUp && enable == false && IsRided)
            {
                // Do not make the Twon-Ha supporting the Player inactive while starting the game
                return;
            }

            // Changing the active state makes Unity call OnEnable or OnDisable below, and those
            // update the activity children and animation contexts.
            gameObject.SetActive(enable);
            // Tracks the requested state, which can differ from activeInHierarchy when a parent
            // object is inactive.
            IsEnabled = enable;
        }

        /// <summary>
        /// The representation is a root object and the overridden controller is a separate asset
        /// instance, so neither is removed along with this GameObject. Both are destroyed here.
        /// </summary>
        void OnDestroy()
        {
            OnDestoryActions();
            OnDestroyUI();

            if (RepresentationGameObject) Destroy(RepresentationGameObject);

            if (mOverridenAnimController) DestroyObject(mOverridenAnimController);
        }

        /// <summary>
        /// Mirrors OnDisable. Activity children are reactivated and their DesactivatedByParentActor
        /// flag is cleared, then non-hero animation contexts are refreshed. Two requests are raised
        /// to reset position filtering and snap to ground; code outside this method consumes them.
        /// </summary>
        void OnEnable()
        {
            // The list stays null until AddActivityChild is first called.
            if (ActivityChilds != null)
            {
                foreach (var child in ActivityChilds)
                {
                    // Destroyed children left in the list fail Unity's null test and are skipped.
                    if (child)
                    {
                        child.SetActive(true);
                        var childActor = child.GetComponent<Prop>();
                        if (childActor) childActor.DesactivatedByParentActor = false;
                    }
                }
            }
            if (Type != ActorTypes.Hero)
            {
                // Heroes are excluded, and their animation contexts are not refreshed here.
                if (PrimaryAnimContext != null) PrimaryAnimContext.Refresh(this);
                if (SecondaryAnimContext != null) SecondaryAnimContext.Refresh(this);
            }
            mResetPluginPositionFilteringRequest = true;
            mSnapToGroundRequest = true;
        }

        /// <summary>
        /// Deactivates each activity child and marks it as disabled by this actor, so the children
        /// follow the actor's culling.
        /// </summary>
        void OnDisable()
        {
            if (ActivityChilds != null)
            {
                foreach (var child in ActivityChilds)
                {
                    if (child)
                    {
                        child.SetActive(false);
                        var childActor = child.GetComponent<Prop>();
                        if (childActor) childActor.DesactivatedByParentActor = true;
                    }
                }
            }
            if (Type != ActorTypes.Hero)
            {
                // The contexts are flagged rather than cleared; OnEnable calls Refresh on the same
                // contexts when the actor comes back.
                if (PrimaryAnimContext != null) PrimaryAnimContext.isAnimatorDisabled = true;
                if (SecondaryAnimContext != null) SecondaryAnimContext.isAnimatorDisabled = true;
            }
            // Hides the HUD so it does not stay on screen while the actor is inactive.
            if (mActorHud) mActorHud.Hide();
        }

        /// <summary>
        /// The list is created on first use. Nothing stops the same child from being added twice,
        /// and List.Remove drops only the first occurrence.
        /// </summary>
        public void AddActivityChild(GameObject child)
        {
            if (ActivityChilds == null) ActivityChilds = new List<GameObject>();
            ActivityChilds.Add(child);
        }
        public void RemoveActivityChild(GameObject child)
        {
            if (ActivityChilds != null) ActivityChilds.Remove(child);
        }
		
		/// <summary>
		/// The culling test runs first. If the actor is deactivated, nothing else runs this frame;
		/// otherwise the representation and hero bodies are updated before the sub-system updates.
		/// </summary>
		void Update()
		{
		  // Because && binds tighter than ||, this reads "paused, or (warm-up exists and is
		  // running)". The timestamp is refreshed so paused time does not count toward culling,
		  // and the frame then goes on without returning.
		  if (OutcastBridge.paused || WarmUp.Instance && WarmUp.Instance.WarmingUp)
		  {
		    LastInstancesUpdateTime = Time.time;
		  }
		  else if (transform.position == Vector3.zero
		        || PluginState.definetlyDisabled || !DebugSettings.Instance.CinematicRecording && !IsInCinematic && Type != ActorTypes.Hero && ObjectInstance.activityCullingEnabled
		        && !Cameraman.Instance.IsPausedInFlyMode
		        && Cameraman.Instance.StateInPlugin < Cameraman.CameraStates.Man1 && LastInstancesUpdateTime != 0.0f && ObjectInstance.rootContainer.gameObject.activeSelf
		        && (Time.time - LastInstancesUpdateTime > TimeBeforeDesactivationIfNotUpdated || IsSleeping))
		  {
		    // The culling condition is true at the world origin, when PluginState is marked
		    // definitely disabled, or when every remaining check holds. Those checks include a
		    // non-zero last-update time, an active root container, and either sleeping or more
		    // than TimeBeforeDesactivationIfNotUpdated seconds since the last update. For example,
		    // with a threshold of 2, a last update at 10.0 and a current time of 12.5, the actor
		    // is culled.
		    Enable(false);
		    CullUIActivity();
		    return;
		  }

		  // Only the hero gets a representation object, and smoothing stops during cinematics.
		  if (RepresentationGameObject && !IsInCinematic)
		  {
		    // Snapping representation for humanoid to avoid ground interp
		    if (IsRiding || IsGrabbed || CurrentStateClimbLedge != null ||
		        (RepresentationGameObject.transform.position - transform.position).sqrMagnitude > 25.0f)
		    {
		      // no filtering
		      FilteredPhysicsPosition = transform.position;
		      // Snapping applies while riding, grabbed, climbing a ledge, or more than 5 units
		      // away (25 is 5 squared). Zeroing the velocity makes the next SmoothDamp start from
		      // rest.
		      mRepresentationFilteringVelocity = Vector3.zero;
		      // An attached hero does not write its representation position here.
		      if (!IsAttached || Type != ActorTypes.Hero) RepresentationGameObject.transform.position = FilteredPhysicsPosition;
		    }
		    else
		    {
		      // When aiming starts or stops, the damping velocity is reset, so the change in
		      // smoothing time does not carry over old momentum.
		      if (mWasAiming != IsEffectivelyAiming) mRepresentationFilteringVelocity = Vector3.zero;

		      // Adapt filtering speed to context
		      float positionFilteringTime;
		      // Hack for Twon-Ha and Apelag
		      if (Type == ActorTypes.FirstAnimal)
		      {
		        // FirstAnimal actors use their own filtering time, whether or not they stand on a
		        // ground prop.
		        positionFilteringTime = TwoHaRepresentationFilteringTime;
		      }
		      else
		      {
		        // A different filtering time is used while the actor stands on a ground prop.
		        positionFilteringTime = CurrentGroundProp != null ? RepresentationFilteringTimeOnPlattform : RepresentationFilteringTime;
		      }

		      // While aiming, the damping time is multiplied by 1.5. For example, 0.1 becomes
		      // 0.15, so the representation trails the physics position more slowly.
		      FilteredPhysicsPosition = Vector3.SmoothDamp(FilteredPhysicsPosition, transform.position, ref mRepresentationFilteringVelocity,
		        positionFilteringTime * (IsEffectivelyAiming ? 1.5f : 1.0f));
		      RepresentationGameObject.transform.position = FilteredPhysicsPosition;
		    }

		    // Only position is smoothed; rotation is copied directly each frame.
		    RepresentationGameObject.transform.rotation = transform.rotation;
		  }
		  // Stored after filtering so that next frame's comparison detects a change in aiming.
		  mWasAiming = IsEffectivelyAiming;

		  if (Type == ActorTypes.Hero)
		  {
		    // The high-resolution body is used only while equipped and during a dialog, a camera
		    // close-up, or the onboard panel's animation.
		    bool hiResBodyCondition = !IsUnequiped 
        && (IsInDialog || Cameraman.Instance.IsInCloseUp || OnboardComputer.Instance.MainPanelInOutAnimation.gameObject.activeInHierarchy);
		

		    // When all three bodies exist, exactly one is active. Unequipped shows only
		    // UnequipedBody; otherwise the high-resolution and standard bodies alternate on the
		    // condition.
		    if (StandardResolutionBody) StandardResolutionBody.SetActive(!hiResBodyCondition && !IsUnequiped);
		    if (HighResolutionBody) HighResolutionBody.SetActive(hiResBodyCondition);

		    
		    if (UnequipedBody)
		    {
		      UnequipedBody.SetActive(IsUnequiped);

		      // Equipment pieces are toggled only when an unequipped body exists, and they are
		      // hidden while unequipped.
		      if (Equipment != null)
		      {
		        foreach (var piece in Equipment)
		        {
		          piece.SetActive(!IsUnequiped);
		        }
		      }
		    }
		  }

		  // The sub-system updates run in this order every frame that is not culled, including
		  // paused frames.
		  UpdateActions();
		  UpdateAnims();
		  UpdateUI();
		  UpdateEffects();
		}
		
		 /// <summary>
		 /// Forwards a plugin-side update to the props, actions and effects handlers, in that
		 /// order.
		 /// </summary>
		 public void UpdateFromPlugin()
        {
            UpdatePropsFromPlugin();
            UpdateActionsFromPlugin();
            UpdateEffectsFromPlugin();
        }


        /// <summary>
        /// Setting Transform.parent keeps the world position. During a dialog the representation
        /// moves rigidly with the actor; afterwards it is detached so Update's smoothing controls
        /// it again.
        /// </summary>
        void OnShowDialog(bool show)
        {
            if (RepresentationGameObject)
            {
                if (show) RepresentationGameObject.transform.parent = transform;
                else RepresentationGameObject.transform.parent = null;
            }
        }


        /// <summary>
        /// This property and the next three return PluginState values unchanged.
        /// </summary>
        public Vector3 AimingEulerFromPlugin
        {
            get { return PluginState.aimingRotation; }
        }

        public bool IsOutOfWorldLimits
        {
            get { return PluginState.isOutOfWorldLimits; }
        }
        public bool IsInDialog
        {
            get { return PluginState.isInDialog; }
        }

        public bool Saying
        {
            get { return PluginState.saying; }
        }

        public bool IsAttached
        {
            // A parent that is only the instances root container does not count as attached.
            get { return (transform.parent != null && transform.parent != ObjectInstance.rootContainer); }
        }

        public float GroundInterpenetrationFromPlugin
        {
            get
            {
                // Pas de noclip pour pnj
                if (IsHologram || Type == ActorTypes.HeroHolo) return 0;
                    
                // Every other actor reports the plugin's interpenetration value.
                return PluginState.groundInterpenetration;
            }
        }

        public OutcastBridge.GroundTypes GroundType
        {
            // A ground type set for the area overrides the one reported by PluginState.
            get { return (AreaGroundType != OutcastBridge.GroundTypes.None) ? AreaGroundType : PluginState.groundType; }
        }
		
		/// <summary>
		/// The speed is divided by 4 and capped at 1; it is never negative. For example, 2 m/s
		/// gives 0.5 and 6 m/s gives 1.
		/// </summary>
		public float NormalizedSpeed
        {
            get
            {
                var speed = LinkedRigidbody.velocity.magnitude / 4;
                if (speed > 1) speed = 1;
                return speed;
            }
        }

        public float ForwardSpeed
        {
            // The velocity is projected onto the actor's local forward axis, so moving backward is
            // negative. It returns 0 when there is no rigidbody.
            get { return LinkedRigidbody ? transform.InverseTransformVector(LinkedRigidbody.velocity).z : 0; }
        }

        public float NormalizedForwardSpeed
        {
            get
            {
                // Only the upper end is clamped. For example, -8 gives -2, which is passed through
                // as is.
                var speed = ForwardSpeed / 4;
                if (speed > 1) speed = 1;
                return speed;
            }
        }

        public float NormalizedFiteredForwardSpeed
        {
            get
            {
                // Same scaling as NormalizedForwardSpeed, applied to the filtered speed.
                var speed = FilteredForwardSpeed / 4;
                if (speed > 1) speed = 1;
                return speed;
            }
        }

        public bool IsRiding
        {
            // True on the rider. IsRided is the mount-side check against the hero's ridden
            // Twon-Ha.
            get { return RidedTwonHa != null; }
        }

        public bool IsRided
        {
            get { return Cutter.RidedTwonHa == this; }
        }

        public bool IsUsingLeftHandObjectToInteract
        {
            get
            {
                // These three actions count as interactions that use the left-hand object.
                return CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Insert ||
                    CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Take ||
                    CurrentUnityPrimaryAction == OutcastBridge.HumanActions.PushDoor;
            }
        }

        public bool IsInteractingWithFrontProp
        {
            // Adds button pushing and blowing to the left-hand interactions.
            get { return IsUsingLeftHandObjectToInteract || CurrentUnityPrimaryAction == OutcastBridge.HumanActions.PushButton || CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Blow; }
        }

        bool DynamicLowCpuMode
        {
            // True under global low-CPU mode, when the actor is more than 15 units from the camera
            // (225 is 15 squared), or while the hero is under attack.
            get { return Loader.Instance.LowCpuMode || (transform.position - Cameraman.Instance.Camera.transform.position).sqrMagnitude > 225.0f || Cutter.PluginState.isUnderAttack; }
        }

        /// <summary>
        /// Builds the shared layer masks as a coroutine, then runs the animation static setup to
        /// completion before finishing. Later setup such as the grounder layers reads these masks.
        /// </summary>
        public static IEnumerator StaticInitialization()
        {
            // The ground mask includes Tents and Carts. The obstacle mask below drops both.
            GroundLayerMask = LayerMask.GetMask(new string[]
            {
                "Static Environment - far clipping",
                "Static Environment - medium clipping",
                "Static Environment - close clipping",
                "Static Environment - very close clipping",
                "Static Environment - ignored by carts",
                "Static Environment - indoor",
                "Player blocker ignored by camera",
                "Ignored by bullets",
				"Tents",
                "Props",
                "Carts",
            });

            StaticObstaclesLayerMask = LayerMask.GetMask(new string[]
            {
                "Static Environment - far clipping",
                "Static Environment - medium clipping",
                "Static Environment - close clipping",
                "Static Environment - very close clipping",
                "Static Environment - ignored by carts",
                "Static Environment - indoor",
                "Player blocker ignored by camera",
                "Ignored by bullets",
                "Props",
            });
			
			// This mask adds Actors, Monsters and Carts to the obstacle layers.
			GetAltLayerMask = LayerMask.GetMask(new string[]
			{
				"Static Environment - far clipping",
				"Static Environment - medium clipping",
				"Static Environment - close clipping",
				"Static Environment - very close clipping",
				"Static Environment - ignored by carts",
				"Static Environment - indoor",
				"Player blocker ignored by camera",
				"Ignored by bullets",
				"Props",
				"Actors",
                "Monsters",
                "Carts",
			});

            // The nav-mesh mask contains only the environment, blocker and bullet-ignoring layers,
            // without Props.
            StaticNavMeshLayerMask = LayerMask.GetMask(new string[]
            {
                "Static Environment - far clipping",
                "Static Environment - medium clipping",
                "Static Environment - close clipping",
                "Static Environment - very close clipping",
                "Static Environment - ignored by carts",
                "Player blocker ignored by camera",
                "Ignored by bullets",
                "Static Environment - indoor",
            });

            // The surrounding mask selects actors and props; the punch mask below selects actors
            // only.
            SurroundingLayerMask = LayerMask.GetMask(new string[]
            {
                "Actors",
                "Props",
            });

            PunchLayerMask = LayerMask.GetMask(new string[]
            {
                "Actors",
            });

            // Yielding an IEnumerator inside a Unity coroutine runs it fully before this one
            // resumes.
            yield return StaticInitializationForAnims();
        }

        /// <summary>
        /// Mecanim actors wire up the animator, IK and ragdoll. The others get a plain capsule and
        /// a kinematic rigidbody. After either branch, navigation, footsteps and the animator data
        /// are set up.
        /// </summary>
        public void OnInitalizedByPluginActions()
        {
            if (UseMecanim)
            {
                OnPositionSetted();
                mMainCollider = GetComponent<CapsuleCollider>();

                // Disable other animators
                foreach (Animator animator in GetComponentsInChildren<Animator>())
                {
                    // Only LinkedAnimator stays enabled; any other Animator in the children is
                    // turned off.
                    if (animator != LinkedAnimator) animator.enabled = false;
                }

                LinkedRigidbody = GetComponent<Rigidbody>();

                // Only the hero uses managed IK.
                ManagedIK = Type == ActorTypes.Hero;

                LinkedGrounderFBBIK = GetComponent<GrounderFBBIK>();
                LinkedFullBodyBipedIk = GetComponent<FullBodyBipedIK>();
                LinkedAimIk = GetComponent<AimIK>();
                LinkedLookAtIk = GetComponent<LookAtIK>();

                // IK
                ActiveStates = new List<StateBase>();
                if (LinkedAimIk)
                {
                    // The IK targets are separate objects under a shared root that is created once
                    // beneath NonResidentInstancesRoot. They are not children of the actor, so
                    // they are not deactivated with it.
                    LinkedAimIk.solver.target = new GameObject("Aim Target").transform;
                    LinkedAimIk.solver.poleTarget = new GameObject("Aim PoleTarget").transform;
                    if (mAimPoleLookAtTargetsRoot == null)
                    {
                        mAimPoleLookAtTargetsRoot = new GameObject("Aim pole & look ar target instances").transform;
                        mAimPoleLookAtTargetsRoot.parent = OutcastBridge.Instance.NonResidentInstancesRoot.transform;
                    }
                    LinkedAimIk.solver.target.parent = mAimPoleLookAtTargetsRoot;
                    LinkedAimIk.solver.poleTarget.parent = mAimPoleLookAtTargetsRoot;
                    if (Type != ActorTypes.Hero)
                    {
                        // Hidden in the hierarchy for non-heroes, which keeps the editor view
                        // readable.
                        LinkedAimIk.solver.target.hideFlags = HideFlags.HideInHierarchy;
                        LinkedAimIk.solver.poleTarget.hideFlags = HideFlags.HideInHierarchy;
                    }
                }
                if (LinkedLookAtIk)
                {
                    LinkedLookAtIk.solver.target = new GameObject("Lookat Target").transform;
                    LinkedLookAtIk.solver.target.parent = mAimPoleLookAtTargetsRoot;
                    if (Type != ActorTypes.Hero)
                    {
                        LinkedLookAtIk.solver.target.hideFlags = HideFlags.HideInHierarchy;
                    }
                    // The starting body and head weights are kept so they can be restored after
                    // they are changed.
                    mInitialLookAtBodyWeight = LinkedLookAtIk.solver.bodyWeight;
                    mInitialLookAtHeadWeight = LinkedLookAtIk.solver.headWeight;
                }

                mPuppetRagdoll = GetComponent<Ragdoll>();

                if (LinkedFullBodyBipedIk && IsHuman)
                {
                    LinkedInteractionSystem = GetComponent<ActorInteractionSystem>();
                    // Humans with a full-body biped IK always end up with an interaction system,
                    // which is added if absent.
                    if (LinkedInteractionSystem == null) LinkedInteractionSystem = gameObject.AddComponent<ActorInteractionSystem>();
                }

                if (LinkedGrounderFBBIK && Type != ActorTypes.Hero)
                {
                    // A non-hero keeps the grounder running only outside low-CPU mode and only
                    // when it has a full-body IK. Otherwise the reference is dropped, so later
                    // code sees null.
                    bool keepIkRunning = !Loader.Instance.LowCpuMode && LinkedFullBodyBipedIk != null;

                    if (keepIkRunning)
                    {
                        LinkedGrounderFBBIK.enabled = true;
                        LinkedFullBodyBipedIk.enabled = true;

                        // Relies on StaticInitialization having already filled
                        // StaticNavMeshLayerMask.
                        if (IsHuman) LinkedGrounderFBBIK.solver.layers = StaticNavMeshLayerMask;
                    }
                    else
                    {
                        LinkedGrounderFBBIK.enabled = false;
                        LinkedGrounderFBBIK = null;
                    }
                }
            }
            else
            {
                // Capsule for physics
                var capsule = gameObject.AddComponent<CapsuleCollider>();
                // The capsule's center is 0.9 units up from the pivot. The rigidbody is kinematic,
                // so physics never moves these actors.
                capsule.center = Vector3.up * 0.9f;
                capsule.height = DefaultCapsuleHeight;
                capsule.radius = DefaultCapsuleRadius;

                LinkedRigidbody = gameObject.AddComponent<Rigidbody>();
                LinkedRigidbody.isKinematic = true;
            }

            // Triggers
            mAnimatorTriggersToReset = new List<TriggerToReset>();
            // Reset here because setup only begins once the plugin has initialized the actor.
            mYPosition = 0;

            // Removed again in OnDestoryActions.
            OutcastBridge.OnPauseEvent += OnPause;

            if (IsHuman) // the hero and the Talans, whose navigation priorities follow (was Type < Hero + 1, from an older numbering)
            {
                // Navigator
                var spawnedObject = Instantiate(OutcastBridge.Instance.NavigatorPrefab);
                spawnedObject.transform.parent = transform;
                spawnedObject.transform.localPosition = Vector3.zero;
                spawnedObject.transform.localRotation = Quaternion.identity;

                LinkedNavigator = spawnedObject.GetComponent<Navigator>();
                LinkedNavigator.LinkedActor = this;
                // Indexed by the numeric actor type. In Unity, an avoidance priority of 0 is the
                // most important, so other agents give way to these actors.
                if (mActorsWithHigerNavigtionPriority[(int)Type])
                {
                     LinkedNavigator.GetComponent<NavMeshAgent>().avoidancePriority = 0;
                }

                if (Type == ActorTypes.Hero)
                {
                    // Only the hero's own NavMeshObstacle is disabled.
                    var obstacle = gameObject.GetComponent<NavMeshObstacle>();
                    if (obstacle) obstacle.enabled = false;
                }
            }

            // Footsteps
            mFootStepSounds = new AudioClip[][]
            {
                    SoundManager.Instance.GetDefaultFootStepSounds(),
                    SoundManager.Instance.WaterFootStepSounds,
                    SoundManager.Instance.WaterFootStepSounds,
                    SoundManager.Instance.StoneFootStepSounds,
                    SoundManager.Instance.GravelFootStepSounds, 
                    SoundManager.Instance.WoodFootStepSounds,   // 5, GroundTypes.Wood
                    SoundManager.Instance.StoneFootStepSounds, // 6, Snowterrain
                    SoundManager.Instance.GrassFootStepSounds, // 7, GroundTypes.Grass
                    null,   // 8, GroundTypes.GrassOnWood
                    SoundManager.Instance.WoordStairsFootStepSounds, // 9, GroundTypes.WoodStairs
                    SoundManager.Instance.StoneStairsFootStepSounds, // 10, GroundTypes.Stairs
                    null,   // 11, GroundTypes.CaveWater 
            };
            // Parallel to mFootStepSounds, one entry per ground-type index. Only index 0 is
            // quieter; entries 8 and 11 have no clips.
            mFootStepSoundVolumes = new float[]
            {
                    0.35f,
                    1.0f,
                    1.0f,
                    1.0f,
                    1.0f,
                    1.0f,   // 5, GroundTypes.Wood
                    1.0f,   // 6, GroundTypes.Snow
                    1.0f,   // 7, GroundTypes.Grass
                    1.0f,   // 8, GroundTypes.GrassOnWood
                    1.0f,   // 9, GroundTypes.WoodStairs
                    1.0f,   // 10, GroundTypes.Stairs
                    1.0f,   // 11, GroundTypes.CaveWater
            };

            // Sets the swim mode to Out and the look-at direction to straight ahead. Anim
            // variables are initialized only while no original controller has been recorded.
            if (LinkedAnimator)
            {
                LinkedAnimator.enabled = true;
                SwimMode = OutcastBridge.SwimMode.Out;
                mLookAtDirectionInLocalSpace = Vector3.forward;

                if (mOriginalAnimController == null) InitAnimVariables();

                LeftHandTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.LeftHand);
                RightHandTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.RightHand);
                LeftFootTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.LeftFoot);
                RightFootTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.RightFoot);

                // Props are attached only after the hand bones are found; false selects the left
                // hand.
                if (RightHandProp && RightHandTransform) AttachPropToHand(RightHandProp);
                if (LeftHandProp && LeftHandTransform) AttachPropToHand(LeftHandProp, false);

                Head = LinkedAnimator.GetBoneTransform(HumanBodyBones.Head);
                // For non-humanoid rigs, the known child paths are tried in turn. The last resort
                // is the actor's own transform, so Head is never null after this block.
                if (Head == null)
                {
                    if (Type == ActorTypes.FirstAnimal)
                    {
                        Head = transform.Find("tete");
                        if (Head == null) Head = transform.Find("TamedTwonHa_Skin/X_Bipod/Global/Local/Cocsis/Cou/tete");
                        if (Head == null) Head = transform.Find("WildTwonHa_Skin/X_Bipod/Global/Local/Cocsis/Cou/tete");
                    }
                    else if (Type == ActorTypes.Spider)
                    {
                        Head = transform.Find("tete");
                        if (Head == null) Head = transform.Find("KrakitSkin/X_Spider/Hips/Abdo");
                    }
                    if (Head == null) Head = transform;
                }

                if (LinkedAudioSource)
                {
                    LinkedAudioSource.outputAudioMixerGroup = SoundManager.Instance.sfxGroup;
                    // The player and the NPCs use different spatial blends. NPCs also get a custom
                    // rolloff between 5 and 30 units.
                    LinkedAudioSource.spatialBlend = Type == ActorTypes.Hero ? SoundManager.Instance.SpatialBlendForUnitySidePlayerSounds : SoundManager.Instance.SpatialBlendForUnitySideNPCSounds;
                    if (Type != ActorTypes.Hero)
                    {
                        LinkedAudioSource.minDistance = 5.0f;
                        LinkedAudioSource.maxDistance = 30.0f;
                        LinkedAudioSource.rolloffMode = AudioRolloffMode.Custom;
                    }
                }

                if (LinkedLookAtIk)
                {
                    // Initiated after the bones and head have been resolved.
                    LinkedLookAtIk.solver.Initiate(transform);
                }

            }

            // Set for two named boatmen and for every rower.
            mSnapOnHighestGround = name == "vit_stash_boatman" || name == "vit_treasure_boatman" || Type == ActorTypes.Rower;

            if (PommelTransform != null)
            {
                // Assumes the stirrup transforms are set whenever a pommel exists. Their local
                // positions are recorded as the rest pose used for riding.
                mRideInitialLeftStirupLocalPosition = LeftStirrupTransform.localPosition;
                mRideInitialRightStirupLocalPosition = RightStirrupTransform.localPosition;
                mRideInitialPommelLocalPosition = PommelTransform.localPosition;
            }
			//HACK
			if (Type == ActorTypes.Gorgor) ObjectInstance.activityCullingEnabled = false;

			// A hero that arrives through an underwater portal starts in the swim state; this
			// requires an animator.
			if (Type == ActorTypes.Hero && OutcastBridge.Instance.CommingFromUnderwaterPortal)
			{
                LinkedAnimator.SetTrigger("Swim");
            }
        }

        private void OnDestoryActions()
        {
            OutcastBridge.OnPauseEvent -= OnPause;
            // The navigator was created as a child of the actor in OnInitalizedByPluginActions.
            if (LinkedNavigator) Destroy(LinkedNavigator.gameObject);
        }

        void OnApplicationQuit()
        {
            // Set once on quit and never cleared in this class.
            mApplicationQuiting = true; // Hack for TNA scripts
        }

        void OnPause(bool paused)
        {
            // Animation is frozen by setting the animator speed to 0 and restored to speed 1.
            if (LinkedAnimator) LinkedAnimator.speed = paused ? 0 : 1;
            if (LinkedRigidbody)
            {
                // A hero that is riding or grabbed keeps its rigidbody state untouched.
                if (Type != ActorTypes.Hero || (!IsRiding && !IsGrabbed))
                {
                    if (paused)
                    {
                        // The kinematic state is saved on pause and restored on resume. Two pause
                        // calls in a row would save true the second time, and resume would then
                        // keep the body kinematic.
                        mPhysicsWasKinematicBeforePause = LinkedRigidbody.isKinematic;
                        LinkedRigidbody.isKinematic = true;
                    }
                    else LinkedRigidbody.isKinematic = mPhysicsWasKinematicBeforePause;
                }
            }
        }

	}
