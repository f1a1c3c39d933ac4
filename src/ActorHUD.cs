/*
 * Shows a floating label over a linked actor. Show fills in the actor's name and role and animates
 * the label in, LateUpdate tracks the actor on screen and turns its relationship value into a bar
 * and a smiley, and Hide animates it out. LinkedActor must be set before Show is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActorHUD : MonoBehaviour
{
	private const float RecTransormMaximumScale = 1f;

	public RectTransform CanvasRectTransform;

	public Text TitleText;

	public Text DescriptionText;

	public Image RelationShipBar;

	public Image SmileyImage;

	[HideInInspector]
	public Actor LinkedActor;

	[HideInInspector]
	public float LastShowTime;

	private RectTransform mRectTransform;

	private void Awake()
	{
		mRectTransform = base.GetComponent<RectTransform>();
	}

	public void Show()
	{
		LastShowTime = Time.time;
		// Only important actors are reported to the bridge as discovered by the hero.
		if (LinkedActor.IsImportant)
		{
			OutcastBridge.ActorIsDiscoveredByHero(LinkedActor.pOActor);
		}
		TitleText.text = LinkedActor.StoryName;
		DescriptionText.text = LinkedActor.StoryRole;
		GUIAnimSystem.Instance.MoveIn(base.transform, true);
	}

	public void Hide()
	{
		if (GUIAnimSystem.Instance)
		{
			GUIAnimSystem.Instance.MoveOut(base.transform, true);
		}
	}

	private void LateUpdate()
	{
		if (LinkedActor == null)
		{
			return;
		}
		// Anchors the label two units above the actor; the viewport point (0..1) is scaled by the
		// reference resolution into canvas units.
		mRectTransform.anchoredPosition = Vector2.Scale(Cameraman.Instance.Camera.WorldToViewportPoint(LinkedActor.transform.position + Vector3.up * 2f), GUIManager.Instance.ReferenceResolution);
		// Maps relationship from -1..1 to 0..1; for example -0.5 gives 0.25, which is below 0.33,
		// so the angry smiley shows.
		float relationship = (LinkedActor.PluginState.relationship + 1f) * 0.5f;
		RelationShipBar.fillAmount = relationship;
		if (relationship < 0.33f)
		{
			SmileyImage.sprite = GUIManager.Instance.SmileyAngry;
		}
		else if (relationship < 0.66f)
		{
			SmileyImage.sprite = GUIManager.Instance.SmileyNeutral;
		}
		else
		{
			SmileyImage.sprite = GUIManager.Instance.SmileyHappy;
		}
		// Caps the scale at 1 on every axis whenever its y component grows past 1.
		if (mRectTransform.localScale.y > RecTransormMaximumScale)
		{
			mRectTransform.localScale = new Vector3(RecTransormMaximumScale, RecTransormMaximumScale, RecTransormMaximumScale);
		}
	}
}
