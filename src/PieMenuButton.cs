/*
 * Drives one button of a pie menu: assigning CurrentDescriptor sets up its text, image and icons,
 * and Update then places it each frame from PieMenu.ButtonPositions scaled by the menu's
 * deployment. Update also handles weapon level cycling, forces layout rebuilds and sets the text
 * alpha from the selection state. OnSelect swaps in the menu's selected sprite and text overrides,
 * and OnDeselect restores the sprite and text cached in mSprite and mText. CurrentDescriptor must
 * be set before the object is enabled or updated, because OnEnable, Update and the Text property
 * all dereference it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I2.Loc;

public class PieMenuButton : MonoBehaviour, IDeselectHandler, ISelectHandler
{
	private const float ImageDefaultWidth 	= 400.0f;
	private const float ImageDefaultHeight 	= 70.0f;
	
	private const float UnselectedAlpha 	= 0.85f;
	private const float DimmedAlpha 		= 0.5f;
	
	public enum States
	{
		Disabled,
		Enabled,
	}
	
	public enum Positions
	{
		Center,
		MidExtend,
		FullExtend,
		MinusMidExtend,
		MinusFullExtend,
	}
	
    public class Descriptor
    {
    	public string								Text;
    	public int									BoxIndex;
    	public Sprite								ImageSprite;
    	public OutcastBridge.cmdPieMenuInitialize.BoxTypes	BoxType;
    	public bool 								IsWeapon;
    	public OutcastBridge.ObjectTypes 			WeaponObjectType;
    	public bool 								CanChangeWeaponLevel;
    }
	
	public GameObject		NormalContent;
	public Text 			NormalText;
	public Button 			Button;
	
	public Image 			Image;
	public Image 			BackgroundImage;
	public GameObject		MoreIcone;
	public GameObject		LocatorIcone;
	public Positions 		PositionX;
	public Positions 		PositionY;
	
	public GameObject 		WeaponContent;
	public Text 			WeaponText;
	public Image			WeaponAmmoImage;
	public Text 			WeaponAmmoText;
	
	public Text 			LevelText;
	public Image			LevelButtonImage;
	public GameObject		WeaponLevel;
	
	[HideInInspector]
	public PieMenu.Descriptor 	PieMenuDescriptor;
	[HideInInspector]
	public PieMenu			 	PieMenu;
	[HideInInspector] 
	public bool				 	Active = false;
	
	private bool 				mIsSelected;
	
	/// <summary>
	/// Alpha of the active Text: enabled with a sprite gives 0.85, enabled without one gives 1, and
	/// disabled gives 0.5 in both cases.
	/// </summary>
	public States State
	{
		set
		{
			Button.interactable = value == States.Enabled;
			
			float targetAlpha = (mCurrentDescriptor != null && mCurrentDescriptor.ImageSprite != null) ? UnselectedAlpha : 1.0f;
			Color targetColor = Color.white; 
			targetColor.a = value == States.Enabled ? targetAlpha : DimmedAlpha;
			Text.color = targetColor;
		
			// Force refresh of background material
			Button.gameObject.SetActive(false);
			Button.gameObject.SetActive(true);
		}
	}
	
	private Descriptor mCurrentDescriptor;
	public Descriptor CurrentDescriptor
	{
		get
		{
			return mCurrentDescriptor;
		}
		set
		{	
			mCurrentDescriptor = value;
			
			mText = Text.text = mCurrentDescriptor.Text;
			
       		mLayoutRebuildRequest = true;
			
			// Only a BoxIndex above zero sets up the image, icons and colours; a BoxIndex of zero
			// or less only sets the text.
			if (mCurrentDescriptor.BoxIndex > 0)
			{
				if (mCurrentDescriptor.ImageSprite != null)
				{
					// The text is cached in mText and the sprite in mSprite so that OnDeselect can
					// restore them after OnSelect has replaced them with the menu's overrides.
					mSprite = Image.sprite = mCurrentDescriptor.ImageSprite;
					Image.preserveAspect = true;
					Image.type = Image.Type.Simple;
					Image.SetNativeSize();
					Image.color = Color.white;
					Button.transition = Selectable.Transition.SpriteSwap;
					
					if (mCurrentDescriptor.IsWeapon)
					{
						// The weapon type is turned into an offset from GunClassic, so GunClassic
						// itself gives index 0 in WeaponStatesForMenu.
						mWeaponIndex = (int)mCurrentDescriptor.WeaponObjectType - (int)OutcastBridge.ObjectTypes.GunClassic;
        				WeaponAmmoText.text = OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].ammoNumber.ToString();
					}
				}
				else
				{
					// With no sprite, the button uses the menu's default sprite at a fixed 400x70
					// size and a colour-tint transition, with alpha 0.5 when dimmed and 0.8
					// otherwise.
					mSprite = null;
					Image.sprite = PieMenu.DefaultButtonSprite;
					Image.preserveAspect = false;
					Image.type = Image.Type.Simple;
					Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ImageDefaultWidth);
					Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ImageDefaultHeight);
					Color targetColor = Color.white;
					targetColor.a = mCurrentDescriptor.BoxType == OutcastBridge.cmdPieMenuInitialize.BoxTypes.Dimmed ? DimmedAlpha : 0.8f;
					Image.color = targetColor;
					Button.transition = Selectable.Transition.ColorTint;
				}
				
				MoreIcone.SetActive(mCurrentDescriptor.BoxType == OutcastBridge.cmdPieMenuInitialize.BoxTypes.SubMenu);			
				LocatorIcone.SetActive(mCurrentDescriptor.BoxType == OutcastBridge.cmdPieMenuInitialize.BoxTypes.Locator);			
				
				SetDeselectedColors();
			}
		}
	}	
	
	/// <summary>
	/// Weapon descriptors write to WeaponText and every other descriptor writes to NormalText, so
	/// each write to Text goes to whichever content block is shown.
	/// </summary>
	public Text Text
	{
		get
		{
			return mCurrentDescriptor.IsWeapon ? WeaponText : NormalText;
		}
	}
	
	private void Awake()
	{
		// A default-constructed Navigation has mode None, which turns off the Button's automatic
		// directional navigation.
		Button.navigation = new Navigation();
	}
	
	void OnEnable()
	{
		NormalContent.SetActive(!mCurrentDescriptor.IsWeapon);
		WeaponContent.SetActive(mCurrentDescriptor.IsWeapon);
		
		// Ammo and level widgets are hidden when the button is not interactable, so State has to
		// be set before the object is enabled for this to take effect.
		WeaponAmmoText.gameObject.SetActive(Button.IsInteractable());
		WeaponAmmoImage.gameObject.SetActive(Button.IsInteractable());
		WeaponLevel.SetActive(Button.IsInteractable());
		
		BackgroundImage.enabled = mCurrentDescriptor.IsWeapon;
	}
	
	void Update()
	{
		// X comes from the PositionX entry and Y from the PositionY entry of the same menu-type
		// row; scaling by Deployement moves the button out from the centre, so a value of 0.5 puts
		// it halfway.
		Vector3 targetPos = new Vector3(PieMenu.ButtonPositions[(int)PieMenuDescriptor.Type, (int)PositionX].x, PieMenu.ButtonPositions[(int)PieMenuDescriptor.Type, (int)PositionY].y);
		transform.localPosition = targetPos * PieMenu.Deployement;
		
		if (CurrentDescriptor.IsWeapon)
		{
			WeaponLevel.SetActive(OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].availableLevel > 1);
			LevelButtonImage.enabled = CurrentDescriptor.CanChangeWeaponLevel && OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].availableLevel > 1;
			
			if (OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].availableLevel > 1)
			{
				// Cycling requires the weapon to be changeable, this button to be selected and the
				// level indicator to be shown.
				if (CurrentDescriptor.CanChangeWeaponLevel
					&& mIsSelected
					&& LevelButtonImage.enabled
					&& InputControler.Instance.GetButtonDown(InputControler.ButtonId.ChangeWeaponLevel))
				{
					NextWeaponLevel();
				}
				
				LevelText.text = LocalizationManager.GetTermTranslation("WeaponLevel") + " " + OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].curentLevel;
				
				if (CurrentDescriptor.CanChangeWeaponLevel
					&& mIsSelected)
				{
					// The count shown is availableLevel minus one; for example, availableLevel 3
					// shows 2.
					LevelText.text += "\n(" + LocalizationManager.GetTermTranslation("WeaponLevelAvailable") + " " + (OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].availableLevel - 1) + ")";
				}
			}
		}
	
		// The layouts are rebuilt every frame while the menu is still deploying, and otherwise
		// only once after a text or selection change.
		if (mLayoutRebuildRequest || PieMenu.Instance.Deployement < 1.0f)
		{
			mLayoutRebuildRequest = false;
		
			LayoutRebuilder.ForceRebuildLayoutImmediate(NormalContent.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(WeaponContent.transform as RectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
		}
		
		//Set text color alpha according to selection
		Color color = Color.white;
		
		// Final text alpha: 1 when selected, 0.5 when the box is dimmed or the button is not
		// interactable, and 0.85 otherwise.
		if (mIsSelected)
		{
			color.a = 1.0f;
		}
		else if (mCurrentDescriptor.BoxType == OutcastBridge.cmdPieMenuInitialize.BoxTypes.Dimmed || !Button.interactable)
		{
			color.a = DimmedAlpha;
		}
		else
		{
			color.a = UnselectedAlpha;
		}
		
		Text.color = color;
	}
	
	/// <summary>
	/// The level wraps back to zero when it reaches availableLevel, so with 3 available levels the
	/// sequence is 0, 1, 2, 0.
	/// </summary>
	private void NextWeaponLevel()
	{
		OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].curentLevel ++;
		
		if (OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].curentLevel == OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].availableLevel)
		{
			OutcastBridge.Instance.WeaponStatesForMenu[mWeaponIndex].curentLevel = 0;
		}
		GUIManager.Instance.PlayClickSound();
	}
	
	private void PreviousWeaponLevel()
	{
	}
	
	public void Select()
	{
		// Fake its own selection 
		Button.Select();
		// Calling OnSelect directly applies the selected visuals even when the event system
		// already has this object selected and sends no new select event.
		Button.OnSelect(new BaseEventData(EventSystem.current));
	}
	
	public void OnClick()
	{
	    PieMenu.Instance.OnSelection(this.CurrentDescriptor.BoxIndex, false);
		GUIManager.Instance.PlayClickSound();
	}
	
	private void SetDeselectedColors()
	{
		// Only weapon buttons that have a sprite get these colours: 0.85 for the ammo and level
		// widgets and a 0.40 background, compared with 1 and 0.70 in OnSelect.
		if (mCurrentDescriptor.ImageSprite != null && this.CurrentDescriptor.IsWeapon)
		{
			Color targetColor = Color.white;
			targetColor.a = UnselectedAlpha;
			WeaponAmmoText.color = LevelText.color = WeaponAmmoImage.color = targetColor;
			BackgroundImage.color = new Color(1.0f, 1.0f, 1.0f, 0.40f);
		}
	}
	
	public void OnDeselect(BaseEventData data)
	{
		mIsSelected = false;
		mLayoutRebuildRequest = true;
		
		if (mCurrentDescriptor.ImageSprite != null)
		{	
			if (mSprite != null)
			{
				Image.sprite = mSprite;
			}
		}
		
		Text.text = mText;
		
		SetDeselectedColors();
	}
	
	public void OnSelect(BaseEventData data)
	{
		mIsSelected = true;
		mLayoutRebuildRequest = true;
		
		// Buttons without a sprite receive no override; only the selection flag and the layout
		// request change for them.
		if (mCurrentDescriptor.ImageSprite != null)
		{
			// Background material for weapons
			if (CurrentDescriptor.IsWeapon)
			{
				WeaponAmmoText.color = LevelText.color = WeaponAmmoImage.color = Color.white;
				BackgroundImage.color = new Color(1.0f, 1.0f, 1.0f, 0.70f);
			}
		
			if (PieMenu.SelectedImageSpriteOverride != null)
			{
				Image.sprite = PieMenu.SelectedImageSpriteOverride;
			}
			
			if (!string.IsNullOrEmpty(PieMenu.SelectedTextOverride))
			{
				Text.text = PieMenu.SelectedTextOverride;
			}
			
       		mLayoutRebuildRequest = true;
		}
	}

	public void OnLevelButtonPress()
	{
		NextWeaponLevel();
	}
	
	private Sprite mSprite;
	private string mText;
	
	private bool mLayoutRebuildRequest;
	
	private int mWeaponIndex = 0;
}
