using System;
using System.Collections.Generic;

using Outcast;

using UnityEngine;
using I2.Loc;

using RootMotion.FinalIK;


using static OutcastBridge;

public partial class Actor : MonoBehaviour
{
	public static System.Collections.Generic.Dictionary<string, bool> AdditionalImportantCharacters = new System.Collections.Generic.Dictionary<string, bool>() { };

	static readonly bool[] ToSnapOnGround = {false, // Undefined = 0,
											 false, // Tank = 1,
											 false, // Chopper = 2,
											 false, // Bee = 3,
											 true, // Human = 4,
											 true, // Cutter = 5,
											 true, // Gorgor = 6,
											 true, // Marion = 7,
											 true, // Kroax = 8,
											 true, // Talan = 9,
											 true, // Primitive = 10,
											 true, // Ventilope = 11,
											 true, // Soldier = 12,
											 true, // Commander = 13,
											 true, // Fisherman = 14,
											 true, // Artisan = 15,
											 true, // Artisan1 = 16,
											 true, // Woman = 17,
											 true, // Megan = 18,
											 true, // FisherWoman = 19,
											 true, // Woman1 = 20,
											 true, // Woman2 = 21,
											 true, // Woman3 = 22,
											 true, // Woman4 = 23,
											 true, // Hag = 24,
											 true, // Child = 25,
											 true, // Priest = 26,
											 true, // Mayor = 27,
											 true, // EssenceBearer = 28,
											 true, // Fabrice = 29,
											 true, // Preacher = 30,
											 true, // PreacherGuard = 31,
											 true, // Ganmeid = 32,
											 true, // Elisha = 33,
											 true, // Rebel = 34,
											 true, // RebelChief = 35,
											 true, // GuardBossMachaon = 36,
											 true, // GuardBossAyslur = 37,
											 true, // JailGuard = 38,
											 true, // Zur = 39,
											 true, // SacrificePrimitive = 40,
											 true, // TwonHa = 41,
											 true, // Wall = 42,
											 true, // PriestOfTheDead = 43,
											 true, // Horse = 44,
											 true, // LeprosSoldier = 45,
											 true, // BattleCommander = 46,
											 false, // Holoport = 47,
											 true, // Annan = 48,
											 true, // Hala = 49,
											 true, // Gossiper = 50,
											 true, // AskForHelp = 51,
											 true, // Uki = 52,
											 true, // Faramir = 53,
											 true, // Enrache = 54,
											 true, // EnrachedBihoreau = 55,
											 true, // Dog = 56,
											 true, // GuardBossRamid = 57
											 true, //WaterEssenceHuman,58
											 true, //EarthEssenceHuman,59
											 true, //FireEssenceHuman,60
											 true, //WindEssenceHuman,61
											 true, //Bishal,62
											 true, //WindEssenceCentaur,63
											 true  //DwarfMechanic,64
											  };

	[NonSerialized] public int Palette;
	public UnityEngine.GameObject StandardResolutionBody;
	public UnityEngine.GameObject HighResolutionBody;
	public UnityEngine.GameObject UnequipedBody;

	public const float TimeBeforeDesactivationIfNotUpdated = 0.5f;
	const float RepresentationFilteringTime = 0.1f;
	const float TwoHaRepresentationFilteringTime = 0.05f;
	const float RepresentationFilteringTimeOnPlattform = 0.05f;

	[NonSerialized] public ActorTypes Type;
	[NonSerialized] public ActorNameId NameId;
	[NonSerialized] public ActorDramaFlags DramaFlags;
	[NonSerialized] public ObjectInstance ObjectInstance;
	[NonSerialized] public IntPtr pOActor;
	[NonSerialized] public GameObject RepresentationGameObject;
	[NonSerialized] public Renderer[] RepresentationRenderers;
	[NonSerialized] public List<GameObject> ActivityChilds;
	[NonSerialized] public cmdActorUpdate PluginState;
	[NonSerialized] public bool IsEnabled;
	[NonSerialized] public bool IsSleeping;
	[NonSerialized] public bool IsUnequiped;

