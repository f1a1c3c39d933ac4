/*
 * Runs a radial menu of up to nine on-screen buttons, used for weapon choice, pause, game over,
 * save slots, dialogs and message boxes. Callers register a list of button descriptors under an
 * integer id, either with Initialise or through the Show* helpers. Show then places each
 * descriptor on a fixed slot of PieMenuButtons and opens the menu. Each frame, Update eases
 * Deployement toward its target, fades the canvas, turns the joypad direction into a slot, resizes
 * the panel, and serves deferred weapon-menu and load-menu requests. A clicked button comes back
 * through OnSelection, which acts according to the menu Type. Shared state is CurrentId (-1 while
 * closed), the descriptor dictionary, the static Instance and InGameOverMenu, and a pause-release
 * flag that OnAfterLoadingWorld consumes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class PieMenu : MonoBehaviour
{
    /// <summary>
    /// Slot array, which needs at least nine entries because Show and the pad code index up to 8.
    /// Slot 0 is the centre button, and Cancel, Start and WeaponSelection also click it. The pad
    /// code reads slots 1 to 8 clockwise from up: 1 up, 2 up-right, 3 right, 4 down-right, 5 down,
    /// 6 down-left, 7 left, 8 up-left.
    /// </summary>
    public PieMenuButton[] PieMenuButtons;
    public CanvasGroup CanvasGroup;
    /// <summary>
    /// Shown by Show only when TitleText holds text. A non-empty TitleText also adds 500 to the
    /// panel height in Update.
    /// </summary>
    public GameObject Title;
    public Text TitleText;
    public Sprite DefaultButtonSprite;
    /// <summary>
    /// Seven rows of five offsets. Every row starts at zero, and entries 3 and 4 are the negations
    /// of entries 1 and 2.
    /// </summary>
    public readonly Vector2[,] ButtonPositions = new Vector2[,] { { new Vector2(0.0f, 0.0f), new Vector2(300.0f, 150.0f), new Vector2(400.0f, 280.0f), new Vector2(-300.0f, -150.0f), new Vector2(-400.0f, -280.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(350.0f, 250.0f), new Vector2(450.0f, 450.0f), new Vector2(-350.0f, -250.0f), new Vector2(-450.0f, -450.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(300.0f, 150.0f), new Vector2(400.0f, 280.0f), new Vector2(-300.0f, -150.0f), new Vector2(-400.0f, -280.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(300.0f, 150.0f), new Vector2(400.0f, 280.0f), new Vector2(-300.0f, -150.0f), new Vector2(-400.0f, -280.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(350.0f, 200.0f), new Vector2(400.0f, 280.0f), new Vector2(-350.0f, -200.0f), new Vector2(-400.0f, -280.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(300.0f, 150.0f), new Vector2(400.0f, 280.0f), new Vector2(-300.0f, -150.0f), new Vector2(-400.0f, -280.0f) },
                                                                 { new Vector2(0.0f, 0.0f), new Vector2(300.0f, 150.0f), new Vector2(400.0f, 280.0f), new Vector2(-300.0f, -150.0f), new Vector2(-400.0f, -280.0f) } };
    /// <summary>
    /// Copied in order onto weapon descriptors 1, 2, 3 and so on by InitializeMenus. That list has
    /// eight entries and filling starts at index 1, so at most seven sprites fit.
    /// </summary>
    public Sprite[] WeaponSprites;

    /// <summary>
    /// 0 means fully hidden and 1 fully open. Update moves it toward mTargetDeployement.
    /// OnSelection ignores clicks until it passes 0.95, and the cancel buttons need it above 0.9.
    /// </summary>
    [HideInInspector] public float Deployement;

    /// <summary>
    /// Time.time of the last Hide that actually closed the current menu.
    /// </summary>
    [HideInInspector] public float LastHideTime;

    [HideInInspector] public Sprite SelectedImageSpriteOverride;

    [HideInInspector] public string SelectedTextOverride;

    /// <summary>
    /// Set by the LoadGame choices. Update consumes it once the current menu has fully collapsed
    /// and the save directory is no longer loading, then opens the save-slot menu.
    /// </summary>
    [HideInInspector] public bool LoadGameMenuRequest;

    public static PieMenu Instance;

    /// <summary>
    /// Static flag set by ShowGameOverMenu. The save-slot handler in OnSelection reads it to choose
    /// between a GameOver or Pause answer, and to decide whether to reopen the game-over menu when
    /// no slot is loaded.
    /// </summary>
    public static bool InGameOverMenu;

    /// <summary>
    /// Values follow the BoxIndex order of the pause descriptors built in InitializeMenus.
    /// Reordering either one changes what each button does.
    /// </summary>
    public enum PlayMenuBoxIndexes
    {
        Escape,
        LoadGame,
        Options,
        NewGame,
        QuitGame,
    }

    /// <summary>
    /// Values follow the BoxIndex order of the game-over descriptors built in InitializeMenus.
    /// </summary>
    public enum GameOverMenuBoxIndexes
    {
        Escape,
        Retry,
        LoadGame,
        NewGame,
        QuitGame,
    }

    /// <summary>
    /// These values are cast to int and passed to OutcastBridge.SetPieMenuAnswer, so the order of
    /// members is part of that exchange.
    /// </summary>
    public enum Types
    {
        Dialog,
        Weapons,
        General,
        Pause,
        SavedGames,
        GameOver,
        MessageBox,
    }

    /// <summary>
    /// One registered menu. pOwner is handed back unchanged in every SetPieMenuAnswer for this
    /// menu. HaveTitle changes which slots Show uses. OnMessageBoxAnswer is only called for
    /// MessageBox menus.
    /// </summary>
    public class Descriptor
    {
        public Types Type;
        public IntPtr pOwner;

        public bool HaveTitle;
        public List<PieMenuButton.Descriptor> ButtonDescriptors;
        public OnMessageBoxAnswerFunc OnMessageBoxAnswer;
    }

    /// <summary>
    /// Hysteresis: once a direction is held, it stays held until the axis falls below 0.2 instead
    /// of 0.3. For example, padX 0.25 keeps right selected but does not start it.
    /// </summary>
    private const float PadAxisTreshold = 0.3f;
    /// <summary>
    /// Gain for the easing step in Update. At 60 fps (dt about 0.0167) each frame covers about
    /// 16.7% of the remaining distance, so opening from 0 gives about 0.167, then 0.306, then
    /// 0.422.
    /// </summary>
    private const float DeployementFilterSpeed = 10.0f;
    /// <summary>
    /// Fixed ids for the built-in menus. -1 is reserved as CurrentId's "nothing open" value, so no
    /// menu may be registered under -1.
    /// </summary>
    public const int WeaponMenuId = -2;
    private const int PauseMenuId = -3;
    public const int GeneralMenuId = -4;
    public const int SavedGamesMenuId = -5;
    private const int GameOverMenuId = -6;
    public const int MessageBoxMenuId = -7;
    [HideInInspector]
    public int CurrentId = -1;
    private Dictionary<int, Descriptor> mDescriptors;
    private PieMenuButton mButtonSelectedByPad;
    private float mTargetDeployement;
    /// <summary>
    /// mShowWeaponRequestTime holds the realtime of a pending ShowWeaponMenu request, and 0 means
    /// nothing is pending. The force flag makes Update's deployment block run once even when
    /// Deployement already equals its target.
    /// </summary>
    private bool mForceButtonActivationRequest; float mShowWeaponRequestTime;
    /// <summary>
    /// Button states saved by ShowWeaponMenu and applied when the deferred weapon menu opens.
    /// </summary>
    private PieMenuButton.States[] mWeaponMenuButtonStates;
    /// <summary>
    /// Set by menu actions that start a load or a new game. OnAfterLoadingWorld clears it and
    /// unpauses.
    /// </summary>
    private bool mReleasePauseAfterLoadingRequest;

    public bool IsActive
    {
        get { return CurrentId != -1; }
    }

    /// <summary>
    /// The dictionary is created here, so Initialise, Show and the other menu calls only work after
    /// Awake.
    /// </summary>
    void Awake()
    {
        Instance = this;

        mDescriptors = new Dictionary<int, PieMenu.Descriptor>();

        foreach (var pieMenuButton in PieMenuButtons)
            pieMenuButton.PieMenu = this;

        Deployement = 0.0f;
        // CurrentId is still -1, so Hide passes its id check: it sets the target to 0 and stamps
        // LastHideTime.
        Hide(CurrentId);
    }

    /// <summary>
    /// Set by Update once OutcastBridge.Instance exists. OnDestroy unsubscribes only when this flag
    /// shows the handler was added.
    /// </summary>
    bool mInitializedCallbacks;
    void OnDestroy()
    {
        if (mInitializedCallbacks)
            OutcastBridge.Instance.AfterLoadingWorldEvent -= OnAfterLoadingWorld;
    }

    /// <summary>
    /// Replaces any earlier registration under the same id. HaveTitle comes from title for every
    /// type, but only a General menu writes title into TitleText. Every other type clears the
    /// shared text, even when that menu is not shown yet.
    /// </summary>
    public void Initialise(int id, PieMenu.Types type, IntPtr pOwner, List<PieMenuButton.Descriptor> buttonDescriptors, string title = "")
    {
        var descriptor = new PieMenu.Descriptor() { ButtonDescriptors = buttonDescriptors, pOwner = pOwner , Type = type, HaveTitle = !string.IsNullOrEmpty(title)};
        if (mDescriptors.ContainsKey(id))
            mDescriptors[id] = descriptor;
        else
            mDescriptors.Add(id, descriptor);

        if (type == Types.General)
            TitleText.text = title;
        else
            TitleText.text = string.Empty;
    }

    /// <summary>
    /// Title visibility is only re-evaluated in Show. Update reads the text every frame for the
    /// panel height, though.
    /// </summary>
    public void UpdateTitle(string title)
    {
        TitleText.text = title;
    }

    /// <summary>
    /// A false isVisible only calls Hide, which does nothing unless id is the open menu.
    /// buttonStates, when given, is indexed by descriptor position and needs at least as many
    /// entries as there are descriptors.
    /// </summary>
    public void Show(int id, bool isVisible, PieMenuButton.States[] buttonStates = null)
    {
        if (!mDescriptors.ContainsKey(id))
            Debug.LogError("PieMenu with ID " + id + " doesn't exist");

        if (isVisible)
        {                      
            CurrentId = id;
            mTargetDeployement = 1.0f;

            // Maps descriptor position to slot. Entry 0 stays 0, so the first descriptor always
            // sits on the centre slot. Counts outside 1 to 9 leave every entry 0, and more than
            // nine descriptors overrun this array.
            var buttonIndexes = new int[9];
            switch (mDescriptors[id].ButtonDescriptors.Count)
            {
                // The slot choice depends on count and HaveTitle. For example, 3 buttons go to
                // slots 0, 7, 3 (centre, left, right). 5 buttons without a title go to 0, 1, 7, 3,
                // 5 (the four sides); with a title they go to 0, 8, 2, 6, 4 (the diagonals), which
                // leaves the up slot free.
                case 1:
                    break;

                case 2:
                    buttonIndexes[1] = mDescriptors[id].HaveTitle ? 7 : 1;
                    break;

                case 3:
                    buttonIndexes[1] = 7;
                    buttonIndexes[2] = 3;
                    break;

                case 4:
                    buttonIndexes[1] = 7;
                    buttonIndexes[2] = 3;
                    buttonIndexes[3] = mDescriptors[id].HaveTitle ? 6 : 5;
                    break;

                case 5:
                    buttonIndexes[1] = mDescriptors[id].HaveTitle ? 8 : 1;
                    buttonIndexes[2] = mDescriptors[id].HaveTitle ? 2 : 7;
                    buttonIndexes[3] = mDescriptors[id].HaveTitle ? 6 : 3;
                    buttonIndexes[4] = mDescriptors[id].HaveTitle ? 4 : 5;
                    break;

                case 6:
                    buttonIndexes[1] = 8;
                    buttonIndexes[2] = 2;
                    buttonIndexes[3] = 7;
                    buttonIndexes[4] = 3;
                    buttonIndexes[5] = mDescriptors[id].HaveTitle ? 6 : 5;
                    break;

                case 7:
                    buttonIndexes[1] = 8;
                    buttonIndexes[2] = 2;
                    buttonIndexes[3] = 7;
                    buttonIndexes[4] = 3;
                    buttonIndexes[5] = 6;
                    buttonIndexes[6] = 4;
                    break;

                // With eight descriptors, the save-slot menu fills slots 1 to 7 and leaves slot 5
                // (down) empty. Every other menu fills 8, 2, 7, 3, 6, 4, 5 and leaves slot 1 (up)
                // empty.
                case 8:
                    if (id == SavedGamesMenuId)
                    {
                        buttonIndexes[1] = 1;
                        buttonIndexes[2] = 8;
                        buttonIndexes[3] = 2;
                        buttonIndexes[4] = 7;
                        buttonIndexes[5] = 3;
                        buttonIndexes[6] = 6;
                        buttonIndexes[7] = 4;
                    }
                    else
                    {
                        buttonIndexes[1] = 8;
                        buttonIndexes[2] = 2;
                        buttonIndexes[3] = 7;
                        buttonIndexes[4] = 3;
                        buttonIndexes[5] = 6;
                        buttonIndexes[6] = 4;
                        buttonIndexes[7] = 5;
                    }
                    break;

                case 9:
                    buttonIndexes[1] = 1;
                    buttonIndexes[2] = 8;
                    buttonIndexes[3] = 2;
                    buttonIndexes[4] = 7;
                    buttonIndexes[5] = 3;
                    buttonIndexes[6] = 6;
                    buttonIndexes[7] = 4;
                    buttonIndexes[8] = 5;
                    break;
            }

            // Clears slots that a previously shown menu may have left active.
            foreach (var pieMenuButton in PieMenuButtons)
                pieMenuButton.Active = false;

            int buttonCounter = 0;
            foreach (var buttonDescriptors in mDescriptors[id].ButtonDescriptors)
            {
                // Every shown button starts Enabled. The optional states below override that by
                // descriptor position.
                var pieMenuButton = PieMenuButtons[buttonIndexes[buttonCounter++]];
                pieMenuButton.CurrentDescriptor = buttonDescriptors;
                pieMenuButton.PieMenuDescriptor = mDescriptors[id];
                pieMenuButton.State = PieMenuButton.States.Enabled;
                pieMenuButton.Active = true;
            }

            if (buttonStates != null)
                for (int i = 0; i < mDescriptors[id].ButtonDescriptors.Count; i++)
                    PieMenuButtons[buttonIndexes[i]].State = buttonStates[i];

            // Makes Update apply each button's Active flag to its GameObject on the next frame.
            // The pad selection starts on the centre slot.
            mForceButtonActivationRequest = true;
            mButtonSelectedByPad = PieMenuButtons[0];

            Title.SetActive(!string.IsNullOrEmpty(TitleText.text));
        }
        else
        {
            Hide(id);
        }
    }

    /// <summary>
    /// Only closes the menu if it is the open one. A request to hide any other id is ignored.
    /// </summary>
    private void Hide(int id)
    {
        if (id == CurrentId)
        {
            CurrentId = -1;

            mTargetDeployement = 0.0f;

            LastHideTime = Time.time;

            // With the weapon menu and Aim held, Deployement drops to 0.01. Because that is under
            // 0.1 and the target is 0, the next Update snaps it to 0 and deactivates every button,
            // so the menu vanishes without fading out.
            if (id == WeaponMenuId && InputControler.Instance.GetAxis(InputControler.AxisId.Aim) > 0.0f)
                Deployement = 0.01f;
        }
    }

    /// <summary>
    /// Unknown ids are ignored. Hide runs before removal so an open menu closes first.
    /// </summary>
    public void Clear(int id)
    {
        if (!mDescriptors.ContainsKey(id))
            return;

        Hide(id);
        mDescriptors.Remove(id);
    }

    /// <summary>
    /// Uses realtimeSinceStartup rather than deltaTime, so the easing and input keep working while
    /// the game is paused through timeScale. On the first frame the delta spans all the time since
    /// startup.
    /// </summary>
    float mLastRealtimeSinceStartup;
    void Update()
    {
        var deltaRealtimeSinceStartup = Time.realtimeSinceStartup - mLastRealtimeSinceStartup;
        mLastRealtimeSinceStartup = Time.realtimeSinceStartup;

        // Subscribes on the first frame OutcastBridge.Instance exists, which removes any need for
        // a particular Awake order between the two objects.
        if (!mInitializedCallbacks && OutcastBridge.Instance != null)
        {
            mInitializedCallbacks = true;
            OutcastBridge.Instance.AfterLoadingWorldEvent += OnAfterLoadingWorld;
        }

		// A ShowWeaponMenu request waits 0.1 s of real time. If Aim is held by then, it answers 0
		// to the owner without opening; otherwise it opens with the saved states.
		if (mShowWeaponRequestTime != 0.0f && Time.realtimeSinceStartup - mShowWeaponRequestTime > 0.1f) 
		{
			mShowWeaponRequestTime = 0.0f;
			if (InputControler.Instance.GetAxis (InputControler.AxisId.Aim) > 0.0f)
				OutcastBridge.SetPieMenuAnswer ((int)Types.Weapons, mDescriptors [WeaponMenuId].pOwner, 0);
			else
				Show (WeaponMenuId, true, mWeaponMenuButtonStates);
		}

        if (Deployement != mTargetDeployement || mForceButtonActivationRequest)
        {
            mForceButtonActivationRequest = false;

            // Exponential easing toward the target. A long frame can give a gain above 1: for
            // example, dt 0.2 gives a gain of 2, so going from 0 toward 1 lands on 2, and the next
            // line clamps that to 1.
            Deployement = Deployement + (mTargetDeployement - Deployement) * DeployementFilterSpeed * deltaRealtimeSinceStartup;

            if (Deployement > 1.0f)
                Deployement = 1.0f;

            // A closing menu snaps to 0 below 0.1 and deactivates all slots, so the tail of the
            // easing curve is never waited out.
            if (mTargetDeployement == 0.0f && Deployement < 0.1f)
            {
                Deployement = 0.0f;

                foreach (var PieMenuButton in PieMenuButtons)
                    PieMenuButton.Active = false;
            }

            // Squaring makes the fade non-linear: Deployement 0.5 shows alpha 0.25.
            CanvasGroup.alpha = Deployement * Deployement;

            foreach (var PieMenuButton in PieMenuButtons)
                PieMenuButton.gameObject.SetActive(PieMenuButton.Active);
        }

        if (CurrentId != -1)
        {
            if (InputControler.Instance.IsUsingJoypad)
            {
                var padX = InputControler.Instance.GetAxis(InputControler.AxisId.MenuX);
                var padY = InputControler.Instance.GetAxis(InputControler.AxisId.MenuY);

                // Each flag uses a threshold 0.1 lower while it is already set, which gives the
                // hysteresis. A negative padY counts as up.
                mPadRigth = padX > PadAxisTreshold - (mPadRigth ? 0.1f : 0.0f);
                mPadLeft = padX < -(PadAxisTreshold - (mPadLeft ? 0.1f : 0.0f));
                mPadUp = padY < -(PadAxisTreshold - (mPadUp ? 0.1f : 0.0f));
                mPadDown = padY > PadAxisTreshold - (mPadDown ? 0.1f : 0.0f);

                PieMenuButton buttonSelectedByPad;
                // A straight up or down press picks slot 1 or 5 if that slot is active. Otherwise
                // it falls back to the neighbouring diagonal on the side the stick leans toward,
                // with padX at exactly 0 counting as right.
                if (mPadUp)
                {
                    if (mPadRigth)
                        buttonSelectedByPad = PieMenuButtons[2];
                    else if (mPadLeft)
                        buttonSelectedByPad = PieMenuButtons[8];
                    else
                    {
                        if (PieMenuButtons[1].gameObject.activeInHierarchy)
                            buttonSelectedByPad = PieMenuButtons[1];
                        else
                            if (padX < 0.0f)
                                buttonSelectedByPad = PieMenuButtons[8];
                            else
                                buttonSelectedByPad = PieMenuButtons[2];
                    }
                }
                else if (mPadDown)
                {
                    if (mPadRigth)
                        buttonSelectedByPad = PieMenuButtons[4];
                    else if (mPadLeft)
                        buttonSelectedByPad = PieMenuButtons[6];
                    else
                    {
                        if (PieMenuButtons[5].gameObject.activeInHierarchy)
                            buttonSelectedByPad = PieMenuButtons[5];
                        else
                            if (padX < 0.0f)
                                buttonSelectedByPad = PieMenuButtons[6];
                            else
                                buttonSelectedByPad = PieMenuButtons[4];
                    }
                }
                else if (mPadRigth)
                    buttonSelectedByPad = PieMenuButtons[3];
                else if (mPadLeft)
                    buttonSelectedByPad = PieMenuButtons[7];
                else
                    buttonSelectedByPad = PieMenuButtons[0];

                // Selection only moves onto an active slot. Pointing at an empty slot keeps the
                // previous choice.
                if (buttonSelectedByPad.gameObject.activeInHierarchy)
                    mButtonSelectedByPad = buttonSelectedByPad;

                mButtonSelectedByPad.Select();

                // Validate and Validate2 act only on release, and only when the button is
                // interactable.
                if (mButtonSelectedByPad.Button.interactable)
                    if (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate) || InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate2))
                        mButtonSelectedByPad.OnClick();
            }

            // && binds tighter than ||, so the Deployement > 0.9 gate covers only the three
            // buttons. A weapon menu closes through the centre slot whenever Aim is held, whatever
            // its deployment.
            if (Deployement > 0.9f && (InputControler.Instance.GetButtonUp(InputControler.ButtonId.Cancel) || InputControler.Instance.GetButtonUp(InputControler.ButtonId.Start) || InputControler.Instance.GetButtonUp(InputControler.ButtonId.WeaponSelection)) ||
                (mDescriptors.ContainsKey(CurrentId) && mDescriptors[CurrentId].Type == Types.Weapons && InputControler.Instance.GetAxis(InputControler.AxisId.Aim) > 0.0f))
                PieMenuButtons[0].OnClick();

            // Builds a bounding box from the corners of the active buttons, adding each corner's
            // mirror through the origin. The box is therefore centred: a button at x 300 with
            // corners ±100 gives xMin -400 and xMax 400, and with the 70 border a width of 870.
            var xMax = float.MinValue;
            var xMin = float.MaxValue;
            var yMax = float.MinValue;
            var yMin = float.MaxValue;
            var boxCount = 0;

            foreach (var pieMenuButton in PieMenuButtons)
                if (pieMenuButton.gameObject.activeInHierarchy)
                {
                    boxCount++;
                    var corners = new Vector3[4];
                    pieMenuButton.GetComponent<RectTransform>().GetLocalCorners(corners);

                    foreach (var corner in corners)
                    {
                        var cornerWorldPos = corner + pieMenuButton.transform.localPosition;

                        if (cornerWorldPos.x > xMax)
                            xMax = cornerWorldPos.x;
                        if (cornerWorldPos.x < xMin)
                            xMin = cornerWorldPos.x;
                        if (cornerWorldPos.y > yMax)
                            yMax = cornerWorldPos.y;
                        if (cornerWorldPos.y < yMin)
                            yMin = cornerWorldPos.y;

                        if (-cornerWorldPos.x > xMax)
                            xMax = -cornerWorldPos.x;
                        if (-cornerWorldPos.x < xMin)
                            xMin = -cornerWorldPos.x;
                        if (-cornerWorldPos.y > yMax)
                            yMax = -cornerWorldPos.y;
                        if (-cornerWorldPos.y < yMin)
                            yMin = -cornerWorldPos.y;
                    }
                }

            var border = 70;
            // A lone centre button gets a fixed width of 1300 instead of its measured box.
            var width = boxCount == 1 ? 1300.0f : xMax - xMin + border;
            var height = yMax - yMin + border + (string.IsNullOrEmpty(TitleText.text) ? 0 : 500);

            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        // Opens the save-slot menu only after the previous menu has fully collapsed, so the two
        // never overlap, and once the directory read has finished.
        if (Deployement == 0.0f && LoadGameMenuRequest && SaveGameManager.Instance.loadDirectoryStatus != SaveGameManager.LoadStatus.Loading)
        {
            LoadGameMenuRequest = false;
            ShowSavedGameMenu(true);
        }
    }

    /// <summary>
    /// Registers the weapon, pause and game-over menus. It must run after Awake and before
    /// ShowWeaponMenu, ShowPauseMenu or ShowGameOverMenu, which read these entries.
    /// </summary>
    public void InitializeMenus()
    {
        // Eight descriptors: a blank centre, six weapons at boxes 1 to 6, and a localized "None"
        // at box 7. Show lays eight out as 0, 8, 2, 7, 3, 6, 4, 5, so box 1 sits up-left and box 7
        // sits down.
        var weaponDescriptors = new List<PieMenuButton.Descriptor>() {new PieMenuButton.Descriptor() { Text = string.Empty, BoxIndex = 0 },
                                                                      new PieMenuButton.Descriptor() {Text="HK-P12", BoxIndex = 1, IsWeapon = true, WeaponObjectType = OutcastBridge.ObjectTypes.FirstPlayerWeapon},
                                                                      new PieMenuButton.Descriptor() {Text="UZA-SH1", BoxIndex = 2, IsWeapon = true, CanChangeWeaponLevel = true, WeaponObjectType = OutcastBridge.ObjectTypes.TracerGun },
                                                                      new PieMenuButton.Descriptor() {Text="SLNT-B", BoxIndex = 3, IsWeapon = true, WeaponObjectType = OutcastBridge.ObjectTypes.DartGun},
                                                                      new PieMenuButton.Descriptor() {Text="HAWK-MK8", BoxIndex = 4, IsWeapon = true, CanChangeWeaponLevel = true, WeaponObjectType = OutcastBridge.ObjectTypes.PerforatorGun },
                                                                      new PieMenuButton.Descriptor() {Text="LN-DUO 500", BoxIndex = 5, IsWeapon = true, CanChangeWeaponLevel = true, WeaponObjectType = OutcastBridge.ObjectTypes.BoomerGun },
                                                                      new PieMenuButton.Descriptor() {Text="FT 74-X", BoxIndex = 6, IsWeapon = true, WeaponObjectType = OutcastBridge.ObjectTypes.CookerGun },
                                                                      new PieMenuButton.Descriptor() {Text=I2.Loc.LocalizationManager.GetTermTranslation("None"), BoxIndex = 7 }};
        var weaponIndex = 1;
        foreach (var weaponSprite in WeaponSprites)
            weaponDescriptors[weaponIndex++].ImageSprite = weaponSprite;

        // The owner stays zero until ShowWeaponMenu stores the real one.
        Initialise(WeaponMenuId, PieMenu.Types.Weapons, IntPtr.Zero, weaponDescriptors);

        var playDescriptors = new List<PieMenuButton.Descriptor>() {new PieMenuButton.Descriptor() { Text = string.Empty, BoxIndex = 0 },
                                                                    new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("LoadGame"), BoxIndex = 1},
                                                                    new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("Options"), BoxIndex = 2},
                                                                    new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("NewGame"), BoxIndex = 3},
                                                                    new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("QuitGame"), BoxIndex = 4}};
        Initialise(PauseMenuId, PieMenu.Types.Pause, IntPtr.Zero, playDescriptors);

        var gameOverDescriptors = new List<PieMenuButton.Descriptor>() {new PieMenuButton.Descriptor() { Text = string.Empty, BoxIndex = 0 },
                                                                        new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("MenuRetry"), BoxIndex = 1},
                                                                        new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("LoadGame"), BoxIndex = 2},
                                                                        new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("NewGame"), BoxIndex = 3},
                                                                        new PieMenuButton.Descriptor() { Text = I2.Loc.LocalizationManager.GetTermTranslation("QuitGame"), BoxIndex = 4}};
        Initialise(GameOverMenuId, PieMenu.Types.GameOver, IntPtr.Zero, gameOverDescriptors);
    }

    /// <summary>
    /// Holding Aim answers 0 at once and opens nothing. Otherwise the owner and states are stored,
    /// and Update opens the menu 0.1 s later if Aim is still released.
    /// </summary>
    public void ShowWeaponMenu(IntPtr pOwner, PieMenuButton.States[] buttonStates)
    {
        if (InputControler.Instance.GetAxis(InputControler.AxisId.Aim) > 0.0f)
            OutcastBridge.SetPieMenuAnswer((int)Types.Weapons, pOwner, 0);
        else
        {
            mDescriptors[WeaponMenuId].pOwner = pOwner;
            mWeaponMenuButtonStates = buttonStates;
            mShowWeaponRequestTime = Time.realtimeSinceStartup;
        }
    }

    public void ShowPauseMenu()
    {
        // Clears any title left by an earlier menu, so Show hides the title bar.
        TitleText.text = string.Empty;
        Show(PauseMenuId, true);
    }

    public void ShowGameOverMenu()
    {
        TitleText.text = string.Empty;
        InGameOverMenu = true;
        Show(GameOverMenuId, true);
    }

    /// <summary>
    /// Rebuilds the save-slot menu each time. Descriptor 0 is the centre button, and slot i gets
    /// BoxIndex i + 1. The autosave slot is listed only when loading and only if it exists. Every
    /// other slot is always listed.
    /// </summary>
    public void ShowSavedGameMenu(bool loadMenu)
    {
        TitleText.text = string.Empty;

        Clear(SavedGamesMenuId);
        var descriptors = new List<PieMenuButton.Descriptor>() { new PieMenuButton.Descriptor() { BoxIndex = 0 } };

        // Nine entries, so SaveGameManager.SlotCount may be at most 8.
        var buttonStates = new PieMenuButton.States[9];
        buttonStates[0] = PieMenuButton.States.Enabled;
        for (var i = 0; i < SaveGameManager.SlotCount; i++)
        {
            // Reads as i != AutoSaveSlot || (loadMenu && Exist), because && binds tighter than ||.
            if ( i != SaveGameManager.AutoSaveSlot || loadMenu && SaveGameManager.Instance.DirectoryEntries[i].Exist)
            {
                Sprite sprite = null;
                if (SaveGameManager.Instance.DirectoryEntries[i].Screenshot)
                    sprite = Sprite.Create(SaveGameManager.Instance.DirectoryEntries[i].Screenshot, new Rect(0.0f, 0.0f, SaveGameManager.ScreenshotWidth, SaveGameManager.ScreenshotHeight), Vector2.zero, 100.0f);

                descriptors.Add(new PieMenuButton.Descriptor() { BoxIndex = i + 1, Text = i == SaveGameManager.AutoSaveSlot ? I2.Loc.LocalizationManager.GetTermTranslation("AutoSaveName") : SaveGameManager.Instance.DirectoryEntries[i].Name, ImageSprite = sprite });

                // When loading, empty slots are listed but disabled. When saving, every slot is
                // enabled.
                if (loadMenu)
                    buttonStates[i + 1] = SaveGameManager.Instance.DirectoryEntries[i].Exist ? PieMenuButton.States.Enabled : PieMenuButton.States.Disabled;
            }

            if (!loadMenu)
                buttonStates[i + 1] = PieMenuButton.States.Enabled;
        }

        Initialise(SavedGamesMenuId, PieMenu.Types.SavedGames, IntPtr.Zero, descriptors);
        Show(SavedGamesMenuId, true, buttonStates);
    }

    /// <summary>
    /// Ignored unless a registered menu is open and more than 95% deployed, which drops clicks made
    /// during the opening animation. forceExit lets the game-over and save-slot paths close out
    /// with an answer.
    /// </summary>
    public void OnSelection(int boxIndex, bool forceExit = false)
    {
        if (mDescriptors.ContainsKey(CurrentId) && Deployement > 0.95f)
        {
            var descriptor = mDescriptors[CurrentId];

            StateMoveBase.InactiveTillQuietInput = true;

            switch (descriptor.Type)
            {
                case Types.Dialog:
                    OutcastBridge.SetPieMenuAnswer((int)descriptor.Type, descriptor.pOwner, boxIndex);
                    break;

                case Types.General:
                    OutcastBridge.SetPieMenuAnswer((int)descriptor.Type, descriptor.pOwner, boxIndex);
                    break;

                case Types.Weapons:
                    OutcastBridge.SetPieMenuAnswer((int)descriptor.Type, descriptor.pOwner, boxIndex);

                    // Sends each entry's curentLevel to consecutive bridge ids starting at 72, in
                    // WeaponStatesForMenu order.
                    var bridgeWeaponId = 72;
                    foreach (var menuWeaponState in OutcastBridge.Instance.WeaponStatesForMenu)
                        OutcastBridge.SetWeaponLevel(bridgeWeaponId++, menuWeaponState.curentLevel);

                    Show(CurrentId, false);
                    break;

                case Types.Pause:
                    {
                        // The pause menu closes before any action runs. Options leaves the game
                        // paused with only the options panel showing.
                        Show(CurrentId, false);

                        switch ((PlayMenuBoxIndexes)boxIndex)
                        {
                            case PlayMenuBoxIndexes.Escape:
                                {
                                    OutcastBridge.Instance.Pause(false);
                                    OutcastBridge.SetPieMenuAnswer((int)descriptor.Type, descriptor.pOwner, boxIndex);
                                }
                                break;

                            case PlayMenuBoxIndexes.QuitGame:
                                StartCoroutine(OutcastBridge.Instance.GameQuit());
                                break;

                            // Does not open the save-slot menu here. Update opens it after this
                            // menu has collapsed and LoadDirectory is done.
                            case PlayMenuBoxIndexes.LoadGame:
                                LoadGameMenuRequest = true;
                                SaveGameManager.Instance.LoadDirectory();
                                break;

                            case PlayMenuBoxIndexes.NewGame:
                                // The pause stays on until OnAfterLoadingWorld sees this flag
                                // after the new world loads.
                                mReleasePauseAfterLoadingRequest = true;
                                OutcastBridge.SetPieMenuAnswer((int)descriptor.Type, descriptor.pOwner, boxIndex);
                                MusicManager.Instance.Clear();
                                OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameNew(OutcastBridge.WorldId.Ranzaar));
                                break;

                            case PlayMenuBoxIndexes.Options:
                                GUIManager.Instance.OptionsInOutAnimation.MustBeVisible = true;
                                break;
                        }
                    }
                    break;

                case Types.GameOver:
                    {
                        // The centre button without forceExit closes nothing and matches no case
                        // below, so it has no effect. forceExit closes the menu and answers 0.
                        if (boxIndex != 0 || forceExit)
                        {
                            Show(CurrentId, false);

                            if (forceExit)
                            {
                                InGameOverMenu = false;
                                OutcastBridge.SetPieMenuAnswer((int)Types.GameOver, descriptor.pOwner, 0);
                            }
                        }

                        switch ((GameOverMenuBoxIndexes)boxIndex)
                        {
                            case GameOverMenuBoxIndexes.QuitGame:
                                StartCoroutine(OutcastBridge.Instance.GameQuit());
                                break;

                            // InGameOverMenu stays true here, so the save-slot menu can send the
                            // player back to the game-over menu.
                            case GameOverMenuBoxIndexes.LoadGame:
                                LoadGameMenuRequest = true;
                                SaveGameManager.Instance.LoadDirectory();
                                break;

                            case GameOverMenuBoxIndexes.NewGame:
                                InGameOverMenu = false;
                                mReleasePauseAfterLoadingRequest = true;
                                MusicManager.Instance.Clear();
                                OutcastBridge.SetPieMenuAnswer((int)Types.GameOver, descriptor.pOwner, 0);
                                OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameNew(OutcastBridge.WorldId.Ranzaar));
                                break;

                            case GameOverMenuBoxIndexes.Retry:
                                InGameOverMenu = false;
                                mReleasePauseAfterLoadingRequest = true;
                                MusicManager.Instance.Clear();
                                OutcastBridge.SetPieMenuAnswer((int)Types.GameOver, descriptor.pOwner, 0);
                                // Loads the retry slot if it exists, otherwise starts a new game.
                                // The ground object disabled before loading is re-enabled in
                                // OnAfterLoadingWorld.
                                if (SaveGameManager.Instance.DirectoryEntries[SaveGameManager.Instance.RetrySlot].Exist)
                                {
                                    Actor.Cutter.TransformForGroundInterpenetrations.gameObject.SetActive(false);
                                    OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameLoad(SaveGameManager.Instance.RetrySlot));
                                }
                                else
                                    OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameNew(OutcastBridge.WorldId.Ranzaar));
                                break;
                        }
                    }
                    break;

                case Types.SavedGames:
                    {
                        // Three routes: the main menu's load screen, the player's save-game state,
                        // or an in-game load.
                        if (MainMenu.Instance != null && MainMenu.Instance.State == MainMenu.States.LoadInterface)
                        {
                            Show(CurrentId, false);
                            MainMenu.Instance.OnLoadPieMenuSelection(boxIndex);
                        }
                        else if (Actor.Cutter && Actor.Cutter.CurrentStateSaveGame != null)
                        {
                            Show(CurrentId, false);
                            Actor.Cutter.CurrentStateSaveGame.OnPieMenuSelection(boxIndex);
                        }
                        else
                        {
                            if (MainMenu.Instance != null && MainMenu.Instance.State == MainMenu.States.LoadInterface)
                                MainMenu.Instance.OnLoadPieMenuSelection(boxIndex);

                            // The centre button (box 0) gives -1 and goes to the else branch, as
                            // does an empty slot.
                            var selectedSlotIndex = boxIndex - 1;

                            if (selectedSlotIndex >= 0 && SaveGameManager.Instance.DirectoryEntries[selectedSlotIndex].Exist)
                            {
                                Show(CurrentId, false);

                                if (InGameOverMenu)
                                {
                                    InGameOverMenu = false;
                                    OutcastBridge.SetPieMenuAnswer((int)Types.GameOver, descriptor.pOwner, 0);
                                }
                                else
                                    OutcastBridge.SetPieMenuAnswer((int)Types.Pause, descriptor.pOwner, 0);

                                OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameLoad(selectedSlotIndex));
                                // Disabled for the duration of the load. OnAfterLoadingWorld turns
                                // it back on together with the pause release.
                                Actor.Cutter.TransformForGroundInterpenetrations.gameObject.SetActive(false);

                                mReleasePauseAfterLoadingRequest = true;
                            }
                            else
                            {
                                Show(CurrentId, false);

                                // Without a load, a game-over session returns to the game-over
                                // menu unless forceExit is set. A pause session unpauses and
                                // answers Pause.
                                if (InGameOverMenu)
                                {
                                    if (forceExit)
                                    {
                                        InGameOverMenu = false;
                                        OutcastBridge.SetPieMenuAnswer((int)Types.GameOver, descriptor.pOwner, 0);
                                    }
                                    else
                                        ShowGameOverMenu();
                                }
                                else
                                {
                                    OutcastBridge.Instance.Pause(false);
                                    OutcastBridge.SetPieMenuAnswer((int)Types.Pause, descriptor.pOwner, 0);
                                }
                            }
                        }
                    }
                    break;

                // The message box stays open after the callback. HideMessageBox closes it.
                case Types.MessageBox:
                    if (descriptor.OnMessageBoxAnswer != null)
                        descriptor.OnMessageBoxAnswer(boxIndex);
                    break;
            }
        }
    }

    /// <summary>
    /// Runs after every world load and clears the player's left hand each time. It unpauses only
    /// when a menu action asked for it, then re-enables the ground object disabled before loading.
    /// </summary>
    void OnAfterLoadingWorld(OutcastBridge.WorldId worldId)
    {
        OutcastBridge.ClearCutterLeftHand();

        if (mReleasePauseAfterLoadingRequest)
        {
            mReleasePauseAfterLoadingRequest = false;
            OutcastBridge.Instance.Pause(false);

            if (Actor.Cutter && Actor.Cutter.TransformForGroundInterpenetrations)
                Actor.Cutter.TransformForGroundInterpenetrations.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Kept between frames so the threshold hysteresis in Update can see last frame's direction.
    /// </summary>
    bool mPadRigth;
    bool mPadLeft;
    bool mPadUp;
    bool mPadDown;

    public delegate void OnMessageBoxAnswerFunc(int boxIndex);
    /// <summary>
    /// Three descriptors lay out as slots 0, 7, 3: a blank centre, accept on the left and cancel on
    /// the right. Registering directly instead of through Initialise keeps the title text for this
    /// non-General type. The game is system-paused before the box opens.
    /// </summary>
    public void ShowMessageBox(string title, string accept, string cancel, OnMessageBoxAnswerFunc callback)
    {
        var descriptors = new List<PieMenuButton.Descriptor>() {new PieMenuButton.Descriptor() { Text = string.Empty, BoxIndex = 0 },
                                                                new PieMenuButton.Descriptor() { Text = accept, BoxIndex = 1},
                                                                new PieMenuButton.Descriptor() { Text = cancel, BoxIndex = 2}};

        var descriptor = new PieMenu.Descriptor() {ButtonDescriptors = descriptors, pOwner = IntPtr.Zero, OnMessageBoxAnswer = callback, Type = Types.MessageBox, HaveTitle = !string.IsNullOrEmpty(title)};

        if (mDescriptors.ContainsKey(MessageBoxMenuId))
            mDescriptors[MessageBoxMenuId] = descriptor;
        else
            mDescriptors.Add(MessageBoxMenuId, descriptor);

        TitleText.text = title;

        OutcastBridge.Instance.ExitFromGUI();
        OutcastBridge.Instance.SystemPause(true);
        Show(MessageBoxMenuId, true);
    }

    /// <summary>
    /// Reverses the SystemPause set by ShowMessageBox and clears the shared title before hiding.
    /// </summary>
    public void HideMessageBox()
    {
        OutcastBridge.Instance.SystemPause(false);
        TitleText.text = string.Empty;
        Show(MessageBoxMenuId, false);
    }
}
