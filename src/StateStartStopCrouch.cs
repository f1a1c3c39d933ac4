/*
 * Crouch transition state registered on the actor. Exiting ends the current plugin action when a
 * crouch end was requested.
 */
using UnityEngine;

public class StateStartStopCrouch : StateBase
{
	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStateStartStopCrouch = this;
	}

	public override void OnExit()
	{
		base.OnExit();
		
		mActor.CurrentStateStartStopCrouch = null;

		if (mActor.CrouchActionEndRequest)
		{
			mActor.EndCurrentPluginAction(false);
		}
	}
}
