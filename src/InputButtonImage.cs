/*
 * Picks the action button sprite for the current platform at startup, then switches between the
 * gamepad and PC sprites whenever the input controller reports a change in joypad use.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputButtonImage : MonoBehaviour {
	public Sprite ActionButtonSpritePS4;
	public Sprite ActionButtonSpriteXBoxOne;
	public Sprite ActionButtonSpritePC;
	/// <summary>
	/// Holds the last applied mode, so the sprite is replaced only on a transition and not every
	/// frame.
	/// </summary>
	bool wasUsingJoypad = false;

	void Awake()
	{
		var image = GetComponent<Image>();
		switch (Application.platform)
		{
			case RuntimePlatform.PS4:
				image.sprite = ActionButtonSpritePS4;
				break;
			case RuntimePlatform.XboxOne:
				image.sprite = ActionButtonSpriteXBoxOne;
				break;

			default:
				image.sprite = ActionButtonSpritePC;
				break;
		}
	}

	void Update () {
		if(InputControler.Instance)
		{
			if(InputControler.Instance.IsUsingJoypad && !wasUsingJoypad)
			{
				var image = GetComponent<Image>();
				if(InputControler.Instance.IsUsingPs4Joypad)
				{
					image.sprite = ActionButtonSpritePS4;
				}
				else
				{
					// Any joypad that is not a PS4 one gets the Xbox One sprite.
					image.sprite = ActionButtonSpriteXBoxOne;
				}
				wasUsingJoypad = true;
			}
			else if(!InputControler.Instance.IsUsingJoypad && wasUsingJoypad)
			{
				var image = GetComponent<Image>();
				image.sprite = ActionButtonSpritePC;
				wasUsingJoypad = false;
			}
		}
	}
}
