/*
 * Polls Unity's legacy Input once per frame and turns gamepad buttons, gamepad axes, keyboard keys
 * and mouse input into buffered values that the rest of the game reads through GetAxis, GetButton,
 * GetButtonDown and GetButtonUp. Update follows a fixed order. It buffers every button first, then
 * every axis, because an axis can be overridden by buttons buffered earlier in the same frame.
 * Next it sets the cursor, detects joypad use and fires F1–F10 commands. Last, it copies the
 * buffers into the InputsForPlugin struct. Double-click flags are gathered in OnGUI, read by the
 * next Update and then cleared.
 */
using System;
using System.Runtime.InteropServices;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Sequential layout fixes the memory order of the fields, so adding, removing or reordering fields
/// changes the layout that any reader of this struct sees.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct InputsForPlugin
{
	public float moveX;

	public float moveY;

	public float cameraX;

	public float cameraY;

	public float aimAxis;

	public float shootAxis;

	public float mouseX;

	public float mouseY;

	public float mouseSensitivity;

	public bool tracerGunShortcut;

	public bool cookerGunShortcut;

	public bool boomerGunShortcut;

	public bool perforatorGunShortcut;

	public bool start;

	public bool select;

	public bool leftThumb;

	public bool rightThumb;

	public bool crouch;

	public bool sprint;

	public bool isUsingJoypad;

	public bool unused2;

	public bool jump;

	public bool onboardComputer;

	public bool contextualAction;

	public bool clearHand;

	public bool weaponSelectionKeyDown;

	public bool nextWeapon;

	public bool previousWeapon;

	public bool weapon1KeyDown;

	public bool weapon2KeyDown;

	public bool weapon3KeyDown;

	public bool weapon4KeyDown;

	public bool weapon5KeyDown;

	public bool weapon6KeyDown;

	/// <summary>
	/// Refills every field from InputControler.Instance's buffers, so InputControler.Instance must
	/// already be set. InputControler.Update calls this after its own buffering for the frame.
	/// </summary>
	public void Update()
	{
		if (OutcastBridge.Instance && OutcastBridge.Instance.WorldFileOperationInProgress)
		{
			// While a world file operation runs, only the analog values are zeroed and the method
			// returns early. All button fields keep whatever they held on the previous call.
			moveX = (moveY = (cameraX = (cameraY = (aimAxis = (shootAxis = (mouseX = (mouseY = 0f)))))));
			return;
		}
		moveX = InputControler.Instance.GetAxis(InputControler.AxisId.MoveX);
		moveY = InputControler.Instance.GetAxis(InputControler.AxisId.MoveY);
		cameraX = InputControler.Instance.GetAxis(InputControler.AxisId.CameraX);
		cameraY = InputControler.Instance.GetAxis(InputControler.AxisId.CameraY);
		// With inversion on, a stick value of 0.4 becomes -0.4.
		if (OptionsManager.Instance && OptionsManager.Instance.GetBool("InvertCameraYAxist"))
		{
			cameraY = 0f - cameraY;
		}
		aimAxis = InputControler.Instance.GetAxis(InputControler.AxisId.Aim);
		shootAxis = InputControler.Instance.GetAxis(InputControler.AxisId.Shoot);
		float weaponShortCutsX = InputControler.Instance.GetAxis(InputControler.AxisId.WeaponShortCutsX);
		float weaponShortCutsY = InputControler.Instance.GetAxis(InputControler.AxisId.WeaponShortCutsY);
		// While paused, mouse deltas are forced to zero so the camera does not drift. The stick
		// axes above are still read.
		if (OutcastBridge.paused)
		{
			mouseX = 0f;
			mouseY = 0f;
		}
		else
		{
			// The raw per-frame mouse delta is divided by the frame time and scaled by 0.033. A
			// delta of 2 at deltaTime 0.033 stays 2, while the same delta at deltaTime 0.0165
			// becomes 4, so the value tracks movement per second rather than per frame.
			mouseX = Input.GetAxis("Mouse X") / Time.deltaTime * 0.033f;
			// Mouse Y is negated first. Turning the inversion option on then negates it back,
			// which is the reverse of the stick handling above.
			mouseY = (0f - Input.GetAxis("Mouse Y")) / Time.deltaTime * 0.033f;
			if (OptionsManager.Instance.GetBool("InvertCameraYAxist"))
			{
				mouseY = 0f - mouseY;
			}
		}
		// Option values 0 to 4 map to multipliers from 0.5 to 2. Any other value leaves
		// mouseSensitivity at its previous value.
		switch (OptionsManager.Instance.GetInt("MouseSensitivity"))
		{
		case 0:
			mouseSensitivity = 0.5f;
			break;
		case 1:
			mouseSensitivity = 0.75f;
			break;
		case 2:
			mouseSensitivity = 1f;
			break;
		case 3:
			mouseSensitivity = 1.5f;
			break;
		case 4:
			mouseSensitivity = 2f;
			break;
		}
		// Each shortcut needs the shortcut axis beyond ±0.5. For example, WeaponShortCutsY = -0.8
		// sets only cookerGunShortcut, and 0.3 sets none of the four.
		cookerGunShortcut = weaponShortCutsY < -0.5f;
		tracerGunShortcut = weaponShortCutsY > 0.5f;
		boomerGunShortcut = weaponShortCutsX < -0.5f;
		perforatorGunShortcut = weaponShortCutsX > 0.5f;
		leftThumb = InputControler.Instance.GetButton(InputControler.ButtonId.Benny);
		rightThumb = InputControler.Instance.GetButton(InputControler.ButtonId.Map);
		// In scope mode the left mouse button also counts as jump, on top of the Jump binding.
		jump = InputControler.Instance.GetButton(InputControler.ButtonId.Jump) || (Input.GetKey(KeyCode.Mouse0) && Cameraman.Instance && Cameraman.Instance.IsInScopeMode);
		// Never true while the screen overlay is enabled. Otherwise the OnBoardComputer button
		// counts, and so does Cancel, but only during a camera cinematic, in scope mode, or while
		// the image viewer's image is active.
		onboardComputer = !ScreenFader.screenOverlay.enabled && (InputControler.Instance.GetButton(InputControler.ButtonId.OnBoardComputer) || (InputControler.Instance.GetButton(InputControler.ButtonId.Cancel) && (Cameraman.Instance && (Cameraman.Instance.IsInCinematic || Cameraman.Instance.IsInScopeMode) || (ImageViewer.Instance && ImageViewer.Instance.ImageView.IsActive()))));
		contextualAction = InputControler.Instance.GetButton(InputControler.ButtonId.ContextualAction) || (Input.GetKey(KeyCode.Mouse1) && Cameraman.Instance && Cameraman.Instance.IsInScopeMode);
		clearHand = InputControler.Instance.GetButton(InputControler.ButtonId.ClearHand) || InputControler.Instance.DoubleClickClearHand;
		crouch = InputControler.Instance.GetButton(InputControler.ButtonId.Crouch) || InputControler.Instance.DoubleClickCrouch;
		// Sprint is dropped while any aim input is nonzero or while the HUD shows a contextual
		// action.
		sprint = InputControler.Instance.GetButton(InputControler.ButtonId.Sprint) && aimAxis == 0f && HUD.Instance.ContextualAction == OutcastBridge.ContextualActions.None;
		// Scrolling down (negative) selects the next weapon and scrolling up selects the previous
		// one. Small values within ±0.01 select neither.
		nextWeapon = Input.GetAxis("Mouse ScrollWheel") < -0.01f;
		previousWeapon = Input.GetAxis("Mouse ScrollWheel") > 0.01f;
		weapon1KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon1);
		weapon2KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon2);
		weapon3KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon3);
		weapon4KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon4);
		weapon5KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon5);
		weapon6KeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.Weapon6);
		// In demo mode, Select is reported only while LeftControl is held.
		if (!DebugSettings.Instance.DemoMode || Input.GetKey(KeyCode.LeftControl))
		{
			select = InputControler.Instance.GetButton(InputControler.ButtonId.Select);
		}
		else
		{
			select = false;
		}
		start = InputControler.Instance.GetButton(InputControler.ButtonId.Start);
		weaponSelectionKeyDown = InputControler.Instance.GetButtonDown(InputControler.ButtonId.WeaponSelection);
		isUsingJoypad = InputControler.Instance.IsUsingJoypad;
		unused2 = false;
	}
}
/// <summary>
/// Singleton MonoBehaviour; Awake assigns Instance, so other code can read input only after this
/// component has awakened.
/// </summary>
public class InputControler : MonoBehaviour
{
	/// <summary>
	/// Each value is used directly as an index into mAxis, so the order here must match the order
	/// of the entries in that array.
	/// </summary>
	public enum AxisId
	{
		MoveX = 0,
		MoveY = 1,
		CameraX = 2,
		CameraY = 3,
		WeaponShortCutsX = 4,
		WeaponShortCutsY = 5,
		Aim = 6,
		Shoot = 7,
		FlyCamForward = 8,
		FlyCamStrafe = 9,
		FlyCamStrafeUpDown = 10,
		FlyCamPitch = 11,
		FlyCamRotation = 12,
		FlyCamZoomIn = 13,
		FlyCamZoomOut = 14,
		MenuX = 15,
		MenuY = 16,
		MenuTabLeft = 17,
		MenuTabRight = 18
	}

