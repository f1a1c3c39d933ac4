/*
 * Stop-move animator state that exposes itself on the actor while active.
 */
using UnityEngine;

public class StateStopMove : StateBase
{
	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStateStopMove = this;
	}

	public override void OnExit()
	{
		base.OnExit();

		mActor.CurrentStateStopMove = null;
	}
}