	public Animator LinkedAnimator;
	public Rigidbody LinkedRigidbody;
	public bool UseMecanim;
	[NonSerialized] public bool CanSleep = true;

	[NonSerialized] public Vector3 FilteredPhysicsPosition;

	public Transform TransformForGroundInterpenetrations;

	[NonSerialized] public Navigator LinkedNavigator;
	public Transform EyeShieldTransform;
	float mCurrentEyeShieldRotation = ClosedEyeShieldRotation;
	public Transform RightShoulderTransform;
	public AudioSource LinkedAudioSource;
	public bool DrivenByPlugin = true;
	[NonSerialized] public bool IsDead;
	[NonSerialized] public float DeathTime;
	[NonSerialized] public bool IsGrabbed;
	public Collider FootCollider;
	public Collider DeadCollider;

	public PhysicMaterial BodyPhysicMaterial;
	public PhysicMaterial FootAnchroPhysicMaterial;

	public GameObject[] Equipment;

	[NonSerialized] public List<StateBase> ActiveStates;

	[NonSerialized] public StateGroundChecker CurrentStateGroundChecker;
	[NonSerialized] public StateMoveOnGround CurrentStateMoveOnGround;
	[NonSerialized] public StateIdle CurrentStateIdle;
	[NonSerialized] public StateMoveCycle CurrentStateMoveCycle;
	[NonSerialized] public StateJump CurrentStateJump;
	[NonSerialized] public StateLand CurrentStateLand;
	[NonSerialized] public StateClimbLedge CurrentStateClimbLedge;
	[NonSerialized] public StateTurn180 CurrentStateTurn180;
	[NonSerialized] public StateAim CurrentStateAim;
	[NonSerialized] public StatePropFromToBackPack CurrentStatePropFromToBackPack;
	[NonSerialized] public StateReloadGun CurrentStateReloadGun;
	[NonSerialized] public StateStartMove CurrentStateStartMove;
	[NonSerialized] public StateStopMove CurrentStateStopMove;
	[NonSerialized] public StateDive CurrentStateDive;
	[NonSerialized] public StateSwim CurrentStateSwim;
	[NonSerialized] public StateTalanMoveOnGround CurrentStateTalanMoveOnGround;
	[NonSerialized] public StateRoll CurrentStateRoll;
	[NonSerialized] public StateStartStopCrouch CurrentStateStartStopCrouch;
	[NonSerialized] public StatePunch CurrentStatePunch;
	[NonSerialized] public StateTwonHaControledMove CurrentStateTwonHaControledMove;
	[NonSerialized] public StateEndCurrentAction CurrentStateEndCurrentAction;
	[NonSerialized] public StateFrontInteraction CurrentStateFrontInteraction;
	[NonSerialized] public StateCinematic CurrentStateCinematic;
	[NonSerialized] public StateSaveGame CurrentStateSaveGame;
	[NonSerialized] public float FilteredForwardSpeed;
	[NonSerialized] public float LastIdleExitTime;
	[NonSerialized] public HumanActions CurrentUnityPrimaryAction;
	[NonSerialized] public HumanActions CurrentPluginPrimaryAction;
	[NonSerialized] public HumanActions PreviousPluginPrimaryAction;
	[NonSerialized] public ActionDescriptor LastNonStopPluginPrimaryActionStarted;
	[NonSerialized] public bool GroundRaycastHited;
	[NonSerialized] public RaycastHit GroundRaycastHit;
	[NonSerialized] public bool IsFullyCrouching;
	[NonSerialized] public bool IsBareHandFighting;
	[NonSerialized] public int PunchIndex;
	[NonSerialized] public float LastPunchTime;
	[NonSerialized] public float LastHitTime;

	[NonSerialized] public float WaterAltitude;
	[NonSerialized] public Vector3 LedgePosition;
	[NonSerialized] public Vector3 LedgeNormal;

