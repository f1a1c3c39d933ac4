/*
 * Drives a flamethrower effect. Start spawns the flame particle system under the shared effects
 * root and switches it off. PostIkUpdate then copies the owner's CookerFiring flag into the
 * flame's emission and its light on every call. AimingStop forces the flame and the light off.
 */
using UnityEngine;

public class CoockerGun : Gun
{
    private const float FlameZOffset = 0.2f;

    public GameObject           FlamePrefab;
    public Light                FlameLight;

    private ParticleSystem      mFlame;
    private ParticleSystem      mFlameBlend;

    protected override void Start()
    {
        base.Start();

        // The flame is not a child of the gun, so PostIkUpdate copies the gun's position and
        // rotation into it on each call.
        mFlame = UnityEngine.Object.Instantiate(FlamePrefab, transform.position, transform.rotation).GetComponent<ParticleSystem>();
		mFlame.transform.parent = Effect.Root;
		// The child must be named exactly "Flame blend", and it is always switched on and off
		// together with the main flame.
		mFlameBlend = mFlame.transform.Find("Flame blend").GetComponent<ParticleSystem>();
        mFlame.enableEmission = false;
        mFlameBlend.enableEmission = false;

        FlameLight.intensity = 0.0f;
        FlameLight.gameObject.SetActive(false);
    }

    public override void PostIkUpdate(Actor owner)
    {
        if (mFlame)
        {
            mFlame.enableEmission = owner.CookerFiring;
            mFlameBlend.enableEmission = owner.CookerFiring;
            if (owner.CookerFiring)
            {
                var         main = mFlame.main;
                // Lifetime grows with the weapon level. For example, level 2 gives 0.8 + 0.4 * 2 =
                // 1.6 s.
                main.startLifetime = 0.8f + 0.4f * HUD.Instance.WeaponLevelNumber;
                main = mFlameBlend.main;
                main.startLifetime = 0.8f + 0.4f * HUD.Instance.WeaponLevelNumber;
            }
            mFlame.transform.position = transform.position + transform.forward * FlameZOffset;
            mFlame.transform.rotation = transform.rotation;
        }

        // Intensity moves 8 units per second, so going from 0 to 2 or back takes 0.25 s. The light
        // object stays active only while its intensity is above zero.
        FlameLight.intensity = Mathf.MoveTowards(FlameLight.intensity, owner.CookerFiring ? 2.0f : 0.0f, Time.deltaTime * 8.0f);
        FlameLight.gameObject.SetActive(FlameLight.intensity > 0.0f);
    }

    public override void AimingStop(ref OutcastBridge.cmdActorUpdate actorUpdate)
    {
        // Force flame to be turn off
        mFlame.enableEmission = false;
        mFlameBlend.enableEmission = false;

        FlameLight.intensity = 0.0f;
        FlameLight.gameObject.SetActive(false);
    }
}
