/*
 * Animator state for reloading that registers itself on the actor and turns aiming IK off for the
 * reload, turning it back on at the action event and on exit.
 */
using UnityEngine;

public class StateReloadGun : StateBase
{
	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStateReloadGun = this;
		mActor.EnableAimingIK = false;
	}

	public void OnActionAnimEvent()
	{
		mActor.SetCurrentActionStepOnPluginSide(true, 2);
		mActor.EnableAimingIK = true;
	}

	public override void OnExit()
	{
		base.OnExit();

		mActor.SetCurrentActionStepOnPluginSide(true, 3);
		mActor.CurrentStateReloadGun = null;
		mActor.ForceAimingFrameDecounter = 2;
		mActor.EnableAimingIK = true;
	}
}