	/// <summary>
	/// Each value indexes mButtons. None marks "no button" in Axis.NegativeButton and
	/// Axis.PositiveButton and is never looked up there.
	/// </summary>
	public enum ButtonId
	{
		Jump = 0,
		OnBoardComputer = 1,
		ContextualAction = 2,
		ClearHand = 3,
		Map = 4,
		Benny = 5,
		Crouch = 6,
		Sprint = 7,
		Start = 8,
		Select = 9,
		Validate = 10,
		Validate2 = 11,
		Cancel = 12,
		ChangeWeaponLevel = 13,
		FlyCamOnOff = 14,
		FlyCamFast = 15,
		FlyCamScreenshot = 16,
		FlyCamScreenshotHD = 17,
		FlyCamStats = 18,
		MenuTabLeft = 19,
		MenuTabRight = 20,
		MoveLeft = 21,
		MoveRight = 22,
		MoveForward = 23,
		MoveBackward = 24,
		Aim = 25,
		Shoot = 26,
		WeaponSelection = 27,
		Weapon1 = 28,
		Weapon2 = 29,
		Weapon3 = 30,
		Weapon4 = 31,
		Weapon5 = 32,
		Weapon6 = 33,
		Torvora = 34,
		None = 35
	}

	/// <summary>
	/// One logical button: an optional gamepad button number (-1 means keyboard or mouse only) plus
	/// a KeyCode. Update rewrites the three buffered flags every frame that it is not skipped by
	/// pause.
	/// </summary>
	private class Button
	{
		public int PcXboxButtonNumber = -1;

