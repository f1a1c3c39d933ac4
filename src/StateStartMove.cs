using UnityEngine;

public class StateStartMove : StateMoveBase
{
	private Vector3 mStartingMoveDirection;

	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStateStartMove = this;
		mStartingMoveDirection = mActor.CurrentStateMoveOnGround.WorldSpaceMoveDirection.normalized;
	}

	public override void OnExit()
	{
		base.OnExit();

		mActor.CurrentStateStartMove = null;
		if (mActor.CurrentStateMoveOnGround)
			mActor.CurrentStateMoveOnGround.StartTransitionAnimationInProgress = false;

		// If the animator did not transition to move cycle, or to be in jump or land... we may be in a circle :(
		// So we rotate a little bit toward the movement direction.
		if (mActor.CurrentStateMoveOnGround != null &&
			mActor.CurrentStateIdle != null &&
			mActor.CurrentStateMoveCycle == null &&
		    mActor.CurrentStateJump == null &&
		    mActor.CurrentStateLand == null &&
		    mActor.CurrentStateTurn180 == null &&
		    mStartingMoveDirection != Vector3.zero)
		{
			mActor.CurrentStateMoveOnGround.CancelMoveInput();
			mActor.CurrentStateMoveOnGround.RotateMode = StateMoveOnGround.RotateModes.ToRequestedYAngle;
			mActor.CurrentStateMoveOnGround.RequestedRotationYAngle = Quaternion.LookRotation(mStartingMoveDirection).eulerAngles.y;
		}
	}
}
