/*
 * Tests drive a new game only through the plugin's command queue and the frame loop: each test
 * pushes commands (create, place, start action, per-frame actor updates), advances frames with
 * Game.Frames, then checks actor state, animator parameters and the calls Unity made back to the
 * plugin, recorded in OutcastPlugin.Calls. Run pushes the hero's per-frame update, and optionally
 * other actors', before each frame, so any actor a test wants kept alive must be listed in every
 * Run it spans. Act, Place and most pushes take effect only at the next frame, which is why each
 * is followed by a Run. The two static flags carry swimming and aiming into every hero update.
 */
using System;
using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;
using static OutcastBridge;

namespace Outcast.Tests
{
    // Actors, their states, NPCs, riding and animals, through a new game's world.
    public class ActorJobsTests : EngineTest
    {
        /// <summary>
        /// The plugin addresses actors by id cast to IntPtr; this is the hero's handle for pushes
        /// and for matching recorded call arguments.
        /// </summary>
        static readonly IntPtr Hero = (IntPtr)WorldScene.HeroId;
        /// <summary>
        /// Static, so Run can read them without an instance; every hero update sends their current
        /// values.
        /// </summary>
        static bool sSwimming;
        static bool sAiming;

        /// <summary>
        /// xUnit builds a new instance per test, so resetting the static flags here keeps one
        /// test's swimming or aiming from reaching the next, even if it failed before clearing
        /// them.
        /// </summary>
        public ActorJobsTests()
        {
            sSwimming = sAiming = false;
        }

        /// <summary>
        /// Pushes the create command and advances one frame so it is processed, then fetches the
        /// instance by the same id; callers take .actor, .prop or .transform from it depending on
        /// the template.
        /// </summary>
        static ObjectInstance Create(int id, string template, Vector3 position, ActorTypes type = ActorTypes.Generic, string name = null)
        {
            // The default name is null and the rotation is always identity; tests that need a
            // facing call Place afterwards.
            OutcastPlugin.Push(new cmdObjectCreate { id = id, templateName = template, name = name, type = type, position = position, rotation = Quaternion.identity });
            Game.Frames(1);
            return OutcastBridge.Instance.GetObjectInstance(id);
        }

        // Frames in which the plugin updates the hero and these actors, as it does every frame (an actor it stops updating is culled).
        static void Run(int frames, params int[] actors)
        {
            // Zero frames does nothing; each iteration sends the updates and then advances exactly
            // one frame.
            for (int i = 0; i < frames; i++)
            {
                // The hero always gets user control, normal animation speed and the current swim
                // and aim flags, so a test cannot leave the hero un-updated.
                OutcastPlugin.Push(Hero, new cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f, swiming = sSwimming, aiming = sAiming });
                // Listed actors get a bare update with only the animation speed; actors left out
                // receive nothing for that frame.
                foreach (int id in actors)
                    OutcastPlugin.Push((IntPtr)id, new cmdActorUpdate { animationSpeed = 1f });
                Game.Frames(1);
            }
        }

        /// <summary>
        /// Starts the action at High priority on the hero unless another actor is given; target 0
        /// means no target. Nothing runs until the next frame.
        /// </summary>
        static void Act(HumanActions action, int target = 0, IntPtr? actor = null)
        {
            OutcastPlugin.Push(actor ?? Hero, new cmdActorStartAction { action = action, level = ActionPriority.High, targetId = target });
        }

        /// <summary>
        /// Only yaw is set, turning about the world Y axis; the new pose applies at the next frame.
        /// </summary>
        static void Place(int id, Vector3 position, float yaw = 0f)
        {
            OutcastPlugin.Push((IntPtr)id, new cmdObjectUpdatePosition { position = position, rotation = Quaternion.Euler(0f, yaw, 0f) });
        }

        /// <summary>
        /// True when any active state is of type T; several states can be active together, as the
        /// movement test checks StateMoveOnGround and StateIdle at once.
        /// </summary>
        static bool InState<T>(Actor actor) where T : StateBase
        {
            return actor.ActiveStates.Any(s => s is T);
        }

        /// <summary>
        /// Reads a float animator parameter by the hash of its name, the way the actor's animator
        /// stores it.
        /// </summary>
        static float Param(Actor actor, string name)
        {
            return actor.LinkedAnimator.GetFloat(Animator.StringToHash(name));
        }

        // ==== Actor core ===============================================================

        [Fact]
        public void APluginCreatedTalanFollowsTheBridgePlaysAnimsAndTheActorsReportBack()
        {
            // A fresh game first, so the world, hero and recorded calls exist before anything is
            // created.
            NewGame();
            Actor talan = Create(10, ActorTemplates.Talan, new Vector3(25f, 0f, 25f), ActorTypes.Priest).actor;
            Assert.True(talan.isActiveAndEnabled);
            // Creation alone reports mecanim flags 5 for actor 10 to the plugin.
            Assert.True(Called("SetMecanimFlags", (IntPtr)10, 5));

            // The placed position and the Move action arrive together; after two updates the Talan
            // stands exactly where the plugin put it.
            Place(10, new Vector3(30f, 0f, 25f), 90f);
            Act(HumanActions.Move, actor: (IntPtr)10);
            Run(2, 10);
            Assert.Equal(new Vector3(30f, 0f, 25f), talan.transform.position);
            Assert.Equal(HumanActions.Move, talan.CurrentPluginPrimaryAction);
            // The feedback struct carries the actor's handle, so this matches feedback sent for
            // the Talan and not for the hero.
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "SetMecanimFeedback" && ((MecanimFeedback)c.Args[0]).pOActor == (IntPtr)10);

