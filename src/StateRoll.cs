/*
 * Moves the actor sideways during a roll only where the ground beside it is not much higher, while
 * easing its yaw toward the camera's.
 */
using UnityEngine;

public class StateRoll : StateMoveBase 
{
	public bool RollingRight = false;

	private bool mFaceCamera = true;

	public override void OnEnter()
	{
		base.OnEnter();
		mActor.CurrentStateRoll = this;
		// A negative alignment means the actor faced the camera when the roll began, so its yaw is
		// kept 180 degrees from the camera's.
		mFaceCamera = mActor.AllignementXZToCamera < 0;

		mActor.PlaySound(SoundManager.Instance.JumpAudioClip, SoundManager.Instance.JumpVolume, false);
	}

	public override void OnExit()
	{
		base.OnExit();
		mActor.CurrentStateRoll = null;
	}

	public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Check Free right
		Vector3 right = mActor.transform.right * (RollingRight ? 1 : -1);
		// Ground 1 unit aside must rise less than 0.5 and ground 0.5 aside less than 0.25; lower
		// ground of any depth passes.
		if (GetNearestGroundAltitude(mActor.transform.position + right) - mActor.transform.position.y < 0.5f)
		{
			if (GetNearestGroundAltitude(mActor.transform.position + right * 0.5f) - mActor.transform.position.y < 0.25f)
			{
				if (mActor.IsAimingIntention)
				{
					// While aiming, horizontal velocity comes from the stick in camera space with
					// its lateral part multiplied by 10; vertical velocity is kept.
					Vector3 v = mActor.LinkedRigidbody.velocity;
					Vector3 iv = Cameraman.Instance.Camera.transform.InverseTransformVector(GamepadWorldSpaceMove);
					iv.x *= 10;
					Vector3 worldspaceV = Cameraman.Instance.Camera.transform.TransformVector(iv);
					v.x = worldspaceV.x;
					v.z = worldspaceV.z;
					mActor.LinkedRigidbody.velocity = v;
				}
				else
				{
					mAnimator.ApplyBuiltinRootMotion();
				}
			}
		}

		mActor.transform.eulerAngles = new Vector3(0, Mathf.LerpAngle(mActor.transform.eulerAngles.y, Cameraman.Instance.Camera.transform.eulerAngles.y + (mFaceCamera? 180: 0), Time.deltaTime * 4), 0);
	}

	public void OnRollContact()
	{
		mActor.PlayGoundContactSound(1f);

		if (mActor.GroundType == OutcastBridge.GroundTypes.Swamp ||  mActor.GroundType == OutcastBridge.GroundTypes.Water)
		{
			GameObject.Instantiate(EffectManager.Instance.SplashMudPrefab, mActor.CurrentStateGroundChecker.GroundContact, Quaternion.identity);
		}
	}
}
