/*
 * Places the aiming reticle at the horizontal centre and at the aim target height of the reference
 * resolution, then picks its sprite from the cutter's aim state. It is shown only while the cutter
 * holds a gun and is aiming or crouching, outside scope mode, and not for cooker, boomer or
 * crossbow guns; in every other case the image is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class Reticle : MonoBehaviour 
{
	public Sprite Base;
	public Sprite Locked;
	public Sprite Fast;
	public Sprite Dot;
	
	private Image mImage;
	
	private void Awake()
	{
		mImage = GetComponentInParent<Image>();
	}
	
	private void Update()
	{
		((RectTransform) transform).anchoredPosition = new Vector3(GUIManager.Instance.ReferenceResolution.x * 0.5f, GUIManager.Instance.ReferenceResolution.y * StateAim.ViewportTargetY + 10.0f, 0.0f);
	
		if (Actor.Cutter != null && Actor.Cutter.CurrentGun != null && (Actor.Cutter.IsEffectivelyAiming || Actor.Cutter.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Crouch))
		{	
			if (!Cameraman.Instance.IsInScopeMode &&
				Actor.Cutter.CurrentGun.ObjectType != OutcastBridge.ObjectTypes.CookerGun &&			
				Actor.Cutter.CurrentGun.ObjectType != OutcastBridge.ObjectTypes.BoomerGun &&			
				Actor.Cutter.CurrentGun.ObjectType != OutcastBridge.ObjectTypes.CrossbowGun
				)
			{
				if (Actor.Cutter.CurrentStateAim != null)
				{
					// Crouching without effective aiming shows only the dot.
					if (!Actor.Cutter.IsEffectivelyAiming)
					{
						mImage.sprite = Dot;
					}
					else if (Actor.Cutter.CurrentStateAim.LockedTargetTransform)
					{
						mImage.sprite = Locked;
					}
					else
					{
						mImage.sprite = Actor.Cutter.CurrentStateAim.TargetTooFast ? Fast : Base;
					}
				}
				else
				{
					mImage.sprite = Dot;
				}
				
				mImage.enabled = true;
				return;
			}
		}
		
		mImage.enabled = false;
	}
}
