/*
 * Drives the in-game heads-up display from status snapshots. UpdateStatus stores each
 * cmdHUDStatusUpdate in mStatus, and the read-only properties read from it, with life and air
 * rescaled from 0..100 to 0..1. Each call checks camera, map, pause, menu and player state, then
 * toggles the right panel, the life, sprint and O2 bars, the weapon icon and counters, the zoom
 * bar and the contextual action buttons. Remembered values keep text and sprites from being
 * rewritten unless they change, and let some panels linger briefly after hiding. ShowScope and
 * ShowBinoculars share one overlay, and UpdateBinoculars drives the X-ray camera and counters.
 */
using I2.Loc;
using static OutcastBridge;
using UnityEngine;
using UnityEngine.UI;
using static OutcastBridge.cmdHUDStatusUpdate;

public class HUD : MonoBehaviour
{
	/// <summary>
	/// Preferred width of the life bar frame when enphasisLife is zero; LifeBarEnphasiedWith is
	/// used when it is nonzero.
	/// </summary>
	public const float LifeBarWith = 200;
	public const float LifeBarEnphasiedWith = 260;
	/// <summary>
	/// Below this fraction the life bar and O2 bar blink and the life bar is forced visible;
	/// exactly 0.25 does not count.
	/// </summary>
	public const float BarsAlertTreshold = 0.25f;
    /// <summary>
    /// A weapon sprite whose texture is 200 pixels wide gets a preferred layout width of 200 * 0.85
    /// = 170.
    /// </summary>
    const float WeaponIconeToLayoutScale = 0.85f; // Only for panels with "Reference Pixel Per Unit" = 100 (eg: weapon sprites)

	public GameObject StatusGameObject;
	public Image ContextualActionBackground;
	public Image ContextualActionImage;
	public InOutAnimation ContextualActionInOutAnimation;
    public GameObject ContextualActionMainButton;
	public GameObject ContextualActionJumpButton;
	public GameObject ContextualActionSwimDownButton;
	public GameObject ContextualActionSelectWeaponButton;
	public GameObject ShootButton;
	public GameObject CrouchButton;

	public InOutAnimation ScopeInOutAnimation;

	public InOutAnimation RightPanelInOutAnimation;
	public GameObject RightPanelBackgroundGameObject;

    public Image LifeBarFrameImage;
    public LayoutElement LifeBarFrameLayoutElement;
	public Image LifeBarImage;
	public BlinkImagesColor LifeBarBlinkImagesColor;

	public GameObject O2Bar;
	public Image O2BarFrameImage;
	public Image O2BarImage;
	public BlinkImagesColor O2BarBlinkImagesColor;
	public GameObject O2Bottle;
	public Text O2BottleText;

	public Image WeaponImage;
	public LayoutElement WeaponLayoutElement;

	public GameObject WeaponInfoGameObject;
	public Text WeaponLevelText;
	public Text AmmoText;
	
	public Image ScopeImage;
	public Sprite ScopeSprite, BinolularsSprite;
    public GameObject ZoomGameObject;
	public Image ZoomBarImage;
	public Text ZoomText;

	public Sprite[] ContextualActionSprites;
	public Sprite[] WeaponSprites;

	public GameObject BinocularsInfo;
	public GameObject LockInfo;
	public GameObject XRayActivated;
	public GameObject LockActivated;
	public Text XRayText, LockText;
	public Text VisibleCount, InvisibleCount, TotalCount;
	public Shader XRayShader;

	public AimingTarget LinkedAimingTarget;

	/// <summary>
	/// Set in Awake, so the most recently awakened HUD is the one other code reaches.
	/// </summary>
	public static HUD Instance;

    public Sprite CrouchIcon;
    public Sprite JumpIcon;
    public Sprite AimIcon;
    public Sprite ShootIcon;
    public GameObject SprintBar;
    public Image SprintBarImage;
    public BlinkImagesColor SprintBarBlinkImagesColor;

