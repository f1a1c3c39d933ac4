using System;
using System.IO;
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
            DataRoot = Path.Combine(Path.GetTempPath(), "outcast-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataRoot);
            Environment.SetEnvironmentVariable("OUTCAST_DATA", DataRoot);
            PlayerLoop.Reset();
            OutcastPlugin.Reset();
        }

        protected static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame();
            }
        }

        // The player was on a pad, which is then unplugged (Unity keeps it in the list, with an empty name).
        protected static void UnplugPad()
        {
            Input.SetJoystickNames("Controller");
            Input.SetAxis("0.1", 1f);
            RunFrames(2);
            Input.SetAxis("0.1", 0f);
            Input.SetJoystickNames("");
        }

        public void Dispose()
        {
            PlayerLoop.Reset();
            Directory.Delete(DataRoot, true);
        }
    }
}
