/*
 * Drives the game through the engine test harness to check its debug side: the environment
 * viewer's world and tool keys, how held keys, pad buttons and options become the input record
 * given to the plugin, when function keys turn into plugin commands, the unplugged-pad pause, the
 * cheat console, the DebugSettings flags, the profiling run and the stats line. Four static
 * helpers are shared by the tests: Sent counts recorded CallCommand calls, Hold presses keys and
 * captures the plugin's input record, Enter submits a console line, and Drawn searches the drawn
 * GUI strings. Each test boots its own game, most through NewGame, and asserts on recorded plugin
 * calls, singletons and drawn text.
 */
using System;
using System.IO;
using System.Linq;
using OutcastHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outcast.Tests
{
    // The environment viewer, input, the console, the debug settings, profiling.
    public class DebugJobsTests : EngineTest
    {
        /// <summary>
        /// Counts only CallCommand calls whose first argument equals command exactly, so repeats
        /// add up: entering "invincibility" and then recalling it gives 2, which the console test
        /// relies on.
        /// </summary>
        static int Sent(string command)
        {
            return OutcastPlugin.Calls.Count(c => c.Name == "CallCommand" && (string)c.Args[0] == command);
        }

        // What the bridge handed the plugin last, after the keys were held for two frames.
        static InputsForPlugin Hold(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys) Input.SetKey(key, true);
            Game.Frames(2);
            // Read while the keys are still down, so the record reflects the held state rather
            // than the release.
            InputsForPlugin inputs = (InputsForPlugin)OutcastPlugin.Inputs;
            foreach (KeyCode key in keys) Input.SetKey(key, false);
            // One frame after release makes the next Hold or assertion start with the keys up;
            // that is why Hold() with no keys shows jump is not latched.
            Game.Frames(1);
            return inputs;
        }

        /// <summary>
        /// Return submits whatever was typed; with an empty line only Return is pressed, which the
        /// console test uses to check that nothing is sent.
        /// </summary>
        static void Enter(string line)
        {
            Game.Type(line);
            Game.Key(KeyCode.Return);
        }

        /// <summary>
        /// A prefix match over every drawn string, for text whose tail varies, such as the "Loading
        /// " line.
        /// </summary>
        static bool Drawn(string start)
        {
            return GUI.Drawn.Any(t => t.StartsWith(start));
        }

        /// <summary>
        /// Boots straight into the environment viewer: Shamazaar loads with neither the save
        /// manager nor the bridge, the options are loaded, the camera is in paused fly mode with
        /// the fader hidden, and the timing line is the only thing drawn.
        /// </summary>
        [Fact]
        public void EnvironmentViewerLoadsItsWorldAndTogglesItsToolsOnTheirKeys()
        {
            Assert.True(Game.Start(Game.BootFrameCap, environmentViewer: true));
            Assert.NotNull(GameObject.Find("Shamazaar"));
            // Unity's implicit bool is false for a missing or destroyed object, so this OR being
            // false means both singletons are absent.
            Assert.False(SaveGameManager.Instance || OutcastBridge.Instance);
            Assert.True(OptionsManager.Instance && OptionsManager.Instance.Loaded);
            Assert.True(Cameraman.Instance.IsPausedInFlyMode);
            Assert.True(FlyCameraController.Instance.enabled);
            Assert.False(ScreenFader.Instance.gameObject.activeSelf);
            // Single() also proves nothing else is drawn; the pattern requires two decimals on
            // both numbers, for example "16.67 ms 60.00 fps GC=".
            Assert.Matches(@"^\d+\.\d\d ms \d+\.\d\d fps GC=", GUI.Drawn.Single());

            // Only a change is checked, not the new value, so the test holds whatever the starting
            // vSync count is.
            int vSync = QualitySettings.vSyncCount;
            Game.Key(KeyCode.V);
            Assert.NotEqual(vSync, QualitySettings.vSyncCount);
            // F12 hides the stats line, leaving nothing drawn at all.
            Game.Key(KeyCode.F12);
            Assert.Empty(GUI.Drawn);

            RuntimeQualitySettings quality = Cameraman.Instance.GetComponent<RuntimeQualitySettings>();
            // Pad button 3 toggles the quality settings component: enabling it disables the fly
            // camera and draws the current vsync count and the SSAO state; a second press turns it
            // off.
            Game.Key(KeyCode.Joystick1Button3);
            Assert.True(quality.enabled);
            Assert.False(FlyCameraController.Instance.enabled);
            Assert.Contains("Vsync " + QualitySettings.vSyncCount, GUI.Drawn);
            Assert.Contains("SSAO ON", GUI.Drawn);
            Game.Key(KeyCode.Joystick1Button3);
            Assert.False(quality.enabled);

            // The world menu: the pad's d-pad moves down one world, button 0 loads it.
            Game.Key(KeyCode.Joystick1Button1);
            // Skip(1) drops the first WorldId name, so the menu must list every other world name
            // in declaration order.
            Assert.Equal(Enum.GetNames(typeof(OutcastBridge.WorldId)).Skip(1), GUI.Drawn);
            // That axis is held at -1 for a single frame and then released, so the menu sees
            // exactly one step.
            Input.SetAxis("0.7", -1f);
            Game.Frames(1);
            Input.SetAxis("0.7", 0f);
            Game.Key(KeyCode.Joystick1Button0);
            Assert.True(Drawn("Loading "));
            // Waits up to 300 frames for the new world and the viewer; the old world must then be
            // gone, so loading replaces the world instead of adding one.
            Assert.True(Game.RunUntil(() => GameObject.Find("Okasankaar") && Game.ViewerShown, 300));
            Assert.Null(GameObject.Find("Shamazaar"));
            Assert.Equal(OutcastBridge.WorldId.Okasankaar, Viewer.Instance.worldId);
            // Across boot, the tool keys and the world reload, no logged line may begin with
            // "Exception".
            Assert.DoesNotContain(Debug.Logged, line => line.StartsWith("Exception"));
        }

        /// <summary>
        /// W gives moveY -1 and D gives moveX +1; Space sets jump and Left Shift sets sprint, while
        /// crouch and the pad flag stay off and sensitivity is 1 under the default options.
        /// </summary>
        [Fact]
        public void HeldKeysReachThePluginAndFunctionKeysBecomeCommands()
        {
            NewGame();
            InputsForPlugin inputs = Hold(KeyCode.W, KeyCode.D, KeyCode.Space, KeyCode.LeftShift);
            Assert.Equal(-1f, inputs.moveY);
            Assert.Equal(1f, inputs.moveX);
            Assert.True(inputs.jump && inputs.sprint);
            Assert.False(inputs.crouch || inputs.isUsingJoypad);
            Assert.Equal(1f, inputs.mouseSensitivity);
            // An empty Hold after the release shows that jump is not latched.
            Assert.False(Hold().jump);

            // Sprinting sideways made the hero dodge-roll: the function keys wait until the roll is over.
            Assert.True(Game.RunUntil(() => !Actor.Cutter.CurrentStateRoll, 60));
            Game.Key(KeyCode.F5);
            Game.Key(KeyCode.F10);
            // Each function key is sent once, as "KEY_" followed by the key's name.
            Assert.Equal(1, Sent("KEY_F5"));
            Assert.Equal(1, Sent("KEY_F10"));
        }

        /// <summary>
        /// Rebinding Jump to J and MoveForward to UpArrow, then applying, is checked both ways: the
        /// default Space and W no longer act, and the new keys do.
        /// </summary>
        [Fact]
        public void BoundKeysMouseSensitivityAndCameraInversionComeFromTheOptions()
        {
            NewGame();
            OptionsManager options = OptionsManager.Instance;
            options.GetOption("Jump").Value = (int)KeyCode.J;
            options.GetOption("MoveForward").Value = (int)KeyCode.UpArrow;
            options.GetOption("MouseSensitivity").Value = 4;
            options.GetOption("InvertCameraYAxist").Value = 1;
            options.Apply(false);

            Assert.False(Hold(KeyCode.Space, KeyCode.W).jump);
            InputsForPlugin inputs = Hold(KeyCode.J, KeyCode.UpArrow);
            Assert.True(inputs.jump);
            Assert.Equal(-1f, inputs.moveY);
            // A MouseSensitivity option of 4 arrives in the plugin record as 2.
            Assert.Equal(2f, inputs.mouseSensitivity);
            Input.SetAxis("0.5", 0.5f);
            // With InvertCameraYAxist at 1, that axis at 0.5 reaches the plugin as cameraY -0.5.
            Assert.Equal(-0.5f, Hold().cameraY);

            // With the double-click option on, a left double-click crouches.
            options.GetOption("DoubleClickCrouch").Value = 1;
            Game.DoubleClick(0);
            // Read straight from the plugin record rather than through Hold, because a
            // double-click is not a held key.
            Assert.True(((InputsForPlugin)OutcastPlugin.Inputs).crouch);
        }

        /// <summary>
        /// Each pad name selects its own button numbers for jump and select; in both layouts that
        /// axis at 1 gives moveY 1, and the record marks the pad as in use.
        /// </summary>
        [Theory]
        [InlineData("Controller (Xbox One For Windows)", KeyCode.JoystickButton0, KeyCode.JoystickButton6)]
        [InlineData("Wireless Controller", KeyCode.JoystickButton1, KeyCode.JoystickButton13)]
        public void PadButtonsAndSticksFollowThePadsLayout(string pad, KeyCode jump, KeyCode select)
        {
            NewGame();
            // The pad name is set before any key is held, so the layout is chosen from it.
            Input.SetJoystickNames(pad);
            Input.SetAxis("0.2", 1f);
            InputsForPlugin inputs = Hold(jump, select);
            Assert.True(inputs.jump && inputs.select && inputs.isUsingJoypad);
            Assert.Equal(1f, inputs.moveY);
        }

        /// <summary>
        /// F1 is dropped, not queued, while the pause menu is open or a fade runs: three presses
        /// yield one send, made only after the fade ends.
        /// </summary>
        [Fact]
        public void FunctionKeysWaitUntilThePlayerIsFree()
        {
            NewGame();
            OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow());
            Game.Frames(1);
            Game.Key(KeyCode.F1);
            Assert.Equal(0, Sent("KEY_F1"));

            // Closing the pie menu and unpausing the bridge leaves the fade as the only thing that
            // blocks the key.
            PieMenu.Instance.Show(PieMenu.Instance.CurrentId, false);
            OutcastBridge.Instance.Pause(false);
            OutcastBridge.Instance.StartCoroutine(ScreenFader.Instance.FadeOut(1f));
            Game.Key(KeyCode.F1);
            Assert.Equal(0, Sent("KEY_F1"));
            // ScreenFader.fadingInProgress stays true until the coroutine finishes; the wait
            // allows up to 120 frames.
            Assert.True(Game.RunUntil(() => !ScreenFader.fadingInProgress, 120));
            Game.Key(KeyCode.F1);
            Assert.Equal(1, Sent("KEY_F1"));
        }

        /// <summary>
        /// Two frames after UnplugPad, the system text shows, the bridge is paused and
        /// SystemPause(1) has reached the plugin.
        /// </summary>
        [Fact]
        public void AnUnpluggedPadPausesTheGameOnABlinkingMessageUntilItIsBack()
        {
            NewGame();
            UnplugPad();
            Game.Frames(2);

            GameObject message = GUIManager.Instance.SystemText;
            Text text = message.GetComponent<Text>();
            Assert.True(message.activeSelf && OutcastBridge.paused);
            Assert.Equal("Press a button to continue", text.text);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "SystemPause" && (int)c.Args[0] == 1);
            // The blink is checked by the text's alpha differing after ten more frames.
            float alpha = text.color.a;
            Game.Frames(10);
            Assert.NotEqual(alpha, text.color.a);

            // Any pad name coming back ends the pause and hides the message within one frame.
            Input.SetJoystickNames("Controller");
            Game.Frames(1);
            Assert.False(message.activeSelf || OutcastBridge.paused);
        }

        /// <summary>
        /// F3 opens the console only in cheat mode, and opening it turns on the plugin's
        /// console-log capture.
        /// </summary>
        [Fact]
        public void WithCheatModeF3OpensTheConsoleThatRunsWhatIsTyped()
        {
            NewGame();
            OutcastBridge.Instance.cheatMode = true;
            Game.Key(KeyCode.F3);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "CaptureConsoleLog" && (int)c.Args[0] == 1);

            Enter("give_all");
            Enter("invincibility");
            Assert.Equal(1, Sent("give_all"));
            // The echo holds each submitted line wrapped in the same color tag, one per line, in
            // the order entered.
            Assert.Contains("<color=#FFFF40FF>give_all</color>\n<color=#FFFF40FF>invincibility</color>\n", GUI.Drawn);

            // Up twice walks back to the first line, Down to the second; an empty line does nothing.
            Game.Key(KeyCode.UpArrow);
            Game.Key(KeyCode.UpArrow);
            Game.Key(KeyCode.DownArrow);
            Game.Key(KeyCode.Return);
            // Return on the recalled line sends invincibility again, bringing its count to 2.
            Assert.Equal(2, Sent("invincibility"));
            // The total of all CallCommand calls is compared before and after the empty line, so
            // no command of any kind may be sent.
            int commands = OutcastPlugin.Calls.Count(c => c.Name == "CallCommand");
            Enter("");
            Assert.Equal(commands, OutcastPlugin.Calls.Count(c => c.Name == "CallCommand"));

            // dump writes to the current directory, so the directory is switched to DataRoot and
            // restored in finally, so that a failing Enter cannot leave the process in DataRoot.
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(DataRoot);
            try
            {
                Enter("dump");
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
            // The dump holds the earlier give_all line.
            Assert.Contains("give_all", File.ReadAllText(Path.Combine(DataRoot, "Outcast Console Dump.txt")));
            // After clear, the console draws an empty string, and no drawn text still holds
            // give_all.
            Enter("clear");
            Assert.Contains("", GUI.Drawn);
            Assert.DoesNotContain(GUI.Drawn, t => t.Contains("give_all"));

            // Escape disables the console and ends the capture with CaptureConsoleLog(0).
            Game.Key(KeyCode.Escape);
            Assert.False(ConsoleGUI.Instance.enabled);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "CaptureConsoleLog" && (int)c.Args[0] == 0);

            // "mainMenu" twice: the second, at the main menu, leaves the world's cameras blank.
            Game.Key(KeyCode.F3);
            Enter("mainMenu");
            Assert.True(Game.RunUntil(() => Game.MainMenuShown, 600));
            Enter("mainMenu");
            // A QuitGame count of 2 means both mainMenu lines made the call; a cullingMask of 0
            // renders no layer at all.
            Assert.True(Game.RunUntil(() => OutcastPlugin.Calls.Count(c => c.Name == "QuitGame") == 2, 300));
            Assert.Equal(0, Cameraman.Instance.Camera.cullingMask);
        }

        /// <summary>
        /// Without cheat mode, F3 opens nothing: ConsoleGUI.Instance is still absent a frame later.
        /// </summary>
        [Fact]
        public void ConsoleScriptCommandsDoTheirWork()
        {
            NewGame();
            Game.Key(KeyCode.F3);
            Game.Frames(1);
            Assert.False(ConsoleGUI.Instance);
            OutcastBridge.Instance.cheatMode = true;
            Game.Key(KeyCode.F3);

            Enter("disableActorsCommand");
            Enter("disableProps");
            // disableActorsCommand toggles: the first use hides the actor instances and
            // disableProps hides the object instances, and the second use shows the actors again.
            Assert.False(OutcastBridge.Instance.ActorsInstancesRoot.activeSelf || OutcastBridge.Instance.ObjectInstancesRoot.activeSelf);
            Enter("disableActorsCommand");
            Assert.True(OutcastBridge.Instance.ActorsInstancesRoot.activeSelf);

            // Each world in turn: the plugin loads it on "game <world>", then the console saves it in the world's slot.
            Enter("createSaveGames");
            // createSaveGames sends "game temples", waits for the pushed Shamazaar change to save
            // slot 1, then sends "game marches"; slot 2 stays empty because no further world
            // change is pushed.
            Assert.Equal(1, Sent("game temples"));
            OutcastPlugin.Push(new OutcastBridge.cmdWorldChange { worldId = OutcastBridge.WorldId.Shamazaar });
            Assert.True(Game.RunUntil(() => SaveGameManager.Instance.DirectoryEntries[1].Exist, 600));
            Assert.True(Game.RunUntil(() => Sent("game marches") == 1, 120));
            Assert.False(SaveGameManager.Instance.DirectoryEntries[2].Exist);

            // After 30 frames, messageBox shows a pie menu with that title; clicking its one
            // active Yes button returns to the main menu.
            Enter("messageBox");
            Game.Frames(30);
            Assert.Equal("Do you really want to call the MainMenu ?", PieMenu.Instance.TitleText.text);
            PieMenuButton yes = PieMenu.Instance.PieMenuButtons.Single(b => b.gameObject.activeInHierarchy && b.NormalText.text == "Yes");
            Assert.True(Game.Click(yes.name));
            Assert.True(Game.RunUntil(() => Game.MainMenuShown, 600));
        }

        [Fact]
        public void DebugSettingsFlagsChangeWhatTheScriptsDo()
        {
            // Launch commands, sent once the first world is loaded: without the "cheat" argument, only those that run anyway.
            Assert.True(Game.Start());
            DebugSettings debug = DebugSettings.Instance;
            // give_all needs the cheat argument, while invincibility has
            // ExecuteEvenWithNoCheatCommandLineArg, so only invincibility is sent; both are set
            // before New Game because they go out once the first world loads.
            debug.CheatCommandAtLaunch = new[] { new DebugSettings.Command { CommandText = "give_all", Enabled = true },
                new DebugSettings.Command { CommandText = "invincibility", Enabled = true, ExecuteEvenWithNoCheatCommandLineArg = true } };
            debug.CheatKeys = new[] { new DebugSettings.CheatKey { TriggeringKey = KeyCode.F8, Command = "fly" } };
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Assert.Equal(0, Sent("give_all"));
            Assert.Equal(1, Sent("invincibility"));
            // A cheat key sends its command in cheat mode only.
            Game.Key(KeyCode.F8);
            Assert.Equal(0, Sent("fly"));
            OutcastBridge.Instance.cheatMode = true;
            Game.Key(KeyCode.F8);
            Assert.Equal(1, Sent("fly"));
            OutcastBridge.Instance.cheatMode = false;

            // DemoMode: the pad's Select reaches the plugin only with Left Control held.
            debug.DemoMode = true;
            // In DemoMode, pad button 6 alone does not set select; with Left Control held as well,
            // it does.
            Assert.False(Hold(KeyCode.JoystickButton6).select);
            Assert.True(Hold(KeyCode.JoystickButton6, KeyCode.LeftControl).select);

            // RemoveCutterHelmet: the eye shield stays open when the plugin closes it.
            Transform shield = Actor.Cutter.EyeShieldTransform;
            // Pushed every frame for 30 frames so the shield has time to turn; each check allows
            // under 1 degree from the expected rotation about X.
            var closed = new OutcastBridge.cmdActorUpdate { flags = OutcastBridge.cmdActorUpdate.ActorUpdateFlags.eyeShieldClosed, animationSpeed = 1f };
            for (int i = 0; i < 30; i++)
            {
                OutcastPlugin.Push(Actor.Cutter.pOActor, closed);
                Game.Frames(1);
            }
            Assert.True(Quaternion.Angle(Quaternion.Euler(-15f, 0f, 0f), shield.localRotation) < 1f);
            // With RemoveCutterHelmet, the same closed flag leaves the shield at -160 degrees
            // about X instead of -15.
            debug.RemoveCutterHelmet = true;
            for (int i = 0; i < 30; i++)
            {
                OutcastPlugin.Push(Actor.Cutter.pOActor, closed);
                Game.Frames(1);
            }
            Assert.True(Quaternion.Angle(Quaternion.Euler(-160f, 0f, 0f), shield.localRotation) < 1f);

            // Without CinematicRecording, a cutscene's camera leaves the hero visible (with it: the cinematic-recording camera's test).
            OutcastPlugin.Push(new OutcastBridge.cmdCutScene { name = "cutter_wake", evt = OutcastBridge.cmdCutScene.Events.Started });
            Game.Frames(2);
            // The director camera is active and cutter_invisible is never sent, the opposite of
            // the recording case.
            Assert.True(Slate.DirectorCamera.current.isActiveAndEnabled);
            Assert.Equal(0, Sent("cutter_invisible"));
        }

        /// <summary>
        /// A default ProfileConfig drives the run: invincibility, then "game temples", then each
        /// movie's play command only once its world is loaded, and the full CallCommand list must
        /// be exactly these four in this order.
        /// </summary>
        [Fact]
        public void ProfilingPlaysEachWorldsMoviesOneAfterTheOther()
        {
            ProfileConfig profile = new ProfileConfig();
            Assert.True(Game.Start(Game.BootFrameCap, profileConfig: profile));
            Assert.True(Game.RunUntil(() => Sent("invincibility") == 1, 700));
            Assert.Equal(1, Sent("game temples"));
            // The plugin (the host's part) changes world on it; the plays wait for the world.
            Assert.True(Game.RunUntil(() => Sent("play vent_camp") == 1, 900));
            Assert.Equal(OutcastBridge.WorldId.Shamazaar, OutcastBridge.Instance.worldId);
            // The plays are sequential: stairs_up has not been sent when vent_camp is, and follows
            // within 200 frames.
            Assert.Equal(0, Sent("play stairs_up"));
            Assert.True(Game.RunUntil(() => Sent("play stairs_up") == 1, 200));
            string[] commands = OutcastPlugin.Calls.Where(c => c.Name == "CallCommand").Select(c => (string)c.Args[0]).ToArray();
            Assert.Equal(new[] { "invincibility", "game temples", "play vent_camp", "play stairs_up" }, commands);
        }

        /// <summary>
        /// With the fly camera on, no stats line appears for 120 frames until the pad's Start sets
        /// ShowStatsMode.Fps.
        /// </summary>
        [Fact]
        public void DisplayStatsShowsTheFrameTimeAndMemory()
        {
            NewGame();
            OutcastPlugin.Push(new OutcastBridge.cmdFlyCamera { enable = true });
            Game.Frames(120);
            Assert.DoesNotContain(GUI.Drawn, t => t.Contains(" fps GC="));
            // The fly camera's stats button (the pad's Start) cycles the stats shown: frame time first.
            Game.Key(KeyCode.Joystick1Button7);
            Assert.Equal(DebugSettings.ShowStatsMode.Fps, DebugSettings.Instance.showStats);
            Game.Frames(120);
            // Checked by prefix and fragments because the digits vary: the frame time begins 16.6,
            // the frame rate begins with 6, and the line ends in MB.
            Assert.Contains(GUI.Drawn, t => t.StartsWith("16.6") && t.Contains(" ms 6") && t.Contains(" fps GC=") && t.EndsWith("MB"));
        }
    }
}
