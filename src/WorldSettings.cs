/*
 * A scene component that publishes itself as WorldSettings.Instance in Awake, holding per-world
 * scene lists, language choices and whether worlds load from one merged scene.
 */
using System;
using UnityEngine;

public class WorldSettings : MonoBehaviour
{
	[Serializable]
	public class SceneInfo
	{
		public string		scenePath;
		public string[]		sceneNames;
	}

	public static WorldSettings Instance;

	public OutcastBridge.WorldId worldId = OutcastBridge.WorldId.Shamazaar;

	public SceneInfo[]	SceneInfos = new SceneInfo[6];

	public OutcastBridge.LanguageId subtitleLanguageId;
	public OutcastBridge.LanguageId voicesLanguageId;
	public bool useMergedScenes = false;

	void Awake()
	{
		Instance = this;
	}
}
