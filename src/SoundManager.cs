/*
 * Plays game audio on Unity AudioSources for a native side reached through OutcastBridge, which
 * names clips by an integer sample id and sounds by a soundId. Sample ids form one index space:
 * resident effects from an asset bundle first, then the common voices, then the current world's
 * voices, and each block is registered with the plugin at that offset through PluginCallbacks.
 * Long-lived sounds are created into the sounds slot array and are then updated, played, stopped
 * and destroyed by soundId, while one-shots borrow a source from a fixed pool. Every played source
 * is tracked in activeSounds, and Update reaps the ones that stopped, returning pooled sources and
 * reporting native ones back. Scene events load and unload voice packs, and dialog, cutscene and
 * loading transitions switch mixer snapshots.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Class that manages sound thanks to our plugin system.
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Audio mixer
    /// </summary>
    public AudioMixer mixer;
    public AudioMixerGroup sfxGroup;
    public AudioMixerGroup musicGroup;
    public AudioMixerGroup ambientGroup;
    public AudioMixerGroup voicesGroup;
    public AudioMixerSnapshot defaultSnapshot;
    public AudioMixerSnapshot dialogSnapshot;
    public AudioMixerSnapshot cutsceneSnapshot;
    public AudioMixerSnapshot loadingSnapshot;

    //all the stepsound linked
    public AudioClip[] GrassFootStepSounds;
    public AudioClip[] GravelFootStepSounds;
    public AudioClip[] StoneStairsFootStepSounds;
    public AudioClip[] WoordStairsFootStepSounds;
    public AudioClip[] SandFootStepSounds;
    public AudioClip[] SnowFootStepSounds;
    public AudioClip[] StoneFootStepSounds;
    public AudioClip[] WaterFootStepSounds;
    public AudioClip[] WoodFootStepSounds;
    public AudioClip[] TwonHaFootStepSounds;
    /// <summary>
    /// Filled in Start with one entry per world index, matching the (int)worldId lookup in
    /// GetDefaultFootStepSounds.
    /// </summary>
    public AudioClip[][] DefaultFootStepSounds;

    //defaut sounds
    public AudioClip JumpAudioClip;
    public AudioClip ContactAfterFallAudioClip;
    public AudioClip ContactAfterHighFallAudioClip;
    public AudioClip ContactAfterFallInWater;
    public AudioClip DiveInWaterSplash;
    public AudioClip Disolve;
    public AudioClip Heal;
    public AudioClip Healed;
    public AudioClip CutterHurt;
    public AudioClip CutterDie;
    public AudioClip Whouch;
    public AudioClip Burn;
    public AudioClip InsertKey;
    public AudioClip Gaamsav;
    public AudioClip[] LightPunchImpact;
    public AudioClip[] MediumPunchImpact;
    public AudioClip[] LoudPunchImpact;
    public AudioClip[] HammerHit;
    public AudioClip TentacleHit;
    public AudioClip TentacleAttack;

    /// <summary>
    /// Public tuning values set here or in the Inspector; no method in this class reads them.
    /// </summary>
    public float SpatialBlendForUnitySideNPCSounds = 0.8f;
    public float SpatialBlendForUnitySidePlayerSounds = 0.8f;
    public float JumpVolume = 1.0f;
    public float BurnVolume = 1.0f;
    public float ContactAfterFallVolume = 1.0f;
    public float DiveInWaterSplashVolume = 1.0f;
    public float HealVolume = 1.0f;
    public float HealedVolume = 1.0f;
    public float WouchVolume = 0.5f;

    /// <summary>
    /// Singleton instance
    /// </summary>
    public static SoundManager Instance = null;

    //the sounds resources
    public List<AudioSource> audioSourcePool = new List<AudioSource>();
    public List<AudioSource> ambientSounds = new List<AudioSource>();

    [System.Serializable]
    public struct ActiveSound
    {
        public AudioSource audioSource;
        public int nativeID;
        public bool streaming;
    }
    /// <summary>
    /// Every source that Play has been called on, whether it is a native sound or a pooled
    /// one-shot; Update removes entries once their source stops playing or is destroyed.
    /// </summary>
    public List<ActiveSound> activeSounds = new List<ActiveSound>();
    /// <summary>
    /// Size of the one-shot pool built in Start; once all 128 are in use, SoundPlayAndDestroy
    /// silently drops new requests.
    /// </summary>
    const int maxActiveSounds = 128;
    /// <summary>
    /// Length of the sounds slot array, so a valid soundId runs from 0 to 4095.
    /// </summary>
    const int maxSounds = 4096;

    /// <summary>
    /// Clip names routed to ambientGroup instead of sfxGroup by SoundCreate and
    /// SoundPlayAndDestroy; only the keys matter, since lookups use ContainsKey and the bool values
    /// are never read.
    /// </summary>
    private readonly Dictionary<string, bool> mSoundsInAmbiantGroup = new Dictionary<string, bool> {
        {"a_fireplace",true},
        {"a_foret_river",true},
        {"a_foret_waterfall",true},
        {"a_foret_wind",true},
        {"a_laby_wind",true},
        {"a_lava",true},
        {"a_mont_wind",true},
        {"a_neige_wind",true},
        {"a_swamp_int",true},
        {"a_swamp_rain_h",true},
        {"a_swamp_rain_l",true},
        {"a_swamp_wind",true},
        {"a_tmp_howls",true},
        {"a_tmp_swarm",true},
        {"a_tmp_water",true},
        {"a_tmp_wind",true},
        {"a_vil_construct",true},
        {"a_vil_crowd_l",true},
        {"a_vil_crowd_m",true},
        {"a_vil_wind_h",true},
        {"a_vil_wind_l",true},
        {"ammo_smith1",true},
        {"ammo_smith2",true},
        {"ammo_smith3",true},
        {"bird_circle",true},
        {"electric_normal",true},
        {"flute0",true},
        {"flute1",true},
        {"flute2",true},
        {"flute3",true},
        {"flute4",true},
        {"flute5",true},
        {"flute6",true},
        {"lava_explode",true},
        {"lava_explode2",true}
    };

    private AudioClip[] residentSamples;
    private AudioClip[] commonVoices;
    private AudioClip[] worldVoices;
    private GameObject soundInstancesRoot;
    /// <summary>
    /// Slots indexed by the native soundId; SoundCreate fills a slot, SoundDestroy clears it, and
    /// the update, play and stop calls look the source up here.
    /// </summary>
    private AudioSource[] sounds; //reference to the cmd the SoundManager created

    private GameObject soundAmbientsRoot;
    /// <summary>
    /// None until SetVoiceLanguage is called, and this is the language that OnBeforeLoadingScene
    /// passes to the voice loader.
    /// </summary>
    private OutcastBridge.LanguageId voiceLanguageId = OutcastBridge.LanguageId.None;

    void Awake()
    {
        // Set before anything else, so handlers subscribed below and other scripts can reach this
        // manager through the static field.
        Instance = this;

        OutcastBridge.Instance.BeforeLoadingSceneEvent += OnBeforeLoadingScene;
        OutcastBridge.Instance.BeforeUnloadingSceneEvent += OnBeforeUnloadingScene;
        OutcastBridge.Instance.AfterLoadingSceneEvent += OnAfterLoadingSceneEvent;

        // Applies the saved volumes right away; it does nothing if OptionsManager is missing or
        // not loaded yet, so it needs calling again once options load.
        ApplyOptions();

        AudioSettings.OnAudioConfigurationChanged += AudioSettings_OnAudioConfigurationChanged;

        AudioConfiguration ac = AudioSettings.GetConfiguration();
        System.Console.WriteLine("Previous SpeakerMode: " + ac.speakerMode);
        // Switches the output to the speaker layout the current driver reports, and
        // AudioSettings.Reset applies the changed configuration.
        ac.speakerMode = AudioSettings.driverCapabilities;
        System.Console.WriteLine("New SpeakerMode: " + ac.speakerMode);
        AudioSettings.Reset(ac);
    }

    void OnAfterLoadingSceneEvent(OutcastBridge.WorldId worldId)
    {
        if (worldId == OutcastBridge.WorldId.Okaar)
        {
            // WorldAmbient is a mixer parameter in decibels: -15 dB turns world ambience down in
            // Okaar, and 0 dB leaves it unchanged in every other world.
            mixer.SetFloat("WorldAmbient", -15.0f);
        }
        else
        {
            mixer.SetFloat("WorldAmbient", 0.0f);
        }
    }

    void OnDestroy()
    {
        AudioSettings.OnAudioConfigurationChanged -= AudioSettings_OnAudioConfigurationChanged;
    }

    void AudioSettings_OnAudioConfigurationChanged(bool deviceWasChanged)
    {
        if (deviceWasChanged)
        {
            AudioConfiguration ac = AudioSettings.GetConfiguration();
            System.Console.WriteLine("AudioConfiguration Changed: " + ac.speakerMode);

            //When a stereo device is connected, stereo content will still be streamed to it. This is generally what we want, so no 
            //action is required unless you want to do something like mix separate stereo content for that plugged in device.
            if (AudioSettings.driverCapabilities != ac.speakerMode)
            {
                //Only change the speaker mode if it's changed - this will only change when a source is feeding to the destination that prefers a
                //different speaker mode.

                System.Console.WriteLine("Previous SpeakerMode: " + ac.speakerMode);
                ac.speakerMode = AudioSettings.driverCapabilities;
                System.Console.WriteLine("New SpeakerMode: " + ac.speakerMode);
                AudioSettings.Reset(ac);
            }
        }
    }

    public AudioClip[] GetDefaultFootStepSounds()
    {
        // Indexes the table built in Start by the current world id, so this returns null for index
        // 0 and must not run before Start.
        return DefaultFootStepSounds[(int)OutcastBridge.Instance.worldId];
    }

    // Use this for initialization
    void Start()
    {
        soundInstancesRoot = new GameObject("Sound Instances");
        soundInstancesRoot.transform.parent = transform;

        // Slots for all possible soundIds are allocated here, but only maxActiveSounds pooled
        // GameObjects are built; slot objects are created on demand by SoundCreate.
        sounds = new AudioSource[maxSounds];
        for (int i = 0; i < maxActiveSounds; ++i)
        {
            GameObject go = new GameObject();
            go.name = "sound" + i;
            go.transform.parent = soundInstancesRoot.transform;
            AudioSource audioSource = go.AddComponent<AudioSource>();
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.playOnAwake = false;
            // Pooled sources start inactive and are only switched on when SoundPlayAndDestroy
            // takes one from the pool.
            audioSource.gameObject.SetActive(false);
            audioSourcePool.Add(audioSource);
        }

        // Row order has to follow the numeric values of WorldId, because GetDefaultFootStepSounds
        // uses the enum value as the index.
        DefaultFootStepSounds = new AudioClip[8][]
        {
            null,//title
            GrassFootStepSounds,//valrok
            SandFootStepSounds,//okaar
            GrassFootStepSounds,//ranzaar
            SandFootStepSounds,//ranzaar 2
            GrassFootStepSounds,//tamaryn
            SnowFootStepSounds,//ashrah
            SnowFootStepSounds//warmup
        };
        // Subscribed in Start rather than OnEnable, because OnSystemPause itself toggles enabled
        // and would otherwise unsubscribe on pause.
        OutcastBridge.OnSystemPauseEvent += OnSystemPause;
    }

    public void ApplyOptions()
    {
        if (OptionsManager.Instance != null && OptionsManager.Instance.Loaded)
        {
            //Master
            mixer.SetFloat("Master", GetVolumeInDBFromOption("MasterVolume"));
            mixer.SetFloat("Music", GetVolumeInDBFromOption("MusicVolume"));
            mixer.SetFloat("Sfx", GetVolumeInDBFromOption("SoundsVolume"));
            mixer.SetFloat("Ambiant", GetVolumeInDBFromOption("AmbianceVolume"));
            mixer.SetFloat("Voices", GetVolumeInDBFromOption("VoicesVolume"));
        }
    }

    private float GetVolumeInDBFromOption(string name)
    {
        // Option values are scaled by 0.1 into a linear gain and then converted to decibels: 10
        // gives 1.0 and 0 dB, 5 gives 0.5 and about -6 dB, and 0 is special-cased to -80 dB
        // because Log10(0) is negative infinity.
        float value = OptionsManager.Instance.GetInt(name) * 0.1f;
        if (value == 0.0f)
            return -80.0f;

        return Mathf.Log10(value) * 20.0f;
    }

    public IEnumerator PreloadAndRegisterSamples()
    {
        const string rootPrefabPath = "AssetBundles/sfx";
        string pathName = Application.streamingAssetsPath + "/" + rootPrefabPath;

        MemorySnapshot.Dump("Loading Sfx from " + pathName);

        AssetBundleCreateRequest moduleBundleReq = AssetBundle.LoadFromFileAsync(pathName);
        yield return moduleBundleReq;

        // The order of allAssets decides the sample ids, since each clip's array index becomes its
        // id.
        AssetBundleRequest loadRequest = moduleBundleReq.assetBundle.LoadAllAssetsAsync<AudioClip>();
        yield return loadRequest;

        residentSamples = new AudioClip[loadRequest.allAssets.Length];

        Object[] assets = loadRequest.allAssets;
        for (int i = 0; i < residentSamples.Length; ++i)
            residentSamples[i] = assets[i] as AudioClip;

        // Resident samples take ids from 0, and voice blocks are registered after them at offsets
        // that start at residentSamples.Length.
        RegisterSamplesToPlugin(residentSamples, 0);
        // Passing false unloads only the bundle data, so the clips already copied into
        // residentSamples stay usable.
        moduleBundleReq.assetBundle.Unload(false);

        MemorySnapshot.Dump("Loaded Sfx from " + pathName);
    }

    private void RegisterSamplesToPlugin(AudioClip[] clips, int firstIndex)
    {
        if (clips == null)
            return;

        // Registration is queued on PluginCallbacks rather than run here, and the delegate keeps a
        // reference to this clips array and this offset.
        OutcastBridge.Instance.PluginCallbacks += delegate
        {
            for (int i = 0; i < clips.Length; ++i)
            {
                if (clips[i] != null)
                {
                    // Each name is copied into unmanaged ANSI memory for the native call and freed
                    // straight after it, so no buffer is kept past the call.
                    System.IntPtr clipname = Marshal.StringToHGlobalAnsi(clips[i].name);
                    // The id passed is the clip's position in the combined index space, which must
                    // match how GetSample splits sampleId.
                    OutcastBridge.RegisterSample(clipname, i + firstIndex, clips[i].length);
                    Marshal.FreeHGlobal(clipname);
                }
            }
        };
    }

    private void UnregisterSamplesToPlugin(AudioClip[] clips)
    {
        if (clips == null)
            return;

        // Unregistration is queued the same way and identifies samples only by name, so it needs
        // the clips as they were when registered.
        OutcastBridge.Instance.PluginCallbacks += delegate
        {
            for (int i = 0; i < clips.Length; ++i)
            {
                if (clips[i] != null)
                {
                    System.IntPtr clipname = Marshal.StringToHGlobalAnsi(clips[i].name);
                    OutcastBridge.UnregisterSample(clipname);
                    Marshal.FreeHGlobal(clipname);
                }
            }
        };
    }

    IEnumerator LoadCommonAndWorldVoicesAsync(OutcastBridge.WorldId worldId, OutcastBridge.LanguageId languageId)
    {
        //Don't load shared voice with Ranzaar 2. Get Ranzaar voices instead.
        if (worldId == OutcastBridge.WorldId.Ranzaar2)
        {
            // Ranzaar2 has no voice pack of its own and reuses Ranzaar's.
            worldId = OutcastBridge.WorldId.Ranzaar;
        }

        // Load shared voice first if needed
        if (commonVoices == null || commonVoices.Length == 0)
            yield return LoadVoicesData(OutcastBridge.WorldId.None, languageId);

        // Load world voices
        yield return LoadVoicesData(worldId, languageId);
    }

    /// <summary>
    /// Will request voice language change if newVoiceLanguageId differs from 
    /// the current one.
    /// </summary>
    /// <param name="newVoiceLanguageId">New voice language.</param>
    public void SetVoiceLanguage(OutcastBridge.LanguageId newVoiceLanguageId)
    {
        // Change language if required
        if (newVoiceLanguageId != voiceLanguageId)
        {
            // Can do it right away without glitch?
            if (worldVoices != null && worldVoices.Length > 0)
            {
                UnloadVoicesData(OutcastBridge.Instance.worldId);
                UnloadVoicesData(OutcastBridge.WorldId.None);
                voiceLanguageId = newVoiceLanguageId;
                StartCoroutine(LoadCommonAndWorldVoicesAsync(OutcastBridge.Instance.worldId, voiceLanguageId));
            }
            // Must wait until world loaded new voice-over to unload current
            // And do it from LoadVoicesData(OnBeforeLoadingScene())
            else
            {
                // With no world voices yet, only the common pack is dropped; the new language is
                // stored so the next OnBeforeLoadingScene loads both packs with it.
                if (commonVoices != null)
                {
                    UnloadVoicesData(OutcastBridge.WorldId.None);
                }
                voiceLanguageId = newVoiceLanguageId;
            }
        }
    }

    //called when the script is loaded or when set to true
    void OnEnable()
    {
        // Subscriptions follow enabled, so while OnSystemPause has the component disabled, dialog
        // and cinematic events do not change snapshots.
        Cameraman.OnShowDialogEvent += OnShowDialog;
        Cameraman.OnShowCinematicEvent += OnShowCinematic;
    }

    void OnDisable()
    {
        Cameraman.OnShowDialogEvent -= OnShowDialog;
        Cameraman.OnShowCinematicEvent -= OnShowCinematic;
    }

    AudioSource AllocAudioSourceFromPool()
    {
        AudioSource res = null;

        // Take the first available audio source from the pool
        if (audioSourcePool.Count > 0)
        {
            // Takes from the front; Update returns finished sources to the back of the list.
            // Returns null when the pool is empty.
            res = audioSourcePool[0];
            audioSourcePool.RemoveAt(0);
        }

        return res;
    }

    //List that keeps pause audiosources, to unpause only sources that were paused on purpose, not by pause...
    List<AudioSource> pausedAudioSources;
    List<AudioSource> pausedAmbients;
    /// <summary>
    /// Pauses only what is playing and records it, so that resuming does not restart sources that
    /// were paused or stopped for other reasons.
    /// </summary>
    void OnSystemPause(bool paused)
    {
        if (paused)
        {
            if (activeSounds != null)
            {
                // create a list of paused audioSources just in case something got unpaused by something other than pause
                pausedAudioSources = new List<AudioSource>(activeSounds.Count);

                // we reverse iterate though the list of sounds because we want to stop the newest sounds first
                for (int i = activeSounds.Count - 1; i >= 0; --i)
                {
                    AudioSource audioSource = activeSounds[i].audioSource;

                    if (audioSource && audioSource.isPlaying)
                    {
                        // add the sound to the paused list
                        pausedAudioSources.Add(audioSource);

                        // pause the sound
                        audioSource.Pause();
                    }
                }
            }
            if (soundAmbientsRoot)
            {
                var ambients = soundAmbientsRoot.GetComponentsInChildren<AudioSource>();
                pausedAmbients = new List<AudioSource>(ambients.Length);
                foreach (var ambient in ambients)
                {
                    if (ambient.isPlaying)
                    {
                        pausedAmbients.Add(ambient);
                        ambient.Pause();
                    }
                }
            }
            // Disabling stops Update, which would otherwise see the paused sources report
            // isPlaying as false and reap them as finished.
            enabled = false;
        }
        else
        {
            if (pausedAudioSources != null)
            {
                foreach (AudioSource aS in pausedAudioSources)
                {
                    // Sources destroyed while paused compare equal to null and are skipped.
                    if (aS)
                        aS.UnPause();
                }
                pausedAudioSources = null;
            }
            if (pausedAmbients != null)
            {
                foreach (AudioSource aS in pausedAmbients)
                {
                    if (aS)
                        aS.UnPause();

                }
                pausedAmbients = null;
            }
            enabled = true;
        }
    }

    //called every frame
    void Update()
    {
        // new sound system
        // Update sound status
        for (int i = activeSounds.Count - 1; i >= 0; --i)
        {
            AudioSource audioSource = activeSounds[i].audioSource;
            // A destroyed source compares equal to null, so entries whose object was removed
            // elsewhere are cleared here too.
            if (audioSource == null || audioSource.isPlaying == false)
            {
                ActiveSound asound = activeSounds[i];
                activeSounds.RemoveAt(i);

                if (audioSource != null)
                {
                    audioSource.gameObject.SetActive(false);
                    // Streaming clips are released from their source once playback ends.
                    if (asound.streaming)
                        audioSource.clip = null;
                    // nativeID -1 marks a pooled one-shot from SoundPlayAndDestroy, whose source
                    // goes back to the pool with its clip cleared.
                    if (asound.nativeID == -1)
                    {
                        // pooled audio source
                        audioSource.clip = null;
                        audioSourcePool.Add(audioSource);
                    }
                }
                // Native sounds report their end back through the bridge, even if their source was
                // already destroyed.
                if (asound.nativeID != -1)
                    OutcastBridge.SetSoundStatus(asound.nativeID, 0, 0);
            }
        }
    }

    /// <summary>
    /// Maps one id onto three arrays laid end to end. With 300 resident samples and 50 common
    /// voices, id 310 gives commonVoices[10] and id 360 gives worldVoices[10]. Ids past the end, or
    /// negative ids, log a warning and return null.
    /// </summary>
    AudioClip GetSample(int sampleId)
    {
        if (sampleId >= 0)
        {
            if (sampleId < residentSamples.Length)
            {
                return residentSamples[sampleId];
            }

            sampleId -= residentSamples.Length;

            // Reaching this point expects commonVoices, and below it worldVoices, to be assigned,
            // because their Length is read without a null check.
            if (sampleId < commonVoices.Length)
            {
                return commonVoices[sampleId];
            }

            sampleId -= commonVoices.Length;

            if (sampleId < worldVoices.Length)
            {
                return worldVoices[sampleId];
            }
        }

        Debug.LogWarning("SoundManager.getSample() - Invalid sampleID=" + sampleId);
        return null;
    }

    /// <summary>
    /// Sound create.
    /// </summary>
    /// <param name="desc">Desc.</param>
    public AudioSource SoundCreate(OutcastBridge.cmdSoundCreateDesc desc)
    {
        // Only the upper bound of soundId is checked here.
        if (desc.soundId >= sounds.Length)
        {
            // abort operation
            return null;
        }

        /*If you want to create a sound and play it later or Stop it before it stops you have to create the sound manually.
         * So create a GameObject, add an AudioSource and save the Id.*/
        GameObject soundObject = new GameObject();
        soundObject.transform.SetParent(soundInstancesRoot.transform);
        AudioSource audioSource = soundObject.AddComponent(typeof(AudioSource)) as AudioSource;
        // The clip is looked up after the GameObject exists, so a missing clip has to destroy that
        // object before returning null.
        AudioClip audioClip = GetSample(desc.sampleId);
        if (audioClip == null)
        {
            Debug.LogError("Audio clip not found.  SampleId = " + desc.sampleId + "  SoundId = " + desc.soundId);
            Destroy(soundObject);
            return null;
        }

        soundObject.name = audioClip.name;
        audioSource.clip = audioClip;
        audioSource.playOnAwake = false;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.spatialBlend = desc.spatialBlend;
        audioSource.minDistance = desc.minDistance;
        audioSource.maxDistance = desc.maxDistance;
        // The mixer group is chosen by clip name: names in mSoundsInAmbiantGroup go to
        // ambientGroup and all other names go to sfxGroup.
        audioSource.outputAudioMixerGroup = mSoundsInAmbiantGroup.ContainsKey(audioClip.name) ? ambientGroup : sfxGroup;

        // The sound stays inactive until SoundPlay switches it on, so it produces nothing before
        // then.
        soundObject.SetActive(false); // avoids looping the clip during creation
        // Any source already in this slot is overwritten without being destroyed.
        sounds[desc.soundId] = audioSource;
        return audioSource;
    }

    /// <summary>
    /// Sound start.
    /// </summary>
    /// <param name="desc">Desc.</param>
    public void SoundPlay(ref OutcastBridge.cmdSoundUpdateDesc desc)
    {
        // Applies position, volume, pitch and loop first, and plays only if the slot holds a
        // source with a clip.
        AudioSource audioSource = SoundUpdate(ref desc);
        if (audioSource != null && audioSource.clip != null)
        {
            audioSource.gameObject.SetActive(true);
            audioSource.Play();

            // new sound system
            ActiveSound activeSound;
            activeSound.audioSource = audioSource;
            activeSound.nativeID = desc.soundId;
            // Streaming clips are treated as voices and moved to voicesGroup, overriding the group
            // picked in SoundCreate.
            activeSound.streaming = audioSource.clip.loadType == AudioClipLoadType.Streaming;
            if (activeSound.streaming)
                audioSource.outputAudioMixerGroup = voicesGroup;
            // Playing the same soundId twice adds a second entry; each entry is reaped
            // independently in Update.
            activeSounds.Add(activeSound);
        }
    }

    /// <summary>
    /// Fire-and-forget playback for callers that hold a clip directly: no pool, no activeSounds
    /// entry and no mixer group is set.
    /// </summary>
    public void PlayAndDestroy(AudioClip clip, Vector3 position, float volume = 1.0f)
    {
        GameObject soundObject = new GameObject(clip.name);
        soundObject.transform.parent = this.transform;
        soundObject.transform.position = position;

        AudioSource audioSource = soundObject.AddComponent(typeof(AudioSource)) as AudioSource;
        audioSource.clip = clip;
        audioSource.spatialBlend = 0.7f;
        audioSource.volume = volume;
        audioSource.Play();

        // Destroys the object one second after the clip's length, measured at normal pitch.
        GameObject.Destroy(soundObject, clip.length + 1.0f);
    }

    /// <summary>
    /// Sound setProps.
    /// </summary>
    /// <param name="desc">Desc.</param>
    public AudioSource SoundUpdate(ref OutcastBridge.cmdSoundUpdateDesc desc)
    {
        if (desc.soundId < sounds.Length)
        {
            AudioSource audioSource = sounds[desc.soundId];
            if (audioSource != null)
            {
                audioSource.transform.position = desc.position;
                audioSource.volume = desc.volume;
                audioSource.pitch = desc.pitch;
                // The native side sends loop as an integer, and any non-zero value turns looping
                // on.
                audioSource.loop = !(desc.loop == 0);
                return audioSource;
            }
        }

        return null;
    }

    /// <summary>
    /// Stops playback but keeps the slot and its object, so SoundPlay can start the sound again.
    /// </summary>
    public void SoundStop(int soundId)
    {
        if (soundId < sounds.Length)
        {
            AudioSource audioSource = sounds[soundId];

            if (audioSource != null)
            {
                audioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Sound destroy.
    /// </summary>
    /// <param name="soundId">Sound identifier.</param>
    public void SoundDestroy(int soundId)
    {
        // Releases the slot: stops the source, reports status to the bridge, destroys its
        // GameObject and clears the slot, so later calls for this soundId do nothing.
        if (soundId < sounds.Length && sounds[soundId] != null)
        {
            //clean up commands
            AudioSource audioSource = sounds[soundId];

            if (audioSource != null)
            {
                audioSource.Stop();
                OutcastBridge.SetSoundStatus(soundId, 0, 0);
                Destroy(audioSource.gameObject);
            }

            sounds[soundId] = null;
        }
    }

    /// <summary>
    /// Play a sample with specified parameters and destroy at the end
    /// </summary>
    /// <param name="desc"></param>
    public void SoundPlayAndDestroy(ref OutcastBridge.cmdSoundPlayAndDestroyDesc desc)
    {
        // Sample lookup happens before a pooled source is taken, so an invalid id does not tie up
        // a pooled source.
        AudioClip clip = GetSample(desc.sampleId);
        if (clip == null)
            return;
        AudioSource audioSource = AllocAudioSourceFromPool();
        if (audioSource != null)
        {
            audioSource.clip = clip;
            audioSource.volume = desc.volume;
            audioSource.spatialBlend = desc.spatialBlend;
            audioSource.transform.position = desc.position;
            // minDistance is forced to 0, unlike SoundCreate, so with the linear rolloff set in
            // Start the volume starts falling off as soon as the listener moves away.
            audioSource.minDistance = 0.0f;
            audioSource.maxDistance = desc.maxDistance;
            audioSource.pitch = desc.pitch;
            audioSource.loop = false;
            audioSource.outputAudioMixerGroup = mSoundsInAmbiantGroup.ContainsKey(clip.name) ? ambientGroup : sfxGroup;

            audioSource.gameObject.SetActive(true);
            audioSource.Play();

            // new sound system
            ActiveSound activeSound;
            activeSound.audioSource = audioSource;
            // -1 tells Update to return this source to the pool and skip the native status report.
            activeSound.nativeID = -1;
            activeSound.streaming = false;
            activeSounds.Add(activeSound);
        }
    }

    /// <summary>
    /// Sound create ambient sound.
    /// </summary>
    /// <param name="sampleId">Sample identifier.</param>
    /// <param name="pos">Position.</param>
    /// <param name="minDist">Minimum dist.</param>
    /// <param name="maxDist">Max dist.</param>
    public void SoundCreateAmbientSound(int sampleId, Vector3 pos, int minDist, int maxDist)
    {
        // The root is created lazily, and created again after SoundRemoveAllAmbientSounds destroys
        // it.
        if (soundAmbientsRoot == null)
        {
            soundAmbientsRoot = new GameObject("Sound Ambients");
            soundAmbientsRoot.transform.parent = transform;
        }

        GameObject soundObject = new GameObject();
        soundObject.transform.SetParent(soundAmbientsRoot.transform);
        AudioSource audioSource = soundObject.AddComponent(typeof(AudioSource)) as AudioSource;
        audioSource.playOnAwake = false;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.spatialBlend = 1.0f;
        audioSource.transform.position = pos;
        audioSource.outputAudioMixerGroup = ambientGroup;
        audioSource.minDistance = (float)minDist;
        audioSource.maxDistance = (float)maxDist;
        audioSource.loop = true;

        // The clip is checked only after the source is set up, so an invalid sample id destroys
        // the new object and adds nothing to ambientSounds.
        audioSource.clip = GetSample(sampleId);
        if (audioSource.clip == null)
        {
            Destroy(soundObject);
            return;
        }
        ambientSounds.Add(audioSource);
        soundObject.name = audioSource.clip.name;
        audioSource.Play();
    }

    /// <summary>
    /// Sound remove all ambient sounds.
    /// </summary>
    public void SoundRemoveAllAmbientSounds()
    {
        // Destroying the root also destroys every ambient source parented under it.
        Destroy(soundAmbientsRoot);
    }

    /// <summary>
    /// Get the specified audiosource from sound manager.
    /// </summary>
    /// <param name="soundId">Sound identifier.</param>
    public AudioSource SoundGetAudioSource(int soundId)
    {
        // soundId 0 is treated as invalid here and returns null.
        if (soundId > 0 && soundId < sounds.Length)
        {
            return sounds[soundId];
        }
        return null;
    }

    /// <summary>
    /// Called when [show dialog] event occur.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    void OnShowDialog(bool show)
    {
        if (show)
        {
            // Both dialog and cinematic snapshots go back to defaultSnapshot when closed,
            // whichever of them was active.
            dialogSnapshot.TransitionTo(1.5f);
        }
        else
        {
            defaultSnapshot.TransitionTo(1.5f);
        }
    }

    void OnShowCinematic(bool show)
    {
        if (show)
        {
            cutsceneSnapshot.TransitionTo(1.5f);
        }
        else
        {
            defaultSnapshot.TransitionTo(1.5f);
        }
    }

    IEnumerator LoadVoicesData(OutcastBridge.WorldId worldId, OutcastBridge.LanguageId languageId)
    {
        //Don't load shared voice with Ranzaar 2. Get Ranzaar voices instead.
        if(worldId == OutcastBridge.WorldId.Ranzaar2)
        {
            worldId = OutcastBridge.WorldId.Ranzaar;
        }

        // The resource path is built from the language tables indexed by the language id and from
        // the numeric world id, where None selects the common pack.
        string path = "Voices/" + OutcastBridge.LanguageNames[(int)languageId] + "/Voices" + (int)worldId + "-" + OutcastBridge.LanguageSuffixes[(int)languageId];
        MemorySnapshot.Dump("Loading VoiceData " + path);

        // Load voice data resource
        ResourceRequest request = Resources.LoadAsync<VoiceDataPak>(path);
        yield return request;

        // A missing pack is logged and replaced by an empty array, so GetSample's Length checks
        // still work and that block takes no ids.
        if (request.asset)
        {
            VoiceDataPak voiceDataPak = request.asset as VoiceDataPak;
            if (worldId == OutcastBridge.WorldId.None)
                commonVoices = voiceDataPak.voices;
            else
                worldVoices = voiceDataPak.voices;
        }
        else
        {
            Debug.LogWarning("Could not load VoiceDataPak at " + path);
            if (worldId == OutcastBridge.WorldId.None)
                commonVoices = new AudioClip[0];
            else
                worldVoices = new AudioClip[0];
        }

        // The common block starts right after the resident samples, for example at id 300 when 300
        // resident clips were loaded.
        if (worldId == OutcastBridge.WorldId.None)
            RegisterSamplesToPlugin(commonVoices, residentSamples.Length);
        else
        {
            // Need to wait for common load first. Nasty.
            while (residentSamples == null || commonVoices == null)
                yield return null;

            RegisterSamplesToPlugin(worldVoices, residentSamples.Length + commonVoices.Length);
        }

        MemorySnapshot.Dump("Loaded VoiceData " + path);
    }

    /// <summary>
    /// Unregisters the current clips by name and leaves an empty array rather than null, so
    /// GetSample and the loader's null checks see the block as present but empty.
    /// </summary>
    void UnloadVoicesData(OutcastBridge.WorldId worldId)
    {
        if (worldId == OutcastBridge.WorldId.None)
        {
            UnregisterSamplesToPlugin(commonVoices);
            commonVoices = new AudioClip[0];
        }
        else
        {
            UnregisterSamplesToPlugin(worldVoices);
            worldVoices = new AudioClip[0];
        }
    }

    void OnBeforeLoadingScene(OutcastBridge.WorldId worldLoaded)
    {
        // Voices for the incoming world are loaded when the scene is about to load, under the
        // language stored by SetVoiceLanguage.
        StartCoroutine(LoadCommonAndWorldVoicesAsync(worldLoaded, voiceLanguageId));
    }

    public void OnGameFadingOut()
    {
        loadingSnapshot.TransitionTo(1.0f);
    }

    public void OnGameFadingIn()
    {
        // Inside a cinematic the cutscene snapshot is kept, and OnShowCinematic restores the
        // default snapshot when the cinematic ends.
        if (Cameraman.Instance == null || Cameraman.Instance.IsInCinematic == false)
        {
            defaultSnapshot.TransitionTo(1.0f);
        }
    }

    void OnBeforeUnloadingScene(OutcastBridge.WorldId worldUnloaded)
    {
        // Drops the voices of the world being left; passing WorldId.None here would drop the
        // common voices instead.
        UnloadVoicesData(worldUnloaded);
    }
}
