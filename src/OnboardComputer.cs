/*
 * Drives the onboard computer's modal panel, which has four tabs, in step with the camera.
 * Show(true) asks the camera to enter its modal dialog state; while that transition runs, it
 * records a deferred request, and Update finishes the request once the camera reports it is in the
 * dialog. While the panel is visible, Update closes it on cancel or on the computer button,
 * sending a cancel answer first, and it cycles tabs on the rising edge of tab input. ChangeMode is
 * the single place that activates one linked panel and highlights its button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OnboardComputer : MonoBehaviour
{
	public enum Modes
	{
		Backpack,
		Notepad,
		Lexicon,
		Analytics,
		
		/// <summary>
		/// LastMode is the upper bound for wrapping when tabbing right, so a mode added after
		/// Analytics must move it.
		/// </summary>
		LastMode = Analytics
	}
	public static OnboardComputer Instance;
	public Backpack LinkedBackpack;
	public Notepad LinkedNotepad;
	public Notepad LinkedLexicon;
	public Analytics LinkedAnalytics;
	public Button BackpackButton, NotepadButton, LexiconButton, AnalyticsButton;
	public Text BackpackButtonText, NotepadButtonText, LexiconButtonText, AnalyticsButtonText;
	public RectTransform PanelsRectTransform;
	public InOutAnimation MainPanelInOutAnimation;
	public InOutAnimation SecondaryPanelInOutAnimation;
	public Text ParametersText;
	public Text CreditsText;
	public Image LeftHandContentImage;
	public Image RigthHandContentImage;
	
	[HideInInspector]
	public Modes Mode;
	[HideInInspector]
	public bool Visible;
	
	const float RotationY = 15f;
	const float RotationYWithCameraCollision = 3f;
	/// <summary>
	/// Answer passed to SetBackpackAnswer when input dismisses the panel.
	/// </summary>
	const int CancelReply = -2;
	
	/// <summary>
	/// True while Show waits for the camera to finish entering the modal dialog.
	/// </summary>
	bool mDifferedShowRequest;
	
	/// <summary>
	/// Tab input from the previous frame, kept so that a held button or axis switches the tab only
	/// once.
	/// </summary>
	bool mInputTabLeft;
	bool mInputTabRight;
	
	public void Show(bool visible = true)
	{
		// On the deferred call from Update the camera state is left alone; setting
		// EnterModal3DDialog again would make the check below defer again, so the panel would
		// never open.
		if ( ! mDifferedShowRequest)
			Cameraman.Instance.State = visible ? Cameraman.States.EnterModal3DDialog : Cameraman.States.ExitModal3DDialog;
		
		if (visible)
		{
			Vector3 angles = PanelsRectTransform.localEulerAngles;
			angles.y = Cameraman.Instance.Modal3DDialogCollision ? RotationYWithCameraCollision : RotationY;
			PanelsRectTransform.localEulerAngles = angles;
			
			// While the camera is still transitioning, stop here. Update calls Show again when the
			// state becomes InModal3DDialog, and the rest of this method, including setting
			// Visible, runs then.
			if (Cameraman.Instance.State == Cameraman.States.EnterModal3DDialog)
			{
				mDifferedShowRequest = true;
				return;
			}
			
			LinkedBackpack.OnShow();
			LinkedNotepad.OnShow();
			LinkedLexicon.OnShow();
			ChangeMode(Mode);
		}
		else
		{
			// Hiding resets the linked panels and clears any pending deferred request.
			Reset();
		}
		
		GUIManager.Instance.PlayClickSound();
		MainPanelInOutAnimation.MustBeVisible = visible;
		SecondaryPanelInOutAnimation.MustBeVisible = visible;
		Visible = visible;
		mDifferedShowRequest = false;
	}
	
	public void SetupSecondaryData(ref OutcastBridge.cmdOnboardComputerShow descriptor, string leftHandToyRepresentationName, string rightHandToyRepresentationName)
	{
		// A weapon in the right hand with no representation name gets a fixed icon name for its
		// type. A type in the range with no case here keeps the empty name, and its image is
		// hidden below.
		if (string.IsNullOrEmpty(rightHandToyRepresentationName) &&
		    descriptor.rigthHandObjectType >= OutcastBridge.ObjectTypes.FirstPlayerWeapon &&
		    descriptor.rigthHandObjectType <= OutcastBridge.ObjectTypes.LastPlayerWeapon)
		{
			switch (descriptor.rigthHandObjectType)
			{
			case OutcastBridge.ObjectTypes.FirstPlayerWeapon : rightHandToyRepresentationName = "0simple_g"; break;
			case OutcastBridge.ObjectTypes.TracerGun : rightHandToyRepresentationName = "0tracer1"; break;
			case OutcastBridge.ObjectTypes.DartGun : rightHandToyRepresentationName = "0phot_gun1"; break;
			case OutcastBridge.ObjectTypes.PerforatorGun : rightHandToyRepresentationName = "0perfo1"; break;
			case OutcastBridge.ObjectTypes.BoomerGun : rightHandToyRepresentationName = "0g_launcher"; break;
			case OutcastBridge.ObjectTypes.CookerGun : rightHandToyRepresentationName = "0seeker_gun"; break;
			}
		}
		
		// Life and air are fractions shown as truncated percentages; for example, 0.756 shows "75
		// %".
		ParametersText.text = ((int)(HUD.Instance.Life * 100f)).ToString() + " %\n" +
			((int)(HUD.Instance.AirLevel * 100f)).ToString() + " %";
		CreditsText.text = descriptor.credits.ToString();
		
		if (string.IsNullOrEmpty(leftHandToyRepresentationName))
			LeftHandContentImage.gameObject.SetActive(false);
		else
		{
			LeftHandContentImage.gameObject.SetActive(true);
			LeftHandContentImage.sprite = GUIManager.Instance.GetIconeSprite(leftHandToyRepresentationName);
		}
		if (string.IsNullOrEmpty(rightHandToyRepresentationName))
			RigthHandContentImage.gameObject.SetActive(false);
		else
		{
			RigthHandContentImage.gameObject.SetActive(true);
			RigthHandContentImage.sprite = GUIManager.Instance.GetIconeSprite(rightHandToyRepresentationName);
		}
	}
	
	void Awake()
	{
		Instance = this;
		// The panel starts on the backpack tab; after that, Mode keeps the last chosen tab and
		// Show reopens on it.
		ChangeMode(Modes.Backpack);
		LinkedBackpack.Initialize();
		LinkedNotepad.Initialize();
		LinkedLexicon.Initialize();
		
		Reset();
	}
	
	void Reset()
	{
		mDifferedShowRequest = false;
		LinkedBackpack.Reset();
		LinkedNotepad.Reset();
		LinkedLexicon.Reset();
	}
	
	void ChangeMode(Modes mode)
	{
		Mode = mode;
		LinkedBackpack.gameObject.SetActive(Mode == Modes.Backpack);
		LinkedNotepad.gameObject.SetActive(Mode == Modes.Notepad);
		LinkedLexicon.gameObject.SetActive(Mode == Modes.Lexicon);
		LinkedAnalytics.gameObject.SetActive(Mode == Modes.Analytics);
		// The chosen tab's button is selected and its label is white; the other labels use this
		// translucent grey.
		Color unSelectedColor = new Color(0.8f, 0.8f, 0.8f, 0.6f);
		switch (Mode)
		{
		case Modes.Backpack:
			BackpackButton.Select();
			BackpackButton.OnSelect(new BaseEventData(EventSystem.current));
			BackpackButtonText.color = Color.white;
			NotepadButtonText.color = unSelectedColor;
			LexiconButtonText.color = unSelectedColor;
			AnalyticsButtonText.color = unSelectedColor;
			break;
		case Modes.Notepad:
			NotepadButton.Select();
			NotepadButton.OnSelect(new BaseEventData(EventSystem.current));
			BackpackButtonText.color = unSelectedColor;
			NotepadButtonText.color = Color.white;
			LexiconButtonText.color = unSelectedColor;
			AnalyticsButtonText.color = unSelectedColor;
			break;
		case Modes.Lexicon:
			LexiconButton.Select();
			LexiconButton.OnSelect(new BaseEventData(EventSystem.current));
			BackpackButtonText.color = unSelectedColor;
			NotepadButtonText.color = unSelectedColor;
			LexiconButtonText.color = Color.white;
			AnalyticsButtonText.color = unSelectedColor;
			break;
		case Modes.Analytics:
			AnalyticsButton.Select();
			AnalyticsButton.OnSelect(new BaseEventData(EventSystem.current));
			BackpackButtonText.color = unSelectedColor;
			NotepadButtonText.color = unSelectedColor;
			LexiconButtonText.color = unSelectedColor;
			AnalyticsButtonText.color = Color.white;
			break;
		}
	}
	
	public void OnBackpackButtonClick()
	{
		ChangeMode(Modes.Backpack);
	}
	
	public void OnNotepadButtonClick()
	{
		ChangeMode(Modes.Notepad);
	}
	
	public void OnLexiconButtonClick()
	{
		ChangeMode(Modes.Lexicon);
	}
	
	public void OnAnalyticsButtonClick()
	{
		ChangeMode(Modes.Analytics);
	}
	
	void Update()
	{
		// Finishes a deferred Show once the camera reaches the modal dialog state.
		if (mDifferedShowRequest && Cameraman.Instance.State == Cameraman.States.InModal3DDialog)
			Show();
		
		if (Visible)
		{
			if (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Cancel) ||
				InputControler.Instance.GetButtonUp(InputControler.ButtonId.OnBoardComputer))
			{
				// The cancel answer is sent before hiding, and hiding resets the linked panels.
				OutcastBridge.SetBackpackAnswer(CancelReply);
				Show(false);
			}
			
			bool wasLeft = mInputTabLeft;
			// A tab counts as pressed when its button is down or its axis exceeds 0.5, and only
			// the change from not pressed to pressed switches the mode.
			mInputTabLeft = InputControler.Instance.GetButton(InputControler.ButtonId.MenuTabLeft) || InputControler.Instance.GetAxis(InputControler.AxisId.MenuTabLeft) > 0.5f;
			if ( ! wasLeft && mInputTabLeft)
			{
				Modes newMode = (Modes)((int)Mode - 1);
				// Tabbing left from Backpack (0) gives -1, which wraps to Analytics.
				if ((int)newMode < 0)
					newMode = Modes.Analytics;
				ChangeMode(newMode);
			}
			
			bool wasRight = mInputTabRight;
			mInputTabRight = InputControler.Instance.GetButton(InputControler.ButtonId.MenuTabRight) || InputControler.Instance.GetAxis(InputControler.AxisId.MenuTabRight) > 0.5f;
			if ( ! wasRight && mInputTabRight)
			{
				Modes newMode = (Modes)((int)Mode + 1);
				// Tabbing right from Analytics goes past LastMode and wraps to Backpack.
				if ((int)newMode > (int)Modes.LastMode)
					newMode = Modes.Backpack;
				ChangeMode(newMode);
			}
		}
	}
}
