/*
 * Keeps the child particle systems emitting while plugin updates arrive and stops them once 0.2
 * seconds pass without one: UpdateFromPlugin stamps the time and Update checks it.
 */
using UnityEngine;

// A geyser created by the plugin: it spouts (its particles emit) while the plugin keeps sending it updates.
public class Geyser : MonoBehaviour
{
    private const float SpoutTimeout = 0.2f;

    private ParticleSystem[] mParticles;
    private float mLastUpdateTime = float.MinValue;
    /// <summary>
    /// Starts true so that Awake's SetSpouting(false) is not skipped and really turns emission off.
    /// </summary>
    private bool mSpouting = true;

    private void Awake()
    {
        mParticles = GetComponentsInChildren<ParticleSystem>();
        SetSpouting(false);
    }

    public void UpdateFromPlugin(ref OutcastBridge.cmdGeysersUpdate update)
    {
        mLastUpdateTime = Time.time;
        SetSpouting(true);
    }

    private void Update()
    {
        if (Time.time - mLastUpdateTime > SpoutTimeout)
            SetSpouting(false);
    }

    private void SetSpouting(bool spouting)
    {
        if (spouting == mSpouting)
            return;
        mSpouting = spouting;
        foreach (ParticleSystem particles in mParticles)
            particles.enableEmission = spouting;
    }
}
