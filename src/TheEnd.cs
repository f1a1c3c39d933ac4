/*
 * Drives the end screen. Show activates the end text and completion panel, records the start time
 * and fills in the progression percentages; Update then fades the main group in over one second
 * and, once three seconds have passed, fades the completion group in. CompletlyFinished marks the
 * game finished, starts a fade-out, activates the credits and deactivates this object. Close
 * zeroes the timer so that Update stops animating.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System.Linq;

public class TheEnd : MonoBehaviour 
{
	private const float CompletionDelay = 3.0f;
	
	public static TheEnd Instance;
	
	void Awake()
	{
		Instance = this;
	}
	
	public static bool GameCompletlyFinished
	{
		get
		{
			// False until some instance has run Awake.
			return Instance && Instance.mCompletlyFinished;
		}
	}
	
	public Text 	TheEndText;
	
	public CanvasGroup MainCanvasGroup;
	
	public CanvasGroup CompletionCanvasGroup;
	public Text MainProgression;
	public Text SubProgression;
	
	public GameObject Credits;
	
	public void Show()
	{
		TheEndText.gameObject.SetActive(true);
		CompletionCanvasGroup.gameObject.SetActive(true);
	
		mShowTime = Time.time;
		mFadeOut = false;
		
        MainProgression.text = LocalizationManager.GetTermTranslation("MainProgression") + " " + HUD.Instance.MainProgression + " %";
        SubProgression.text = LocalizationManager.GetTermTranslation("SubProgression") + " " + HUD.Instance.SubProgression + " %";
	}
	
	public void CompletlyFinished()
	{
		mCompletlyFinished = true;
		mShowTime = Time.time;
		mFadeOut = true;
		
		Credits.SetActive(true);
		
		gameObject.SetActive(false);
	}

	public void Close()
	{	
		mShowTime = 0.0f;
		mCompletlyFinished = false;
		
		TheEndText.gameObject.SetActive(false);
		CompletionCanvasGroup.gameObject.SetActive(false);
	}
	
	void Update()
	{
		// A zero show time means nothing is showing; Close sets it back to zero.
		if (mShowTime != 0.0f)
		{
			if (mFadeOut)
			{
				MainCanvasGroup.alpha = 1.0f - Mathf.Min(1.0f, (Time.time - mShowTime));
			}
			else
			{
				MainCanvasGroup.alpha = Mathf.Min(1.0f, (Time.time - mShowTime));
			}
			
			if (Time.time - mShowTime > CompletionDelay)
			{
				// For example, 3.5 seconds after showing, the alpha is 0.5.
				CompletionCanvasGroup.alpha = Mathf.Min(1.0f, Time.time - mShowTime - CompletionDelay);
			}
		}
	}
	
	private bool 	mCompletlyFinished;
	private float 	mShowTime;
	private bool	mFadeOut;
}