		public int Ps4ButtonNumber = -1;

		public bool PreferControler2IfPluged;

		public bool DisableInPause;

		/// <summary>
		/// True only on the frame the pad button or the key went down.
		/// </summary>
		public bool BufferedValueDown;

		public bool BufferedValueUp;

		public bool BufferedValueHold;

		public KeyCode Key;
	}

	/// <summary>
	/// One logical axis, read from an input axis named "&lt;joystick&gt;.&lt;axis number&gt;". It
	/// can add an alternative axis and can be overridden by bound buttons.
	/// </summary>
	private class Axis
	{
		public int PcXboxAxisNumber;

		public int Ps4AxisNumber;

		public bool PreferControler2IfPluged;

		public bool DisableInPause;

		/// <summary>
		/// The last value Update computed. Entries with DisableInPause keep this value unchanged
		/// while paused.
		/// </summary>
		public float BufferedValue;

		public string AxisName;

		public string AlternativeAxisName;

		/// <summary>
		/// -1 means no alternative axis. Otherwise that axis is scaled by
		/// AlternativeAxisMultiplicator, added to the main value, and the sum is clamped to [-1,
		/// 1].
		/// </summary>
		public int PcXboxAlternatibeAxisNumber = -1;

		public int Ps4AlternativeAxisNumber = -1;

		public float AxisMultiplicator = 1f;

		public float AlternativeAxisMultiplicator = 1f;

		/// <summary>
		/// When the bound button is held, the axis is forced to -1 (negative) or +1 (positive),
		/// whatever the stick reads.
		/// </summary>
		public ButtonId NegativeButton = ButtonId.None;

		public ButtonId PositiveButton = ButtonId.None;
	}

	public delegate void OnPadConnectionFunc();

	[NonSerialized]
	public static InputControler Instance;

	[NonSerialized]
	public int ControlersNumber;

	[NonSerialized]
	public bool IsUsingJoypad;

	[NonSerialized]
	public bool DoubleClickCrouch;

	[NonSerialized]
	public bool DoubleClickClearHand;

	[NonSerialized]
	public InputsForPlugin BufferForPlugin;

	[NonSerialized]
	public static OnPadConnectionFunc OnPadDisconnected;

	[NonSerialized]
	public static OnPadConnectionFunc OnPadReconnected;

	private KeyCode[] ControlersButton0 = new KeyCode[9]
	{
		KeyCode.JoystickButton0,
		KeyCode.Joystick1Button0,
		KeyCode.Joystick2Button0,
		KeyCode.Joystick3Button0,
		KeyCode.Joystick4Button0,
		KeyCode.Joystick5Button0,
		KeyCode.Joystick6Button0,
		KeyCode.Joystick7Button0,
		KeyCode.Joystick8Button0
	};

	/// <summary>
	/// Blink direction for the disconnect text: +1 fades in and -1 fades out, at one alpha unit per
	/// second of real time.
	/// </summary>
	private float blink = 1f;

