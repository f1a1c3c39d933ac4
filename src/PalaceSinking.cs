/*
 * Drives the palace's Animator with its "Sink" and "Colapse" triggers and publishes, through
 * static IsCollapsing, whether Colapse has been called; Awake and the destruction of the current
 * instance reset it to false.
 */
using UnityEngine;

// The Xue palace of the cutscene: its Animator plays the sinking, then the collapse.
public class PalaceSinking : MonoBehaviour
{
    public static PalaceSinking Instance;

    public static bool IsCollapsing;

    private Animator mAnimator;

    private void Awake()
    {
        Instance = this;
        IsCollapsing = false;
        mAnimator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            IsCollapsing = false;
        }
    }

    public void Sink()
    {
        if (mAnimator)
            mAnimator.SetTrigger("Sink");
    }

    public void Colapse()
    {
        IsCollapsing = true;
        if (mAnimator)
            mAnimator.SetTrigger("Colapse");
    }
}
