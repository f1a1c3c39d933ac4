/*
 * Plays a two-phase portal effect on TeleportedGameObject. In the first 0.3 seconds, the tint of a
 * shared effect material ramps up from black. At full strength the target is either hidden or has
 * its renderers switched to that material, and the child particle system plays. In the next 0.3
 * seconds the tint ramps back down. The object then destroys itself one second later, and for the
 * cutter the effect material is stripped back off.
 */
using UnityEngine;

public class EnterPortalEffect : Effect
{
    const float AnimationDuration = 0.3f;
    const float MaximumColor = 10.0f;

    public GameObject TeleportedGameObject;
    public bool IsTeleportingCutter;
    public bool DoNotChangeMaterials;

    /// <summary>
    /// This is the WFX_MeshMaterialEffect's material, so the tint changes reach every renderer that
    /// shares it.
    /// </summary>
    Material mSharedEffectMaterial;

    float mEffectPhaseStartTime;
    bool mEffectInPhase;
    float mEffectWeight;

    void Start()
    {
        mEffectPhaseStartTime = Time.time;
        mEffectInPhase = true;

        mSharedEffectMaterial = GetComponentInChildren<WFX_MeshMaterialEffect>().Material;
        mSharedEffectMaterial.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, 0.0f));
    }

    void Update()
    {
        // negative values are set if animation has ended but is waiting an additional delay before getting destroyed.
        if (mEffectWeight < 0.0f)
            return;

        // The weight is the elapsed share of the phase, clamped to 1. For example, 0.15 seconds
        // into a phase gives a weight of 0.5.
        mEffectWeight = Mathf.Min((Time.time - mEffectPhaseStartTime) / AnimationDuration, 1.0f);

        if (mEffectInPhase)
        {
            // The exact comparison works because Mathf.Min returns exactly 1.0 once the phase time
            // has passed.
            if (mEffectWeight == 1.0f)
            {
                ParticleSystem ps = GetComponentInChildren<ParticleSystem>();

                // end the "in" phase
                mEffectPhaseStartTime = Time.time;
                mEffectInPhase = false;

                if (IsTeleportingCutter || DoNotChangeMaterials)
                {
                    TeleportedGameObject.SetActive(false);
                }
                else
                {
                    // we are going to teleport the actor
                    foreach (Renderer renderer in TeleportedGameObject.GetComponentsInChildren<Renderer>())
                    {
                        // do this only if the mesh has no ParticleSystem attached
                        if (renderer.GetComponentInChildren<ParticleSystem>() == null)
                        {
                            // Every material slot is replaced by the effect material. Renderers
                            // that have a ParticleSystem on themselves or their children are left
                            // unchanged.
                            renderer.sharedMaterials = new Material[] { mSharedEffectMaterial };
                        }
                    }
                }

                // The cutter's particles start at half the speed used for other targets.
                ps.startSpeed = IsTeleportingCutter ? 5.0f : 10.0f;
                ps.Play();
            }
        }
        else
        {
            // In the out phase the weight is reversed, so the tint fades from 1 down to 0.
            mEffectWeight = 1.0f - mEffectWeight;

            if (mEffectWeight == 0.0f)
            {
                Destroy(gameObject, 1.0f);

                // negative values are set if animation has ended but is waiting an additional delay before getting destroyed.
                mEffectWeight = -1f;

                if (IsTeleportingCutter && !DoNotChangeMaterials)
                {
                    // remove the effect material from the cutter's renderers
                    foreach (Renderer renderer in TeleportedGameObject.GetComponentsInChildren<Renderer>())
                    {
                        // A renderer loses its last material slot only when that slot holds the
                        // effect material. All other slots are copied over in order.
                        if (renderer.sharedMaterials[renderer.sharedMaterials.Length - 1] == mSharedEffectMaterial)
                        {
                            Material[] mats = new Material[renderer.sharedMaterials.Length - 1];
                            for (int i = 0; i < renderer.sharedMaterials.Length - 1; i++)
                            {
                                mats[i] = renderer.sharedMaterials[i];
                            }
                            renderer.sharedMaterials = mats;
                        }
                    }
                }
            }
        }

        // The tint scales as (7, 5, 10, 1) times the weight, so a weight of 0.5 gives (3.5, 2.5,
        // 5, 0.5). These values go above 1 for a strong glow.
        mSharedEffectMaterial.SetColor("_TintColor", new Color(7.0f * mEffectWeight, 5.0f * mEffectWeight, MaximumColor * mEffectWeight, mEffectWeight));
    }

}