	/// <summary>
	/// Real time of the previous ShowPadDisconnected frame, used to get the elapsed time for the
	/// blink.
	/// </summary>
	private float lastTime;

	[NonSerialized]
	public bool IsUsingPs4Joypad;

	/// <summary>
	/// Updated only when the mouse moves, so any change since the last movement switches
	/// IsUsingJoypad off.
	/// </summary>
	private Vector3 lastMousePosition;

	/// <summary>
	/// Indexed by the Xbox/PC button number and yields the button number used when a joystick named
	/// "Wireless Controller" is detected.
	/// </summary>
	private int[] ps4ButtonMapping = new int[10] { 1, 2, 0, 3, 4, 5, 13, 9, 10, 11 };

	/// <summary>
	/// Indexed by the Xbox/PC axis number. The result is also compared with 4 and 5 in Update for
	/// the range remap.
	/// </summary>
	private int[] ps4AxisMapping = new int[11]
	{
		-1, 1, 2, -1, 3, 6, 7, 8, -1, 4,
		5
	};

	/// <summary>
	/// Entry i serves AxisId i. Entries 8–14 carry no DisableInPause, so they keep updating while
	/// paused.
	/// </summary>
	private readonly Axis[] mAxis = new Axis[19]
	{
		new Axis
		{
			PcXboxAxisNumber = 1,
			Ps4AxisNumber = 1,
			NegativeButton = ButtonId.MoveLeft,
			PositiveButton = ButtonId.MoveRight,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 2,
			Ps4AxisNumber = 2,
			NegativeButton = ButtonId.MoveForward,
			PositiveButton = ButtonId.MoveBackward,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 4,
			Ps4AxisNumber = 4,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 5,
			Ps4AxisNumber = 5,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 6,
			Ps4AxisNumber = 6,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 7,
			Ps4AxisNumber = 7,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 9,
			Ps4AxisNumber = 8,
			PositiveButton = ButtonId.Aim,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 10,
			Ps4AxisNumber = 3,
			PositiveButton = ButtonId.Shoot,
			DisableInPause = true
		},
		new Axis
		{
			PcXboxAxisNumber = 2,
			Ps4AxisNumber = 2,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 1,
			Ps4AxisNumber = 1,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 7,
			Ps4AxisNumber = 7,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 5,
			Ps4AxisNumber = 5,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 4,
			Ps4AxisNumber = 4,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 9,
			Ps4AxisNumber = 8,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 10,
			Ps4AxisNumber = 3,
			PreferControler2IfPluged = true
		},
		new Axis
		{
			PcXboxAxisNumber = 1,
			Ps4AxisNumber = 1,
			PcXboxAlternatibeAxisNumber = 6,
			Ps4AlternativeAxisNumber = 6
		},
		new Axis
		{
			PcXboxAxisNumber = 2,
			Ps4AxisNumber = 2,
			PcXboxAlternatibeAxisNumber = 7,
			Ps4AlternativeAxisNumber = 7,
			AlternativeAxisMultiplicator = -1f
		},
		new Axis
		{
			PcXboxAxisNumber = 9,
			Ps4AxisNumber = 8
		},
		new Axis
		{
			PcXboxAxisNumber = 10,
			Ps4AxisNumber = 3
		}
	};

