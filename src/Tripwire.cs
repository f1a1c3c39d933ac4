/*
 * Detaching the tripwire from an actor's hand runs the base handling, then activates its flare.
 */
using UnityEngine;

public class Tripwire : Prop
{
    public GameObject Flare;

    public override void OnDetachFromActorHand(Actor owner, bool notifyPlugin)
    {
        base.OnDetachFromActorHand(owner, notifyPlugin);

        Flare.SetActive(true);
    }
}
