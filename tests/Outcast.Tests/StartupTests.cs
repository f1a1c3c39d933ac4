using OutcastHost;
using UnityEngine;
using Xunit;

namespace Outcast.Tests
{
    public class StartupTests : EngineTest
    {
        [Fact]
        public void PulsingScaleBreathesThroughThePlayerLoop()
        {
            PulsingScale pulsing = new GameObject("Pulse").AddComponent<PulsingScale>();
            Game.Frames(3);
            Vector3 scale = pulsing.transform.localScale;
            // Three frames put elapsed time at 3 * deltaTime, so x should sit on a sine of
            // amplitude 0.05 around 1.05, between 1.0 and 1.1.
            float expected = 1.05f + 0.05f * Mathf.Sin(30.0f * 3 * Time.deltaTime);
            Assert.Equal(expected, scale.x, 4);
            // The z axis must stay exactly 1.
            Assert.Equal(1.0f, scale.z);
        }

        [Fact]
        public void BootReachesTheMainMenuAndNewGameShowsTheHud()
        {
            Assert.True(Game.Start());
            Assert.True(Loader.Instance.GUIInitialized);
            Assert.True(SaveGameManager.Instance.Ready && OptionsManager.Instance.Loaded);
            // Boot is expected to continue after Steam fails to start, leaving this error in the
            // log.
            Assert.Contains("Error: Couldn't init Steam", Debug.Logged);
            Assert.True(GUIManager.Instance.MainMenuGameObject.activeSelf && OutcastBridge.Instance);
            Assert.False(Loader.Instance.Bumper);
            Assert.False(Loader.Instance.PreOrderBonus);
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Application.dataPath, "gold.gold")));

            Assert.True(Game.Click("NewGameButton"));
            // Allows up to 600 frames for the world to load and the HUD to appear.
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Assert.Equal(OutcastBridge.WorldId.Ranzaar, OutcastBridge.Instance.worldId);
            Assert.Equal(OutcastBridge.ActorTypes.Hero, Actor.Cutter.Type);
        }
    }
}
