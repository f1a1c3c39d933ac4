/*
 * Shows or hides a crow each plugin update, based on where it sits relative to the camera, and
 * fires animator triggers when the plugin-reported state changes. Start gives each crow a random
 * animator speed between 0.8 and 1.2 so a flock does not animate in lockstep.
 */
using System;
using UnityEngine;

public class Crow : Animal
{
    public static readonly int FlyId = Animator.StringToHash("Fly");
    public static readonly int AffraidId = Animator.StringToHash("Affraid");
    public static readonly int AttackId = Animator.StringToHash("Attack");

    private int mLastState = -1;

    private void Start()
    {
        LinkedAnimator.speed = UnityEngine.Random.Range(0.8f, 1.2f);
    }

    public override void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate cmd)
    {
        Vector3 cameraToCrow = base.transform.position - Cameraman.Instance.Camera.transform.position;
        cameraToCrow.y = 0f;
        float sqrDistance = cameraToCrow.sqrMagnitude;
        Vector3 cameraForward = Cameraman.Instance.Camera.transform.forward;
        cameraForward.y = 0f;
        // The crow is hidden when it is behind the camera horizontally and more than 5 units away
        // (25 is 5 squared), or when it is beyond the sleeping distance outside scope mode. For
        // example, a crow 6 units behind gives 36 > 25, so it is hidden.
        bool hidden = (Vector3.Dot(cameraForward.normalized, cameraToCrow.normalized) < 0f && (sqrDistance > 25f)) || ((sqrDistance > Cameraman.Instance.ActorsSleepingSquareDistance) && !Cameraman.Instance.IsInScopeMode);
        base.gameObject.SetActive(!hidden);
        // mLastState changes only while the crow is visible, so a state reached while hidden still
        // fires its trigger on reappearing. The initial value of -1 makes the first visible state
        // fire.
        if (!hidden && (cmd.state != mLastState))
        {
            mLastState = cmd.state;
            switch ((States)cmd.state)
            {
                case States.ATTACK:
                    LinkedAnimator.SetTrigger(AttackId);
                    return;
                case States.BACK_FROM_ATTACK:
                case States.TURNING:
                case States.AFTER_AFRAID:
                    LinkedAnimator.SetTrigger(FlyId);
                    return;
                case States.AFRAID:
                    LinkedAnimator.SetTrigger(AffraidId);
                    return;
            }
        }
    }

    public Animator LinkedAnimator;
    private enum States
    {
        ATTACK,
        BACK_FROM_ATTACK,
        TURNING,
        AFRAID,
        AFTER_AFRAID
    }
}
