/*
 * A persistent world viewer. Create builds a GameObject that survives scene loads, and Start loads
 * the given world. Each frame, Update smooths the measured frame time and handles the gamepad
 * world menu, the vsync toggle, the perf overlay and the quality settings panel. LoadWorld
 * disables the Cameraman, passes through the Transition scene, loads the new world's scenes and
 * re-enables the camera in paused fly mode; the loading flag blocks menu input meanwhile. OnGUI
 * draws the loading label, the menu buttons and the perf bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class Viewer : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by all Viewer instances; it is kept in 1..7, the WorldId values
	/// shown in the menu.
	/// </summary>
	static int selection = 1;

	public static Viewer Instance;

	public OutcastBridge.WorldId worldId;

	private bool dpadNeutral = false;
	private bool showMenu;
	private bool showRuntimeQualitySettings = false;
	private bool loading = false;
	private bool showPerfs = true;
	private bool firstTime = true;

	private float deltaTime;
	private float startTime;
	GUIStyle style;

	// Reduce GC.collect frequence
	bool forceCollectGC = false;

	// LoadingCamera
	Camera loaderCamera;

	OnScreenLog screenLog;

	// frametime profiling
	TimerMultithread globalTimer = new TimerMultithread();

	public static void Create(OutcastBridge.WorldId newWorldId)
	{
		GameObject go = new GameObject("Viewer");

		DontDestroyOnLoad(go);

		Viewer viewer = go.AddComponent<Viewer>();
		viewer.worldId = newWorldId;
	}

	void Awake()
	{
		Instance = this;

		loaderCamera = gameObject.AddComponent<Camera>();
		// A culling mask of 0 draws no layers; this camera is enabled only while LoadWorld runs.
		loaderCamera.cullingMask = 0;

		screenLog = new GameObject("ScreenLog").AddComponent<OnScreenLog>();

		DontDestroyOnLoad(Instance);
	}

	void Start()
	{
		StartCoroutine(LoadWorld(worldId));

		globalTimer.Begin();
	}

	void Update()
	{
		// TimerPerfs
		globalTimer.End();
		float newDeltaTime = (float)globalTimer.milliseconds;
		// Exponential moving average with factor 0.1, e.g. a stored 16 ms and a new 26 ms give 17
		// ms.
		deltaTime += (newDeltaTime - deltaTime) * 0.1f;
		// reset for next call
		globalTimer.Begin();

		if (showMenu && !loading)
		{
			float deadZone = 0.5f;
			float h = Input.GetAxis("0.7");
			if (dpadNeutral) {
				// Tilting past 0.5 moves the selection up (positive) or down (negative), clamped
				// to 1..7. It moves only if the axis was exactly 0 on the previous frame, so
				// holding the stick moves one step.
				selection = Mathf.Clamp(h > deadZone ? selection - 1 : h < -deadZone ? selection + 1 : selection, 1, 7);
			}

			if (Input.GetKeyDown(KeyCode.Joystick1Button0) && !loading)
			{
				StartCoroutine(LoadWorld((OutcastBridge.WorldId)selection));
			}
			dpadNeutral = h == 0;
		}

		if (Input.GetKeyDown(KeyCode.V) || InputControler.Instance.GetButtonDown(InputControler.ButtonId.Validate2))
		{
			// VSync EASY!
			if (Cameraman.Instance)
			{
				// Toggles between no sync and every vertical blank, only while a Cameraman exists.
				QualitySettings.vSyncCount = QualitySettings.vSyncCount > 0 ? 0 : 1;
			}
		}

		if (Input.GetKeyDown(KeyCode.Joystick1Button1))
		{
			showMenu = !showMenu;

			if (Cameraman.Instance)
				Cameraman.Instance.GetComponentInChildren<FlyCameraController>().enabled = !(showMenu || showRuntimeQualitySettings);
		}

		if (Input.GetKeyDown(KeyCode.F12)
			|| Input.GetKeyDown(KeyCode.Joystick1Button7))
		{
			showPerfs = !showPerfs;
		}

		if (Input.GetKeyDown(KeyCode.Joystick1Button3))
		{
			// Returning here ends Update for this frame when there is no quality component to
			// toggle.
			if (!Cameraman.Instance || !Cameraman.Instance.GetComponent<RuntimeQualitySettings>())
				return;
			showRuntimeQualitySettings = !showRuntimeQualitySettings;
			Cameraman.Instance.GetComponent<RuntimeQualitySettings>().enabled = showRuntimeQualitySettings;
			Cameraman.Instance.GetComponentInChildren<FlyCameraController>().enabled = !(showMenu || showRuntimeQualitySettings);
		}
	}

	public IEnumerator LoadWorld(OutcastBridge.WorldId newWorldId)
	{
		loaderCamera.enabled = true;

		loading = true;
		showMenu = false;
		startTime = Time.time;

		if (Cameraman.Instance)
		{
			Cameraman.Instance.Enable(false);
		}

		yield return 0; // Wait for diasappear
		yield return 0;

		// Unloads by the current worldId before LoadScenes replaces it.
		yield return UnloadScenes(worldId);

		yield return 0; // Wait for disappear
		yield return 0;

		yield return LoadScenes(newWorldId);

		// Unlike the earlier check, this dereferences Cameraman.Instance directly, so the newly
		// loaded scenes must provide it.
		Cameraman.Instance.IsInFlyMode = true;
		Cameraman.Instance.IsPausedInFlyMode = true;
		Cameraman.Instance.Enable(true);
		Cameraman.Instance.GetComponentInChildren<FlyCameraController>().enabled = !showMenu;

		ScreenFader.Instance.gameObject.SetActive(false);

		WarmUp.TriggerOnWarmupEvent();

		loaderCamera.enabled = false;

		loading = false;
	}

	public IEnumerator LoadScenes(OutcastBridge.WorldId worldToLoad)
	{
		worldId = worldToLoad;

		// SceneInfos is indexed by the WorldId's integer value.
		var sceneNames = WorldSettings.Instance.SceneInfos[(int)worldToLoad].sceneNames;

		if (WorldSettings.Instance.useMergedScenes)
		{
			// Merged mode loads one scene named after the first scene plus "All", e.g. "X" becomes
			// "XAll".
			string sceneName = WorldSettings.Instance.SceneInfos[(int)worldToLoad].sceneNames[0] + "All";
			yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}
		else
		{
			for (int i = 0; i < sceneNames.Length; ++i)
			{
				// The first scene uses Single mode, which replaces everything loaded; the others
				// load Additive on top of it.
				yield return SceneManager.LoadSceneAsync(sceneNames[i], i > 0 ? LoadSceneMode.Additive : LoadSceneMode.Single);
			}
		}
	}

	public IEnumerator UnloadScenes(OutcastBridge.WorldId worldToUnload)
	{
		// Loading Transition in Single mode unloads the current world's scenes before assets are
		// released and the heap is collected.
		yield return SceneManager.LoadSceneAsync("Transition", LoadSceneMode.Single);

		worldId = OutcastBridge.WorldId.None;

		Resources.UnloadUnusedAssets();

		System.GC.Collect();
	}

	void OnGUI()
	{
		if (loading)
		{
			// Shows the elapsed seconds since LoadWorld started.
			GUI.Label(new Rect(Screen.width / 2 - 50, Screen.height / 2, 200, 60), "Loading " + worldId + " " + (Time.time - startTime));
		}
		else if (showMenu)
		{
			Color defaultColor = GUI.backgroundColor;

			GUILayout.BeginVertical();

			GUILayout.Space(30);

			// Buttons for WorldIds 1..7, matching the selection clamp; their click results are
			// ignored, and selection happens through Update.
			for (int i = 1; i < 8; ++i)
			{
				if (i == selection) 
				{
					GUI.backgroundColor = new Color(1, 0, 0);
				}
				else
				{
					GUI.backgroundColor = defaultColor;
				}

				OutcastBridge.WorldId temp = (OutcastBridge.WorldId)i;
				GUILayout.Button(temp.ToString());

				GUILayout.Space(5);
			}

			GUI.backgroundColor = defaultColor;

			GUILayout.EndVertical();
		}

		//DisplayPerFS
		if (showPerfs && Camera.main)
		{
			// Bytes to MB; with forceCollectGC false, no collection runs before measuring.
			float totalMemInfo = System.GC.GetTotalMemory(forceCollectGC) / (1024f * 1024f);
			float fpsTime = deltaTime;
			// Derived from the smoothed milliseconds, e.g. 20 ms gives 50 fps.
			float fps = 1000.0f / deltaTime;

			string gui =
				String.Format("{0:F02} ms {1:F02} fps", fpsTime, fps)
				+ String.Format(" GC={0:F02}MB", totalMemInfo)
				+ String.Format("  Mono={0:F02}", (int)(UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() >> 10) / 1024f)
				+ String.Format("  UsedHeap= {0:F02} / {1:F02}MB", (int)(UnityEngine.Profiling.Profiler.usedHeapSizeLong >> 10) / 1024f, (int)(UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong() >> 10) / 1024f);

			// Built lazily inside OnGUI because GUI.skin is only usable during GUI calls.
			if (style == null)
			{
				style = new GUIStyle(GUI.skin.textArea);
				style.fontSize = 16;
				style.alignment = TextAnchor.MiddleCenter;
			}

			GUI.Box(new Rect(0, 0, Screen.width, 25.0f), gui, style);
		}
	}
}
