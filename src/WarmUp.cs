/*
 * Runs a short frame countdown after a world loads. OnWorldLoaded activates the object, sets
 * WarmingUp and starts the countdown. Update then counts down, fires the static OnWarmupEndEvent
 * one frame before the end, and on the last frame deactivates itself, hides the registration roots
 * found by name, disables every actor under the bridge's actor root and clears WarmingUp. Memory
 * snapshots are dumped at the start, the end and on completion.
 */
using System;
using UnityEngine;

public class WarmUp : MonoBehaviour {

	public static WarmUp Instance;

	[System.NonSerialized]
	public bool WarmingUp;
	private int mFrameDecounter;
	/// <summary>
	/// With 4, Update counts 3, 2, then 1 (event fires), then 0 (teardown), so teardown runs on the
	/// fourth Update after OnWorldLoaded.
	/// </summary>
	private const int NumberOfWamingUpFrames = 4;

    public delegate void OnWarmupEnd();
    public static event OnWarmupEnd OnWarmupEndEvent;

	void Awake(){
		Instance = this;
	}

	public void OnWorldLoaded(){
		gameObject.SetActive(true);
		WarmingUp  = true;
		mFrameDecounter = NumberOfWamingUpFrames;
        MemorySnapshot.Dump("WarmUp started", false);
	}

	void Update(){
		if ( mFrameDecounter > 0 ){
			mFrameDecounter --;

            // Fired one frame before teardown, while the actors are still enabled.
            if (mFrameDecounter == 1) {

                if (OnWarmupEndEvent != null) {
                    OnWarmupEndEvent();
                }
            }
            else if (mFrameDecounter == 0)
            {
                MemorySnapshot.Dump("WarmUp ending", false);
                // Deactivating stops further Update calls until OnWorldLoaded activates the object
                // again; the rest of this call still runs.
                gameObject.SetActive(false);

                //deactivate duplicates
                var go = GameObject.Find("PropsToRegister");
                if (go != null)
                {
                    go.SetActive(false);
                }
                go = GameObject.Find("CharactersToRegister");
                if (go != null)
                {
                    go.SetActive(false);
                }

                // diable all actors
                foreach (Transform child in OutcastBridge.Instance.ActorsInstancesRoot.transform)
                {
                    // Takes the first Actor found on the child itself or any of its descendants.
                    Actor a = child.GetComponentInChildren<Actor>();
                    if (a)
                    {
                        a.Enable(false);
                    }
                }

                WarmingUp = false;
                MemorySnapshot.Dump("WarmUp done", false);
            }
		}

	}
    /// <summary>
    /// Raises the same event on demand, apart from the countdown and without needing an instance.
    /// </summary>
    public static void TriggerOnWarmupEvent()
    {
        if (OnWarmupEndEvent != null)
        {
            OnWarmupEndEvent();
        }
    }
}