	[NonSerialized] public FullBodyBipedIK LinkedFullBodyBipedIk;
	[NonSerialized] public AimIK LinkedAimIk;
	[NonSerialized] public LookAtIK LinkedLookAtIk;
	[NonSerialized] public float AimIkWeight;
	[NonSerialized] public float LookAtIkWeight;
	[NonSerialized] public bool ManagedIK;
	[NonSerialized] public float HeadUsedByAnim;
	[NonSerialized] public float BodyUsedByAnim;
	[NonSerialized] public float HighAimingWeight;
	[NonSerialized] public bool AimWhileCrouching;
	[NonSerialized] public Vector3 AimWhileCrouchingStartingPosition;
	[NonSerialized] public string SentenceKey;
	[NonSerialized] public bool HasOrientationRequest;
	[NonSerialized] public float OrientationRequestAngle;
	[NonSerialized] public float AntiCheatClimbDownForeceRequestTime;
	[NonSerialized] public Vector3 Turn180TargetedDirection;
	[NonSerialized] public float LastTurn180BrokeTime;
	[NonSerialized] public AnimationClip CurrentDialogAnim;
	[NonSerialized] public GroundAtributes AreaGroundAttributeToSet;
	[NonSerialized] public GroundAtributes AreaGroundAttributeToClear;
	[NonSerialized] public GroundTypes AreaGroundType;
	[NonSerialized] public string LastGroundTag;
	[NonSerialized] public Prop CurrentGroundProp;
	[NonSerialized] public PlatformingArea LinkedPlatformingArea;
	[NonSerialized] public InAirPlayerChaneler LinkedInAirPlayerChaneler;
	[NonSerialized] public bool ReceivedPositionAndRotationFromPlugin;
	[NonSerialized] public Vector3 PositionFromPlugin;
	[NonSerialized] public Quaternion RotationFromPlugin;
	[NonSerialized] public Vector3 LastNavMeshPos;
	[NonSerialized] public ActorInteractionSystem LinkedInteractionSystem;
	[NonSerialized] public bool IsInCinematic;

	[NonSerialized] public SwimMode SwimMode;
	[NonSerialized] public SwimFlags SwimFlags;
	[NonSerialized] public float SwimWaterAltitude;
	[NonSerialized] public float Exhaustion;
	[NonSerialized] public bool Exhausted;
	[NonSerialized] public bool CrouchActionEndRequest;

	private  bool mFixedUpdateHappened;

	[NonSerialized] public Vector3 Velocity;
	[NonSerialized] public Actor RidedTwonHa;
	[NonSerialized] public Actor RidedTwonHaRequest;
	
	[NonSerialized] public HumanAnimID PlayedAnim;
	[NonSerialized] public Prop FrontInteractor;

	[NonSerialized] public bool IsHologram;
	[NonSerialized] public Transform LeftHandTransform;
	[NonSerialized] public Transform RightHandTransform;
	[NonSerialized] public Transform LeftFootTransform;
	[NonSerialized] public Transform RightFootTransform;
	[NonSerialized] public Vector3 LastPositionFromPlugin;
	[NonSerialized] public Vector3 DeltaPositionFromPlugin;
	[NonSerialized] public Vector3 LocalVelocityFromPlugin;
	[NonSerialized] public Vector3 LocalSmoothVelocityFromPlugin;
	[NonSerialized] public float AllignementXZToCamera;

	public GrounderIK LinkedGrounderIK;
	[NonSerialized] public GrounderFBBIK LinkedGrounderFBBIK;

	CapsuleCollider mMainCollider;

	string mDebugText;
	bool mDebugTextClearRequest;

	bool mResetGrounderRequest = false;
	bool mSnapToGroundRequest = false;

	AudioClip[][] mFootStepSounds;
	float[] mFootStepSoundVolumes;
	bool mLastSoundPlayedIsFootStep;

	int mLastPrimaryActionTriggerId;

	public LimbIK LeftLimbIK;
	public LimbIK RightLimbIK;
	public Transform LeftStirrupTransform;
	public Transform RightStirrupTransform;
	public Transform PommelTransform;

