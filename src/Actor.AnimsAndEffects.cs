/*
 * Loads animation clips from asset bundles into the shared static LegacyAnims table and registers
 * each clip's slot index with the native runtime. Later plugin commands carry that slot back as
 * unityAnimID, which GetLegacyAnim resolves to a clip for the primary or secondary AnimContext.
 * InitAnimVariables must run before any animation command, because it installs the override
 * controller, the contexts and the parameter hash lists that OverrideAnimationClip uses to
 * preserve animator state. OnInitalizedByPluginEffects sets up the flame array, bone anchors and
 * hero effect objects that StartActorEffect, SetFlamesPositions and StopActorEffect rely on, and
 * mCurrentEffect carries the started effect over to StopActorEffect.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public partial class Actor : MonoBehaviour
{
    /// <summary>
    /// Each yield waits for the previous bundle to finish, so clip indices are handed out in this
    /// bundle order, starting after whatever LegacyAnims already holds.
    /// </summary>
    static System.Collections.IEnumerator StaticInitializationForAnims()
    {
        yield return RegisterAnimsFromBundle("talananims");
        yield return RegisterAnimsFromBundle("legacy_talananims");
        yield return RegisterAnimsFromBundle("twonhaanims");
        yield return RegisterAnimsFromBundle("krakitanims");
        yield return RegisterAnimsFromBundle("gorgoranims");
        yield return RegisterAnimsFromBundle("gamoranims");
        yield return RegisterAnimsFromBundle("ventilopeanims");
    }

    /// <summary>
    /// If the file is missing, a warning is logged and nothing is added. Example: with 10 clips
    /// already loaded and a bundle holding 5, the new clips take indices 10 to 14, and those same
    /// numbers are sent to RegisterAnim.
    /// </summary>
    static System.Collections.IEnumerator RegisterAnimsFromBundle(string bundleName)
    {
        string bundleFullPath = Application.streamingAssetsPath + "/AssetBundles/" + bundleName;
        if (!System.IO.File.Exists(bundleFullPath))
        {
            Debug.LogWarning("Can't open Asset Bundle at " + bundleFullPath);
            yield break;
        }

        AssetBundleCreateRequest bundleCreateRequest = AssetBundle.LoadFromFileAsync(bundleFullPath);
        // Yielding the request suspends the coroutine until the asynchronous load completes, so
        // assetBundle is ready on the next line.
        yield return bundleCreateRequest;
        AssetBundle bundle = bundleCreateRequest.assetBundle;

        // A bundle that failed to load is skipped without a log, and the table stays unchanged.
        if (bundle != null)
        {
            AssetBundleRequest assetLoadRequest = bundle.LoadAllAssetsAsync<AnimationClip>();
            yield return assetLoadRequest;
            UnityEngine.Object[] animClips = assetLoadRequest.allAssets;

            // The first free slot. Every clip from this bundle is placed from here on, so its
            // index is i + start.
            int start = LegacyAnims.Length;

            // Arrays have a fixed size, so the table grows by copying into a larger array. Indices
            // already registered stay valid because old entries keep their positions.
            AnimationClip[] newArray = new AnimationClip[start + animClips.Length];
            LegacyAnims.CopyTo(newArray, 0);
            animClips.CopyTo(newArray, start);
            LegacyAnims = newArray;

            for (int i = 0; i < animClips.Length; ++i)
            {
                AnimationClip clip = animClips[i] as AnimationClip;
                // The native call takes an ANSI string pointer. The buffer is freed right after
                // RegisterAnim returns, so it lives only for the duration of that call.
                IntPtr unmanagedAnimName = Marshal.StringToHGlobalAnsi(clip.name);
                // The value passed is the clip's slot in LegacyAnims, which lets the runtime refer
                // back to this exact clip later.
                int animID = OutcastBridge.RegisterAnim(unmanagedAnimName, i + start, clip.length);

                Marshal.FreeHGlobal(unmanagedAnimName);
                
                // A negative id means the runtime has no animation of that name. The clip still
                // stays in the table at its slot.
                if (animID < 0)
                {
                    Debug.LogWarning("Animation name '" + clip.name + "' does not exist in the runtime !!\n");
                }
            }

            // Unload(false) releases the bundle but keeps the loaded clips, which LegacyAnims
            // still references.
            bundle.Unload(false);
        }
    }

    /// <summary>
    /// Indices at or past the end of the table return null, and PlayAnim checks for that before
    /// playing.
    /// </summary>
    static AnimationClip GetLegacyAnim(int unityAnimID)
    {
        if (unityAnimID < LegacyAnims.Length)
        {
            return LegacyAnims[unityAnimID];
        }

        return null;
    }

    /// <summary>
    /// Wraps the actor's controller in a fresh AnimatorOverrideController so clips can be swapped
    /// per actor. It then picks contexts and the parameters to preserve according to the actor
    /// type.
    /// </summary>
    void InitAnimVariables()
    {
        mOriginalAnimController = LinkedAnimator.runtimeAnimatorController;

        // Only an error is logged in this case. The controller is still wrapped, which would put
        // one override controller inside another.
        if (mOriginalAnimController is AnimatorOverrideController)
        {
            Debug.LogError("Character " + Type + " " + name + " should NOT use an AnimatorOverrideController");
        }

        mOverridenAnimController = new AnimatorOverrideController();
        mOverridenAnimController.runtimeAnimatorController = mOriginalAnimController;

        LinkedAnimator.runtimeAnimatorController = mOverridenAnimController;

        // This branch depends on enum ordering: every type whose value is below Dragon gets a
        // dialog context plus primary and secondary contexts.
        if (Type < OutcastBridge.ActorTypes.Dragon)
        {
            DialogAnimContext = new AnimContext(this, "Saying", false, 2, "Say", "Idle", "SayState", string.Empty);

            if (Type != OutcastBridge.ActorTypes.Hero)
            {
                PrimaryAnimContext = new AnimContext(this, "Primary Anim", true, 4, "PrimaryAnim", "Idle", "PrimaryState", "PrimarySpeed");
                SecondaryAnimContext = new AnimContext(this, "Secondary Anim", true, 2, "SecondaryAnim", "Idle", "SecondaryState", "SecondarySpeed");

                // Hashes of animator parameters that OverrideAnimationClip reads before swapping a
                // clip and writes back afterwards. The names must match the controller's
                // parameters.
                mIntParamsToSave = new int[]{
                    Animator.StringToHash("PrimaryState"),
                    Animator.StringToHash("SecondaryState"),
                    Animator.StringToHash("SayState")
                };
                mFloatParamsToSave = new int[]{
                    Animator.StringToHash("VelocX"),
                    Animator.StringToHash("VelocY"),
                    Animator.StringToHash("PrimarySpeed1"),
                    Animator.StringToHash("PrimarySpeed2"),
                    Animator.StringToHash("PrimarySpeed3"),
                    Animator.StringToHash("PrimarySpeed4"),
                    Animator.StringToHash("SecondarySpeed1"),
                    Animator.StringToHash("SecondarySpeed2"),
                    Animator.StringToHash("EyebrowX"),
                    Animator.StringToHash("EyebrowY"),
                    Animator.StringToHash("TurnSpeedMultiplier")
                };
                mBoolParamsToSave = new int[]{
                    Animator.StringToHash("ShouldMove")
                };

                // Only non-hero actors in this range get foot stabilisation.
                LinkedAnimator.stabilizeFeet = true;
            }
            else
            {
                // The hero uses the same contexts but preserves fewer parameters: SayState and the
                // speed and eyebrow floats, with no velocity or move flag.
                PrimaryAnimContext = new AnimContext(this, "Primary Anim", true, 4, "PrimaryAnim", "Idle", "PrimaryState", "PrimarySpeed");
                SecondaryAnimContext = new AnimContext(this, "Secondary Anim", true, 2, "SecondaryAnim", "Idle", "SecondaryState", "SecondarySpeed");

                mIntParamsToSave = new int[]{
                    Animator.StringToHash("SayState")
                };
                mFloatParamsToSave = new int[]{
                    Animator.StringToHash("PrimarySpeed1"),
                    Animator.StringToHash("PrimarySpeed2"),
                    Animator.StringToHash("PrimarySpeed3"),
                    Animator.StringToHash("PrimarySpeed4"),
                    Animator.StringToHash("SecondarySpeed1"),
                    Animator.StringToHash("SecondarySpeed2"),
                    Animator.StringToHash("EyebrowX"),
                    Animator.StringToHash("EyebrowY"),
                };
            }
        }
        else if (Type == OutcastBridge.ActorTypes.FirstAnimal
            || Type == OutcastBridge.ActorTypes.Gamor
            || Type == OutcastBridge.ActorTypes.Gorgor)
        {
            // Only Gorgor receives a speed parameter name. FirstAnimal and Gamor pass an empty
            // one, and these three types get no secondary or dialog context.
            if (Type == OutcastBridge.ActorTypes.Gorgor)
            {
                PrimaryAnimContext = new AnimContext(this, "Primary Anim", true, 2, "PrimaryAnim", "Idle", "PrimaryState", "PrimarySpeed");
            }
            else
            {
                PrimaryAnimContext = new AnimContext(this, "Primary Anim", true, 2, "PrimaryAnim", "Idle", "PrimaryState", string.Empty);
            }
        }
        else
        {
            // All remaining types drive a single "Base Layer" context and preserve only
            // PrimaryState and Speed, with no bool parameters.
            PrimaryAnimContext = new AnimContext(this, "Base Layer", true, 2, "PrimaryAnim", "Idle", "PrimaryState", string.Empty);

            mIntParamsToSave = new int[]{
                Animator.StringToHash("PrimaryState")
            };

            mFloatParamsToSave = new int[]{
                Animator.StringToHash("Speed")
            };

            mBoolParamsToSave = new int[] {
            };
        }

        // Rebind makes the animator rebuild its bindings against the newly assigned override
        // controller.
        LinkedAnimator.Rebind();
    }

    /// <summary>
    /// Swapping a clip in the override controller resets the animator. This method therefore
    /// snapshots each layer's current state, normalized time and weight, plus the saved bool, float
    /// and int parameters, then swaps the clip and restores everything in that order.
    /// </summary>
    public void OverrideAnimationClip(AnimationClip previous, AnimationClip newClip, int layerIndex)
    {
        AnimatorStateInfo[] animStateInfo = new AnimatorStateInfo[LinkedAnimator.layerCount];
        float[] layerWeights = new float[LinkedAnimator.layerCount];

        for (int l = 0; l < LinkedAnimator.layerCount; ++l)
        {
            animStateInfo[l] = LinkedAnimator.GetCurrentAnimatorStateInfo(l);
            layerWeights[l] = LinkedAnimator.GetLayerWeight(l);
        }

        bool[] boolParams = new bool[mBoolParamsToSave.Length];
        float[] floatParams = new float[mFloatParamsToSave.Length];
        int[] intParams = new int[mIntParamsToSave.Length];

        for (int b = 0; b < mBoolParamsToSave.Length; ++b)
        {
            boolParams[b] = LinkedAnimator.GetBool(mBoolParamsToSave[b]);
        }

        for (int f = 0; f < mFloatParamsToSave.Length; ++f)
        {
            floatParams[f] = LinkedAnimator.GetFloat(mFloatParamsToSave[f]);
        }

        for (int i = 0; i < mIntParamsToSave.Length; ++i)
        {
            intParams[i] = LinkedAnimator.GetInteger(mIntParamsToSave[i]);
        }

        // Maps the original clip to its replacement. The previous argument must be a clip used by
        // the original controller, since that is the key being overridden.
        mOverridenAnimController[previous] = newClip;

        // A zero-time update applies the swap first, so the restored values below are not wiped by
        // it.
        LinkedAnimator.Update(0);

        for (int b = 0; b < mBoolParamsToSave.Length; ++b)
        {
            LinkedAnimator.SetBool(mBoolParamsToSave[b], boolParams[b]);
        }

        for (int f = 0; f < mFloatParamsToSave.Length; ++f)
        {
            LinkedAnimator.SetFloat(mFloatParamsToSave[f], floatParams[f]);
        }

        for (int i = 0; i < mIntParamsToSave.Length; ++i)
        {
            LinkedAnimator.SetInteger(mIntParamsToSave[i], intParams[i]);
        }

        for (int l = 0; l < LinkedAnimator.layerCount; ++l)
        {
            LinkedAnimator.SetLayerWeight(l, layerWeights[l]);
            // Replaying the saved state hash at its saved normalized time resumes each layer where
            // it was, instead of at its entry state.
            LinkedAnimator.Play(animStateInfo[l].fullPathHash, l, animStateInfo[l].normalizedTime);
        }

        // A second zero-time update evaluates the restored state immediately, so no frame is drawn
        // in the reset pose.
        LinkedAnimator.Update(0);
    }

    /// <summary>
    /// Does nothing while plugin animations are disabled. The lock flags can only raise
    /// HeadUsedByAnim or BodyUsedByAnim to 1 here; lowering them back to 0 is left to StopAnim.
    /// </summary>
    public void PlayAnim(ref OutcastBridge.cmdActorPlayAnim descriptor)
    {
        if (mDisableAnimFromPlugin)
        {
            return;
        }

        HeadUsedByAnim = (descriptor.animFlags & (int)OutcastBridge.AnimFlags.LockHead) != 0 ? 1.0f : HeadUsedByAnim;
        BodyUsedByAnim = (descriptor.animFlags & (int)OutcastBridge.AnimFlags.LockBody) != 0 ? 1.0f : BodyUsedByAnim;
        // For humans, the primary-level MOVE_S1G1T0I0 and STOP_T0 commands are not played as
        // clips. They fade the primary context out over 0.5 s instead.
        if (descriptor.actionLevel == (int)OutcastBridge.ActionLevel.Primary
            && IsHuman
            && (descriptor.animID == (int)HumanAnimID.MOVE_S1G1T0I0 || descriptor.animID == (int)HumanAnimID.STOP_T0))
        {
            PrimaryAnimContext.Stop(this, 0.5f);
            return;
        }

        // A unityAnimID of zero or less means no clip, so it acts as a stop: 0.5 s for primary and
        // 0.25 s for any other level. Slot 0 can therefore never be played through this path.
        if (descriptor.unityAnimID > 0)
        {
            AnimationClip clip = GetLegacyAnim(descriptor.unityAnimID);

            if (clip != null)
            {
                // transitionSpeedHint is used directly as an index, so it must lie within
                // mTransitionDuration's bounds.
                float transitionDuration = mTransitionDuration[descriptor.transitionSpeedHint];

                // Any level other than Primary is routed to the secondary context.
                if (descriptor.actionLevel == (int)OutcastBridge.ActionLevel.Primary)
                {
                    PrimaryAnimContext.Play(this, clip, transitionDuration, descriptor.speed, descriptor.animID);
                }
                else
                {
                    SecondaryAnimContext.Play(this, clip, transitionDuration, descriptor.speed, descriptor.animID);
                }
            }
        }
        else if (descriptor.actionLevel == (int)OutcastBridge.ActionLevel.Primary)
        {
            PrimaryAnimContext.Stop(this, 0.5f);
        }
        else
        {
            SecondaryAnimContext.Stop(this, 0.25f);
        }
    }

    /// <summary>
    /// After the disable check, the head and body weights are always reset to 0. A stop happens
    /// only when a primary context exists and unityAnimID is positive, and it uses the fade time
    /// from the command.
    /// </summary>
    public void StopAnim(ref OutcastBridge.cmdActorStopAnim descriptor)
    {
        if (mDisableAnimFromPlugin)
        {
            return;
        }

        HeadUsedByAnim = 0.0f;
        BodyUsedByAnim = 0.0f;
        if (PrimaryAnimContext != null
            && descriptor.unityAnimID > 0)
        {
            if (descriptor.actionLevel == (int)OutcastBridge.ActionLevel.Primary)
            {
                PrimaryAnimContext.Stop(this, descriptor.fadeOutDuration);
            }
            else
            {
                SecondaryAnimContext.Stop(this, descriptor.fadeOutDuration);
            }
        }
    }

    public void SetAnimSpeed(ref OutcastBridge.cmdActorSetAnimSpeed descriptor)
    {
        if (mDisableAnimFromPlugin)
        {
            return;
        }

        // Commands with a level other than Primary or Secondary, or for a context the actor lacks,
        // are ignored.
        if (descriptor.actionlevel == (int)OutcastBridge.ActionLevel.Primary
            && PrimaryAnimContext != null)
        {
            PrimaryAnimContext.SetSpeed(this, descriptor.speed);
        }
        else if (descriptor.actionlevel == (int)OutcastBridge.ActionLevel.Secondary
            && SecondaryAnimContext != null)
        {
            SecondaryAnimContext.SetSpeed(this, descriptor.speed);
        }
    }

    /// <summary>
    /// Humans take their animator speed from the plugin state. The secondary context is updated
    /// only when a primary context exists, while the dialog context is updated independently.
    /// </summary>
    public void UpdateAnims()
    {
        if (IsHuman
            && LinkedAnimator)
        {
            LinkedAnimator.speed = PluginState.animationSpeed;
        }

        if (PrimaryAnimContext != null)
        {
            PrimaryAnimContext.Update(this);

            if (SecondaryAnimContext != null)
            {
                SecondaryAnimContext.Update(this);
            }
        }

        if (DialogAnimContext != null)
        {
            DialogAnimContext.Update(this);
        }
    }

    /// <summary>
    /// Disabling fades out both contexts over 0.5 s. Enabling only clears the flag and restarts
    /// nothing, so the next PlayAnim resumes playback.
    /// </summary>
    public void EnableAnimationsFromPlugin(bool enable)
    {
        mDisableAnimFromPlugin = !enable;

        if (mDisableAnimFromPlugin)
        {
            if (PrimaryAnimContext != null)
            {
                PrimaryAnimContext.Stop(this, 0.5f);
            }

            if (SecondaryAnimContext != null)
            {
                SecondaryAnimContext.Stop(this, 0.5f);
            }
        }
    }

    private bool IsLogBehaviourEnabled
    {
        get
        {
            // A constant, so any logging gated on this property never runs.
            return false;
        }
    }

    /// <summary>
    /// Calls to these three methods are left out unless the named symbol is defined where they are
    /// called. The bodies are empty either way.
    /// </summary>
    [Conditional("ENABLE_ACTOR_BEHAVIOR_DUMP")]
    public void SetBehaviorDumpString(string message)
    {
    }

    [Conditional("ENABLE_ACTOR_BEHAVIOR_DUMP")]
    public static void DisplayBehaviorsLogGUI()
    {
    }

    [Conditional("ENABLE_ACTOR_BEHAVIOR_LOG")]
    public void LogBehaviour(string text)
    {
    }

    /// <summary>
    /// Allocates the flame slots, which stay empty until StartActorEffect fills them. Bone anchors
    /// come from the humanoid avatar when one exists, otherwise from fixed hierarchy paths;
    /// transform.Find returns null for a path that is missing.
    /// </summary>
    void OnInitalizedByPluginEffects()
    {
        mFlames = new ParticleSystem[FlameNumberWhenBurning];
        if (LinkedAnimator
            && LinkedAnimator.avatar)
        {
            HeadTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.Head);
            BackTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.Spine);
            LeftElbowTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
            RightElbowTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.RightLowerArm);
            LeftKneeTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
            RightKneeTransform = LinkedAnimator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
        }
        else
        {
            HeadTransform = transform.Find("BIPED/BACK/NECK/HEAD");
            BackTransform = transform.Find("BIPED/BACK");
            LeftElbowTransform = transform.Find("BIPED/BACK/LF_SHOULDER/LF_ELBOW");
            RightElbowTransform = transform.Find("BIPED/BACK/RT_SHOULDER/RT_ELBOW");
            LeftKneeTransform = transform.Find("BIPED/LF_HIP/LF_KNEE");
            RightKneeTransform = transform.Find("BIPED/RT_HIP/RT_KNEE");
        }

        // For the hero, this collects every transform under RootForBodyTransitionEffect and the
        // materials of each skinned mesh renderer.
        if (Type == OutcastBridge.ActorTypes.Hero)
        {
            mTransformsForBodyTransitionEffect = new List<Transform>();
            Utilities.ListAllChildTransforms(RootForBodyTransitionEffect, mTransformsForBodyTransitionEffect);

            mOriginalMaterials = new List<Material>();
            foreach (SkinnedMeshRenderer smr in mSkinnedMeshRenderers) {
                foreach (Material m in smr.materials) {
                    mOriginalMaterials.Add(m);
                }
            }

            mAboveWatter = true;

            // The bubbles start with emission off, parented at the local origin of
            // RootForBubblesEffect. Their first collision plane is moved under Effect.Root and
            // given a fixed world rotation, so it does not follow the hero.
            GameObject bublesGameObject = GameObject.Instantiate(EffectManager.Instance.BublesPrefabs);
            bublesGameObject.transform.parent = RootForBubblesEffect;
            bublesGameObject.transform.localPosition = Vector3.zero;
            bublesGameObject.transform.localRotation = Quaternion.identity;
            BubblesParticleSystem = bublesGameObject.GetComponent<ParticleSystem>();
            BubblesParticleSystem.enableEmission = false;
            BubblesParticleSystem.collision.GetPlane(0).transform.parent = Effect.Root;
            BubblesParticleSystem.collision.GetPlane(0).transform.eulerAngles = new Vector3(0.0f, 180.0f, 180.0f);

            // The shield sits at the back transform and stays hidden until the burning effect
            // calls Show.
            GameObject shieldGameObject = GameObject.Instantiate(EffectManager.Instance.ShieldPrefab);
            LinkedShield = shieldGameObject.GetComponent<Shield>();
            LinkedShield.transform.parent = BackTransform;
            LinkedShield.transform.localPosition = Vector3.zero;
            LinkedShield.gameObject.SetActive(false);
        }
        else if (IsHologram)
        {
            // For holograms, three named meshes are hidden and every other renderer has all its
            // material slots replaced by the hologram material.
            SkinnedMeshRenderer[] rendererChildren = GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (SkinnedMeshRenderer renderer in rendererChildren)
            {
                if (renderer.name == "Marion_Teeth_mesh")
                {
                    renderer.gameObject.SetActive(false);
                }
                else if (renderer.name == "Marion_Eyelashes_mesh")
                {
                    renderer.gameObject.SetActive(false);
                }
                else if (renderer.name == "Marion_Eyes_mesh")
                {
                    renderer.gameObject.SetActive(false);
                }
                else
                {

                    // A new array of the same length is built and assigned as a whole, so the slot
                    // count still matches the renderer's submeshes.
                    int numberOfMat = renderer.materials.Length;
                    Material[] materials = new Material[numberOfMat];

                    for (int i = 0; i < numberOfMat; ++i)
                    {
                        materials[i] = EffectManager.Instance.HoloCharactersMaterial;
                    }

                    renderer.materials = materials;
                }
            }
        }
    }

    /// <summary>
    /// The effect and partner are recorded for StopActorEffect. Commander actors are handled like
    /// actors in a cinematic.
    /// </summary>
    public void StartActorEffect(ref OutcastBridge.cmdActorStartEffect descriptor, Actor partner)
    {
        mCurrentEffect = descriptor.effect;
        mCurrentEffectPartner = partner;

        bool treatedAsCinematic = IsInCinematic || Type == OutcastBridge.ActorTypes.Commander;

        switch(mCurrentEffect)
        {
            case OutcastBridge.ActorEffect.Burning:
                IsBurning = true;

                // Fills the slots allocated in OnInitalizedByPluginEffects; SetFlamesPositions
                // then needs every slot to be non-null.
                for (int i = 0; i < FlameNumberWhenBurning; ++i)
                {
                    GameObject flame = GameObject.Instantiate(EffectManager.Instance.FlamePrefab);
                    mFlames[i] = flame.GetComponent<ParticleSystem>();
                }

                SetFlamesPositions();

                if (Type == OutcastBridge.ActorTypes.Hero)
                {
                    LinkedShield.Show();
                    PlaySound(SoundManager.Instance.Burn, SoundManager.Instance.BurnVolume, true);
                }
                break;

            case OutcastBridge.ActorEffect.PrepareHealing:
                // The healing effect is parented to the right-hand bone at a fixed offset.
                // LaunchHealing later detaches it, so PrepareHealing must come first to set
                // mHealingEffectGameObject.
                mHealingEffectGameObject = GameObject.Instantiate(EffectManager.Instance.HealingEffectPrefabs);
                mHealingEffectGameObject.transform.SetParent(LinkedAnimator.GetBoneTransform(HumanBodyBones.RightHand));
                mHealingEffectGameObject.transform.localPosition = new Vector3(0.25f, 0.0f, 0.12f);
                PlaySound(SoundManager.Instance.Heal, SoundManager.Instance.HealVolume, false);
                break;

            case OutcastBridge.ActorEffect.LaunchHealing:
                PlaySound(SoundManager.Instance.Healed, SoundManager.Instance.HealedVolume, false);
                mHealingEffectGameObject.transform.SetParent(null);
                break;

            case OutcastBridge.ActorEffect.EnterPortal:
                {
                    GameObject portalEffect = GameObject.Instantiate(EffectManager.Instance.EnterPortalEffectPrefabs);

                    // In a cinematic, the effect is placed at the actor's world position without a
                    // parent, so it does not move with the actor. Otherwise it is parented at the
                    // actor's origin.
                    if (treatedAsCinematic)
                    {
                        portalEffect.transform.position = this.transform.position;
                    }
                    else
                    {
                        portalEffect.transform.parent = this.transform;
                        portalEffect.transform.localPosition = Vector3.zero;
                    }

                    // The representation object is used when set, otherwise the actor's own
                    // object, both for the mesh effect and as the teleported object.
                    portalEffect.GetComponent<PSMeshRendererUpdater>().UpdateMeshEffect((RepresentationGameObject ?? gameObject));
                    EnterPortalEffect enterPortalEffectComponent = portalEffect.GetComponent<EnterPortalEffect>();
                    enterPortalEffectComponent.TeleportedGameObject = (RepresentationGameObject ?? gameObject);
                    enterPortalEffectComponent.IsTeleportingCutter = Type == OutcastBridge.ActorTypes.Hero;
                    enterPortalEffectComponent.DoNotChangeMaterials = treatedAsCinematic;
                    if (Type == OutcastBridge.ActorTypes.Hero)
                    {
                        SoundManager.Instance.PlayAndDestroy(SoundManager.Instance.Disolve, this.transform.position, 1);
                        // A riding hero also spawns a second portal effect on the ridden mount,
                        // with IsTeleportingCutter off.
                        if (IsRiding)
                        {
                            portalEffect = GameObject.Instantiate(EffectManager.Instance.EnterPortalEffectPrefabs);
                            portalEffect.transform.parent = RidedTwonHa.RepresentationGameObject.transform;
                            portalEffect.transform.localPosition = Vector3.zero;
                            portalEffect.GetComponent<PSMeshRendererUpdater>().UpdatePSMesh((RidedTwonHa.RepresentationGameObject));
                            enterPortalEffectComponent = portalEffect.GetComponent<EnterPortalEffect>();
                            enterPortalEffectComponent.TeleportedGameObject = RidedTwonHa.RepresentationGameObject;
                            enterPortalEffectComponent.IsTeleportingCutter = false;
                        }
                    }
                    break;
                }
            case OutcastBridge.ActorEffect.ExitPortal:
            case OutcastBridge.ActorEffect.Disolve:
                {
                    // ExitPortal and Disolve share this path. In a cinematic, the object is
                    // reactivated first so the effect has something visible to act on.
                    if (treatedAsCinematic)
                    {
                        gameObject.SetActive(true);
                    }

                    GameObject disolveEffect = GameObject.Instantiate(EffectManager.Instance.DisolveEffectPrefabs);
                    disolveEffect.transform.parent = this.transform;
                    disolveEffect.transform.localPosition = Vector3.zero;
                    disolveEffect.GetComponent<PSMeshRendererUpdater>().UpdatePSMesh((RepresentationGameObject ?? gameObject));

                    // Each mesh of an attached cart gets its own small dissolve effect, which is
                    // not parented. The cart component is notified afterwards.
                    if (AttachedCart)
                    {
                        MeshFilter[] meshFilters = AttachedCart.gameObject.GetComponentsInChildren<MeshFilter>();
                        foreach (MeshFilter mf in meshFilters)
                        {
                            disolveEffect = GameObject.Instantiate(EffectManager.Instance.SmallDisolveEffectPrefabs);
                            disolveEffect.GetComponent<PSMeshRendererUpdater>().UpdatePSMesh(mf.gameObject);
                        }
                        AttachedCart.GetComponent<CartMesh>().OnDisolveToEnterPortal();
                    }
                    SoundManager.Instance.PlayAndDestroy(SoundManager.Instance.Disolve, this.transform.position, 1);
                    break;
                }
            case OutcastBridge.ActorEffect.HammerHit:
                if (RightHandProp != null)
                {
                    // The impact spawns at a point given in the prop's local space and converted
                    // to world space.
                    GameObject.Instantiate(EffectManager.Instance.TracerGunImpactPrefab,
                            RightHandProp.transform.TransformPoint(0.23f, 0.17f, 0.0f),
                            Quaternion.identity);
                }
                break;
            case OutcastBridge.ActorEffect.VentilopeGrab:
                // Finds the object by global name and hangs it on a claw bone with a fixed local
                // position and rotation. This requires both the object and the bone path to exist.
                Transform goCage = GameObject.Find("panier").transform;
                goCage.parent = transform.Find("Ventilope_Skin/Skeleton root/Local/Cocsis/Hanche_Dr/Genou_Dr/Talon_Dr/Claw_Dr_2");
                goCage.localPosition = new Vector3(0.006f, 0.043f, 0.923f);
                goCage.localEulerAngles = new Vector3(80.4f, 73.98f, -105.64f);
                break;
        }
    }

    /// <summary>
    /// Convenience overload that sends a descriptor holding only the effect, with no partner.
    /// </summary>
    public void StartActorEffect(OutcastBridge.ActorEffect effect)
    {
        OutcastBridge.cmdActorStartEffect descriptor = new OutcastBridge.cmdActorStartEffect();
        descriptor.effect = effect;

        StartActorEffect(ref descriptor, null);
    }

    void OnHammerHit()
    {
        // mHammerHit is set only while the primary context is playing MARTEAU_CYCLE.
        if (PrimaryAnimContext.pluginAnimID == (int)HumanAnimID.MARTEAU_CYCLE)
        {
            mHammerHit = true;
        }
    }

    /// <summary>
    /// Only Burning has stop handling; any other recorded effect does nothing here, and
    /// mCurrentEffect is not cleared.
    /// </summary>
    public void StopActorEffect()
    {
        switch (mCurrentEffect)
        {
            case OutcastBridge.ActorEffect.Burning:
                IsBurning = false;

                for (int i = 0; i < FlameNumberWhenBurning; ++i)
                {
                    // Cleared slots are skipped. Emission stops on the flame and its "Flame blend"
                    // child, and destruction is delayed 2 s so existing particles can finish.
                    if (mFlames[i])
                    {
                        mFlames[i].enableEmission = false;
                        mFlames[i].transform.Find("Flame blend").GetComponent<ParticleSystem>().enableEmission = false;
                        GameObject.Destroy(mFlames[i].gameObject, 2.0f);
                        mFlames[i] = null;
                    }
                }

                if (Type == OutcastBridge.ActorTypes.Hero)
                {
                    StopSound();
                }
                break;
        }
    }

    /// <summary>
    /// Slot index i selects the anchor. A non-hero or a dead hero gets flames parented at the
    /// origin of five bones, and any index above 4 only has its local position zeroed. A living
    /// hero gets offsets around the shield in one of two layouts, depending on coockerFiring.
    /// </summary>
    public void SetFlamesPositions()
    {
        for (int i = 0; i < FlameNumberWhenBurning; ++i)
        {
            var flame = mFlames[i].gameObject;

            if (Type != OutcastBridge.ActorTypes.Hero || IsDead)
            {
                switch(i)
                {
                    case 0:
                        flame.transform.parent = BackTransform;
                        break;
                    case 1: 
                        flame.transform.parent = LeftElbowTransform;
                        break;
                    case 2: 
                        flame.transform.parent = RightElbowTransform;
                        break;
                    case 3:
                        flame.transform.parent = LeftKneeTransform;
                        break;
                    case 4:
                        flame.transform.parent = RightKneeTransform;
                        break;
                }

                flame.transform.localPosition = Vector3.zero;
            }
            else
            {
                Vector3 flamePos = Vector3.zero;
                // Setup flame position if father is the hero
                if(PluginState.coockerFiring)
                {
                    switch(i)
                    {
                        case 0:
                            flamePos = new Vector3(-0.3f, -0.3f, 0.8f);
                            break;
                        case 1:
                            flamePos = new Vector3(0.3f, -0.3f, 0.8f);
                            break;
                        case 2:
                            flamePos = new Vector3(-0.3f, 0.3f, 0.8f);
                            break;
                        case 3:
                            flamePos = new Vector3(0.3f, 0.3f, 0.8f);
                            break;
                        case 4:
                            flamePos = new Vector3(0.0f, 0.0f, 0.8f);
                            break;
                    }
                }
                else
                {
                    switch (i)
                    {
                        case 0:
                            flamePos = new Vector3(-0.25f, -0.8f, -0.25f);
                            break;
                        case 1:
                            flamePos = new Vector3(0.25f, -0.8f, -0.25f);
                            break;
                        case 2:
                            flamePos = new Vector3(0.0f, -0.8f, 0.25f);
                            break;
                        case 3:
                            flamePos = new Vector3(-0.3f, -0.5f, 0.0f);
                            break;
                        case 4:
                            flamePos = new Vector3(0.3f, -0.5f, 0.0f);
                            break;
                    }
                }

                // TransformDirection rotates the offset by the actor's orientation. Example: with
                // slot 4 while firing, the flame goes 0.8 units along the actor's forward axis
                // from the shield, then Snap adjusts it.
                flame.transform.position = LinkedShield.Snap(LinkedShield.transform.position + transform.TransformDirection(flamePos));
		        flame.transform.parent = LinkedShield.transform.parent;
            }
        }
    }

    /// <summary>
    /// Detects edges in the plugin's invisibility flag. Each change in either direction spawns the
    /// body transition effect and records the time in the matching field; an unchanged flag does
    /// nothing.
    /// </summary>
    public void UpdateEffectsFromPlugin()
    {
        mWasInvisible = mIsInvisible;
        mIsInvisible = PluginState.isInvisible;

        if (mWasInvisible == false && mIsInvisible == true)
        {
            SpawnBodyTransitionEffect();
            mBecomeInvisibleRequestTime = Time.time;
        }


        if (mWasInvisible == true && mIsInvisible == false)
        {
            SpawnBodyTransitionEffect();
            mBecomeVisibleRequestTime = Time.time;
        }
    }
}
