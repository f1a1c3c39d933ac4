using System;
using UnityEngine;

// A weapon prop: what the actor holding it tells it while aiming, charging and after its IK pass.
public class Gun : Prop
{
    public enum Weights
    {
        Light,
        Heavy
    }

    public Weights Weight;

    public Transform HotSpot;

    [NonSerialized]
    public OutcastBridge.ObjectTypes ObjectType;

    [NonSerialized]
    public bool OverHeating;

    protected virtual void Start()
    {
    }

    public virtual void AimingStart(ref OutcastBridge.cmdActorUpdate actorUpdate)
    {
    }

    public virtual void AimingStop(ref OutcastBridge.cmdActorUpdate actorUpdate)
    {
    }

    public virtual void PostIkUpdate(Actor owner)
    {
    }

    public virtual void Charge(float charge, Transform canoon, Color color, Vector3 localPosition)
    {
    }
}