            // The plugin plays one of the anims the bundle registered, then stops it.
            int greet = (int)OutcastPlugin.Calls.First(c => c.Name == "RegisterAnim" && (string)c.Args[0] == "talan_greet").Args[1];
            // unityAnimID must be the id Unity returned at registration, looked up above from the
            // recorded RegisterAnim call; First throws if the bundle never registered the clip.
            OutcastPlugin.Push((IntPtr)10, new cmdActorPlayAnim { animID = 5, unityAnimID = greet, speed = 1f });
            Run(3, 10);
            // The clip plays on layer 1, not the base layer, so the test reads clip info and
            // weight there.
            Assert.Equal("talan_greet", talan.LinkedAnimator.GetCurrentAnimatorClipInfo(1)[0].clip.name);
            Assert.True(talan.LinkedAnimator.GetLayerWeight(1) > 0f);
            OutcastPlugin.Push((IntPtr)10, new cmdActorStopAnim { unityAnimID = greet, fadeOutDuration = 0.1f });
            Run(10, 10);
            // Ten frames after a 0.1 s fade-out the layer weight must be exactly zero, not merely
            // falling.
            Assert.Equal(0f, talan.LinkedAnimator.GetLayerWeight(1));
            // The priest's work anim carries the effect event, which it hands to the plugin.
            Assert.False(Called("AnimationEvent"));
            int work = (int)OutcastPlugin.Calls.First(c => c.Name == "RegisterAnim" && (string)c.Args[0] == ActorTemplates.TalanWork).Args[1];
            OutcastPlugin.Push((IntPtr)10, new cmdActorPlayAnim { animID = 6, unityAnimID = work, speed = 1f });
            Run(60, 10);
            Assert.True(Called("AnimationEvent"));
            // The work clip loops: its event comes back each cycle.
            Run(60, 10);
            // An exact count of two after two 60-frame spans means one event per loop; a repeated
            // or missed event would change it.
            Assert.Equal(2, OutcastPlugin.Calls.Count(c => c.Name == "AnimationEvent"));

