/*
 * Shows a screen-space label over a linked Prop, registering itself in GUIManager.PropHUDs for as
 * long as it exists. Each LateUpdate it moves to the prop's projected position and shows its title
 * only when GUIManager marks it as the closest prop HUD. It hides itself when the prop is
 * inactive, held or parented, or in fly mode, full-screen map or no-GUI mode, and it destroys
 * itself once the prop is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PropHUD : MonoBehaviour 
{
	public Text 		TitleText;
	public GameObject 	TitleRoot;
	
	public Prop LinkedProp;

	private RectTransform mRectTransform;

	public string Title
	{ 
		set
		{
			TitleText.text = value;
		}
	}
	
	private void Awake()
	{ 
		mRectTransform = GetComponent<RectTransform>();
		GUIManager.Instance.PropHUDs.Add(this);
	}
	
	void OnDestroy()
	{
		GUIManager.Instance.PropHUDs.Remove(this);
	}
	
	void LateUpdate()
	{
		// Unity's overloaded null check also treats a destroyed Prop as null, which makes the HUD
		// remove itself.
		if (LinkedProp == null)
		{
			Destroy(gameObject);
		}
		else if(LinkedProp.gameObject .activeInHierarchy)
		{
			// The viewport point is scaled to the reference resolution and lifted 24 units; for
			// example, with a 1920x1080 reference the viewport point (0.5, 0.5) becomes (960,
			// 564).
			mRectTransform.anchoredPosition = Vector2.Scale(Cameraman.Instance.Camera.WorldToViewportPoint(LinkedProp.transform.position), GUIManager.Instance.ReferenceResolution) + Vector2.up * 24.0f;
			TitleRoot.SetActive(GUIManager.Instance.ClosestPropHUD && GUIManager.Instance.ClosestPropHUD.gameObject == gameObject && !string.IsNullOrEmpty(TitleText.text));
			
			if (LinkedProp.IsInHand
				|| Cameraman.Instance.IsInFlyMode
				|| Map.Instance.FullScreenMapVisible
				|| LinkedProp.Parent != null
				|| DebugSettings.Instance.RemoveGUI)
			{
				// Once deactivated, this component's LateUpdate stops running, so the HUD stays
				// hidden until something else reactivates it.
				gameObject.SetActive(false);
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}