	const float FilterSpeedXZTime = 0.1f;
	float mFilterSpeedXZVelicity;

	const float SpeedXZConsideredNull = 0.1f;

	const float GrounderEnablingSpeed = 4f;

	const float RotateYFilterTime = 0.2f; // Smoothly interpolate the rotation Y between anims
	float mRotationYFiterVelocity;

    const float ExtraGravity = 2;
    const float ExtraGravityWhenGrounded = 5;
    const float ExtraGravityOnstairs = 5;

    const float DefaultDrag = 0.5f;
    const float DragOnStairs = 0.5f;

	const float DefaultCapsuleHeight = 1.8f;
	const float DefaultCapsuleRadius = 0.35f;

	const float ClosedEyeShieldRotation = -15f;
	const float OpenEyeShieldRotation = -160f;

	const float MaximumNormalizedSpeedToStartCrouch = 0.8f;
	const float MaximumNormalizedSpeedWhileAiming = 0.4f;
	const float MaximumNormalizedSpeedToStopCrouchWithAnimation = 0.2f;

	const float MaximumDistanceTalanAutomaticalyLookCutter = 3f;

	public static Actor Cutter = null;
	public static Actor Gorgor = null;
	public static Actor Marion = null;
	public static Actor Kroax = null;
	public static Actor Ventilope = null;

	public static Dictionary<string, Material> PerTalanNameMaterials;

	SkinnedMeshRenderer[] mSkinnedMeshRenderers;
	Vector3 mRepresentationFilteringVelocity;
	Vector3 mFilteredReprensentationPositionInCameraSpace;
	bool mWasAiming;

	bool mPhysicsWasKinematicBeforePause;

	LipSync mLipSync;

	float mLookAtIkWeightFilteringVelocity = 0f;

	Ragdoll mPuppetRagdoll;

	List<TriggerToReset> mAnimatorTriggersToReset;

	bool mApplicationQuiting;

	const float RideSnapTransitionInDuration = 0.5f;
	const float RideSnapTransitionOutDuration = 0.3f;

	const float RideCutterFootIKWeight = 0.8f;

	float mYPosition;
	float mUnfilteredYposition;
	Vector3 mPreviousPosition;
	Vector3 mVelocityFilteringSpeed;

	bool mCrouchEndAuthorized;
	Vector3 mLookAtDirectionInLocalSpace;

	Vector3 mPluginPositionFilteringVelocity;
	bool mResetPluginPositionFilteringRequest;
	public static int NumberSoldiersRenderedCounter = 0;
	public static int NumberSoldiersRendered = 0;
	
	float mInitialLookAtBodyWeight;
	float mInitialLookAtHeadWeight;

	static Transform mAimPoleLookAtTargetsRoot;
	Transform mTwonHaBack;

	float mYOffsetFromBipodGrounding;

	Vector3 mRideSnapedLocalPosition;
	float mRideSnapTransitionStartTime;
	bool mRideSnapTransitionOut;
	Vector3 mRideInitialLeftStirupLocalPosition;
	Vector3 mRideInitialRightStirupLocalPosition;
	Vector3 mRideInitialPommelLocalPosition;

	bool mIsPointingOut;
	float mPointingOutWeightTarget;
	float mPointingOutWeightFilteringSpeed;
	bool mCollidingWithGorgor;

	bool mSnapOnHighestGround;

	bool mDialogFirstCameraCut;

	Actor mDialogInterlocutor;

