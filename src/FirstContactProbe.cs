using UnityEngine;

// The probe of the first-contact cutscene: its Animator plays the warm-up, then the launch.
public class FirstContactProbe : MonoBehaviour
{
    public static FirstContactProbe Instance;

    private Animator mAnimator;

    private void Awake()
    {
        Instance = this;
        mAnimator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    public void WarnUp()
    {
        if (mAnimator)
            mAnimator.SetTrigger("WarnUp");
    }

    public void Launch()
    {
        if (mAnimator)
            mAnimator.SetTrigger("Launch");
    }
}