	/// <summary>
	/// Latest snapshot from UpdateStatus; every status property reads it, and UpdateStatus may
	/// overwrite its contextual action fields after storing it.
	/// </summary>
	cmdHUDStatusUpdate mStatus;

    /// <summary>
    /// -1 never equals a real level or ammo count, so the first visible update always writes both
    /// texts.
    /// </summary>
    int mCurrentWeaponLevelNumber = -1;
    int mCurrentAmmoNumber = -1;
    /// <summary>
    /// Compared with WeaponType so the weapon sprite and its layout size are only reassigned when
    /// the weapon changes.
    /// </summary>
    ObjectTypes mCurrentWeaponType;

    bool mBinocularVisible;

    bool mSprintBarVisible;
    /// <summary>
    /// Time at which exhaustion dropped back to zero; the sprint bar stays up for one second after
    /// it.
    /// </summary>
    float mSprintBarInvisibleTime;

    bool mContextualActionVisibile;
    /// <summary>
    /// Time at which the contextual action stopped being visible, used for a 0.5 second linger.
    /// </summary>
    float mContextualActionHideTime;

    [HideInInspector]
    public bool ActorBadlyPositionedForContextualHUD;
    [HideInInspector]
    public GameObject ContextualActionTargetGameObject;

	/// <summary>
	/// Converts the 0..100 life value to a fill fraction, for example 40 gives 0.4.
	/// </summary>
	public float Life { get { return mStatus.life / 100.0f; } }
	public OutcastBridge.ContextualActions ContextualAction { get { return mStatus.contextualAction; } }
	public OutcastBridge.ContextualActionIconeIDs ContextualActionIconeId { get { return mStatus.contextualActionIconeId; } }
	public ObjectTypes WeaponType { get { return mStatus.weaponType; } }
	public int AmmoNumber { get { return mStatus.ammoNumber; } }
	public int WeaponLevelNumber { get { return mStatus.weaponLevelNumber; } }
	public float AirLevel { get { return mStatus.airLevel / 100.0f; } }
	public bool EnphasisLife { get { return mStatus.enphasisLife != 0; } }
	public bool EnphasisAirLevel { get { return mStatus.enphasisAirLevel != 0; } }
	public float CutterReputation { get { return mStatus.cutterReputation; } }
	public float ArmyMoney { get { return mStatus.armyMoney; } }
	public float ArmyFood { get { return mStatus.armyFood; } }
	public float ArmyIridium { get { return mStatus.armyIridium; } }
	public float MainProgression { get { return mStatus.mainProgression; } }
	public float SubProgression { get { return mStatus.subProgression; } }
	public cmdHUDStatusUpdate.ArmyFlags ArmyFlags { get { return mStatus.armyFlags; } }
	/// <summary>
	/// Relies on the ObjectTypes ordering: every type from CrowMensaGun to Mace2 counts as a
	/// weapon, and WeaponSprites is indexed by the offset from CrowMensaGun.
	/// </summary>
	public bool HasWeapon { get { return WeaponType >= ObjectTypes.CrowMensaGun && WeaponType <= ObjectTypes.Mace2; } }

	public bool IsVisible
	{
		get
		{
            // The snapshot flag alone is not enough: scope mode forces the HUD on, and warm-up,
            // fly camera, full-screen map, a missing or dead Cutter, pause, world change, the pie
            // menu, or a ground move state while InactiveTillQuietInput is set all hide it.
            return (mStatus.isVisible || Cameraman.Instance.IsInScopeMode) &&
                   !WarmUp.Instance.WarmingUp &&
                   !Cameraman.Instance.IsInFlyMode && !Map.Instance.FullScreenMapVisible && Actor.Cutter != null && !Actor.Cutter.IsDead &&
				   !OutcastBridge.paused && !OutcastBridge.Instance.IsChangingWorld && !PieMenu.Instance.IsActive &&
                   (!StateMoveBase.InactiveTillQuietInput || Actor.Cutter.CurrentStateMoveOnGround == null);
		}
	}