	static readonly ActionDescriptor[] ActionDescriptors;	// set by the static constructor (Actor.AnimTypesAndStatics.cs); the older table follows
#if OLD_ACTION_DESCRIPTORS
	static readonly ActionDescriptor[] ActionDescriptors = new ActionDescriptor[]{ new ActionDescriptor{Identifier="Move",Type=HumanActionTypes.Move},
	                                                                               new ActionDescriptor{Identifier="Stop",Type=HumanActionTypes.Move},
	                                                                               new ActionDescriptor{Identifier="Jump",Type=HumanActionTypes.Jump},
	                                                                               new ActionDescriptor{Identifier="Climb",Type=HumanActionTypes.Climb},
	                                                                               new ActionDescriptor{Identifier="Run",Type=HumanActionTypes.Move},
	                                                                               new ActionDescriptor{Identifier="Punch",Type=HumanActionTypes.Punch},
	                                                                               new ActionDescriptor{Identifier="Action",Type=HumanActionTypes.Action},
	                                                                               new ActionDescriptor{Identifier="PropFromBackpack",Type=HumanActionTypes.PropFromBackpack},
	                                                                               new ActionDescriptor{Identifier="PropToBackpack",Type=HumanActionTypes.PropToBackpack},
	                                                                               new ActionDescriptor{Identifier="ReloadGun",Type=HumanActionTypes.ReloadGun},
	                                                                               new ActionDescriptor{Identifier="EquipWeapon",Type=HumanActionTypes.EquipWeapon},
	                                                                               new ActionDescriptor{Identifier="UnequipWeapon",Type=HumanActionTypes.UnequipWeapon},
	                                                                               new ActionDescriptor{Identifier="Screenshot",Type=HumanActionTypes.Screenshot},
	                                                                               new ActionDescriptor{Identifier="EndOfPath",Type=HumanActionTypes.EndOfPath},
	                                                                               new ActionDescriptor{Identifier="Dive",Type=HumanActionTypes.Dive},
	                                                                               new ActionDescriptor{Identifier="Swim",Type=HumanActionTypes.Swim},
	                                                                               new ActionDescriptor{Identifier="OrientationTarget",Type=HumanActionTypes.OrientationTarget},
	                                                                               new ActionDescriptor{Identifier="Dodge",Type=HumanActionTypes.Dodge}, 
	                                                                               new ActionDescriptor{Identifier="HitFront",Type=HumanActionTypes.HitFront}, 
	                                                                               new ActionDescriptor{Identifier="HitBack",Type=HumanActionTypes.HitBack}, 
	                                                                               new ActionDescriptor{Identifier="LeaveArea",Type=HumanActionTypes.LeaveArea},
	                                                                               new ActionDescriptor{Identifier="OrientationTargetFinal",Type=HumanActionTypes.OrientationTargetFinal},
	                                                                               new ActionDescriptor{Identifier="Affect",Type=HumanActionTypes.Affect},
																				   new ActionDescriptor{Identifier = "StartMove", Type = HumanActionTypes.StartMove},
																				   new ActionDescriptor{Identifier = "StopMove", Type = HumanActionTypes.StopMove},
																				   new ActionDescriptor{Identifier = "HighAiming1", Type = HumanActionTypes.HighAiming1},
																				   new ActionDescriptor{Identifier = "HighAiming2", Type = HumanActionTypes.HighAiming2},
																				   new ActionDescriptor{Identifier = "HighAiming3", Type = HumanActionTypes.HighAiming3},
																				   new ActionDescriptor{Identifier = "HighAiming4", Type = HumanActionTypes.HighAiming4},
	                                                                               new ActionDescriptor { Identifier = "Ride", Type = HumanActionTypes.Ride },
	                                                                               new ActionDescriptor { Identifier = "UnRide", Type = HumanActionTypes.UnRide },
	                                                                               new ActionDescriptor { Identifier = "TalkForDialog", Type = HumanActionTypes.TalkForDialog }
	};
#endif

	

	[ContextMenu("Set Debug focus to this Actor")]
	public void SetDebugActor()
	{
		DebugSettings.Instance.DebugActor = this;
	}

	public string StoryName
	{
		get
		{
			if (AdditionalImportantCharacters.ContainsKey(name))
				return LocalizationManager.GetTermTranslation(name + "Name");

			if (NameId != ActorNameId.Undefined)
				return LocalizationManager.GetTermTranslation(NameId + "Name");

			return LocalizationManager.GetTermTranslation(Type.ToString());
		}
	}

