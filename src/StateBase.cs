/*
 * Base for animator behaviours that add themselves to their Actor's ActiveStates list while their
 * state or sub-state machine plays, and forward enter, update and exit to virtual hooks. Enter and
 * exit share one path each, guarded by IsActive, so a behaviour is added or removed only when its
 * active flag changes. Nothing is registered until an Actor component is found on the animator.
 */
using UnityEngine;
using System.Diagnostics;

public class StateBase : StateMachineBehaviour
{
    /// <summary>
    /// Becomes true once OnStateMachineEnter runs; after that, plain state enters are skipped while
    /// active and state exits are ignored.
    /// </summary>
    public bool IsAStateMachine;

    [System.NonSerialized]
    public string Name;
    [System.NonSerialized]
    public bool IsActive;

    [System.NonSerialized]
    public int LastActivityFrameNumber;
    [System.NonSerialized]
    public int LastActivityFixedFrameNumber;

    protected Actor mActor;
    protected Animator mAnimator;
    protected int mStateNameHash;
    protected bool mIsSeeking;
    protected int mLastUpdateFrameCounter;
    
    public static void Initialize()
    {
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!IsAStateMachine || !IsActive)
        {
            if (!mIsSeeking)
            {
                // Kept so Seek can replay this state.
                mStateNameHash = stateInfo.shortNameHash;
                this.OnStateOrStateMachineEnter(animator);
            }
        }

        // Cleared after every enter, so one Seek suppresses only a single enter.
        mIsSeeking = false;
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        IsAStateMachine = true;
        this.OnStateOrStateMachineEnter(animator);
    }

    private void OnStateOrStateMachineEnter(Animator animator)
    {
        this.UpdateFrameCounter();

        // The lookup is retried on each enter until an Actor is found; OnFirstEnter runs on that
        // first success.
        if (mActor == null)
        {
            mActor = animator.GetComponent<Actor>();
            mAnimator = animator;

            if (mActor != null)
            {
                this.OnFirstEnter();
            }
        }

        if (!IsActive && (mActor != null))
        {
            IsActive = true;

            if (mActor.ActiveStates == null)
            {
                UnityEngine.Debug.LogError("***");
            }

            mActor.ActiveStates.Add(this);
            this.OnEnter();
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!IsAStateMachine && !mIsSeeking)
        {
            this.OnStateOrStateMachineExit();
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        this.OnStateOrStateMachineExit();
    }

    private void OnDestroy()
    {
        // Removes this behaviour from the Actor's ActiveStates if it is destroyed while still
        // active.
        this.OnStateOrStateMachineExit();
    }

    public void OnStateOrStateMachineExit()
    {
        this.UpdateFrameCounter();

        if (IsActive && mActor)
        {
            IsActive = false;
            mActor.ActiveStates.Remove(this);
            this.OnExit();
        }
    }
    
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(!this.mActor)
        {
            return;
        }

        this.UpdateFrameCounter();

        if (!IsActive)
        {
            // Registers a behaviour that is updating without an enter having registered it.
            this.OnStateOrStateMachineEnter(animator);
        }

        // OnUpdate runs at most once per frame counter value, even if OnStateUpdate is called
        // again with the same counter value.
        if (LastActivityFrameNumber != mLastUpdateFrameCounter)
        {
            this.OnUpdate();
        }

        mLastUpdateFrameCounter = LastActivityFrameNumber;
    }

    private void UpdateFrameCounter()
    {
        LastActivityFrameNumber = OutcastBridge.frameCounter;
        LastActivityFixedFrameNumber = OutcastBridge.fixedFrameCounter;
    }

    public void Seek(float normalizedTime)
    {
        // Set before Play so that the next exit and enter skip the hooks.
        this.mIsSeeking = true;
        this.mAnimator.Play(this.mStateNameHash, -1, normalizedTime);
    }

    public virtual void OnFirstEnter()
    {
    }

    public virtual void OnEnter()
    {
    }

    public virtual void OnUpdate()
    {
    }

    public virtual void OnExit()
    {
    }
    
    [Conditional("LOG_CUTTER")]
    private void DebugLog(string log)
    {
        if (this.mActor != null && mActor.Type == OutcastBridge.ActorTypes.Hero)
        {
            UnityEngine.Debug.Log(log);
        }
    }
}
