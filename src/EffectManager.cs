/*
 * Turns effect commands into prefab spawns, camera reactions and long-lived effect objects.
 * SpawnEffect switches on the descriptor's effect type and spawns the matching prefab at the
 * descriptor's position. For some types it first moves the point onto nearby static geometry with
 * AdjustImpactPoint, attaches the effect to an actor, prop or bone, or calls the camera and scene
 * singletons. Geysers and Torsh objects are created, updated and destroyed by integer id through
 * two dictionaries. Awake must run before any other call, because it sets the static Instance, the
 * dictionaries and the layer mask that the impact raycasts use.
 */
using System.Collections.Generic;

using UnityEngine;

using ADAOPS;

using static OutcastBridge;

public class EffectManager : MonoBehaviour
{
    public GameObject SimpleImpactWithHolePrefab;
    public GameObject SimpleImpactPrefab;

    public GameObject TracerGunImpactWithHolePrefab;
    public GameObject TracerGunImpactPrefab;

    public GameObject ActorHitPrefab;
    public GameObject ActorDeathPrefab;

    public GameObject TalanBulletImpactPrefab;

    /// <summary>
    /// Indexed by WeaponManager.Instance.CurrentPlayerWeaponLevel, so it needs one entry for every
    /// weapon level the player can reach.
    /// </summary>
    public GameObject[] PerforatorBulletImpactPrefabs;
    public GameObject LazerBulletImpactPrefab;

    public GameObject SmoketPrefab;
    public GameObject FirePrefab;
    public GameObject GrenadeGunImpactPrefabt;
    /// <summary>
    /// Indexed by the current player weapon level in the same way as PerforatorBulletImpactPrefabs.
    /// </summary>
    public GameObject[] BoomerGunImpactPrefabs;
    public GameObject BigCrumbsPrefab;
    public GameObject SmallCrumbsPrefab;

    public GameObject FlamePrefab;

    /// <summary>
    /// Indexed directly by descriptor.effectSubType when a Gaz effect is spawned.
    /// </summary>
    public GameObject[] GazPrefabs;

    /// <summary>
    /// TorshCreate picks from this array by size, so it needs four entries, from index 0 for the
    /// smallest up to index 3 for sizes of 4.5 and above.
    /// </summary>
    public GameObject[] TorshPrefabs;

    public GameObject SplashMudPrefab;
    public GameObject SplashWalkMudPrefab;
    public GameObject SplashPrefab;

    public GameObject SplashSwimPrefab;

    public GameObject ExplosionPrefab;

    public GameObject BodyTransitionEffectPrefab;
    public GameObject PropDesintegrationEffectPrefab;

    public GameObject BublesPrefabs;

    public GameObject ObjectExplosionPrefabs;

    public GameObject HealingEffectPrefabs;
    public GameObject HealedEffectPrefabs;

    public GameObject EnterPortalEffectPrefabs;

    public GameObject DisolveEffectPrefabs;
    public GameObject SmallDisolveEffectPrefabs;

    public GameObject DiggingEffectPrefabs;

    public GameObject PunchImpactEffectPrefabs;

    public GameObject GeyserPrefabs;

    public GameObject LavaPrefabs;

    public GameObject ShieldPrefab;

    public GameObject CactusWarningPrefab;
    public GameObject CactusExplodePrefab;

    public GameObject DartExplodePrefab;

    public GameObject BrokenMachinePrefab;

    public GameObject DustBigPrefab;
    public GameObject DustBigLongPrefab;
    public GameObject DustSmallPrefab;

    public GameObject LootAppearPrefab;

    public GameObject KarkitPoisonPrefab;

    public GameObject RockEsplodePrefab;

    public GameObject FishBitBloodPrefab;

    public GameObject DeathGhostPrefab;

    public GameObject SharkBloodPrefab;
    public GameObject ZeedogSpitImpactPrefab;

    public GameObject MushroomExplosionPrefab;

    public GameObject WhellSplashPrefab;

    public GameObject XueBulletPrefab;

    public GameObject PalaceBlatsPrefab;
    public GameObject PalaceFinalBlatsPrefab;

    public GameObject CinematicGeyzerPrefab;

