/*
 * Drives a melee punch toward the nearest enemy in front of the actor. Each frame it reacquires
 * that enemy and bends the punching hand toward its head through full-body IK, first ramping in,
 * then fading out once the impact animation event starts the return phase. A hit flagged by that
 * event is applied and shown in the next LateUpdate. TargetedActor and the state counter are
 * static, so every StatePunch instance shares them.
 */
using UnityEngine;
using System;

public class StatePunch : StateBase
{
	/// <summary>
	/// Tuning for one punch: strike duration, striking hand, peak IK weight, exponent of the
	/// ramp-in curve and impact sound category.
	/// </summary>
	private class PunchDescriptor
	{
		public float StrikePhaseDuration;
		public bool RightHand;
		public float MaximumIKWeight;
		public float IKWeightPow;
		public enum ImpactSound { Light, Medium, Loud }
		public ImpactSound Sound;
	}

	/// <summary>
	/// Indexed by the animator's punch index, which must therefore stay within 0 to 11; entries
	/// alternate left hand then right hand.
	/// </summary>
	private PunchDescriptor[] mPunchDescriptors =
	{
		new PunchDescriptor() { StrikePhaseDuration = 4f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Light},
		new PunchDescriptor() { StrikePhaseDuration =  4f/30f, RightHand = true, MaximumIKWeight = 1f, IKWeightPow = 1.5f, Sound = PunchDescriptor.ImpactSound.Medium },

		new PunchDescriptor() { StrikePhaseDuration = 6f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 2f, Sound = PunchDescriptor.ImpactSound.Light },
		new PunchDescriptor() { StrikePhaseDuration = 6.5f/30f, RightHand = true, MaximumIKWeight = 0.95f, IKWeightPow = 2f, Sound = PunchDescriptor.ImpactSound.Loud },

		new PunchDescriptor() { StrikePhaseDuration = 4f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Light },
		new PunchDescriptor() { StrikePhaseDuration = 6f/30f, RightHand = true, MaximumIKWeight = 0.95f, IKWeightPow = 2f, Sound = PunchDescriptor.ImpactSound.Loud },

		new PunchDescriptor() { StrikePhaseDuration = 8f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Medium },
		new PunchDescriptor() { StrikePhaseDuration = 9.5f/30f, RightHand = true, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Medium },

		new PunchDescriptor() { StrikePhaseDuration = 8f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Medium },
		new PunchDescriptor() { StrikePhaseDuration = 11.5f/30f, RightHand = true, MaximumIKWeight = 0.8f, IKWeightPow = 0.95f, Sound = PunchDescriptor.ImpactSound.Loud },

		new PunchDescriptor() { StrikePhaseDuration = 8f/30f, RightHand = false, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Medium },
		new PunchDescriptor() { StrikePhaseDuration = 9.5f/30f, RightHand = true, MaximumIKWeight = 1f, IKWeightPow = 1f, Sound = PunchDescriptor.ImpactSound.Medium },
	};

	public const int ClosePunchNumber = 6;

	private const float PunchCollisionRadius = 0.7f;

	private const float AnimationFrameDuration = 1f/60f;

	public const float FarTargetTreshold = 1f;

	[NonSerialized]
	public static Actor TargetedActor;

	/// <summary>
	/// Counts punch states entered but not yet exited, so when a new punch starts before the
	/// previous one exits, OnExit clears IK weights only once the last one leaves.
	/// </summary>
	private static int mNumberOfPunchState = 0;

	private bool mReturnPhase;
	private bool mActionEnded;
	private bool mCollidedTarget;
	private int mPunchIndex;
	private float mPhaseStartTime;

	public override void OnEnter()
	{
		base.OnEnter();

		mActor.CurrentStatePunch = this;

		mPunchIndex = mAnimator.GetInteger(Actor.PunchIndexId);
		mPhaseStartTime = Time.time;
		mActionEnded = false;
		mReturnPhase = false;
		mCollidedTarget = false;
		TargetedActor = null;
		mNumberOfPunchState += 1;

		mActor.PlaySound(SoundManager.Instance.Whouch, SoundManager.Instance.WouchVolume, false);
	}

	public override void OnExit()
	{
		base.OnExit();
	
		// When StartTransitionExit has already ended the plugin action, it is not ended a second
		// time here.
		if (!mActionEnded)
		{
			mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Punch, false);
		}

