// The GameManager scene's part for the plugin's bullets, guns, props, gadgets and effects: bullet prefabs for the
// WeaponManager, prop templates under PropsToRegister (each hidden, so that only the plugin's copies wake up), the effect
// prefabs' parts the scripts read, the hologram under CharactersToRegister, and the hero's vegetation collider and eyes.
using System;
using UnityEngine;
using static OutcastHost.Build;

namespace OutcastHost
{
    /// <summary>
    /// Create is the only public method; the private steps each fill one manager or one template
    /// parent, and Guns and Bullets are read by index, so reordering either array changes which
    /// script or template each entry gets.
    /// </summary>
    public static class ArmouryScene
    {
        // The guns' templates, named after their OutcastBridge.ObjectTypes, in weapon menu order.
        public static readonly string[] Guns = { "GunClassic", "TracerGun", "DartGun", "PerforatorGun", "BoomerGun", "CoockerGun", "CrossbowGun" };

        // The bullets by OutcastBridge.BulletTypes value: the player's guns' (0-5, the cooker's is never shot), the crossbow's,
        // then the Talans' guns' (named after their impacts in EffectTypes).
        public static readonly string[] Bullets = { "GunClassicBullet", "TracerGunBullet", "DartGunBullet", "PerforatorGunBullet", "BoomerGunBullet", "CoockerGunBullet", "CrossbowGunBullet",
            "ClawGunBullet", "DrillGunBullet", "ScytheGunBullet", "GrenadeGunBullet", "LazerGunBullet" };

        /// <summary>
        /// Sets the per-level counts together: the boomer bullet's Representations,
        /// PerforatorBulletPrefabs, and both the perforator and boomer impact effect arrays all
        /// have this length.
        /// </summary>
        public const int WeaponLevels = 3;

        /// <summary>
        /// Root must carry an OutcastBridge and children named WeaponManager, EffectManager and
        /// SoundManager, and the hero template must already sit under CharactersToRegister with a
        /// BIPED/BACK/NECK/HEAD bone; any missing one makes a Find return null and the next call
        /// throw.
        /// </summary>
        public static void Create(Transform root, Transform prefabs)
        {
            OutcastBridge bridge = root.GetComponent<OutcastBridge>();
            CreateBullets(root.Find("WeaponManager").GetComponent<WeaponManager>(), prefabs);
            CreateGuns(bridge.PropsToRegister.transform, prefabs);
            CreateGadgets(bridge.PropsToRegister.transform);
            CreateEffectParts(root.Find("EffectManager").GetComponent<EffectManager>(), prefabs);
            CreateHologram(bridge.CharactersToRegister.transform);
            Transform hero = bridge.CharactersToRegister.transform.Find(GameManagerScene.HeroTemplate);
            hero.gameObject.AddComponent<VegetationCollider>();
            hero.Find("BIPED/BACK/NECK/HEAD").gameObject.AddComponent<EyesProjection>();
            // The sounds of the actor effects.
            SoundManager sound = root.Find("SoundManager").GetComponent<SoundManager>();
            sound.Burn = new AudioClip("Burn", 2f);
            sound.Heal = new AudioClip("Heal", 1f);
            sound.Healed = new AudioClip("Healed", 1f);
            sound.Disolve = new AudioClip("Disolve", 1f);
        }