	public string StoryRole
	{
		get
		{
			if (AdditionalImportantCharacters.ContainsKey(name))
				return LocalizationManager.GetTermTranslation(name + "Role");

			if (NameId != ActorNameId.Undefined)
				return LocalizationManager.GetTermTranslation(NameId + "Role");

			string roleTerm = string.Empty;
			if ((DramaFlags & ActorDramaFlags.EarthEssence) != 0)
				roleTerm = "EarthEssence";
			else if ((DramaFlags & ActorDramaFlags.WateEssence) != 0)
				roleTerm = "WaterEssence";
			else if ((DramaFlags & ActorDramaFlags.FireEssence) != 0)
				roleTerm = "FireEssence";
			else if ((DramaFlags & ActorDramaFlags.WindEssence) != 0)
				roleTerm = "WindEssence";

			return LocalizationManager.GetTermTranslation(roleTerm);
		}
	}

	public bool IsImportant
	{
		get
		{
			return NameId != ActorNameId.Undefined
				|| (DramaFlags & (ActorDramaFlags.Deadlock | ActorDramaFlags.Important)) != 0
				|| AdditionalImportantCharacters.ContainsKey(name);
		}
	}

	float LastInstancesUpdateTime
	{
		get
		{
			if (ObjectInstance != null)
				return ObjectInstance.lastUpdateTime;
			return 0f;
		}
		set
		{
			ObjectInstance.lastUpdateTime = value;
		}
	}

	public bool IsVisible
	{
		get
		{
			Vector3 screenPosition = Cameraman.Instance.Camera.WorldToScreenPoint(transform.position);
			return screenPosition.x > 0f && screenPosition.y > 0f && screenPosition.z > 0f
				&& screenPosition.x < Screen.width && screenPosition.y < Screen.height;
		}
	}

	public bool IsHuman
	{
		get { return Type < ActorTypes.Hag; }
	}

	public bool IsTalan
	{
		get { return Type >= ActorTypes.Human && Type < ActorTypes.Hag; }
	}

	public bool IsTallTalan
	{
		get
		{
			return Type == ActorTypes.Commander || Type == ActorTypes.Priest || Type == ActorTypes.Primitive
				|| Type == ActorTypes.SacrificePrimitive || Type == ActorTypes.RebelChief;
		}
	}

	public bool IsCutterTalanEnemy
	{
		get
		{
			return Type == ActorTypes.Soldier || Type == ActorTypes.Commander || Type == ActorTypes.Primitive
				|| Type == ActorTypes.SacrificePrimitive;
		}
	}

	public bool IsSoldier
	{
		get { return Type == ActorTypes.Soldier || Type == ActorTypes.Commander; }
	}

