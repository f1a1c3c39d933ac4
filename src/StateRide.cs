/*
 * Riding animator state that, while the actor is attached and not aiming, seeks its own cycle
 * toward the ridden TwonHa's controlled-move cycle. The blend starts 0.3 s after each synch start.
 * Aiming is updated every riding frame, and the previous aiming flag is kept to notice when aiming
 * stops.
 */
using UnityEngine;

public class StateRide : StateMoveBase
{
	private const float FirstSynchBlendTime = 0.3f;

	private float mSynchStartTime = 0.0f;
	private bool mStartedSynch = false;
	private bool mWasAiming = false;

	public override void OnEnter()
	{
		base.OnEnter();
		mStartedSynch = false;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);

		if (mActor.IsRiding)
		{
			if (animator.GetCurrentAnimatorStateInfo(layerIndex).fullPathHash == stateInfo.fullPathHash)
			{
				if (mActor.IsAttached)
				{			
					// The blend clock restarts on the first attached frame and whenever aiming has
					// just ended, so the cycle eases back in instead of snapping.
					if (mStartedSynch == false || (mWasAiming == true && Actor.Cutter.IsEffectivelyAiming == false))
					{
						mStartedSynch = true;
						mSynchStartTime = Time.time;
					}

					if (Actor.Cutter.IsEffectivelyAiming == false)
					{
						SyncCycleWithTwonHa(ref stateInfo);
					}
				}
			}

			UpdateAiming(Time.deltaTime);

			mWasAiming = Actor.Cutter.IsEffectivelyAiming;
		}
	}
	
	public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateMove(animator, stateInfo, layerIndex);
		
	}
	
	private void SyncCycleWithTwonHa(ref AnimatorStateInfo stateInfo)
	{
		if (mActor.RidedTwonHa.CurrentStateTwonHaControledMove != null)
		{
			// Blend to synch anim at beginning of ride at low controller move speed
			float time = Mathf.Lerp(stateInfo.normalizedTime, mActor.RidedTwonHa.CurrentStateTwonHaControledMove.CycleNormalizedTime, Mathf.Min((Time.time - mSynchStartTime) / FirstSynchBlendTime, 1));
			// For example, 0.15 s after the synch start the factor is 0.5, so the seek lands
			// halfway between this state's time and the TwonHa cycle time.
			Seek(time);
		}
	}
}
