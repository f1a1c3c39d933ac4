/*
 * Save-game animator state run as a timed sequence. Entry prepares a save name and screenshot for
 * the pie menu and starts loading the save directory. OnUpdate then lights the held prop after 0.5
 * s. Once 1 s has passed and the directory is no longer loading, it pauses the plugin and shows
 * the save menu. The menu's selection callback ends the action, unpauses the plugin and may start
 * a save coroutine, and exit clears the menu overrides.
 */
using UnityEngine;

public class StateSaveGame : StateBase
{
	private enum States
	{
		EntryBlending,
		WaitingMenu,
		WaitingLoadDirectory,
		Menu,
	}

	private States mState = States.EntryBlending;

	private float mEnteringTime;

	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStateSaveGame = this;

		mActor.PlaySound(SoundManager.Instance.Gaamsav, 0.5f, false);

		mAnimator.SetBool(StateMoveOnGround.CarryObjectInLeftHandParamId, false);

		mEnteringTime = Time.time;
		mState = States.EntryBlending;

		// Before load directory is launched to be sure the new file will be displayed.
		SaveGameManager.Instance.CreateSaveNameAndScreenshot();
		PieMenu.Instance.SelectedTextOverride = SaveGameManager.Instance.SaveName;
		Sprite sp = Sprite.Create(SaveGameManager.Instance.SaveScreenshot, new Rect(0.0f, 0.0f, 320f, 180f), Vector2.zero, 100);
		PieMenu.Instance.SelectedImageSpriteOverride = sp;

		SaveGameManager.Instance.LoadDirectory();
	}

	public override void OnExit()
	{
		base.OnExit();
		mActor.CurrentStateSaveGame = null;
		PieMenu.Instance.SelectedImageSpriteOverride = null;
		PieMenu.Instance.SelectedTextOverride = null;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		switch (mState)
		{
		case States.EntryBlending:
			if (Time.time - mEnteringTime > 0.5f)
			{
				((SaveGameProp)mActor.LeftHandProp).LightEffect.enabled = true;
				mState = States.WaitingMenu;
			}
				break;

		case States.WaitingMenu:
			if (Time.time - mEnteringTime > 1.0f 
			    && SaveGameManager.Instance.loadDirectoryStatus != SaveGameManager.LoadStatus.Loading)
			{
				OutcastBridge.PausePlugin(1);
				PieMenu.Instance.ShowSavedGameMenu(false);
				mState = States.Menu;
			}
				break;
		}
	}

	public void OnPieMenuSelection(int selection)
	{
		((SaveGameProp)mActor.LeftHandProp).LightEffect.enabled = false;

		GameObject.Instantiate(EffectManager.Instance.PropDesintegrationEffectPrefab, mActor.LeftHandProp.transform.position, Quaternion.identity);

		mAnimator.SetTrigger("Move");

		OutcastBridge.PausePlugin(0);
		mActor.EndCurrentPluginAction(false);

		// Selection 0 saves nothing, and selection n writes slot n-1, so selection 1 saves slot 0.
		// Nothing is saved while a death ghost is active.
		if (selection > 0 && !DeathGhost.IsActive)
		{
			OutcastBridge.Instance.StartCoroutine(OutcastBridge.Instance.GameSave(selection - 1));
		}
	}
}
