using UnityEngine;

/// <summary>
/// Before the action event, t runs from 1 down to 0 and the item shrinks. After it, mTime restarts
/// and t runs from 0 up to 1, so the item grows back. Pow(t, 0.3) keeps the scale high until late
/// in the shrink: at t = 0.5 the scale is still about 0.81 of ScaleInHand.
/// </summary>
public class StatePropFromToBackPack : StateBase
{
	private const float ScaleDuration = 0.3f;

	public bool LeftHand = false;

	private float mTime;

	private bool mActionDone;

	// We just use this to save the previous gun or prop, because when closing cutter we may be out of player control (you know, pie menu...)
	// if the player change its gun just before, we may try to close the "new" gun.
	private Gun mPreviousGun;
	private Prop mPreviousProp;

	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStatePropFromToBackPack = this;

		mTime = 0;
		mActionDone = false;
		// Only the hand this state drives is captured, so OnExit can restore the item held at
		// entry even if the hand's item has changed since.
		if (LeftHand) mPreviousProp = mActor.LeftHandProp;
		else mPreviousGun = mActor.CurrentGun;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		mTime += Time.deltaTime;

		float t = Mathf.Clamp(mTime / ScaleDuration, 0.0f, 1.0f);

		if (!mActionDone)
		{
			t = 1.0f - t;
		}

		if (LeftHand)
		{
			if (mActor.LeftHandProp)
				mActor.LeftHandProp.transform.localScale = mActor.LeftHandProp.ScaleInHand * Mathf.Pow(t, 0.3f);
		}
		else
		{
			if (mActor.CurrentGun)
				mActor.CurrentGun.transform.localScale = mActor.CurrentGun.ScaleInHand * Mathf.Pow(t, 0.3f);
		}
	}

	public void OnEffectAnimEvent()
	{
		if (mActor.Type == OutcastBridge.ActorTypes.Hero)
		{
			GameObject go = GameObject.Instantiate(EffectManager.Instance.PropDesintegrationEffectPrefab);
			go.transform.parent = LeftHand? mActor.LeftHandTransform: mActor.RightHandTransform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
		}
	}

	public void OnActionAnimEvent()
	{
		if (mActor.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.PlayAnim)
		{
			OutcastBridge.AnimationEvent();
			mTime = 0;
			mActionDone = true;
		}
		else
		{
			mActor.SetCurrentActionStepOnPluginSide(true, LeftHand? 3: 2);
			mTime = 0;
			mActionDone = true;
		}
	}
	
	public override void OnExit()
	{
		base.OnExit();

		// Primary action was disrupted, prop was not fully hidden.
		if (mActor.CurrentPluginPrimaryAction == OutcastBridge.HumanActions.PlayAnim)
		{
			mActor.EndCurrentPluginAction(false);
		}
		else
		{
			if (!LeftHand)
			{
				mActor.SetCurrentActionStepOnPluginSide(true, 3);

				// Both the current item and the one held at entry go back to full scale, so
				// neither is left shrunk by an interrupted animation.
				if (mActor.CurrentGun)
					mActor.CurrentGun.transform.localScale = mActor.CurrentGun.ScaleInHand;
				if (mPreviousGun)
					mPreviousGun.transform.localScale = mPreviousGun.ScaleInHand;
			}
			else
			{
				if (mActor.LeftHandProp)
					mActor.LeftHandProp.transform.localScale = mActor.LeftHandProp.ScaleInHand;
				if (mPreviousProp)
					mPreviousProp.transform.localScale = mPreviousProp.ScaleInHand;
			}
		}

		mActor.CurrentStatePropFromToBackPack = null;
	}
}