	/// <summary>
	/// Entry i serves ButtonId i. Entries with no PcXboxButtonNumber read only their KeyCode. The
	/// entries for MoveForward, MoveBackward, MoveLeft, MoveRight, Jump, OnBoardComputer, Map,
	/// Crouch, ClearHand and Sprint can be rebound by ApplyOptions.
	/// </summary>
	private Button[] mButtons = new Button[35]
	{
		new Button
		{
			PcXboxButtonNumber = 0,
			Ps4ButtonNumber = 0,
			Key = KeyCode.Space,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 1,
			Ps4ButtonNumber = 1,
			Key = KeyCode.F
		},
		new Button
		{
			PcXboxButtonNumber = 2,
			Ps4ButtonNumber = 2,
			Key = KeyCode.Mouse0
		},
		new Button
		{
			PcXboxButtonNumber = 3,
			Ps4ButtonNumber = 3,
			Key = KeyCode.E,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 9,
			Ps4ButtonNumber = 9,
			Key = KeyCode.Tab,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 8,
			Ps4ButtonNumber = 8
		},
		new Button
		{
			PcXboxButtonNumber = 4,
			Ps4ButtonNumber = 4,
			Key = KeyCode.C,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 5,
			Ps4ButtonNumber = 5,
			Key = KeyCode.LeftShift,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 7,
			Ps4ButtonNumber = 7,
			Key = KeyCode.Escape
		},
		new Button
		{
			PcXboxButtonNumber = 6,
			Ps4ButtonNumber = 6
		},
		new Button
		{
			PcXboxButtonNumber = 0,
			Ps4ButtonNumber = 0
		},
		new Button
		{
			PcXboxButtonNumber = 2,
			Ps4ButtonNumber = 2
		},
		new Button
		{
			PcXboxButtonNumber = 1,
			Ps4ButtonNumber = 1,
			Key = KeyCode.Escape
		},
		new Button
		{
			PcXboxButtonNumber = 3,
			Ps4ButtonNumber = 3
		},
		new Button
		{
			PcXboxButtonNumber = 6,
			Ps4ButtonNumber = 6,
			PreferControler2IfPluged = true
		},
		new Button
		{
			PcXboxButtonNumber = 5,
			Ps4ButtonNumber = 5,
			PreferControler2IfPluged = true
		},
		new Button
		{
			PcXboxButtonNumber = 0,
			Ps4ButtonNumber = 0,
			PreferControler2IfPluged = true
		},
		new Button
		{
			PcXboxButtonNumber = 2,
			Ps4ButtonNumber = 2,
			PreferControler2IfPluged = true
		},
		new Button
		{
			PcXboxButtonNumber = 7,
			Ps4ButtonNumber = 7,
			PreferControler2IfPluged = true
		},
		new Button
		{
			PcXboxButtonNumber = 4,
			Ps4ButtonNumber = 4
		},
		new Button
		{
			PcXboxButtonNumber = 5,
			Ps4ButtonNumber = 5
		},
		new Button
		{
			Key = KeyCode.A,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.D,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.W,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.S,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Mouse1,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Mouse0,
			DisableInPause = true
		},
		new Button
		{
			PcXboxButtonNumber = 6,
			Ps4ButtonNumber = -1,
			Key = KeyCode.Mouse2
		},
		new Button
		{
			Key = KeyCode.Alpha1,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Alpha2,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Alpha3,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Alpha4,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Alpha5,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.Alpha6,
			DisableInPause = true
		},
		new Button
		{
			Key = KeyCode.T,
			DisableInPause = true
		}
	};

	/// <summary>
	/// Always false, so Joystick2 is never chosen and PreferControler2IfPluged has no effect.
	/// </summary>
	public bool MultipleControlers
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// A 0.3 dead zone on either movement axis. For example, MoveX = 0.25 with MoveY = 0 reads as
	/// no intent to move.
	/// </summary>
	public bool PlayerWantToMove
	{
		get
		{
			return Mathf.Abs(GetAxis(AxisId.MoveX)) > 0.3f || Mathf.Abs(GetAxis(AxisId.MoveY)) > 0.3f;
		}
	}

	public bool PlayerWantToRotateCamera
	{
		get
		{
			return Mathf.Abs(GetAxis(AxisId.CameraX)) > 0.3f || Mathf.Abs(GetAxis(AxisId.CameraY)) > 0.3f;
		}
	}

	public bool PlayerWantToSprint
	{
		get
		{
			// Unlike InputsForPlugin.sprint, holding the left mouse button also counts here, and
			// aiming is checked through the Aim button rather than the aim axis.
			return (GetButton(ButtonId.Sprint) || Input.GetKey(KeyCode.Mouse0)) && !GetButton(ButtonId.Aim) && HUD.Instance.ContextualAction == OutcastBridge.ContextualActions.None;
		}
	}