    /// <summary>
    /// SetEssenceColor picks one of these four colours from the drama flags. FireEssenceColor is
    /// also the fallback when no earth, water or wind bit is set.
    /// </summary>
    public Color EarthEssenceColor;
    public Color WaterEssenceColor;
    public Color AirEssenceColor;
    public Color FireEssenceColor;

    public Material BurnsDecal;

    public Material InvisibilityMaterial;
    public Material HoloCharactersMaterial;
    
    /// <summary>
    /// Kept out of Unity serialization, so it is neither saved with the scene nor shown in the
    /// Inspector, and it starts false.
    /// </summary>
    [System.NonSerialized]
    public bool ElectricBarrierActive;

    /// <summary>
    /// Set in Awake. If there is more than one EffectManager, the last one to wake is the one kept
    /// here.
    /// </summary>
    public static EffectManager Instance;

    /// <summary>
    /// Time of the last boomer explosion that was actually spawned. Because it starts at zero,
    /// boomer explosions during the first half second of play time are skipped.
    /// </summary>
    float mLastBoomerImpactTime = 0f;

    /// <summary>
    /// Keyed by the ids passed to the create calls. Later update, activate and destroy calls must
    /// use the same id.
    /// </summary>
    Dictionary<int, Geyser> mGeysers;
    Dictionary<int, GameObject> mTorshes;

    /// <summary>
    /// Static-environment layers shared by the decal prefab and by the raycast in
    /// AdjustImpactPoint.
    /// </summary>
    LayerMask mDecaLayerMask;

    void Awake()
    {
        Instance = this;
        mGeysers = new Dictionary<int, Geyser>();
        mTorshes = new Dictionary<int, GameObject>();

        // Decals
        mDecaLayerMask = LayerMask.GetMask("Static Environment - far clipping",
                                            "Static Environment - medium clipping",
                                            "Static Environment - close clipping",
                                            "Static Environment - very close clipping",
                                            "Static Environment - ignored by carts",
                                            "Static Environment - indoor");
        // Gives the decal prefab the same layers, so decals land only on surfaces that the impact
        // raycast can also hit.
        GetComponent<DecalInGameManager>().decalPrefab.affectedLayers = mDecaLayerMask;
    }

