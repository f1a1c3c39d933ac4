/*
 * Each frame, sizes and places a screen frame around whatever the Cutter is aiming at, using the
 * target's renderer bounds projected through the camera. With no aim or no target it hides itself
 * through the linked in/out animation. Only hiding happens here; Show(true) is left to callers.
 */
using UnityEngine;

public class AimingTarget : MonoBehaviour
{
	public InOutAnimation LinkedInOutAnimation;

	private void Update()
	{
		if (Actor.Cutter.IsEffectivelyAiming && Actor.Cutter.CurrentStateAim != null && Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin != null)
		{
			RectTransform rectTransform = (RectTransform)base.transform;
			Bounds bounds = Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.renderer.bounds;
			// Takes the larger horizontal extent so the frame is wide enough whichever way the
			// object is turned.
			float halfWidth = bounds.extents.x > bounds.extents.z ? bounds.extents.x : bounds.extents.z;
			float height = bounds.size.y;
			Vector3 bottomLeft = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position - Cameraman.Instance.Camera.transform.right * halfWidth);
			Vector3 topRight = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position + Cameraman.Instance.Camera.transform.right * halfWidth + Cameraman.Instance.Camera.transform.up * height);
			// Viewport spans are padded by 1.5 horizontally and 2 vertically. For example, corners
			// at (0.4, 0.3) and (0.5, 0.5) give 0.15 by 0.4, which at a 1920 by 1080 reference
			// resolution becomes 288 by 432 units.
			float viewportWidth = Mathf.Abs(topRight.x - bottomLeft.x) * 1.5f;
			float viewportHeight = Mathf.Abs(topRight.y - bottomLeft.y) * 2f;
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, viewportWidth * GUIManager.Instance.ReferenceResolution.x);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, viewportHeight * GUIManager.Instance.ReferenceResolution.y);
			Vector2 anchoredPosition = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position);
			anchoredPosition.x *= GUIManager.Instance.ReferenceResolution.x;
			// Raises the frame above the target's pivot by a quarter of its padded height.
			anchoredPosition.y = (anchoredPosition.y + viewportHeight * 0.25f) * GUIManager.Instance.ReferenceResolution.y;
			rectTransform.anchoredPosition = anchoredPosition;
		}
		else
		{
			Show(false);
		}
	}

	public void Show(bool visible)
	{
		LinkedInOutAnimation.MustBeVisible = visible;
	}
}
