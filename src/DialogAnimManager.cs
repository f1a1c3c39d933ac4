/*
 * Keeps name-keyed lookup tables of dialog animation clips, loaded from asset bundles, and
 * lip-sync data, loaded from Resources. Each table is split into a common set and a per-world set.
 * Start loads the common bundle "dlganims0". The scene-load event then adds the world's clips and
 * lip-sync data, and the scene-unload event removes only the world-dependent entries. Removal
 * deletes an entry only when its stored object is the same instance being unloaded, so a name
 * registered first by the common set survives world unloads.
 */
using System.Collections;
using System.Collections.Generic;
using Outcast;
using System;
using UnityEngine;

public class DialogAnimManager : MonoBehaviour
{
    public static DialogAnimManager Instance;

    UnityEngine.Object[] commonDialogAnims = null;
    UnityEngine.Object[] worldDependentDialogAnims = null;
    Dictionary<string, AnimationClip> dialogAnimDictionary = new Dictionary<string, AnimationClip>();

    Outcast.LipSyncDataPak commonlipSyncDataPak = null;
    Outcast.LipSyncDataPak worldDependentLipSyncDataPak = null;
    Dictionary<string, Outcast.LipSyncData> lipSyncDictionary = new Dictionary<string, Outcast.LipSyncData>();

    OutcastBridge.LanguageId voiceLanguageId = OutcastBridge.LanguageId.None;

    void Awake()
    {
        Instance = this;
        OutcastBridge.Instance.BeforeUnloadingSceneEvent += OnBeforeUnloadingScene;
        OutcastBridge.Instance.BeforeLoadingSceneEvent += OnBeforeLoadingScene;
    }

    IEnumerator Start()
    {
		yield return LoadDialogAnimBundleAsync("dlganims0");
    }

	void RegisterDialogAnimsToDictionary(UnityEngine.Object[] assets)
	{
		foreach (var asset in assets)
		{
			var animationClip = asset as UnityEngine.AnimationClip;
			// The first registration of a name wins and later duplicates are ignored. Because the
			// common set loads first, common clips shadow world clips that share a name.
			if (!dialogAnimDictionary.ContainsKey(animationClip.name))
				dialogAnimDictionary.Add(animationClip.name, animationClip);
		}
	}

	void UnregisterDialogAnimsFromDictionary(ref UnityEngine.Object[] assets)
	{
		if (assets != null)
		{
			foreach (var asset in assets)
			{
				var animationClip = asset as UnityEngine.AnimationClip;
				AnimationClip registered;
				// The identity check keeps a common clip that shadowed a world clip of the same
				// name from being removed along with the world set.
				if (dialogAnimDictionary.TryGetValue(animationClip.name, out registered) && registered == animationClip)
					dialogAnimDictionary.Remove(animationClip.name);
			}
		}
		// Nulling the caller's field through ref marks the set as unloaded.
		assets = null;
	}

    public IEnumerator LoadDialogAnimBundleAsync(string bundleName)
    {
        MemorySnapshot.Dump("start loading bundle " + bundleName);
        var bundleFullPath = Application.streamingAssetsPath + "/AssetBundles/" + bundleName;
        var bundleLoadRequest = AssetBundle.LoadFromFileAsync(bundleFullPath);
        yield return bundleLoadRequest;

        MemorySnapshot.Dump("loaded bundle " + bundleName);

        MemorySnapshot.Dump("start loading assets data for " + bundleName);
        int numAssets = 0;
        var bundle = bundleLoadRequest.assetBundle;
        if (bundle != null)
        {
            var assetLoadRequest = bundle.LoadAllAssetsAsync<UnityEngine.AnimationClip>();
            // Registration happens inside a delegate added to
            // OutcastBridge.Instance.PluginCallbacks, so the clips become available only when that
            // delegate is invoked, not when this coroutine finishes.
            assetLoadRequest.allowSceneActivation = false;
            yield return assetLoadRequest;
            OutcastBridge.Instance.PluginCallbacks += delegate
            {
                assetLoadRequest.allowSceneActivation = true;
                // The first completed load fills the common slot and every later one fills the
                // world slot, which relies on Start's "dlganims0" completing before any world
                // bundle.
                if (commonDialogAnims == null)
                    commonDialogAnims = assetLoadRequest.allAssets;
                else
                    worldDependentDialogAnims = assetLoadRequest.allAssets;
                numAssets = assetLoadRequest.allAssets.Length;
                RegisterDialogAnimsToDictionary(assetLoadRequest.allAssets);
                // Unload(false) releases the bundle but keeps the already-loaded clips alive, so
                // they stay usable from the dictionary.
                bundle.Unload(false);
            };
        }
        MemorySnapshot.Dump(bundleName + " loaded (" + numAssets + " assets)");
    }

