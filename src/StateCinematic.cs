/*
 * Drives an actor's animator during cinematics. When the plugin disables moves, it forces layer 0
 * to weight 0 and layer 1 to weight 1, and tells PrimaryAnimContext not to change them. Otherwise
 * it turns the actor toward a requested angle through the TurnRoot parameters, or during goto
 * movement faces the horizontal velocity and feeds speed to VelocY. Goto calls nest through a
 * counter, and root motion is applied only when no goto is running or a turn is in progress.
 */
using UnityEngine;

public class StateCinematic : StateMoveBase
{
    /// <summary>
    /// A turn is abandoned after 2 seconds of accumulated frame time.
    /// </summary>
    private const float TurnTimeOut = 2.0f;
    
    public static readonly int VelocYId = Animator.StringToHash("VelocY");
    private static readonly int TurnRootAmountId = Animator.StringToHash("TurnRootAmount");
    private static readonly int TurnRootId = Animator.StringToHash("TurnRoot");
    private static readonly int BringingMarionId = Animator.StringToHash("BringingMarion");
    private static readonly int InCutterArmsRunningId = Animator.StringToHash("InCutterArmsRunning");
    public static readonly int GotoId = Animator.StringToHash("Goto");

    private float mTurnStartTime;
    private bool mTurnInProgress;
    /// <summary>
    /// Count of StartGoto calls not yet matched by StopGoto; the Goto bool is cleared only when it
    /// returns to 0.
    /// </summary>
    private int mGotoInProgress;

    public override void OnEnter()
    {
        base.OnEnter();
        mActor.CurrentStateCinematic = this;
        mGotoInProgress = 0;
        mTurnInProgress = false;
    }

    public override void OnExit()
    {
        base.OnExit();

        // Unwinds every open goto so the animator's Goto bool ends cleared.
        while (mGotoInProgress > 0)
        {
            this.StopGoto();
        }

        mActor.PrimaryAnimContext.dontChangeLayerWeight = false;
        mActor.CurrentStateCinematic = null;
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (!mActor.IsInCinematic)
        {
            return;
        }
        if (mActor.PluginState.disableMoves)
        {
            this.mAnimator.SetLayerWeight(0, 0.0f);
            this.mAnimator.SetLayerWeight(1, 1.0f);
            mActor.PrimaryAnimContext.dontChangeLayerWeight = true;
        }
        else
        {
            mActor.PrimaryAnimContext.dontChangeLayerWeight = false;
            
            if (mActor.HasOrientationRequest || this.mTurnInProgress)
            {
                mActor.HasOrientationRequest = false;

                // Yaw from the forward vector, with the difference wrapped into [−π, π]. For
                // example, a request of 3.0 against a yaw of −3.0 gives 6.0, wrapped to about
                // −0.28, which is a short turn.
                float actorCameraAngle = Mathf.Atan2(mActor.transform.forward.x, mActor.transform.forward.z);
                float deltaAngle = (mActor.OrientationRequestAngle - actorCameraAngle);

                if(deltaAngle > Mathf.PI)
                    deltaAngle -= 2.0f * Mathf.PI;
                else if (deltaAngle < -Mathf.PI)
                    deltaAngle += 2.0f * Mathf.PI;

                this.mAnimator.SetFloat(TurnRootAmountId, deltaAngle * Mathf.Rad2Deg);

                if (!this.mTurnInProgress)
                {
                    this.mTurnInProgress = true;
                    this.mTurnStartTime = 0.0f;
                }

                this.mTurnStartTime += Time.deltaTime;

                // Ends the turn inside a small angle or after the timeout, easing TurnRootAmount
                // back to 0.
                if ((Mathf.Abs(deltaAngle) < 0.0349065847f) || (this.mTurnStartTime > TurnTimeOut))
                {
                    this.mAnimator.SetFloat(TurnRootAmountId, 0.0f, 1.0f, Time.deltaTime);
                    this.mTurnInProgress = false;
                    this.mTurnStartTime = 0.0f;
                }
            }
            else
            {
                float vY = 0.0f;
                
                if (mGotoInProgress > 0)
                {
                    Vector3 velocity = mActor.Velocity;
                    velocity.y = 0.0f;

                    if (velocity != Vector3.zero)
                    {
                        velocity.Normalize();

                        if (!mTurnInProgress)
                        {
                            // Turns toward the horizontal velocity only when no root turn is in
                            // progress.
                            mActor.transform.rotation = Quaternion.Slerp(mActor.transform.rotation, Quaternion.LookRotation(velocity), Time.deltaTime);
                        }

                        // Speed fed to VelocY is capped at 3.5.
                        vY = Mathf.Clamp(mActor.Velocity.magnitude, -1.0f, 3.5f);                            
                    }

                    mAnimator.SetBool(GotoId, true);
                }                
                mAnimator.SetFloat(VelocYId, vY, 0.1f, Time.deltaTime);
            }

            mAnimator.SetBool(TurnRootId, mTurnInProgress);
            mAnimator.SetFloat(BringingMarionId, PalaceSinking.IsCollapsing ? 1.0f : 0.0f);

            if (Actor.Marion)
            {
                Actor.Marion.LinkedAnimator.SetBool(InCutterArmsRunningId, PalaceSinking.IsCollapsing);
            }
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!mActor.PluginState.disableMoves)
        {
            // Root motion is skipped during goto moves, so the goto movement alone positions the
            // actor, unless a turn is in progress.
            if(mGotoInProgress == 0 || mTurnInProgress)
                animator.ApplyBuiltinRootMotion();
        }
    }

    public void StartGoto()
    {
        mGotoInProgress++;
    }
    public void StopGoto()
    {
        mGotoInProgress--;
        if (mGotoInProgress == 0)
            mAnimator.SetBool(GotoId, false);
    }
}
