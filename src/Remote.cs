/*
 * When a remote leaves an actor's hand, the base handling runs first, then a disintegration effect
 * spawns at its position.
 */
using UnityEngine;

public class Remote : Prop
{
    public override void OnDetachFromActorHand(Actor owner, bool notifyPlugin)
    {
        base.OnDetachFromActorHand(owner, notifyPlugin);

        Instantiate<GameObject>(EffectManager.Instance.PropDesintegrationEffectPrefab,
                                transform.position,
                                Quaternion.identity);
    }
}
