using System;
using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;
using static OutcastBridge;

namespace Outcast.Tests
{
    // Issue 10: actors, their states, NPCs, riding and animals (J30-J37), through a new game's world.
    public class ActorJobsTests : EngineTest
    {
        static readonly IntPtr Hero = (IntPtr)WorldScene.HeroId;
        static bool sSwimming;

        static void NewGame()
        {
            Assert.True(Game.Start());
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
        }

        static ObjectInstance Create(int id, string template, Vector3 position, ActorTypes type = ActorTypes.Generic, string name = null)
        {
            OutcastPlugin.Push(new cmdObjectCreate { id = id, templateName = template, name = name, type = type, position = position, rotation = Quaternion.identity });
            Game.Frames(1);
            return OutcastBridge.Instance.GetObjectInstance(id);
        }

        // Frames in which the plugin updates the hero and these actors, as it does every frame (an actor it stops updating is culled).
        static void Run(int frames, params int[] actors)
        {
            for (int i = 0; i < frames; i++)
            {
                OutcastPlugin.Push(Hero, new cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f, swiming = sSwimming });
                foreach (int id in actors)
                    OutcastPlugin.Push((IntPtr)id, new cmdActorUpdate { animationSpeed = 1f });
                Game.Frames(1);
            }
        }

        static void Act(HumanActions action, int target = 0, IntPtr? actor = null)
        {
            OutcastPlugin.Push(actor ?? Hero, new cmdActorStartAction { action = action, level = ActionPriority.High, targetId = target });
        }

        static void Place(int id, Vector3 position, float yaw = 0f)
        {
            OutcastPlugin.Push((IntPtr)id, new cmdObjectUpdatePosition { position = position, rotation = Quaternion.Euler(0f, yaw, 0f) });
        }

        static bool Called(string name, params object[] args)
        {
            return OutcastPlugin.Calls.Any(c => c.Name == name && c.Args.Take(args.Length).SequenceEqual(args));
        }

        static bool InState<T>(Actor actor) where T : StateBase
        {
            return actor.ActiveStates.Any(s => s is T);
        }

        static float Param(Actor actor, string name)
        {
            return actor.LinkedAnimator.GetFloat(Animator.StringToHash(name));
        }

        // ==== J30 Actor core ===============================================================

        [Fact]
        public void APluginCreatedTalanFollowsTheBridgePlaysAnimsAndTheActorsReportBack()
        {
            NewGame();
            Actor talan = Create(10, ActorTemplates.Talan, new Vector3(25f, 0f, 25f), ActorTypes.Farmer).actor;
            Assert.True(talan.isActiveAndEnabled);
            Assert.True(Called("SetMecanimFlags", (IntPtr)10, 5));

            Place(10, new Vector3(30f, 0f, 25f), 90f);
            Act(HumanActions.Move, actor: (IntPtr)10);
            Run(2, 10);
            Assert.Equal(new Vector3(30f, 0f, 25f), talan.transform.position);
            Assert.Equal(HumanActions.Move, talan.CurrentPluginPrimaryAction);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "SetMecanimFeedback" && ((MecanimFeedback)c.Args[0]).pOActor == (IntPtr)10);

            // The plugin plays one of the anims the bundle registered, then stops it.
            int greet = (int)OutcastPlugin.Calls.First(c => c.Name == "RegisterAnim" && (string)c.Args[0] == "talan_greet").Args[1];
            OutcastPlugin.Push((IntPtr)10, new cmdActorPlayAnim { animID = 5, unityAnimID = greet, speed = 1f });
            Run(3, 10);
            Assert.Equal("talan_greet", talan.LinkedAnimator.GetCurrentAnimatorClipInfo(1)[0].clip.name);
            Assert.True(talan.LinkedAnimator.GetLayerWeight(1) > 0f);
            OutcastPlugin.Push((IntPtr)10, new cmdActorStopAnim { unityAnimID = greet, fadeOutDuration = 0.1f });
            Run(10, 10);
            Assert.Equal(0f, talan.LinkedAnimator.GetLayerWeight(1));

            // The hero's reload tells the plugin its steps; a jump ends once the hero is back on the ground.
            Act(HumanActions.ReloadWeapon);
            Run(70);
            Assert.True(Called("SetCurrentActionStep", Hero, true, 2));
            Assert.True(Called("SetCurrentActionStep", Hero, true, 3));
            Act(HumanActions.Jump);
            Run(150);
            Assert.True(Called("EndCurrentAction", Hero, false));
        }

        [Fact]
        public void AnActorThePluginStopsUpdatingIsCulledUntilItsNextUpdate()
        {
            NewGame();
            Actor talan = Create(10, ActorTemplates.Talan, new Vector3(25f, 0f, 25f), ActorTypes.Farmer).actor;
            Run(2, 10);
            Run(40);
            Assert.False(talan.gameObject.activeSelf);
            Assert.True(Actor.Cutter.gameObject.activeSelf);
            Run(1, 10);
            Assert.True(talan.gameObject.activeSelf);
        }
    }
}
