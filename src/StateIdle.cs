/*
 * Registers itself as the actor's idle state, stamps entry and exit times, and clears a stale Exit
 * trigger so that idle does not end at once.
 */
using UnityEngine;

public class StateIdle : StateBase
{
    [HideInInspector]
    public float LastEntryTime;
    
    public override void OnEnter()
    {
        base.OnEnter();
        mActor.CurrentStateIdle = this;
        LastEntryTime = Time.time;
        mAnimator.ResetTrigger("Exit");
    }

    public override void OnExit()
    {
        base.OnExit();
        mActor.CurrentStateIdle = null;
        mActor.LastIdleExitTime = Time.time;
    }
}
