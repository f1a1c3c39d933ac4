// The boot scene the player loads first: the Loader and the settings and input singletons, all under the Loader's
// root that outlives the scene loads, and the screen fader.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static OutcastHost.Build;

namespace OutcastHost
{
    static class BootScene
    {
        public const string Name = "Boot";

        // The worlds' scenes, one per OutcastBridge.WorldId but None, as WorldSettings lists them for the bridge and the viewer.
        public static readonly string[] WorldScenes = Array.FindAll(Enum.GetNames(typeof(OutcastBridge.WorldId)), n => n != "None");

        // DebugSettings.EnvironmentViewer and LinkedProfileConfig as the boot scene is built (Game.Start sets them).
        public static bool EnvironmentViewer;
        public static ProfileConfig LinkedProfileConfig;

        public static void Create()
        {
            Transform root = new GameObject("Loader").transform;

            DebugSettings debug = Add<DebugSettings>("DebugSettings", root);
            debug.CheatKeys = new DebugSettings.CheatKey[0];
            debug.CheatCommandAtLaunch = new DebugSettings.Command[0];
            debug.EnvironmentViewer = EnvironmentViewer;
            debug.LinkedProfileConfig = LinkedProfileConfig;

            WorldSettings world = Add<WorldSettings>("WorldSettings", root);
            world.SceneInfos = new WorldSettings.SceneInfo[WorldScenes.Length + 1];
            world.SceneInfos[0] = new WorldSettings.SceneInfo { scenePath = "", sceneNames = new string[0] };
            for (int i = 0; i < WorldScenes.Length; i++)
            {
                world.SceneInfos[i + 1] = new WorldSettings.SceneInfo { scenePath = "", sceneNames = new[] { WorldScenes[i] } };
            }
            world.subtitleLanguageId = world.voicesLanguageId = OutcastBridge.LanguageId.English;

            ResolutionManager resolution = Add<ResolutionManager>("ResolutionManager", root);
            resolution.WindowedResolutions = new List<Vector2>();
            resolution.FullscreenResolutions = new List<Vector2>();

            Add<InputControler>("InputControler", root);
            Add<OptionsManager>("OptionsManager", root);

            Transform canvas = Ui("BootCanvas", root, typeof(Canvas), typeof(CanvasScaler)).transform;
            Image bumper = AddUi<Image>("Bumper", canvas);
            bumper.sprite = BlankSprite("Bumper");
            Hidden(bumper.gameObject);
            GameObject loadingEffect = Hidden(Ui("LoadingEffect", canvas, typeof(Image)));

            // Added last: Loader.Awake reads DebugSettings.Instance.
            Loader loader = root.gameObject.AddComponent<Loader>();
            loader.Bumper = bumper;
            loader.LoadingEffectRoot = loadingEffect;

            Node("ScreenFader", null, typeof(ScreenOverlay), typeof(ScreenFader));
        }
    }
}
