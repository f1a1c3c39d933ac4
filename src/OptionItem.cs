/*
 * One options-menu row: it shows an option's name and current value and lets the player change
 * that value. List options cycle through their display names, with wraparound, using the arrow
 * buttons, horizontal menu input or Validate. Keyboard options instead wait for the next key
 * press. Every change goes through OnNewValue, which refreshes the text, notifies the owning
 * interface and reapplies language or audio settings. Initialize sets Option, which all value
 * changes rely on.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OptionItem : MonoBehaviour
{
	public Text NameText;
	public Text ValueText;
	public Image Background, LeftArrow, RightArrow;
	public GameObject KeyButton;

	[NonSerialized]
	public OptionsManager.Option Option;
	[NonSerialized]
	public int OptionId;

	OptionsInterface mInterface;

	bool mSelected;
	float mTargetAlpha;
	int mInput;
	bool mWaitNeutralInput;
	bool mInteractable = true;

	public bool Interactable
	{
		get { return mInteractable; }
		set
		{
			mInteractable = value;
			Color color = mInteractable ? Color.white : new Color(0.4f, 1f, 1f, 0.5f);
			NameText.color = color;
			ValueText.color = color;
			LeftArrow.GetComponent<Button>().interactable = mInteractable;
			RightArrow.GetComponent<Button>().interactable = mInteractable;

			if (mInteractable)
				gameObject.SetActive(true);
			else
				gameObject.SetActive(false);
		}
	}

	public void Initialize(int optionId, OptionsInterface optionInterface)
	{
		OptionsManager.Option option = OptionsManager.Instance.Options[optionId];
		Option = option;
		OptionId = optionId;
		mInterface = optionInterface;
		NameText.text = option.DisplayName;
		UpdateValueText();

		if (option.Type == OptionsManager.Option.Types.Keyboard)
		{
			LeftArrow.gameObject.SetActive(false);
			RightArrow.gameObject.SetActive(false);
		}
		else
			KeyButton.SetActive(false);
	}

	void OnEnable()
	{
		// After each enable, input is ignored until the stick returns near centre, so a direction
		// still held from the previous screen does not change the value.
		mWaitNeutralInput = true;
		UpdateValueText();
	}

	public void Select(bool selected)
	{
		mSelected = selected;
		mTargetAlpha = selected ? 0.5f : 0f;
	}

	public void PreviousValue()
	{
		Option.Value--;
		// Wraps below zero to the last entry, e.g. with three names, value 0 becomes 2.
		if (Option.Value < 0)
			Option.Value = Option.ValueDisplayNames.Length - 1;
		OnNewValue();
		GUIManager.Instance.PlayClickSound();
	}

	public void NextValue()
	{
		Option.Value++;
		// Wraps past the end to the first entry, e.g. with three names, value 2 becomes 0.
		if (Option.Value == Option.ValueDisplayNames.Length)
			Option.Value = 0;
		OnNewValue();
		GUIManager.Instance.PlayClickSound();
	}

	public void NewKey()
	{
		StartCoroutine(ScanNewKey());
	}

	IEnumerator ScanNewKey()
	{
		float lastDotTime = Time.time;
		ValueText.text = ".";
		// A dot is added every 0.2 s, and each addition grows the text by two characters; after
		// six additions it reaches 13 characters and is cleared.
		while ( ! Input.anyKeyDown)
		{
			if (Time.time - lastDotTime > 0.2f)
			{
				lastDotTime = Time.time;
				ValueText.text += " .";
				if (ValueText.text.Length >= 13)
					ValueText.text = string.Empty;
			}
			yield return 0;
		}
		// The first enumerated key that is down and not excluded is stored as the key's integer
		// value. If none qualifies, Value stays unchanged but OnNewValue still runs.
		foreach (KeyCode kc in System.Enum.GetValues(typeof(KeyCode)))
		{
			string name = kc.ToString();
			// ignore numeric keys b/c they are used in OnboardComputer and cause issues when modified (eg. KeyCode.Alpha1 and KeyCode.Keypad1 grouped)
			if (kc >= KeyCode.F1 && kc <= KeyCode.F15 || kc >= KeyCode.Alpha1 && kc <= KeyCode.Alpha6 || 
				name.Contains("Joystick") || name.Contains("Mouse") || name.Contains("Windows") || kc == KeyCode.Escape ||	// keys to ignore
				! Input.GetKeyDown(kc))
				continue;
			Option.Value = (int)kc;
			break;
		}
		OnNewValue();
		GUIManager.Instance.PlayClickSound();
	}

	void OnNewValue()
	{
		if (Option.Name == "Texts")
			OptionsManager.Instance.ChangeTextLanguage();
		UpdateValueText();
		mInterface.OnItemNewValue(Option);
		if (Option.Type == OptionsManager.Option.Types.Audio)
			SoundManager.Instance.ApplyOptions();
	}
	
	public void UpdateValueText()
	{
		if (Option != null)
			ValueText.text = Option.ValueDisplayName;
	}
	
	void OnLocalize()
	{
		NameText.text = Option.DisplayName;
		UpdateValueText();
	}

	void Update()
	{
		Color c = Background.color;
		// Fades at 5 alpha per second, so reaching the selected 0.5 takes 0.1 s.
		c.a = Mathf.MoveTowards(c.a, mTargetAlpha, Time.deltaTime * 5f);
		Background.color = c;

		c.r = c.g = c.b = 1f;
		// Arrows sit at 0.5 alpha when unselected and rise to 1 with the background.
		c.a = 0.5f + c.a;
		LeftArrow.color = c;
		RightArrow.color = c;

		if (OptionsInterface.Instance.Active && mInteractable)
		{
			int oldInput = mInput;
			float input = InputControler.Instance.GetAxis(InputControler.AxisId.MenuX);
			if (mSelected)
			{
				if ( ! mWaitNeutralInput || Mathf.Abs(input) < 0.1f)
				{
					mWaitNeutralInput = false;
					if (input < -0.5)
						mInput = -1;
					else if (input < 0.5)
						mInput = 0;
					else
						mInput = 1;

					// Only the change into -1 or 1 triggers, so a held stick steps the value once
					// per push.
					if (oldInput != -1 && mInput == -1)
						PreviousValue();
					
					if ((oldInput != 1 && mInput == 1) || InputControler.Instance.GetButtonUp(InputControler.ButtonId.Validate))
						NextValue();
				}
			}
		}
	}
}
