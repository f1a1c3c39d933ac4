/*
 * Switches a character between normal animation and a PuppetMaster ragdoll, then freezes or hides
 * the ragdoll based on its visibility and its distance from Actor.Cutter. Awake leaves the puppet
 * disabled and lets OnPostInitiate switch its object off once it has initiated. Start snapshots
 * the root colliders. EnableRagdoll and DisableRagdoll each stop the other's coroutine before
 * starting their own, so a pending deactivation cannot cut off a fresh ragdoll, and the monitoring
 * loop ends when the character is revived. Start must run before either of them, because both rely
 * on the actor and collider arrays that Start fills.
 */
using UnityEngine;
using RootMotion.Dynamics;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Generic component for Mecanim character ragdolling.
/// </summary>
[DisallowMultipleComponent]
public class Ragdoll : MonoBehaviour {

	#region Main Interface
	
	public PuppetMaster puppet; // The main PuppetMaster component
	public PuppetMaster.StateSettings stateSettings = PuppetMaster.StateSettings.Default; // PuppetMaster state settings

	#endregion Main Interface

    private Collider[] rootColliders;
    private bool[] rootCollidersState;

    private Actor actor;
    private const float invisibleDelayBeforeDisabling = 10;
    private const float distanceBeforeDisabling = 20;
    private const float distanceBeforeFreezing = 3;
    private const float delayBeforeFreezing = 6;

	// Subscribe to PuppetMaster events in Awake.
	void Awake()
    {
		if (!puppet) puppet = transform.GetComponent<PuppetMaster>();

        if (puppet)
        {
            puppet.mode = PuppetMaster.Mode.Disabled;
            puppet.OnPostInitiate += OnPostInitiate;
            // The puppet object is activated here, and OnPostInitiate, subscribed just above,
            // turns it off again after initiation.
            puppet.gameObject.SetActive(true);
        }
	}

    public void Start()
    {
        actor = transform.GetComponent<Actor>();
        rootColliders = GetComponents<Collider>();
        // Parallel to rootColliders: entry i holds collider i's enabled flag. It is first taken at
        // Start, and later holds the flag as it was just before the latest EnableColliders call.
        rootCollidersState = new bool[rootColliders.Length];
        for (int i = 0; i < rootCollidersState.Length; i++)
        {
            rootCollidersState[i] = rootColliders[i].enabled;
        }
    }

    // Enables the ragdolling of the character.
    public void EnableRagdoll()
    {
        if(!actor.isActiveAndEnabled)
        {
            actor.enabled = true;
            gameObject.SetActive(true);
        }
        StopAllCoroutines();
        StartCoroutine(KillTask());
    }

    // Disables the ragdolling of the character.
    public void DisableRagdoll()
    {
        if (puppet.state == PuppetMaster.State.Dead) // Otherwise it was disabled via script or other means and the ragdoll will stay the way it was
        {
            puppet.gameObject.SetActive(true);
            puppet.state = PuppetMaster.State.Alive;
            puppet.mode = PuppetMaster.Mode.Disabled;
            // Turns the root colliders back on and makes the linked rigidbody non-kinematic,
            // undoing what KillTask set.
            EnableColliders(true);
            puppet.enableStoreTargetMappedState = true;

            StopAllCoroutines();
            // The puppet object stays active for one frame plus 0.5 seconds before
            // DeactivateAfterDelay switches it off.
            StartCoroutine(DeactivateAfterDelay(0.5f));
        }
    }

    public void EnableColliders(bool enable)
    {
        // Each collider's current flag is recorded before it is overwritten, so RestoreColliders
        // returns the colliders to their states from just before this call.
        for (int i = 0; i < rootColliders.Length; i++)
        {
            rootCollidersState[i] = rootColliders[i].enabled;
            rootColliders[i].enabled = enable;
        }
        actor.LinkedRigidbody.isKinematic = !enable;
    }
    public void RestoreColliders()
    {
        for (int i = 0; i < rootColliders.Length; i++)
        {
            rootColliders[i].enabled = rootCollidersState[i];
        }
    }


    IEnumerator KillTask()
    {
        actor.ObjectInstance.activityCullingEnabled = false;
        // Root colliders go off and the linked rigidbody becomes kinematic while PuppetMaster runs
        // in Active mode.
        EnableColliders(false);
        puppet.mode = PuppetMaster.Mode.Active;
        puppet.enableStoreTargetMappedState = false;
        puppet.gameObject.SetActive(true);
        OutcastBridge.SetMecanimFlags(actor.pOActor, 1);

        yield return null;
		puppet.Kill(stateSettings);
        yield return null;


		float startTime = Time.time;
		float lastTimeVisible = startTime;
		// Runs once per frame until the body is hidden. While visible, the puppet freezes if it is
		// farther than 3 units from the cutter and more than 6 seconds have passed, and it returns
		// to Dead if it is closer than 2 units. Between 2 and 3 units its state stays as it was.
		// Example: visible at 2.5 units after 8 seconds changes nothing.
		while (true)
        {
            // safe guard for cutter
            if (actor != Actor.Cutter)
            {
                float distanceWithCutter = Vector3.Distance(Actor.Cutter.transform.position, actor.transform.position);
                if (actor.ObjectInstance.renderer.isVisible)
                {
                    lastTimeVisible = Time.time;
                    if (distanceWithCutter > distanceBeforeFreezing && Time.time - startTime > delayBeforeFreezing)
                    {
                        puppet.state = PuppetMaster.State.Frozen;
                    }
                    else if (distanceWithCutter < distanceBeforeFreezing - 1)
                    {
                        puppet.state = PuppetMaster.State.Dead;
                    }
                }
                else
                {
                    // After more than 10 seconds unseen and more than 20 units away, the actor's
                    // root container is deactivated and the coroutine ends. Otherwise, once 6
                    // seconds have passed since the start, it freezes whatever the distance.
                    if (Time.time - lastTimeVisible > invisibleDelayBeforeDisabling && distanceWithCutter > distanceBeforeDisabling)
                    {
                        actor.ObjectInstance.rootContainer.gameObject.SetActive(false);
                        break;
                    }
                    else if (Time.time - startTime > delayBeforeFreezing)
                    {
                        puppet.state = PuppetMaster.State.Frozen;
                    }
                }
            }
			yield return null;
		}
    }

    IEnumerator DeactivateAfterDelay(float delay)
    {
        yield return null;
        yield return new WaitForSeconds(delay);
        puppet.gameObject.SetActive(false);
    }


    // Disable the gameobject as soon as initiation is done
    void OnPostInitiate()
    {
        puppet.gameObject.SetActive(false);
    }
}
