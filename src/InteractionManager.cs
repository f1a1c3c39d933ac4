/*
 * Builds per-prop interaction objects for the IK interaction system from four prefabs, one per
 * InteractionType, and destroys them afterwards. GetObjectInteraction copies the prop's hand
 * handle together with its parent under a fresh prefab instance. It attaches most kinds to the
 * prop and calls Initiate only once the targets are in place. ReleaseInteraction is the matching
 * teardown, and callers reach the component through the static Instance set in Awake.
 */
using RootMotion.FinalIK;
using System;
using UnityEngine;

public class InteractionManager : MonoBehaviour
{
    public enum InteractionType
    {
        Pickup,
        Pickup2Hands,
        Drop,
        Give,
    }

    public enum InteractionActor
    {
        Cutter,
        Talan,
        TallTalan
    }

    public enum InteractionHand
    {
        LeftHand,
        RightHand,
        BothHands,
    }

    public static InteractionManager Instance = null;
    public InteractionObject PickupInteractionPrefab;
    public InteractionObject DropInteractionPrefab;
    public InteractionObject Pickup2HandsInteractionPrefab;
    public InteractionObject GiveInteractionPrefab;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Returns a new instance that the caller owns until it hands it back to ReleaseInteraction. An
    /// unhandled type logs an error and returns null. If the prop has no handle for this actor type
    /// and hand, the prefab is still initiated, just without copied targets.
    /// </summary>
    public InteractionObject GetObjectInteraction(Prop prop, InteractionManager.InteractionType interactionType, PropHandles.ActorType actorType, int hand )
    {
        InteractionObject intObject = null;

        if (interactionType == InteractionManager.InteractionType.Drop)
        {
            intObject = Instantiate(DropInteractionPrefab);

            var handTransform = prop.GetObjectHandle(actorType, hand);

            if(handTransform)
            {
                // The whole parent is copied, not just the handle, so the handle keeps its offset
                // from that parent. SetParent with false then keeps that local pose under the new
                // interaction object.
                handTransform = Instantiate(handTransform.parent);
                handTransform.GetChild(0).InvertLocal();
                handTransform.SetParent(intObject.transform, false);
            }

            intObject.Initiate();
        }
        else if (interactionType == InteractionManager.InteractionType.Pickup)
        {
            intObject = Instantiate(PickupInteractionPrefab);

            var handTransform = prop.GetObjectHandle(actorType, hand);

            if (handTransform)
            {
                var handsTarget = Instantiate(handTransform.parent);
                handTransform = handsTarget.GetChild(0).InvertLocal();

                handsTarget.SetParent(intObject.transform, false);

                // With pivot enabled, the copied parent becomes the InteractionTarget's pivot and
                // rotateOnce is turned off.
                if (prop.Handles.EnablePivot)
                {
                    var target = handTransform.GetComponent<InteractionTarget>();
                    target.pivot = handsTarget;
                    target.rotateOnce = false;
                }

            }

            // Unlike Drop, the pickup interaction is parented to the prop and uses the prop as
            // otherTargetsRoot.
            intObject.transform.SetParent(prop.transform, false);
            intObject.otherTargetsRoot = prop.transform;

            intObject.Initiate();
        }
        else if (interactionType == InteractionManager.InteractionType.Pickup2Hands)
        {
            intObject = Instantiate(Pickup2HandsInteractionPrefab);

            // Two-handed pickup and Give always take the LeftHand handle (index 0); these branches
            // never read the hand argument.
            var handTransform = prop.GetObjectHandle(actorType, (int)InteractionHand.LeftHand);

            if (handTransform)
            {
                handTransform = Instantiate(handTransform.parent);
                handTransform.SetParent(intObject.transform, false);
            }

            intObject.transform.SetParent(prop.transform, false);
            intObject.otherTargetsRoot = prop.transform;

            intObject.Initiate();
        }
        else if (interactionType == InteractionManager.InteractionType.Give)
        {
            intObject = Instantiate(GiveInteractionPrefab);
            var handTransform = prop.GetObjectHandle(actorType, (int)InteractionHand.LeftHand);

            if (handTransform)
            {
                handTransform = Instantiate(handTransform.parent);
                handTransform.SetParent(intObject.transform, false);
            }

            intObject.transform.SetParent(prop.transform, false);
            intObject.otherTargetsRoot = prop.transform;

            intObject.Initiate();
        }
        else
        {
            Debug.LogError("Unhandled Interaction Type"+interactionType);
        }

        return intObject;
    }

    public void ReleaseInteraction(InteractionObject interactionObject, InteractionManager.InteractionType interactionType, PropHandles.ActorType actorType, int hand)
    {
        // Detaching first takes the object out of the prop's hierarchy at once, since Destroy only
        // takes effect at the end of the frame. The type, actor and hand arguments are not read.
        interactionObject.transform.parent = null;

        GameObject.Destroy(interactionObject.gameObject);
    }
}