	/// <summary>
	/// Replaces any inspector-assigned ContextualActionInOutAnimation with the one on the
	/// background image, and hides the status root until an update shows it.
	/// </summary>
	void Awake()
	{
		Instance = this;
        ContextualActionInOutAnimation = ContextualActionBackground.GetComponent<InOutAnimation>();
		StatusGameObject.SetActive(false);
	}

	/// <summary>
	/// Returns before storing anything when there is no Cutter, so the previous snapshot stays in
	/// mStatus.
	/// </summary>
	public void UpdateStatus(ref cmdHUDStatusUpdate hudStatus, GameObject contextualActionTargetGameObject)
	{
		if (Actor.Cutter == null)
			return;
		mStatus = hudStatus;
        ContextualActionTargetGameObject = contextualActionTargetGameObject;
		
		bool aiming = Actor.Cutter != null && Actor.Cutter.IsAimingIntention;

		// The root is hidden once TheEnd.GameCompletlyFinished is set, but the block below still
		// runs whenever IsVisible is true.
		StatusGameObject.SetActive(IsVisible && !TheEnd.GameCompletlyFinished);

		if (IsVisible)
		{
            bool isSwimming = Actor.Cutter.CurrentUnityPrimaryAction == HumanActions.Swim;
            bool displayUnderWater = ContextualAction == OutcastBridge.ContextualActions.SwimUnderWater;

            // Standard mode means not swimming, aiming or holding a weapon or in scope mode, and
            // the weapon type is not CrossbowGun.
            bool isInStandardMode = !isSwimming && (aiming || (!aiming && HasWeapon) || Cameraman.Instance.IsInScopeMode) && WeaponType != ObjectTypes.CrossbowGun;
            // The O2 bottle counter appears only underwater and only when at least one bottle is
            // held.
            bool displayO2 = displayUnderWater && hudStatus.o2Number > 0;
            // The life bar also appears in any alert case: low life, bare-hand fighting, burning,
            // a hit within the last 10 seconds, sprint held, any exhaustion, crouching, or a
            // platforming area that forces it.
            bool displayLifeBar = isInStandardMode || Life < BarsAlertTreshold || Actor.Cutter.IsBareHandFighting || Actor.Cutter.IsBurning || Time.time - Actor.Cutter.LastHitTime < 10 || InputControler.Instance.GetButton(InputControler.ButtonId.Sprint)
                || Actor.Cutter.Exhaustion > 0 || Actor.Cutter.CurrentUnityPrimaryAction == HumanActions.Crouch || (Actor.Cutter.LinkedPlatformingArea != null && Actor.Cutter.LinkedPlatformingArea.ForceHealthBar);

			// Whatever else holds, the right panel slides out while the Cutter uses binoculars or
			// acts as a sniper.
			RightPanelInOutAnimation.MustBeVisible = (isInStandardMode || displayUnderWater || displayLifeBar || Actor.Cutter.Exhaustion > 0)
                && Actor.Cutter.CurrentPluginPrimaryAction != HumanActions.UseBinocular
                && Actor.Cutter.CurrentPluginPrimaryAction != HumanActions.BeSniper;
			RightPanelBackgroundGameObject.SetActive(isInStandardMode || displayO2 || displayUnderWater || Actor.Cutter.Exhaustion > 0);

			LifeBarFrameImage.gameObject.SetActive(displayLifeBar);
			LifeBarFrameLayoutElement.preferredWidth = hudStatus.enphasisLife != 0 ? LifeBarEnphasiedWith : LifeBarWith;
            LifeBarImage.fillAmount = Life;
			LifeBarBlinkImagesColor.enabled = Life < BarsAlertTreshold;
            
            // Despite its name, this holds the sprint bar visibility from the previous call.
            bool prevIsInStandardMode = mSprintBarVisible;
            mSprintBarVisible = Actor.Cutter.Exhaustion > 0;
            // On the call where exhaustion first returns to zero, stamp the time: exhaustion
            // hitting 0 at t=10 keeps the bar up until t=11.
            if(prevIsInStandardMode && !mSprintBarVisible)
            {
                mSprintBarInvisibleTime = Time.time;
            }

            if (Actor.Cutter.Exhaustion > 0 || Time.time - mSprintBarInvisibleTime < 1.0f)
            {
                SprintBar.SetActive(true);
                // Shows remaining stamina: an exhaustion of 0.3 fills the bar to 0.7.
                SprintBarImage.fillAmount = 1 - Actor.Cutter.Exhaustion;
                SprintBarBlinkImagesColor.enabled = Actor.Cutter.Exhausted;
            }
            else
            {
                SprintBar.SetActive(false);
            }


            // The O2 bar follows the SwimUnderWater contextual action; the bottle icon also needs
            // bottles.
            O2Bar.SetActive(displayUnderWater);
			O2Bottle.SetActive(displayO2);
			if (displayUnderWater)
			{
				O2BarImage.fillAmount = AirLevel;
				O2BottleText.text = hudStatus.o2Number.ToString();
				O2BarBlinkImagesColor.enabled = AirLevel < BarsAlertTreshold;
			}

			if (isInStandardMode && HasWeapon && !isSwimming)
			{
				// Both objects are toggled together, so checking only the weapon image is enough.
				if (!WeaponImage.gameObject.activeSelf)
				{
					WeaponImage.gameObject.SetActive(true);
					WeaponInfoGameObject.gameObject.SetActive(true);
				}

				if (WeaponLevelNumber != mCurrentWeaponLevelNumber)
				{
                    // Text starts with a space, then the localized WeaponLevelShort term, a space
                    // and the level, for example level 3 gives " <term> 3".
                    WeaponLevelText.text = " " + LocalizationManager.GetTermTranslation("WeaponLevelShort") + " " + WeaponLevelNumber;
					mCurrentWeaponLevelNumber = WeaponLevelNumber;
				}

				if (AmmoNumber != mCurrentAmmoNumber)
				{
					AmmoText.text = AmmoNumber.ToString();
					mCurrentAmmoNumber = AmmoNumber;
				}

                if (WeaponType != mCurrentWeaponType)
				{
					mCurrentWeaponType = WeaponType;
					// The offset into WeaponSprites comes from the enum difference, so
					// CrowMensaGun uses index 0.
					var sprite = WeaponSprites[mCurrentWeaponType - ObjectTypes.CrowMensaGun];
					WeaponImage.sprite = sprite;
					WeaponLayoutElement.preferredWidth = sprite.texture.width * WeaponIconeToLayoutScale;
					WeaponLayoutElement.preferredHeight = sprite.texture.height * WeaponIconeToLayoutScale;
				}
			}
			else if (WeaponImage.gameObject.activeSelf)
			{
				WeaponImage.gameObject.SetActive(false);
				WeaponInfoGameObject.gameObject.SetActive(false);
			}


            // Marks the right panel for a layout rebuild so width and visibility changes made
            // above take effect.
            LayoutRebuilder.MarkLayoutForRebuild(RightPanelBackgroundGameObject.transform as RectTransform);
            LayoutRebuilder.MarkLayoutForRebuild(RightPanelBackgroundGameObject.transform as RectTransform);

			// The zoom bar is only active while the scope or binoculars overlay is shown.
			if (ZoomBarImage.isActiveAndEnabled)
			{
				// Maps the camera scale factor to a fill: factor 1 gives 0.9 squared minus 0.81 =
				// 0 (text x1), and factor 2 gives (0.9025 - 0.81) * 5.78 ≈ 0.53 (text x6).
				// Image.fillAmount clamps any result to 0..1.
				var pow = (Mathf.Pow(1.0f - (1 / (Cameraman.Instance.ScaleFactor)) * 0.1f, 2) - 0.81f) * 5.78f;
				ZoomBarImage.fillAmount = pow;
				ZoomText.text = "x" + (int)(pow * 10.0f + 1.0f);
			}

            // Discard jump from old save
            if (ContextualActionIconeId == ContextualActionIconeIDs.Jump)
            {
                // Clearing both fields in mStatus hides the jump icon for the rest of this update.
                mStatus.contextualAction = OutcastBridge.ContextualActions.None;
                mStatus.contextualActionIconeId = ContextualActionIconeIDs.None1;
            }

            bool prevContextualActionVisible = mContextualActionVisibile;
            // Visible when the icon id has a sprite (the Under icon only while the aim axis is
            // below 0.1), or when inside a contextual HUD area, provided the icon is not Under,
            // the Cutter is not crouching, and it is either not aiming or aiming at an object the
            // plugin targets.
            mContextualActionVisibile = ((int)ContextualActionIconeId >= 0 && ContextualActionSprites[(int)ContextualActionIconeId] != null && (ContextualActionIconeId != ContextualActionIconeIDs.Under || InputControler.Instance.GetAxis(InputControler.AxisId.Aim) < 0.1f)) ||
                                        (ContextualActionHUDArea.ActionHUDType != ContextualActionHUDArea.Types.None
                                            && ContextualActionIconeId != ContextualActionIconeIDs.Under
                                            && Actor.Cutter.CurrentUnityPrimaryAction != HumanActions.Crouch
                                            && (!Actor.Cutter.IsAimingIntention || (Actor.Cutter.CurrentStateAim != null && Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin != null)));
            
            // Keep icone visible 0.5s after action ended, prevents fast animations flickering
            if(prevContextualActionVisible && !mContextualActionVisibile)
            {
                mContextualActionHideTime = Time.time;
            }
            // A hide at t=5 keeps the animation visible until t=5.5.
            ContextualActionInOutAnimation.MustBeVisible = mContextualActionVisibile || Time.time - mContextualActionHideTime < 0.5f;
            if (mContextualActionVisibile)
            {
                bool spriteUpdated = false;
                // In Ranzaar the area type picks the sprite before the icon table is consulted.
                if(OutcastBridge.Instance.worldId == WorldId.Ranzaar)
                {
                    if (ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Jump)
                    {
                        ContextualActionImage.sprite = JumpIcon;
                        spriteUpdated = true;
                    }
                    else if (ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Crouch)
                    {
                        ContextualActionImage.sprite = CrouchIcon;
                        spriteUpdated = true;
                    }
                    else if (ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Shoot)
                    {
                        // Shows the shoot icon when no gun is held or when aiming at a targeted
                        // object; otherwise shows the aim icon.
                        ContextualActionImage.sprite = (Actor.Cutter.CurrentGun == null || ( Actor.Cutter.IsAimingIntention && Actor.Cutter.CurrentStateAim != null && Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin != null)) ? ShootIcon : AimIcon;
                        spriteUpdated = true;
                    }
                }
                
                // Falls back to the sprite table when no area-specific icon was chosen and the id
                // is not negative.
                if (!spriteUpdated && (int)ContextualActionIconeId >= 0)
                {
                    ContextualActionImage.sprite = ContextualActionSprites[(int)ContextualActionIconeId];
                }
                
				// Jump button for the Dive icon, or inside a Jump area unless the icon is Under.
				ContextualActionJumpButton.SetActive(ContextualActionIconeId == ContextualActionIconeIDs.Dive || (ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Jump && ContextualActionIconeId != ContextualActionIconeIDs.Under) );
				ContextualActionSwimDownButton.SetActive(ContextualActionIconeId == ContextualActionIconeIDs.Under || (ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Shoot && !Actor.Cutter.IsAimingIntention && Actor.Cutter.CurrentGun != null));

				ShootButton.SetActive(ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Shoot && Actor.Cutter.IsAimingIntention); // this is the live sight button
                ContextualActionSelectWeaponButton.SetActive(ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Shoot && Actor.Cutter.CurrentGun == null);
				CrouchButton.SetActive(ContextualActionHUDArea.ActionHUDType == ContextualActionHUDArea.Types.Crouch);

				// The main button appears only when none of the specific buttons set just above
				// are active, so those assignments must come first.
				ContextualActionMainButton.SetActive(!ContextualActionJumpButton.activeSelf &&
					!ContextualActionSwimDownButton.activeSelf && !CrouchButton.activeSelf && !ShootButton.activeSelf && !ContextualActionSelectWeaponButton.activeSelf);
			}

            // ShowBinoculars is called only when the UseBinocular action starts or stops, not on
            // every update.
            bool prevBinocularVisible = mBinocularVisible;
            mBinocularVisible = Actor.Cutter.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.UseBinocular;
            if( prevBinocularVisible != mBinocularVisible )
            {
                ShowBinoculars(mBinocularVisible);
            }
		}
		else
		{
            // Clearing the timers and flags means neither the sprint bar nor the contextual icon
            // lingers from before when the HUD becomes visible again.
            mSprintBarInvisibleTime = mContextualActionHideTime = 0.0f;
            mSprintBarVisible = mContextualActionVisibile = false;
            ContextualActionInOutAnimation.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Places the zoom readout for the scope and hides the binocular info. Hiding only retracts the
	/// overlay and the zoom readout.
	/// </summary>
	public void ShowScope(bool visible)
	{
		ScopeInOutAnimation.MustBeVisible = visible;
		ZoomGameObject.SetActive(visible);
		if (visible)
		{
			ScopeImage.sprite = ScopeSprite;
			ZoomGameObject.transform.localPosition = new Vector3(-290, -30);
			BinocularsInfo.SetActive(false);
		}
	}

	/// <summary>
	/// Shares ScopeInOutAnimation and ScopeImage with ShowScope, so whichever is called last
	/// decides the overlay.
	/// </summary>
	public void ShowBinoculars(bool visible)
	{
		ScopeInOutAnimation.MustBeVisible = visible;
		ZoomGameObject.SetActive(visible);
		if (visible)
		{
			ScopeImage.sprite = BinolularsSprite;
			ZoomGameObject.transform.localPosition = new Vector3(0, -450);
			BinocularsInfo.SetActive(true);
			
			// An empty replacement tag makes the X-ray camera render every object with XRayShader.
			Cameraman.Instance.XRayCamera.SetReplacementShader(XRayShader, string.Empty);
		}
		else
		{
			Cameraman.Instance.XRayCamera.gameObject.SetActive(false);
			// The X-ray deactivation callback runs only if the X-ray indicator was on, so it is
			// not sent twice.
			if (XRayActivated.activeSelf)
			{
				Cameraman.Instance.OnXRayDesactivation();
			}

		}
	}

	/// <summary>
	/// The activation and deactivation callbacks fire only on a change, because XRayActivated is
	/// compared with the update before it is set.
	/// </summary>
	public void UpdateBinoculars(ref cmdBinocularesUpdate update)
	{
		var visibleColor = VisibleCount.color;
		var invisibleColor = visibleColor;
		// Inactive labels reuse the visible count's color at half alpha.
		invisibleColor.a = 0.5f;


		if (XRayActivated.activeSelf != update.xRay)
		{
			if (update.xRay)
			{
				Cameraman.Instance.OnXRayActivation();
			}
			else
			{
				Cameraman.Instance.OnXRayDesactivation();
			}
		}

		XRayActivated.SetActive(update.xRay);
		XRayText.color = update.xRay ? visibleColor : invisibleColor;
		

		LockInfo.SetActive(update.xRay);
		// A lockedId of -1 means nothing is locked, so the lock indicator is hidden and its label
		// dimmed.
		LockActivated.SetActive(update.lockedId != -1);
		LockText.color = update.lockedId != -1 ? visibleColor : invisibleColor;
		

		VisibleCount.gameObject.SetActive(update.xRay);
		// The visible count comes from Actor.NumberSoldiersRendered, while the total comes from
		// the update.
		VisibleCount.text = Actor.NumberSoldiersRendered.ToString();

		TotalCount.gameObject.SetActive(update.xRay);
		TotalCount.text = update.totalGuards.ToString();
		
		// The X-ray camera runs only while X-ray mode is on.
		Cameraman.Instance.XRayCamera.gameObject.SetActive(update.xRay);
	}
}
