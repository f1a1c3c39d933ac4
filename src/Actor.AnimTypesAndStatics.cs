/*
 * Sets up Actor's animation and action layer: nested types describing animations and actions, and
 * a static constructor that fills shared lookup tables and precomputes Animator parameter hashes.
 * AnimContext drives one Animator layer through a fixed ring of placeholder states whose clips are
 * swapped at runtime. Play moves to the next slot, overrides its clip and then cross-fades, jumps,
 * or sets an integer parameter. Update ramps the layer weight toward 1 while playing or 0 when
 * stopped, and replays a clip queued during a transition. Refresh rebuilds the Animator state from
 * the context's fields after the Animator was inactive or uninitialized.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public partial class Actor : MonoBehaviour
{
	/// <summary>
	/// Values are implicit and consecutive from 0 (ANIMAL_ANIM_UNDEFINED), so inserting a member
	/// shifts the value of every member after it.
	/// </summary>
	public enum AnimalAnimID
	{
		ANIMAL_ANIM_UNDEFINED,
		ANIMAL_ANIM_WALK,
		ANIMAL_ANIM_RUN,
		ANIMAL_ANIM_STOP,
		ANIMAL_ANIM_STEP_RIGHT,
		ANIMAL_ANIM_STEP_LEFT,
		ANIMAL_ANIM_RELAX_1,
		ANIMAL_ANIM_RELAX_2,
		ANIMAL_ANIM_RELAX_3,
		ANIMAL_ANIM_RELAX_4,
		ANIMAL_ANIM_ROTATE,
		ANIMAL_ANIM_JUMP_IN,
		ANIMAL_ANIM_JUMP,
		ANIMAL_ANIM_JUMP_OUT,
		ANIMAL_ANIM_EAT_IN,
		ANIMAL_ANIM_EAT,
		ANIMAL_ANIM_EAT_OUT,
		ANIMAL_ANIM_DRINK_IN,
		ANIMAL_ANIM_DRINK,
		ANIMAL_ANIM_DRINK_OUT,
		ANIMAL_ANIM_SIT_IN,
		ANIMAL_ANIM_SIT,
		ANIMAL_ANIM_SIT_OUT,
		ANIMAL_ANIM_SLEEP_IN,
		ANIMAL_ANIM_SLEEP,
		ANIMAL_ANIM_SLEEP_OUT,
		ANIMAL_ANIM_FLY_IN,
		ANIMAL_ANIM_FLY,
		ANIMAL_ANIM_FLY_OUT,
		ANIMAL_ANIM_ATTACK_FAILURE,
		ANIMAL_ANIM_ATTACK,
		ANIMAL_ANIM_ATTACK_SUCCESS,
		ANIMAL_ANIM_IMPACT1,
		ANIMAL_ANIM_IMPACT2,
		ANIMAL_ANIM_DEAD,
		ANIMAL_ANIM_BIG_SURPRISE,
		ANIMAL_ANIM_SMALL_SURPRISE,
		ANIMAL_ANIM_HOWL,
		ANIMAL_ANIM_INTIMIDATE,
		ANIMAL_ANIM_PUSH_LEFT,
		ANIMAL_ANIM_PUSH_RIGHT,
		ANIMAL_ANIM_IMPACT_PUSH_LEFT,
		ANIMAL_ANIM_IMPACT_PUSH_RIGHT,
		ANIMAL_ANIM_PEE,
		ANIMAL_ANIM_BREASTFEED,
		ANIMAL_ANIM_SHAKE,
		ANIMAL_ANIM_BREATHE,
		ANIMAL_ANIM_WALKBACK,
		ANIMAL_ANIM_SCRATCH,
		ANIMAL_ANIM_RIDE_IN,
		ANIMAL_ANIM_RIDE_STOP_T0,
		ANIMAL_ANIM_RIDE_WALK_T0,
		ANIMAL_ANIM_RIDE_RUN_T0,
		ANIMAL_ANIM_RIDE_STOP_T1,
		ANIMAL_ANIM_RIDE_WALK_T1,
		ANIMAL_ANIM_RIDE_RUN_T1,
		ANIMAL_ANIM_RIDE_JUMP,
		ANIMAL_ANIM_RIDE_OUT,
		ANIMAL_ANIM_ATTACK2,
		ANIMAL_ANIM_SPECIFIC
	}

	/// <summary>
	/// Each value is a distinct power of two, so values combine with bitwise OR; the enum lacks
	/// [Flags], so ToString prints a combined value as a plain number.
	/// </summary>
	public enum AnimFlags
	{
		AF_TRN = 1,
		AF_LOOP = 2,
		AF_RESTART = 4,
		AF_MOVE = 8,
		AF_FOOT = 16,
		AF_HEAD = 32,
		AF_TARGET = 64,
		AF_LOCK = 128,
		AF_EXCLUSIVE = 256,
		AF_DO_NOT_FREE = 512,
		AF_NOROT = 1024,
		AF_BODY = 2048
	}

	/// <summary>
	/// Maps one action onto the Animator: how it is handled, which trigger hash it fires (0 when
	/// unset) and extra behaviour flags.
	/// </summary>
	public class ActionDescriptor
	{
		public ActionTypes Type;

		/// <summary>
		/// Hash from Animator.StringToHash; default-constructed descriptors leave it 0.
		/// </summary>
		public int TriggerId;

		public ActionFlags Flags;
	}

	/// <summary>
	/// Records a fired trigger together with the frame count and time since it fired, and the
	/// action that used it.
	/// </summary>
	public class TriggerToReset
	{
		public int TriggerId;

		public int FrameCountSinceTriggering;

		public float TriggeringTime;

		public OutcastBridge.HumanActions ActionUsingIt;
	}

	/// <summary>
	/// One slot in AnimContext's ring: a placeholder clip in the controller plus the clip currently
	/// substituted for it.
	/// </summary>
	public class AnimState
	{
		public AnimationClip clip;

		/// <summary>
		/// Looked up from actor.mOverridenAnimController by numbered name in the AnimContext
		/// constructor.
		/// </summary>
		public AnimationClip clipToOverride;

		public int stateNameHash;

		/// <summary>
		/// Kept so Refresh can send it to the Animator again.
		/// </summary>
		public float speed = 1f;

		/// <summary>
		/// Stays 0 when the context was built without a speed parameter name; every SetFloat call
		/// is skipped in that case.
		/// </summary>
		public int speedHash;

		/// <summary>
		/// False forces the next Play into this slot to re-apply the override; Play clears it when
		/// the Animator is disabled.
		/// </summary>
		public bool clipOverriden;
	}

	/// <summary>
	/// Per-layer animation player; Play, Stop and SetSpeed record intent, and Update must run each
	/// frame to apply weight ramps and queued clips.
	/// </summary>
	public class AnimContext
	{
		public int layerIndex;

		public AnimState[] states;

		public int idleStateNameHash;

		/// <summary>
		/// Index into states; Play advances it and wraps it to 0.
		/// </summary>
		public int activeState;

		public bool useCrossFade;

		public bool isPlaying;

		/// <summary>
		/// True after PlayState, which plays a state by name outside the ring.
		/// </summary>
		public bool isPlayingCustomState;

		public bool isAnimatorDisabled;

		/// <summary>
		/// Hash of the trigger name; written as activeState + 1 for ring slots and 0 for idle.
		/// </summary>
		public int stateParam;

		public float transitionStart;

		public float transitionDuration;

		public int transitionStartFrame;

		/// <summary>
		/// Layer weight change per second; 0 means no ramp is running.
		/// </summary>
		public float layerTransitionSpeed;

		public float layerWeight;

		/// <summary>
		/// When true, Refresh and Update still compute layerWeight but never push it to the
		/// Animator.
		/// </summary>
		public bool dontChangeLayerWeight;

		/// <summary>
		/// Set when Play is called during a layer transition; only the latest such request is kept.
		/// </summary>
		public AnimationClip pendingClip;

		public float pendingTransition;

		public float pendingSpeed;

		public int pendingPluginAnimID;

		public int pluginAnimID;

		/// <summary>
		/// Example: clipName "Anim" with numStates 3 gives slots Anim1, Anim2, Anim3 with state
		/// hashes of "layerName.Anim1" and so on; actor.LinkedAnimator and
		/// actor.mOverridenAnimController must already be set.
		/// </summary>
		public AnimContext(Actor actor, string layerName, bool useCrossFade, int numStates, string clipName, string idleStateName, string triggerName, string speedName = "")
		{
			layerIndex = actor.LinkedAnimator.GetLayerIndex(layerName);
			idleStateNameHash = Animator.StringToHash(layerName + "." + idleStateName);
			stateParam = Animator.StringToHash(triggerName);
			this.useCrossFade = useCrossFade;
			states = new AnimState[numStates];
			for (int i = 0; i < numStates; i++)
			{
				// Numbering is one-based, matching the activeState + 1 written to stateParam.
				string numberedClipName = clipName + (i + 1);
				states[i] = new AnimState();
				states[i].clipToOverride = actor.mOverridenAnimController[numberedClipName];
				states[i].stateNameHash = Animator.StringToHash(layerName + "." + numberedClipName);
				// An empty speedName leaves speedHash at 0.
				if (speedName != string.Empty)
				{
					states[i].speedHash = Animator.StringToHash(speedName + (i + 1));
				}
			}
		}

		/// <summary>
		/// Cross-fades to a state by name and ramps the layer in at 5 per second, reaching full
		/// weight from 0 in 0.2 seconds.
		/// </summary>
		public void PlayState(Actor actor, string stateName, float transition, float speed = 1f)
		{
			isPlaying = true;
			isPlayingCustomState = true;
			layerTransitionSpeed = 5f;
			actor.LinkedAnimator.CrossFadeInFixedTime(stateName, transition, layerIndex);
			transitionStart = Time.time;
			transitionStartFrame = OutcastBridge.frameCounter;
			transitionDuration = transition;
		}

		public void Play(Actor actor, AnimationClip clip, float transition = 0.25f, float speed = 1f, int pluginAnimID = 0)
		{
			// Runs before the early returns below, so this bool is set even when the clip is
			// skipped or queued.
			if (OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Okaar && clip.name == "ventilop_decolage_ventilop")
			{
				actor.LinkedAnimator.SetBool("AllowAutoTransitionToFly", true);
			}
			// The same clip already playing from the ring is not restarted; a custom state is
			// always replaced.
			if (clip == states[activeState].clip && isPlaying && !isPlayingCustomState)
			{
				return;
			}
			// When disabled, Play only records state; Refresh applies it once the Animator is
			// ready.
			isAnimatorDisabled = (!actor.isActiveAndEnabled || !actor.LinkedAnimator.isInitialized);
			// Mid-transition requests are queued and replayed by Update or Refresh, which avoids
			// interrupting the blend.
			if (!isAnimatorDisabled && actor.LinkedAnimator.IsInTransition(layerIndex))
			{
				pendingClip = clip;
				pendingTransition = transition;
				pendingSpeed = speed;
				pendingPluginAnimID = pluginAnimID;
				return;
			}
			// Example with 3 states: activeState 2 becomes 3, wraps to 0. Using a different slot
			// from the one playing lets a cross-fade blend between two distinct states.
			activeState++;
			if (activeState == states.Length)
			{
				activeState = 0;
			}
			AnimState animState = states[activeState];
			if (isAnimatorDisabled)
			{
				// Marks the slot so the next Play into it re-applies the override.
				animState.clipOverriden = false;
			}
			else
			{
				// Skips the override when this slot already holds this clip.
				if (clip != animState.clip || !animState.clipOverriden)
				{
					actor.OverrideAnimationClip(animState.clipToOverride, clip, layerIndex);
					animState.clipOverriden = true;
				}
				// A layer at zero weight shows nothing, so the state starts at time 0 directly
				// instead of blending.
				if (layerWeight == 0f)
				{
					actor.LinkedAnimator.PlayInFixedTime(animState.stateNameHash, layerIndex, 0f);
					if (!useCrossFade)
					{
						// Parameter value activeState + 1 lets controller transitions select the
						// slot; 0 is reserved for idle.
						actor.LinkedAnimator.SetInteger(stateParam, activeState + 1);
					}
				}
				else if (useCrossFade)
				{
					actor.LinkedAnimator.CrossFadeInFixedTime(animState.stateNameHash, transition, layerIndex);
				}
				else
				{
					actor.LinkedAnimator.SetInteger(stateParam, activeState + 1);
				}
				if (animState.speedHash != 0)
				{
					actor.LinkedAnimator.SetFloat(animState.speedHash, speed);
				}
			}
			isPlaying = true;
			isPlayingCustomState = false;
			this.pluginAnimID = pluginAnimID;
			animState.clip = clip;
			animState.speed = speed;
			transitionStart = Time.time;
			transitionStartFrame = OutcastBridge.frameCounter;
			transitionDuration = transition;
			pendingClip = null;
			// Example: transition 0.25 gives 4 per second, reaching full weight in 0.25 seconds; a
			// zero transition gives 60, about one frame at 60 fps.
			layerTransitionSpeed = ((transition != 0f) ? (1f / transition) : 60f);
		}

		/// <summary>
		/// Does not touch the Animator; Update lowers the weight at this rate and plays idle once
		/// it reaches 0.
		/// </summary>
		public void Stop(Actor actor, float transition = 0.25f)
		{
			if (isPlaying)
			{
				isPlaying = false;
				isPlayingCustomState = false;
				layerTransitionSpeed = ((transition != 0f) ? (1f / transition) : 60f);
				pendingClip = null;
			}
		}

		/// <summary>
		/// Stores the speed even while the Animator is disabled so Refresh can re-send it.
		/// </summary>
		public void SetSpeed(Actor actor, float speed)
		{
			AnimState animState = states[activeState];
			animState.speed = speed;
			if (!isAnimatorDisabled && animState.speedHash != 0)
			{
				actor.LinkedAnimator.SetFloat(animState.speedHash, speed);
			}
		}

		/// <summary>
		/// Does nothing until the actor is active and the Animator exists and is initialized; then
		/// re-applies either the queued clip, the current ring slot, or idle, plus the layer
		/// weight.
		/// </summary>
		public void Refresh(Actor actor)
		{
			if (actor.isActiveAndEnabled && actor.LinkedAnimator != null && actor.LinkedAnimator.isInitialized)
			{
				if (pendingClip)
				{
					Play(actor, pendingClip, pendingTransition, pendingSpeed, pendingPluginAnimID);
				}
				else if (isPlaying && !isPlayingCustomState)
				{
					AnimState animState = states[activeState];
					// Example: 1 second after Play on a 2-second clip resumes at 0.5; times past
					// the clip end clamp to 1.
					float normalizedTime = Mathf.Clamp01((Time.time - transitionStart) / animState.clip.length);
					// Overrides unconditionally, without the clipOverriden check used in Play.
					actor.OverrideAnimationClip(animState.clipToOverride, animState.clip, layerIndex);
					animState.clipOverriden = true;
					actor.LinkedAnimator.Play(animState.stateNameHash, layerIndex, normalizedTime);
					if (stateParam != 0)
					{
						actor.LinkedAnimator.SetInteger(stateParam, activeState + 1);
					}
					if (animState.speedHash != 0)
					{
						actor.LinkedAnimator.SetFloat(animState.speedHash, animState.speed);
					}
				}
				else
				{
					// A custom state's name is not kept, so it cannot be resumed; the context
					// falls back to idle.
					if (isPlayingCustomState)
					{
						isPlaying = (isPlayingCustomState = false);
					}
					actor.LinkedAnimator.Play(idleStateNameHash, layerIndex, 0f);
					if (stateParam != 0)
					{
						actor.LinkedAnimator.SetInteger(stateParam, 0);
					}
				}
				if (!dontChangeLayerWeight && actor.LinkedAnimator.GetLayerWeight(layerIndex) != layerWeight)
				{
					actor.LinkedAnimator.SetLayerWeight(layerIndex, layerWeight);
				}
				isAnimatorDisabled = false;
			}
		}

		/// <summary>
		/// Per-frame step: recover from a disabled Animator, replay a queued clip, then advance the
		/// layer weight ramp.
		/// </summary>
		public void Update(Actor actor)
		{
			if (isAnimatorDisabled)
			{
				Refresh(actor);
			}
			// Replays the queued clip only once the layer has left its transition.
			if (pendingClip && actor.isActiveAndEnabled && actor.LinkedAnimator != null && actor.LinkedAnimator.isInitialized && !actor.LinkedAnimator.IsInTransition(layerIndex))
			{
				Play(actor, pendingClip, pendingTransition, pendingSpeed, pendingPluginAnimID);
			}

			// No ramp running, so the weight is left as is.
			if (layerTransitionSpeed == 0f)
			{
				return;
			}
			if (isPlaying)
			{
				// Example: speed 4 and deltaTime 0.016 add 0.064 per frame.
				layerWeight = Mathf.Clamp01(layerWeight + layerTransitionSpeed * Time.deltaTime);
			}
			else
			{
				layerWeight = Mathf.Clamp01(layerWeight - layerTransitionSpeed * Time.deltaTime);
			}
			// Stops the ramp at either end so later frames skip the weight code.
			if (layerWeight == 0f || layerWeight == 1f)
			{
				layerTransitionSpeed = 0f;
			}
			if (actor.isActiveAndEnabled && actor.LinkedAnimator != null && actor.LinkedAnimator.isInitialized && !dontChangeLayerWeight && actor.LinkedAnimator.GetLayerWeight(layerIndex) != layerWeight)
			{
				actor.LinkedAnimator.SetLayerWeight(layerIndex, layerWeight);
				// Once fully faded out, the layer is reset to idle so the next Play starts from
				// idle.
				if (layerWeight == 0f && !isPlaying)
				{
					actor.LinkedAnimator.PlayInFixedTime(idleStateNameHash, layerIndex, 0f);
					if (stateParam != 0)
					{
						actor.LinkedAnimator.SetInteger(stateParam, 0);
					}
				}
			}
		}
	}

	/// <summary>
	/// Combinable with bitwise OR, as the Punch descriptor does.
	/// </summary>
	[Flags]
	public enum ActionFlags
	{
		DisableMoveTriggerAfterThisAction = 1,
		KeepAllTriggers = 2,
		FrontInteraction = 4
	}

	/// <summary>
	/// Ignore is value 0, so a default-constructed descriptor has this type.
	/// </summary>
	public enum ActionTypes
	{
		Ignore,
		PrimaryPluginPrimaryUnity,
		PrimaryPluginSecondaryUnity,
		Secondary,
		EndCurrentAction
	}

	/// <summary>
	/// Runs once before first use of Actor, filling the shared lookup tables used by every
	/// instance.
	/// </summary>
	static Actor()
	{
		// Every value is true, so only presence of a name as a key carries information.
		AdditionalImportantCharacters = new Dictionary<string, bool>
		{
			{
				"vit_mon_ammo",
				true
			},
			{
				"vit_mar_ammo",
				true
			},
			{
				"vit_tmp_ammo",
				true
			},
			{
				"vit_vil_ammo1",
				true
			},
			{
				"vit_vil_ammo0",
				true
			},
			{
				"vit_temples_greeter",
				true
			},
			{
				"1_rice_talan",
				true
			},
			{
				"vit_marion_help_merchant",
				true
			},
			{
				"vit_rebel_chief",
				true
			},
			{
				"vit_rebel_son",
				true
			},
			{
				"vit_hunter",
				true
			},
			{
				"vit_treasure_hunter",
				true
			},
			{
				"vit_mon_guardian",
				true
			},
			{
				"vit_mont_greeter",
				true
			},
			{
				"vit_rebel_one",
				true
			},
			{
				"vit_rebel_two",
				true
			},
			{
				"vit_rebel_three",
				true
			},
			{
				"vit_cavein_worker1",
				true
			},
			{
				"vit_boat_rebel",
				true
			},
			{
				"vit_naarn",
				true
			},
			{
				"1_jewel_thief",
				true
			},
			{
				"vit_beggar_song",
				true
			},
			{
				"vit_beggar_story",
				true
			},
			{
				"vit_artist",
				true
			},
			{
				"vit_vill_greeter",
				true
			}
		};
		// 29 entries; an index above 28 throws.
		ToSnapOnGround = new bool[29] { false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, true };
		// Hashes are computed once so Animator calls can pass ints instead of hashing strings each
		// time.
		NormalizedSpeedId = Animator.StringToHash("NormalizedSpeed");
		CrouchId = Animator.StringToHash("Crouch");
		CrouchEndId = Animator.StringToHash("CrouchEnd");
		CrouchingId = Animator.StringToHash("Crouching");
		CloseUpWeightId = Animator.StringToHash("CloseUpWeight");
		PunchIndexId = Animator.StringToHash("PunchNumber");
		TurnLeftWhileIdleId = Animator.StringToHash("TurnLeftWhileIdle");
		TurnRightWhileIdleId = Animator.StringToHash("TurnRightWhileIdle");
		TurnSpeedMultiplierId = Animator.StringToHash("TurnSpeedMultiplier");
		FightingId = Animator.StringToHash("Fighting");
		RideId = Animator.StringToHash("Ride");
		RidedId = Animator.StringToHash("Rided");
		RideInId = Animator.StringToHash("RideIn");
		BypassRideInId = Animator.StringToHash("BypassRideIn");
		HitFrontId = Animator.StringToHash("HitFront");
		HitBackId = Animator.StringToHash("HitBack");
		HitLeftId = Animator.StringToHash("HitLeft");
		HitRightId = Animator.StringToHash("HitRight");
		MoveId = Animator.StringToHash("Move");
		EnterCinematicId = Animator.StringToHash("EnterCinematic");
		EnableCinematicId = Animator.StringToHash("EnableCinematic");
		InWaterId = Animator.StringToHash("InWater");
		SwimingId = Animator.StringToHash("Swiming");
		// Multiplying a vector component-wise by this keeps X and Z and zeroes Y.
		XZAxis = new Vector3(1f, 0f, 1f);
		// 87 entries whose position is the only link to their action; plain entries are Ignore
		// with TriggerId 0 and no flags.
		ActionDescriptors = new Actor.ActionDescriptor[87]
		{
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginSecondaryUnity,
				TriggerId = Animator.StringToHash("Stop")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Move")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginSecondaryUnity,
				TriggerId = Animator.StringToHash("Jump"),
				Flags = Actor.ActionFlags.DisableMoveTriggerAfterThisAction
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Die")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Dive")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Swim"),
				Flags = Actor.ActionFlags.DisableMoveTriggerAfterThisAction
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("RideIn"),
				Flags = Actor.ActionFlags.KeepAllTriggers
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.Secondary,
				TriggerId = Animator.StringToHash("PropFromToBackPack")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.Secondary,
				TriggerId = Animator.StringToHash("ReloadGun")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Flags = Actor.ActionFlags.FrontInteraction
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Insert"),
				Flags = Actor.ActionFlags.FrontInteraction
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("PushDoor"),
				Flags = Actor.ActionFlags.FrontInteraction
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.Secondary,
				TriggerId = Animator.StringToHash("LeftPropFromToBackPack")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Push"),
				Flags = Actor.ActionFlags.FrontInteraction
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginSecondaryUnity
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginSecondaryUnity
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Grabbed")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Hold")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Eated")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Released")
			},
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Crouch")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginSecondaryUnity,
				TriggerId = Animator.StringToHash("Punch"),
				Flags = (Actor.ActionFlags.DisableMoveTriggerAfterThisAction | Actor.ActionFlags.KeepAllTriggers)
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("SaveGame")
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor
			{
				Type = Actor.ActionTypes.PrimaryPluginPrimaryUnity,
				TriggerId = Animator.StringToHash("Blow"),
				Flags = Actor.ActionFlags.FrontInteraction
			},
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
			new Actor.ActionDescriptor(),
		};
		// 29 entries, like ToSnapOnGround; an index above 28 throws.
		mActorsWithHigerNavigtionPriority = new bool[29] { false, false, false, false, true, true, false, true, true, false, false, false, false, false, true, false, false, false, true, false, false, false, false, true, false, false, false, false, false };
		// One slot, left null here.
		LegacyAnims = new AnimationClip[1];
		// Six ascending values from 0.2 to 1.
		mTransitionDuration = new float[6] { 0.2f, 0.3f, 0.4f, 0.5f, 0.75f, 1f };
		RightHandAttachPosition = new Vector3(0.18f, 0.04f, 0.02f);
		RightHandAttachRotation = new Vector3(0f, 90f, 0f);
		// Left-hand position is the right-hand position with every component negated; the rotation
		// differs by 180 degrees about Y and Z.
		LeftHandAttachPosition = new Vector3(-0.18f, -0.04f, -0.02f);
		LeftHandAttachRotation = new Vector3(0f, 270f, 180f);
		// Hash computed once, like the other parameter IDs above.
		CarryObjectInLeftHandParamId = Animator.StringToHash("CarryObjectInLeftHand");
	}
}