	static readonly bool[] mActorsWithHigerNavigtionPriority = new bool[]{ false, // Undefined = 0,
	                                                                      false, // Tank = 1,
	                                                                      false, // Chopper = 2,
	                                                                      false, // Bee = 3,
	                                                                      false, // Human = 4,
	                                                                      false, // Cutter = 5,
	                                                                      false, // Gorgor = 6,
	                                                                      false, // Marion = 7,
	                                                                      false, // Kroax = 8,
	                                                                      true, // Talan = 9,
	                                                                      true, // Primitive = 10,
	                                                                      true, // Ventilope = 11,
	                                                                      true, // Soldier = 12,
	                                                                      true, // Commander = 13,
	                                                                      true, // Fisherman = 14,
	                                                                      true, // Artisan = 15,
	                                                                      true, // Artisan1 = 16,
	                                                                      true, // Woman = 17,
	                                                                      false, // Megan = 18,
	                                                                      true, // FisherWoman = 19,
	                                                                      true, // Woman1 = 20,
	                                                                      true, // Woman2 = 21,
	                                                                      true, // Woman3 = 22,
	                                                                      true, // Woman4 = 23,
	                                                                      true, // Hag = 24,
	                                                                      true, // Child = 25,
	                                                                      true, // Priest = 26,
	                                                                      true, // Mayor = 27,
	                                                                      true, // EssenceBearer = 28,
	                                                                      false, // Fabrice = 29,
	                                                                      false, // Preacher = 30,
	                                                                      true, // PreacherGuard = 31,
	                                                                      true, // Ganmeid = 32,
	                                                                      false, // Elisha = 33,
	                                                                      true, // Rebel = 34,
	                                                                      true, // RebelChief = 35,
	                                                                      true, // GuardBossMachaon = 36,
	                                                                      true, // GuardBossAyslur = 37,
	                                                                      true, // JailGuard = 38,
	                                                                      false, // Zur = 39,
	                                                                      true, // SacrificePrimitive = 40,
	                                                                      false, // TwonHa = 41,
	                                                                      false, // Wall = 42,
	                                                                      true,  // PriestOfTheDead = 43,
	                                                                      false, // Horse = 44,
	                                                                      true,  // LeprosSoldier = 45,
	                                                                      true,  // BattleCommander = 46,
	                                                                      false, // Holoport,=47,
	                                                                      false, // Annan,=48,
	                                                                      false, // Hala,=49,
	                                                                      false, // Gossiper,=50,
	                                                                      true,  // AskForHelp,=51,
	                                                                      false, // Uki,=52,
	                                                                      false, // Faramir,=53,
	                                                                      false, // Enrache,=54,
	                                                                      false, // EnrachedBihoreau,=55,
	                                                                      false, // Dog,=56,
	                                                                      true,  // GuardBossRamid = 57,
	                                                                      true,  //WaterEssenceHuman=58,
	                                                                      true,  //EarthEssenceHuman=59,
	                                                                      true,  //FireEssenceHuman=60,
	                                                                      true,  //WindEssenceHuman=61,
	                                                                      true,  //Bishal=62,
	                                                                      false, //WindEssenceCentaur=63,
	                                                                      false  //DwarfMechanic=64
	                                                                      };

	public static readonly int NormalizedSpeedId;
	public static readonly int CrouchId;
	public static readonly int CrouchEndId;
	public static readonly int CrouchingId;
	public static readonly int CloseUpWeightId;
	public static readonly int PunchIndexId;
	public static readonly int TurnLeftWhileIdleId;
	public static readonly int TurnRightWhileIdleId;
	public static readonly int TurnSpeedMultiplierId;
	public static readonly int FightingId;
	public static readonly int RideId;
	public static readonly int RidedId;
	public static readonly int RideInId;
	public static readonly int BypassRideInId;
	public static readonly int HitFrontId;
	public static readonly int HitBackId;
	public static readonly int HitLeftId;
	public static readonly int HitRightId;
	public static readonly int MoveId;
	public static readonly int EnterCinematicId;
	public static readonly int EnableCinematicId;
	public static readonly int InWaterId;
	public static readonly int SwimingId;

	RuntimeAnimatorController mOriginalAnimController;
	AnimatorOverrideController mOverridenAnimController;

	public static LayerMask SurroundingLayerMask;
	public static LayerMask GroundLayerMask;
	public static LayerMask StaticObstaclesLayerMask;
	public static LayerMask GetAltLayerMask;
	public static LayerMask StaticNavMeshLayerMask;
	public static LayerMask PunchLayerMask;

	public static Vector3 XZAxis;

	public AnimContext PrimaryAnimContext;
	public AnimContext SecondaryAnimContext;
	public AnimContext DialogAnimContext;

	bool mDisableAnimFromPlugin;

	[NonSerialized] public bool EnableGrounderBecauseMovingOnGround = true;
	[NonSerialized] public bool EnableAimingIK = true;
	[NonSerialized] public float MasterIKWeight = 1f;
	[NonSerialized] public float ColliderScaleTarget = 1f;
    private AnimatorCullingMode mSavedCullingMode = AnimatorCullingMode.CullUpdateTransforms;

    private int[] mFloatParamsToSave = new int[] { };
    private int[] mBoolParamsToSave = new int[] { };
    private int[] mIntParamsToSave = new int[] { };

	static AnimationClip[] LegacyAnims;
	static float[] mTransitionDuration;

	const int FlameNumberWhenBurning = 5;
	const float InvisibilityDelayAfterEffect = 0.3f;
	const float InvisibilityEffectSpeed = 0.01f;

