/*
 * Ends the actor's current plugin action when the state exits or, when EndActionOnAnimEvent is
 * set, on each action animation event instead.
 */
using UnityEngine;

public class StateEndCurrentAction : StateBase
{
    public bool EndActionOnAnimEvent;

    public override void OnEnter()
    {
        base.OnEnter();
        mActor.CurrentStateEndCurrentAction = this;
    }

    public override void OnExit()
    {
        base.OnExit();
        mActor.CurrentStateEndCurrentAction = null;

        if (!EndActionOnAnimEvent)
        {
            mActor.EndCurrentPluginAction(false);
        }
    }

    public void OnActionAnimEvent()
    {
        if (EndActionOnAnimEvent)
        {
            mActor.EndCurrentPluginAction(false);
        }
    }
}
