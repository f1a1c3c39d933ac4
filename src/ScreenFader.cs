/*
 * A singleton component that fades a ScreenOverlay image effect as a coroutine. FadeOut moves
 * intensity toward 1 and FadeIn toward 0 over a given time. Two static flags coordinate
 * overlapping calls: a new fade sets stopAllRequest, waits for the running fade to exit, and then
 * runs its own.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System.Collections;

public class ScreenFader : MonoBehaviour 
{
	public static ScreenFader Instance;
    public static ScreenOverlay screenOverlay;

    public static bool stopAllRequest = false;
    public static bool fadingInProgress = false;

	void Awake()
	{
		Instance = this;
        screenOverlay = GetComponent<ScreenOverlay>();
        screenOverlay.enabled = true;

		DontDestroyOnLoad(Instance);
	}

    public IEnumerator FadeIn(float time)
    {
        return (Fading(0.0f, time));
    }

    public IEnumerator FadeOut(float time)
    {
        return (Fading(1.0f, time));
    }

    public IEnumerator Fading(float target, float time)
    {
        if (fadingInProgress)
        {
            stopAllRequest = true;
            while (fadingInProgress)
                yield return 0;
            stopAllRequest = false;
        }
        fadingInProgress = true;

        if (time > 0.0f)
        {
            screenOverlay.enabled = true;
            while (Mathf.Abs(screenOverlay.intensity - target) > Mathf.Epsilon)
            {
                if (stopAllRequest) break;
                screenOverlay.enabled = true;
                // The step is deltaTime/time, so the whole 0–1 range takes `time` seconds; with
                // time 0.5 at 60 fps, each frame moves about 0.033.
                screenOverlay.intensity = Mathf.MoveTowards(screenOverlay.intensity, target, Time.deltaTime / time);
                yield return 0;
            }
        }

        // An interrupted fade leaves intensity where it stopped, and the waiting fade continues
        // from there.
        if (!stopAllRequest) {
            screenOverlay.intensity = target;
        }
        // The overlay stays enabled unless the target is exactly 0, so a finished fade-out keeps
        // the screen covered.
        screenOverlay.enabled = (target == 0.0f) ? false : true;
        stopAllRequest = false;
        fadingInProgress = false;
    }
}