	/// <summary>
	/// Rebinds keys as soon as the instance exists. If options are not loaded yet, the defaults in
	/// mButtons stay.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		ApplyOptions();
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Any joystick reporting the name "Wireless Controller" switches all button and axis
		// lookups to the PS4 mapping tables for this frame.
		string[] joystickNames = Input.GetJoystickNames();
		ControlersNumber = joystickNames.Length;
		IsUsingPs4Joypad = false;
		for (int i = 0; i < ControlersNumber; i++)
		{
			if (joystickNames[i] == "Wireless Controller")
			{
				IsUsingPs4Joypad = true;
				break;
			}
		}
		// Outside fly mode, every pad is read through the "any joystick" codes. In fly mode,
		// joystick 1 is read (or joystick 2, which MultipleControlers currently rules out).
		bool anyJoystick = Cameraman.Instance == null || !Cameraman.Instance.IsInFlyMode;
		foreach (Button button in mButtons)
		{
			// A skipped button keeps its previous flags while paused, including a Down flag that
			// was true on the pause frame.
			if (button.DisableInPause && OutcastBridge.paused)
			{
				continue;
			}
			// Joystick button KeyCodes are consecutive, so adding the button number to the Button0
			// code gives that button. For example, Joystick1Button0 + 3 is Joystick1Button3.
			KeyCode joystickButton0 = (anyJoystick ? KeyCode.JoystickButton0 : ((button.PreferControler2IfPluged && MultipleControlers) ? KeyCode.Joystick2Button0 : KeyCode.Joystick1Button0));
			int buttonNumber = button.PcXboxButtonNumber;
			if (buttonNumber != -1)
			{
				if (IsUsingPs4Joypad)
				{
					buttonNumber = ps4ButtonMapping[buttonNumber];
				}
				button.BufferedValueDown = Input.GetKeyDown(joystickButton0 + buttonNumber) || Input.GetKeyDown(button.Key);
				button.BufferedValueUp = Input.GetKeyUp(joystickButton0 + buttonNumber) || Input.GetKeyUp(button.Key);
				button.BufferedValueHold = Input.GetKey(joystickButton0 + buttonNumber) || Input.GetKey(button.Key);
			}
			else
			{
				button.BufferedValueDown = Input.GetKeyDown(button.Key);
				button.BufferedValueUp = Input.GetKeyUp(button.Key);
				button.BufferedValueHold = Input.GetKey(button.Key);
			}
		}
		foreach (Axis axis in mAxis)
		{
			if (axis.DisableInPause && OutcastBridge.paused)
			{
				continue;
			}
			// 0 selects the any-joystick axis set, while 1 or 2 select a specific pad. The number
			// becomes the part of the axis name before the dot.
			int joystickNumber = ((!anyJoystick) ? ((axis.PreferControler2IfPluged && MultipleControlers) ? 2 : 1) : 0);
			int axisNumber = axis.PcXboxAxisNumber;
			int alternativeAxisNumber = -1;
			if (axisNumber != -1 && IsUsingPs4Joypad)
			{
				axisNumber = ps4AxisMapping[axisNumber];
			}
			if (axis.PcXboxAlternatibeAxisNumber > -1)
			{
				alternativeAxisNumber = axis.PcXboxAlternatibeAxisNumber;
				if (alternativeAxisNumber != -1 && IsUsingPs4Joypad)
				{
					alternativeAxisNumber = ps4AxisMapping[alternativeAxisNumber];
				}
			}
			// The axis name is built from the joystick and axis numbers, e.g. joystick 0 with axis
			// 9 reads "0.9". That name must exist in the project's input settings.
			axis.BufferedValue = Input.GetAxis(joystickNumber + "." + axisNumber) * axis.AxisMultiplicator;
			// After PS4 remapping, axes 4 and 5 are moved from [-1, 1] to [0, 1]: -1 becomes 0, 0
			// becomes 0.5 and 1 becomes 1.
			if (IsUsingPs4Joypad && (axisNumber == 4 || axisNumber == 5))
			{
				axis.BufferedValue = axis.BufferedValue * 0.5f + 0.5f;
			}
			if (alternativeAxisNumber > -1)
			{
				// Example: main 0.7 plus alternative 0.6 × -1 gives 0.1. Main 0.7 plus 0.6 × 1
				// gives 1.3, which is clamped to 1.
				axis.BufferedValue = Mathf.Clamp(axis.BufferedValue + Input.GetAxis(joystickNumber + "." + alternativeAxisNumber) * axis.AlternativeAxisMultiplicator, -1f, 1f);
			}
			// This relies on the button loop above having already run this frame. When both
			// buttons are held, the positive check runs last, so A and D together give MoveX = +1.
			if (axis.NegativeButton != ButtonId.None && GetButton(axis.NegativeButton))
			{
				axis.BufferedValue = -1f;
			}
			if (axis.PositiveButton != ButtonId.None && GetButton(axis.PositiveButton))
			{
				axis.BufferedValue = 1f;
			}
		}
		// The cursor is shown and unlocked when there is no bridge, while paused, during a world
		// file operation in windowed mode, or outside the game state of the main menu unless the
		// loader skips the menu.
		bool showCursor = OutcastBridge.Instance == null || OutcastBridge.paused || (OutcastBridge.Instance.WorldFileOperationInProgress && !Screen.fullScreen) || ((MainMenu.Instance == null || MainMenu.Instance.State != MainMenu.States.Game) && !Loader.Instance.SkipMainMenu);
		Cursor.lockState = (showCursor ? CursorLockMode.None : CursorLockMode.Locked);
		Cursor.visible = showCursor;
		// A stick past 0.5 on input axes "0.1" or "0.2" marks joypad use. Otherwise only real
		// mouse movement clears it, so a still mouse leaves the flag as it was.
		if (Mathf.Abs(Input.GetAxis("0.1")) > 0.5f || Mathf.Abs(Input.GetAxis("0.2")) > 0.5f)
		{
			IsUsingJoypad = true;
		}
		else
		{
			Vector3 mousePosition = Input.mousePosition;
			if ((mousePosition - lastMousePosition).sqrMagnitude > 0f)
			{
				IsUsingJoypad = false;
				lastMousePosition = mousePosition;
			}
		}
		// The F1–F10 commands fire only while the player character is in a plain grounded state.
		// They are blocked during rolls, climbs, front interactions, jumps, landings, saves,
		// dialogs, cinematics, scope mode, fades and cut scenes.
		if (Actor.Cutter && Cameraman.Instance && OutcastBridge.Instance && !OutcastBridge.paused && Actor.Cutter.CurrentStateRoll == null && Actor.Cutter.CurrentStateClimbLedge == null && Actor.Cutter.CurrentStateFrontInteraction == null && Actor.Cutter.CurrentStateJump == null && Actor.Cutter.CurrentStateLand == null && (Actor.Cutter.CurrentStateGroundChecker == null || Actor.Cutter.CurrentStateGroundChecker.IsGrounded) && Actor.Cutter.CurrentStateSaveGame == null && !Actor.Cutter.IsInDialog && !Actor.Cutter.IsInCinematic && !Cameraman.Instance.IsInCinematic && !Cameraman.Instance.IsInScopeMode && !Cameraman.Instance.IsInDialog && !ScreenFader.fadingInProgress && OutcastBridge.Instance.CurrentCutScene == null)
		{
			if (Input.GetKeyDown(KeyCode.F1))
			{
				OutcastBridge.CallCommand("KEY_F1");
			}
			if (Input.GetKeyDown(KeyCode.F2))
			{
				OutcastBridge.CallCommand("KEY_F2");
			}
			if (Input.GetKeyDown(KeyCode.F3))
			{
				OutcastBridge.CallCommand("KEY_F3");
			}
			if (Input.GetKeyDown(KeyCode.F4))
			{
				OutcastBridge.CallCommand("KEY_F4");
			}
			if (Input.GetKeyDown(KeyCode.F5))
			{
				OutcastBridge.CallCommand("KEY_F5");
			}
			if (Input.GetKeyDown(KeyCode.F6))
			{
				OutcastBridge.CallCommand("KEY_F6");
			}
			if (Input.GetKeyDown(KeyCode.F7))
			{
				OutcastBridge.CallCommand("KEY_F7");
			}
			if (Input.GetKeyDown(KeyCode.F8))
			{
				OutcastBridge.CallCommand("KEY_F8");
			}
			if (Input.GetKeyDown(KeyCode.F9))
			{
				OutcastBridge.CallCommand("KEY_F9");
			}
			if (Input.GetKeyDown(KeyCode.F10))
			{
				OutcastBridge.CallCommand("KEY_F10");
			}
		}
		if (OutcastBridge.Instance)
		{
			// Runs after all buffering for the frame, so the struct sees this frame's values.
			BufferForPlugin.Update();
		}
		// The double-click flags live for exactly one Update: OnGUI sets them after this frame's
		// Update, and the next Update reads them and then clears them here.
		DoubleClickCrouch = DoubleClickClearHand = false;
	}

	/// <summary>
	/// Zeroes every axis and button buffer. The next Update refills them, apart from entries
	/// skipped by pause.
	/// </summary>
	private void ClearBuffer()
	{
		foreach (Axis axis in mAxis)
		{
			axis.BufferedValue = 0f;
		}
		foreach (Button button in mButtons)
		{
			button.BufferedValueDown = false;
			button.BufferedValueUp = false;
			button.BufferedValueHold = false;
		}
	}

	/// <summary>
	/// OnGUI can run several times per frame, so the flags are ORed in. A left double-click means
	/// crouch and a right double-click means clear hand, each only when its option is enabled.
	/// </summary>
	private void OnGUI()
	{
		if (OptionsManager.Instance.GetBool("DoubleClickCrouch"))
		{
			DoubleClickCrouch |= Event.current != null && Event.current.isMouse && Event.current.button == 0 && Event.current.clickCount > 1;
		}
		if (OptionsManager.Instance.GetBool("DoubleClickClearHand"))
		{
			DoubleClickClearHand |= Event.current != null && Event.current.isMouse && Event.current.button == 1 && Event.current.clickCount > 1;
		}
	}

	/// <summary>
	/// Returns the value buffered by the last Update. It does not poll Input, so every caller in a
	/// frame sees the same number.
	/// </summary>
	public float GetAxis(AxisId id)
	{
		return mAxis[(int)id].BufferedValue;
	}

	public bool GetButtonDown(ButtonId id)
	{
		return mButtons[(int)id].BufferedValueDown;
	}

	public bool GetButtonUp(ButtonId id)
	{
		return mButtons[(int)id].BufferedValueUp;
	}

	public bool GetButton(ButtonId id)
	{
		return mButtons[(int)id].BufferedValueHold;
	}

	/// <summary>
	/// Meant to be called repeatedly with the current disconnect state. It blinks the system text
	/// while the pad is disconnected and restores the GUI once the text is active and the state
	/// clears. It does nothing without OutcastBridge.Instance.
	/// </summary>
	public void ShowPadDisconnected(bool isDisconnected)
	{
		if (!OutcastBridge.Instance)
		{
			return;
		}
		GameObject systemText = GUIManager.Instance.SystemText;
		// The disconnect screen is shown only outside the main menu, world changes, loading
		// effects and returns to the main menu.
		if (isDisconnected && !MainMenu.Instance.isActiveAndEnabled && !OutcastBridge.Instance.IsChangingWorld && !Loader.Instance.LoadingEffectRoot.activeSelf && !OutcastBridge.Instance.GoingToMainMenu)
		{
			Text label = systemText.GetComponentInChildren<Text>(true);
			// The one-time setup happens only on the call where the system text is still hidden.
			// It fires OnPadDisconnected, hides the GUI, pauses the game, shows the localized text
			// and starts the blink timer.
			if (!systemText.activeSelf)
			{
				if (OnPadDisconnected != null)
				{
					OnPadDisconnected();
				}
				GUIManager.Instance.Show(false);
				GUIManager.Instance.ShowOverlay(true);
				OutcastBridge.Instance.SystemPause(true);
				GUIManager.Instance.SystemText.SetActive(true);
				label.text = LocalizationManager.GetTermTranslation("MenuContinue");
				lastTime = Time.realtimeSinceStartup;
			}
			// Real time is used so the blink keeps moving while the game is system-paused.
			// Example: alpha 0.9 with 0.2 s elapsed and blink +1 gives 1.1. Blink flips to -1 and
			// alpha is clamped to 1, so the text then fades out over one second.
			float elapsed = Time.realtimeSinceStartup - lastTime;
			lastTime = Time.realtimeSinceStartup;
			float alpha = label.color.a;
			alpha += elapsed * blink;
			if (alpha >= 1f)
			{
				blink = -1f;
			}
			else if (alpha <= 0f)
			{
				blink = 1f;
			}
			alpha = Mathf.Clamp(alpha, 0f, 1f);
			label.color = new Color(1f, 1f, 1f, alpha);
		}
		else if (systemText.activeSelf)
		{
			GUIManager.Instance.ShowOverlay(false);
			GUIManager.Instance.Show(true);
			systemText.SetActive(false);
			OutcastBridge.Instance.SystemPause(false);
			if (OnPadReconnected != null)
			{
				OnPadReconnected();
			}
		}
	}

	/// <summary>
	/// Options store key bindings as integer KeyCode values. Only these ten buttons are rebound;
	/// the other keys keep their defaults from mButtons.
	/// </summary>
	public void ApplyOptions()
	{
		if (OptionsManager.Instance && OptionsManager.Instance.Loaded)
		{
			mButtons[(int)ButtonId.MoveForward].Key = (KeyCode)OptionsManager.Instance.GetInt("MoveForward");
			mButtons[(int)ButtonId.MoveBackward].Key = (KeyCode)OptionsManager.Instance.GetInt("MoveBackward");
			mButtons[(int)ButtonId.MoveLeft].Key = (KeyCode)OptionsManager.Instance.GetInt("MoveLeft");
			mButtons[(int)ButtonId.MoveRight].Key = (KeyCode)OptionsManager.Instance.GetInt("MoveRight");
			mButtons[(int)ButtonId.Jump].Key = (KeyCode)OptionsManager.Instance.GetInt("Jump");
			mButtons[(int)ButtonId.OnBoardComputer].Key = (KeyCode)OptionsManager.Instance.GetInt("OnBoardComputer");
			mButtons[(int)ButtonId.Map].Key = (KeyCode)OptionsManager.Instance.GetInt("Map");
			mButtons[(int)ButtonId.Crouch].Key = (KeyCode)OptionsManager.Instance.GetInt("Crouch");
			mButtons[(int)ButtonId.ClearHand].Key = (KeyCode)OptionsManager.Instance.GetInt("ClearHand");
			mButtons[(int)ButtonId.Sprint].Key = (KeyCode)OptionsManager.Instance.GetInt("Sprint");
		}
	}
}
