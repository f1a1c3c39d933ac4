using System;
using System.IO;
using System.Linq;
using OutcastHost;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Outcast.Tests
{
    // Each test starts from an empty engine, with its own data folders.
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataRoot;

        protected EngineTest()
        {
            // Format "N" gives 32 hex digits with no hyphens, so each test gets its own folder.
            DataRoot = Path.Combine(Path.GetTempPath(), "outcast-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataRoot);
            Environment.SetEnvironmentVariable("OUTCAST_DATA", DataRoot);
            PlayerLoop.Reset();
            OutcastPlugin.Reset();
        }

        // The boot, then a new game: in Ranzaar with the HUD shown, and the plugin's first update of the hero.
        protected static void NewGame()
        {
            Assert.True(Game.Start());
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            // The hero needs this update with user control on before tests can drive it. The two
            // frames let it be applied.
            OutcastPlugin.Push((IntPtr)WorldScene.HeroId, new OutcastBridge.cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f });
            Game.Frames(2);
        }

        // Whether the plugin was called with these first arguments.
        protected static bool Called(string name, params object[] args)
        {
            // Only the leading arguments are compared, and with no arguments any call of that name
            // matches. Boxed values must match in type too: an int never equals a long.
            return OutcastPlugin.Calls.Any(c => c.Name == name && c.Args.Take(args.Length).SequenceEqual(args));
        }

        // The player was on a pad, which is then unplugged (Unity keeps it in the list, with an empty name).
        protected static void UnplugPad()
        {
            Input.SetJoystickNames("Controller");
            // The axis is held for two frames so the pad counts as the one in use. It is released
            // before the name is emptied.
            Input.SetAxis("0.1", 1f);
            Game.Frames(2);
            Input.SetAxis("0.1", 0f);
            Input.SetJoystickNames("");
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            // Deletes the folder recursively, and throws if anything in it is still open.
            Directory.Delete(DataRoot, true);
        }
    }
}
