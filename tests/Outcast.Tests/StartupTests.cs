using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;

namespace Outcast.Tests
{
    public class StartupTests : EngineTest
    {
        [Fact]
        public void PreOrderBonusIsNotGrantedWithoutTheGoldFile()
        {
            Assert.False(OutcastDLCManager.CheckPreOrderBonus());
        }

        [Fact]
        public void PulsingScaleBreathesThroughThePlayerLoop()
        {
            PulsingScale pulsing = new GameObject("Pulse").AddComponent<PulsingScale>();
            RunFrames(3);
            Vector3 scale = pulsing.transform.localScale;
            float expected = 1.05f + 0.05f * Mathf.Sin(30.0f * 3 * Time.deltaTime);
            Assert.Equal(expected, scale.x, 4);
            Assert.Equal(1.0f, scale.z);
        }

        [Fact]
        public void BootReachesTheMainMenuAndNewGameShowsTheHud()
        {
            Assert.True(Game.Start());
            Assert.True(Loader.Instance.GUIInitialized);
            Assert.True(SaveGameManager.Instance.Ready && OptionsManager.Instance.Loaded);
            Assert.Contains("Error: Couldn't init Steam", Debug.Logged);
            Assert.True(GUIManager.Instance.MainMenuGameObject.activeSelf && OutcastBridge.Instance);
            Assert.False(Loader.Instance.Bumper);
            Assert.False(Loader.Instance.PreOrderBonus);
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Application.dataPath, "gold.gold")));

            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Assert.Equal(OutcastBridge.WorldId.Ranzaar, OutcastBridge.Instance.worldId);
            Assert.Equal(OutcastBridge.ActorTypes.Hero, Actor.Cutter.Type);
        }

        [Fact]
        public void PluginCommandsReachTheirReceivers()
        {
            Assert.True(Game.Start());
            Game.Click("NewGameButton");
            Assert.True(Game.RunUntil(() => Game.InWorld, 600));

            OutcastBridge.ObjectInstance hero = OutcastBridge.Instance.GetObjectInstance(WorldScene.HeroId);
            Assert.Same(Actor.Cutter, hero.actor);
            OutcastPlugin.Push(hero.handle, new OutcastBridge.cmdActorUpdate { normalizedSpeed = 0.5f });
            Game.Frames(1);
            Assert.Equal(0.5f, Actor.Cutter.PluginState.normalizedSpeed);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "SetMecanimFeedback");
        }

        [Fact]
        public void OptionsAndSavedSlotsSurviveARestart()
        {
            Assert.True(Game.Start());
            OptionsManager.Instance.GetOption("MusicVolume").Value = 3;
            OptionsManager.Instance.Save();
            Game.Click("NewGameButton");
            Assert.True(Game.RunUntil(() => SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot].Exist, 900));

            PlayerLoop.Reset();
            OutcastPlugin.Reset();
            Assert.True(Game.Start());
            Assert.Equal(3, OptionsManager.Instance.GetInt("MusicVolume"));
            SaveGameManager.DirectoryEntry autosave = SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot];
            Assert.True(autosave.Exist);
            Assert.False(string.IsNullOrEmpty(autosave.Name));
            Assert.Equal(SaveGameManager.ScreenshotWidth, autosave.Screenshot.width);
            Assert.True(SaveGameManager.Instance.SavedGameExists);
        }
    }
}