    // Main dqta update
    public void SpawnEffect(ref cmdEffectSpawn descriptor, int parentId)
    {
        // Effect types not listed fall through to default and produce nothing.
        switch(descriptor.effectType)
        {
        case EffectTypes.SimpleGunBulletImpact:
            InstanciateSimpleOrTracerGunImpact(ref descriptor, parentId,
                                        SimpleImpactWithHolePrefab, SimpleImpactPrefab);
            break;

        case EffectTypes.TracerGunBulletImpact:
            InstanciateSimpleOrTracerGunImpact(ref descriptor, parentId,
                TracerGunImpactWithHolePrefab, TracerGunImpactPrefab);
            break;

        case EffectTypes.PerforatorGunBulletImpact:
            // The impact is pulled one unit back toward the camera, so it is not buried in the
            // surface it hit.
            Object.Instantiate(PerforatorBulletImpactPrefabs[WeaponManager.Instance.CurrentPlayerWeaponLevel], descriptor.position - Cameraman.Instance.Camera.transform.forward * 1f, Quaternion.identity);

            RaycastHit raycastHit;

            // Smoke, crumbs and a shake of 1 are added only when the hit is not on an actor and
            // the raycast finds static geometry. The successful raycast has already moved the
            // position and set the rotation that the smoke and crumbs then use.
            if (descriptor.supportEnvironmentType != EffectSupportEnvironmentTypes.OnActor
                && AdjustImpactPoint(ref descriptor, out raycastHit))
            {
                Object.Instantiate(SmoketPrefab, descriptor.position, descriptor.rotation);
                Object.Instantiate(SmallCrumbsPrefab, descriptor.position, descriptor.rotation);
                Cameraman.Instance.ShakingNumber = 1;
            }
            break;

        case EffectTypes.Explosion:
            Object.Instantiate(ExplosionPrefab, descriptor.position, Quaternion.LookRotation(Vector3.up));
            // The ray is cast straight down through the explosion point. Only if it finds ground
            // is fire left 0.3 units below the adjusted point, and the fire is destroyed after 10
            // seconds. The shake always applies: at weapon level 2 it is 3 + 2 = 5.
            if (AdjustImpactPoint(ref descriptor, Vector3.up, out raycastHit))
            {
                GameObject fire = Object.Instantiate(FirePrefab, descriptor.position + Vector3.down * 0.3f, descriptor.rotation);
                Object.Destroy(fire, 10.0f);
            }
            Cameraman.Instance.ShakingNumber = 3 + WeaponManager.Instance.CurrentPlayerWeaponLevel;
            break;

        case EffectTypes.BoomerExplosion:
            // Spawns at most one boomer explosion per half second. With impacts at 1.0 s, 1.3 s
            // and 1.6 s, the first spawns, the second is skipped (0.3 apart), and the third spawns
            // (0.6 after the last one spawned).
            if (Time.time - mLastBoomerImpactTime > 0.5f)            
            {
                mLastBoomerImpactTime = Time.time;
                Object.Instantiate(BoomerGunImpactPrefabs[WeaponManager.Instance.CurrentPlayerWeaponLevel], descriptor.position, Quaternion.LookRotation(Vector3.up));
                // Crumbs appear only on landscape, while fire appears on both landscape and props.
                // No AdjustImpactPoint call is made, so the descriptor's position is used as it
                // came.
                if (descriptor.supportEnvironmentType == EffectSupportEnvironmentTypes.OnLandscape)
                {
                    Object.Instantiate(BigCrumbsPrefab, descriptor.position, Quaternion.identity);
                } 
                if (descriptor.supportEnvironmentType != EffectSupportEnvironmentTypes.OnActor)
                {
                    GameObject fire = Object.Instantiate(FirePrefab, descriptor.position + Vector3.down * 0.3f, descriptor.rotation);
                    Object.Destroy(fire, 10.0f);
                }
                Cameraman.Instance.ShakingNumber = 3 + WeaponManager.Instance.CurrentPlayerWeaponLevel;
            }
            break;

        case EffectTypes.Crumbs:
            Object.Instantiate(BigCrumbsPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.Lava:
            Object.Instantiate(LavaPrefabs, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.CactusWarning:
            Object.Instantiate(CactusWarningPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.ExplodingFruit:
        case EffectTypes.CactusExplode:
            Object.Instantiate(CactusExplodePrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.SarbacanBulletImpact:
        case EffectTypes.DartImpact:
            Object.Instantiate(DartExplodePrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.ObjectExplosion:
            Object.Instantiate(ObjectExplosionPrefabs, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.RockVentiraidExplode:
            Object.Instantiate(RockEsplodePrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.BrokenMachine:
            Object.Instantiate(BrokenMachinePrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.WhellSplash:
            Object.Instantiate(WhellSplashPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.Gaz:
            // effectSubType selects which gas prefab is used, so it must be a valid index into
            // GazPrefabs.
            Object.Instantiate(GazPrefabs[descriptor.effectSubType], descriptor.position, descriptor.rotation);
            break;

        case EffectTypes.FishBitBlood:
            Object.Instantiate(FishBitBloodPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.DyingEssence:
            GameObject dyingEssence = Object.Instantiate(ActorDeathPrefab, descriptor.position, Quaternion.identity);
            // A negative parentId, or an id with no object behind it, leaves the essence at its
            // world position with no parent.
            if (parentId >= 0 && OutcastBridge.Instance.GetObjectInstance(parentId) != null)
            {
                Actor actor = OutcastBridge.Instance.GetObjectInstance(parentId).transform.GetComponentInParent<Actor>();
                if (actor != null && actor.HeadTransform != null)
                {
                    dyingEssence.transform.SetParent(actor.HeadTransform, false);
                }
            }
            SetEssenceColor(dyingEssence, ref descriptor);
            // Bit 1 of effectSubType asks for a ghost. The same value is also read as drama flags
            // by SetEssenceColor. The ghost is placed where the essence now is and its light takes
            // the same colour.
            if ((descriptor.effectSubType & 1) != 0)
            {
                GameObject ghost = Object.Instantiate(DeathGhostPrefab, dyingEssence.transform.position, Quaternion.identity);
                Color c = SetEssenceColor(ghost, ref descriptor);
                ghost.GetComponentInChildren<Light>().color = c;
            }
            break;

        case EffectTypes.ClawGunBulletImpact:
        case EffectTypes.DrillGunBulletImpact:
        case EffectTypes.ScytheGunBulletImpact:
            // Only an on-actor hit with no CutterHologram shakes the camera, flashes blur and
            // shows the cutter's shield. The impact position is snapped to the shield before the
            // impact prefab is spawned, so the spark appears on the shield.
            if (descriptor.supportEnvironmentType == EffectSupportEnvironmentTypes.OnActor
                && CutterHologram.Instance == null)
            {
                Cameraman.Instance.ShakingNumber = 2;
                Cameraman.Instance.BlurFlash = true;
                Actor.Cutter.LinkedShield.Show();
                descriptor.position = Actor.Cutter.LinkedShield.Snap(descriptor.position);
            }
            Object.Instantiate(TalanBulletImpactPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.GrenadeGunBulletImpact:
            Object.Instantiate(GrenadeGunImpactPrefabt, descriptor.position, Quaternion.identity);
            if (descriptor.supportEnvironmentType == EffectSupportEnvironmentTypes.OnActor
                && CutterHologram.Instance == null)
            {
                // Same on-actor and no-hologram condition as the cutter weapons above, but only
                // the shake applies here.
                Cameraman.Instance.ShakingNumber = 2;
            }
            break;

        case EffectTypes.LazerGunBulletImpact:
            Object.Instantiate(LazerBulletImpactPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.Flash:
            Cameraman.Instance.Flash();
            break;


        case EffectTypes.Dust:
            // The Big size type uses the big dust prefab. Every other size falls back to the small
            // one.
            Object.Instantiate(descriptor.sizeType == EffectSizeType.Big? DustBigPrefab:DustSmallPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.DustLong:
            Object.Instantiate(DustBigLongPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.LootAppear:
            GameObject lootEffect = Object.Instantiate(LootAppearPrefab, descriptor.position, Quaternion.identity);
            // Sub-type 1 makes the effect persistent: the first such effect for a prop is stored
            // on the prop and set to loop. Later ones while the prop already has a LootEffect play
            // once and are not stored.
            if (descriptor.effectSubType == 1) // continue effect
            {
                Prop lootProp = OutcastBridge.Instance.GetObjectInstance(parentId).prop;
                if (lootProp.LootEffect == null)
                {
                    lootProp.LootEffect = lootEffect;

                    ParticleSystem.MainModule main = lootEffect.GetComponent<ParticleSystem>().main;
                    main.loop = true;
                }
            }
            break;

        case EffectTypes.KrakitVenom:
            // The venom takes the holder's rotation and is parented to it, so it follows the
            // holder as it moves.
            Transform teethHolder = OutcastBridge.Instance.GetObjectInstance(parentId).transform;
            GameObject teethPoison = Object.Instantiate(KarkitPoisonPrefab, descriptor.position, teethHolder.rotation);
            teethPoison.transform.parent = teethHolder;
            break;

        case EffectTypes.SharkBlood:
            Object.Instantiate(SharkBloodPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.ZeedogSpitImpact:
            Object.Instantiate(ZeedogSpitImpactPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.MusroomExplosion:
            Object.Instantiate(MushroomExplosionPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.RemoteRemoteControl:
            Object.Instantiate(PropDesintegrationEffectPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.XueBullet:
            Object.Instantiate(XueBulletPrefab, descriptor.position, Quaternion.identity);
            break;

        case EffectTypes.XuePalaceSink:
            // These cases spawn no prefab. They only forward to the palace and probe singletons.
            PalaceSinking.Instance.Sink();
            break;

        case EffectTypes.XuePalaceColapse:
            PalaceSinking.Instance.Colapse();
            break;

        case EffectTypes.XuePalaceExplosion:
            Object.Instantiate(PalaceBlatsPrefab, descriptor.position, Quaternion.LookRotation(Vector3.up));
            break;

        case EffectTypes.XuePalaceFinalExplosion:
            Object.Instantiate(PalaceFinalBlatsPrefab, descriptor.position, Quaternion.LookRotation(Vector3.up));
            break;

        case EffectTypes.ProbeWarning:
            FirstContactProbe.Instance.WarnUp();
            break;

        case EffectTypes.ProbeLaunch:
            FirstContactProbe.Instance.Launch();
            break;

        case EffectTypes.CinematicGeyser:
            Object.Instantiate(CinematicGeyzerPrefab, descriptor.position, Quaternion.identity);
            break;

        default:
            break;
        }
    }

    // Utility functions
    public void InstanciateSimpleOrTracerGunImpact(ref cmdEffectSpawn descriptor, int parentId, GameObject OnLandscapePrefab, GameObject OnPropPrefab)
    {
        // A landscape hit uses the "with hole" prefab only when the raycast confirms static
        // geometry, and otherwise falls back to the plain prefab at the unadjusted point. Props
        // always get the plain prefab. Supports other than these three cases produce nothing.
        switch (descriptor.supportEnvironmentType)
        {
            case EffectSupportEnvironmentTypes.OnLandscape:
                RaycastHit raycastHit;
                    
                bool impactOnLandscape = AdjustImpactPoint(ref descriptor, out raycastHit);

                Object.Instantiate(impactOnLandscape ? OnLandscapePrefab : OnPropPrefab, descriptor.position, descriptor.rotation);
                break;

            case EffectSupportEnvironmentTypes.OnProp:
                Object.Instantiate(OnPropPrefab, descriptor.position, descriptor.rotation);
                break;

            case EffectSupportEnvironmentTypes.OnActor:
                if (parentId != -1)
                {
					// Hits on an unknown actor (-1) or a dead actor spawn nothing.
					Actor actor = OutcastBridge.Instance.GetObjectInstance(parentId).actor;
					if (actor != null && actor.IsDead == false)
					{
                    	// The hit faces either the camera's right or its left, chosen at random,
                    	// so repeated hits do not all look the same.
                    	descriptor.rotation = Quaternion.LookRotation(Cameraman.Instance.transform.right * (Random.value > 0.5f? 1.0f : -1.0f));

                    	GameObject hit = Object.Instantiate(ActorHitPrefab, descriptor.position, descriptor.rotation);
						
						// Search for the closest bone transform
						List<Transform> allChildTransforms = new List<Transform>();
						Utilities.ListAllChildTransforms(actor.transform, allChildTransforms);
						// Squared distances keep the same order as real distances without a square
						// root. Ties keep the first transform found.
						float minSqDist = float.MaxValue;
						Transform actorBoneTransform = null;
						foreach(Transform boneTransform in allChildTransforms)
						{
							float sqDist = (descriptor.position - boneTransform.position).sqrMagnitude;
							if (sqDist < minSqDist)
							{
								minSqDist = sqDist;
								actorBoneTransform = boneTransform;
							}
						}

                   	 	// Parenting to the nearest bone and zeroing the local position snaps the
                   	 	// hit onto that bone, so it moves with the animation.
                   	 	hit.transform.parent = actorBoneTransform;
                    	hit.transform.localPosition = Vector3.zero;

                    	SetEssenceColor(hit, ref descriptor);
					}
                }

                break;
        }
    }

    public Color SetEssenceColor(GameObject effectGameObject, ref cmdEffectSpawn descriptor)
    {
        // effectSubType carries ActorDramaFlags bits for the essence effects.
        return SetEssenceColor(effectGameObject, (ActorDramaFlags)descriptor.effectSubType);
    }

    public Color SetEssenceColor(GameObject effectGameObject, ActorDramaFlags dramaFlags)
    {
        ParticleSystem ps = effectGameObject.GetComponentInChildren<ParticleSystem>();

        Color color;

        // The checks run in order: earth, then water, then wind, then fire as the default. For
        // example, flags with both water and wind set give WaterEssenceColor, and zero flags give
        // FireEssenceColor.
        if ((dramaFlags & ActorDramaFlags.EarthEssence) != 0)
        {            
            color = EarthEssenceColor;
        }
        else if ((dramaFlags & ActorDramaFlags.WateEssence) != 0)
        {
            color = WaterEssenceColor;
        }
        else if ((dramaFlags & ActorDramaFlags.WindEssence) != 0)
        {
            color = AirEssenceColor;
        }
        else
        {
            color = FireEssenceColor;
        }

        // Only the first ParticleSystem found in the hierarchy is tinted. The chosen colour is
        // returned so that callers can match lights to it.
        ps.startColor = color;

        return color;
    }

    public bool AdjustImpactPoint(ref cmdEffectSpawn descriptor, out RaycastHit raycastHit)
    {
        Vector3 rotationAxis;
        float rotationAngle;

        // The axis of the rotation's angle-axis form is used as the ray direction. The angle is
        // ignored.
        descriptor.rotation.ToAngleAxis(out rotationAngle, out rotationAxis);

        return AdjustImpactPoint(ref descriptor, rotationAxis, out raycastHit);
    }

    public bool AdjustImpactPoint(ref cmdEffectSpawn descriptor, Vector3 direction, out RaycastHit raycastHit)
    {
        // The ray starts 0.8 units along the direction and travels 1.6 units back, so it covers
        // ±0.8 around the point. For a point at (0,1,0) with an up direction, it runs from
        // (0,1.8,0) down to (0,0.2,0).
        bool impactOnLandscape = Physics.Raycast(descriptor.position + direction * 0.8f, -direction, out raycastHit, 1.6f, mDecaLayerMask);

        if (impactOnLandscape)
        {
            // Lifting the point 0.02 units along the surface normal keeps the effect off the
            // surface. The rotation is turned to face out of the surface.
            descriptor.position = raycastHit.point + raycastHit.normal * 0.02f;
            descriptor.rotation = Quaternion.LookRotation(raycastHit.normal);
        }

        return impactOnLandscape;
    }

    // Geysers
    public void GeysersCreate(int id, ref cmdGeysersCreate descriptor)
    {
        // Dictionary.Add throws if the id is already present, so each id must be destroyed before
        // it is created again.
        mGeysers.Add(id, GameObject.Instantiate(GeyserPrefabs, descriptor.pos, Quaternion.identity).GetComponent<Geyser>());
    }

    public void GeysersUpdate(int id, ref cmdGeysersUpdate update)
    {
        // The indexer throws for an id that was never created or was already destroyed.
        mGeysers[id].UpdateFromPlugin(ref update);
    }

    public void GeysersDestory(int id)
    {
        // The GameObject is destroyed before the entry is removed, so no geyser is left in the
        // scene without a dictionary entry.
        GameObject.Destroy(mGeysers[id].gameObject);
        mGeysers.Remove(id);
    }

    // Torsh
    public void TorshCreate(int id, ref cmdTorshCreate descriptor)
    {
        int prefabIndex;
        // The size thresholds are 1.5, 3.0 and 4.5. For example, size 3.2 picks index 2, size 1.0
        // picks index 0, and size 6 picks index 3.
        if (descriptor.size >= 4.5f)
        {
            prefabIndex = 3;
        }
        else if (descriptor.size >= 3.0f)
        {
            prefabIndex = 2;
        }
        else if (descriptor.size >= 1.5f)
        {
            prefabIndex = 1;
        }
        else
        {
            prefabIndex = 0;
        }

        GameObject go = GameObject.Instantiate(TorshPrefabs[prefabIndex], descriptor.pos, Quaternion.identity);

        mTorshes.Add(id, go);
    }

    public void TorshDestroy(int id)
    {
        GameObject.Destroy(mTorshes[id]);
        mTorshes.Remove(id);
    }

    public void TorshActivate(int id, bool active)
    {
        // Enable or disable all ParticleSystems
        foreach(ParticleSystem ps in mTorshes[id].GetComponentsInChildren<ParticleSystem>())
        {
            // Turning emission off stops new particles only. Particles already alive finish their
            // lifetime.
            ParticleSystem.EmissionModule emm = ps.emission;
            emm.enabled = active;
        }

        // Light
        Light light = mTorshes[id].GetComponentInChildren<Light>();
        // The light and the audio source are optional in the Torsh prefab and are toggled only
        // when present.
        if (light != null)
        {
            light.enabled = active;
        }

        // Sound
        AudioSource source = mTorshes[id].GetComponentInChildren<AudioSource>();

        if (source != null)
        {
            source.enabled = active;
        }
    }
}