            // Burnt to death, then brought back by the plugin.
            OutcastPlugin.Push((IntPtr)10, new cmdActorImpact { reaction = Actor.ReactionTypes.Burn, veloc = Vector3.forward });
            // 70 frames give the burn reaction time to finish and kill the actor.
            Run(70, 10);
            Assert.True(talan.IsDead);
            OutcastPlugin.Push((IntPtr)10, new cmdActorReborn());
            Run(2, 10);
            Assert.False(talan.IsDead);
            // Rebirth must also bring the ragdoll's puppet back to Alive and re-enable the
            // full-body IK, not only clear IsDead.
            Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Alive, talan.GetComponent<Ragdoll>().puppet.state);
            Assert.True(talan.LinkedFullBodyBipedIk.enabled);

            // The hero's reload tells the plugin its steps; a jump ends once the hero is back on the ground.
            Act(HumanActions.ReloadWeapon);
            Run(70);
            Assert.True(Called("SetCurrentActionStep", Hero, true, 2));
            Assert.True(Called("SetCurrentActionStep", Hero, true, 3));
            Act(HumanActions.Jump);
            // 150 frames cover the jump and landing; the action ends with the flag false.
            Run(150);
            Assert.True(Called("EndCurrentAction", Hero, false));

            // A new skin for the hero: its IKs take the animator's bones.
            OutcastPlugin.Push(Hero, new cmdActorUpdateSkinMeshReferences());
            // After the skin update the IK's pelvis reference is the same Transform the animator
            // returns for the hips.
            Run(1);
            Assert.Same(Actor.Cutter.LinkedAnimator.GetBoneTransform(HumanBodyBones.Hips), Actor.Cutter.LinkedFullBodyBipedIk.references.pelvis);
        }

        [Fact]
        public void AnActorThePluginStopsUpdatingIsCulledUntilItsNextUpdate()
        {
            NewGame();
            Actor talan = Create(10, ActorTemplates.Talan, new Vector3(25f, 0f, 25f), ActorTypes.Farmer).actor;
            // Two updated frames, then forty in which only the hero is updated, give the cull time
            // to happen.
            Run(2, 10);
            Run(40);
            Assert.False(talan.gameObject.activeSelf);
            // The hero is updated in every Run, so it must stay active while the Talan is culled.
            Assert.True(Actor.Cutter.gameObject.activeSelf);
            // A single update for the Talan is enough to bring it back.
            Run(1, 10);
            Assert.True(talan.gameObject.activeSelf);
        }

        // ==== Movement states ==========================================================

        [Fact]
        public void MoveInputRelativeToTheCameraDrivesTheHero()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            // Flattened to the XZ plane and normalized, so the comparison below ignores the
            // camera's pitch.
            Vector3 cameraForward = Vector3.Scale(Cameraman.Instance.transform.forward, new Vector3(1f, 0f, 1f)).normalized;
            // The hero faces the camera's right; forward on the stick means the camera's forward.
            Place(WorldScene.HeroId, WorldScene.StartPoint, Quaternion.LookRotation(Cameraman.Instance.transform.right).eulerAngles.y);
            Run(2);
            Assert.True(InState<StateMoveOnGround>(hero) && InState<StateIdle>(hero));
            Input.SetKey(KeyCode.W, true);
            Run(30);
            // A dot product above 0.9 means the hero's heading is within about 26 degrees of the
            // camera's flattened forward.
            Assert.True(Vector3.Dot(hero.transform.forward, cameraForward) > 0.9f);
            Assert.True(Param(hero, "Forward") > 0.5f);
            Assert.True(InState<StateMoveCycle>(hero));
            // Shift on top of W sets the Fast parameter while W stays held.
            Input.SetKey(KeyCode.LeftShift, true);
            Run(30);
            Assert.True(Param(hero, "Fast") > 0.5f);
            Input.SetKey(KeyCode.W, false);
            Input.SetKey(KeyCode.LeftShift, false);
            Run(30);
            // Thirty frames after both keys are released, Forward has dropped below 0.1.
            Assert.True(Param(hero, "Forward") < 0.1f);
            Assert.True(Called("GetGroundAttributes"));
        }

        [Theory]
        [InlineData(2f, false)]
        [InlineData(4f, true)]
        public void OnlyAFallFromAboveThreeMetresHurts(float height, bool hurts)
        {
            NewGame();
            // The hero is set at the test height, then 0.5 m, then the ground, three frames each,
            // so it ends grounded after starting from the chosen height.
            foreach (float y in new[] { height, 0.5f, 0f })
            {
                Place(WorldScene.HeroId, WorldScene.StartPoint + Vector3.up * y);
                Run(3);
            }
            Assert.True(Actor.Cutter.CurrentStateGroundChecker.IsGrounded);
            // 2 m must not report fall damage and 4 m must.
            Assert.Equal(hurts, Called("AddPlayerDamagesAfterFall"));
        }

        [Fact]
        public void StairsFromTheGroundAttributesAndASideStepWhileSprintingSlowlyRolls()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Run(2);
            Assert.False(hero.CurrentStateMoveOnGround.IsOnStairs);
            // Stepping from one prop straight onto another, the hero no longer stands on the first.
            Prop first = Create(30, ActorTemplates.Box, WorldScene.StartPoint + new Vector3(4f, 0f, 0f)).prop;
            // The boxes are 1 m apart, so the hero steps from the top of one straight onto the
            // other with no ground frame between.
            Prop second = Create(31, ActorTemplates.Box, WorldScene.StartPoint + new Vector3(5f, 0f, 0f)).prop;
            Place(WorldScene.HeroId, first.transform.position + Vector3.up * 0.5f);
            Run(2);
            Assert.True(first.IsPlayerPlatform);
            Place(WorldScene.HeroId, second.transform.position + Vector3.up * 0.5f);
            Run(2);
            // The platform flag moves to the second box and is cleared on the first.
            Assert.True(second.IsPlayerPlatform && !first.IsPlayerPlatform);
            Place(WorldScene.HeroId, WorldScene.StartPoint);
            // A 4 m cube of ground attributes centred on the start point, tagged as stairs,
            // surrounds the hero once it is back there.
            GroundAttributes stairs = new GameObject("Stairs").AddComponent<GroundAttributes>();
            stairs.transform.position = WorldScene.StartPoint;
            stairs.Size = new Vector3(4f, 4f, 4f);
            stairs.AttributesToSet = GroundAtributes.Stair;
            Run(2);
            Assert.True(hero.CurrentStateMoveOnGround.IsOnStairs);

            // Sprinting sideways from a stand is a dodge roll (the rule ignores stairs).
            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.D, true);
            Run(10);
            Input.SetKey(KeyCode.LeftShift, false);
            Input.SetKey(KeyCode.D, false);
            // The keys were released without a frame run since, so the roll state is read as it
            // was while they were held.
            Assert.True(InState<StateRoll>(hero));
            Assert.True(hero.CurrentStateRoll.RollingRight);
        }

        // ==== Traversal ================================================================

        [Fact]
        public void JumpLedgeClimbSwimAndDiveRunTheirStates()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Act(HumanActions.Jump);
            Run(2);
            Assert.True(InState<StateJump>(hero) && InState<StateFly>(hero));
            // The jump's vertical velocity is compared exactly with 5; the platforming test
            // expects 6.5 with JumpHigher.
            Assert.Equal(5f, hero.LinkedRigidbody.velocity.y);
            Run(150);
            Assert.True(InState<StateIdle>(hero));

            // In the air in front of a wall whose top is within reach, the hero grabs the ledge and climbs.
            BoxCollider wall = new GameObject("Wall").AddComponent<BoxCollider>();
            wall.gameObject.layer = LayerMask.NameToLayer("Static Environment - close clipping");
            wall.size = new Vector3(4f, 2.5f, 1f);
            wall.transform.position = WorldScene.StartPoint + new Vector3(0f, 1.25f, 1.2f);
            // One metre up places the hero in the air beside the wall, where a ledge grab can
            // start.
            Place(WorldScene.HeroId, WorldScene.StartPoint + Vector3.up);
            Run(3);
            Assert.True(InState<StateClimbLedge>(hero));
            Assert.Equal(2.5f, hero.LedgePosition.y, 3);
            Run(70);
            Assert.True(InState<StateIdle>(hero));
            // The wall is removed and the hero put back so the swim section below starts on open
            // ground.
            UnityEngine.Object.Destroy(wall.gameObject);
            Place(WorldScene.HeroId, WorldScene.StartPoint);

            // In water: the plugin's swim drives the hero; a dive ends the action and swims on.
            sSwimming = true;
            Act(HumanActions.Swim);
            // The swim update points one metre below the start, yet the hero must keep the start
            // height.
            OutcastPlugin.Push(Hero, new cmdCutterUpdateSwim { position = WorldScene.StartPoint + Vector3.down, mode = SwimMode.Swim });
            Run(30);
            Assert.True(InState<StateSwim>(hero));
            Assert.True(Called("SetMecanimFlags", Hero, 5));
            Assert.Equal(WorldScene.StartPoint.y, hero.transform.position.y, 3);
            // Counted before the dive so the later comparison shows an EndCurrentAction sent after
            // the dive started.
            int ends = OutcastPlugin.Calls.Count(c => c.Name == "EndCurrentAction");
            Act(HumanActions.Dive);
            Run(3);
            Assert.True(InState<StateDive>(hero));
            Run(70);
            Assert.True(InState<StateSwim>(hero));
            Assert.True(OutcastPlugin.Calls.Count(c => c.Name == "EndCurrentAction") > ends);
            // Clearing the flag sends non-swimming updates, and within two frames the hero is idle
            // on land again.
            sSwimming = false;
            Run(2);
            Assert.True(InState<StateIdle>(hero));
        }

        [Fact]
        public void PlatformingAndGroundAttributesAreasSetTheHerosFlagsAndCamera()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            // An area elsewhere, without the distant camera, updated before the hero's.
            new GameObject("Elsewhere").AddComponent<PlatformingArea>().transform.position = WorldScene.StartPoint + new Vector3(0f, 0f, 50f);
            // Both area components sit on one object, so they share its position and the 6 m size
            // copied below.
            GameObject areas = new GameObject("Areas");
            areas.transform.position = WorldScene.StartPoint;
            PlatformingArea platforming = areas.AddComponent<PlatformingArea>();
            platforming.Size = new Vector3(6f, 6f, 6f);
            // JumpHigher raises the jump's vertical velocity from 5 to 6.5, checked after the jump
            // below.
            platforming.DistantCamera = platforming.JumpHigher = true;
            GroundAttributes ground = areas.AddComponent<GroundAttributes>();
            ground.Size = platforming.Size;
            ground.GroundType = GroundTypes.Swamp;
            Run(2);
            Assert.Same(platforming, hero.LinkedPlatformingArea);
            Assert.Equal(GroundTypes.Swamp, hero.GroundType);
            Assert.True(Called("SetCameraConfig", CameraVector3.CameraType_PlatformingDistantCamera));
            Act(HumanActions.Jump);
            Run(2);
            Assert.Equal(6.5f, hero.LinkedRigidbody.velocity.y, 3);
            // 150 frames let the hero land before the next jump.
            Run(150);

            // On a slope not suitable for jumping, the jump is cancelled.
            ground.AttributesToSet = GroundAtributes.NotSuitable | GroundAtributes.Slope;
            int ends = OutcastPlugin.Calls.Count(c => c.Name == "EndCurrentAction");
            Act(HumanActions.Jump);
            Run(3);
            Assert.False(InState<StateJump>(hero));
            Assert.True(OutcastPlugin.Calls.Count(c => c.Name == "EndCurrentAction") > ends);

            // Ten metres along X leaves both 6 m cubes, whose half-size is 3 m, so the area,
            // ground type and camera all revert.
            Place(WorldScene.HeroId, WorldScene.StartPoint + new Vector3(10f, 0f, 0f));
            Run(2);
            Assert.Null(hero.LinkedPlatformingArea);
            Assert.Equal(GroundTypes.Default, hero.GroundType);
            // The last camera config sent, not merely any, must be the base camera.
            Assert.Equal(CameraVector3.CameraType_MarioBase, (int)OutcastPlugin.Calls.Last(c => c.Name == "SetCameraConfig").Args[0]);
        }

        // ==== Combat states ============================================================

        [Fact]
        public void AimingLocksItsTargetAPunchHitsAnEnemyAndAGorgorGrabsTheHero()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Create(20, ActorTemplates.Gun, WorldScene.StartPoint);
            // The gun is created first so the hand command has a prop with id 20 to put in the
            // right hand.
            OutcastPlugin.Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { objectType = ObjectTypes.GunClassic, rightHand = 1, propId = 20 });
            sAiming = true;
            Run(5);
            Assert.True(hero.IsEffectivelyAiming);
            // A Gorgor in the middle of the view, which the plugin's aim assist targets.
            Actor gorgor = Create(12, ActorTemplates.Gorgor, WorldScene.StartPoint + Vector3.right * 3f, ActorTypes.Gorgor).actor;
            Transform view = Cameraman.Instance.Camera.transform;
            // Ten metres along the camera's view and one metre below it keeps the Gorgor near the
            // middle of the view.
            Place(12, view.position + view.forward * 10f - Vector3.up);
            OutcastPlugin.Push(Hero, new cmdAimingTarget { targetId = 12 });
            // The Gorgor is listed so it receives updates and is not culled while the target is
            // locked.
            Run(5, 12);
            Assert.True(Param(gorgor, "Speed") > 1f);
            // Aiming is cleared and the target released, but no frame runs before the next checks,
            // so they read the lock made in the frames above.
            sAiming = false;
            OutcastPlugin.Push(Hero, new cmdAimingTarget { targetId = -1 });
            Assert.Same(gorgor.transform, hero.CurrentStateAim.LockedTargetTransform);
            // The aiming info sent to the plugin names the Gorgor's handle as the acquired target.
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "SetAiming" && ((AimingInfo)c.Args[0]).aquiredTargetOActor == (IntPtr)12);

            Create(11, ActorTemplates.Talan, WorldScene.StartPoint + Vector3.forward, ActorTypes.Soldier);
            // One metre ahead of the start and turned 180 degrees, the soldier faces the hero for
            // the punch.
            Place(11, WorldScene.StartPoint + Vector3.forward, 180f);
            Act(HumanActions.Punch);
            // Both the soldier and the Gorgor are updated throughout, so neither is culled before
            // the punch connects.
            Run(70, 11, 12);
            Assert.True(Called("CollidePunchWithActor", (IntPtr)11));

            Act(HumanActions.Grabbed);
            Run(3, 12);
            Assert.True(hero.IsGrabbed && InState<StateGrabbed>(hero));
            // While grabbed, the hero is parented to the Gorgor's ground interpenetration
            // transform.
            Assert.Same(gorgor.TransformForGroundInterpenetrations, hero.transform.parent);
            Assert.True(Called("SetCameraConfig", 3));
            Act((HumanActions)55); // the plugin's "Hold": held with the gun in hand
            Run(3, 12);
            Assert.True(InState<StateHold>(hero));
            // Held with the gun in hand, the aim IK solves from the gun's transform.
            Assert.Same(hero.CurrentGun.transform, hero.LinkedAimIk.solver.transform);
            Act(HumanActions.Released);
            Run(3, 12);
            Assert.False(hero.IsGrabbed);
            // On release the last camera config sent is 1.
            Assert.Equal(1, (int)OutcastPlugin.Calls.Last(c => c.Name == "SetCameraConfig").Args[0]);
        }

        [Theory]
        [InlineData(Actor.ReactionTypes.Impact)]
        [InlineData(Actor.ReactionTypes.Burn)]
        public void ATalanPlaysAnImpactAndEndsItsSecondaryActionButABurnKillsItsRagdoll(Actor.ReactionTypes reaction)
        {
            NewGame();
            Actor talan = Create(11, ActorTemplates.Talan, new Vector3(25f, 0f, 25f), ActorTypes.Soldier).actor;
            Run(2, 11);
            OutcastPlugin.Push((IntPtr)11, new cmdActorImpact { reaction = reaction, veloc = Vector3.forward });
            Run(3, 11);
            // Only the burn kills; the plain impact must play StateImpact1 and end the Talan's
            // action, sent with the flag true.
            bool deadly = reaction == Actor.ReactionTypes.Burn;
            Assert.Equal(!deadly, InState<StateImpact1>(talan));
            Run(70, 11);
            Assert.Equal(deadly, talan.IsDead);
            Assert.Equal(deadly, talan.GetComponent<Ragdoll>().puppet.state == RootMotion.Dynamics.PuppetMaster.State.Dead);
            Assert.Equal(!deadly, Called("EndCurrentAction", (IntPtr)11, true));
            if (!deadly)
            {
                // Hit from the front rather than from behind: the impact's direction tells them apart.
                float fromBehind = Param(talan, "Impact1Dir");
                OutcastPlugin.Push((IntPtr)11, new cmdActorImpact { reaction = reaction, veloc = Vector3.back });
                Run(1, 11);
                Assert.NotEqual(fromBehind, Param(talan, "Impact1Dir"));
            }
        }

        [Fact]
        public void TheHeroReactsToOneImpactInTwoSeconds()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Run(2);
            // The first impact, along the hero's forward, sets the HitBack bool at once.
            OutcastPlugin.Push(Hero, new cmdActorImpact { reaction = Actor.ReactionTypes.Impact, veloc = hero.transform.forward });
            Run(1);
            Assert.True(hero.LinkedAnimator.GetBool(Actor.HitBackId));
            // A second impact, from the right, one frame later must be ignored: HitLeft stays
            // false.
            OutcastPlugin.Push(Hero, new cmdActorImpact { reaction = Actor.ReactionTypes.Impact, veloc = hero.transform.right });
            Run(60);
            Assert.False(hero.LinkedAnimator.GetBool(Actor.HitLeftId));
            // After 130 frames in all since the first impact, the same impact from the right is
            // accepted.
            Run(70);
            OutcastPlugin.Push(Hero, new cmdActorImpact { reaction = Actor.ReactionTypes.Impact, veloc = hero.transform.right });
            Run(1);
            Assert.True(hero.LinkedAnimator.GetBool(Actor.HitLeftId));
        }

        // ==== Interaction states =======================================================

        [Fact]
        public void GivingDroppingAndTheBackpackRunThroughTheInteractionSystemToThePlugin()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Actor trader = Create(10, ActorTemplates.Talan, WorldScene.StartPoint + Vector3.forward * 1.5f, ActorTypes.Trader).actor;
            Prop box = Create(30, ActorTemplates.Box, WorldScene.StartPoint + Vector3.forward).prop;
            Prop key = Create(31, ActorTemplates.Box, WorldScene.StartPoint + Vector3.right, name: "Key").prop;
            Create(32, ActorTemplates.Door, WorldScene.StartPoint + Vector3.forward * 3f, name: "Door");
            // The trader takes the box in its right hand before giving it.
            OutcastPlugin.Push((IntPtr)10, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 30 });
            Run(2, 10);
            Assert.Same(box, trader.RightHandProp);

            // The trader gives the box: it lets it go, the hero takes it in the left hand.
            OutcastPlugin.Push((IntPtr)10, new cmdActorGiveObject { propId = 30, receiverId = WorldScene.HeroId, rightHand = 1 });
            // 150 frames cover the whole exchange; the trader must be updated throughout or it
            // would be culled.
            Run(150, 10);
            Assert.Same(hero, box.Owner);
            Assert.Null(trader.RightHandProp);
            // The drop is reported with hand value 1 for the trader and the take with 0 for the
            // hero, matching the right and left hands.
            Assert.True(Called("DropObjectFromUnity", (IntPtr)10, (IntPtr)30, 1));
            Assert.True(Called("SetObjectInHandFromUnity", Hero, (IntPtr)30, 0));
            Assert.True(Called("EndCurrentAction", (IntPtr)10) && Called("EndCurrentAction", Hero));

            // A give anim the plugin plays on the hero: the action ends with its state.
            OutcastPlugin.Push(Hero, new cmdActorStartAction { action = HumanActions.PlayAnim, level = ActionPriority.High, anim = Actor.HumanAnimID.GIVE_OUT });
            Run(3);
            Assert.True(InState<StateEndCurrentAction>(hero));
            // Calls are counted here so the EndCurrentAction checked below must be one sent after
            // the anim started, not the give's earlier ones.
            int calls = OutcastPlugin.Calls.Count;
            Run(90);
            Assert.False(InState<StateEndCurrentAction>(hero));
            Assert.Contains(OutcastPlugin.Calls.Skip(calls), c => c.Name == "EndCurrentAction" && (IntPtr)c.Args[0] == Hero);

            // The hero inserts a key held in the left hand into a door.
            OutcastPlugin.Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 0, propId = 31 });
            Run(1);
            // The target is the door's id 32, passed through Act's target argument.
            Act(HumanActions.Insert, 32);
            Run(3);
            Assert.True(InState<StateFrontInteraction>(hero));
            Run(120);
            Assert.Null(hero.LeftHandProp);
            // After the insert the key is out of the hero's hand and has no owner at all.
            Assert.Null(key.Owner);
            Assert.True(Called("DropObjectFromUnity", Hero, (IntPtr)31, 0));
            Assert.True(Called("SetCurrentActionStep", Hero, false, 5));

            // A prop goes to the backpack: the plugin hears both steps.
            Act(HumanActions.PropFromToBackPack);
            Run(70);
            Assert.True(Called("SetCurrentActionStep", Hero, true, 2));
            Assert.True(Called("SetCurrentActionStep", Hero, true, 3));

            // The hero pushes the door: the plugin lets the hand's interaction go on, then stops it before its end.
            Act(HumanActions.PushDoor, 32);
            Run(3);
            // resume true keeps the hand's interaction going; the default command sent after it,
            // with resume false, stops it.
            OutcastPlugin.Push(Hero, new cmdActorGenericInteraction { resume = true });
            Run(3);
            Assert.True(InState<StateFrontInteraction>(hero) && hero.LinkedInteractionSystem.inInteraction);
            OutcastPlugin.Push(Hero, new cmdActorGenericInteraction());
            Run(3);
            Assert.False(InState<StateFrontInteraction>(hero) || hero.LinkedInteractionSystem.inInteraction);

            // The plugin takes the hero's backpack and equipment off, then gives them back.
            OutcastPlugin.Push(Hero, new cmdActorEnableBackPack { enable = false });
            Run(2);
            // Neither body resolution stays active while the backpack and equipment are off;
            // enabling brings at least one back.
            Assert.False(hero.StandardResolutionBody.activeSelf || hero.HighResolutionBody.activeSelf);
            OutcastPlugin.Push(Hero, new cmdActorEnableBackPack { enable = true });
            Run(2);
            Assert.True(hero.StandardResolutionBody.activeSelf || hero.HighResolutionBody.activeSelf);
        }

        [Fact]
        public void ATwoHandedPropThePluginPutsInHandIsPickedUpAtOnce()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            // Five metres away, yet after two frames the crate is already owned and parented to
            // the hero, so no walk to it takes place.
            Prop crate = Create(30, ActorTemplates.Crate, WorldScene.StartPoint + Vector3.forward * 5f).prop;
            OutcastPlugin.Push(Hero, new cmdHumanGetOrRemoveObjectInOrFromHand { rightHand = 1, propId = 30 });
            Run(2);
            Assert.Same(hero, crate.Owner);
            Assert.Same(hero.transform, crate.transform.parent);
            Assert.True(Called("EndCurrentAction", Hero));
        }

        // ==== NPC movement =============================================================

        [Fact]
        public void AGotoMovesATalansNavigatorAndReportsProgressThenArrival()
        {
            NewGame();
            Actor talan = Create(10, ActorTemplates.Talan, new Vector3(26f, 0f, 25f), ActorTypes.Farmer).actor;
            Assert.NotNull(talan.LinkedNavigator);
            Run(2, 10);
            Vector3 destination = new Vector3(30f, 0f, 25f);
            // A 4 m trip at speed 2 with a 0.2 m arrival distance.
            OutcastPlugin.Push((IntPtr)10, new cmdActorGoto { origin = talan.transform.position, destination = destination, speed = 2f, minDist = 0.2f });
            Run(30, 10);
            // The last UpdateGoto call carries the status in argument 5: 1 while moving, 2 on
            // arrival, 3 on failure in the next test.
            OutcastPlugin.Call running = OutcastPlugin.Calls.Last(c => c.Name == "UpdateGoto");
            Assert.Equal(1, running.Args[5]);
            Assert.True((float)running.Args[3] > 1.9f && (float)running.Args[4] < 3.5f);
            Run(90, 10);
            OutcastPlugin.Call arrived = OutcastPlugin.Calls.Last(c => c.Name == "UpdateGoto");
            Assert.Equal(2, arrived.Args[5]);
            // Argument 1 is checked against the destination with the same 0.2 m tolerance given as
            // minDist.
            Assert.True(Vector3.Distance(destination, (Vector3)arrived.Args[1]) <= 0.2f);
        }

        [Fact]
        public void AGotoFromAnUnplacedOriginFails()
        {
            NewGame();
            Create(10, ActorTemplates.Talan, new Vector3(26f, 0f, 25f), ActorTypes.Soldier);
            Run(2, 10);
            // A zero origin is far from where the soldier was created, and the goto must fail with
            // status 3.
            OutcastPlugin.Push((IntPtr)10, new cmdActorGoto { origin = Vector3.zero, destination = new Vector3(30f, 0f, 25f), speed = 2f });
            Run(2, 10);
            Assert.Equal(3, OutcastPlugin.Calls.Last(c => c.Name == "UpdateGoto").Args[5]);
        }

        // ==== Riding and carts =========================================================

        [Fact]
        public void TheHeroRidesATwonHaAndGetsOffAndACartReportsItsPhysics()
        {
            NewGame();
            Actor hero = Actor.Cutter;
            Actor twonHa = Create(13, ActorTemplates.TwonHa, WorldScene.StartPoint + Vector3.right, ActorTypes.Bipod).actor;
            Run(2, 13);
            // Ride takes the mount's id 13 as its target.
            Act(HumanActions.Ride, 13);
            Run(30, 13);
            Assert.Same(twonHa, hero.RidedTwonHa);
            Assert.True(InState<StateRide>(hero) && InState<StateTwonHaControledMove>(twonHa));
            // While riding, the hero is parented to the mount's representation and its right foot
            // IK targets the stirrup.
            Assert.Same(twonHa.RepresentationGameObject.transform, hero.transform.parent);
            Assert.Same(twonHa.RightStirrupTransform, hero.LinkedFullBodyBipedIk.solver.rightFootEffector.target);
            Assert.True(Called("SetMecanimFlags", (IntPtr)13, 1));
            Assert.True(Called("SetCurrentActionStep", Hero, false, 2));

            // The rider's stick drives the mount's animator too.
            Input.SetKey(KeyCode.W, true);
            Run(20, 13);
            Input.SetKey(KeyCode.W, false);
            Assert.True(Param(twonHa, "Forward") > 0.5f && Param(hero, "Forward") > 0.5f);

            // While riding, a backpack item is not handed out and the computer stays open (the board drops the warning
            // while the backpack is visible).
            OutcastPlugin.Push(new cmdBackpackScreenAddEntry { objectType = ObjectTypes.Medecine, count = 1, selectable = true, representationName = "0O2", helpText = "Medecine" });
            OutcastPlugin.Push(new cmdOnboardComputerShow());
            Run(60, 13);
            // Invoking the button's event runs its listeners directly, as a click would.
            OnboardComputer.Instance.LinkedBackpack.ItemsRoot.GetComponentInChildren<BackpackItem>().Button.onClick.Invoke();
            Run(2, 13);
            Assert.True(OnboardComputer.Instance.Visible);
            Assert.DoesNotContain(OutcastPlugin.Calls, c => c.Name == "SetBackpackAnswer");
            // Escape closes the computer before the hero dismounts.
            Game.Key(KeyCode.Escape);

            // Steps are counted so the RideOut must add at least one more.
            int steps = OutcastPlugin.Calls.Count(c => c.Name == "SetCurrentActionStep");
            Act(HumanActions.RideOut);
            Run(70, 13);
            Assert.False(hero.IsRiding);
            // After dismounting, the hero is parented back to its instance's root container, not
            // left under the mount.
            Assert.Same(hero.ObjectInstance.rootContainer, hero.transform.parent);
            Assert.True(Called("SetMecanimFlags", (IntPtr)13, 4));
            Assert.True(OutcastPlugin.Calls.Count(c => c.Name == "SetCurrentActionStep") > steps);

            // A water cart: its mesh prop, then the plugin builds its physics, which reports where it is.
            Create(40, ActorTemplates.Cart, new Vector3(30f, 0f, 30f));
            OutcastPlugin.Push((IntPtr)40, new cmdCartCreate { type = CartType.Water, position = new Vector3(30f, 0f, 30f), rotation = Quaternion.identity, physicsTemplateName = ActorTemplates.CartPhysics });
            Run(2, 13);
            // The first report puts the cart at the requested XZ, lifted by the physics' initial Y
            // offset.
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "UpdateCart" && (IntPtr)c.Args[0] == (IntPtr)40 && (Vector3)c.Args[1] == new Vector3(30f, CartPhysics.InitialisationYOffset, 30f));
            OutcastPlugin.Push((IntPtr)40, new cmdCartAttach { bipodId = 13 });
            Run(2, 13);
            Assert.NotNull(twonHa.AttachedCart);
            // Once attached, the cart's reported position stays within 4 m of the mount.
            Assert.True(Vector3.Distance(twonHa.transform.position, (Vector3)OutcastPlugin.Calls.Last(c => c.Name == "UpdateCart").Args[1]) < 4f);

            // A cart attached and let go in one frame, before it has made its hook.
            Create(42, ActorTemplates.Cart, new Vector3(35f, 0f, 35f));
            OutcastPlugin.Push((IntPtr)42, new cmdCartCreate { type = CartType.Water, position = new Vector3(35f, 0f, 35f), rotation = Quaternion.identity, physicsTemplateName = ActorTemplates.CartPhysics });
            Run(2, 13);
            OutcastPlugin.Push((IntPtr)42, new cmdCartAttach { bipodId = 13 });
            // Attach and detach (bipod 0) are pushed in the same frame, so both are processed
            // before the cart makes its hook.
            OutcastPlugin.Push((IntPtr)42, new cmdCartAttach { bipodId = 0 });
            Run(2, 13);
            // No log line naming the attach command may appear; the quick detach must pass
            // quietly.
            Assert.DoesNotContain(Debug.Logged, line => line.Contains(nameof(cmdCartAttach)));

            // A cart whose physics template does not exist: the error is logged and the mesh stays still.
            CartMesh lost = Create(41, ActorTemplates.Cart, new Vector3(35f, 0f, 30f)).transform.GetComponent<CartMesh>();
            // With an unknown physics template, the mesh must end up disabled and no logged line
            // may start with Exception.
            OutcastPlugin.Push((IntPtr)41, new cmdCartCreate { type = CartType.Water, physicsTemplateName = "NoSuchCart" });
            Run(3, 13);
            Assert.False(lost.enabled);
            Assert.DoesNotContain(Debug.Logged, line => line.StartsWith("Exception"));
        }

        // ==== Animals ==================================================================

        static void UpdateAnimals(int frames, int state = 0, int trigger = 0)
        {
            for (int i = 0; i < frames; i++)
            {
                // These ids must match those the animal test creates; an animal missing here gets
                // no updates.
                foreach (int id in new[] { 50, 51, 52, 53, 54 })
                {
                    // All animals get the same position, state, trigger and attack data each
                    // frame; only the state and trigger vary by call.
                    OutcastPlugin.Push((IntPtr)id, new cmdAnimalUpdate { pos = new Vector3(28f, 0f, 28f), rot = Quaternion.identity, state = state, speed = 2f,
                        animTrigger = trigger, attackType = 1, spiting = true, targetPos = WorldScene.StartPoint, health = 1 });
                }
                // Run with no ids updates only the hero; the animals are driven by the commands
                // above.
                Run(1);
            }
        }

        static bool InAnimatorState(Animator animator, string state)
        {
            // Compares layer 0's full path hash, so the name must be given without the Base Layer
            // prefix.
            return animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer." + state);
        }

        [Fact]
        public void TheAnimalsFollowThePluginAndAZeedogWakesSpitsAndBitesByThePlayersDistance()
        {
            NewGame();
            Transform zeedog = Create(50, ActorTemplates.Zeedog, WorldScene.StartPoint + new Vector3(0f, 0f, 12f)).transform;
            Animator crow = Create(51, ActorTemplates.Crow, WorldScene.StartPoint + new Vector3(5f, 2f, 5f)).transform.GetComponent<Animator>();
            Create(52, ActorTemplates.Achondar, new Vector3(40f, 0f, 40f));
            Transform sankaar = Create(53, ActorTemplates.Sankaar, new Vector3(26f, 0f, 26f)).transform;
            Animator sannegta = Create(54, ActorTemplates.Sannegta, new Vector3(27f, 0f, 27f)).transform.GetComponent<Animator>();
            // Trigger 1 sets the attack bools on the crow and the Sannegta.
            UpdateAnimals(2, 0, 1);
            Assert.True(crow.GetBool(Crow.AttackId) && sannegta.GetBool(Animator.StringToHash("Attack")));
            Assert.True(Called("SetDragonFeedback"));
            // The Sankaar takes the position sent in the update, not the one it was created at.
            Assert.Equal(new Vector3(28f, 0f, 28f), sankaar.position);
            // State 3 makes the crow afraid and is copied into the Sankaar's integer parameter.
            UpdateAnimals(2, 3);
            Assert.True(crow.GetBool(Crow.AffraidId));
            Assert.Equal(3, sankaar.GetComponent<Animator>().GetInteger(Animator.StringToHash("state")));

            // 12 m away, the Zeedog wakes, and spits once it has waited between spits.
            Animator zeedogAnimator = zeedog.GetComponent<Animator>();
            UpdateAnimals(2);
            Assert.True(InAnimatorState(zeedogAnimator, "Awake"));
            // 520 frames give the Zeedog time to wait out the interval between spits.
            UpdateAnimals(520);
            Assert.True(Called("TentacleSpit"));
            // Within 9 m it attacks, and its bite hurts the hero.
            Place(WorldScene.HeroId, zeedog.position - new Vector3(0f, 0f, 5f));
            // Bounded at 400 frames so the test ends even if the attack never starts.
            for (int i = 0; i < 400 && !InAnimatorState(zeedogAnimator, "Attack"); i++)
                UpdateAnimals(1);
            // The bite is sent as a collision with the hero's object; RequireReceiver needs a
            // component on the Zeedog to take the message.
            zeedog.gameObject.SendMessage("OnCollisionEnter", new Collision(Actor.Cutter.gameObject), SendMessageOptions.RequireReceiver);
            // The bite reports 15 damage for the hero.
            Assert.True(Called("AddDamages", Hero, 15));
            // Beyond 20 m it goes back to sleep.
            Place(WorldScene.HeroId, zeedog.position - new Vector3(0f, 0f, 25f));
            // 420 frames 25 m away let the Zeedog go back to its Sleep state.
            UpdateAnimals(420);
            Assert.True(InAnimatorState(zeedogAnimator, "Sleep"));
        }
    }
}
