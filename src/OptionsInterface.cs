/*
 * Runs the options screen: each time the object is enabled it rebuilds one row per option from
 * OptionsManager into four tab containers (main, audio, keyboard, graphics), then keeps options
 * that depend on each other in sync. Every frame, Update turns joypad input into vertical row
 * selection with a hold-to-repeat delay, tab cycling on button press, close and reset. The tab
 * handlers set mCurrentTabId, which GetItems reads to pick the list that navigation works on.
 * Disabling the object saves the options and, when the game is in play or there is no main menu,
 * applies them.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsInterface : MonoBehaviour
{
	/// <summary>
	/// LastOnPC and LastOnConsole share the values of Graphics and Audio; Update wraps
	/// right-cycling once the index passes LastOnPC.
	/// </summary>
	public enum TabIds
	{
		Main = 0,
		Audio = 1,
		Keyboard = 2,
		Graphics = 3,
		LastOnPC = 3,
		LastOnConsole = 1
	}

	
	/// <summary>
	/// Seconds a held vertical input must wait after the last selection change before it moves the
	/// selection again.
	/// </summary>
	private const float ChangeCurrentOptionTimeInterval = 0.3f;

	public static OptionsInterface Instance;

	public GameObject ItemPrefab;

	public GameObject Tabs;

	public Image ResetButtonImage;

	public Image CloseButtonImage;

	public Text ResetButtonText;

	public Text CloseButtonText;

	public Image ResetPadButtonImage;

	public Image ClosePadButtonImage;

	public RectTransform Content;

	public RectTransform AudioContent;

	public RectTransform KeyboardContent;

	public RectTransform GraphicsContent;

	public Button MainTabButton;

	public Button AudioTabButton;

	public Button KeyboardTabButton;

	public Button GraphicsTabButton;

	public Image MainTabImage;

	public Image AudioTabImage;

	public Image KeyboardTabImage;

	public Image GraphicsTabImage;

	[System.NonSerialized]
	public bool Active;

	private System.Collections.Generic.List<OptionItem> mMainItems;

	private System.Collections.Generic.List<OptionItem> mKeyboardItems;

	private System.Collections.Generic.List<OptionItem> mGraphicsItems;

	private System.Collections.Generic.List<OptionItem> mAudioItems;

	private TabIds mCurrentTabId;

	/// <summary>
	/// Vertical menu input from the previous frame, reduced to -1, 0 or 1, so Update can tell a
	/// fresh press from a held one.
	/// </summary>
	private int mInput;

	/// <summary>
	/// Index of the highlighted row in the list GetItems returns for the current tab.
	/// </summary>
	private int mSelectedOptionId;

	private float mLastSelectedOptionTime;

	/// <summary>
	/// Tab button states from the previous frame, so a tab changes only when a button goes from
	/// released to pressed.
	/// </summary>
	private bool mInputTabLeft;

	private bool mInputTabRight;

	private void Awake()
	{
		Instance = this;
		ResetPadButtonImage.enabled = false;
		ClosePadButtonImage.enabled = false;
		Content.GetComponent<VerticalLayoutGroup>().spacing = 2f;
	}

	private void OnEnable()
	{
		Active = true;
		// Clears rows left from an earlier opening before rebuilding, so reopening the screen does
		// not stack duplicate rows.
		foreach (RectTransform child in Content)
		{
			Object.Destroy(child.gameObject);
		}
		mMainItems = new System.Collections.Generic.List<OptionItem>();
		for (int i = 0; i < OptionsManager.Instance.Options.Length; i++)
		{
			// Main rows also require Changeable; the other tabs take every option of their type.
			if (OptionsManager.Instance.Options[i].Type == OptionsManager.Option.Types.Main && OptionsManager.Instance.Options[i].Changeable)
			{
				OptionItem item = Object.Instantiate(ItemPrefab).GetComponent<OptionItem>();
				item.transform.SetParent(Content, false);
				// The row is given its index into OptionsManager.Options, which Reset later uses
				// to re-read the option.
				item.Initialize(i, this);
				mMainItems.Add(item);
			}
		}
		// Runs once main rows exist, because GetItem loops over mMainItems without a null check;
		// this sets whether the dependent camera slow-down row is interactable.
		OnItemNewValue(OptionsManager.Instance.GetOption("AimAssist"));
		foreach (RectTransform child in KeyboardContent)
		{
			Object.Destroy(child.gameObject);
		}
		mKeyboardItems = new System.Collections.Generic.List<OptionItem>();
		for (int j = 0; j < OptionsManager.Instance.Options.Length; j++)
		{
			if (OptionsManager.Instance.Options[j].Type == OptionsManager.Option.Types.Keyboard)
			{
				OptionItem item = Object.Instantiate(ItemPrefab).GetComponent<OptionItem>();
				item.transform.SetParent(KeyboardContent, false);
				item.Initialize(j, this);
				mKeyboardItems.Add(item);
			}
		}
		foreach (RectTransform child in GraphicsContent)
		{
			Object.Destroy(child.gameObject);
		}
		mGraphicsItems = new System.Collections.Generic.List<OptionItem>();
		for (int k = 0; k < OptionsManager.Instance.Options.Length; k++)
		{
			if (OptionsManager.Instance.Options[k].Type == OptionsManager.Option.Types.Graphics)
			{
				OptionItem item = Object.Instantiate(ItemPrefab).GetComponent<OptionItem>();
				item.transform.SetParent(GraphicsContent, false);
				item.Initialize(k, this);
				mGraphicsItems.Add(item);
			}
		}
		// Same sync for the frame rate row, which depends on the vsync value; it runs after the
		// graphics rows are built, since GetItem searches them.
		OnItemNewValue(OptionsManager.Instance.GetOption("Vsynch"));
		foreach (RectTransform child in AudioContent)
		{
			Object.Destroy(child.gameObject);
		}
		mAudioItems = new System.Collections.Generic.List<OptionItem>();
		for (int l = 0; l < OptionsManager.Instance.Options.Length; l++)
		{
			if (OptionsManager.Instance.Options[l].Type == OptionsManager.Option.Types.Audio)
			{
				OptionItem item = Object.Instantiate(ItemPrefab).GetComponent<OptionItem>();
				item.transform.SetParent(AudioContent, false);
				item.Initialize(l, this);
				mAudioItems.Add(item);
			}
		}
		KeyboardTabButton.gameObject.SetActive(true);
		GraphicsTabButton.gameObject.SetActive(true);
		ChangeTab(TabIds.Main);
	}

	private void OnDisable()
	{
		OptionsManager.Instance.Save();
		Active = false;
		// No main menu, or a main menu in the Game state, is treated as being in play, so the
		// changes take effect right away.
		if (MainMenu.Instance == null || MainMenu.Instance.State == MainMenu.States.Game)
		{
			OptionsManager.Instance.Apply(false);
		}
	}

	private void UpdateSelectedOption()
	{
		// Highlighting is drawn only for joypad users, but the timestamp below is refreshed in
		// every case.
		if (InputControler.Instance.IsUsingJoypad)
		{
			System.Collections.Generic.List<OptionItem> items = GetItems();
			if (items != null)
			{
				for (int i = 0; i < items.Count; i++)
				{
					items[i].Select(i == mSelectedOptionId);
				}
			}
		}
		mLastSelectedOptionTime = Time.time;
	}

	/// <summary>
	/// Called once per option during setup and reset, and with the changed option otherwise; it
	/// only acts on the option names in the switch and ignores all others.
	/// </summary>
	public void OnItemNewValue(OptionsManager.Option option)
	{
		switch (option.Name)
		{
		case "AimAssist":
		{
			OptionItem item = GetItem("CombatCameraRotationAutoSlowDown");
			if (item)
			{
				// A value of zero turns the feature off, which greys out the row that depends on
				// it.
				item.Interactable = option.Value != 0;
				item.UpdateValueText();
			}
			break;
		}
		case "Resolution":
			ResolutionManager.Instance.ResolutionOptionChanged = true;
			break;
		case "Quality":
			ResolutionManager.Instance.QualityOptionChanged = true;
			break;
		case "TargetFrameRate":
			ResolutionManager.Instance.VSyncOptionChanged = true;
			break;
		case "Vsynch":
		{
			OptionItem item = GetItem("TargetFrameRate");
			if (item)
			{
				item.Interactable = option.Value != 0;
				item.UpdateValueText();
			}
			ResolutionManager.Instance.VSyncOptionChanged = true;
			break;
		}
		case "Fullscreen":
		{
			OptionItem item = GetItem("Resolution");
			if (item)
			{
				ResolutionManager.Instance.SetFullscreen(option.Value != 0, false);
				item.UpdateValueText();
			}
			break;
		}
		}
	}

	/// <summary>
	/// Searches the main rows first, then the graphics rows; audio and keyboard rows are never
	/// found, and null comes back when nothing matches.
	/// </summary>
	private OptionItem GetItem(string optionName)
	{
		foreach (OptionItem item in mMainItems)
		{
			if (item.Option.Name == optionName)
			{
				return item;
			}
		}
		if (mGraphicsItems != null)
		{
			foreach (OptionItem item in mGraphicsItems)
			{
				if (item.Option.Name == optionName)
				{
					return item;
				}
			}
		}
		return null;
	}

	private void Update()
	{
		if (!Active)
		{
			return;
		}
		int oldInput = mInput;
		// Axis values below -0.5 give -1, values from -0.5 up to just under 0.5 give 0, and values
		// of 0.5 or more give 1; for example -0.7 gives -1 and 0.3 gives 0.
		float input = InputControler.Instance.GetAxis(InputControler.AxisId.MenuY);
		if (input < -0.5)
		{
			mInput = -1;
		}
		else if (input < 0.5)
		{
			mInput = 0;
		}
		else
		{
			mInput = 1;
		}
		System.Collections.Generic.List<OptionItem> items = GetItems();
		// The keyboard tab has no list here, so vertical navigation does nothing on it.
		if (items != null)
		{
			// A new press moves the selection at once, while a held direction repeats only after
			// 0.3 s since the last change; movement stops at the list ends and does not jump over
			// a row that is not interactable.
			if (oldInput != -1 || Time.time - mLastSelectedOptionTime > ChangeCurrentOptionTimeInterval)
			{
				if (mInput == -1 && mSelectedOptionId > 0 && items[mSelectedOptionId - 1].Interactable)
				{
					mSelectedOptionId--;
					UpdateSelectedOption();
					GUIManager.Instance.PlaySelectSound();
				}
			}
			if (oldInput != 1 || Time.time - mLastSelectedOptionTime > ChangeCurrentOptionTimeInterval)
			{
				if (mInput == 1 && mSelectedOptionId < items.Count - 1 && items[mSelectedOptionId + 1].Interactable)
				{
					mSelectedOptionId++;
					UpdateSelectedOption();
					GUIManager.Instance.PlaySelectSound();
				}
			}
		}
		if (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Cancel))
		{
			Close();
		}
		if (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate2))
		{
			Reset();
		}
		bool wasLeft = mInputTabLeft;
		mInputTabLeft = (InputControler.Instance.GetButton(InputControler.ButtonId.MenuTabLeft) || InputControler.Instance.GetAxis(InputControler.AxisId.MenuTabLeft) > 0.5f);
		// Left from Main (0) gives -1, which wraps to Graphics.
		if (!wasLeft && mInputTabLeft)
		{
			TabIds tab = (TabIds)(mCurrentTabId - 1);
			if ((int)tab < 0)
			{
				tab = TabIds.Graphics;
			}
			ChangeTab(tab);
		}
		bool wasRight = mInputTabRight;
		mInputTabRight = (InputControler.Instance.GetButton(InputControler.ButtonId.MenuTabRight) || InputControler.Instance.GetAxis(InputControler.AxisId.MenuTabRight) > 0.5f);
		if (!wasRight && mInputTabRight)
		{
			TabIds tab = (TabIds)(mCurrentTabId + 1);
			// Right from Graphics (3) gives 4, which is past LastOnPC and wraps to Main.
			if (tab > TabIds.LastOnPC)
			{
				tab = TabIds.Main;
			}
			ChangeTab(tab);
		}
	}

	private System.Collections.Generic.List<OptionItem> GetItems()
	{
		switch (mCurrentTabId)
		{
		case TabIds.Main:
			return mMainItems;
		case TabIds.Audio:
			return mAudioItems;
		case TabIds.Graphics:
			return mGraphicsItems;
		default:
			return null;
		}
	}

	private void ChangeTab(TabIds tab)
	{
		switch (tab)
		{
		case TabIds.Main:
			OnMainTabClick();
			break;
		case TabIds.Audio:
			OnAudioTabClick();
			break;
		case TabIds.Keyboard:
			OnKeyboardTabClick();
			break;
		case TabIds.Graphics:
			OnGraphicTabClick();
			break;
		}
		// Every tab change starts with the first row selected.
		mSelectedOptionId = 0;
		UpdateSelectedOption();
	}

	public void Close()
	{
		// Hides the panel through its animation and clears Active right away, so Update stops
		// reading input even while the panel animates out.
		GetComponent<InOutAnimation>().MustBeVisible = false;
		Active = false;
		if (MainMenu.Instance == null || MainMenu.Instance.State == MainMenu.States.Game)
		{
			OutcastBridge.SetPieMenuAnswer((int)PieMenu.Types.Pause, System.IntPtr.Zero, (int)PieMenu.PlayMenuBoxIndexes.Options);
		}
		else
		{
			MainMenu.Instance.OnOptionInterfaceClose();
		}
		GUIManager.Instance.PlayClickSound();
	}

	public void Reset()
	{
		// After the reset is saved, each row re-reads its option by index so it shows the new
		// values; only main rows go back through OnItemNewValue.
		OptionsManager.Instance.Reset(false);
		OptionsManager.Instance.Save();
		foreach (OptionItem item in mMainItems)
		{
			item.Option = OptionsManager.Instance.Options[item.OptionId];
			OnItemNewValue(item.Option);
		}
		foreach (OptionItem item in mKeyboardItems)
		{
			item.Option = OptionsManager.Instance.Options[item.OptionId];
		}
		foreach (OptionItem item in mGraphicsItems)
		{
			item.Option = OptionsManager.Instance.Options[item.OptionId];
		}
		foreach (OptionItem item in mAudioItems)
		{
			item.Option = OptionsManager.Instance.Options[item.OptionId];
		}
		// Refreshes the option text, in case the reset changed the language setting.
		OptionsManager.Instance.ChangeTextLanguage();
		GUIManager.Instance.PlayClickSound();
	}

	/// <summary>
	/// Each tab handler shows only its own container, tints its tab light and the others dark, and
	/// sends OnLocalize to the rows it shows; DontRequireReceiver keeps rows without that method
	/// from raising an error.
	/// </summary>
	public void OnMainTabClick()
	{
		mCurrentTabId = TabIds.Main;
		Content.gameObject.SetActive(true);
		AudioContent.gameObject.SetActive(false);
		KeyboardContent.gameObject.SetActive(false);
		GraphicsContent.gameObject.SetActive(false);
		MainTabImage.color = new Color(0.7f, 1f, 1f, 0.5f);
		AudioTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		KeyboardTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		GraphicsTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		Content.gameObject.BroadcastMessage("OnLocalize", false, SendMessageOptions.DontRequireReceiver);
	}

	public void OnAudioTabClick()
	{
		mCurrentTabId = TabIds.Audio;
		Content.gameObject.SetActive(false);
		AudioContent.gameObject.SetActive(true);
		KeyboardContent.gameObject.SetActive(false);
		GraphicsContent.gameObject.SetActive(false);
		MainTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		AudioTabImage.color = new Color(0.7f, 1f, 1f, 0.5f);
		KeyboardTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		GraphicsTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		AudioContent.gameObject.BroadcastMessage("OnLocalize", false, SendMessageOptions.DontRequireReceiver);
	}

	public void OnKeyboardTabClick()
	{
		mCurrentTabId = TabIds.Keyboard;
		Content.gameObject.SetActive(false);
		AudioContent.gameObject.SetActive(false);
		KeyboardContent.gameObject.SetActive(true);
		GraphicsContent.gameObject.SetActive(false);
		MainTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		AudioTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		KeyboardTabImage.color = new Color(0.7f, 1f, 1f, 0.5f);
		GraphicsTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		KeyboardContent.gameObject.BroadcastMessage("OnLocalize", false, SendMessageOptions.DontRequireReceiver);
	}

	public void OnGraphicTabClick()
	{
		mCurrentTabId = TabIds.Graphics;
		Content.gameObject.SetActive(false);
		AudioContent.gameObject.SetActive(false);
		KeyboardContent.gameObject.SetActive(false);
		GraphicsContent.gameObject.SetActive(true);
		MainTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		AudioTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		KeyboardTabImage.color = new Color(0f, 0f, 0f, 0.5f);
		GraphicsTabImage.color = new Color(0.7f, 1f, 1f, 0.5f);
		GraphicsContent.gameObject.BroadcastMessage("OnLocalize", false, SendMessageOptions.DontRequireReceiver);
	}
}
