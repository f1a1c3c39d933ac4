/*
 * Runs a front interaction through the FinalIK InteractionSystem. For every action except Blow,
 * OnEnter does one of three things: Insert drops the left-hand prop at a target under the front
 * interactor, Take starts a pickup, and any other action starts a generic interaction. It then
 * subscribes to the pause and stop events. A left-hand pause reports step 5 to the plugin, plays
 * an effect or sound and resumes, and a left-hand stop fires Exit. For Blow, the step is reported
 * from OnBlowAnimEvent instead. OnExit ends the plugin action and unsubscribes.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class StateFrontInteraction : StateBase
{
    private bool mUseInteractionSystem;

    public override void OnEnter()
    {
        base.OnEnter();
        mActor.CurrentStateFrontInteraction = this;
        // The flag is set only here, so OnExit unsubscribes exactly when OnEnter subscribed.
        mUseInteractionSystem = mActor.CurrentUnityPrimaryAction != OutcastBridge.HumanActions.Blow;

        if (mUseInteractionSystem)
        {
            if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Insert)
            {
                bool isPropNameInterationPointName = true;

                // Drop-point lookup order is a child named after the prop, then "target", then
                // "failed", and finally the interactor itself with a warning.
                Transform targetTransform = mActor.FrontInteractor.transform.Find(mActor.LeftHandProp.name);

                if (targetTransform == null)
                {
                    targetTransform = mActor.FrontInteractor.transform.Find("target");
                }

                if (targetTransform == null)
                {
                    isPropNameInterationPointName = false;
                    targetTransform = mActor.FrontInteractor.transform.Find("failed");
                }
                
                if (targetTransform == null)
                {
                    Debug.LogWarning("StateFrontInteraction: can't find targets " + mActor.FrontInteractor.transform.name + "." + mActor.LeftHandProp.name);
                    targetTransform = mActor.FrontInteractor.transform;
                }

                mActor.LinkedInteractionSystem.DropObject(mActor.LeftHandProp, targetTransform.position, targetTransform.rotation, 0, false, true);
            }
            else if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Take)
            {
                mActor.LinkedInteractionSystem.PickupObject(mActor.FrontInteractor, 0, false);
            }
            else
            {
                // The generic interaction targets the front interactor of Actor.Cutter.
                mActor.LinkedInteractionSystem.StartGenericInteraction(Actor.Cutter.FrontInteractor.gameObject, 0, false);
            }

            mActor.LinkedInteractionSystem.OnInteractionPause += new InteractionSystem.InteractionDelegate(OnInteractionPause);
            mActor.LinkedInteractionSystem.OnInteractionStop += new InteractionSystem.InteractionDelegate(OnInteractionStop);
        }
    }

    public override void OnExit()
    {
        base.OnExit();
        mActor.CurrentStateFrontInteraction = null;
        mActor.EndCurrentPluginAction(false);

        if (mUseInteractionSystem)
        {
            // Removing a freshly created delegate works because C# delegate equality compares
            // target and method.
            mActor.LinkedInteractionSystem.OnInteractionPause -= new InteractionSystem.InteractionDelegate(OnInteractionPause);
            mActor.LinkedInteractionSystem.OnInteractionStop -= new InteractionSystem.InteractionDelegate(OnInteractionStop);
        }
    }

    private void OnInteractionPause(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
    {
        // Only left-hand events count, and other effectors are ignored.
        if (effectorType != FullBodyBipedEffector.LeftHand || !mUseInteractionSystem)
        {
            return;
        }

        mActor.SetCurrentActionStepOnPluginSide(false, 5);

        if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Insert || mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Take)
        {
            // Insert and Take spawn the disintegration effect at the left hand, and PushButton
            // only plays the sound below.
            GameObject.Instantiate(EffectManager.Instance.PropDesintegrationEffectPrefab, mActor.LeftHandTransform.position, Quaternion.identity);
        }

        if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Insert || mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Take || mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.PushButton)
        {
            mActor.PlaySound(SoundManager.Instance.InsertKey, 1f, false);
        }

        // Resumes the interaction that paused, so the motion can reach its stop event.
        mActor.LinkedInteractionSystem.ResumeAll();
    }

    private void OnInteractionStop(FullBodyBipedEffector effectorType, InteractionObject interactionObject)
    {
        if (effectorType != FullBodyBipedEffector.LeftHand || !mUseInteractionSystem)
        {
            return;
        }

        mActor.LinkedAnimator.SetTrigger("Exit");
    }

    public void OnBlowAnimEvent()
    {
        if (mActor.CurrentUnityPrimaryAction == OutcastBridge.HumanActions.Blow)
        {
            mActor.SetCurrentActionStepOnPluginSide(false, 5);
        }
    }
}
