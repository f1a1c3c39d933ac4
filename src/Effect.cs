/*
 * Base class for spawned effects. A lazily built Root transform groups all instances. Each effect
 * destroys itself when its particle system dies, when AutoDestroyAfter seconds have passed, or, if
 * flagged, when a cinematic ends.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    public bool      ParentToEffects = true;
    public bool      AutoDestroyWhenParticleSystemDie = true;
    public float     AutoDestroyAfter = 10.0f;
    public bool      AutoDestroyWhenCinematicEnd;

    private static Transform mRoot;

    private float       mStartTime;
    private ParticleSystem  mParticleSystem;
    public static Transform Root
    {
        get
        {
            if (mRoot == null)
            {
                mRoot = new GameObject("Effects Instances").transform;
                // If there is no bridge instance, the root stays at the top level of the scene.
                if (OutcastBridge.Instance)
                    mRoot.parent = OutcastBridge.Instance.NonResidentInstancesRoot.transform;
            }

		    return mRoot;
        }
    }

	private void Awake()
	{
        mParticleSystem = GetComponentInChildren<ParticleSystem>();

        if (ParentToEffects)
            transform.SetParent(Root);
	    mStartTime = Time.time;

	    if (AutoDestroyWhenCinematicEnd)
	        Cameraman.OnShowCinematicEvent += OnShowCinematicEvent;
	}

	private void OnDestroy()
	{
	    if (AutoDestroyWhenCinematicEnd)
	        Cameraman.OnShowCinematicEvent -= OnShowCinematicEvent;
	}

	private void OnShowCinematicEvent(bool show)
	{
	    if (!show)
	        Destroy(gameObject);
	}

	private void Update()
	{
        // While paused in fly mode nothing is destroyed, but age still counts from Awake. An
        // expired effect is therefore destroyed on the first unpaused frame.
        if (Cameraman.Instance!=null && !Cameraman.Instance.IsPausedInFlyMode)
        {
            if ((AutoDestroyWhenParticleSystemDie && mParticleSystem != null && !mParticleSystem.IsAlive()) // destroy when particle system stop emitting
                ||
                ((AutoDestroyAfter > 0.0f) && (Time.time - mStartTime > AutoDestroyAfter)) // work as a Buffer (lifetime component)
                )
                Destroy(gameObject);
        }
	}
}
