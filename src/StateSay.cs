/*
 * Fades the Saying animator layer in while the actor speaks with a dialog animation and out
 * otherwise, mirroring that into the Saying bool.
 */
using UnityEngine;

public class StateSay : StateBase
{
	/// <summary>
	/// At 2 per second the layer reaches full weight in 0.5 s; at 0.25 per second fading out takes
	/// 4 s.
	/// </summary>
	private static readonly float SayingEnablingSpeed = 2;
	private static readonly float SayingDisablingSpeed = 0.25f;
	private static readonly int mSayingParamId = Animator.StringToHash("Saying");
	private static readonly int mSayingSpeedParamId = Animator.StringToHash("SayingSpeed");
	
	private int mSayingLayerId;
	
	public override void OnFirstEnter()
	{
		mSayingLayerId = mAnimator.GetLayerIndex("Saying");

		// This is becaze of cinematic...
		mAnimator.SetFloat(mSayingSpeedParamId, 1.0f);
	}
	
	public override void OnUpdate()
	{
		float w = mAnimator.GetLayerWeight(mSayingLayerId);
		bool s = mActor.Saying && mActor.CurrentDialogAnim != null;
		if (s && w < 1)
		{
			w += SayingEnablingSpeed * Time.deltaTime;
			if (w > 1) w = 1;
			mAnimator.SetLayerWeight(mSayingLayerId, w);
		}
		else if (!s && w > 0)
		{
			w -= SayingDisablingSpeed * Time.deltaTime;
			if (w <= 0)
			{
				w = 0;
			}
			mAnimator.SetLayerWeight(mSayingLayerId, w);

			mActor.CurrentDialogAnim = null;
		}
		
		// The bool is written only when it differs.
		if (mAnimator.GetBool(mSayingParamId) != s)
		{
			mAnimator.SetBool(mSayingParamId, s);
		}
	}
}
