/// <summary>
/// Registers itself on the actor while active and enables root motion when grounded. Each update
/// drives the animator's forward value from gamepad movement and resolves ground interpenetration
/// once grounded. It clears its registration on exit.
/// </summary>
public class StateLand : StateMoveBase
{
    public override void OnEnter()
    {
        mActor.CurrentStateLand = this;

        mActor.CurrentStateGroundChecker.ApplyRootMotionWhenGrounded = true;
    }

    public override void OnUpdate()
    {
        // Nothing is updated while a ledge climb state is registered on the actor.
        if (mActor.CurrentStateClimbLedge == null)
        {
            if (mActor.CurrentStateMoveOnGround == null)//In this case, the state move on ground perform this job already
            {
                UpdateLocalSpaceMoveData(GamepadWorldSpaceMove, false);

                SetAnimatorForward(mLocalSpaceMove.z, 0.1f, UnityEngine.Time.deltaTime);
            }

            if (mActor.CurrentStateGroundChecker.IsGrounded)
            {
                mActor.HandleGroundInterpenetration(2f);
            }
        }
    }

    public override void OnExit()
    {
        mActor.CurrentStateLand = null;
    }
}
