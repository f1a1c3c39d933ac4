/*
 * Bootstraps the game. It persists across scenes, initializes Steam and waits for resolution
 * setup. It then loads the GUI and GameManager scenes additively by one of three paths:
 * environment viewer, direct load, or a bumper splash that fades into the main menu. The async
 * field always holds the latest scene load, which Start uses to release a load that LoadSceneAsync
 * left held. Update pumps the Steam client each frame, and OnApplicationQuit disposes it.
 */
using Facepunch.Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : MonoBehaviour
{
    public delegate void OnPreorderBonusInstalledFunc();

    private const uint SteamAppId = 0u;

    public static Loader Instance;

    public GameObject LoadingEffectRoot;
    public bool SkipMainMenu = true;

    public bool SkipIntro = false;

    public Image Bumper;

    public bool LowCpuMode;

    [NonSerialized]
    public bool PreOrderBonus;

    [NonSerialized]
    public bool GameInitialized;

    [NonSerialized]
    public bool GUIInitialized;

    [NonSerialized]
    public Client SteamClient;

    public OnPreorderBonusInstalledFunc OnPreorderBonusInstalled;

    void Awake()
    {
        Instance = this;
        // Keeps the loader and its Steam client alive through later scene loads.
        DontDestroyOnLoad(Instance);
        if (!DebugSettings.Instance.EnvironmentViewer)
        {
            SaveGameManager.Create();
        }
    }

    AsyncOperation async;

    IEnumerator Start()
    {
        SkipMainMenu = false;
        SkipIntro = false;
        DebugSettings.Instance.DemoMode = false;
        if (DebugSettings.Instance.LinkedProfileConfig != null)
            StartCoroutine(DebugSettings.Instance.LinkedProfileConfig.StartProfiling());



        Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

        // If Steam reports that the game must be relaunched through its client, this instance
        // quits.
        if (Facepunch.Steamworks.Client.RestartIfNecessary(SteamAppId))
        {
            Application.Quit();
        }

        Config.ForUnity(Application.platform.ToString());
        SteamClient = new Client(SteamAppId);

        if (!SteamClient.IsValid)
        {
            SteamClient.Dispose();
            Debug.LogError("Couldn't init Steam");
        }


        while (ResolutionManager.Instance == null || !ResolutionManager.Instance.Initialized)
        {
            yield return null;
        }

        if (DebugSettings.Instance.EnvironmentViewer)
        {
            SkipMainMenu = false;
            Viewer.Create(WorldSettings.Instance.worldId);

        }
        else if (SkipMainMenu)
        {
            Destroy(Bumper.gameObject);
            LoadingEffectRoot.SetActive(true);


            // The direct path needs save data and options to be ready before the GUI scene loads.
            while (!SaveGameManager.Instance.Ready || !OptionsManager.Instance.Loaded)
            {
                yield return null;
            }


            yield return LoadSceneAsync("GUI", LoadSceneMode.Additive);

            GUIManager.Instance.MainMenuGameObject.SetActive(false);
            yield return LoadSceneAsync("GameManager", LoadSceneMode.Additive);
        }
        else
        {

            float bumperStartTime = Time.time;
            Bumper.gameObject.SetActive(true);

            // The GUI load is held at 90% so that it is activated only after the options are
            // loaded. GUIManager.Instance only appears after that activation.
            yield return LoadSceneAsync("GUI", LoadSceneMode.Additive, false);

            while (!OptionsManager.Instance.Loaded)
            {
                yield return null;
            }

            if (async != null)
            {
                async.allowSceneActivation = true;
            }

            while (GUIManager.Instance == null)
            {
                yield return null;
            }

            GUIInitialized = true;

            // Keeps the bumper on screen for at least 2 seconds from when it was shown, including
            // the time spent loading.
            while ((Time.time - bumperStartTime) < 2)
            {
                yield return null;
            }

            PreOrderBonus = OutcastDLCManager.CheckPreOrderBonus();

            GUIManager.Instance.MainMenuGameObject.SetActive(true);


            LoadingEffectRoot.SetActive(true);

            float alpha = 1;

            // Alpha drops by 4 per second, so starting from 1 the loop exits below 0.1 after about
            // 0.9 / 4 ≈ 0.23 s. The bumper is then destroyed rather than faded out fully.
            while (alpha > 0.1f)
            {
                alpha = Mathf.Max(0, alpha - (Time.deltaTime * 4));
                Instance.Bumper.color = new Color(1, 1, 1, alpha);
                yield return null;
            }

            Destroy(Instance.Bumper.gameObject);

            yield return LoadSceneAsync("GameManager", LoadSceneMode.Additive, false);

            // async now refers to the GameManager load just prepared, so this releases that
            // scene's activation.
            async.allowSceneActivation = true;
            yield return null;
        }
    }


    /// <summary>
    /// When activation is allowed, it waits until the load is done. Otherwise Unity holds the load
    /// at progress 0.9, so it waits for that point and leaves activation to the caller through the
    /// async field.
    /// </summary>
    IEnumerator LoadSceneAsync(string name, LoadSceneMode mode, bool allowActivation = true)
    {
        async = SceneManager.LoadSceneAsync(name, mode);
        async.allowSceneActivation = allowActivation;

        if (allowActivation)
        {
            while (!async.isDone)
            {
                yield return null;
            }
        }
        else
        {
            while (async.progress < 0.9f)
            {
                yield return null;
            }
        }
    }

    void Update()
    {
        if (SteamClient.IsValid)
        {
            SteamClient.Update();
        }
    }

    void OnApplicationQuit()
    {
        if (SteamClient != null)
        {
            SteamClient.Dispose();
            SteamClient = null;
        }
    }
}
