using UnityEngine;

public class StateRideOut : StateBase
{
    private bool mEntered = false;

	public override void OnEnter()
	{
		base.OnEnter();

        if (mEntered == true)
            return;
        mEntered = true;

		mActor.transform.parent = mActor.ObjectInstance.rootContainer;
		mActor.RepresentationGameObject.transform.parent = null;
	}

	public override void OnExit()
	{
		base.OnExit();

		if (mAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("Ride"))
		{
			// Do not come back as long as we are not really ready to go out;
			return;
		}

        mActor.SetCurrentActionStepOnPluginSide(false, 2);
		if (mActor.IsRiding)
		{
			mActor.SetupRide(false);
		}
		
		mEntered = false;
	}
}
