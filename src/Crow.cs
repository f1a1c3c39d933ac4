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
        Vector3 rhs = base.transform.position - Cameraman.Instance.Camera.transform.position;
        rhs.y = 0f;
        float sqrMagnitude = rhs.sqrMagnitude;
        Vector3 lhs = Cameraman.Instance.Camera.transform.forward;
        lhs.y = 0f;
        bool flag = (Vector3.Dot(lhs.normalized, rhs.normalized) < 0f && (sqrMagnitude > 25f)) || ((sqrMagnitude > Cameraman.Instance.ActorsSleepingSquareDistance) && !Cameraman.Instance.IsInScopeMode);
        base.gameObject.SetActive(!flag);
        if (!flag && (cmd.state != mLastState))
        {
            mLastState = cmd.state;
            switch (((States)cmd.state))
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
