/*
 * Tests that drive the engine through the plugin bridge the way the plugin itself would. Each test
 * starts a new game, pushes command objects at numeric handles through OutcastPlugin.Push,
 * advances frames with Game.Frames or Game.RunUntil, and then checks the scene or the calls the
 * engine made back, which OutcastPlugin.Calls records. The helpers build on one another: Create
 * registers an object and returns its instance, TakeGun puts a created gun in the hero's right
 * hand, Scenery adds a plain box collider, and Shoot spawns a bullet and then moves it. A pushed
 * command shows its result only after a later frame, so nearly every push is followed by at least
 * one frame before anything is asserted. A few helpers read private engine fields by reflection:
 * material floats, shader globals and compute buffer contents.
 */
using System;
using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;
using static OutcastBridge;

namespace Outcast.Tests
{
    // Bullets, weapons, props, gadgets, effects and the vegetation helpers, driven by the plugin's commands.
    public class ArmouryJobsTests : EngineTest
    {
        /// <summary>
        /// The hero's id. It is the handle for commands aimed at the hero, and it also serves as
        /// the parent id when effects are attached to him.
        /// </summary>
        const int Hero = WorldScene.HeroId;
        /// <summary>
        /// Most objects and shots are placed relative to this point, so the checked positions are
        /// offsets from the hero's start.
        /// </summary>
        static readonly Vector3 HeroPlace = WorldScene.StartPoint;

        /// <summary>
        /// Wraps the int as an IntPtr handle, which is the form the plugin uses. The target is
        /// whichever object the command concerns, or 0 when the command names its object in its own
        /// fields.
        /// </summary>
        static void Push(int target, object cmd)
        {
            OutcastPlugin.Push((IntPtr)target, cmd);
        }

        /// <summary>
        /// Creates an object with the same value as both handle and id, always with identity
        /// rotation. It waits one frame so the bridge has handled the command, then looks the
        /// instance up by that id.
        /// </summary>
        static ObjectInstance Create(int id, string template, Vector3 position)
        {
            Push(id, new cmdObjectCreate { id = id, templateName = template, position = position, rotation = Quaternion.identity });
            Game.Frames(1);
            return OutcastBridge.Instance.GetObjectInstance(id);
        }

        /// <summary>
        /// Unity's GetComponent returns null when the created template lacks T, so a wrong template
        /// shows up as a null result rather than an exception here.
        /// </summary>
        static T Create<T>(int id, string template, Vector3 position) where T : Component
        {
            return Create(id, template, position).transform.GetComponent<T>();
        }

        /// <summary>
        /// Creates the gun at the hero's own spot, then sends the hand command with rightHand = 1
        /// and the gun's object type. One more frame lets the hand command take effect before the
        /// gun is returned.
        /// </summary>
        static Gun TakeGun(int id, string template, ObjectTypes type)
        {
            Gun gun = Create<Gun>(id, template, HeroPlace);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { objectType = type, rightHand = 1, propId = id });
            Game.Frames(1);
            return gun;
        }

        /// <summary>
        /// Args are boxed objects, so both the first argument and the handle are compared as IntPtr
        /// values. The matching calls come back in the order they were recorded, which lets tests
        /// check sequences and use Last().
        /// </summary>
        static OutcastPlugin.Call[] Calls(string name, int handle)
        {
            return OutcastPlugin.Calls.Where(c => c.Name == name && (IntPtr)c.Args[0] == (IntPtr)handle).ToArray();
        }

        // Static scenery the bullets and dropped props meet: the plugin's worlds are not here, so a box.
        static void Scenery(Vector3 position, Vector3 size)
        {
            // Assigns the layer by name because bullets and dropped props test against that layer.
            // The layer is set in the initializer, before the collider exists.
            GameObject go = new GameObject("Scenery") { layer = LayerMask.NameToLayer("Static Environment - close clipping") };
            go.transform.position = position;
            // The box is centred on position, so a size of 1 along an axis puts its faces half a
            // unit either side of the centre.
            go.AddComponent<BoxCollider>().size = size;
        }

        /// <summary>
        /// The bullet is spawned under the given handle, and a frame passes before it is moved. Its
        /// travel from `from` to `to` over the update frame is where the collisions reported to
        /// that handle come from. The update is pushed at handle 0 because it names its bullet by
        /// id.
        /// </summary>
        static void Shoot(int handle, int id, BulletTypes type, Vector3 from, Vector3 to)
        {
            Push(handle, new cmdBulletSpawn { id = id, bulletType = type, pos = from, rot = Quaternion.identity });
            Game.Frames(1);
            Push(0, new cmdBulletUpdate { id = id, pos = to, rot = Quaternion.identity });
            Game.Frames(1);
        }

        // ---- bullets

        [Fact]
        public void ABulletFliesWithItsMuzzleFlashReportsItsHitAndIsDestroyed()
        {
            // NewGame gives each test a fresh world, so ids and handles can be reused from test to
            // test.
            NewGame();
            Gun gun = TakeGun(20, "GunClassic", ObjectTypes.GunClassic);
            // The crate's box is centred half a unit up and is one unit deep. Its near face is
            // therefore at z + 7.5, which is the hit point checked below.
            Create(21, "Caisfrui", HeroPlace + new Vector3(0f, 0f, 8f));

            // Bullet type 0 is spawned one unit in front of the hero and half a unit up, under
            // handle 700. Collisions are reported back under that handle.
            Push(700, new cmdBulletSpawn { id = 3, bulletType = 0, pos = HeroPlace + new Vector3(0f, 0.5f, 1f), rot = Quaternion.identity });
            Game.Frames(2);
            // ActiveBullets is indexed by the bullet id from the spawn command, not by the handle.
            Bullet bullet = WeaponManager.Instance.ActiveBullets[3];
            Assert.Equal("GunClassicBullet(Clone)", bullet.name);
            Assert.Same(Actor.Cutter, bullet.Owner);
            // The muzzle flash is parented under the gun's HotSpot, so it is searched for there by
            // its clone name.
            Assert.NotNull(gun.HotSpot.Find("MuzzleFlash(Clone)"));

            // Moves the bullet from z + 1 to z + 12, which passes through the crate standing at z
            // + 8.
            Push(0, new cmdBulletUpdate { id = 3, pos = HeroPlace + new Vector3(0f, 0.5f, 12f), rot = Quaternion.identity });
            Game.Frames(1);
            OutcastPlugin.Call hit = Assert.Single(Calls("CollideBulletWithObject", 700));
            Assert.Equal((int)ObjectTypes.GunClassic, hit.Args[1]);
            Assert.Equal((IntPtr)21, hit.Args[2]);
            // Worked number: the crate is 8 units ahead, and half its one-unit depth gives 8 - 0.5
            // = 7.5. The reported point is checked to three decimals.
            Assert.Equal(HeroPlace.z + 7.5f, ((Vector3)hit.Args[3]).z, 3);
            Assert.True(bullet.IsTerminated);

            Push(0, new cmdBulletDestroy { id = 3 });
            // After the destroy command the bullet stays in its slot for some frames. RunUntil
            // allows up to 400 frames for the slot to empty, and it returns false if that never
            // happens.
            Assert.True(Game.RunUntil(() => WeaponManager.Instance.ActiveBullets[3] == null, 400));
            Assert.Equal(0, WeaponManager.Instance.BulletsNumber);
        }

