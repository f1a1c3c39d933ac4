using System;
using System.IO;
using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;
using static OutcastBridge;

namespace Outcast.Tests
{
    // Issue 11: bullets, weapons, props, gadgets, effects and the vegetation helpers, driven by the plugin's commands.
    public class ArmouryJobsTests : EngineTest
    {
        const int Hero = WorldScene.HeroId;
        static readonly Vector3 HeroPlace = new Vector3(10f, 0f, 10f);

        // A new game, with the hero moved off the world's origin as the plugin's level data would place him.
        static void NewGame()
        {
            Assert.True(Game.Start());
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Push(Hero, new cmdObjectUpdatePosition { position = HeroPlace, rotation = Quaternion.identity });
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f });
            Game.Frames(2);
        }

        static void Push(int target, object cmd)
        {
            OutcastPlugin.Push((IntPtr)target, cmd);
        }

        static ObjectInstance Create(int id, string template, Vector3 position)
        {
            Push(id, new cmdObjectCreate { id = id, templateName = template, position = position, rotation = Quaternion.identity });
            Game.Frames(1);
            return OutcastBridge.Instance.GetObjectInstance(id);
        }

        static T Create<T>(int id, string template, Vector3 position) where T : Component
        {
            return Create(id, template, position).transform.GetComponent<T>();
        }

        static Gun TakeGun(int id, string template, ObjectTypes type)
        {
            Gun gun = Create<Gun>(id, template, HeroPlace);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { objectType = type, rightHand = 1, propId = id });
            Game.Frames(1);
            return gun;
        }

        static OutcastPlugin.Call[] Calls(string name, int handle)
        {
            return OutcastPlugin.Calls.Where(c => c.Name == name && (IntPtr)c.Args[0] == (IntPtr)handle).ToArray();
        }

        // Static scenery the bullets and dropped props meet: the plugin's worlds are not here, so a box of the given layer.
        static Transform Scenery(Vector3 position, Vector3 size, string layer = "Static Environment - close clipping")
        {
            GameObject go = new GameObject("Scenery") { layer = LayerMask.NameToLayer(layer) };
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = size;
            return go.transform;
        }

        static void Shoot(int handle, int id, BulletTypes type, Vector3 from, Vector3 to)
        {
            Push(handle, new cmdBulletSpawn { id = id, bulletType = type, pos = from, rot = Quaternion.identity });
            Game.Frames(1);
            Push(0, new cmdBulletUpdate { id = id, pos = to, rot = Quaternion.identity });
            Game.Frames(1);
        }

        // ---- J38 bullets

        [Fact]
        public void ABulletFliesWithItsMuzzleFlashReportsItsHitAndIsDestroyed()
        {
            NewGame();
            Gun gun = TakeGun(20, "GunClassic", ObjectTypes.GunClassic);
            Create(21, "Caisfrui", HeroPlace + new Vector3(0f, 0f, 8f));

            Push(700, new cmdBulletSpawn { id = 3, bulletType = 0, pos = HeroPlace + new Vector3(0f, 0.5f, 1f), rot = Quaternion.identity });
            Game.Frames(2);
            Bullet bullet = WeaponManager.Instance.ActiveBullets[3];
            Assert.Equal("GunClassicBullet(Clone)", bullet.name);
            Assert.Same(Actor.Cutter, bullet.Owner);
            Assert.NotNull(gun.HotSpot.Find("MuzzleFlash(Clone)"));

            Push(0, new cmdBulletUpdate { id = 3, pos = HeroPlace + new Vector3(0f, 0.5f, 12f), rot = Quaternion.identity });
            Game.Frames(1);
            OutcastPlugin.Call hit = Assert.Single(Calls("CollideBulletWithObject", 700));
            Assert.Equal((int)ObjectTypes.GunClassic, hit.Args[1]);
            Assert.Equal((IntPtr)21, hit.Args[2]);
            Assert.Equal(17.5f, ((Vector3)hit.Args[3]).z, 3);
            Assert.True(bullet.IsTerminated);

            Push(0, new cmdBulletDestroy { id = 3 });
            Assert.True(Game.RunUntil(() => WeaponManager.Instance.ActiveBullets[3] == null, 400));
            Assert.Equal(0, WeaponManager.Instance.BulletsNumber);
        }

        [Theory]
        [InlineData("actor")]
        [InlineData("background")]
        [InlineData("nothing")]
        public void ABulletReportsWhatItMeets(string target)
        {
            NewGame();
            TakeGun(20, "TracerGun", ObjectTypes.TracerGun);
            if (target == "background")
            {
                Scenery(HeroPlace + new Vector3(0f, 1f, 6f), new Vector3(4f, 4f, 1f));
            }
            // Shot from in front of the hero back through him, or forwards into the wall.
            bool back = target == "actor";
            Shoot(701, 4, (BulletTypes)1, HeroPlace + new Vector3(0f, 0.5f, back ? 4f : 1f), HeroPlace + new Vector3(0f, 0.5f, back ? -4f : 12f));

            Assert.Equal(target == "actor", Calls("CollideBulletWithActor", 701).Any(c => (IntPtr)c.Args[2] == (IntPtr)Hero));
            OutcastPlugin.Call[] wall = Calls("CollideBulletWithBackground", 701);
            Assert.Equal(target == "background", wall.Length == 1);
            if (wall.Length == 1)
            {
                Assert.Equal(new Vector3(0f, 0f, -1f), (Vector3)wall[0].Args[3]);
            }
            Assert.Equal(target != "nothing", WeaponManager.Instance.ActiveBullets[4].IsTerminated);
        }

        [Fact]
        public void ATalanBulletNeverReportsHitsAndSnapsToTheHerosShield()
        {
            NewGame();
            Scenery(HeroPlace + new Vector3(0f, 1f, 6f), new Vector3(4f, 4f, 1f));
            Shoot(702, 5, (BulletTypes)7, HeroPlace + new Vector3(0f, 0.5f, 12f), HeroPlace + new Vector3(0f, 1f, 1f));

            Bullet bullet = WeaponManager.Instance.ActiveBullets[5];
            Assert.Null(bullet.Owner);
            Assert.DoesNotContain(OutcastPlugin.Calls, c => c.Name.StartsWith("CollideBullet"));
            Shield shield = Actor.Cutter.LinkedShield;
            Assert.Equal(shield.Radius, (bullet.transform.position - shield.transform.position).magnitude, 3);
        }

        // ---- J40 props

        [Fact]
        public void APropGetsItsCollidersFollowsThePluginShowsItsHudAndFallsAfterADrop()
        {
            NewGame();
            Scenery(HeroPlace + new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            Prop crate = Create<Prop>(40, "Caisfrui", HeroPlace + new Vector3(2f, 0f, 0f));
            BoxCollider box = crate.GetComponent<BoxCollider>();
            Assert.Equal(new Vector3(0f, 0.5f, 0f), box.center);
            Assert.Equal(Vector3.one, box.size);
            Assert.True(crate.GetComponent<UnityEngine.AI.NavMeshObstacle>().carving);
            Assert.True(crate.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(LayerMask.NameToLayer("Props"), crate.gameObject.layer);

            Push(40, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(3f, 0f, 0f), rotation = Quaternion.identity });
            Push(40, new cmdObjectShowHUD { visible = true, text = "Fruit crate" });
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(3f, 0f, 0f), crate.transform.position);
            PropHUD hud = GUIManager.Instance.ActorHUDRoot.GetComponentInChildren<PropHUD>();
            Assert.Same(crate, hud.LinkedProp);
            Assert.Equal("Fruit crate", hud.TitleText.text);
            Assert.True(hud.GetComponent<InOutAnimation>().MustBeVisible);

            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 40 });
            Game.Frames(2);
            Assert.Same(crate, Actor.Cutter.RightHandProp);
            Assert.False(hud.gameObject.activeSelf);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 40, remove = true });
            Game.Frames(1);
            Assert.Null(Actor.Cutter.RightHandProp);
            Assert.Equal(new[] { false, true }, Calls("EnableMeshFrameUpdate", 40).Select(c => (bool)c.Args[1]));
            Assert.True(Game.RunUntil(() => !crate.GetComponent<Rigidbody>().isKinematic, 200));
            Assert.Equal(0f, crate.transform.position.y, 3);
            Assert.True(Game.RunUntil(() => crate.GetComponent<Rigidbody>().isKinematic, 200));
        }

        [Fact]
        public void ACrossbowDroppedInACutSceneGoesBackToThePlugin()
        {
            NewGame();
            Gun crossbow = TakeGun(41, "CrossbowGun", ObjectTypes.CrossbowGun);
            Assert.Equal(ObjectTypes.CrossbowGun, crossbow.ObjectType);
            Actor.Cutter.OnStartCinematic();  // what the cut-scene's start (J27) does to the hero
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 41, remove = true });
            Game.Frames(1);
            OutcastPlugin.Call placed = Assert.Single(Calls("SetObjectPosition", 41));
            Assert.Equal(crossbow.transform.position, (Vector3)placed.Args[1]);
            Assert.True((bool)Calls("EnableMeshFrameUpdate", 41).Last().Args[1]);
            Assert.True(OutcastBridge.Instance.GetObjectInstance(41).updateTransformEnabled);
            Assert.Null(Actor.Cutter.CurrentGun);
        }

        [Fact]
        public void PluginMovesAreSmoothedAStopSettlesAndAPickupEndsTheLootEffect()
        {
            NewGame();
            Scenery(HeroPlace + new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            Prop boulder = Create<Prop>(42, "Boulder", HeroPlace);
            Push(42, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(1f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.InRange(boulder.transform.position.x, HeroPlace.x + 0.01f, HeroPlace.x + 0.9f);
            Push(42, new cmdObjectStopMoving());
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(1f, 0f, 0f), boulder.transform.position);
            Push(42, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(15f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(15f, 0f, 0f), boulder.transform.position);

            Prop crate = Create<Prop>(43, "Caisfrui", HeroPlace + new Vector3(0f, 1.5f, 2f));
            Push(43, new cmdObjectStopMoving());
            Assert.True(Game.RunUntil(() => Mathf.Abs(crate.transform.position.y) < 0.001f, 100));
            Push(0, new cmdEffectSpawn { effectType = EffectTypes.LootAppear, effectSubType = 1, position = crate.transform.position, parentId = 43 });
            Game.Frames(1);
            GameObject loot = crate.LootEffect;
            Assert.True(loot.GetComponent<ParticleSystem>().main.loop);
            Push(43, new cmdObjectPickup());
            Game.Frames(1);
            Assert.True(loot == null && crate.LootEffect == null);
            Assert.NotNull(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
        }

        // ---- J41 gadgets

        [Fact]
        public void TheGadgetsAnswerThePlugin()
        {
            NewGame();
            Dynamite dynamite = Create<Dynamite>(50, "Dynamite", HeroPlace);
            Push(50, new cmdObjectActivate { active = true });
            LightHouse lightHouse = Create<LightHouse>(51, "LightHouse", HeroPlace + new Vector3(0f, 0f, 20f));
            Push(0, new cmdLightHouseWorking { working = true });
            ElectricBarrier near = Create<ElectricBarrier>(52, "ElectricBarrier", HeroPlace + new Vector3(0f, 0f, 5f));
            ElectricBarrier far = Create<ElectricBarrier>(53, "ElectricBarrier", HeroPlace + new Vector3(0f, 0f, 200f));
            Assert.False(near.EnablingGameObject.activeSelf);
            Push(0, new cmdElectricBarriers { active = true });
            Tracker tracker = Create<Tracker>(54, "Tracker", HeroPlace);
            Rope rope = Create<Rope>(55, "Rope", Vector3.zero);
            Push(54, new cmdTrackerUpdate { rotation = 90f, color1R = 255, color1G = 128 });
            Push(55, new cmdRopeUpdate { origin = HeroPlace + Vector3.up, end = HeroPlace + new Vector3(0f, 1f, 4f) });
            Game.Frames(2);
            Assert.True(dynamite.Flare.activeSelf);
            Assert.True(lightHouse.WorkingEffectGameObject.activeSelf);
            Assert.True(near.EnablingGameObject.activeSelf);
            Assert.False(far.EnablingGameObject.activeSelf);
            Assert.Equal(Actor.Cutter.transform.position + Vector3.up * 0.5f, tracker.transform.position);
            Assert.InRange(tracker.transform.eulerAngles.y, 0.01f, 90f);
            Color tint = tracker.GetComponent<Renderer>().sharedMaterials[1].GetColor("_TintColor");
            Assert.True(tint.r > tint.g && tint.g > 0f && tint.a == 0.75f);
            Assert.Equal(HeroPlace + Vector3.up, rope.transform.position);
            Assert.Equal(new Vector3(1f, 1f, 4f), rope.transform.localScale);

            Push(50, new cmdObjectActivate { active = false });
            Push(0, new cmdLightHouseWorking { working = false });
            Push(0, new cmdElectricBarriers { active = false });
            Game.Frames(1);
            Assert.False(dynamite.Flare.activeSelf || lightHouse.WorkingEffectGameObject.activeSelf || near.EnablingGameObject.activeSelf);
        }

        [Fact]
        public void TheTripwireAndTheRemoteShowTheyAreDropped()
        {
            NewGame();
            Tripwire tripwire = Create<Tripwire>(56, "Tripwire", HeroPlace);
            Create(57, "RemoteControl", HeroPlace);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 56 });
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 0, propId = 57 });
            Game.Frames(1);
            Assert.False(tripwire.Flare.activeSelf);
            Assert.Null(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 56, remove = true });
            Game.Frames(1);
            Assert.True(tripwire.Flare.activeSelf);
            Assert.Null(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 57, remove = true });
            Game.Frames(1);
            Assert.NotNull(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
        }

        [Fact]
        public void TheMovingGadgetsFollowTheirPlaces()
        {
            NewGame();
            Prop pad = Create<Prop>(60, "Caisfrui", HeroPlace);
            Telepod telepod = Create<Telepod>(61, "Telepod", HeroPlace + Vector3.right);
            telepod.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
            Game.Frames(1);
            Assert.True(telepod.transform.rotation == Quaternion.identity);
            Push(61, new cmdObjectSetParent { parentId = 60 });
            Game.Frames(1);
            Assert.Same(pad, telepod.Parent);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), telepod.transform.localPosition);
            Assert.Equal(90f, telepod.transform.localEulerAngles.x, 3);

            Boulder boulder = Create<Boulder>(62, "Boulder", HeroPlace);
            Crumb crumb = Create<Crumb>(63, "Crumb", HeroPlace);
            LavaBlockPlatform lava = Create<LavaBlockPlatform>(64, "LavaBlockPlatform", HeroPlace + new Vector3(0f, 2f, 5f));
            Push(62, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(-12f, 3f, 0f), rotation = Quaternion.Euler(30f, 0f, 0f) });
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(-12f, 2f, 0f), boulder.DustTransform.position);
            Assert.True(boulder.DustTransform.rotation == Quaternion.identity);
            Assert.Equal(1f, boulder.DirectionOnX);
            Assert.Equal(new Vector3(HeroPlace.x, -1f, HeroPlace.z + 5f), lava.FireTransform.position);
            Game.Frames(10);
            Assert.True(crumb.transform.localScale.x < 1f);
        }

        static float Fade(Material material)
        {
            var floats = (System.Collections.Generic.Dictionary<int, float>)typeof(Material).GetField("mFloats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(material);
            return floats[Shader.PropertyToID("_Fade")];
        }

        [Fact]
        public void TheHologramFadesInWalksAndFadesOutBeforeItGoes()
        {
            NewGame();
            Push(65, new cmdObjectCreate { id = 65, templateName = "Holo", type = ActorTypes.HeroHolo, position = HeroPlace + Vector3.right, rotation = Quaternion.identity });
            Game.Frames(1);
            CutterHologram holo = CutterHologram.Instance;
            Material material = holo.GetComponent<Renderer>().sharedMaterial;
            // The plugin updates a live actor every frame.
            Func<bool> updated = () => { Push(65, new cmdActorUpdate()); return false; };
            Game.RunUntil(updated, 20);
            Assert.Equal(0f, Fade(material));
            Assert.True(Game.RunUntil(() => updated() || Fade(material) == 1f, 60));
            Assert.False(holo.GetComponent<Animator>().GetBool(Animator.StringToHash("Walking")));
            Push(65, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(2f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.True(holo.GetComponent<Animator>().GetBool(Animator.StringToHash("Walking")));

            Push(65, new cmdObjectDestroy());
            Game.Frames(30);
            Assert.InRange(Fade(material), 0f, 0.99f);
            Assert.True(holo != null);
            Assert.True(Game.RunUntil(() => holo == null, 60));
        }

        [Fact]
        public void TheSaverLightsUpWhileTheHeroSaves()
        {
            NewGame();
            SaveGameProp saver = Create<SaveGameProp>(66, "SaveGameProp", HeroPlace);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { objectType = ObjectTypes.Saver, rightHand = 0, propId = 66 });
            Game.Frames(1);
            // The hero's controller asset is not here: its save state, as the plugin's save action enters it.
            Animator animator = Actor.Cutter.LinkedAnimator;
            animator.AddBehaviour("SaveGame", new StateSaveGame());
            animator.EnterState("SaveGame");
            Game.Frames(10);
            Assert.NotNull(Actor.Cutter.CurrentStateSaveGame);
            Assert.False(saver.LightEffect.enabled);
            Game.Frames(30);
            Assert.True(saver.LightEffect.enabled);
        }

        // ---- J39 weapons

        [Fact]
        public void EachOfTheSixWeaponsIsPutInHand()
        {
            NewGame();
            for (int i = 0; i < 6; i++)
            {
                Gun gun = Create<Gun>(30 + i, ArmouryScene.Guns[i], Vector3.zero);
                Push(Hero, new cmdChangeWeaponRepresentation { propId = 30 + i });
                Game.Frames(1);
                Assert.Same(gun, Actor.Cutter.CurrentGun);
                Assert.Same(Actor.Cutter.RightHandTransform, gun.transform.parent);
                Assert.Contains(Calls("EnableMeshFrameUpdate", 30 + i), c => !(bool)c.Args[1]);
            }
        }

        [Fact]
        public void TheTracerGunOverheatsAndTheCookersFlameGrowsWithItsLevel()
        {
            NewGame();
            TracerGun tracer = (TracerGun)TakeGun(20, "TracerGun", ObjectTypes.TracerGun);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true, weaponOverHeating = true });
            Game.Frames(30);
            Assert.True(tracer.OverHeatingSmoke.enableEmission);
            Assert.Same(Effect.Root, tracer.OverHeatingSmoke.transform.parent);
            Assert.InRange(tracer.OverHeatingGlowRenderer.sharedMaterial.GetColor("_TintColor").a, 0.15f, 0.3f);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true });
            Game.Frames(1);
            Assert.False(tracer.OverHeatingSmoke.enableEmission);
            Assert.Same(tracer.transform, tracer.OverHeatingSmoke.transform.parent);

            Push(0, new cmdHUDStatusUpdate { life = 1f, isVisible = true, weaponType = ObjectTypes.CoockerGun, weaponLevelNumber = 2 });
            CoockerGun cooker = (CoockerGun)TakeGun(21, "CoockerGun", ObjectTypes.CoockerGun);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true, coockerFiring = true });
            Game.Frames(2);
            ParticleSystem flame = Effect.Root.Find("CoockerFlame(Clone)").GetComponent<ParticleSystem>();
            Assert.True(flame.enableEmission);
            Assert.Equal((ParticleSystem.MinMaxCurve)1.6f, flame.main.startLifetime);
            Assert.True(cooker.FlameLight.gameObject.activeSelf);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true });
            Game.Frames(1);
            Assert.False(flame.enableEmission);
            Assert.False(cooker.FlameLight.gameObject.activeSelf);
        }

        [Fact]
        public void TheDartThePerforatorAndTheBoomerShootTheirOwnBullets()
        {
            NewGame();
            TakeGun(20, "DartGun", ObjectTypes.DartGun);
            Push(703, new cmdBulletSpawn { id = 6, bulletType = (BulletTypes)2, pos = HeroPlace, rot = Quaternion.identity });
            Game.Frames(2);
            Vector3 camera = (Vector3)Assert.Single(Calls("SetDartPosition", 703)).Args[1];
            Assert.Equal(camera, WeaponManager.Instance.ActiveBullets[6].transform.position);

            Push(0, new cmdHUDStatusUpdate { life = 1f, isVisible = true, weaponLevelNumber = 2 });
            TakeGun(21, "PerforatorGun", ObjectTypes.PerforatorGun);
            Shoot(704, 7, BulletTypes.PerforatorGunBullet, HeroPlace + Vector3.up, HeroPlace + new Vector3(0f, 1f, 3f));
            Push(0, new cmdBulletUpdate { id = 7, pos = HeroPlace + new Vector3(0f, 1f, 4f), rot = Quaternion.identity });
            Game.Frames(1);
            Bullet drill = WeaponManager.Instance.ActiveBullets[7];
            Assert.Equal("PerforatorGunBullet2(Clone)", drill.name);
            Assert.NotEqual(0f, drill.transform.localEulerAngles.z);

            BoomerGun boomer = (BoomerGun)TakeGun(22, "BoomerGun", ObjectTypes.BoomerGun);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true });
            for (int i = 0; i < 25; i++)
            {
                Push(Hero, new cmdActorChargeGun { charge = 1f, color = Color.white, localPosition = Vector3.forward });
                Game.Frames(1);
            }
            Transform charge = boomer.HotSpot.Find("BoomerCharge(Clone)");
            Assert.True(charge.gameObject.activeSelf);
            Assert.Equal(4f, charge.GetComponentInChildren<Light>().intensity, 3);
            Assert.True(charge.GetComponent<LineRenderer>().enabled);
            for (int i = 0; i < 25; i++)
            {
                Push(Hero, new cmdActorChargeGun { charge = 0f });
                Game.Frames(1);
            }
            Assert.False(charge.gameObject.activeSelf);
            Shoot(705, 8, (BulletTypes)4, HeroPlace + Vector3.up, HeroPlace + new Vector3(0f, 1f, 3f));
            BoomerBullet boom = (BoomerBullet)WeaponManager.Instance.ActiveBullets[8];
            Assert.Equal(new[] { false, false, true }, boom.Representations.Select(r => r.activeSelf));
        }
    }
}
