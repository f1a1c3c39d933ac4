/*
 * Shows one hologram at a time, fades it in and out, and plays its walking animation when it
 * moves. The plugin init callback starts a 0.5 s delay before the fade-in, and the
 * imminent-destruction callback starts the fade-out. Update moves a single alpha value toward the
 * current target and writes it to every material.
 */
using UnityEngine;

public class CutterHologram : MonoBehaviour
{
    private static readonly int WalkingId = Animator.StringToHash("Walking");

    private const float FadeSpeed = 2.0f;

    public static CutterHologram Instance;

    private Renderer mRenderer;
    private Animator mAnimator;

    private float mAlphaTarget;
    private float mCurrentAlpha;

    /// <summary>
    /// Zero means no fade-in is pending. OnInitalizedByPlugin sets it, and Update clears it once
    /// the 0.5 s delay has passed.
    /// </summary>
    private float mStartTime;

    private Vector3 mLastPostion;

    private void Start()
    {
        mRenderer = GetComponent<Renderer>();
        mAnimator = GetComponent<Animator>();
        SetdFade(0);
        mLastPostion = transform.position;

        var col = GetComponent<Collider>();
        if(col != null)
        {
            col.enabled = false;
        }
    }

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        Instance = null;
    }

    private void OnInitalizedByPlugin(Actor actor)
    {
        mStartTime = Time.time;
        // At FadeSpeed 2, a fade from 1 to 0 takes 0.5 s, which fits within this 1.0 delay.
        actor.ObjectInstance.destructionDelay = 1.0f;
    }

    private void Update()
    {
        if(mStartTime != 0.0f)
        {
            if(Time.time - mStartTime > 0.5f)
            {
                mStartTime = 0.0f;
                mAlphaTarget = 1.0f;
            }
        }

        mCurrentAlpha = Mathf.MoveTowards(mCurrentAlpha, mAlphaTarget, Time.deltaTime * FadeSpeed);

        SetdFade(mCurrentAlpha);

        float speed = Time.deltaTime * 0.5f;
        // The hologram counts as walking if it moved more than 0.5 units per second. For a 0.02 s
        // frame, that is a threshold of 0.01 units.
        mAnimator.SetBool(WalkingId, (mLastPostion - transform.position).sqrMagnitude > speed * speed);
        mLastPostion = transform.position;
    }

    private void OnImminentDestruction()
    {
        mAlphaTarget = 0.0f;
    }

    private void SetdFade(float alpha)
    {
        // sharedMaterials are the material assets themselves, so every renderer that uses them
        // sees the same _Fade value.
        foreach(Material mat in mRenderer.sharedMaterials)
        {
            mat.SetFloat("_Fade", alpha);
        }
    }
}
