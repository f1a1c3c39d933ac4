/*
 * Holds the transforms a prop offers for being held, handed over and placed, per kind of actor.
 * Initialize, run from the Inspector context menu, fills the hand, give-pivot, ground and hold
 * fields by looking up fixed child paths. GetObjectHandle and GetGivePivot then choose among them.
 * Monster has no transforms of its own, so any actor that is not Cutter gets Talan's.
 */
using UnityEngine;

public class PropHandles : MonoBehaviour
{
    public enum ActorType
    {
        Cutter,
        Talan,
        Monster,
    }

    public Transform TalanRightHandle;
    public Transform TalanLeftHandle;
    public Transform TalanGivePivot;
    public Transform CutterRightHandle;
    public Transform CutterLeftHandle;
    public Transform CutterGivePivot;

    public Transform GroundPivot;
    public Transform HoldPoint;
    public Transform WeaponHandWhenAiming;
    public Transform WeaponHandWhenNotAiming;

    public bool TwoHands;
    public bool EnablePivot;
    public float BendGoalWeight;

    [ContextMenu("Initialize")]
    public void Initialize()
    {
        // Find returns null for a missing path, which leaves that field null; the two WeaponHand
        // fields are not set here.
        TalanLeftHandle = transform.Find("Talan/InHand/LeftHand");
        TalanRightHandle = transform.Find("Talan/InHand/RightHand");
        TalanGivePivot = transform.Find("Talan/GivePivot");
        CutterLeftHandle = transform.Find("Cutter/InHand/LeftHand");
        CutterRightHandle = transform.Find("Cutter/InHand/RightHand");
        CutterGivePivot = transform.Find("Cutter/GivePivot");
        GroundPivot = transform.Find("GroundPivot");
        HoldPoint = transform.Find("HoldPoint");
    }

    /// <summary>
    /// A hand value of 1 selects the right handle, and any other value, such as 0 or 2, selects the
    /// left.
    /// </summary>
    public Transform GetObjectHandle(ActorType actorType, int hand)
    {
        return actorType == ActorType.Cutter ? (hand == 1 ? CutterRightHandle
                                                          : CutterLeftHandle)
                                             : (hand == 1 ? TalanRightHandle
                                                          : TalanLeftHandle);
    }

    public Transform GetGivePivot(ActorType actorType)
    {
        return actorType == ActorType.Cutter ? CutterGivePivot : TalanGivePivot;
    }
}
