/*
 * Keeps a status icon above a linked actor, in reference-resolution UI space and clamped to the
 * screen, with a dead, alert or default sprite. The icon shows only when the global UI conditions
 * allow it, and then only if the actor is on orange alert, the sprite changed in the last two
 * seconds, the icon sits at a screen edge, or the ray from the actor to the camera hits static
 * navmesh geometry.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoldierHUD : MonoBehaviour 
{
	private const float Extend = 32.0f;
	
	public Image IconImage;
	
	public Sprite SoldierInterogativeIcon;
	public Sprite SoldierAgressiveIcon;
	public Sprite SoldierDeadIcon;
	
	[System.NonSerialized]
	public Actor LinkedActor;
	
	private float mLastPsriteChangeTime;
	
	void LateUpdate()
	{
		if (LinkedActor == null)
		{
			return;
		}
		
		// The point is two units above the actor; viewport x and y run from 0 to 1, so scaling
		// them by the reference resolution gives UI units.
		Vector3 targetPos		= Cameraman.Instance.Camera.WorldToViewportPoint(LinkedActor.transform.position + Vector3.up * 2.0f);
		Vector3 refinedTargetPos = Vector2.Scale(targetPos, GUIManager.Instance.ReferenceResolution);
		
		refinedTargetPos.x = Mathf.Clamp(refinedTargetPos.x, Extend, GUIManager.Instance.ReferenceResolution.x - Extend);
		
		bool isOffScreen = refinedTargetPos.x <= Extend || refinedTargetPos.x >= GUIManager.Instance.ReferenceResolution.x - Extend;
		
		// A z at or below zero means the actor is behind the camera, so x is mirrored and the icon
		// is pinned to the bottom edge; with a reference width of 1920, an x of 100 becomes 1820.
		if (targetPos.z <= 0.0f)
		{
			refinedTargetPos.y = 0.0f;
			refinedTargetPos.x = GUIManager.Instance.ReferenceResolution.x - refinedTargetPos.x;
			isOffScreen = true;
		}
		else
		{
			refinedTargetPos.y = Mathf.Clamp(refinedTargetPos.y, 0.0f, GUIManager.Instance.ReferenceResolution.y);
			
			if (refinedTargetPos.y == 0.0f || refinedTargetPos.y == GUIManager.Instance.ReferenceResolution.y)
			{
				isOffScreen = true;
			}
		}
		
		((RectTransform) transform).anchoredPosition = refinedTargetPos;
		
		Sprite newSprite;
		
		if (LinkedActor.IsDead)
		{
			newSprite = SoldierDeadIcon;
		}
		else if (LinkedActor.PluginState.inOrangeAlert)
		{
			newSprite = SoldierInterogativeIcon;
		}
		else
		{
			newSprite = SoldierAgressiveIcon;
		}
			
		if (newSprite != IconImage.sprite)
		{
			mLastPsriteChangeTime = Time.time;
		 }
		 
		// A dead actor's icon stays visible for three seconds after DeathTime.
		bool visible = LinkedActor.gameObject.activeInHierarchy
			&& ((!LinkedActor.IsDead) || Time.time - LinkedActor.DeathTime < 3.0f)
			&& !Cameraman.Instance.IsInDialog
			&& !Cameraman.Instance.IsInFlyMode
			&& !Map.Instance.FullScreenMapVisible
			&& !OutcastBridge.paused
			&& !PieMenu.Instance.IsActive
			&& OptionsManager.Instance.GetBool("SoldierHUD");
	
		bool displayValidated = visible && (LinkedActor.PluginState.inOrangeAlert || Time.time - mLastPsriteChangeTime < 2.0f || isOffScreen);
		
		if (visible && !displayValidated)
		{
			Vector3 fromTarget	= LinkedActor.transform.position + Vector3.up;
			Vector3 fromEye		= Cameraman.Instance.Camera.transform.position - fromTarget;
			
			// A hit means geometry on that layer mask lies between the actor and the camera, and
			// then the icon is shown.
			displayValidated = Physics.Raycast(fromTarget, fromEye.normalized, fromEye.magnitude, Actor.StaticNavMeshLayerMask);
		}
		 
		IconImage.sprite = newSprite;
		IconImage.enabled = displayValidated;
	}
}