	public AnimationClip GetAnimationClip(string clipName)
    {
		// Keys are lowercased here but registered with clip.name unchanged, so only clips whose
		// asset names are all lowercase can be found.
		clipName = clipName.ToLower();
        AnimationClip animationClip = null;
        dialogAnimDictionary.TryGetValue(clipName, out animationClip);
        return animationClip;
    }

    public Outcast.LipSyncData GetLipSyncData(string sentenceKey)
    {
        Outcast.LipSyncData lipSyncData = null;
        lipSyncDictionary.TryGetValue(sentenceKey, out lipSyncData);
        return lipSyncData;
    }

    IEnumerator LoadLipSyncDataAsync(OutcastBridge.WorldId worldId, OutcastBridge.LanguageId languageId)
    {
        // For example, world value 3 gives "Voices/<language name>/LipSync3-<language suffix>".
        string path = "Voices/" + OutcastBridge.LanguageNames[(int)languageId] + "/LipSync" + (int)worldId + "-" + OutcastBridge.LanguageSuffixes[(int)languageId];
        MemorySnapshot.Dump("start loading LipsyncData " + path);
        var request = Resources.LoadAsync<LipSyncDataPak>(path);
        yield return request;

        var pak = request.asset as Outcast.LipSyncDataPak;
        if (pak)
        {
            foreach (var lipSyncData in pak.lipsyncData)
            {
                if (!lipSyncDictionary.ContainsKey(lipSyncData.name))
                    lipSyncDictionary.Add(lipSyncData.name, lipSyncData);
            }

            // WorldId.None marks the common pak; any other world value is stored as the
            // world-dependent pak.
            if (worldId == OutcastBridge.WorldId.None)
                commonlipSyncDataPak = pak;
            else
                worldDependentLipSyncDataPak = pak;
        }
        else
        {
            Debug.LogWarning("Could not load LipSyncData at " + path);
        }

        MemorySnapshot.Dump("loaded LipSyncData " + path);
    }

    void UnloadLipsyncData(ref Outcast.LipSyncDataPak pak)
    {
        if (pak != null)
        {
            foreach (var lipSyncData in pak.lipsyncData)
            {
                Outcast.LipSyncData registered;
                if (lipSyncDictionary.TryGetValue(lipSyncData.name, out registered) && registered == lipSyncData)
                    lipSyncDictionary.Remove(lipSyncData.name);
            }
        }
        pak = null;
    }

    public IEnumerator LoadDialogAndLipSyncDataAsync(OutcastBridge.WorldId worldId)
    {
        // Ranzaar2 reuses Ranzaar's assets, so its bundle name is "dlganims" plus Ranzaar's
        // integer value.
        if (worldId == OutcastBridge.WorldId.Ranzaar2)
            worldId = OutcastBridge.WorldId.Ranzaar;

        yield return LoadDialogAnimBundleAsync("dlganims" + (int)worldId);

        // Common lip-sync data is loaded once and kept across scenes, since scene unloads clear
        // only the world pak.
        if (commonlipSyncDataPak == null)
            yield return LoadLipSyncDataAsync(OutcastBridge.WorldId.None, voiceLanguageId);
        yield return LoadLipSyncDataAsync(worldId, voiceLanguageId);
    }

    public IEnumerator ReloadLipSyncDataAsync(OutcastBridge.WorldId worldId, OutcastBridge.LanguageId languageId)
    {
        if (commonlipSyncDataPak == null)
            yield return LoadLipSyncDataAsync(OutcastBridge.WorldId.None, languageId);
        yield return LoadLipSyncDataAsync(worldId, languageId);
    }

    public void OnBeforeLoadingScene(OutcastBridge.WorldId worldId)
    {
        StartCoroutine(LoadDialogAndLipSyncDataAsync(worldId));
    }

    public void OnBeforeUnloadingScene(OutcastBridge.WorldId worldId)
    {
        UnregisterDialogAnimsFromDictionary(ref worldDependentDialogAnims);
        UnloadLipsyncData(ref worldDependentLipSyncDataPak);
    }

    public void SetVoiceLanguage(OutcastBridge.LanguageId newVoiceLanguage)
    {
        if (voiceLanguageId != newVoiceLanguage)
        {
            // With no world pak loaded, only the language is recorded, and the next scene load
            // picks it up. Otherwise both paks are dropped and reloaded for the current world in
            // the new language.
            if (worldDependentLipSyncDataPak != null)
            {
                voiceLanguageId = newVoiceLanguage;
                UnloadLipsyncData(ref commonlipSyncDataPak);
                UnloadLipsyncData(ref worldDependentLipSyncDataPak);
                StartCoroutine(ReloadLipSyncDataAsync(OutcastBridge.Instance.worldId, newVoiceLanguage));
                voiceLanguageId = newVoiceLanguage;
            }
            else
            {
                voiceLanguageId = newVoiceLanguage;
            }
        }
    }

}
