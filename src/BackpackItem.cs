/*
 * One entry of the backpack list. Initialize fills the icon, count, name, selectability and an
 * F-key label from the entry descriptor, and ShowCursor marks the entry as the joypad-highlighted
 * one. Each frame, Update pins the scroll view to the top while the panel is opening; otherwise it
 * scrolls so the highlighted entry stays inside the viewport. Update also eases the entry toward
 * the viewer while it is highlighted and calls OnClick when a validate button is released. OnClick
 * sends Id as the backpack answer and closes the onboard computer, unless the player is riding.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackpackItem : MonoBehaviour
{
    /// <summary>
    /// ScrollSpeed scales the per-frame scroll correction, and ScrollYMargin is the gap, in
    /// scroll-rect local units, kept between the entry's edge and the viewport's edge.
    /// </summary>
    private const float ScrollSpeed = 5f;
    private const float ScrollYMargin = 30f;

    public Button Button;
    public Image IconeImage;
    public Image FrameImage;
    public GameObject CountRoot;
    public Text CountText;
    public Text NameText;
    public GameObject FKeyRoot;
    public Text FKeyText;

    /// <summary>
    /// Value sent to SetBackpackAnswer on click; Initialize does not set it.
    /// </summary>
    [HideInInspector]
    public int Id;

    private RectTransform mRectTransform;

    /// <summary>
    /// Array order decides the label: position plus one becomes the F-key number, so Saver shows F1
    /// and BipodFruit shows F10, and a type not listed gets no label.
    /// </summary>
    private OutcastBridge.ObjectTypes[] FuntionKeysMapping = new OutcastBridge.ObjectTypes[]
    {
        OutcastBridge.ObjectTypes.Saver,
        OutcastBridge.ObjectTypes.Medecine,
        OutcastBridge.ObjectTypes.Svision,
        OutcastBridge.ObjectTypes.Invisibility,
        OutcastBridge.ObjectTypes.Holo,
        OutcastBridge.ObjectTypes.Dynamite,
        OutcastBridge.ObjectTypes.RemoteControl,
        OutcastBridge.ObjectTypes.RemoteRemoteControl,
        OutcastBridge.ObjectTypes.Spad,
        OutcastBridge.ObjectTypes.BipodFruit
    };

    /// <summary>
    /// mZ is the current depth offset and eases each frame toward mZTarget, which is MaxZ while
    /// highlighted and 0 otherwise.
    /// </summary>
    private bool mCursorVisible;
	private float mZ;
	private float mZTarget;
    private const float MaxZ = 20f;
    private const float ZSpeed = 5f;

    private void Awake()
    {
        mRectTransform = GetComponent<RectTransform>();
    }

    public void Initialize(ref OutcastBridge.cmdBackpackScreenAddEntry descriptor, string representationName, string name)
    {
        IconeImage.sprite = GUIManager.Instance.GetIconeSprite(representationName);
        transform.localScale = Vector3.one;

        // The count badge shows only for counts above 1, but the text is set in every case.
        CountRoot.SetActive(descriptor.count > 1);
        CountText.text = descriptor.count.ToString();
        NameText.text = name;

        Button.interactable = descriptor.selectable;

        // Linear search: for Invisibility, the fourth entry, id becomes 4 and the label reads
        // "F4"; id stays 0 when the type is absent.
        int id = 0;
        int i = 1;
        foreach (var type in FuntionKeysMapping)
        {
            if (descriptor.objectType == type)
            {
                id = i;
                break;
            }
            ++i;
        }

        FKeyRoot.SetActive(id != 0);
        if (id != 0)
        {
            FKeyText.text = "F" + id;
        }
    }

    public void ShowCursor(bool visible)
    {
        // The highlight exists only with a joypad, so with a mouse this entry never auto-scrolls,
        // never rises in depth and ignores the validate buttons.
        mCursorVisible = visible && InputControler.Instance.IsUsingJoypad;
        FrameImage.gameObject.SetActive(mCursorVisible);

        if (mCursorVisible)
        {
            // Making this entry the EventSystem selection lets joypad navigation continue from it.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
			mZTarget = MaxZ;
        }
		else
		{
			mZTarget = 0f;
		}
    }

    private void Update()
    {
        // While the backpack is visible and the main panel animation is inactive or still under
        // 0.9 in Y scale, the list is held at the top, since normalized Y of 1 is the top.
        if (Backpack.Instance.Visible && (!OnboardComputer.Instance.MainPanelInOutAnimation.gameObject.activeInHierarchy || OnboardComputer.Instance.MainPanelInOutAnimation.transform.localScale.y < 0.9f))
        {
            Backpack.Instance.ScrollRect.normalizedPosition = new Vector2(0f, 1f);
        }
        else
        { 
            // Only the highlighted entry corrects the scroll, and only on frames where Backpack
            // reports a cursor change.
            if (mCursorVisible && Backpack.Instance.CursorChanged)
            {
                var scrollRect = Backpack.Instance.GetComponentInChildren<ScrollRect>();
                var scrollRectRT = scrollRect.GetComponent<RectTransform>();
                // The parent's height converts the overshoot from local units into the 0..1 range
                // of normalizedPosition.
                var viewportRT = transform.parent.GetComponent<RectTransform>();

                Vector3[] ownCorners = new Vector3[4];
                mRectTransform.GetWorldCorners(ownCorners);
                // Only corner 0 (bottom-left) and corner 2 (top-right) are used; converting both
                // rectangles into the scroll rect's space makes their Y values comparable.
                ownCorners[0] = scrollRectRT.InverseTransformPoint(ownCorners[0]);
                ownCorners[2] = scrollRectRT.InverseTransformPoint(ownCorners[2]);

                Vector3[] viewportCorners = new Vector3[4];
                scrollRectRT.GetWorldCorners(viewportCorners);
                viewportCorners[0] = scrollRectRT.InverseTransformPoint(viewportCorners[0]);
                viewportCorners[2] = scrollRectRT.InverseTransformPoint(viewportCorners[2]);

                // Positive when the entry's bottom lies below the viewport bottom plus the margin.
                // For example, a viewport bottom of -300 and an entry bottom of -310 give 10 + 30
                // = 40, so Y drops by 40 / height * dt * 5, which scrolls toward the bottom.
                float deltaY = viewportCorners[0].y - ownCorners[0].y + ScrollYMargin;
                if (deltaY > 0)
                {
                    Vector3 scrollRectPos = scrollRect.normalizedPosition;
                    scrollRectPos.y -= deltaY / viewportRT.rect.height * Time.deltaTime * ScrollSpeed;
                    scrollRect.normalizedPosition = scrollRectPos;
                }

                // Same test for the top edge; a positive value raises normalized Y to scroll up.
                deltaY = ownCorners[2].y - viewportCorners[2].y + ScrollYMargin;
                if (deltaY > 0)
                {
                    Vector3 scrollRectPos = scrollRect.normalizedPosition;
                    scrollRectPos.y += deltaY / viewportRT.rect.height * Time.deltaTime * ScrollSpeed;
                    scrollRect.normalizedPosition = scrollRectPos;
                }
            }
        }

		// Non-interactable entries never move in depth. The easing closes ZSpeed * dt of the gap
		// each frame, for example 10% at dt 0.02, and the offset is applied as negative local Z.
		if (Button.interactable)
		{
			mZ += (mZTarget - mZ) * ZSpeed * Time.deltaTime;
			Vector3 localPosition = transform.localPosition;
			localPosition.z = - mZ;
			transform.localPosition = localPosition;
		}

		if (mCursorVisible && Button.interactable)
        {
            // Acts on the release of either validate button, not on the press.
            if (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate) || InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate2))
            {
                OnClick();
            }
        }
    }

    public void OnClick()
    {
		// While riding, a localized message shows for 4 seconds and the backpack stays open with
		// no answer sent.
		if (Actor.Cutter.IsRiding)
		{
            Board.Instance.AddMessage(I2.Loc.LocalizationManager.GetTermTranslation("CantHoldWhileRidin"), 4f, Board.Flags.OneTime);
		}
		else
		{
			// The answer is sent before the onboard computer is hidden.
			OutcastBridge.SetBackpackAnswer(Id);
			OnboardComputer.Instance.Show(false);
		}
    }
}