	public Transform RootForBodyTransitionEffect;
	public Transform RootForBubblesEffect;
	public Transform Flies;
	public ParticleSystem BoosterParticleSystem;
	public AudioSource BoosterAudioSource;

	ParticleSystem[] mFlames;

	bool mWasInvisible;
	bool mIsInvisible;
	
	List<Material> mOriginalMaterials;
	List<Transform> mTransformsForBodyTransitionEffect;

	float mBecomeInvisibleRequestTime;
	float mBecomeVisibleRequestTime;

	float mInvisibilityEffectUVOffset;
	bool mAboveWatter;

	ActorEffect mCurrentEffect;

	Actor mCurrentEffectPartner;

	GameObject mHealingEffectGameObject;

	bool mHammerHit;

	[NonSerialized] public Transform HeadTransform;
	[NonSerialized] public Transform BackTransform;
	[NonSerialized] public Transform LeftElbowTransform;
	[NonSerialized] public Transform RightElbowTransform;
	[NonSerialized] public Transform LeftKneeTransform; 
	[NonSerialized] public Transform RightKneeTransform;
	[NonSerialized] public ParticleSystem BubblesParticleSystem;

	[NonSerialized] public bool IsBurning;
	[NonSerialized] public Shield LinkedShield;
	[NonSerialized] public bool BoosterActive;

	static readonly Vector3 RightHandAttachPosition = new Vector3(0.1377089f, 0.0180841f, -0.01173637f);
	static readonly Vector3 RightHandAttachRotation = new Vector3(270.124f, 347.6795f, 60.8785f);
	static readonly Vector3 LeftHandAttachPosition = new Vector3(0.1419029f, 0.01441331f, -0.03546927f);
	static readonly Vector3 LeftHandAttachRotation = new Vector3(2.408173f, 38.83091f, 157.0111f);
	static readonly int CarryObjectInLeftHandParamId = Animator.StringToHash("CarryObjectInLeftHand");

	public CapsuleCollider AimingCollider;

	[NonSerialized] public Gun CurrentGun;

	[NonSerialized] public bool LazerActive;
	[NonSerialized] public bool CookerFiring;

	[NonSerialized] public Prop LeftHandProp;
	[NonSerialized] public Prop RightHandProp;

	[NonSerialized] public Transform Head;

	[NonSerialized] public int ForceAimingFrameDecounter;

	[NonSerialized] public GameObject AttachedCart;
	Gun mAimingGun;

	#region HUD

	const float HUDAppearanceDistanceImportantActors = 10f;
	const float HUDAppearanceDistanceForUnimportantActors = 5f;
	const float HUDReamorcingDistance = 12f;
	const float HUDLifeDurationeForUnimportantActors = 5f;
	const float HUDLifeDurationeForImportantActors = 10f;
	const float HUDMinimumTimeIntervalForUnimportantActors = 15f;
	const float HUDMinimumTimeIntervalForSameType = 120f;
	const float HUDDisappearanceEffectDurration = 2f;
	const float MinimumShowDelayAfterPieMenu = 1f;
	const float MinimumTimeIntervalBetweenShowActorHUD = 3f;
	const float MinimumActorHUDDistanceFromCamera = 2f;
	const float MaximumSoldierHUDDistanceFromCamera = 50f;

	bool mIsHUDAmorced = true;
	Renderer mRenderer;
	ActorHUD mActorHud;
	SoldierHUD mSoldierHud;
	GameObject mMapMarkerGameObject;
	GameObject mExtendedMapMarkerGameObject;
	float mLastHUDCreationTime;
	float mHUDDesactivationTimeRequest;
	float mLastRelationship;
	bool mHasNewRelationship;

	readonly bool[] mActorsWithHUD = new bool[]{ false, false, false, false, false, false,
												 true, true, true, true, true, true, true, true, true, true, true, true, true, true,
												 false, false,
												 true, true,
												 false, false, false, false, false
											  };

	#endregion //HUD
}
