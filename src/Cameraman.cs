/// <summary>
/// Drives the game camera rig every frame from the state the plugin bridge pushes through
/// SetStateFromGamePlugin and from the player actor's pose. Scripted states copy the plugin pose.
/// Dialogs frame the focused character and pull the lens forward past obstacles. The free
/// third-person state picks a probe, applies lateral bumpers, corner raycasts, back clamping,
/// corridor and obstacle tests and close-up blending, and only then does
/// UpdateCameraPositionAndRotation write the lens transform. TargetFiltered is the shared look-at
/// point, and mDisableFrameDecounter suspends both plugin intake and camera updates for a few
/// frames after a cinematic switch or teleport. Awake blanks rendering until Enable(true), Start
/// builds the layer masks, cull distances and the screenshot command buffer, and Update then runs
/// the camera, flash, map-scan, colour and frame-rate logic.
/// </summary>
public class Cameraman : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Shared by OnShowDialogEvent and OnShowCinematicEvent; show is true when the dialog or
	/// cinematic begins and false when it ends.
	/// </summary>
	public delegate void OnShowDialogOrCinematicFunction(bool show);	

	/// <summary>
	/// Eye height above the player position used for the scope-mode rig, and the low end of the
	/// crouch camera-height lerp in UpdateCamera.
	/// </summary>
	public const float	CameraHeightInFirstPerson = 1.75f;

	private const float ProbeCastRayPartBackupDistanceSecurityMargin = 0.3f;

	/// <summary>
	/// A new best-scoring probe is considered at most every 2 s unless aiming, and the current
	/// probe's refined local position is re-read at most every 5 s.
	/// </summary>
	private const float CameraProbeMinimumChangeTimeInterval = 2.0f;
	private const float CameraProbeMinimumRefinmentTimeInterval = 5.0f;
	/// <summary>
	/// The filtered local offset moves toward the probe target at 1 unit per second; a gap larger
	/// than 5 units is cut straight instead of travelled.
	/// </summary>
	private const float CameraFilteringSpeed = 1.0f;
	private const float CameraFilteringCutDistance = 5.0f;

	/// <summary>
	/// Bumper rays are 1 unit long and the reaction is (1 - hitDistance)^3, so a wall 0.5 away
	/// gives 0.125 and pushes the camera 0.125 units the other way; it rises over a 1 s smoothing
	/// time and falls over 2 s.
	/// </summary>
	private const float LateralBumperSize = 1.0f;
	private const float LateralBumperReactionExponent = 3.0f;
	private const float LateralBumperSmoothingTime = 1.0f;

	private const float CameraLateralCollisionCheckDistance = 2.0f;
	/// <summary>
	/// The camera may recede from the target at 0.5 units/s, or 2 units/s on distant-camera
	/// platform areas or while crouching; after a sudden jump backwards, receding is held off for 1
	/// s.
	/// </summary>
	private const float CameraMaximumBackupSpeed = 0.5f;
	private const float CameraMaximumBackupFastSpeed = 2f;
	private const float CameraBackupDisablingDurationAfterCollision = 1.0f;
	private const float BackCalmpingToleranceMaximumThickness = 2.0f;
	/// <summary>
	/// Squared against the distance from TargetFiltered, so leaving 2 units (4 squared) while
	/// mGoes1stPersonInCloseup is set tells the plugin to leave first person.
	/// </summary>
	private const float CameraQuit1stPersonCloseupDistanceTreshold = 2f;

	/// <summary>
	/// Corridor rays start 0.8 and 1.6 units back from the target toward the camera.
	/// </summary>
	private const float CameraCorridorForwardRaysDistance = 0.8f;
	/// <summary>
	/// A shake leg counts as arrived within 0.1 units, compared squared as 0.01.
	/// </summary>
	private const float ShakingOffsetOnTargetTolerance = 0.1f;
	private const float ShakeRestSpeed = 3f;
	/// <summary>
	/// Recoil lifts the target and pulls the camera back by up to 0.03 units; the same value is the
	/// SmoothDamp time for the plugin Y offset while aiming.
	/// </summary>
	private const float RecoilDistance = 0.03f;

	/// <summary>
	/// Enter and leave blends of the modal 3D dialog each take 0.3 s, eased by a square root in
	/// UpdateCamera.
	/// </summary>
	private const float Modal3DDialogTransitionDuration = 0.3f;
	
	private const float TargetDeltaToResetFilter = 3f;
	/// <summary>
	/// Flash fade-in and fade-out each last 0.2 s; the value is also the base term of the target
	/// smoothing time in UpdateCamera.
	/// </summary>
	private const float FlashDuration = 0.2f;

	/// <summary>
	/// Each shake target component ends up with a magnitude between 0.05 and 0.1; ShakeSpeed scales
	/// that leg's movement rate.
	/// </summary>
	private const float ShakingRadius = 0.1f;
	private const float ShakeSpeed = 300f;
	/// <summary>
	/// Idle and ExitModal3DDialog are aliases that compare equal to DrivenByPlugin and
	/// LeaveModal3DDialog, so switches on State treat them the same.
	/// </summary>
	public enum States
	{
		DrivenByPlugin,
		EnterModal3DDialog,
		InModal3DDialog,
		LeaveModal3DDialog,
		Idle = DrivenByPlugin,
		ExitModal3DDialog = LeaveModal3DDialog
	}

	// Older name of the plugin camera states: from Man1 (a scripted camera) up, the player does not drive the camera.
	public static class CameraStates
	{
		public const OutcastBridge.CameraState Man1 = OutcastBridge.CameraState.Scripted;
	}

	/// <summary>
	/// Clip distances set per platform in the inspector; value picks one by the current quality
	/// level name.
	/// </summary>
	[System.Serializable]
	public struct DistanceSetting
	{
		public float PCLow;
		public float PCMedium;
		public float PCHigh;
		public float PS4;
		public float XB1;

		public float value
		{
			get
			{
				// Any quality name other than the three listed logs an error and falls back to
				// PCMedium; the PS4 and XB1 fields are not read here.
				switch (UnityEngine.QualitySettings.names[UnityEngine.QualitySettings.GetQualityLevel()])
				{
					case "Good": return PCLow;
					case "Beautiful": return PCMedium;
					case "Fantastic": return PCHigh;
					default:
						UnityEngine.Debug.LogError("Unrecognized quality setting");
						return PCMedium;
				}
			}
		}
	}
	
	/// <summary>
	/// Camera is the lens, a child of this rig; third-person code moves the lens in world space,
	/// while scripted and dialog modes reset it to the rig origin.
	/// </summary>
	public UnityEngine.Camera				Camera,
											SkyCamera;

	/// <summary>
	/// Must hold at least one entry: Probes[0] is the default after ResetProbes and is forced
	/// whenever the player is aiming.
	/// </summary>
	public CameraProbe[]					Probes;

	/// <summary>
	/// FarClipping sets the far plane; the other three fill per-layer cull distances in
	/// SetupDistanceCulling.
	/// </summary>
	public DistanceSetting					FarClipping;
	public DistanceSetting					MediumClipping;
	public DistanceSetting					CloseClipping;
	public DistanceSetting					VeryCloseClipping;
	public UnityEngine.Camera				MapCamera;

	/// <summary>
	/// The active field of view is divided by ScaleFactor, so 65 at scale 1.3 gives 50; the
	/// close-up near plane replaces the normal one in dialogs, close-ups, corridors and cinematics.
	/// </summary>
	public float							FieldOfView = 65f,
											DialogFieldOfView = 35f,
											ModerateDialogFieldOfView = 45f,
											CinematicFieldOfView = 45f,
											NearClippingPlane = 0.3f,
											NearClippingPlaneForCloseups = 0.05f;

	/// <summary>
	/// Scaled in UpdateCamera by the close-up weight: 0.5 s of smoothing away from close-up and 0.1
	/// s at full close-up.
	/// </summary>
	public float							TargetFilteringTime = 0.5f;

	/// <summary>
	/// Offsets from TargetFiltered in rig space (TransformDirection), blended by the close-up
	/// weights in Update3rdPersonCamera.
	/// </summary>
	public UnityEngine.Vector3				RelativePositionFromTargetIndoor,
											RelativePositionFromTargetWhenAiming,
											RelativePositionFromRidingTargetWhenAiming,
											RelativePositionFromTargetWhenHandFigthing,
											RelativePositionFromTargetSafe,
											RelativePositionFromRidingTargetSafe;

	public UnityStandardAssets.ImageEffects.ScreenOverlay	FlashScreenOverlay;
	public UnityEngine.Camera				XRayCamera;
	public EnvironmentScanningPostEffect	EnvironmentScanningEffect;

	/// <summary>
	/// The setter stamps LastStateChangeTime only on a real change, which lets UpdateCamera detect
	/// the first frame of a cinematic by comparing it with Time.time.
	/// </summary>
	public OutcastBridge.CameraState		StateInPlugin
	{
		get
		{
			return mStateInPlugin;
		}
		set
		{
			if (mStateInPlugin != value)
				LastStateChangeTime = UnityEngine.Time.time;

			mStateInPlugin = value;
		}
	}

	/// <summary>
	/// Starts true, but Awake immediately calls Enable(false), so nothing renders or updates until
	/// Enable(true).
	/// </summary>
	private bool							mIsEnabled = true;

	[System.NonSerialized]
	public float							LastStateChangeTime;

	/// <summary>
	/// TargetFiltered is the smoothed look-at point; PositionRelativeToTarget comes from the
	/// plugin, with its Y smoothed and X and Z copied.
	/// </summary>
	[System.NonSerialized]
	public UnityEngine.Vector3				TargetFiltered,
											PositionRelativeToTarget;

	[System.NonSerialized]
	public bool								IsIndoor;

	/// <summary>
	/// Set by teleports, scripted states, leaving scope mode or a target jump over 3 units;
	/// UpdateCamera consumes it by snapping the filtered target.
	/// </summary>
	[System.NonSerialized]
	public bool								ResetTargetFilterRequest;

	/// <summary>
	/// Horizontal squared distance from the player to the lens, refreshed at the end of each
	/// UpdateCamera, even while the pie menu is open.
	/// </summary>
	[System.NonSerialized]
	public float							Square2DDistanceFromPlayer;

	[System.NonSerialized]
	public UnityEngine.Transform			FocusedCharacterTransform;
	/// <summary>
	/// Remaining shake legs; UpdateShaking decrements it each time a random offset target is
	/// reached.
	/// </summary>
	[System.NonSerialized]
	public float							ShakingNumber;

	/// <summary>
	/// Recoil and BlurFlash are one-shot triggers that UpdateShaking clears once the effect nearly
	/// peaks, letting the filtered value fall back.
	/// </summary>
	[System.NonSerialized]
	public bool								Recoil,
											BlurFlash,
											Modal3DDialogCollision;
	/// <summary>
	/// IsInCloseUp is true while obstacles are near or the close-up weight is still above zero;
	/// CloseupOutPhase marks the weight receding.
	/// </summary>
	[System.NonSerialized]
	public bool								IsInCloseUp,
											CloseupOutPhase;

	/// <summary>
	/// Copies of the close-up weights taken in UpdateCamera before Update3rdPersonCamera changes
	/// them, so the camera offset uses the same weights the target offset used this frame.
	/// </summary>
	[System.NonSerialized]
	public float							FrameCoherentCloseUpWeight,
											FrameCoherentSafeCloseupWeight,
											FrameCoherentIndoorCloseupWeight,
											FrameCoherentAimingCloseupWeight;
	
	private bool							mIsInScopeMode;
	
	[System.NonSerialized]
	public bool								IsInXRay,
											IsInFlyMode,
											IsPausedInFlyMode;

	private bool							mWasInDialog;
	private States							mState;
	/// <summary>
	/// mTargetRaw is the unsmoothed look-at point, mFilteredTargetOffset its height offset above
	/// the player, and mTargetFilteringSpeed the SmoothDamp velocity.
	/// </summary>
	private UnityEngine.Vector3				mTargetRaw,
											mFilteredTargetOffset,
											mTargetFilteringSpeed;
	private bool							mIsIn3rdPerson;
	private float							mScaleFactor;
	private float							mPluginRelativePositionYFilteringSpeed;
	
	[System.NonSerialized]
	public OutcastBridge.CameraDialogMode	DialogMode;

	[System.NonSerialized]
	public float							BlurFlashWeight;

	private OutcastBridge.CameraState		mStateInPlugin;
	/// <summary>
	/// mStartingCameraWorldPosition is the probe position before bumpers and clamps; the difference
	/// from mNewCameraWorldPosition shifts the look point by the same amount.
	/// </summary>
	private UnityEngine.Vector3				mNewCameraWorldPosition,
											mStartingCameraWorldPosition,
											mCameraLocalPositionTarget,
											mCameraLocalPositionFiletred;
	/// <summary>
	/// Last frame's camera-to-target distance, kept so bumper rays use the smaller of two frames'
	/// distances.
	/// </summary>
	private float							mDistanceFromTargetForPrediction;


	private float							mRightBumperReaction,
											mLeftBumperReaction,
											mRightBumperReactionFilteringSpeed,
											mLeftBumperReactionFilteringSpeed;

	/// <summary>
	/// Back-clamp depth stored relative to the target depth, so BackClampPosition can re-apply it
	/// after the lens has turned.
	/// </summary>
	private float							mBackZFromTargetZ;
	private bool							mIsBackClamped;
	private bool							mBackCollisionFound;

	// Camera shaking vars
	private bool							mMovingToShakeTarget;
	private UnityEngine.Vector3				mShakingOffsetTarget,
											mCurrentShakingOffset;
	private float							mPreviousShakingOffsetSquareDistanceToTarget,
											mCurrentShakeMoveSpeed;

	// Recoil vars
	private float							mRecoilOffset,
											mRecoilOffsetFilterSpeed;
	private float							mBlurFlashFilterSpeed;

	// Camera probes vars
	private CameraProbe						mCurrentProbe;
	private float							mProbeChangeTime,
											mProbeRefinmentTime;

	// Camera 3rd person vars
	private float							mCurrentCameraDistanceFromTarget,
											mFilteredRequestedDistanceFromTarget,
											mRequestedDistanceFromTargetFilterVelocity;
	private float							mDisableCameraBackupTillTime;
	private bool							mCameraForwarding;

	// Near Obstacle vars
	private UnityEngine.Vector3				mCloseUpPositionRelativeToTarget,
											mCloseUpPositionRelativeToTargetFilteringVelocity;
	/// <summary>
	/// mIsNearObstacles is re-evaluated only 2 s after it last turned true, which stops the
	/// close-up from flickering.
	/// </summary>
	private bool							mIsNearObstacles;
	private float							mIsNearObstaclesStartTime;
	/// <summary>
	/// Extra world height added to the third-person camera while in close-up, computed in
	/// UpdateCamera.
	/// </summary>
	private float							mPositionYOffset;
	private bool							mGoes1stPersonInCloseup;


	/// <summary>
	/// Has hysteresis: entering needs 3 of 4 corridor ray hits, staying needs 1.
	/// </summary>
	private bool							mIsInCorridor;

	// Dialog camera vars
	private float							mStateTransitionTime;
	private UnityEngine.Vector3				mCameraPositionInModal3DDialog,
											mCameraPositionBeforeModal3DDialog;
	private UnityEngine.Quaternion			mCameraRotationBeforeModal3DDialog;
	/// <summary>
	/// While above zero, plugin updates are ignored and UpdateCamera returns early;
	/// SetStateFromGamePlugin counts it down once per call.
	/// </summary>
	private int								mDisableFrameDecounter;

	// Debugging
	private bool							mClearDebugTextRequest;
	private string							mDebugText;
	private UnityEngine.Color				mDebugRayColor;

	/// <summary>
	/// Last dialog pose from the plugin; a large change from it marks a new dialog shot.
	/// </summary>
	private bool							mReceivedDialogDataFromPlugin;
	private UnityEngine.Vector3				mDialogPositionFromPlugin;
	private UnityEngine.Quaternion			mDialogRotationFromPlugin;

	/// <summary>
	/// Non-null exactly while disabled, holding each camera's culling mask in the same order as
	/// mCameras.
	/// </summary>
	private int[]							mCullingMasksWhenEnabled;
	private FlyCameraController				mFlyCamController;

	/// <summary>
	/// Auto frame-rate state: whether frames run slow, when that began and when full rate was last
	/// tried.
	/// </summary>
	private bool							mIsAt30FPS;
	private float							mIsAt30FPSStartTime;
	private float							mLast60FPSCheckTime;

	private	bool							mIsFlashing,
											mFlashFadeOutPhase;
	private float							mFlashStartTime;
	/// <summary>
	/// Every camera under the rig, gathered in Awake.
	/// </summary>
	private UnityEngine.Camera[]			mCameras;
	private UnityStandardAssets.ImageEffects.SunShafts	mSunShafts;

	private bool							mUseDialogFieldOfView,
											mUseModerateDialogFieldOfView;
	/// <summary>
	/// Close-up weights in 0..1, eased in Update3rdPersonCamera and combined multiplicatively in
	/// UpdateCamera.
	/// </summary>
	private float							mCloseUpWeight;
	private float							mSafeCloseupWeight;
	private float							mIndoorCloseupWeight;
	private float							mAimingCloseupWeight;
	private float							mLastCrouchTime;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static raycast helpers read TargetFiltered
	/// through it.
	/// </summary>
	public static Cameraman					Instance;
	public static event OnShowDialogOrCinematicFunction OnShowDialogEvent;
	public static event OnShowDialogOrCinematicFunction OnShowCinematicEvent;
	public Prism.Utils.PrismPreset[]		WorldPrismPresets,
											WorldPrismDialogPresets;
	public Prism.Utils.PrismPreset			UnderwaterPrismPreset,
											XRayPrismPreset;
	/// <summary>
	/// Built once in Start; the grabbed mask drops Monsters, and the dialog masks swap Monsters for
	/// Actors or Player.
	/// </summary>
	public static UnityEngine.LayerMask		CollisionLayerMask,
											CollisionWhenGrabbedLayerMask,
											DialogCutterFocusedCollisionLayerMask,
											DialogTalanFocusedCollisionLayerMask;

	private PrismEffects					mPrismEffects;

	/// <summary>
	/// Pose and timing stored by Cut and blended in by UpdateCameraPositionAndRotation; mFixedTime
	/// of zero means no cut is active.
	/// </summary>
	public UnityEngine.Vector3				mFixedPosition,
											mFixedTarget;
	public float							mFixedTime,
											mFixedDuration,
											mFixedDelay;

	private bool							mInitialized;
	
	public bool								IsInSingleControlerFlyMode
	{
		get
		{
			// True only in fly mode with a fly controller present and a single input controller.
			return IsInFlyMode && FlyCameraController.Instance && !InputControler.Instance.MultipleControlers;
		}
	}
	
	private void Awake()
	{
		Instance = this;
		// Clearing the UI bit before Enable(false) means the saved mask, and so the mask
		// Enable(true) restores, also lacks UI.
		Camera.cullingMask &= ~(1 << UnityEngine.LayerMask.NameToLayer("UI"));
		mFlyCamController = GetComponentInChildren<FlyCameraController>();
		mCameras = GetComponentsInChildren<UnityEngine.Camera>();
		Enable(false);
	}

	private void OnDestroy()
	{
		Instance = null;
		ReleaseScreenShotBuffers();
	}

	private void Start()
	{
		mPrismEffects = Camera.GetComponent<PrismEffects>();
		// WorldPrismPresets is indexed by world id and needs an entry for every world.
		mPrismEffects.SetPrismPreset(WorldPrismPresets[(int)WorldSettings.Instance.worldId]);
		mSunShafts = Camera.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>();

		CollisionLayerMask = UnityEngine.LayerMask.GetMask("Static Environment - far clipping",
														   "Static Environment - medium clipping",
														   "Static Environment - close clipping",
														   "Static Environment - very close clipping",
														   "Static Environment - ignored by carts",
														   "Static Environment - indoor",
														   "Ignored by bullets",
														   "Props",
														   "Carts",
														   "Monsters");

		CollisionWhenGrabbedLayerMask = UnityEngine.LayerMask.GetMask("Static Environment - far clipping",
																	  "Static Environment - medium clipping",
																	  "Static Environment - close clipping",
																	  "Static Environment - very close clipping",
																	  "Static Environment - ignored by carts",
																	  "Static Environment - indoor",
																	  "Ignored by bullets",
																	  "Props",
																	  "Carts");

		DialogCutterFocusedCollisionLayerMask = UnityEngine.LayerMask.GetMask("Static Environment - far clipping",
																			  "Static Environment - medium clipping",
																			  "Static Environment - close clipping",
																			  "Static Environment - very close clipping",
																			  "Static Environment - ignored by carts",
																			  "Static Environment - indoor",
																			  "Ignored by bullets",
																			  "Props",
																			  "Carts",
																			  "Actors");

		DialogTalanFocusedCollisionLayerMask = UnityEngine.LayerMask.GetMask("Static Environment - far clipping",
																			 "Static Environment - medium clipping",
																			 "Static Environment - close clipping",
																			 "Static Environment - very close clipping",
																			 "Static Environment - ignored by carts",
																			 "Static Environment - indoor",
																			 "Ignored by bullets",
																			 "Props",
																			 "Carts",
																			 "Player");

		// Needs Probes to be non-empty, since it reads Probes[0].
		ResetProbes();
		// Starts the target offset 2 units up, the default camera height, so the first frames
		// don't ease up from the feet.
		mFilteredTargetOffset = new UnityEngine.Vector3(0, 2f, 0);

		SetupDistanceCulling();

		if (OutcastBridge.Instance)
			OutcastBridge.SetCameraConfig(1);

		// Attaches the screenshot blit to the main camera from the first frame on.
		InitScreenShotBuffers();
	}

	public void Enable(bool enabled)
	{
		// The HUD camera is moved under the GUI manager first; worldPositionStays false keeps its
		// local pose on each reparenting.
		if (GUIManager.Instance)
			GUIManager.Instance.HUDCameraGameObject.transform.SetParent(GUIManager.Instance.transform, false);
	
		// Only the first disable saves and zeroes the masks, so a repeated Enable(false) can't
		// overwrite the saved masks with zeros; a repeated Enable(true) does nothing.
		if (!enabled && mCullingMasksWhenEnabled == null)
		{
			mCullingMasksWhenEnabled = new int[mCameras.Length];

			for (int i = 0; i < mCameras.Length; i++)
			{
				mCullingMasksWhenEnabled[i] = mCameras[i].cullingMask;
				mCameras[i].cullingMask = 0;
			}
		}
		else if (enabled && mCullingMasksWhenEnabled != null)
		{
			for (int i = 0; i < mCullingMasksWhenEnabled.Length; i++)
				mCameras[i].cullingMask = mCullingMasksWhenEnabled[i];
			
			mCullingMasksWhenEnabled = null;
		}

		mIsEnabled = enabled;

		if (GUIManager.Instance)
			GUIManager.Instance.HUDCameraGameObject.transform.SetParent(enabled ? transform : GUIManager.Instance.transform, false);
	}
	
	public void SetupDistanceCulling(float multiplicator = 1.0f)
	{
		Camera.farClipPlane = FarClipping.value * multiplicator;

		// One entry per Unity layer; a zero entry leaves that layer culled by the far plane only.
		float[] distances = new float[32];
		distances[UnityEngine.LayerMask.NameToLayer("Static Environment - medium clipping")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Tents")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Static Environment - ignored by carts")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Static Environment - indoor")] = VeryCloseClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Props")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Carts")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Actors")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Monsters")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Ragdoll")] = MediumClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Static Environment - close clipping")] = CloseClipping.value * multiplicator;
		distances[UnityEngine.LayerMask.NameToLayer("Static Environment - very close clipping")] = VeryCloseClipping.value * multiplicator;
		Camera.layerCullDistances = distances;

		// Stored squared for comparison with squared distances: 90 gives 8100 and 110 gives 12100.
		ActorsSleepingSquareDistance = Loader.Instance.LowCpuMode ? 90 : 110;
		ActorsSleepingSquareDistance *= ActorsSleepingSquareDistance;
	}

	private void ResetProbes(bool fullReset = true)
	{
		// Zeroing the local target puts the lens at the rig origin until the next probe
		// refinement.
		mCameraLocalPositionTarget = mCameraLocalPositionFiletred = UnityEngine.Vector3.zero;
		TargetFiltered = mTargetRaw;
		mCurrentProbe = Probes[0];
		// Stamping all three times with now means no new probe for 2 s and no refinement for 5 s
		// unless the player aims or the probe changes.
		mDisableCameraBackupTillTime = mProbeChangeTime = mProbeRefinmentTime = UnityEngine.Time.time;
		
		foreach (CameraProbe probe in Probes)
			probe.IsCurrent = false;


		// A partial reset, used when entering third person, keeps the distance, corridor, close-up
		// and bumper state.
		if (fullReset)
		{
			mCurrentCameraDistanceFromTarget = float.MaxValue;
			mCameraForwarding = mIsInCorridor = IsInCloseUp = mIsBackClamped = CloseupOutPhase = false;
			mRightBumperReaction = mLeftBumperReaction = mRightBumperReactionFilteringSpeed = mLeftBumperReactionFilteringSpeed = mCloseUpWeight = 0;
		}
	}

	[System.NonSerialized]
	public float ActorsSleepingSquareDistance;
	/// <summary>
	/// Dialog means the plugin state FirstNonInteractive.
	/// </summary>
	public bool IsInDialog { get { return StateInPlugin == OutcastBridge.CameraState.FirstNonInteractive; } }

	public bool IsInScopeMode
	{
		get { return mIsInScopeMode; }
		set
		{
			// OnFreeCameraChange runs only on an actual change, so repeated plugin frames with the
			// same mode don't redo its resets.
			if (value != mIsInScopeMode)
			{
				mIsInScopeMode = value;
				OnFreeCameraChange();
			}
		}
	}
	
	public float ScaleFactor
	{
		get { return mScaleFactor; }
		set
		{
			mScaleFactor = value;

			// The field of view applies to the main camera and every camera under it; e.g. a
			// dialog field of view of 35 at scale 0.7 gives 50.
			foreach (UnityEngine.Camera camera in Camera.GetComponentsInChildren<UnityEngine.Camera>())
			{
				camera.fieldOfView = (mUseDialogFieldOfView ? (mUseModerateDialogFieldOfView ? ModerateDialogFieldOfView : DialogFieldOfView) : FieldOfView) / mScaleFactor;
			}
		}
	}

	public bool IsInCinematic { get { return StateInPlugin == OutcastBridge.CameraState.Story; } }

	public States State
	{
		get {
			return mState;
		}

		set {
			mState = value;
			// The timestamp is read by UpdateCamera to drive the 0.3 s modal dialog transition.
			mStateTransitionTime = UnityEngine.Time.time;

			switch(mState)
			{
			case States.EnterModal3DDialog:
				mCameraPositionBeforeModal3DDialog = Camera.transform.position;
				mCameraRotationBeforeModal3DDialog = Camera.transform.rotation;
				// The destination is OffsetFromTargetIn3DDialogMode expressed in the Cutter back
				// transform's frame.
				mCameraPositionInModal3DDialog = Actor.Cutter.BackTransform.TransformPoint (OffsetFromTargetIn3DDialogMode);
				UnityEngine.Vector3 direction = mCameraPositionInModal3DDialog - mCameraPositionBeforeModal3DDialog;
				UnityEngine.Debug.DrawLine (mCameraPositionInModal3DDialog, mCameraPositionBeforeModal3DDialog, UnityEngine.Color.blue, 100);
				UnityEngine.RaycastHit	hit;
				// Casts from the current lens toward the destination, overshooting by 1 unit; if
				// that is clear, a second ray from 2 units above Cutter overshoots by 0.5.
				Modal3DDialogCollision = UnityEngine.Physics.Raycast (mCameraPositionBeforeModal3DDialog, direction.normalized, out hit, direction.magnitude + 1, CollisionLayerMask);

				if (!Modal3DDialogCollision)
				{
					UnityEngine.Vector3 torsoPosition = Actor.Cutter.transform.position + UnityEngine.Vector3.up * 2;
					direction = mCameraPositionInModal3DDialog - torsoPosition;
					Modal3DDialogCollision = UnityEngine.Physics.Raycast (	torsoPosition,
					                                             			direction.normalized,
					                                             			out hit,
					                                             			direction.magnitude + 0.5f,
					                                             			CollisionLayerMask
					                                             			);
				}
				// Any hit switches to the collision offset, and Modal3DDialogCollision also
				// selects the close near plane.
				if (Modal3DDialogCollision)
				{
					mCameraPositionInModal3DDialog = Actor.Cutter.BackTransform.TransformPoint (OffsetFromTargetIn3DDialogCollisionMode);
					break;
				}
				break;
			default:
				break;
			}
		}
	}

	public void SetStateFromGamePlugin(ref OutcastBridge.cmdCameraStateUpdate state, UnityEngine.Transform focusedTransform)
	{
		if (TheEnd.GameCompletlyFinished)
			return;

		// Decrement before test: after it is set to 5, the next four calls are skipped and the
		// fifth is processed.
		if (mDisableFrameDecounter > 0)
			--mDisableFrameDecounter;
		if (mDisableFrameDecounter == 0)
		{
			// Read before StateInPlugin is overwritten, so a change in cinematic state can be
			// detected.
			bool wasInCinematic = IsInCinematic;

			StateInPlugin = state.cameraState;
			IsInScopeMode = state.freeMode;
			IsIndoor = state.indoor;
			DialogMode = state.dialogMode;

			// On entering or leaving a cinematic the event fires, the aiming marker hides and the
			// rest, including ScaleFactor, is skipped; the counter then holds the camera still for
			// the following frames.
			if (wasInCinematic != IsInCinematic)
			{
				if (OnShowCinematicEvent != null)
					OnShowCinematicEvent(IsInCinematic);

				if (!IsInCinematic)
					PositionRelativeToTarget.y = state.cameraPositionRelativeToTarget.y; // ease the camera position change to prevent collision clamping

				mDisableFrameDecounter = 5;
				HUD.Instance.LinkedAimingTarget.Show(false);
				return;
			}
			else if (StateInPlugin == OutcastBridge.CameraState.FirstNonInteractive)
			{
				// A new shot means the plugin pose moved more than 0.5 units (0.25 squared) or
				// turned more than 10 degrees.
				bool newDialog = (state.position - mDialogPositionFromPlugin).sqrMagnitude > 0.25f ||
								 UnityEngine.Quaternion.Angle(state.rotation, mDialogRotationFromPlugin) > 10f;

				// Follow and zoom dialogs re-apply the plugin pose every frame so the rig tracks
				// it.
				bool interpolationDialog = DialogMode == OutcastBridge.CameraDialogMode.FollowDialog ||
										   DialogMode == OutcastBridge.CameraDialogMode.ZoomDialog;

				if (newDialog || interpolationDialog)
				{
					// True on the first dialog frame after non-dialog play; used to keep the world
					// colour preset for that opening shot.
					bool cutEvent = !mReceivedDialogDataFromPlugin;

					// The moderate or tight dialog field of view is re-rolled only on new static
					// shots, so interpolated modes keep their choice.
					if (!interpolationDialog)
						mUseModerateDialogFieldOfView = UnityEngine.Random.value > 0.5f;

					mReceivedDialogDataFromPlugin = true;
					mDialogPositionFromPlugin = state.position;
					mDialogRotationFromPlugin = state.rotation;
					transform.position = state.position;

					if (focusedTransform != null)
					{
						if (newDialog && DialogMode != OutcastBridge.CameraDialogMode.NormalDialog && DialogMode != OutcastBridge.CameraDialogMode.FollowDialog)
							Actor.Cutter.OnDialogCameraCut();
						
						FocusedCharacterTransform = focusedTransform;

						Actor focusedActor = OutcastBridge.Instance.GetObjectInstance(state.focusedId).actor;

						// look at head (isn't correct when we look at very low NPC like genitors, that's why we compare the heigth of the
						// head bone with 1.6 : 1.6 is the head level of an high elder)
						if (DialogMode == OutcastBridge.CameraDialogMode.NormalDialog ||
						    DialogMode == OutcastBridge.CameraDialogMode.CloseDialog)
						{
							// For instance a non-hero whose head bone is 1.2 above its feet is
							// looked at 1.8 above its feet; taller actors and the hero are aimed
							// at the head bone.
							UnityEngine.Vector3 lookAtPosition = focusedActor.Type != OutcastBridge.ActorTypes.Hero &&
															     (focusedActor.Head.transform.position.y - focusedActor.transform.position.y < 1.6f) ?
			                                                     focusedActor.transform.position + UnityEngine.Vector3.up * 1.8f :
																 focusedActor.Head.transform.position;

							transform.rotation = UnityEngine.Quaternion.LookRotation(lookAtPosition - state.position);

							// Cutter is looking at the head + not turning is back to other NPC
							if (focusedActor.Type != OutcastBridge.ActorTypes.Hero)
							{
								UnityEngine.Vector3 lookAtDirection = lookAtPosition - Actor.Cutter.transform.position;
								// Flattening Y turns Cutter only around the vertical axis; both
								// the actor transform and its visual body get the same rotation.
								lookAtDirection.y = 0f;

								UnityEngine.Transform body = Actor.Cutter.RepresentationGameObject.transform;
								UnityEngine.Quaternion lookAtRotation = UnityEngine.Quaternion.LookRotation(lookAtDirection.normalized);
								Actor.Cutter.transform.rotation = lookAtRotation;
								body.rotation = lookAtRotation;
							}
						}
						else
						{
							transform.rotation = state.rotation;
						}

						// Holograms and indoor dialogs skip both the dialog colour preset and
						// depth of field on the focused character.
						if (!focusedActor.IsHologram && !Actor.Cutter.IsHologram && !IsIndoor)
						{
							if (newDialog && !cutEvent && focusedActor.Type != OutcastBridge.ActorTypes.Hero)
								mPrismEffects.SetPrismPreset(WorldPrismDialogPresets[(int)OutcastBridge.Instance.worldId]);

							mPrismEffects.SetDofTransform(FocusedCharacterTransform);
						}
					}
					else
					{
						transform.rotation = state.rotation;
					}

					// Runs after the rig pose is set, since its obstacle rays start from the lens.
					UpdateDialogCamera();
				}
			}
			else
			{
				// First frame after a dialog: forgets the shot, restores the world preset, turns
				// off depth of field and returns to the normal field of view.
				if (mReceivedDialogDataFromPlugin)
				{
					mDialogPositionFromPlugin = UnityEngine.Vector3.zero;
					mDialogRotationFromPlugin = UnityEngine.Quaternion.identity;
					mReceivedDialogDataFromPlugin = false;
					FocusedCharacterTransform = null;
					mPrismEffects.SetPrismPreset(WorldPrismPresets[(int)OutcastBridge.Instance.worldId]);
					mPrismEffects.SetDofTransform(null);
					mUseDialogFieldOfView = false;
				}

				// Scripted states copy the plugin pose and reset the target filter; scope mode
				// copies only rotation and target, because UpdateCamera places the rig at the
				// player's eye.
				if (StateInPlugin >= OutcastBridge.CameraState.Scripted || IsInScopeMode)
				{
					if (!IsInScopeMode)
					{
						transform.position = state.position;
						ResetTargetFilterRequest = true;
					}
					transform.rotation = state.rotation;

					mTargetRaw = state.target;
				}

				// Outside scripted and scope states this compares the last raw target with the
				// plugin's, so a jump over 3 units snaps the filter.
				if ((mTargetRaw - state.target).sqrMagnitude > 3 * 3)
					ResetTargetFilterRequest = true;

				PositionRelativeToTarget.x = state.cameraPositionRelativeToTarget.x;
				PositionRelativeToTarget.z = state.cameraPositionRelativeToTarget.z;
				// SmoothDamp time is 0.03 s while effectively aiming and 0.15 s otherwise, so
				// height changes settle faster when aiming.
				PositionRelativeToTarget.y = UnityEngine.Mathf.SmoothDamp(PositionRelativeToTarget.y,
																		  state.cameraPositionRelativeToTarget.y,
																		  ref mPluginRelativePositionYFilteringSpeed,
																		  Actor.Cutter.IsEffectivelyAiming ? RecoilDistance : 0.15f);
			}

			// While the ending text shows, both cameras are fixed at 45 degrees and the plugin
			// scale factor is not applied.
			if (TheEnd.Instance && TheEnd.Instance.TheEndText.gameObject.activeInHierarchy)
			{
				Camera.fieldOfView = 45;
				SkyCamera.fieldOfView = 45;
			} else
				ScaleFactor = state.scaleFactor;
		}
	}

	private void Update()
	{ 
		// Nothing runs while disabled, before the bridge and Cutter exist, or once the game is
		// finished.
		if (!mIsEnabled || !OutcastBridge.Instance || !Actor.Cutter || TheEnd.GameCompletlyFinished)
			return;

		if (!IsInFlyMode)
			UpdateCamera();

		// Publishes last frame's rendered-soldier count and clears the counter for this frame.
		Actor.NumberSoldiersRendered = Actor.NumberSoldiersRenderedCounter;
		Actor.NumberSoldiersRenderedCounter = 0;

		if (mIsFlashing)
		{
			// Each phase rescales elapsed time to 0..1 over 0.2 s; the intensity rises as pow(p,
			// 0.8)*2, e.g. p = 0.5 gives about 1.15, then falls the same way.
			float percentDone = UnityEngine.Mathf.Min(1f, (UnityEngine.Time.time - mFlashStartTime) / (FlashDuration));

			if (!mFlashFadeOutPhase)
			{
				FlashScreenOverlay.intensity = UnityEngine.Mathf.Pow(percentDone, 0.8f) * 2;

				// Exact equality works because Min clamps to exactly 1; the timer restarts for the
				// fade-out phase.
				if (percentDone == 1)
				{
					mFlashFadeOutPhase = true;
					mFlashStartTime = UnityEngine.Time.time;
				}
			}
			else
			{
				FlashScreenOverlay.intensity = UnityEngine.Mathf.Pow(1f - percentDone, 0.8f) * 2;

				if (percentDone == 1)
				{
					mIsFlashing = false;
					FlashScreenOverlay.enabled = false;
				}
			}
		}

		// Rises at 0.3/s toward 1 and falls at 1/s toward 0; once past 0.6 the target drops to 0,
		// so a scan takes 2 s to reach 0.6 and 0.6 s to fade.
		EnvironmentScanningEffect.lerper = UnityEngine.Mathf.MoveTowards(EnvironmentScanningEffect.lerper, MapScanLerperTarget, UnityEngine.Time.deltaTime * (MapScanLerperTarget == 1 ? 0.3f : 1f));
		if (EnvironmentScanningEffect.lerper > 0.6f)
			MapScanLerperTarget = 0;
		EnvironmentScanningEffect.enabled = EnvironmentScanningEffect.lerper > 0;


		if (mPrismEffects)
		{
			// Level 0 turns the second LUT off, level 1 applies it at half strength and any other
			// level at full strength.
			int vibrantColorLevel = OptionsManager.Instance.GetInt("VibrantColors");
			mPrismEffects.useSecondLut = vibrantColorLevel > 0;
			mPrismEffects.SetSecondaryLutStrength(vibrantColorLevel == 1 ? 0.5f : 1f);
		}

		// Frame rate is managed only outside exclusive fullscreen: unlimited without vsync, half
		// or full refresh rate when chosen, otherwise the automatic mode below.
		if (!ResolutionManager.Instance.ExclusiveFullScreen)
		{
			if (!OptionsManager.Instance.GetBool("Vsynch"))
			{
				UnityEngine.Application.targetFrameRate = -1;
			}
			else if (OptionsManager.Instance.GetInt("TargetFrameRate") == 1)
			{
				UnityEngine.Application.targetFrameRate = UnityEngine.Screen.currentResolution.refreshRate / 2;
			}
			else if (OptionsManager.Instance.GetInt("TargetFrameRate") == 2)
			{
				UnityEngine.Application.targetFrameRate = UnityEngine.Screen.currentResolution.refreshRate;
			}
			else
			{
				// AUTO MODE
				var wasAt30FPS = mIsAt30FPS;
				// A frame counts as slow when it takes longer than one refresh period, e.g. over
				// 16.7 ms at 60 Hz.
				mIsAt30FPS = UnityEngine.Time.deltaTime > 1.0f / UnityEngine.Screen.currentResolution.refreshRate;
				if (!wasAt30FPS && mIsAt30FPS)
				{
					mIsAt30FPSStartTime = mLast60FPSCheckTime = UnityEngine.Time.time;
				}
				// After 1 s of slow frames the cap drops to half the refresh rate, but every 2 s
				// one frame is allowed full rate to test recovery; any fast frame restores full
				// rate.
				if (mIsAt30FPS && UnityEngine.Time.time -  mIsAt30FPSStartTime > 1f)
				{
					if ( UnityEngine.Time.time - mLast60FPSCheckTime > 2)
					{
						mLast60FPSCheckTime = UnityEngine.Time.time;
						UnityEngine.Application.targetFrameRate = UnityEngine.Screen.currentResolution.refreshRate; // Let's see if we go back to 60 frame /sec.
					}
					else
					{
						UnityEngine.Application.targetFrameRate = UnityEngine.Screen.currentResolution.refreshRate / 2;
					}
				}
				else
				{
					UnityEngine.Application.targetFrameRate = UnityEngine.Screen.currentResolution.refreshRate;
				}
			}
		}
	}

	private void UpdateCamera()
	{
		// Suspended after teleports and cinematic switches, so no target or lens update happens
		// for those frames.
		if (mDisableFrameDecounter > 0)
			return;

		// With the pie menu open only the player distance at the end is refreshed; the camera
		// holds its pose.
		if (!PieMenu.Instance.IsActive)
		{
			if (mDisableFrameDecounter == 0)
			{
				// Free third-person only: builds the look-at target from the player's (or mount's)
				// filtered physics position.
				if (StateInPlugin < OutcastBridge.CameraState.Scripted && !IsInScopeMode)
				{
					UnityEngine.Vector3 targetOrigin = Actor.Cutter.IsRiding ? Actor.Cutter.RidedTwonHa.FilteredPhysicsPosition : Actor.Cutter.FilteredPhysicsPosition;

					if (Actor.Cutter != null)
					{
						float cameraHeight;

						// Crouching lerps from 1.75 to 2 by aiming times close-up weight, e.g.
						// 1.75 with both weights at 0 and 2 with both at 1.
						switch (Actor.Cutter.CurrentUnityPrimaryAction)
						{
							case OutcastBridge.HumanActions.Swim:
								cameraHeight = 1f;
								break;
								
							case OutcastBridge.HumanActions.Crouch:
								cameraHeight = UnityEngine.Mathf.Lerp(CameraHeightInFirstPerson, 2, mAimingCloseupWeight * mCloseUpWeight);
								break;
							
							case OutcastBridge.HumanActions.Ride:
							case OutcastBridge.HumanActions.RideOut:
							case OutcastBridge.HumanActions.Riding:
								cameraHeight = 2.7f;
								break;
							
							case OutcastBridge.HumanActions.Dead:
								cameraHeight = 0.5f;
								break;

							default:
								cameraHeight = 2f;
								break;
						}

						UnityEngine.Vector3 cutterCenter = new UnityEngine.Vector3(0, cameraHeight, 0);

						// e.g. close-up 1, aiming 1, safe 0 and indoor 0 give 1 (full shoulder
						// view); any full safe or indoor weight drops it to 0.
						float closeUpLevel = mCloseUpWeight * mAimingCloseupWeight * (1 - mSafeCloseupWeight) * (1 - mIndoorCloseupWeight);

						// Only the height of the back transform above the actor's root is kept.
						UnityEngine.Vector3 closeUpPosition = Actor.Cutter.BackTransform.position - Actor.Cutter.transform.position;
						closeUpPosition.x = 0;
						closeUpPosition.z = 0;

						if (IsInCloseUp)
						{
							// e.g. a back height of 1.4 at level 1 adds 0.4 to the third-person
							// camera height.
							mPositionYOffset = (closeUpPosition.y - 1) * closeUpLevel;
						}
						else
						{
							mPositionYOffset = 0;
						}

						UnityEngine.Vector3 closeupPositionRelativeToTarget = UnityEngine.Vector3.Lerp(cutterCenter, closeUpPosition, closeUpLevel);

						FrameCoherentAimingCloseupWeight = mAimingCloseupWeight;
						FrameCoherentSafeCloseupWeight = mSafeCloseupWeight;
						FrameCoherentIndoorCloseupWeight = mIndoorCloseupWeight;
						FrameCoherentCloseUpWeight = mCloseUpWeight;

						if (Actor.Cutter.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch)
							mLastCrouchTime = UnityEngine.Time.time;

						// Scope mode snaps every frame; otherwise a reset snaps once and clears
						// the SmoothDamp velocity so no stale motion carries over.
						if (ResetTargetFilterRequest || IsInScopeMode)
						{
							ResetTargetFilterRequest = false;
							mTargetFilteringSpeed = UnityEngine.Vector3.zero;
							mTargetRaw = TargetFiltered = targetOrigin + closeupPositionRelativeToTarget;
						}
						else
						{
							// Riding, or a close-up within 1.5 s of crouching, follows the height
							// offset at once; otherwise it moves at 2 units/s.
							if (Actor.Cutter.IsRiding || (IsInCloseUp && UnityEngine.Time.time - mLastCrouchTime < 1.5f))
								mFilteredTargetOffset = closeupPositionRelativeToTarget;
							else
								mFilteredTargetOffset = UnityEngine.Vector3.MoveTowards(mFilteredTargetOffset, closeupPositionRelativeToTarget, UnityEngine.Time.deltaTime * 2);

							mTargetRaw = targetOrigin + mFilteredTargetOffset + UnityEngine.Vector3.up * mRecoilOffset;

							if (Actor.Cutter.IsRiding)
							{
								TargetFiltered = mTargetRaw;
							}
							else
							{
								// With TargetFilteringTime 0.5 the smoothing time is 0.5 s at
								// close-up weight 0 and 0.1 s at weight 1; riding skips smoothing
								// entirely.
								TargetFiltered = UnityEngine.Vector3.SmoothDamp(TargetFiltered,
																			    mTargetRaw,
																			    ref mTargetFilteringSpeed,
																			    TargetFilteringTime * (FlashDuration + (1 - mCloseUpWeight) * 0.8f /*cut effect for walk -> run*/));
							}
						}
					}

					// bind camera to cutter + head bob influence : apply configured relative position to the TargetFiltered (when close to the player)
					transform.position = TargetFiltered + PositionRelativeToTarget;
					transform.LookAt(TargetFiltered);
				}

				// Dialog events fire only on a change and only while the bridge component is
				// enabled.
				if (OutcastBridge.Instance.enabled && (IsInDialog != mWasInDialog))
				{
					mWasInDialog = IsInDialog;

					if (OnShowDialogEvent != null)
						OnShowDialogEvent(IsInDialog);
				}

				Camera.nearClipPlane = IsInDialog || IsInCloseUp || mIsInCorridor || Modal3DDialogCollision || IsInCinematic ? NearClippingPlaneForCloseups : NearClippingPlane;

				// Skips the rest of the frame while a target reset is still pending in the free
				// third-person state.
				if (OutcastBridge.Instance == null || (ResetTargetFilterRequest && !IsInScopeMode && StateInPlugin < OutcastBridge.CameraState.Scripted))
					return;

				// Tracks whether last frame ran third person, so entering it from another mode
				// does a partial probe reset first.
				bool wasIn3rdPerson = mIsIn3rdPerson;
				mIsIn3rdPerson = false;

				switch (State)
				{
					case States.DrivenByPlugin:
						UpdateShaking();

						if (IsInScopeMode)
						{
							// Scope places the rig at the player's eye height with the lens at the
							// rig origin.
							transform.position = OutcastBridge.Instance.GetPlayerPosition() + UnityEngine.Vector3.up * CameraHeightInFirstPerson;
							Camera.transform.localPosition = UnityEngine.Vector3.zero;
							Camera.transform.localRotation = UnityEngine.Quaternion.identity;
							if (mGoes1stPersonInCloseup)
							{
								UnityEngine.Vector3 newPos = Camera.transform.position - TargetFiltered;
								if (newPos.sqrMagnitude > CameraQuit1stPersonCloseupDistanceTreshold * CameraQuit1stPersonCloseupDistanceTreshold)
								{
									OutcastBridge.SetFirstPersonMode(0);
									mGoes1stPersonInCloseup = false;
								}
							}
						}
						else if (IsInDialog)
						{
							UpdateDialogCamera();
						}
						else if (StateInPlugin >= OutcastBridge.CameraState.Scripted)
						{
							Camera.transform.localPosition = UnityEngine.Vector3.zero;
							Camera.transform.localRotation = UnityEngine.Quaternion.identity;

							// On the first frame of a cinematic the base FieldOfView becomes
							// CinematicFieldOfView, which ScaleFactor then divides.
							if (IsInCinematic && LastStateChangeTime == UnityEngine.Time.time)
								FieldOfView = CinematicFieldOfView;
						}
						else
						{
							if (!wasIn3rdPerson)
							{
								ResetProbes(false);
							}

							mIsIn3rdPerson = true;
							Update3rdPersonCamera();
						}

						break;

					case States.EnterModal3DDialog:
					case States.LeaveModal3DDialog:
						// Elapsed time over 0.3 s, clamped to 1 and reversed when leaving, then
						// square-rooted: halfway through, 0.5 becomes about 0.71, so motion starts
						// fast and eases in.
						float factor = ((UnityEngine.Time.time - mStateTransitionTime) / Modal3DDialogTransitionDuration);

						if (factor > 1)
							factor = 1;

						if (State == States.LeaveModal3DDialog)
							factor = 1 - factor;

						factor = UnityEngine.Mathf.Sqrt(factor);

						Camera.transform.position = UnityEngine.Vector3.Lerp(mCameraPositionBeforeModal3DDialog, mCameraPositionInModal3DDialog, factor);
						Camera.transform.rotation = UnityEngine.Quaternion.Slerp(mCameraRotationBeforeModal3DDialog, OutcastBridge.Instance.GetPlayerTranform().rotation, factor);

						// Exact equality holds because the clamp gives exactly 1 and 1 - 1 gives
						// exactly 0; entering ends in InModal3DDialog, leaving in DrivenByPlugin.
						if (factor == (State == States.EnterModal3DDialog ? 1 : 0))
							State = State == States.EnterModal3DDialog ? States.InModal3DDialog : States.DrivenByPlugin;

						break;
				}
			}
		}

		if (OutcastBridge.Instance.GetPlayerTranform())
			Square2DDistanceFromPlayer = Utilities.DistanceSquare2D(OutcastBridge.Instance.GetPlayerTranform().position, Camera.transform.position);
	}

	private void UpdateShaking()
	{
		if (ShakingNumber > 0)
		{
			// Calculate a target
			if (!mMovingToShakeTarget)
			{
				// Each component is drawn in ±0.05 and pushed a further 0.05 away from zero;
				// redrawn until the target is at least 0.1 from the current offset.
				do
				{
					mShakingOffsetTarget = new UnityEngine.Vector3(	UnityEngine.Random.Range(-ShakingRadius * 0.5f, ShakingRadius * 0.5f),
					                                               	UnityEngine.Random.Range(-ShakingRadius * 0.5f, ShakingRadius * 0.5f),
					                                               	UnityEngine.Random.Range(-ShakingRadius * 0.5f, ShakingRadius * 0.5f));

					mShakingOffsetTarget.x += UnityEngine.Mathf.Sign(mShakingOffsetTarget.x) * ShakingRadius * 0.5f;
					mShakingOffsetTarget.y += UnityEngine.Mathf.Sign(mShakingOffsetTarget.y) * ShakingRadius * 0.5f;
					mShakingOffsetTarget.z += UnityEngine.Mathf.Sign(mShakingOffsetTarget.z) * ShakingRadius * 0.5f;
				}
				while ((mCurrentShakingOffset - mShakingOffsetTarget).sqrMagnitude < ShakingOffsetOnTargetTolerance * ShakingOffsetOnTargetTolerance);
				// Speed scales with leg length, e.g. a 0.15 leg gives 45, so at 60 fps each frame
				// covers 75% of the remaining gap.
				mCurrentShakeMoveSpeed = (mCurrentShakingOffset - mShakingOffsetTarget).magnitude * ShakeSpeed;
				mPreviousShakingOffsetSquareDistanceToTarget = float.MaxValue;
				mMovingToShakeTarget = true;
			}
			else
			{
				mCurrentShakingOffset += (mShakingOffsetTarget - mCurrentShakingOffset) * mCurrentShakeMoveSpeed * UnityEngine.Time.deltaTime;

				float squareDistance = (mCurrentShakingOffset - mShakingOffsetTarget).sqrMagnitude;

				// The leg ends on arrival, or when a step overshoots and the distance stops
				// shrinking.
				if (squareDistance <= ShakingOffsetOnTargetTolerance * ShakingOffsetOnTargetTolerance || squareDistance >= mPreviousShakingOffsetSquareDistanceToTarget)
				{
					mCurrentShakingOffset = mShakingOffsetTarget;
					mMovingToShakeTarget = false;

					--ShakingNumber;
				}
				else
				{
					mPreviousShakingOffsetSquareDistanceToTarget = squareDistance;
				}
			}
		}
		else if (mCurrentShakingOffset.sqrMagnitude > ShakingOffsetOnTargetTolerance * ShakingOffsetOnTargetTolerance)
			mCurrentShakingOffset *= ShakeRestSpeed * UnityEngine.Time.deltaTime;

		// Recoil eases toward 0.03 over 0.075 s and is cleared at 90% of that, so it springs back;
		// outside close-up it is zeroed at once.
		if (IsInCloseUp)
		{
			float recoilRatio = Recoil ? RecoilDistance : 0;
			mRecoilOffset = UnityEngine.Mathf.SmoothDamp(mRecoilOffset, recoilRatio, ref mRecoilOffsetFilterSpeed, 0.075f);

			if (Recoil && mRecoilOffset > RecoilDistance * 0.9f)
				Recoil = false;
		}
		else
		{
			mRecoilOffset = mRecoilOffsetFilterSpeed = 0;
		}

		// Blur flash works the same way: cleared above 0.99, snapped to 0 below 0.1 while falling.
		float destination = BlurFlash ? 1f : 0;
		BlurFlashWeight = UnityEngine.Mathf.SmoothDamp(BlurFlashWeight, destination, ref mBlurFlashFilterSpeed, 0.15f);

		if (BlurFlash && BlurFlashWeight > 0.99f)
			BlurFlash = false;

		if (BlurFlashWeight > 0)
		{
			if (!BlurFlash && BlurFlashWeight < 0.1f)
				BlurFlashWeight = 0;

			// e.g. weight 0.5 gives radius 1.15, focus point 0.15 and focus distance 50; a weight
			// just snapped to 0 restores 0.3, 0.3 and 100.
			mPrismEffects.dofRadius = UnityEngine.Mathf.Lerp(0.3f, 2, BlurFlashWeight);
			mPrismEffects.dofFocusPoint = UnityEngine.Mathf.Lerp(0.3f, 0f, BlurFlashWeight);
			mPrismEffects.dofFocusDistance = UnityEngine.Mathf.Lerp(100f, 0f, BlurFlashWeight);
		}
	}

	/// <summary>
	/// Ordered pipeline: probe choice and filtering, lateral bumpers, forward corner rays, a first
	/// pose write, back clamping, corridor and obstacle tests, close-up blending, distance limiting
	/// and the final pose write.
	/// </summary>
	private void Update3rdPersonCamera()
	{
		if (HUD.Instance == null)
			return;

		bool cameraRayHitFound = false;

		bool aiming = Actor.Cutter && Actor.Cutter.IsAimingIntention;
		UnityEngine.LayerMask layerMask = Actor.Cutter.IsGrabbed ? CollisionWhenGrabbedLayerMask : CollisionLayerMask;

		#region Camera Probes Management
		// Re-chosen every 2 s, or every frame while aiming; aiming forces Probes[0], otherwise the
		// highest Score wins and ties keep the earlier probe.
		if (UnityEngine.Time.time - mProbeChangeTime > CameraProbeMinimumChangeTimeInterval || aiming )
		{
			// Get new probe winner
			CameraProbe newProbe = null;

			if (aiming)
			{
				newProbe = Probes[0];
			}
			else
			{
				float bestScore = float.MinValue;
				foreach (CameraProbe probe in Probes)
				{
					if (probe.Score > bestScore)
					{
						bestScore = probe.Score;
						newProbe = probe;
					}
				}
			}

			// Probe did change, reset refinment timer and update matrix array
			if (newProbe != mCurrentProbe)
			{
				mCurrentProbe = newProbe;
				mProbeChangeTime = UnityEngine.Time.time;
				// MinValue makes the new probe's refined position load immediately, unless aiming.
				mProbeRefinmentTime = float.MinValue;
				foreach (CameraProbe probe in Probes)
				{
					probe.IsCurrent = probe == newProbe;
				}
			}

			// No change since a certain time, update camera position
			if (UnityEngine.Time.time - mProbeRefinmentTime > CameraProbeMinimumRefinmentTimeInterval && !aiming)
			{
				mProbeRefinmentTime = UnityEngine.Time.time;
				mCameraLocalPositionTarget = mCurrentProbe.GetRefinedLocalPosition();
			}
		}

		// FILTER
		float maxMOveDistance = CameraFilteringSpeed * UnityEngine.Time.deltaTime;

		float distance = (mCameraLocalPositionTarget - mCameraLocalPositionFiletred).magnitude;
		// A cut over 5 units snaps and flags cameraRayHitFound, which later lets the distance
		// limiter be skipped for that frame.
		cameraRayHitFound = distance > CameraFilteringCutDistance;

		// Within one step plus 0.01 it snaps; otherwise it moves only while the player wants to
		// move, so an idle camera doesn't drift.
		if (cameraRayHitFound || distance <= maxMOveDistance + 0.01f)
		{
			mCameraLocalPositionFiletred = mCameraLocalPositionTarget;
		}
		else if (InputControler.Instance.PlayerWantToMove)
		{
			mCameraLocalPositionFiletred = mCameraLocalPositionFiletred + (mCameraLocalPositionTarget - mCameraLocalPositionFiletred).normalized * maxMOveDistance;
		}
		#endregion

		mDebugRayColor = UnityEngine.Color.blue;

		// Move camera towards final position
		mNewCameraWorldPosition = mStartingCameraWorldPosition = transform.TransformPoint(mCameraLocalPositionFiletred) + mCurrentShakingOffset + UnityEngine.Vector3.up * mPositionYOffset;

		#region Right bumper

		// prediction
		UnityEngine.Vector3 direction = (TargetFiltered - mNewCameraWorldPosition);
		UnityEngine.RaycastHit raycastResult;

		UnityEngine.Vector3 inDirection = direction.normalized;
		float previousPredictionDistance = mDistanceFromTargetForPrediction;
		mDistanceFromTargetForPrediction = (TargetFiltered - mNewCameraWorldPosition).magnitude;

		// for later reference if the camera is backing off we take the min between the 2 values beacause we want to refer to the smallest distance
		// to detect the closest object
		float distanceFromTarget = UnityEngine.Mathf.Min(previousPredictionDistance, mDistanceFromTargetForPrediction);

		UnityEngine.Vector3 startingPosition = TargetFiltered - inDirection * distanceFromTarget;

		// camera direction
		UnityEngine.Vector3 camDir = UnityEngine.Vector3.Cross(inDirection, UnityEngine.Vector3.up).normalized;

		if (!IsInCloseUp)
		{
			// right direction bumper
			float raycastDistance = 0.0f;

			// A right-side hit pushes the camera along camDir, away from it; the left bumper below
			// mirrors this.
			if (UnityEngine.Physics.Raycast(startingPosition, -camDir, out raycastResult, LateralBumperSize, layerMask))
			{
				raycastDistance = UnityEngine.Mathf.Pow(1 - (startingPosition - raycastResult.point).magnitude / LateralBumperSize, LateralBumperReactionExponent);
			}

			mRightBumperReaction = UnityEngine.Mathf.SmoothDamp(mRightBumperReaction,
																raycastDistance,
																ref mRightBumperReactionFilteringSpeed,
																LateralBumperSmoothingTime * (raycastDistance > mRightBumperReaction ? 1 : 2));

			mNewCameraWorldPosition = mNewCameraWorldPosition + camDir * mRightBumperReaction * LateralBumperSize;



			// left direction bumper
			float raycastDistance2 = 0.0f;

			if (UnityEngine.Physics.Raycast(startingPosition, camDir, out raycastResult, LateralBumperSize, layerMask))
			{
				raycastDistance2 = UnityEngine.Mathf.Pow(1 - (startingPosition - raycastResult.point).magnitude / LateralBumperSize, LateralBumperReactionExponent);
			}

			mLeftBumperReaction = UnityEngine.Mathf.SmoothDamp(mLeftBumperReaction,
															   raycastDistance2,
															   ref mLeftBumperReactionFilteringSpeed,
															   LateralBumperSmoothingTime * (raycastDistance2 > mLeftBumperReaction ? 1 : 2));

			mNewCameraWorldPosition = mNewCameraWorldPosition - camDir * mLeftBumperReaction * LateralBumperSize;
		}
		#endregion

		// Near-plane half size from the configured near plane: 65 degrees and 0.3 give about 0.19
		// high, about 0.34 wide at 16:9.
		float halfHeight = UnityEngine.Mathf.Tan(UnityEngine.Mathf.Deg2Rad * Camera.fieldOfView / 2.0f) * NearClippingPlane;
		float halfWidth = halfHeight * Camera.aspect;
		// Lens centre and four near-plane corners, taken from the lens pose last written.
		UnityEngine.Vector3[] ners = new UnityEngine.Vector3[]
		{
			Camera.transform.position,
			Camera.transform.TransformPoint(new UnityEngine.Vector3(-halfWidth, -halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint(new UnityEngine.Vector3(-halfWidth, halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint(new UnityEngine.Vector3(halfWidth, -halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint(new UnityEngine.Vector3(halfWidth, halfHeight, NearClippingPlane))
		};

		bool[] hits = new bool[ners.Length];
		UnityEngine.Vector3[] hitToTarget = new UnityEngine.Vector3[ners.Length];

		// Forward rays from each corner toward the target depth record where geometry lies between
		// lens and target; close-up skips them, leaving every hit false.
		float targetPositionInCameraRef = Camera.transform.InverseTransformPoint(TargetFiltered).z;
		int cornerNumber = 0;

		if (!IsInCloseUp)
		{
			foreach (UnityEngine.Vector3 corner in ners)
			{
				if (UnityEngine.Physics.Raycast(corner, Camera.transform.forward, out raycastResult, targetPositionInCameraRef, layerMask))
				{
					hits[cornerNumber] = true;
					hitToTarget[cornerNumber] = raycastResult.point;
				}

				cornerNumber++;
			}
		}

		// Writes the bumped pose first so the back-clamp corners below use the current
		// orientation.
		UpdateCameraPositionAndRotation();

		#region Backup Head-bumper

		// corner raycast
		ners = new UnityEngine.Vector3[] 
		{ 
			mNewCameraWorldPosition,
			Camera.transform.TransformPoint (new UnityEngine.Vector3 (-halfWidth, -halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint (new UnityEngine.Vector3 (-halfWidth, halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint (new UnityEngine.Vector3 (halfWidth, -halfHeight, NearClippingPlane)),
			Camera.transform.TransformPoint (new UnityEngine.Vector3 (halfWidth, halfHeight, NearClippingPlane))
		};

		// backup clamping
		mBackCollisionFound = false;
		bool shouldClampPositionDueToCorridorHit = true;
		targetPositionInCameraRef = Camera.transform.InverseTransformPoint(TargetFiltered).z;
		float backDistance = System.Single.MinValue;

		for (cornerNumber = 0; cornerNumber < ners.Length; cornerNumber++)
		{
			UnityEngine.Vector3 corner = ners[cornerNumber];

			// Each ray starts at the target's depth ahead of its corner and casts back toward it;
			// the deepest hit over the corners becomes backDistance.
			if (UnityEngine.Physics.Raycast(corner + Camera.transform.forward * targetPositionInCameraRef,
											-Camera.transform.forward,
											out raycastResult,
											targetPositionInCameraRef,
											layerMask))
			{

				float d = Camera.transform.InverseTransformPoint(raycastResult.point).z;
				mBackCollisionFound = true;

				if (d > backDistance)
					backDistance = d;

				if (hits[cornerNumber])
				{
					// A forward and a backward hit within 2 units (4 squared) of each other count
					// as one thin obstacle and don't on their own enable clamping.
					if ((hitToTarget[cornerNumber] - raycastResult.point).sqrMagnitude <= 2f * 2f)
						continue;
				}

				shouldClampPositionDueToCorridorHit = false;
			}
		}

		// Latched: any other back hit turns clamping on, and only a frame with no back hit at all
		// turns it off.
		if (mBackCollisionFound && !shouldClampPositionDueToCorridorHit)
		{
			mIsBackClamped = true;
		}

		if (!mBackCollisionFound)
		{
			mIsBackClamped = false;
		}

		// The clamp never pulls closer than the safe offset, e.g. target 4 ahead and
		// RelativePositionFromTargetSafe.z of -1.5 cap the depth at 2.4.
		float maxAllowedDistanceDueToArea = Camera.transform.InverseTransformPoint(TargetFiltered).z + RelativePositionFromTargetSafe.z - 0.1f;
		UnityEngine.Vector3 rel = Camera.transform.InverseTransformPoint(mNewCameraWorldPosition);

		if (mBackCollisionFound)
		{
			if (backDistance > maxAllowedDistanceDueToArea)
				backDistance = maxAllowedDistanceDueToArea;

			mBackZFromTargetZ = backDistance - targetPositionInCameraRef;

			// Moves the camera forward only along the lens's own depth axis, keeping its sideways
			// and vertical placement.
			if (mIsBackClamped && rel.z < backDistance)
			{
				rel.z = backDistance;
				mNewCameraWorldPosition = Camera.transform.TransformPoint(rel);
			}
		}
		#endregion

		#region Corridor Detector

		// Four 2-unit rays, from 0.8 and 1.6 units before the target, angled mostly sideways on
		// each side.
		int aimedTargetNumber = 0;
		if (UnityEngine.Physics.Raycast(TargetFiltered - direction.normalized * CameraCorridorForwardRaysDistance, (camDir * 2 + inDirection).normalized, out raycastResult, 2, layerMask))
			aimedTargetNumber++;

		if (UnityEngine.Physics.Raycast(TargetFiltered - direction.normalized * CameraCorridorForwardRaysDistance, (-camDir * 2 + inDirection).normalized, out raycastResult, 2, layerMask))
			aimedTargetNumber++;

		if (UnityEngine.Physics.Raycast(TargetFiltered - direction.normalized * CameraCorridorForwardRaysDistance * 2.0f, (camDir * 2 + inDirection).normalized, out raycastResult, 2, layerMask))
			aimedTargetNumber++;

		if (UnityEngine.Physics.Raycast(TargetFiltered - direction.normalized * CameraCorridorForwardRaysDistance * 2.0f, (-camDir * 2 + inDirection).normalized, out raycastResult, 2, layerMask))
			aimedTargetNumber++;

		mIsInCorridor = (aimedTargetNumber) >= (mIsInCorridor ? 1 : 3);
		#endregion

		#region Zoom to behind 
		float distanceToCrossPosition = (TargetFiltered - mNewCameraWorldPosition).magnitude;

		bool aimingOrFighting = aiming || Actor.Cutter.IsBareHandFighting;
		bool cameraNearObstacles = (mIsInCorridor || IsIndoor || aimingOrFighting) && !Actor.Cutter.IsGrabbed;
		bool wasNearObstacles = mIsNearObstacles;

		// Re-evaluated only 2 s after last turning true, and frozen while riding and effectively
		// aiming.
		if (UnityEngine.Time.time - mIsNearObstaclesStartTime > 2f)
		{
			if (!Actor.Cutter.IsRiding || !Actor.Cutter.IsEffectivelyAiming)
			{
				if (!cameraNearObstacles)
					mIsNearObstacles = distanceToCrossPosition < (IsInCloseUp ? 1 : 0.5f);
				else
				{
					// Box half-size is 1 when already near, 0.6 otherwise, times 1.3 when not
					// aiming or fighting; centred 1 above the feet, that far back toward the
					// camera.
					float checkDistance = mIsNearObstacles ? 1 : 0.6f;

					if (!aimingOrFighting)
						checkDistance *= 1.3f;

					UnityEngine.Vector3 center = TargetFiltered - direction.normalized * checkDistance;
					center.y = Actor.Cutter.FilteredPhysicsPosition.y + 1;

					mIsNearObstacles = UnityEngine.Physics.CheckBox(center, new UnityEngine.Vector3(checkDistance, 0.3f, checkDistance), transform.rotation, layerMask);
				}
			}
		}

		if (!wasNearObstacles && mIsNearObstacles)
			mIsNearObstaclesStartTime = UnityEngine.Time.time;

		cameraNearObstacles = cameraNearObstacles || mIsNearObstacles;

		// A fresh close-up restarts its weight from 0 and, below, snaps the sub-weights to their
		// targets.
		bool startingClose = cameraNearObstacles && !IsInCloseUp && !CloseupOutPhase;
		if (startingClose)
			mCloseUpWeight = 0f;

		IsInCloseUp = cameraNearObstacles || mCloseUpWeight > 0;

		if (IsInCloseUp)
		{
			// The weight rises at 2/s (0.5 s) when near or crouching and falls at 0.5/s (2 s)
			// otherwise; riding snaps it.
			float finalCloseupWeight = cameraNearObstacles ? 1f : 0;
			
			if (Actor.Cutter.IsRiding)
				mCloseUpWeight = finalCloseupWeight;
			else
				mCloseUpWeight = UnityEngine.Mathf.MoveTowards(	mCloseUpWeight,
																finalCloseupWeight,
																UnityEngine.Time.deltaTime * (cameraNearObstacles || Actor.Cutter.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch ? 2f : 0.5f));

			// While receding, the sub-weights and close-up offset freeze so the camera eases back
			// from a fixed spot.
			CloseupOutPhase = !cameraNearObstacles && mCloseUpWeight < 1;

			if (!CloseupOutPhase)
			{
				// && binds tighter than ||, so near obstacles alone make it safe; crouch, stairs
				// outside Okaar or a corridor also need effective aiming.
				bool safeCloseUp = mIsNearObstacles || (Actor.Cutter.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch ||
														(Actor.Cutter.CurrentStateMoveOnGround != null &&
														 Actor.Cutter.CurrentStateMoveOnGround.IsOnStairs && OutcastBridge.Instance.worldId != OutcastBridge.WorldId.Okaar) ||
														 mIsInCorridor) &&
														 Actor.Cutter.IsEffectivelyAiming;

				float safeCloseupLerpTarget = safeCloseUp ? 1 : 0;
				float aimingCuCloseupLerpTarget = aimingOrFighting ? 1 : 0;
				float indoorCloseupLerpTarget = aimingOrFighting ? 0 : 1;

				if (startingClose || Actor.Cutter.IsRiding)
				{
					mAimingCloseupWeight = aimingCuCloseupLerpTarget;
					mIndoorCloseupWeight = indoorCloseupLerpTarget;
					mSafeCloseupWeight = safeCloseupLerpTarget;
				}
				else
				{
					mAimingCloseupWeight = UnityEngine.Mathf.MoveTowards(mAimingCloseupWeight, aimingCuCloseupLerpTarget, UnityEngine.Time.deltaTime * (aiming ? 1.0f : 0.5f));
					mIndoorCloseupWeight = UnityEngine.Mathf.MoveTowards(mIndoorCloseupWeight, indoorCloseupLerpTarget, UnityEngine.Time.deltaTime * (aiming ? 1.0f : 0.5f));
					mSafeCloseupWeight = UnityEngine.Mathf.MoveTowards(mSafeCloseupWeight, safeCloseupLerpTarget, UnityEngine.Time.deltaTime * (safeCloseUp ? 2f : 0.5f));
				}

				// Indoor offset blended toward the fighting, riding-aim or aiming offset, then
				// toward the safe offset, using this frame's coherent weights.
				UnityEngine.Vector3 cornerCloseUp = UnityEngine.Vector3.Lerp(	RelativePositionFromTargetIndoor,
																				Actor.Cutter.IsBareHandFighting ?
																				RelativePositionFromTargetWhenHandFigthing :
																				Actor.Cutter.IsRiding ?
																					RelativePositionFromRidingTargetWhenAiming :
															      					RelativePositionFromTargetWhenAiming,
																                 FrameCoherentAimingCloseupWeight * (1 - FrameCoherentIndoorCloseupWeight));

				mCloseUpPositionRelativeToTarget = UnityEngine.Vector3.Lerp(	cornerCloseUp,
																				Actor.Cutter.IsRiding ?
																				RelativePositionFromRidingTargetSafe :
																				RelativePositionFromTargetSafe,
																               FrameCoherentSafeCloseupWeight);
			}
			// The recoil offset also pulls the camera back along its view direction.
			mNewCameraWorldPosition = UnityEngine.Vector3.Lerp(mNewCameraWorldPosition, TargetFiltered + transform.TransformDirection(mCloseUpPositionRelativeToTarget), FrameCoherentCloseUpWeight) - Camera.transform.forward * mRecoilOffset;
		}
		#endregion

		// In closeup, the skeleton is bound to the camera to face him in all directions, so no need to face him from the back
		// Not in closeup, we need to move forward when facing the back of the walking skeleton, and move back when facing the face
		// This algorithm aims to prevent any false distance change when the camera orientation evolves
		if (mCloseUpWeight != 1 && !Actor.Cutter.IsGrabbed)
		{
			UnityEngine.Vector3 actualDirection = (mNewCameraWorldPosition - TargetFiltered).normalized;
			float currentDistance = (mNewCameraWorldPosition - TargetFiltered).magnitude;

			// Any approach latches forwarding, which halts receding; a jump of over 0.5 units
			// outward ends it and blocks receding for 1 s.
			if (currentDistance < mCurrentCameraDistanceFromTarget)
				mCameraForwarding = true;

			if (mCameraForwarding && currentDistance > mCurrentCameraDistanceFromTarget + 0.5f)
			{
				mDisableCameraBackupTillTime = UnityEngine.Time.time + CameraBackupDisablingDurationAfterCollision;
				mCameraForwarding = false;
			}

			float cameraBackupSpeed = 0f;
			
			if (!mCameraForwarding)
			{
				if (UnityEngine.Time.time > mDisableCameraBackupTillTime || Actor.Cutter.IsRiding)
				{
					cameraBackupSpeed = Actor.Cutter.LinkedPlatformingArea != null &&
										Actor.Cutter.LinkedPlatformingArea.DistantCamera ||
										Actor.Cutter.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch ?
					                    CameraMaximumBackupFastSpeed : CameraMaximumBackupSpeed;
				}
			}

			// e.g. at 0.5 units/s and 60 fps the allowed distance grows by about 0.008 per frame;
			// a farther target position is pulled in to it.
			float newDistanceFromTarget = mCurrentCameraDistanceFromTarget + cameraBackupSpeed * UnityEngine.Time.deltaTime;

			// Skipped on a filter cut or while riding, so those cases keep their full distance.
			if (!cameraRayHitFound && !Actor.Cutter.IsRiding && currentDistance > newDistanceFromTarget)
			{
				mNewCameraWorldPosition = TargetFiltered + actualDirection * newDistanceFromTarget;
				// Pulling in along the view line may go behind the clamp plane, so the clamp is
				// re-applied.
				BackClampPosition();
			}
		}
		else
		{
			mDisableCameraBackupTillTime = float.MinValue;
			mCameraForwarding = false;
		}


		// Stored for next frame's forwarding and receding comparisons.
		mCurrentCameraDistanceFromTarget = (mNewCameraWorldPosition - TargetFiltered).magnitude;

		UpdateCameraPositionAndRotation();

		mDebugRayColor = UnityEngine.Color.gray;
	}

	private void UpdateCameraPositionAndRotation()
	{
		// The look point moves with the camera's offset from its probe position, so bumpers and
		// clamps translate the view rather than turn it.
		UnityEngine.Vector3 target = TargetFiltered - mStartingCameraWorldPosition + mNewCameraWorldPosition;

		if (mFixedTime != 0.0f)
		{
			// Stays 1 through the delay, then falls to 0 over the duration, e.g. delay 1 and
			// duration 2 give 0.5 at 2 s after Cut; reaching 0 ends the cut.
			float ratio = UnityEngine.Mathf.Min(1.0f, 1.0f - (UnityEngine.Time.time - mFixedTime - mFixedDelay) / mFixedDuration);

			if (ratio <= 0.0f)
			{
				ratio = 0.0f;
				mFixedTime = 0.0f;
			}

			mNewCameraWorldPosition = UnityEngine.Vector3.Lerp(mNewCameraWorldPosition, mFixedPosition, ratio);
			target = UnityEngine.Vector3.Lerp(target, mFixedTarget, ratio);
		}

		Camera.transform.position = mNewCameraWorldPosition;
		Camera.transform.LookAt(target);

		// Riding at full close-up adds a 15 degree upward pitch.
		if (Actor.Cutter.IsRiding && IsInCloseUp && FrameCoherentCloseUpWeight == 1)
			Camera.transform.Rotate(new UnityEngine.Vector3(-15f,0,0));
	}

	public void BackClampPosition()
	{
		// Only while clamping is latched and a back hit exists this frame; the pose is written
		// first so the depth is measured in the current view.
		if (mIsBackClamped && mBackCollisionFound)
		{
			UpdateCameraPositionAndRotation();

			float targetPositionInCameraRef = Camera.transform.InverseTransformPoint(TargetFiltered).z;
			float rightBackDistance = targetPositionInCameraRef + mBackZFromTargetZ;
			UnityEngine.Vector3 rot = Camera.transform.InverseTransformPoint(mNewCameraWorldPosition);

			if (rot.z < rightBackDistance)
			{
				rot.z = rightBackDistance;
				mNewCameraWorldPosition = Camera.transform.TransformPoint(rot);
			}
		}
	}

	/// <summary>
	/// Dialog obstacle pass: resets the lens, casts back from the focused character's depth through
	/// the lens centre and corners, and moves the lens forward to the deepest hit.
	/// </summary>
	private void UpdateDialogCamera()
	{
		if (mReceivedDialogDataFromPlugin)
		{
			Camera.transform.localPosition = UnityEngine.Vector3.zero;
			Camera.transform.localRotation = UnityEngine.Quaternion.identity;

			if (FocusedCharacterTransform != null)
			{
				float halfHeight = UnityEngine.Mathf.Tan(UnityEngine.Mathf.Deg2Rad * Camera.fieldOfView / 2.0f) * NearClippingPlane;
				float halfWidth = halfHeight * Camera.aspect;
				UnityEngine.Vector3[] ners = new UnityEngine.Vector3[]
					{
						Camera.transform.position,
						Camera.transform.TransformPoint(new UnityEngine.Vector3(-halfWidth, -halfHeight, NearClippingPlane)),
						Camera.transform.TransformPoint(new UnityEngine.Vector3(-halfWidth, halfHeight, NearClippingPlane)),
						Camera.transform.TransformPoint(new UnityEngine.Vector3(halfWidth, -halfHeight, NearClippingPlane)),
						Camera.transform.TransformPoint(new UnityEngine.Vector3(halfWidth, halfHeight, NearClippingPlane))
					};

				bool hitDetected = false;
				float targetPositionInCameraRef = Camera.transform.InverseTransformPoint(FocusedCharacterTransform.position).z;
				float furthestDistanceFromCamera = System.Single.MinValue;
				UnityEngine.RaycastHit raycastResult;

				UnityEngine.LayerMask layerMask = CollisionLayerMask;
				bool focusesOnCutter = (DialogMode == OutcastBridge.CameraDialogMode.NormalDialog ||
				                        DialogMode == OutcastBridge.CameraDialogMode.FirstDialog ||
				                        DialogMode == OutcastBridge.CameraDialogMode.WaterDirstDialog);

				// The narrow dialog field of view is used when the shot isn't on Cutter; it is
				// applied the next time ScaleFactor is set.
				mUseDialogFieldOfView = !focusesOnCutter;

				if (!focusesOnCutter)
				{
					// The focused character's own layer is left out of the mask: Actors are tested
					// when Cutter is focused, Player when another character is.
					layerMask = FocusedCharacterTransform.gameObject == Actor.Cutter.gameObject ?
								DialogCutterFocusedCollisionLayerMask :
								DialogTalanFocusedCollisionLayerMask;
				}

				foreach (UnityEngine.Vector3 corner in ners)
				{
					if (UnityEngine.Physics.Raycast(	corner + Camera.transform.forward * targetPositionInCameraRef,
														-Camera.transform.forward,
														out raycastResult,
														targetPositionInCameraRef,
														layerMask))
					{
						float d = Camera.transform.InverseTransformPoint(raycastResult.point).z;
						hitDetected = true;

						if (d > furthestDistanceFromCamera)
							furthestDistanceFromCamera = d;
					}
				}

				if (hitDetected)
					Camera.transform.localPosition = UnityEngine.Vector3.forward * furthestDistanceFromCamera;
			}
		}
	}

	public void Flash()
	{
		// Starts the fade-in that Update advances; intensity starts at 0 to avoid a one-frame pop.
		mIsFlashing = true;
		mFlashStartTime = UnityEngine.Time.time;
		mFlashFadeOutPhase = false;
		FlashScreenOverlay.enabled = true;
		FlashScreenOverlay.intensity = 0;
	}

	public void Cut(UnityEngine.Vector3 position, UnityEngine.Vector3 target, float duration, float delay)
	{
		// The pose is applied at once, then held through the delay and released over the duration
		// by UpdateCameraPositionAndRotation, which only the third-person path calls.
		mFixedPosition = position;
		mFixedTarget = target;
		mFixedTime = UnityEngine.Time.time;
		mFixedDuration = duration;
		mFixedDelay = delay;
        Camera.transform.position = position;
        Camera.transform.LookAt(target);
	}

	private UnityEngine.Rendering.CommandBuffer screenShotCommandBuffer;
	private UnityEngine.RenderTexture screenShotRenderTarget;
	private bool screenShotCaptureEnabled;

	private void InitScreenShotBuffers()
	{
		// A 320x180 colour-only target; the command buffer copies the active target into it after
		// image effects on every render.
		screenShotRenderTarget = new UnityEngine.RenderTexture(320, 180, 0);
		screenShotRenderTarget.Create();

		screenShotCommandBuffer = new UnityEngine.Rendering.CommandBuffer();
		screenShotCommandBuffer.name = "Capture FrameBuffer for screenShot";
		screenShotCommandBuffer.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.CurrentActive, screenShotRenderTarget);

		EnableScreenShotCapture(true);
	}

	private void ReleaseScreenShotBuffers()
	{
		// Detaches the buffer from the camera before releasing it.
		EnableScreenShotCapture(false);

		if (screenShotRenderTarget)
		{
			screenShotRenderTarget.Release();
			screenShotRenderTarget = null;
		}

		if (screenShotCommandBuffer != null)
		{
			screenShotCommandBuffer.Release();
			screenShotCommandBuffer = null;
		}
	}

	private void EnableScreenShotCapture(bool enable)
	{
		// The flag keeps the buffer from being added twice or removed when not attached.
		if (enable != screenShotCaptureEnabled)
		{
			screenShotCaptureEnabled = enable;

			if (enable)
				Camera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects, screenShotCommandBuffer);
			else
				Camera.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects, screenShotCommandBuffer);
		}
	}

	public void TakeScreenshot(UnityEngine.Texture2D screenshot)
	{
		// We should only be called in a LateUpdate so normally print screen copy
		// is consistent with the last frame we actually see on screen.
		UnityEngine.RenderTexture.active = screenShotRenderTarget;
		// Reads the whole 320x180 capture; the texture must be at least that size; the active
		// target is reset afterwards.
		screenshot.ReadPixels(new UnityEngine.Rect(0, 0, screenShotRenderTarget.width, screenShotRenderTarget.height), 0, 0);
		screenshot.Apply();
		UnityEngine.RenderTexture.active = null;
	}

	public static bool RayCastFromTarget(UnityEngine.Vector3 end, out UnityEngine.RaycastHit hit)
	{
		UnityEngine.Vector3 direction = end - Instance.TargetFiltered;
		return RayCastFromTarget(direction.normalized, direction.magnitude, out hit);
	}

	public static bool RayCastFromTarget(UnityEngine.Vector3 rayDirection, float rayLength, out UnityEngine.RaycastHit hit)
	{
		// Starts 0.3 units behind the target and extends the ray by 0.3, so geometry right at the
		// target is still hit.
		UnityEngine.Vector3 origin = Instance.TargetFiltered - rayDirection * 0.3f;
		return UnityEngine.Physics.Raycast(origin, rayDirection, out hit, rayLength + 0.3f, Actor.Cutter.IsGrabbed ? CollisionWhenGrabbedLayerMask : CollisionLayerMask);
		
	}

	private void OnFreeCameraChange()
	{
		OutcastBridge.Instance.GetPlayerTranform().SendMessage("OnFreeCameraChange");
		if (IsInScopeMode)
		{
			// Scope shows the standard-resolution body instead of the high-resolution one, and
			// hides Cutter's renderers and gear.
			Actor.Cutter.StandardResolutionBody.SetActive(true);
			Actor.Cutter.HighResolutionBody.SetActive(false);
		}

		Prop.CutterBag.GetComponentInChildren<UnityEngine.Renderer>().enabled = !IsInScopeMode;
		Prop.CutterBagHook.GetComponentInChildren<UnityEngine.Renderer>().enabled = !IsInScopeMode;
		Prop.CutterHelmet.GetComponentInChildren<UnityEngine.Renderer>().enabled = !IsInScopeMode;

		foreach (UnityEngine.Renderer renderer in Actor.Cutter.RepresentationRenderers)
			renderer.enabled = !IsInScopeMode;

		// Leaving scope snaps the target filter and does a full probe reset; distance culling is
		// 1.5 times longer in scope unless in first person.
		if (!IsInScopeMode)
		{
			ResetTargetFilterRequest = true;
			ResetProbes();
		}

		if (IsInScopeMode)
		{
			if (StateInPlugin != OutcastBridge.CameraState.FirstPerson)
				SetupDistanceCulling(1.5f);
		}
		else
			SetupDistanceCulling();
	}

	public void OnPlayerPositionChanged()
	{
		ResetTargetFilterRequest = true;
		ResetProbes();

		// Teleports outside cinematics skip two plugin updates and the camera updates until the
		// counter reaches zero.
		if (!IsInCinematic)
			mDisableFrameDecounter = 3;
	}

	public void OnGoingUnderwater()
	{
		mPrismEffects.SetPrismPreset(UnderwaterPrismPreset);
	}

	public void OnGoingAboveWater()
	{
		mPrismEffects.SetPrismPreset(WorldPrismPresets[(int)OutcastBridge.Instance.worldId]);
	}

	public void OnXRayActivation()
	{
		IsInXRay = true;
		mPrismEffects.SetPrismPreset(XRayPrismPreset);
		// X-ray turns off main-light shadows and sun shafts; deactivation restores soft shadows
		// and sun shafts.
		FogAndLightSetup.Instance.MainLight.GetComponent<UnityEngine.Light>().shadows = UnityEngine.LightShadows.None;

		if (mSunShafts)
			mSunShafts.enabled = false;
	}

	public void OnXRayDesactivation()
	{
		IsInXRay = false;
		mPrismEffects.SetPrismPreset(WorldPrismPresets[(int)OutcastBridge.Instance.worldId]);
		FogAndLightSetup.Instance.MainLight.GetComponent<UnityEngine.Light>().shadows = UnityEngine.LightShadows.Soft;

		if (mSunShafts)
			mSunShafts.enabled = true;
	}

	public void StartMapScanningEffect()
	{
		// Update raises the scan effect toward this target and resets it to 0 once past 0.6.
		MapScanLerperTarget = 1;
	}

	[System.NonSerialized]
	public float MapScanLerperTarget;

	/// <summary>
	/// The Conditional attribute drops every call to DebugLog unless __NEVER_DEFINED__ is defined.
	/// </summary>
	[System.Diagnostics.Conditional("__NEVER_DEFINED__")]
	public void DebugLog (string text)
	{
		if (mClearDebugTextRequest)
		{
			mClearDebugTextRequest = false;
			mDebugText = text + "\n";
		}
		else
		{
			mDebugText += text + "\n";
		}
	}

	/// <summary>
	/// Offsets in Cutter.BackTransform space for the modal dialog camera, normal and on collision.
	/// </summary>
	public UnityEngine.Vector3		OffsetFromTargetIn3DDialogMode;
	public UnityEngine.Vector3		OffsetFromTargetIn3DDialogCollisionMode;
}
