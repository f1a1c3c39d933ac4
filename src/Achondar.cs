/*
 * Drives a creature's animation from commands sent through the plugin bridge. OnUpdateFromPlugin
 * records the animator trigger, fire emission, jaw target and aim target, and LateUpdate eases the
 * IK weight, body yaw and jaw toward those targets each frame. After solving the aim IK, it moves
 * the fire particles to the aim solver's pose and reports that pose through
 * OutcastBridge.SetDragonFeedback. Once the state is dead, aiming fades out and the body turns
 * toward a fixed yaw instead.
 */
using System;
using UnityEngine;
using RootMotion.FinalIK;

public class Achondar : Animal {
	public Transform RootForToations;
	public ParticleSystem Fire;
	public AimIK Aim;
	public Transform Jaw;

	private Animator mAnimator;
	private float mIkWeightTarget;
	private float mJawOpening;
	private float mJawOpeningTarget;
	private float mDeadRotation;
	private bool mDead;

	/// <summary>
	/// Index 0 is a placeholder, because trigger 0 is skipped, so command values 1 to 3 map to
	/// WakeUp, GotoSleep and Dead.
	/// </summary>
	static private int[] mAnimTriggers = { 0, Animator.StringToHash("WakeUp"), Animator.StringToHash("GotoSleep"), Animator.StringToHash("Dead") };

	/// <summary>
	/// Only STATE_DEAD is read here, cast to int (8) and compared with cmd.state, so its position
	/// sets the value a dead command carries.
	/// </summary>
	private enum States {
		STATE_SLEEP, 
		STATE_WAKEUP, 
		STATE_ATTACK, 
		STATE_GOTO_SLEEP, 
		STATE_WARNED, 
		STATE_ATTRACTED,
		STATE_ATTACK_WAVE, 
		STATE_ATTACK_FIREBALL,
        STATE_DEAD
	};
	
	
	private void Awake(){
		mAnimator = GetComponent<Animator>();
		// Moving the fire under Effect.Root detaches it from this rig, so LateUpdate places it by
		// hand every frame.
		Fire.transform.parent = Effect.Root;
	}

	void OnEnable(){
		// Resetting the weight to zero makes aiming blend in from nothing after each enable.
		Aim.solver.IKPositionWeight = mIkWeightTarget = 0.0f;
		Fire.gameObject.SetActive(true);
	}

	void OnDisable(){
		Fire.gameObject.SetActive(false);
	}

	public override void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate cmd){
		if ( cmd.animTrigger != 0 ){
			mAnimator.SetTrigger(mAnimTriggers[cmd.animTrigger]);
		}
		ParticleSystem.EmissionModule em = Fire.emission;
		em.enabled = cmd.spiting;
		mJawOpeningTarget = cmd.attackType > 0 ? 16.0f : -16.0f;

        bool wasDead = mDead;
        mDead = cmd.state == (int)States.STATE_DEAD;
        if (! mDead) {
            Aim.solver.target.position = cmd.targetPos;
            mIkWeightTarget = 1.0f;
        }
        else 
        {
            mIkWeightTarget = 0.0f;
            if ( ! wasDead )
            {
                mDeadRotation = RootForToations.localEulerAngles.y;
            }
        }
	}

	private void LateUpdate(){
		// At 2 per second, a full blend from 0 to 1 takes half a second.
		Aim.solver.IKPositionWeight = Mathf.MoveTowards( Aim.solver.IKPositionWeight, mIkWeightTarget, Time.deltaTime *2.0f  );
        if ( mDead ){
            // Turns at most 90 degrees per second, along the shortest arc.
            mDeadRotation = Mathf.MoveTowardsAngle(mDeadRotation, 255.9f, Time.deltaTime * 90.0f);
            Vector3 euler = RootForToations.localEulerAngles;
            euler.y = mDeadRotation;
            RootForToations.localEulerAngles = euler;
        }
        else
        {
            // The direction is flattened so the body only yaws, and the IK weight is the Slerp
            // fraction, so the body follows the target only as far as aiming is blended in.
            Vector3 v = (Aim.solver.target.position - transform.position);
            v.y = 0.0f;
            v.Normalize();
            RootForToations.rotation = Quaternion.Slerp(RootForToations.rotation, Quaternion.LookRotation(v), Aim.solver.IKPositionWeight);
        }
		// The solver runs after the body rotation is set, so the solved aim includes this frame's
		// yaw.
		Aim.GetIKSolver().Update();
		Aim.enabled = false;
		Fire.transform.position = Aim.solver.transform.position;
		Fire.transform.rotation = Aim.solver.transform.rotation;
		Vector3 p = Fire.transform.position;
		Quaternion r = Fire.transform.rotation;
		OutcastBridge.SetDragonFeedback( ref p, ref r);

		// Closing toward -16 moves at 32 degrees per second and opening toward 16 moves at 128: a
		// full open takes 0.25 s and a full close takes 1 s.
		mJawOpening = Mathf.MoveTowardsAngle(mJawOpening, mJawOpeningTarget, Time.deltaTime * (mJawOpeningTarget < 0.0f ? 32 :128)); // close faster
		Vector3 jawEuler = Jaw.transform.localEulerAngles;
		jawEuler.x = mJawOpening; 
		Jaw.transform.localEulerAngles = jawEuler;
	}
}
