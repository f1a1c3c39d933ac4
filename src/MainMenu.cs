/*
 * Runs the title menu. Start launches ShowMainMenu, which fades the screen in, selects Continue or
 * New Game, and then polls every frame until a button handler sets CommandForGameManager to
 * something other than None. It then fades out, hides the GUI and deactivates itself. Most
 * handlers do nothing once a command is set. Load and Options hide the menu and switch State, so
 * other panels own input, and their close callbacks restore MainInterface and reselect the button
 * that opened them. Update fades the cutter and logo images, moves a joypad cursor to the selected
 * button, and turns a Validate release into a click.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	public enum States
	{
		MainInterface,
		Game,
		LoadInterface,
		OptionInterface,
		EngagementScreen
	}

	public enum Command
	{
		None,
		NewGame,
		LoadGame
	}

	private const float ChangeCurrentItemInterval = 0.3f;

	/// <summary>
	/// Set in Awake to the most recently awoken menu.
	/// </summary>
	public static MainMenu Instance;

	public Button ContinueButton;

	public Button NewGameButton;

	public Button LoadButton;

	public Button OptionButton;

	public Button QuitButton;

	public Image CutterImage;

	public Button SwitchPlayersButton;

	public Image LogoImage;

	public InOutAnimation MenuInOutAnimation;

	public RectTransform PadButtonTransform;

	public RawImage GamerPic;

	public Text GamerName;

	/// <summary>
	/// Update shows the pad cursor and forwards Validate only while this is MainInterface, so
	/// LoadInterface and OptionInterface leave input to the other panels.
	/// </summary>
	[NonSerialized]
	public States State;

	/// <summary>
	/// None means the menu is still waiting, and any other value ends the polling loop in
	/// ShowMainMenu.
	/// </summary>
	[NonSerialized]
	public Command CommandForGameManager;

	/// <summary>
	/// Save slot to load, read together with Command.LoadGame: the autosave slot for Continue, or
	/// the pie menu box index minus one.
	/// </summary>
	[NonSerialized]
	public int GameSlotForGameManager;

	[NonSerialized]
	public Text EngagementText;

	private float mBlinkSens = 1f;

	/// <summary>
	/// Shared fade target for the cutter and logo images. Update moves their alpha toward it at 5
	/// per second, so a full fade from 0 to 1 takes 0.2 s.
	/// </summary>
	private float mCutterAndLogoTargetAlpha;

	/// <summary>
	/// SmoothDamp velocity for the pad cursor. It must persist between frames for the damping to
	/// stay continuous.
	/// </summary>
	private float mPadButtonYFilteringSpeed;

	private int mInput;

	private float mLastSelectedItemTime;

	private static bool wasEngaged;

	private void Awake()
	{
		Instance = this;
		EngagementText = GUIManager.Instance.EngagementText.GetComponent<Text>();
	}

	private void OnEnable()
	{
		// Subscribed only while enabled and removed in OnDisable, so the Continue and Load buttons
		// are refreshed whenever the save user changes.
		SaveGameManager.OnUserChangedEvent += OnUserChanged;
	}

	private void OnDisable()
	{
		SaveGameManager.OnUserChangedEvent -= OnUserChanged;
	}

	private IEnumerator Start()
	{
		State = States.MainInterface;
		CommandForGameManager = Command.None;
		yield return ShowMainMenu();
	}

	public IEnumerator ShowMainMenu()
	{
		if (MusicManager.Instance)
		{
			MusicManager.Instance.PlayTrack(MusicManager.TRACK.NEIGE);
		}
		State = States.MainInterface;
		CommandForGameManager = Command.None;
		base.gameObject.SetActive(true);
		// Both images start fully transparent with a target of 0, so nothing shows until the
		// target is raised just before the fade-in.
		CutterImage.color = (LogoImage.color = new Color(1f, 1f, 1f, 0f));
		mCutterAndLogoTargetAlpha = 0f;
		// Continue is offered only when the autosave slot holds a save, and Load only when any
		// saved game exists.
		ContinueButton.gameObject.SetActive(SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot].Exist);
		LoadButton.interactable = SaveGameManager.Instance.SavedGameExists;
		EventSystem.current.SetSelectedGameObject(null);
		MenuInOutAnimation.MustBeVisible = true;
		mCutterAndLogoTargetAlpha = 1f;
		yield return ScreenFader.Instance.FadeIn(0.5f);
		Loader.Instance.LoadingEffectRoot.SetActive(false);
		// With an autosave, Continue gets initial focus; otherwise New Game does.
		EventSystem.current.SetSelectedGameObject((!SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot].Exist) ? NewGameButton.gameObject : ContinueButton.gameObject);
		while (CommandForGameManager == Command.None)
		{
			yield return null;
		}
		// Exit sequence: hide the menu, fade to black, hide the GUI, fade back in, then deactivate
		// this object as the final step.
		mCutterAndLogoTargetAlpha = 0f;
		MenuInOutAnimation.MustBeVisible = false;
		Loader.Instance.LoadingEffectRoot.SetActive(true);
		yield return ScreenFader.Instance.FadeOut(0.5f);
		GUIManager.Instance.Show(false);
		yield return ScreenFader.Instance.FadeIn(0.5f);
		base.gameObject.SetActive(false);
	}

	private void OnUserChanged(int newUserId)
	{
		ContinueButton.gameObject.SetActive(SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot].Exist);
		LoadButton.interactable = SaveGameManager.Instance.SavedGameExists;
	}

	private void Update()
	{
		// The logo reuses the cutter's alpha, so the two images stay in step. For example, with
		// deltaTime 0.02 the alpha rises from 0 to 0.1 in one frame.
		float a = Mathf.MoveTowards(CutterImage.color.a, mCutterAndLogoTargetAlpha, Time.deltaTime * 5f);
		CutterImage.color = new Color(1f, 1f, 1f, a);
		LogoImage.color = new Color(1f, 1f, 1f, a);
		CutterImage.gameObject.SetActive(CutterImage.color.a > 0f);
		LogoImage.gameObject.SetActive(LogoImage.color.a > 0f);
		if (State != States.MainInterface || !InputControler.Instance.IsUsingJoypad)
		{
			PadButtonTransform.gameObject.SetActive(false);
			return;
		}
		if (EventSystem.current.currentSelectedGameObject == null || State != States.MainInterface)
		{
			PadButtonTransform.gameObject.SetActive(false);
		}
		else if (MenuInOutAnimation.gameObject.activeInHierarchy && MenuInOutAnimation.transform.localScale.x >= 0.9f)
		{
			PadButtonTransform.gameObject.SetActive(true);
			Vector3 position = PadButtonTransform.position;
			// Only y follows the selected button, smoothed over about 0.05 s; x and z keep the
			// cursor's own values.
			position.y = Mathf.SmoothDamp(position.y, EventSystem.current.currentSelectedGameObject.transform.position.y, ref mPadButtonYFilteringSpeed, 0.05f);
			PadButtonTransform.position = position;
		}
		// Fires on release rather than press, and only for an interactable button.
		if (EventSystem.current.currentSelectedGameObject != null && InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate))
		{
			Button selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
			if (selectedButton.IsInteractable())
			{
				selectedButton.onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Waits a frame, clears the selection, waits again and selects the button. This restores focus
	/// after a panel closes and the menu is made visible again.
	/// </summary>
	private IEnumerator Select(Button button)
	{
		yield return null;
		EventSystem.current.SetSelectedGameObject(null);
		yield return null;
		EventSystem.current.SetSelectedGameObject(button.gameObject);
	}

	public void OnContinueButtonClick()
	{
		// Continue always loads the autosave slot.
		if (CommandForGameManager == Command.None)
		{
			State = States.Game;
			CommandForGameManager = Command.LoadGame;
			GameSlotForGameManager = SaveGameManager.AutoSaveSlot;
		}
	}

	public void OnNewGameButtonClick()
	{
		if (CommandForGameManager == Command.None)
		{
			State = States.Game;
			CommandForGameManager = Command.NewGame;
		}
	}

	/// <summary>
	/// Hands control to the pie menu through LoadGameMenuRequest. CommandForGameManager stays None,
	/// so ShowMainMenu keeps waiting until OnLoadPieMenuSelection reports back.
	/// </summary>
	public void OnLoadButtonClick()
	{
		if (CommandForGameManager == Command.None)
		{
			MenuInOutAnimation.MustBeVisible = false;
			mCutterAndLogoTargetAlpha = 0f;
			State = States.LoadInterface;
			PieMenu.Instance.LoadGameMenuRequest = true;
		}
	}

	/// <summary>
	/// Box 0 returns to the main interface with Load reselected. Any other box loads slot boxIndex
	/// - 1, so box 3 loads slot 2. This handler does not check CommandForGameManager.
	/// </summary>
	public void OnLoadPieMenuSelection(int boxIndex)
	{
		if (boxIndex == 0)
		{
			State = States.MainInterface;
			StartCoroutine(Select(LoadButton));
			MenuInOutAnimation.MustBeVisible = true;
			mCutterAndLogoTargetAlpha = 1f;
		}
		else
		{
			State = States.Game;
			CommandForGameManager = Command.LoadGame;
			GameSlotForGameManager = boxIndex - 1;
		}
	}

	public void OnOptionsButtonClick()
	{
		// Also refuses while the options panel is already active, so a repeated click cannot
		// reopen it.
		if (CommandForGameManager == Command.None && !GUIManager.Instance.OptionsInOutAnimation.gameObject.activeInHierarchy)
		{
			MenuInOutAnimation.MustBeVisible = false;
			mCutterAndLogoTargetAlpha = 0f;
			State = States.OptionInterface;
			GUIManager.Instance.OptionsInOutAnimation.MustBeVisible = true;
		}
	}

	public void OnOptionInterfaceClose()
	{
		// The chosen resolution and quality are applied before the menu returns.
		ResolutionManager.Instance.SetResolutionAndQualityFromOptions();
		State = States.MainInterface;
		StartCoroutine(Select(OptionButton));
		MenuInOutAnimation.MustBeVisible = true;
		mCutterAndLogoTargetAlpha = 1f;
	}

	public void OnExtrasButtonClick()
	{
	}

	public void OnSwitchPlayers()
	{
	}

	public void OnExitButtonClick()
	{
		if (CommandForGameManager == Command.None)
		{
			Application.Quit();
		}
	}
}