        /// <summary>
        /// One test body covers four cases. The string decides the setup and which collision call,
        /// if any, is expected.
        /// </summary>
        [Theory]
        [InlineData("actor")]
        [InlineData("background")]
        [InlineData("nothing")]
        [InlineData("animal")]
        public void ABulletReportsWhatItMeets(string target)
        {
            NewGame();
            TakeGun(20, "TracerGun", ObjectTypes.TracerGun);
            if (target == "background")
            {
                // The wall is centred 6 units ahead and is 1 unit thick, so its near face is at z
                // + 5.5.
                Scenery(HeroPlace + new Vector3(0f, 1f, 6f), new Vector3(4f, 4f, 1f));
            }
            // The Zeedog stands 6 units ahead in the animal case only. In every other case the
            // variable is null and the animator check at the end is skipped.
            Animator zeedog = target == "animal" ? Create<Animator>(30, "Zeedog", HeroPlace + new Vector3(0f, 0f, 6f)) : null;
            // Shot from in front of the hero back through him, or forwards into the wall.
            bool back = target == "actor";
            // In the actor case the bullet goes from z + 4 to z - 4 and crosses the hero at z. In
            // every other case it goes from z + 1 to z + 12, crossing the wall or the Zeedog when
            // one is present.
            Shoot(701, 4, (BulletTypes)1, HeroPlace + new Vector3(0f, 0.5f, back ? 4f : 1f), HeroPlace + new Vector3(0f, 0.5f, back ? -4f : 12f));

            // Only hits whose target argument is the hero's handle count here. Any other actor
            // call would not match.
            Assert.Equal(target == "actor", Calls("CollideBulletWithActor", 701).Any(c => (IntPtr)c.Args[2] == (IntPtr)Hero));
            OutcastPlugin.Call[] wall = Calls("CollideBulletWithBackground", 701);
            // The background case must produce exactly one wall call, and the other cases must
            // produce none.
            Assert.Equal(target == "background", wall.Length == 1);
            if (wall.Length == 1)
            {
                // The bullet travels toward +z, so the face it meets has a normal of (0, 0, -1),
                // pointing back at the shooter.
                Assert.Equal(new Vector3(0f, 0f, -1f), (Vector3)wall[0].Args[3]);
            }
            // The bullet is terminated whenever it met something. In the nothing case it is still
            // live after its move.
            Assert.Equal(target != "nothing", WeaponManager.Instance.ActiveBullets[4].IsTerminated);
            // An animal's hit is reported on its mesh, and the Zeedog takes it as an impact rather than spitting.
            Assert.Equal(target == "animal", Calls("CollideBulletWithObject", 701).Any(c => (IntPtr)c.Args[2] == (IntPtr)30));
            if (zeedog != null)
            {
                // One extra frame lets the animator enter the state that the hit set.
                Game.Frames(1);
                Assert.Equal(Animator.StringToHash("Base Layer.Impact"), zeedog.GetCurrentAnimatorStateInfo(0).fullPathHash);
            }
        }

        [Fact]
        public void ATalanBulletNeverReportsHitsAndSnapsToTheHerosShield()
        {
            NewGame();
            Scenery(HeroPlace + new Vector3(0f, 1f, 6f), new Vector3(4f, 4f, 1f));
            // Bullet type 7 is spawned 12 units ahead and moved back to z + 1. Its path crosses
            // the wall at z + 6 and the hero, yet no CollideBullet call of any kind may appear.
            Shoot(702, 5, (BulletTypes)7, HeroPlace + new Vector3(0f, 0.5f, 12f), HeroPlace + new Vector3(0f, 1f, 1f));

            Bullet bullet = WeaponManager.Instance.ActiveBullets[5];
            Assert.Null(bullet.Owner);
            Assert.DoesNotContain(OutcastPlugin.Calls, c => c.Name.StartsWith("CollideBullet"));
            Shield shield = Actor.Cutter.LinkedShield;
            // The bullet ends exactly one shield radius from the shield's centre, meaning it was
            // moved onto the shield's surface rather than left at its target.
            Assert.Equal(shield.Radius, (bullet.transform.position - shield.transform.position).magnitude, 3);

            // A hero's bullet spawned since leaves the Talan's still snapping to the shield.
            Push(700, new cmdBulletSpawn { id = 6, bulletType = 0, pos = HeroPlace + new Vector3(0f, 0.5f, 1f), rot = Quaternion.identity });
            // Both commands run in the same frame, with the new spawn before the update of bullet
            // 5. This checks that the newer bullet does not stop the older one from snapping.
            Push(0, new cmdBulletUpdate { id = 5, pos = HeroPlace + new Vector3(0f, 1f, 3f), rot = Quaternion.identity });
            Game.Frames(1);
            Assert.Equal(shield.Radius, (bullet.transform.position - shield.transform.position).magnitude, 3);
        }

        // ---- props