        /// <summary>
        /// A single MuzzleFlash prefab is shared by every bullet prefab, including the three
        /// per-level perforator bullets.
        /// </summary>
        static void CreateBullets(WeaponManager weapons, Transform prefabs)
        {
            GameObject muzzleFlash = Node("MuzzleFlash", prefabs, typeof(ParticleSystem));
            weapons.BulletPrefabs = new GameObject[Bullets.Length];
            for (int i = 0; i < Bullets.Length; i++)
            {
                // Tests run in order, so 8 (DrillGunBullet) is caught before the i >= 6 case: 0, 1
                // and 5 get CollidingBullets, 2 DartBullet, 3 and 8 DrillBullet, 4 BoomerBullet,
                // and 6, 7, 9, 10 and 11 TallanBullet.
                Type script = i == 2 ? typeof(DartBullet) : i == 3 || i == 8 ? typeof(DrillBullet) : i == 4 ? typeof(BoomerBullet) : i >= 6 ? typeof(TallanBullet) : typeof(CollidingBullets);
                GameObject bullet = Node(Bullets[i], prefabs, script);
                // Every script chosen above must be a Bullet, or GetComponent returns null and
                // this assignment throws.
                bullet.GetComponent<Bullet>().MuzzleFlashPrefab = muzzleFlash;
                weapons.BulletPrefabs[i] = bullet;
            }
            // Index 1 is TracerGunBullet, the only prefab given the one-frame flash flag.
            weapons.BulletPrefabs[1].GetComponent<Bullet>().MuzzleFlashOnlyOneFrame = true;
            // The boomer bullet's levels are child objects Level0 to Level2 under its own
            // transform, while the perforator's are separate DrillBullet prefabs
            // PerforatorGunBullet0 to 2, apart from the index 3 prefab in BulletPrefabs.
            BoomerBullet boomer = weapons.BulletPrefabs[4].GetComponent<BoomerBullet>();
            boomer.Representations = new GameObject[WeaponLevels];
            weapons.PerforatorBulletPrefabs = new GameObject[WeaponLevels];
            for (int level = 0; level < WeaponLevels; level++)
            {
                boomer.Representations[level] = Node("Level" + level, boomer.transform);
                weapons.PerforatorBulletPrefabs[level] = Node("PerforatorGunBullet" + level, prefabs, typeof(DrillBullet));
                weapons.PerforatorBulletPrefabs[level].GetComponent<Bullet>().MuzzleFlashPrefab = muzzleFlash;
            }
        }

        static void CreateGuns(Transform templates, Transform prefabs)
        {
            // Parallel to Guns, entry for entry; the perforator and crossbow (3 and 6) get the
            // plain Gun script.
            Type[] scripts = { typeof(Gun), typeof(TracerGun), typeof(DartGun), typeof(Gun), typeof(BoomerGun), typeof(CoockerGun), typeof(Gun) };
            for (int i = 0; i < Guns.Length; i++)
            {
                // Hiding does not stop GetComponent, but each script above must derive from Gun or
                // this returns null.
                Gun gun = Hidden(Node(Guns[i], templates, typeof(MeshRenderer), scripts[i])).GetComponent<Gun>();
                gun.HotSpot = Node("HotSpot", gun.transform).transform;
                // The muzzle point sits 0.4 ahead of the gun's origin along its local z and 0.1
                // above it.
                gun.HotSpot.localPosition = new Vector3(0f, 0.1f, 0.4f);
            }

            // The lookups go by the names in Guns, so renaming an entry there breaks this Find.
            TracerGun tracer = templates.Find("TracerGun").GetComponent<TracerGun>();
            tracer.OverHeatingSmoke = Add<ParticleSystem>("OverHeatingSmoke", tracer.transform);
            tracer.OverHeatingGlowRenderer = Add<MeshRenderer>("OverHeatingGlow", tracer.transform);
            tracer.OverHeatingGlowRenderer.sharedMaterial = BlankMaterial("TracerGunGlow");
            tracer.Lazer = Node("Lazer", tracer.transform).transform;

            // The charge flare: a textured line that also draws the trajectory, with its light.
            BoomerGun boomer = templates.Find("BoomerGun").GetComponent<BoomerGun>();
            // The charge effect is a prefab under prefabs, not a child of the gun template, so the
            // gun holds only a reference to it.
            boomer.CharingEffectPrefab = Node("BoomerCharge", prefabs, typeof(LineRenderer));
            Material flare = BlankMaterial("BoomerFlare");
            flare.mainTexture = new Texture2D(128, 64);
            boomer.CharingEffectPrefab.GetComponent<LineRenderer>().sharedMaterial = flare;
            Add<Light>("Light", boomer.CharingEffectPrefab.transform);

            CoockerGun cooker = templates.Find("CoockerGun").GetComponent<CoockerGun>();
            cooker.FlamePrefab = Node("CoockerFlame", prefabs, typeof(ParticleSystem));
            // The cooker's flame prefab gets a child particle system of the same name as the one
            // CreateEffectParts adds to the EffectManager's flame.
            Add<ParticleSystem>("Flame blend", cooker.FlamePrefab.transform);
            // The flame light is a child of the gun template itself, unlike the flame prefab.
            cooker.FlameLight = Add<Light>("FlameLight", cooker.transform);
        }

