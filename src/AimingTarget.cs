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
			float num = ((!(bounds.extents.x > bounds.extents.z)) ? bounds.extents.z : bounds.extents.x);
			float y = bounds.size.y;
			Vector3 vector = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position - Cameraman.Instance.Camera.transform.right * num);
			Vector3 vector2 = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position + Cameraman.Instance.Camera.transform.right * num + Cameraman.Instance.Camera.transform.up * y);
			float num2 = Mathf.Abs(vector2.x - vector.x) * 1.5f;
			float num3 = Mathf.Abs(vector2.y - vector.y) * 2f;
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, num2 * GUIManager.Instance.ReferenceResolution.x);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, num3 * GUIManager.Instance.ReferenceResolution.y);
			Vector2 anchoredPosition = Cameraman.Instance.Camera.WorldToViewportPoint(Actor.Cutter.CurrentStateAim.TargetedObjectInstanceFromPlugin.transform.position);
			anchoredPosition.x *= GUIManager.Instance.ReferenceResolution.x;
			anchoredPosition.y = (anchoredPosition.y + num3 * 0.25f) * GUIManager.Instance.ReferenceResolution.y;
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
