/*
 * Keeps a world-space player HUD floating beside its parent and turned toward the HUD camera, and
 * fills its life bar, ammo count and weapon icon from HUD.Instance. PostCharacterRotationUpdate
 * does this work and must be called from outside after the character has rotated. OnEnable also
 * positions the HUD so that it does not appear at a stale spot.
 */
using UnityEngine;
using UnityEngine.UI;



public class PlayerHUD : MonoBehaviour 
{
	private const float WorldXOffset= 1.5f;
	private const float WorldYOffset = 0.2f;
	private const float MinimumPlayerDistanceFromCameraToBeVisible = 2.5f;
		
	/// <summary>
	/// Awake assigns this field, so the most recently awakened PlayerHUD is the one that Instance
	/// refers to.
	/// </summary>
	public static PlayerHUD Instance;
	
	public Image WeaponImage;
	
	public Image LifeBarFrame;
	public Image LifeBar;
	public BlinkImagesColor LifeBarBlinkImagesColor;
	
	public Text AmmoText;
	
	public bool IsBadlyPositioned
	{
		get
		{
			return true;
		}
	}
	
	private OutcastBridge.ObjectTypes mCurrentWeaponType;
	
	private void Awake()
	{
		Instance = this;
	}
	
	public void PostCharacterRotationUpdate()
	{
		UpdateTransform();

		LifeBarFrame.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (HUD.Instance.EnphasisLife) ? HUD.LifeBarEnphasiedWith : HUD.LifeBarWith);
		LifeBar.fillAmount = HUD.Instance.Life;
		LifeBarBlinkImagesColor.enabled = HUD.Instance.Life < HUD.BarsAlertTreshold;
		
		AmmoText.text = HUD.Instance.AmmoNumber.ToString();
		
		// The weapon sprite changes only when the weapon type changes, and if there is no weapon
		// the previous sprite is left in place.
		if (HUD.Instance.WeaponType != mCurrentWeaponType)
		{
			mCurrentWeaponType = HUD.Instance.WeaponType;
			
			if (HUD.Instance.HasWeapon)
			{
				// The sprite array is indexed by the weapon type's offset from GunClassic.
				WeaponImage.sprite = HUD.Instance.WeaponSprites[(int)mCurrentWeaponType - (int)OutcastBridge.ObjectTypes.GunClassic];
				WeaponImage.SetNativeSize();
			}
		}
	}
	
	private void OnEnable()
	{
		// So that it is not visible while spawning
		UpdateTransform();
	}
	
	private void UpdateTransform()
	{

		// Without a parent there is nothing to follow, and during warm-up the transform is not
		// moved.
		if (transform.parent != null
			&& !WarmUp.Instance.WarmingUp)
		{
			
			Vector3 pos = transform.parent.position;
			// The offsets use the camera's right and up axes, so the HUD sits 1.5 units to the
			// right and 0.2 units above the parent on screen, whatever way the camera faces.
			pos 	   += GUIManager.Instance.HUDCameraGameObject.transform.right * WorldXOffset;
			pos 	   += GUIManager.Instance.HUDCameraGameObject.transform.up * WorldYOffset;
			
	
			transform.position = pos;
			transform.LookAt(GUIManager.Instance.HUDCameraGameObject.transform);
			
			// LookAt points the forward axis at the camera; negating the pitch and adding 180
			// degrees of yaw turns the HUD around so its front faces the camera.
			transform.eulerAngles = new Vector3(-transform.eulerAngles.x, transform.eulerAngles.y + 180.0f, 0.0f);
			

		}
	}
}