		mNumberOfPunchState -= 1;
		if (mNumberOfPunchState == 0)
		{
			mActor.CurrentStatePunch = null;
			mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = 0;
			mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight = 0;
		}
	}

	/// <summary>
	/// Searches a sphere of radius 0.7 centred 0.7 ahead of the actor and 1 up, so it spans from
	/// the actor's position to 1.4 ahead. It keeps the enemy whose position is closest to the
	/// centre and leaves TargetedActor null when none overlaps.
	/// </summary>
	public static void AquireTarget(Actor me)
	{
		TargetedActor = null;
		Vector3 center = me.transform.position + me.transform.forward * PunchCollisionRadius + Vector3.up; 
		if (Physics.CheckSphere(center, PunchCollisionRadius, Actor.PunchLayerMask))
		{
			Collider[] c = Physics.OverlapSphere(center, PunchCollisionRadius, Actor.PunchLayerMask);
			if (c.Length > 0)
			{
				float minSqrDist = float.MaxValue;
				foreach (Collider cc in c)
				{
					Actor a = cc.GetComponent<Actor>();
					if (a != null && a.IsCutterTalanEnemy)
					{
						// Squared distances skip the square root: enemies 0.3 and 0.6 from the
						// centre compare as 0.09 and 0.36, and the first wins.
						float sqrDist = (a.transform.position - center).sqrMagnitude;
						if (sqrDist < minSqrDist)
						{
							minSqrDist = sqrDist;
							TargetedActor = a;
						}
					}
				}
			}
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		AquireTarget(mActor);
		if (TargetedActor != null)
		{
			PunchDescriptor pd = mPunchDescriptors[mPunchIndex];

			float w;
			if (mReturnPhase)
			{
				// The return phase fades linearly from MaximumIKWeight to zero over 1.5 times the
				// strike duration.
				w = (1 - Mathf.Min((Time.time - mPhaseStartTime) / (pd.StrikePhaseDuration * 1.5f), 1)) * pd.MaximumIKWeight; // 1.5 is for bending hands motion which is slower
			}
			else
			{
				// The strike ramps along a power curve: for entry 3 (6.5/30 s, exponent 2, peak
				// 0.95), half-way gives 0.5 squared times 0.95, about 0.24.
				w = Mathf.Min((Time.time - mPhaseStartTime) / pd.StrikePhaseDuration, 1);
				w = Mathf.Pow(w, pd.IKWeightPow) * pd.MaximumIKWeight;
			}

			Transform spine = TargetedActor.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
			// The aim point sits slightly above the head bone along its up axis, higher for tall
			// targets, and 0.05 to its left.
			Vector3 targetPos = spine.position + spine.up * (TargetedActor.IsTallTalan ? 0.2f : 0.15f) - spine.right * 0.05f;
			if (pd.RightHand)
			{
				mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight = w;
				mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.position = targetPos;
				// The other hand loses 3 weight per second, so a full weight of 1 reaches zero in
				// about a third of a second.
				mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = Mathf.Max(0, mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight - Time.deltaTime * 3);
			}
			else
			{
				mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = w;
				mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.position = targetPos;
				mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight = Mathf.Max(0, mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight - Time.deltaTime * 3);
			}
		}
		else
		{
			mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight = Mathf.Max(0, mActor.LinkedFullBodyBipedIk.solver.leftHandEffector.positionWeight - Time.deltaTime * 3);
			mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight = Mathf.Max(0, mActor.LinkedFullBodyBipedIk.solver.rightHandEffector.positionWeight - Time.deltaTime * 3);
		}
	}

	/// <summary>
	/// Animation event at impact: restarting the timer makes OnUpdate begin the return fade, and a
	/// hit is flagged only if the latest update found a target.
	/// </summary>
	public void OnActionAnimEvent()
	{
		mReturnPhase = true;
		mPhaseStartTime = Time.time;
		if (TargetedActor)
		{
			mCollidedTarget = true;

			AudioClip au = null;
			// Picks a random clip from the pool for the sound category; each pool must be
			// non-empty or the index is out of range.
			switch (mPunchDescriptors[mActor.PunchIndex].Sound)
			{
				case PunchDescriptor.ImpactSound.Light: au = SoundManager.Instance.LightPunchImpact[UnityEngine.Random.Range(0, SoundManager.Instance.LightPunchImpact.Length)]; break;
				case PunchDescriptor.ImpactSound.Medium: au = SoundManager.Instance.MediumPunchImpact[UnityEngine.Random.Range(0, SoundManager.Instance.MediumPunchImpact.Length)]; break;
				case PunchDescriptor.ImpactSound.Loud: au = SoundManager.Instance.LoudPunchImpact[UnityEngine.Random.Range(0,SoundManager.Instance.LoudPunchImpact.Length)]; break;
			}
			mActor.PlaySound(au, 1, false);
		}
	}

	public void StartTransitionExit()
	{
		mActor.EndCurrentPluginAction(OutcastBridge.HumanActions.Punch, false);
		mActionEnded = true;
	}

	/// <summary>
	/// Applies a flagged hit once: notifies the plugin, spawns the impact effect at the striking
	/// hand tinted from the target's DramaFlags, then clears the flag.
	/// </summary>
	public void LateUpdate()
	{
		if (mCollidedTarget && TargetedActor != null)
		{
			OutcastBridge.CollidePunchWithActor(TargetedActor.pOActor);
			GameObject go = GameObject.Instantiate(EffectManager.Instance.PunchImpactEffectPrefabs, mPunchDescriptors[mPunchIndex].RightHand? mActor.RightHandTransform.position: mActor.LeftHandTransform.position, Quaternion.identity);
			EffectManager.Instance.SetEssenceColor(go, TargetedActor.DramaFlags);
			mCollidedTarget = false;
		}
	}
}
