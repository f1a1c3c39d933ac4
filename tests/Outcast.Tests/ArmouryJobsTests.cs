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
