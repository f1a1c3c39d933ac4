/*
 * Holds a fixed table of named integer options, each an index into a list of value terms or a
 * KeyCode. It loads saved values over the defaults, saves them back, and pushes them to the input,
 * sound, voice, localisation and display code. Awake runs the table, Load, UpdateOptionDefinitions
 * and then Apply, so file values are clamped before anything reads them. UpdateOptionDefinitions
 * reruns on every text-language change so that display names follow it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using I2.Loc;
using UnityEngine;

// The player's options, kept as "Name=Value" lines in <persistentDataPath>/Options.txt.
public class OptionsManager : MonoBehaviour
{
	public enum Langages
	{
		English,
		French,
		German
	}

	public class Option
	{
		public enum Types
		{
			Main,
			Keyboard,
			Graphics,
			Audio
		}

		public string Name;
		public string DisplayName;
		public Types Type;
		public bool Changeable = true;
		public int Value;
		public int DefaultValue;
		public string[] ValueDisplayNames;
		public string[] ValueTerms;

		public Option(string name, Types type, int defaultValue, params string[] valueTerms)
		{
			Name = name;
			Type = type;
			DefaultValue = Value = defaultValue;
			ValueTerms = valueTerms;
		}

		public string ValueDisplayName
		{
			get
			{
				// Keyboard options show the KeyCode name of Value and list options show the
				// localised entry at Value; anything else, or an index outside the list, shows the
				// bare number.
				if (Type == Types.Keyboard)
					return ((KeyCode)Value).ToString();
				if (ValueDisplayNames != null && Value >= 0 && Value < ValueDisplayNames.Length)
					return ValueDisplayNames[Value];
				return Value.ToString();
			}
		}
	}

	public const string FileName = "Options.txt";

	public static OptionsManager Instance;

	[NonSerialized]
	public Option[] Options;

	[NonSerialized]
	public bool Loaded;

	private static readonly string[] mOnOff = { "Off", "On" };
	private static readonly string[] mLanguages = { "English", "Français", "Deutsch" };
	private static readonly string[] mVolumes = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10" };

	public static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, FileName); }
	}

	private void Awake()
	{
		Instance = this;
		// Name is the key both in the file and in GetOption, so renaming an entry drops its saved
		// value; the order here only sets the order of the lines Save writes.
		Options = new Option[]
		{
			new Option("Texts", Option.Types.Main, 0, mLanguages),
			new Option("Voices", Option.Types.Main, 0, mLanguages),
			new Option("Subtitles", Option.Types.Main, 1, mOnOff),
			new Option("InvertCameraYAxist", Option.Types.Main, 0, mOnOff),
			new Option("MouseSensitivity", Option.Types.Main, 2, "0.5", "0.75", "1", "1.5", "2"),
			new Option("AimAssist", Option.Types.Main, 1, mOnOff),
			new Option("CombatCameraRotationAutoSlowDown", Option.Types.Main, 1, mOnOff),
			new Option("CrosshairPosition", Option.Types.Main, 0, "Center", "High"),
			new Option("SoldierHUD", Option.Types.Main, 1, mOnOff),
			new Option("DoubleClickCrouch", Option.Types.Main, 0, mOnOff),
			new Option("DoubleClickClearHand", Option.Types.Main, 0, mOnOff),
			new Option("Fullscreen", Option.Types.Graphics, 1, mOnOff),
			// Resolution and Quality list what the machine offers (UpdateOptionDefinitions); the default is the last.
			new Option("Resolution", Option.Types.Graphics, int.MaxValue),
			new Option("Quality", Option.Types.Graphics, int.MaxValue),
			new Option("Vsynch", Option.Types.Graphics, 1, mOnOff),
			new Option("TargetFrameRate", Option.Types.Graphics, 0, "Auto", "Half", "Full"),
			new Option("VibrantColors", Option.Types.Graphics, 0, "Off", "Medium", "High"),
			new Option("MasterVolume", Option.Types.Audio, 10, mVolumes),
			new Option("MusicVolume", Option.Types.Audio, 10, mVolumes),
			new Option("SoundsVolume", Option.Types.Audio, 10, mVolumes),
			new Option("AmbianceVolume", Option.Types.Audio, 10, mVolumes),
			new Option("VoicesVolume", Option.Types.Audio, 10, mVolumes),
			new Option("MoveForward", Option.Types.Keyboard, (int)KeyCode.W),
			new Option("MoveBackward", Option.Types.Keyboard, (int)KeyCode.S),
			new Option("MoveLeft", Option.Types.Keyboard, (int)KeyCode.A),
			new Option("MoveRight", Option.Types.Keyboard, (int)KeyCode.D),
			new Option("Jump", Option.Types.Keyboard, (int)KeyCode.Space),
			new Option("OnBoardComputer", Option.Types.Keyboard, (int)KeyCode.F),
			new Option("Map", Option.Types.Keyboard, (int)KeyCode.Tab),
			new Option("Crouch", Option.Types.Keyboard, (int)KeyCode.C),
			new Option("ClearHand", Option.Types.Keyboard, (int)KeyCode.E),
			new Option("Sprint", Option.Types.Keyboard, (int)KeyCode.LeftShift)
		};
		// Load does not range-check values; UpdateOptionDefinitions clamps them once the value
		// lists exist, and Apply runs last on the settled values.
		Load();
		UpdateOptionDefinitions();
		Loaded = true;
		Apply(true);
	}

	private void Load()
	{
		if (!File.Exists(FilePath))
			return;
		foreach (string line in File.ReadAllLines(FilePath))
		{
			// The line splits at its first '=' and both sides are trimmed, so " MasterVolume = 7 "
			// sets 7; lines without '=' or with a non-integer value are skipped, unknown names are
			// ignored, and a repeated name keeps its last value.
			int separator = line.IndexOf('=');
			int value;
			if (separator < 0 || !int.TryParse(line.Substring(separator + 1).Trim(), out value))
				continue;
			Option option = GetOption(line.Substring(0, separator).Trim());
			if (option != null)
				option.Value = value;
		}
	}

	public void Save()
	{
		List<string> lines = new List<string>();
		foreach (Option option in Options)
			lines.Add(option.Name + "=" + option.Value);
		try
		{
			// Errors are logged and swallowed, so a failed save leaves the game running with the
			// values still in memory.
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, lines);
		}
		catch (Exception e)
		{
			Debug.LogError("Couldn't save the options: " + e.Message);
		}
	}

	// Pushes the options to whoever reads them. At start ResolutionManager applies the display options itself once they are loaded.
	public void Apply(bool startup)
	{
		ChangeTextLanguage();
		if (InputControler.Instance)
			InputControler.Instance.ApplyOptions();
		if (SoundManager.Instance)
			SoundManager.Instance.ApplyOptions();
		if (OutcastBridge.Instance)
			OutcastBridge.Instance.ApplyVoiceLanguage();
		if (ResolutionManager.Instance)
		{
			if (!startup && ResolutionManager.Instance.Initialized)
				ResolutionManager.Instance.SetResolutionAndQualityFromOptions();
		}
		else
		{
			Screen.fullScreen = GetBool("Fullscreen");
			QualitySettings.SetQualityLevel(GetInt("Quality"), true);
			// Vsynch off gives 0; with it on, TargetFrameRate "Half" (value 1) waits two vertical
			// blanks and any other value waits one.
			QualitySettings.vSyncCount = GetBool("Vsynch") ? (GetInt("TargetFrameRate") == 1 ? 2 : 1) : 0;
		}
	}

	public void Reset(bool apply)
	{
		foreach (Option option in Options)
			option.Value = option.DefaultValue;
		// Needed because Resolution and Quality default to int.MaxValue: rerunning the definitions
		// clamps them to their last entry.
		UpdateOptionDefinitions();
		if (apply)
			Apply(false);
	}

	public Option GetOption(string key)
	{
		foreach (Option option in Options)
		{
			// The first match wins; a name not in the table gives null, which GetInt turns into 0
			// and GetBool into false.
			if (option.Name == key)
				return option;
		}
		return null;
	}

	public int GetInt(string key)
	{
		Option option = GetOption(key);
		return option != null ? option.Value : 0;
	}

	public bool GetBool(string key)
	{
		return GetInt(key) != 0;
	}

	public void ChangeTextLanguage()
	{
		// Texts values 0, 1 and 2 give the language names English, French and German through the
		// Langages enum.
		LocalizationManager.CurrentLanguage = ((Langages)GetInt("Texts")).ToString();
		// Rerun so every option's display name follows the new language; the broadcast lets the
		// options screen refresh, and raises no error if nothing there handles OnLocalize.
		UpdateOptionDefinitions();
		if (OptionsInterface.Instance)
			OptionsInterface.Instance.gameObject.BroadcastMessage("OnLocalize", false, SendMessageOptions.DontRequireReceiver);
	}

	// Localised names, and the value lists that depend on the machine: resolutions (windowed or fullscreen) and quality levels.
	public void UpdateOptionDefinitions()
	{
		foreach (Option option in Options)
		{
			option.DisplayName = Localize(option.Name);
			if (option.Name == "Resolution")
				option.ValueTerms = ResolutionNames();
			else if (option.Name == "Quality")
				option.ValueTerms = QualitySettings.names;
			// While ResolutionManager is not ready, ResolutionNames gives null, so Resolution
			// keeps its previous display names and value.
			if (option.ValueTerms == null)
				continue;
			option.ValueDisplayNames = Array.ConvertAll(option.ValueTerms, Localize);
			// Out-of-range values go to the last entry: a saved MasterVolume of 12, with 11
			// entries, becomes 10, and Resolution's int.MaxValue becomes the last index. Keyboard
			// options have an empty list and are left alone.
			if (option.ValueDisplayNames.Length > 0 && (option.Value < 0 || option.Value >= option.ValueDisplayNames.Length))
				option.Value = option.ValueDisplayNames.Length - 1;
		}
	}

	private string[] ResolutionNames()
	{
		ResolutionManager manager = ResolutionManager.Instance;
		if (!manager || !manager.Initialized)
			return null;
		// The list follows the current Fullscreen value, so after Fullscreen changes this must
		// rerun to switch lists and reclamp Resolution.
		List<Vector2> resolutions = GetBool("Fullscreen") ? manager.FullscreenResolutions : manager.WindowedResolutions;
		return resolutions.ConvertAll(r => (int)r.x + " x " + (int)r.y).ToArray();
	}

	private static string Localize(string term)
	{
		return LocalizationManager.GetTermTranslation(term) ?? term;
	}
}