        // A prop with a one-metre mesh (so that it gets its collider and obstacle) and a renderer.
        static GameObject PropTemplate(string name, Transform templates, Type script)
        {
            // Hidden before the mesh is set; the mesh carries only a name and bounds centred at
            // (0, 0.5, 0) with size one, so it spans y 0 to 1 and x and z from -0.5 to 0.5 around
            // the prop's origin.
            GameObject go = Hidden(Node(name, templates, typeof(MeshFilter), typeof(MeshRenderer), script));
            go.GetComponent<MeshFilter>().sharedMesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one) };
            return go;
        }

        static void CreateGadgets(Transform templates)
        {
            // Uses the name as it stands.
            Prop crate = PropTemplate("Caisfrui", templates, typeof(Prop)).GetComponent<Prop>();
            crate.SnapToGround = true;
            crate.BecomePhysicalFromHand = true;
            crate.BecomePhysicalAfter = 1f;

            // Each flare is found under its template by Find on the name just created, so two
            // templates of the same name would hand the flare to the first.
            PropTemplate("Dynamite", templates, typeof(Dynamite)).GetComponent<Dynamite>().Flare = Hidden(Node("Flare", templates.Find("Dynamite")));
            PropTemplate("Tripwire", templates, typeof(Tripwire)).GetComponent<Tripwire>().Flare = Hidden(Node("Flare", templates.Find("Tripwire")));
            PropTemplate("RemoteControl", templates, typeof(Remote));
            PropTemplate("Telepod", templates, typeof(Telepod));
            // The working effect starts hidden, as a child of the light house template.
            PropTemplate("LightHouse", templates, typeof(LightHouse)).GetComponent<LightHouse>().WorkingEffectGameObject = Hidden(Node("Working", templates.Find("LightHouse"), typeof(ParticleSystem)));
            Boulder boulder = PropTemplate("Boulder", templates, typeof(Boulder)).GetComponent<Boulder>();
            boulder.DustTransform = Node("Dust", boulder.transform, typeof(ParticleSystem)).transform;
            boulder.PositionFilteringTime = 0.2f;
            PropTemplate("Crumb", templates, typeof(Crumb));
            LavaBlockPlatform lava = PropTemplate("LavaBlockPlatform", templates, typeof(LavaBlockPlatform)).GetComponent<LavaBlockPlatform>();
            lava.FireTransform = Node("Fire", lava.transform, typeof(ParticleSystem)).transform;
            lava.FireY = -1f;

            // The tracker's renderer carries its two tinted materials; the rope is a stretched unit mesh.
            Tracker tracker = Hidden(Node("Tracker", templates, typeof(MeshRenderer), typeof(Tracker))).GetComponent<Tracker>();
            // The material order is arrow at 0, glow at 1.
            tracker.GetComponent<MeshRenderer>().sharedMaterials = new[] { BlankMaterial("TrackerArrow"), BlankMaterial("TrackerGlow") };
            Hidden(Node("Rope", templates, typeof(MeshRenderer), typeof(Rope)));

            ElectricBarrier barrier = Hidden(Node("ElectricBarrier", templates, typeof(ElectricBarrier))).GetComponent<ElectricBarrier>();
            barrier.Renderer = Add<MeshRenderer>("Field", barrier.transform);
            barrier.Renderer.sharedMaterial = BlankMaterial("ElectricField");
            // The enabling object is the Field child itself, so switching it on or off shows or
            // hides the field renderer with it.
            barrier.EnablingGameObject = barrier.Renderer.gameObject;
            // The collider has its own child, turned off the barrier's axes.
            Add<BoxCollider>("Collider", barrier.transform).transform.localEulerAngles = new Vector3(10f, 30f, 5f);

            // The cut-scenes' Xue palace and first-contact probe, which the plugin places in their worlds.
            Hidden(Node("XuePalace", templates, typeof(Animator), typeof(PalaceSinking)));
            Hidden(Node("FirstContactProbe", templates, typeof(Animator), typeof(FirstContactProbe)));
        }

        /// <summary>
        /// EffectManager must already hold FlamePrefab, EnterPortalEffectPrefabs,
        /// DisolveEffectPrefabs and SmallDisolveEffectPrefabs, since parts are only added to them
        /// here; a null one throws.
        /// </summary>
        static void CreateEffectParts(EffectManager effects, Transform prefabs)
        {
            effects.PerforatorBulletImpactPrefabs = Levels("PerforatorBulletImpactPrefabs", prefabs, WeaponLevels);
            effects.BoomerGunImpactPrefabs = Levels("BoomerGunImpactPrefabs", prefabs, WeaponLevels);
            effects.GazPrefabs = Levels("GazPrefabs", prefabs, 2);
            effects.TorshPrefabs = Levels("TorshPrefabs", prefabs, 4);
            // Each of the four torch levels gets its own Light and AudioSource child.
            foreach (GameObject torsh in effects.TorshPrefabs)
            {
                Add<Light>("Light", torsh.transform);
                Add<AudioSource>("Sound", torsh.transform);
            }
            Add<ParticleSystem>("Flame blend", effects.FlamePrefab.transform);
            effects.EnterPortalEffectPrefabs.AddComponent<PSMeshRendererUpdater>();
            effects.EnterPortalEffectPrefabs.AddComponent<EnterPortalEffect>();
            Add<WFX_MeshMaterialEffect>("Mesh", effects.EnterPortalEffectPrefabs.transform);
            effects.DisolveEffectPrefabs.AddComponent<PSMeshRendererUpdater>();
            effects.SmallDisolveEffectPrefabs.AddComponent<PSMeshRendererUpdater>();
            effects.EarthEssenceColor = new Color(0.6f, 0.4f, 0.2f);
            effects.WaterEssenceColor = new Color(0.2f, 0.4f, 1f);
            effects.AirEssenceColor = new Color(0.8f, 1f, 1f);
            effects.FireEssenceColor = new Color(1f, 0.4f, 0.1f);
        }

        /// <summary>
        /// For example Levels("GazPrefabs", prefabs, 2) returns GazPrefabs0 and GazPrefabs1, each
        /// with a ParticleSystem and left active; a count of zero gives an empty array.
        /// </summary>
        static GameObject[] Levels(string name, Transform prefabs, int count)
        {
            GameObject[] levels = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                levels[i] = Node(name + i, prefabs, typeof(ParticleSystem));
            }
            return levels;
        }

        // The Cutter's hologram: a walking actor whose renderer fades in and out.
        static void CreateHologram(Transform templates)
        {
            // The Animator, Rigidbody and AudioSource must be added before AddActor, which reads
            // them by GetComponent to fill its links.
            GameObject holo = Hidden(Node("Holo", templates, typeof(Animator), typeof(MeshRenderer), typeof(CapsuleCollider), typeof(Rigidbody), typeof(AudioSource)));
            holo.GetComponent<MeshRenderer>().sharedMaterial = BlankMaterial("Holo");
            // AddActor leaves the actor disabled.
            AddActor(holo).DrivenByPlugin = true;
            holo.AddComponent<CutterHologram>();
        }
    }
}
