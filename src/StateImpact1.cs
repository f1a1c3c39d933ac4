/*
 * On exit, stops any secondary animation context and ends the plugin action with true.
 */
using UnityEngine;

public class StateImpact1 : StateBase
{
    public override void OnExit()
    {
        if (mActor && mActor.SecondaryAnimContext != null)
        {
            mActor.SecondaryAnimContext.Stop(mActor, 0.5f);
        }

        mActor.EndCurrentPluginAction(true);
    }
}