        [Fact]
        public void APropGetsItsCollidersFollowsThePluginShowsItsHudAndFallsAfterADrop()
        {
            NewGame();
            // A 20 by 20 floor whose top face is at y = 0, which is the height a dropped crate
            // must come to rest at.
            Scenery(HeroPlace + new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            Prop crate = Create<Prop>(40, "Caisfrui", HeroPlace + new Vector3(2f, 0f, 0f));
            BoxCollider box = crate.GetComponent<BoxCollider>();
            // The collider setup is checked as fixed values: a one-unit box resting on its base, a
            // carving nav-mesh obstacle, a kinematic body and the Props layer.
            Assert.Equal(new Vector3(0f, 0.5f, 0f), box.center);
            Assert.Equal(Vector3.one, box.size);
            Assert.True(crate.GetComponent<UnityEngine.AI.NavMeshObstacle>().carving);
            Assert.True(crate.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(LayerMask.NameToLayer("Props"), crate.gameObject.layer);

            // The move and the HUD command are pushed together and both applied in the single
            // frame that follows.
            Push(40, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(3f, 0f, 0f), rotation = Quaternion.identity });
            Push(40, new cmdObjectShowHUD { visible = true, text = "Fruit crate" });
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(3f, 0f, 0f), crate.transform.position);
            // The HUD is looked up under ActorHUDRoot and must point back at this crate.
            PropHUD hud = GUIManager.Instance.ActorHUDRoot.GetComponentInChildren<PropHUD>();
            Assert.Same(crate, hud.LinkedProp);
            Assert.Equal("Fruit crate", hud.TitleText.text);
            Assert.True(hud.GetComponent<InOutAnimation>().MustBeVisible);

            // Two frames pass before checking so the pickup has fully completed.
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 40 });
            Game.Frames(2);
            Assert.Same(crate, Actor.Cutter.RightHandProp);
            // Holding the crate deactivates its HUD.
            Assert.False(hud.gameObject.activeSelf);
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 40, remove = true });
            Game.Frames(1);
            Assert.Null(Actor.Cutter.RightHandProp);
            // The plugin's per-frame mesh updates are switched off at pickup and back on at the
            // drop, in exactly that order and with no other calls.
            Assert.Equal(new[] { false, true }, Calls("EnableMeshFrameUpdate", 40).Select(c => (bool)c.Args[1]));
            // Once dropped, the body turns non-kinematic so it can fall. It must come to rest on
            // the floor top at y = 0 and then go kinematic again, with each stage allowed up to
            // 200 frames.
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
            Actor.Cutter.OnStartCinematic();  // what the cut-scene's start does to the hero
            // The remove command carries no hand flag, and the cinematic state was set just before
            // it.
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 41, remove = true });
            Game.Frames(1);
            // The engine reports exactly one position back to the plugin, and that position must
            // equal where the crossbow now stands.
            OutcastPlugin.Call placed = Assert.Single(Calls("SetObjectPosition", 41));
            Assert.Equal(crossbow.transform.position, (Vector3)placed.Args[1]);
            // The last call wins here, so mesh updates end up re-enabled even if they were
            // switched off earlier.
            Assert.True((bool)Calls("EnableMeshFrameUpdate", 41).Last().Args[1]);
            Assert.True(OutcastBridge.Instance.GetObjectInstance(41).updateTransformEnabled);
            // Dropping the crossbow also clears the hero's current gun.
            Assert.Null(Actor.Cutter.CurrentGun);
        }

        [Fact]
        public void PluginMovesAreSmoothedAStopSettlesAndAPickupEndsTheLootEffect()
        {
            NewGame();
            Scenery(HeroPlace + new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            Prop boulder = Create<Prop>(42, "Boulder", HeroPlace);
            // A one-unit move is smoothed: after one frame the boulder is only partway there,
            // between 0.01 and 0.9 units along x.
            Push(42, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(1f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.InRange(boulder.transform.position.x, HeroPlace.x + 0.01f, HeroPlace.x + 0.9f);
            // Stopping snaps the boulder straight to the last target position.
            Push(42, new cmdObjectStopMoving());
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(1f, 0f, 0f), boulder.transform.position);
            // A 15-unit jump is applied in full within one frame, so long moves are not smoothed.
            Push(42, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(15f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.Equal(HeroPlace + new Vector3(15f, 0f, 0f), boulder.transform.position);

            // The crate starts 1.5 units above the floor top. After the stop command it must fall
            // and settle at y = 0 within 100 frames.
            Prop crate = Create<Prop>(43, "Caisfrui", HeroPlace + new Vector3(0f, 1.5f, 2f));
            Push(43, new cmdObjectStopMoving());
            Assert.True(Game.RunUntil(() => Mathf.Abs(crate.transform.position.y) < 0.001f, 100));
            // The loot effect is parented to the crate through parentId 43, and its subType is 1.
            Push(0, new cmdEffectSpawn { effectType = EffectTypes.LootAppear, effectSubType = 1, position = crate.transform.position, parentId = 43 });
            Game.Frames(1);
            GameObject loot = crate.LootEffect;
            Assert.True(loot.GetComponent<ParticleSystem>().main.loop);
            Push(43, new cmdObjectPickup());
            Game.Frames(1);
            // Unity's overloaded == treats a destroyed object as null, so this checks that the
            // effect was destroyed and that the crate's reference to it was cleared.
            Assert.True(loot == null && crate.LootEffect == null);
            // The pickup also spawns a disintegration effect, which is found by its clone name.
            Assert.NotNull(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
        }

        // ---- gadgets

        [Fact]
        public void TheGadgetsAnswerThePlugin()
        {
            NewGame();
            // All the gadget commands below are pushed before any frame passes. The two frames at
            // the end then apply them together.
            Dynamite dynamite = Create<Dynamite>(50, "Dynamite", HeroPlace);
            Push(50, new cmdObjectActivate { active = true });
            LightHouse lightHouse = Create<LightHouse>(51, "LightHouse", HeroPlace + new Vector3(0f, 0f, 20f));
            Push(0, new cmdLightHouseWorking { working = true });
            ElectricBarrier near = Create<ElectricBarrier>(52, "ElectricBarrier", HeroPlace + new Vector3(0f, 0f, 5f));
            ElectricBarrier far = Create<ElectricBarrier>(53, "ElectricBarrier", HeroPlace + new Vector3(0f, 0f, 200f));
            // A newly created barrier starts with its enabling object off, before any barrier
            // command has been sent.
            Assert.False(near.EnablingGameObject.activeSelf);
            Push(0, new cmdElectricBarriers { active = true });
            Tracker tracker = Create<Tracker>(54, "Tracker", HeroPlace);
            Rope rope = Create<Rope>(55, "Rope", Vector3.zero);
            // The tracker's first colour is pure blue, and its second is red 255 with green 128.
            // The arrow and the glow materials are checked against these below.
            Push(54, new cmdTrackerUpdate { rotation = 90f, color1B = 255, color2R = 255, color2G = 128 });
            // The origin and end are 4 units apart along z, which gives the rope's scale of 4 on
            // that axis.
            Push(55, new cmdRopeUpdate { origin = HeroPlace + Vector3.up, end = HeroPlace + new Vector3(0f, 1f, 4f) });
            Game.Frames(2);
            Assert.True(dynamite.Flare.activeSelf);
            Assert.True(lightHouse.WorkingEffectGameObject.activeSelf);
            Assert.True(near.EnablingGameObject.activeSelf);
            // The barrier's glow depends on its distance from the camera, not from the hero.
            float distance = (near.transform.position - Cameraman.Instance.Camera.transform.position).magnitude;
            // The strength is (1 - d / 80) ^ 0.7 × 5. For example, at d = 40 this gives 0.5 ^ 0.7
            // × 5 ≈ 0.616 × 5 ≈ 3.08.
            Assert.Equal(Mathf.Pow(1f - distance / 80f, 0.7f) * 5f, Float(near.Renderer.sharedMaterial, "_ColorStrength"), 4);
            // The barrier 200 units away stays off even though barriers were activated, because it
            // is past the 80-unit range the formula uses.
            Assert.False(far.EnablingGameObject.activeSelf);
            // The tracker sits half a unit above the hero, wherever it was created.
            Assert.Equal(Actor.Cutter.transform.position + Vector3.up * 0.5f, tracker.transform.position);
            // After two frames the yaw is somewhere above zero and at most 90. The tracker is
            // turning toward 90 degrees without necessarily having reached it.
            Assert.InRange(tracker.transform.eulerAngles.y, 0.01f, 90f);
            // The arrow takes the first colour, the glow the second.
            Color tint = tracker.GetComponent<Renderer>().sharedMaterials[1].GetColor("_TintColor");
            // The second colour is red 255 and green 128, so red must exceed green, which must be
            // above zero. Alpha is fixed at 0.75.
            Assert.True(tint.r > tint.g && tint.g > 0f && tint.a == 0.75f);
            tint = tracker.GetComponent<Renderer>().sharedMaterials[0].GetColor("_TintColor");
            Assert.True(tint.b > 0f && tint.r == 0f);
            Assert.Equal(HeroPlace + Vector3.up, rope.transform.position);
            // The rope sits at its origin and is scaled to the length between origin and end along
            // z.
            Assert.Equal(new Vector3(1f, 1f, 4f), rope.transform.localScale);

            Push(50, new cmdObjectActivate { active = false });
            Push(0, new cmdLightHouseWorking { working = false });
            Push(0, new cmdElectricBarriers { active = false });
            Game.Frames(1);
            // A single false check covers all three gadgets being switched off again.
            Assert.False(dynamite.Flare.activeSelf || lightHouse.WorkingEffectGameObject.activeSelf || near.EnablingGameObject.activeSelf);
        }

        [Fact]
        public void TheTripwireAndTheRemoteShowTheyAreDropped()
        {
            NewGame();
            Tripwire tripwire = Create<Tripwire>(56, "Tripwire", HeroPlace);
            Create(57, "RemoteControl", HeroPlace);
            // The tripwire goes in the right hand and the remote in the left, since rightHand = 0
            // selects the left.
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 56 });
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 0, propId = 57 });
            Game.Frames(1);
            // While held, the tripwire's flare is off and nothing has disintegrated.
            Assert.False(tripwire.Flare.activeSelf);
            Assert.Null(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 56, remove = true });
            Game.Frames(1);
            // Dropping the tripwire lights its flare and does not spawn a disintegration effect.
            Assert.True(tripwire.Flare.activeSelf);
            Assert.Null(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { propId = 57, remove = true });
            Game.Frames(1);
            // Dropping the remote, unlike the tripwire, spawns the disintegration effect.
            Assert.NotNull(GameObject.Find("PropDesintegrationEffectPrefab(Clone)"));
        }

        [Fact]
        public void TheMovingGadgetsFollowTheirPlaces()
        {
            NewGame();
            Prop pad = Create<Prop>(60, "Caisfrui", HeroPlace);
            Telepod telepod = Create<Telepod>(61, "Telepod", HeroPlace + Vector3.right);
            // The rotation is set directly on the transform. The next frame must put it back to
            // identity.
            telepod.transform.rotation = Quaternion.Euler(0f, 40f, 0f);
            Game.Frames(1);
            Assert.True(telepod.transform.rotation == Quaternion.identity);
            Push(61, new cmdObjectSetParent { parentId = 60 });
            Game.Frames(1);
            Assert.Same(pad, telepod.Parent);
            // When parented, the telepod sits 0.25 above the crate's origin and is pitched 90
            // degrees about x.
            Assert.Equal(new Vector3(0f, 0.25f, 0f), telepod.transform.localPosition);
            Assert.Equal(90f, telepod.transform.localEulerAngles.x, 3);
            // Moved onto another crate, it no longer goes with the first one.
            Create(65, "Caisfrui", HeroPlace + Vector3.forward);
            // The telepod is re-parented before the first crate is destroyed, all within the same
            // two frames.
            Push(61, new cmdObjectSetParent { parentId = 65 });
            Push(60, new cmdObjectDestroy());
            Game.Frames(2);
            // Destroying the old parent must leave the telepod alive and active.
            Assert.True(pad == null && telepod.gameObject.activeSelf);

            Boulder boulder = Create<Boulder>(62, "Boulder", HeroPlace);
            Crumb crumb = Create<Crumb>(63, "Crumb", HeroPlace);
            LavaBlockPlatform lava = Create<LavaBlockPlatform>(64, "LavaBlockPlatform", HeroPlace + new Vector3(0f, 2f, 5f));
            // The boulder is moved 3 units up and pitched 30 degrees about x.
            Push(62, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(-12f, 3f, 0f), rotation = Quaternion.Euler(30f, 0f, 0f) });
            Game.Frames(1);
            // The dust is placed one unit below the boulder, at y = 2, and keeps identity rotation
            // despite the boulder's pitch.
            Assert.Equal(HeroPlace + new Vector3(-12f, 2f, 0f), boulder.DustTransform.position);
            Assert.True(boulder.DustTransform.rotation == Quaternion.identity);
            Assert.Equal(1f, boulder.DirectionOnX);
            // The lava's fire sits at y = -1, below the platform's own height of 2, and keeps the
            // platform's x and z.
            Assert.Equal(new Vector3(HeroPlace.x, -1f, HeroPlace.z + 5f), lava.FireTransform.position);
            Game.Frames(10);
            // Over ten frames the crumb shrinks below unit scale.
            Assert.True(crumb.transform.localScale.x < 1f);
        }

        // A material's float, which the stand-in keeps and Unity's GetFloat would read.
        static float Float(Material material, string name = "_Fade")
        {
            // Reads the material's private mFloats dictionary by reflection. The dictionary is
            // keyed by property id, so an unset name throws KeyNotFoundException instead of
            // returning a default.
            var floats = (System.Collections.Generic.Dictionary<int, float>)typeof(Material).GetField("mFloats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(material);
            return floats[Shader.PropertyToID(name)];
        }

        [Fact]
        public void TheHologramFadesInWalksAndFadesOutBeforeItGoes()
        {
            NewGame();
            // The create command carries the actor type HeroHolo, so it is sent directly rather
            // than through Create.
            Push(65, new cmdObjectCreate { id = 65, templateName = "Holo", type = ActorTypes.HeroHolo, position = HeroPlace + Vector3.right, rotation = Quaternion.identity });
            Game.Frames(1);
            // The hologram is reached through its static Instance rather than by id.
            CutterHologram holo = CutterHologram.Instance;
            Material material = holo.GetComponent<Renderer>().sharedMaterial;
            // The plugin updates a live actor every frame.
            Func<bool> updated = () => { Push(65, new cmdActorUpdate()); return false; };
            Game.RunUntil(updated, 20);
            // After 20 updated frames the fade has not started yet.
            Assert.Equal(0f, Float(material));
            // The updates continue each frame until the fade reaches exactly 1, within 60 frames.
            Assert.True(Game.RunUntil(() => updated() || Float(material) == 1f, 60));
            Assert.False(holo.GetComponent<Animator>().GetBool(Animator.StringToHash("Walking")));
            // A position change on the live hologram makes it walk.
            Push(65, new cmdObjectUpdatePosition { position = HeroPlace + new Vector3(2f, 0f, 0f), rotation = Quaternion.identity });
            Game.Frames(1);
            Assert.True(holo.GetComponent<Animator>().GetBool(Animator.StringToHash("Walking")));

            Push(65, new cmdObjectDestroy());
            // Thirty frames after the destroy command the fade is partly down, but the object must
            // still exist.
            Game.Frames(30);
            Assert.InRange(Float(material), 0f, 0.99f);
            Assert.True(holo != null);
            // The hologram is removed only once the fade-out finishes, within 60 more frames.
            Assert.True(Game.RunUntil(() => holo == null, 60));
        }

        [Fact]
        public void TheSaverLightsUpWhileTheHeroSaves()
        {
            NewGame();
            // The saver's template name comes from GameManagerScene rather than being written
            // here.
            SaveGameProp saver = Create<SaveGameProp>(66, GameManagerScene.SaveGameTemplate, HeroPlace);
            // The saver goes in the left hand (rightHand = 0) and carries the Saver object type.
            Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { objectType = ObjectTypes.Saver, rightHand = 0, propId = 66 });
            Game.Frames(1);
            // The plugin's save action (the "SaveGame" descriptor) takes the hero into its save state.
            Push(Hero, new cmdActorStartAction { action = (HumanActions)70 });
            // After ten frames the hero is in the save state while the saver's light is still off.
            // It lights up within the next 30 frames.
            Game.Frames(10);
            Assert.NotNull(Actor.Cutter.CurrentStateSaveGame);
            Assert.False(saver.LightEffect.enabled);
            Game.Frames(30);
            Assert.True(saver.LightEffect.enabled);
        }

        // ---- effects

        // EffectManager's prefab each EffectTypes value spawns at its place, in the enum's order; null: placed otherwise (own tests).
        static readonly string[] EffectPrefabs = { "SimpleImpactPrefab", "TracerGunImpactPrefab", null, "ExplosionPrefab",
            "BoomerGunImpactPrefabs0", "BigCrumbsPrefab", "LavaPrefabs", "CactusWarningPrefab", "CactusExplodePrefab", "CactusExplodePrefab",
            "DartExplodePrefab", "DartExplodePrefab", "ObjectExplosionPrefabs", "RockEsplodePrefab", "BrokenMachinePrefab", "WhellSplashPrefab",
            "GazPrefabs0", "FishBitBloodPrefab", null, "TalanBulletImpactPrefab", "TalanBulletImpactPrefab", "TalanBulletImpactPrefab",
            "GrenadeGunImpactPrefabt", "LazerBulletImpactPrefab", null, "DustSmallPrefab", "DustBigLongPrefab", "LootAppearPrefab",
            "KarkitPoisonPrefab", "SharkBloodPrefab", "ZeedogSpitImpactPrefab", "MushroomExplosionPrefab", "PropDesintegrationEffectPrefab",
            "XueBulletPrefab", null, null, "PalaceBlatsPrefab", "PalaceFinalBlatsPrefab", null, null, "CinematicGeyzerPrefab" };

        /// <summary>
        /// Only yaw is applied, and it turns the axis along which landscape impacts search. The
        /// defaults of no parent and support type 0 are what the landscape tests use.
        /// </summary>
        static void Spawn(EffectTypes type, Vector3 place, int parentId = -1, EffectSupportEnvironmentTypes support = 0, int subType = 0, float yaw = 0f)
        {
            // The impacts on the landscape look for it along their rotation's axis.
            Push(0, new cmdEffectSpawn { effectType = type, position = place, rotation = Quaternion.Euler(0f, yaw, 0f), parentId = parentId, supportEnvironmentType = support, effectSubType = subType });
            Game.Frames(1);
        }

        [Fact]
        public void EachEffectTypeSpawnsItsEffectAtItsPlace()
        {
            NewGame();
            // The types come from the enum itself, so adding a value without extending
            // EffectPrefabs fails the length check.
            EffectTypes[] types = (EffectTypes[])Enum.GetValues(typeof(EffectTypes));
            Assert.Equal(types.Length, EffectPrefabs.Length);
            for (int i = 0; i < types.Length; i++)
            {
                if (EffectPrefabs[i] != null)
                {
                    // Each effect is spawned at its own x = i and z = 40, parented to the hero and
                    // marked as on a prop.
                    Spawn(types[i], new Vector3(i, 0f, 40f), Hero, EffectSupportEnvironmentTypes.OnProp);
                    GameObject effect = GameObject.Find(EffectPrefabs[i] + "(Clone)");
                    Assert.True(effect != null, types[i] + " spawned no " + EffectPrefabs[i]);
                    Assert.Equal(new Vector3(i, 0f, 40f), effect.transform.position);
                    // Renaming the found clone matters because some prefabs appear more than once,
                    // such as CactusExplodePrefab and TalanBulletImpactPrefab. Without the rename,
                    // a later Find would return the earlier clone.
                    effect.name = "seen";
                }
            }
        }

        [Fact]
        public void ImpactsFollowWhatTheyHit()
        {
            NewGame();
            // The slab's top face is at y = 0 around z = 30.
            Scenery(new Vector3(0f, -0.5f, 30f), new Vector3(4f, 1f, 4f));
            // With no parent and support type 0, the impact is placed on the landscape below it.
            // It becomes the hole variant at y = 0.02, just above the surface, instead of staying
            // at y = 0.3.
            Spawn(EffectTypes.SimpleGunBulletImpact, new Vector3(0f, 0.3f, 30f), -1, 0, 0, 90f);
            Assert.Equal(new Vector3(0f, 0.02f, 30f), GameObject.Find("SimpleImpactWithHolePrefab(Clone)").transform.position);
            // With the OnProp support type, the tracer impact keeps its plain prefab.
            Spawn(EffectTypes.TracerGunBulletImpact, new Vector3(0f, 0.3f, 30f), -1, EffectSupportEnvironmentTypes.OnProp);
            Assert.NotNull(GameObject.Find("TracerGunImpactPrefab(Clone)"));

            // The HUD weapon level of 1 selects the perforator impact prefab with the matching
            // suffix 1.
            Push(0, new cmdHUDStatusUpdate { life = 1f, isVisible = true, weaponLevelNumber = 1 });
            Spawn(EffectTypes.PerforatorGunBulletImpact, new Vector3(0f, 0.3f, 30f), -1, 0, 0, 90f);
            GameObject drill = GameObject.Find("PerforatorBulletImpactPrefabs1(Clone)");
            // The drill effect sits one unit back toward the camera from the hit point, because
            // camera forward is a unit vector.
            Assert.Equal(new Vector3(0f, 0.3f, 30f) - Cameraman.Instance.Camera.transform.forward, drill.transform.position);
            Assert.NotNull(GameObject.Find("SmoketPrefab(Clone)"));
            Assert.NotNull(GameObject.Find("SmallCrumbsPrefab(Clone)"));

            // The subType carries the WindEssence flag. This tints the actor hit, which is placed
            // at the hero's origin as his child.
            Spawn(EffectTypes.SimpleGunBulletImpact, HeroPlace + new Vector3(0f, 1.5f, 0f), Hero, EffectSupportEnvironmentTypes.OnActor, (int)ActorDramaFlags.WindEssence);
            GameObject hit = GameObject.Find("ActorHitPrefab(Clone)");
            Assert.Same(Actor.Cutter, hit.GetComponentInParent<Actor>());
            Assert.Equal(Vector3.zero, hit.transform.localPosition);
            Assert.Equal(EffectManager.Instance.AirEssenceColor, hit.GetComponent<ParticleSystem>().startColor);

            Spawn(EffectTypes.ClawGunBulletImpact, HeroPlace + new Vector3(0f, 1f, 5f), Hero, EffectSupportEnvironmentTypes.OnActor);
            Shield shield = Actor.Cutter.LinkedShield;
            Assert.True(shield.gameObject.activeSelf);
            // The claw impact on the hero activates his shield, and the impact lands on the
            // shield's surface, one radius from its centre.
            Assert.Equal(shield.Radius, (GameObject.Find("TalanBulletImpactPrefab(Clone)").transform.position - shield.transform.position).magnitude, 3);
        }

        [Fact]
        public void AVipsDeathGhostFliesToTheHeroAndKillsHim()
        {
            NewGame();
            // No frame is run after this create, so it is handled in the same frame as the effect
            // spawn that follows.
            Push(67, new cmdObjectCreate { id = 67, templateName = "Holo", type = ActorTypes.HeroHolo, position = HeroPlace + new Vector3(0f, 0f, 6f), rotation = Quaternion.identity });
            // The effect is parented to the hologram 67, with the FireEssence flag combined with 1
            // as its subType.
            Spawn(EffectTypes.DyingEssence, HeroPlace + new Vector3(0f, 1f, 6f), 67, 0, (int)ActorDramaFlags.FireEssence | 1);
            GameObject essence = GameObject.Find("ActorDeathPrefab(Clone)");
            Assert.Equal(EffectManager.Instance.FireEssenceColor, essence.GetComponent<ParticleSystem>().startColor);
            DeathGhost ghost = UnityEngine.Object.FindObjectOfType<DeathGhost>();
            Assert.Equal(EffectManager.Instance.FireEssenceColor, ghost.GetComponentInChildren<Light>().color);
            Assert.True(DeathGhost.IsActive);

            // The ghost reaches the hero and kills him within 600 frames, and then stays attached
            // to him.
            Assert.True(Game.RunUntil(() => Actor.Cutter.IsDead, 600));
            Assert.Same(Actor.Cutter.transform, ghost.transform.parent);
            Assert.Equal("You killed someone the story needed.", Board.Instance.Text.text.TrimEnd());
            // The ghost is removed later, and its static IsActive flag clears with it.
            Assert.True(Game.RunUntil(() => ghost == null, 600));
            Assert.False(DeathGhost.IsActive);
        }

        [Fact]
        public void GeysersAndTorchesComeAndGo()
        {
            NewGame();
            Push(0, new cmdGeysersCreate { id = 1, pos = new Vector3(0f, 0f, 20f) });
            Game.Frames(1);
            // A new geyser starts with its emission off.
            ParticleSystem geyser = GameObject.Find("GeyserPrefabs(Clone)").GetComponent<ParticleSystem>();
            Assert.False(geyser.enableEmission);
            Push(0, new cmdGeysersUpdate { id = 1 });
            Game.Frames(1);
            Assert.True(geyser.enableEmission);
            // An update starts the emission, and it switches off by itself within 30 frames.
            Game.Frames(30);
            Assert.False(geyser.enableEmission);

            // Torches are created with sizes 1, 1.5, 3 and 4.5 at x = 0 to 3. The torch of size 3
            // at x = 2 is the TorshPrefabs2 clone, and the one of size 4.5 at x = 3 is
            // TorshPrefabs3.
            float[] sizes = { 1f, 1.5f, 3f, 4.5f };
            for (int i = 0; i < sizes.Length; i++)
            {
                Push(0, new cmdTorshCreate { id = i, size = sizes[i], pos = new Vector3(i, 0f, 20f) });
            }
            // Deactivating torch 2 is pushed in the same frame as the creates and the geyser's
            // destroy.
            Push(0, new cmdTorshActivate { id = 2, active = false });
            Push(0, new cmdGeysersDestroy { id = 1 });
            Game.Frames(1);
            Assert.True(geyser == null);
            GameObject torch = GameObject.Find("TorshPrefabs2(Clone)");
            Assert.Equal(new Vector3(2f, 0f, 20f), torch.transform.position);
            // A deactivated torch has its particle emission, its light and its audio all switched
            // off.
            Assert.False(torch.GetComponent<ParticleSystem>().emission.enabled || torch.GetComponentInChildren<Light>().enabled);
            Assert.False(torch.GetComponentInChildren<AudioSource>().enabled);
            Assert.Equal(new Vector3(3f, 0f, 20f), GameObject.Find("TorshPrefabs3(Clone)").transform.position);
            Push(0, new cmdTorshDestroy { id = 2 });
            Game.Frames(1);
            // Unity's == treats the destroyed torch as null.
            Assert.True(torch == null);
        }

        [Fact]
        public void TheXuePalaceTheProbeAndTheFlashPlayTheirParts()
        {
            NewGame();
            Animator palace = Create<Animator>(68, "XuePalace", Vector3.zero);
            Animator probe = Create<Animator>(69, "FirstContactProbe", Vector3.zero);
            // All five effects are spawned at the origin. They drive the animators and the camera
            // overlay rather than placing prefabs.
            foreach (EffectTypes type in new[] { EffectTypes.XuePalaceSink, EffectTypes.XuePalaceColapse, EffectTypes.ProbeWarning, EffectTypes.ProbeLaunch, EffectTypes.Flash })
            {
                Spawn(type, Vector3.zero);
            }
            Assert.True(palace.GetBool(Animator.StringToHash("Sink")) && palace.GetBool(Animator.StringToHash("Colapse")));
            Assert.True(PalaceSinking.IsCollapsing);
            Assert.True(probe.GetBool(Animator.StringToHash("WarnUp")) && probe.GetBool(Animator.StringToHash("Launch")));
            // The Flash effect turns on the camera's flash overlay.
            Assert.True(Cameraman.Instance.FlashScreenOverlay.enabled);
        }

        [Fact]
        public void ActorEffectsStartAndStop()
        {
            NewGame();
            // Two frames pass before checking so the burning state and the shield are both in
            // place.
            Push(Hero, new cmdActorStartEffect { effect = ActorEffect.Burning });
            Game.Frames(2);
            Assert.True(Actor.Cutter.IsBurning);
            Assert.True(Actor.Cutter.LinkedShield.gameObject.activeSelf);
            ParticleSystem flame = GameObject.Find("FlamePrefab(Clone)").GetComponent<ParticleSystem>();
            // Effect None stops the burning and the flame's emission at once, and the flame object
            // itself is destroyed within 200 frames.
            Push(Hero, new cmdActorStartEffect { effect = ActorEffect.None });
            Game.Frames(1);
            Assert.False(Actor.Cutter.IsBurning || flame.enableEmission);
            Assert.True(Game.RunUntil(() => flame == null, 200));

            Push(67, new cmdObjectCreate { id = 67, templateName = "Holo", type = ActorTypes.HeroHolo, position = HeroPlace + new Vector3(0f, 0f, 5f), rotation = Quaternion.identity });
            Push(67, new cmdActorStartEffect { effect = ActorEffect.PrepareHealing });
            Game.Frames(1);
            Transform healing = GameObject.Find("HealingEffectPrefabs(Clone)").transform;
            // A prepared heal is carried in the hologram's right hand.
            Assert.Equal("RightHand", healing.parent.name);
            Push(67, new cmdActorStartEffect { effect = ActorEffect.LaunchHealing, partnerId = Hero });
            // The launch names the hero as partner, and an actor update follows in the same frame.
            Push(67, new cmdActorUpdate());
            Game.Frames(2);
            Assert.Null(healing.parent);
            // Once launched, the effect is detached and has moved from the hologram at z + 5
            // toward the hero.
            Assert.True(healing.position.z < HeroPlace.z + 5f);
            // A launch with no healing prepared: the effect ends at once instead of failing every frame.
            int logged = Debug.Logged.Count;
            Push(Hero, new cmdActorStartEffect { effect = ActorEffect.LaunchHealing, partnerId = 67 });
            Game.Frames(3);
            Assert.DoesNotContain(Debug.Logged.Skip(logged), l => l.StartsWith("Exception"));

            Push(Hero, new cmdActorStartEffect { effect = ActorEffect.Disolve });
            Game.Frames(1);
            // The dissolve effect is parented to the hero.
            Assert.Same(Actor.Cutter.transform, GameObject.Find("DisolveEffectPrefabs(Clone)").transform.parent);
            Push(Hero, new cmdActorStartEffect { effect = ActorEffect.EnterPortal });
            Game.Frames(1);
            EnterPortalEffect portal = Actor.Cutter.GetComponentInChildren<EnterPortalEffect>();
            Assert.True(portal.IsTeleportingCutter);
            // The portal hides the hero's representation within 60 frames.
            Assert.True(Game.RunUntil(() => !Actor.Cutter.RepresentationGameObject.activeSelf, 60));
        }

        // ---- vegetation and eyes

        static object ShaderGlobal(string name)
        {
            // Reads the private static globals dictionary of Shader by reflection. Unlike Float,
            // it returns null when the name was never set.
            var globals = (System.Collections.Generic.Dictionary<int, object>)typeof(Shader).GetField("globals", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            object value;
            return globals.TryGetValue(Shader.PropertyToID(name), out value) ? value : null;
        }

        [Fact]
        public void TheHerosVegetationColliderAndEyesReachTheShaders()
        {
            NewGame();
            // One frame after the new game, the hero's collider and eyes have published their
            // values to the shaders.
            Game.Frames(1);
            VegetationCollider collider = Actor.Cutter.GetComponent<VegetationCollider>();
            // Casting a Vector3 to Vector4 sets w to 0.
            Assert.Equal((Vector4)HeroPlace, ShaderGlobal("cutterCollisionPosition"));
            // The collider's radius, strength and safe distance are packed into one vector, with 0
            // in w.
            Assert.Equal(new Vector4(collider.radius, collider.strength, collider.safeDistance, 0f), ShaderGlobal("cutterCollisionData"));
            Transform head = Actor.Cutter.GetComponentInChildren<EyesProjection>().transform;
            // The shader receives the head's world-to-local matrix.
            Assert.Equal(head.worldToLocalMatrix, ShaderGlobal("_Head_Matrix"));

            ComputeBuffer buffer = (ComputeBuffer)ShaderGlobal("vegetationCollisionDataBuffer");
            // The buffer's data field is read by reflection. It must hold a single entry carrying
            // the hero's x and z and the collider's radius.
            var data = (VegetationCollisionStaticMonoBehaviour.CollisionData[])typeof(ComputeBuffer).GetField("data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(buffer);
            Assert.Equal(new Vector2(HeroPlace.x, HeroPlace.z), Assert.Single(data).position);
            Assert.Equal(collider.radius, data[0].radius);
        }

        // ---- weapons

        [Fact]
        public void EachOfTheSixWeaponsIsPutInHand()
        {
            NewGame();
            // Six guns are created with ids 30 to 35, using the template names in
            // ArmouryScene.Guns order, all at the origin.
            for (int i = 0; i < 6; i++)
            {
                Gun gun = Create<Gun>(30 + i, ArmouryScene.Guns[i], Vector3.zero);
                // Changing the weapon representation puts the gun in the right hand and switches
                // off its plugin mesh updates, with the call sent false.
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
            // Aiming with overheating for 30 frames starts the smoke. The smoke is moved under
            // Effect.Root while it emits.
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true, weaponOverHeating = true });
            Game.Frames(30);
            Assert.True(tracer.OverHeatingSmoke.enableEmission);
            Assert.Same(Effect.Root, tracer.OverHeatingSmoke.transform.parent);
            // The glow's alpha settles between 0.15 and 0.3.
            Assert.InRange(tracer.OverHeatingGlowRenderer.sharedMaterial.GetColor("_TintColor").a, 0.15f, 0.3f);
            // An update without aiming or overheating stops the smoke and parents it back to the
            // gun.
            Push(Hero, new cmdActorUpdate { userControlEnabled = true });
            Game.Frames(1);
            Assert.False(tracer.OverHeatingSmoke.enableEmission);
            Assert.Same(tracer.transform, tracer.OverHeatingSmoke.transform.parent);

            // The weapon level is set before the cooker is taken. At level 2 the flame's start
            // lifetime is 1.6.
            Push(0, new cmdHUDStatusUpdate { life = 1f, isVisible = true, weaponType = ObjectTypes.CoockerGun, weaponLevelNumber = 2 });
            CoockerGun cooker = (CoockerGun)TakeGun(21, "CoockerGun", ObjectTypes.CoockerGun);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true, coockerFiring = true });
            Game.Frames(2);
            ParticleSystem flame = Effect.Root.Find("CoockerFlame(Clone)").GetComponent<ParticleSystem>();
            Assert.True(flame.enableEmission);
            Assert.Equal((ParticleSystem.MinMaxCurve)1.6f, flame.main.startLifetime);
            // The flame light is switched on while firing and off again once firing stops.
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
            // Bullet type 2 is spawned under handle 703, which SetDartPosition is then called for.
            Push(703, new cmdBulletSpawn { id = 6, bulletType = (BulletTypes)2, pos = HeroPlace + Vector3.up, rot = Quaternion.identity });
            Game.Frames(2);
            Vector3 camera = (Vector3)Assert.Single(Calls("SetDartPosition", 703)).Args[1];
            // The position reported in SetDartPosition must equal the dart bullet's own position.
            Assert.Equal(camera, WeaponManager.Instance.ActiveBullets[6].transform.position);

            Push(0, new cmdHUDStatusUpdate { life = 1f, isVisible = true, weaponLevelNumber = 2 });
            TakeGun(21, "PerforatorGun", ObjectTypes.PerforatorGun);
            // At weapon level 2 the perforator bullet uses the prefab with suffix 2. A second
            // update below gives it one more frame of travel.
            Shoot(704, 7, BulletTypes.PerforatorGunBullet, HeroPlace + Vector3.up, HeroPlace + new Vector3(0f, 1f, 3f));
            Push(0, new cmdBulletUpdate { id = 7, pos = HeroPlace + new Vector3(0f, 1f, 4f), rot = Quaternion.identity });
            Game.Frames(1);
            Bullet drill = WeaponManager.Instance.ActiveBullets[7];
            Assert.Equal("PerforatorGunBullet2(Clone)", drill.name);
            // The drill has turned about its own z axis by then.
            Assert.NotEqual(0f, drill.transform.localEulerAngles.z);

            BoomerGun boomer = (BoomerGun)TakeGun(22, "BoomerGun", ObjectTypes.BoomerGun);
            Push(Hero, new cmdActorUpdate { userControlEnabled = true, aiming = true });
            // Twenty-five frames of full charge light the charge effect to intensity 4 and switch
            // on its line renderer.
            for (int i = 0; i < 25; i++)
            {
                Push(Hero, new cmdActorChargeGun { charge = 1f, color = Color.white, localPosition = Vector3.forward });
                Game.Frames(1);
            }
            Transform charge = boomer.HotSpot.Find("BoomerCharge(Clone)");
            Assert.True(charge.gameObject.activeSelf);
            Assert.Equal(4f, charge.GetComponentInChildren<Light>().intensity, 3);
            Assert.True(charge.GetComponent<LineRenderer>().enabled);
            // Twenty-five frames at zero charge hide the charge effect again.
            for (int i = 0; i < 25; i++)
            {
                Push(Hero, new cmdActorChargeGun { charge = 0f });
                Game.Frames(1);
            }
            Assert.False(charge.gameObject.activeSelf);
            Shoot(705, 8, (BulletTypes)4, HeroPlace + Vector3.up, HeroPlace + new Vector3(0f, 1f, 3f));
            BoomerBullet boom = (BoomerBullet)WeaponManager.Instance.ActiveBullets[8];
            // The bullet of type 4 has three representations. Only the third is active.
            Assert.Equal(new[] { false, false, true }, boom.Representations.Select(r => r.activeSelf));
        }
    }
}
