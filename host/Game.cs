// The player's part, for Program and the tests: the scenes, the boot, frames, keys, typed text and clicks.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OutcastHost
{
    public static class Game
    {
        public const int BootFrameCap = 1200;

        const string MainMenuStage = "main menu shown";

        // The stages reported since the main menu last showed.
        static readonly HashSet<string> sReported = new HashSet<string>();

        // The scene builders, under the names the scripts load.
        public static void RegisterScenes()
        {
            SceneManager.RegisterScene(BootScene.Name, BootScene.Create);
            SceneManager.RegisterScene(GuiScene.Name, GuiScene.Create);
            SceneManager.RegisterScene(GameManagerScene.Name, GameManagerScene.Create);
            SceneManager.RegisterScene("Transition", () => { });
            foreach (string world in BootScene.WorldScenes)
            {
                // foreach gives each lambda its own world.
                SceneManager.RegisterScene(world, () => WorldScene.Create(world));
            }
        }

        // Registers the scenes, loads the boot scene and runs frames until the main menu shows; false if it did not within the cap.
        // With environmentViewer the boot scene's DebugSettings.EnvironmentViewer is set, and the wait is for the viewer's world;
        // a profileConfig is linked to DebugSettings as the Inspector would.
        public static bool Start(int frameCap = BootFrameCap, bool environmentViewer = false, ProfileConfig profileConfig = null)
        {
            // These are set before the boot scene loads, which is when they are read.
            BootScene.EnvironmentViewer = environmentViewer;
            BootScene.LinkedProfileConfig = profileConfig;
            sReported.Clear();
            // A fresh start: the fade a previous game (a previous test) left running does not hold the menu's fade-in, nor do its cutscenes stay listed.
            ScreenFader.fadingInProgress = ScreenFader.stopAllRequest = false;
            LegacyCutScene.CutScenes.Clear();
            // The data is in place before the first scene asks for it.
            InstallData();
            RegisterScenes();
            SceneManager.LoadScene(BootScene.Name);
            return RunUntil(() => environmentViewer ? ViewerShown : MainMenuShown, frameCap);
        }

        // The game ships its sound effects as a bundle that SoundManager cannot do without; the stand-in loads an empty file as an empty bundle.
        static void InstallData()
        {
            // The game's own data shipped beside the program (Data/...: the localisation terms), copied into Application.dataPath.
            string shipped = Path.Combine(AppContext.BaseDirectory, "Data");
            // A missing Data folder copies nothing. Existing files are overwritten.
            foreach (string file in Directory.Exists(shipped) ? Directory.GetFiles(shipped, "*", SearchOption.AllDirectories) : new string[0])
            {
                string target = Path.Combine(Application.dataPath, Path.GetRelativePath(shipped, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
            string bundles = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            Directory.CreateDirectory(bundles);
            // An existing file is left as it is.
            if (!File.Exists(Path.Combine(bundles, "sfx")))
            {
                File.WriteAllBytes(Path.Combine(bundles, "sfx"), new byte[0]);
            }
            // The Talans' anims, which Actor.StaticInitialization registers with the plugin for PlayAnim: blank clips, listed by name.
            if (!File.Exists(Path.Combine(bundles, "talananims")))
            {
                // Written only when absent, so a changed list here reaches only a streaming assets
                // folder without the file.
                File.WriteAllLines(Path.Combine(bundles, "talananims"), new[] { "talan_greet", "talan_point", ActorTemplates.TalanWork });
            }
        }

        // The main menu waits for a choice with a button selected, and the GameManager scene is loaded.
        public static bool MainMenuShown
        {
            get
            {
                return MainMenu.Instance && MainMenu.Instance.isActiveAndEnabled && MainMenu.Instance.State == MainMenu.States.MainInterface
                    && EventSystem.current && EventSystem.current.currentSelectedGameObject && OutcastBridge.Instance;
            }
        }

        // A world is loaded and warmed up, and the fade-in is done.
        public static bool InWorld
        {
            get
            {
                OutcastBridge bridge = OutcastBridge.Instance;
                return bridge && bridge.worldId != OutcastBridge.WorldId.None && !bridge.IsChangingWorld
                    && WarmUp.Instance && !WarmUp.Instance.WarmingUp && !ScreenFader.fadingInProgress;
            }
        }

        // The environment viewer has loaded its world and handed the view to the fly camera.
        public static bool ViewerShown
        {
            get { return Viewer.Instance && Cameraman.Instance && Cameraman.Instance.IsInFlyMode; }
        }

        public static bool HudShown
        {
            get { return HUD.Instance && HUD.Instance.StatusGameObject.activeInHierarchy; }
        }

        public static void Frames(int count)
        {
            // The loop stops early once a quit is requested.
            for (int i = 0; i < count && !PlayerLoop.QuitRequested; i++)
            {
                PlayerLoop.RunFrame();
                Report();
            }
        }

        // Runs frames until the condition holds (true) or the cap is reached (false).
        public static bool RunUntil(Func<bool> condition, int frameCap)
        {
            for (int i = 0; i < frameCap && !PlayerLoop.QuitRequested; i++)
            {
                if (condition())
                {
                    return true;
                }
                Frames(1);
            }
            // One last check, so a condition met on the final frame still counts as true.
            return condition();
        }

        // Presses the key for one frame (also as an IMGUI key event) and releases it the next.
        public static void Key(KeyCode key)
        {
            // The key is down for exactly one frame.
            Input.SetKey(key, true);
            Event.QueueKey(key);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        // Holds the keys down for that many frames, then releases them.
        public static void Hold(int frames, params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
                Input.SetKey(key, true);
            Frames(frames);
            foreach (KeyCode key in keys)
                Input.SetKey(key, false);
            // One frame after the release lets the scripts see the keys up.
            Frames(1);
        }

        // A double-click of a mouse button (0 left, 1 right) in the next frame's IMGUI pass; the scripts read it the frame after.
        public static void DoubleClick(int button)
        {
            Event.QueueMouse(button, 2);
            Frames(2);
        }

        // Text for the next frame's IMGUI text field.
        public static void Type(string text)
        {
            GUI.QueueText(text);
            Frames(1);
        }

        // Clicks the active, interactable button of that name; false if there is none.
        public static bool Click(string name)
        {
            // GameObject.Find returns only active objects.
            GameObject go = GameObject.Find(name);
            Button button = go ? go.GetComponent<Button>() : null;
            if (!button || !button.isActiveAndEnabled || !button.IsInteractable())
            {
                return false;
            }
            button.onClick.Invoke();
            Frames(1);
            return true;
        }

        // A line on standard output when the game first reaches a stage.
        static void Report()
        {
            // The checks run in priority order, and only the first matching stage counts in a
            // frame.
            string stage = MainMenuShown ? MainMenuStage
                : HudShown ? "HUD shown"
                : InWorld ? "world " + OutcastBridge.Instance.worldId + " loaded, warm-up done"
                : ViewerShown ? "viewer shows " + Viewer.Instance.worldId
                : null;
            // Back at the main menu from a game: its stages are reported again.
            if (stage == MainMenuStage && sReported.Count > 1)
            {
                sReported.Clear();
            }
            if (stage == null || sReported.Contains(stage))
            {
                return;
            }
            sReported.Add(stage);
            Console.WriteLine("[host] " + stage);
        }
    }
}
