/// <summary>
/// Registers itself as the actor's current move cycle while active, and clears that registration on
/// exit.
/// </summary>
public class StateMoveCycle : StateBase
{
    public override void OnEnter()
    {
        base.OnEnter();

        mActor.CurrentStateMoveCycle = this;
    }

    public override void OnExit()
    {
        base.OnExit();

        mActor.CurrentStateMoveCycle = null;
    }
}
