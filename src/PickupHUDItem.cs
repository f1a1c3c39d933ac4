/*
 * One pickup icon that shows itself when initialized, starts hiding after three seconds and drops
 * out of PickupHUD's list when destroyed. Initialize must run before Update, which uses the
 * animation component it stores.
 */
using UnityEngine;
using UnityEngine.UI;

public class PickupHUDItem : MonoBehaviour
{
	private const float DisplayDuration = 3f;

	public Image IconeImage;

	private float mDisplayTime;

	private InOutAnimation mInOutAnimation;

	public void Initialize(string representationName)
	{
		mInOutAnimation = GetComponent<InOutAnimation>();
		mInOutAnimation.MustBeVisible = true;
		IconeImage.sprite = GUIManager.Instance.GetIconeSprite(representationName);
		mDisplayTime = Time.time;
	}

	private void Update()
	{
		// Once the time has passed, this keeps asking for the icon to be hidden every frame.
		if (Time.time - mDisplayTime > DisplayDuration)
		{
			mInOutAnimation.MustBeVisible = false;
		}
	}

	private void OnDestroy()
	{
		PickupHUD.Instance.RemoveItem(this);
	}
}
