/*
 * Drives dialogs, cutscenes, camera states and sounds by pushing plugin commands through the
 * engine test harness, then checks the Unity side: animator layers and parameters, audio sources,
 * mixer groups and snapshots, camera placement and effects, and the calls recorded back to the
 * plugin. The helpers hold the shared setup: StartNewGame places the hero off the origin so it
 * stays enabled, CreateNpc makes the NPC with id NpcId, InstallVoices and InstallBundle register
 * voice paks and asset bundles, and CameraFrames repeats one camera state per frame. Each test
 * installs its data before starting the game, and several check the samples registered on start.
 */
using System;
using System.IO;
using System.Linq;
using Outcast;
using OutcastHost;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using static OutcastBridge;

namespace Outcast.Tests
{
    // Dialogs, cinematics, the Cameraman, the fly and cinematic-recording cameras, the sound manager.
    public class DialogCameraSoundJobsTests : EngineTest
    {
        /// <summary>
        /// Id of the NPC that CreateNpc makes; tests use it as the dialog interlocutor and the
        /// camera's focusedId, and GetObjectInstance(NpcId) returns its actor.
        /// </summary>
        const int NpcId = 2;
        /// <summary>
        /// Three units from the NPC spawned at z 2, which is turned 180 degrees about Y to face the
        /// hero.
        /// </summary>
        static readonly Vector3 HeroStart = new Vector3(0f, 0f, -1f);

        // A new game; the plugin then places the hero off the origin (an actor at exactly zero is one not placed yet, which Actor.Update disables).
        static void StartNewGame()
        {
            NewGame();
            // The position and the control-enabling actor update are pushed together; one frame
            // applies both before the check that the hero is active.
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdObjectUpdatePosition { position = HeroStart, rotation = Quaternion.identity });
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdActorUpdate { userControlEnabled = true, animationSpeed = 1f });
            Game.Frames(1);
            Assert.True(Actor.Cutter.isActiveAndEnabled);
        }

        static IntPtr Handle(int id)
        {
            // Bridge handle of an object instance, used to address actor and object commands to
            // that id.
            return OutcastBridge.Instance.GetObjectInstance(id).handle;
        }

        // A talking NPC, as the plugin creates one.
        static Actor CreateNpc()
        {
            OutcastPlugin.Push(new cmdObjectCreate { id = NpcId, templateName = GameManagerScene.NpcTemplate, name = "farmer",
                type = ActorTypes.Farmer, position = new Vector3(0f, 0f, 2f), rotation = Quaternion.Euler(0f, 180f, 0f) });
            Game.Frames(1);
            // One frame lets the bridge create the instance before its actor is read.
            return OutcastBridge.Instance.GetObjectInstance(NpcId).actor;
        }

        // The game's data that is not here: a language's voices and lip-sync paks for a world (None: the common ones), a bundle.
        static void InstallVoices(string language, string suffix, WorldId world, params string[] sentences)
        {
            // Resource path is Voices/<language>/Voices<world number>-<suffix>, for example
            // Voices/English/Voices0-en for None; each sentence becomes a 2-second streaming clip
            // named after it, so the RegisterSample checks expect a length of 2.
            Resources.Register("Voices/" + language + "/Voices" + (int)world + "-" + suffix,
                new VoiceDataPak { voices = sentences.Select(s => new AudioClip(s, 2f, AudioClipLoadType.Streaming)).ToArray() });
            // Every sentence shares these three markers, at 0.2, 0.5 and 0.9 seconds.
            PhonemeMarker[] phonemes = { new PhonemeMarker(Phoneme.AE, 0.2f), new PhonemeMarker(Phoneme.B, 0.5f), new PhonemeMarker(Phoneme.None, 0.9f) };
            Resources.Register("Voices/" + language + "/LipSync" + (int)world + "-" + suffix,
                new LipSyncDataPak { lipsyncData = sentences.Select(s => new LipSyncData(s, phonemes)).ToArray() });
        }

        static void InstallBundle(string bundle, params UnityEngine.Object[] assets)
        {
            // The bundle exists both as an empty file under StreamingAssets/AssetBundles and as
            // assets registered under the same name.
            string folder = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, bundle), new byte[0]);
            AssetBundle.Register(bundle, assets);
        }

        static float Layer(Animator animator, string layer)
        {
            // Weight of the named animator layer, found through its index.
            return animator.GetLayerWeight(animator.GetLayerIndex(layer));
        }

        // The plugin sends the camera state every frame.
        static void CameraFrames(int count, cmdCameraStateUpdate state)
        {
            // Sets scaleFactor to 1 before pushing, so callers can leave it out of the states they
            // build.
            state.scaleFactor = 1f;
            for (int i = 0; i < count; i++)
            {
                OutcastPlugin.Push(state);
                Game.Frames(1);
            }
        }

        /// <summary>
        /// The NPC's voice plays on the voices group, presence becomes Dialoging, the Saying layer
        /// reaches 1, lip-sync pushes Viseme E above 0.1 and the eye blink runs; the pause freezes
        /// voice and lips, and stop returns presence to Exploring.
        /// </summary>
        [Fact]
        public void SayTalksWithTheVoiceLipSyncAndBlinksUntilPauseAndStopSay()
        {
            InstallVoices("English", "en", WorldId.None, "farmer_hello");
            InstallBundle("dlganims0", new AnimationClip { name = "talk_hands" });
            StartNewGame();
            Actor npc = CreateNpc();

            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 7, sampleId = 0 });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 7, play = 1, volume = 1f, pitch = 1f });
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdActorDialog { interlocutorId = NpcId });
            OutcastPlugin.Push(npc.pOActor, new cmdActorUpdate { isInDialog = true, saying = true, animationSpeed = 1f });
            // dialogAnim is given as Talk_Hands while the bundle clip is named talk_hands, yet the
            // Saying layer still reaches 1.
            OutcastPlugin.Push(npc.pOActor, new cmdActorSay { sentenceKey = "farmer_hello", soundId = 7, dialogAnim = "Talk_Hands" });
            Game.Frames(20);

            Animator face = npc.LinkedAnimator;
            AudioSource voice = SoundManager.Instance.SoundGetAudioSource(7);
            Assert.True(voice.isPlaying);
            Assert.Same(SoundManager.Instance.voicesGroup, voice.outputAudioMixerGroup);
            Assert.True(Called("SetPresence", (int)PresenceMode.Dialoging));
            Assert.Equal(1f, Layer(face, "Saying"));
            Assert.True(face.GetBool(Animator.StringToHash("Saying")));
            Assert.True(Layer(face, "Lipsync") > 0.5f);
            Assert.True(face.GetFloat(Animator.StringToHash("Viseme" + (int)Viseme.E)) > 0.1f);
            Assert.Equal(1f, Layer(face, "EyeBlink"));

            // The pause menu holds the voice and the lips.
            OutcastPlugin.Push(new cmdPauseMenuShow());
            Game.Frames(2);
            // The mouth value taken two frames into the pause must be the same five frames later,
            // with the voice stopped.
            float mouth = face.GetFloat(Animator.StringToHash("Viseme" + (int)Viseme.E));
            Game.Frames(5);
            Assert.False(voice.isPlaying);
            Assert.Equal(mouth, face.GetFloat(Animator.StringToHash("Viseme" + (int)Viseme.E)));
            // The say and the hero's dialog are stopped together; 20 frames later the Saying layer
            // is back at 0.
            OutcastPlugin.Push(npc.pOActor, new cmdActorSay { stop = true });
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdActorDialog { interlocutorId = NpcId, stop = true });
            Game.Frames(20);
            Assert.Equal(0f, Layer(face, "Saying"));
            Assert.True(Called("SetPresence", (int)PresenceMode.Exploring));

            // A line for the NPC once the plugin stops updating it (culled, its animator off): the pause menu holds that voice too.
            Game.Key(KeyCode.Escape);
            // Forty frames after Escape the NPC's object is inactive, the culled state the line is
            // then said in.
            Game.Frames(40);
            Assert.False(npc.gameObject.activeSelf);
            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 8, sampleId = 0 });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 8, play = 1, volume = 1f, pitch = 1f });
            OutcastPlugin.Push(npc.pOActor, new cmdActorSay { sentenceKey = "farmer_hello", soundId = 8 });
            OutcastPlugin.Push(new cmdPauseMenuShow());
            Game.Frames(2);
            // Sound 8, started for the inactive NPC, must also stop when the pause menu opens.
            Assert.False(SoundManager.Instance.SoundGetAudioSource(8).isPlaying);
        }
    
        /// <summary>
        /// Before start the options file holds MasterVolume=0 and MusicVolume=5; the mixer must
        /// then show -80 dB for Master and, within 0.01, 20·log10(0.5) ≈ -6.02 dB for Music.
        /// </summary>
        [Fact]
        public void SoundManagerRegistersSamplesPlaysThemAtTheOptionsVolumesAndReportsTheirEnd()
        {
            File.WriteAllLines(OptionsManager.FilePath, new[] { "MasterVolume=0", "MusicVolume=5" });
            InstallBundle("sfx", new AudioClip("gun_shot", 0.5f), new AudioClip("a_lava", 3f));
            Assert.True(Game.Start());
            SoundManager sound = SoundManager.Instance;
            float volume;
            // Bundle clips register in bundle order with their index and length, gun_shot as 0 at
            // 0.5 s and a_lava as 1 at 3 s; the later sampleIds rely on these indices.
            Assert.True(Called("RegisterSample", "gun_shot", 0, 0.5f) && Called("RegisterSample", "a_lava", 1, 3f));
            Assert.True(sound.mixer.GetFloat("Master", out volume) && volume == -80f);
            Assert.True(sound.mixer.GetFloat("Music", out volume) && Math.Abs(volume - 20f * Mathf.Log10(0.5f)) < 0.01f);
            Assert.Same(sound.musicGroup, MusicManager.Instance.GetComponent<AudioSource>().outputAudioMixerGroup);

            Assert.True(Game.Click("NewGameButton"));
            // The loading snapshot is current while the world changes, and the default one once
            // the HUD shows.
            Assert.True(Game.RunUntil(() => OutcastBridge.Instance.IsChangingWorld, 600));
            Assert.Same(sound.loadingSnapshot, AudioMixerSnapshot.current);
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Assert.Same(sound.defaultSnapshot, AudioMixerSnapshot.current);

            // Sound 3 is a placed, fully 3D gun_shot at half volume; the play-and-destroy sound
            // has no id, and the ambient one loops over distances 5 to 50.
            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 3, sampleId = 0, minDistance = 1f, maxDistance = 30f, spatialBlend = 1f });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 3, play = 1, position = new Vector3(1f, 2f, 3f), volume = 0.5f, pitch = 1f });
            OutcastPlugin.Push(new cmdSoundPlayAndDestroyDesc { sampleId = 1, volume = 0.3f, pitch = 1f, maxDistance = 20f });
            OutcastPlugin.Push(new cmdSoundAmbient { sampleId = 1, position = Vector3.one, minDistance = 5, maxDistance = 50 });
            Game.Frames(1);
            AudioSource shot = sound.SoundGetAudioSource(3);
            Assert.True(shot.isPlaying && shot.name == "gun_shot" && shot.volume == 0.5f && shot.transform.position == new Vector3(1f, 2f, 3f));
            Assert.Same(sound.sfxGroup, shot.outputAudioMixerGroup);
            // The play-and-destroy source is found as the one active source other than shot;
            // Single() fails if there is any other.
            AudioSource lava = sound.activeSounds.Select(a => a.audioSource).Single(a => a != shot);
            // It does not loop and goes to the ambient group, not to sfx.
            Assert.True(lava.isPlaying && lava.clip.name == "a_lava" && !lava.loop);
            Assert.Same(sound.ambientGroup, lava.outputAudioMixerGroup);
            AudioSource ambient = sound.ambientSounds.Single();
            Assert.True(ambient.isPlaying && ambient.loop && ambient.maxDistance == 50f);

            // The system pause of an unplugged pad holds every sound.
            UnplugPad();
            Game.Frames(60);
            Assert.False(shot.isPlaying || lava.isPlaying || ambient.isPlaying);
            Assert.False(Called("SetSoundStatus", 3, 0, 0));
            Input.SetJoystickNames("Controller");
            Game.Frames(1);
            Assert.True(shot.isPlaying && lava.isPlaying && ambient.isPlaying);

            // Thirty frames later the 0.5 s shot has ended and is reported as SetSoundStatus(3, 0,
            // 0).
            Game.Frames(30);
            Assert.True(Called("SetSoundStatus", 3, 0, 0));
            OutcastPlugin.Push(new cmdSoundStop { soundId = 3, destroy = true });
            // sampleId -1 removes the ambient sound; the destroyed sources then compare equal to
            // null through Unity's overloaded equality.
            OutcastPlugin.Push(new cmdSoundAmbient { sampleId = -1 });
            Game.Frames(2);
            Assert.True(shot == null && ambient == null && sound.SoundGetAudioSource(3) == null);
        }
    
        /// <summary>
        /// Both actors enter cinematic, the cutscene starts and the story camera state follows; the
        /// checks cover cinematic mode, the cutscene snapshot, the active Slate cutscene, near clip
        /// 0.05, the NPC's behaviour disabled, and the hero kinematic in its cinematic state.
        /// </summary>
        [Fact]
        public void StoryCameraAndCinematicCallsRunTheCutsceneWithItsSnapshotAndBehaviours()
        {
            StartNewGame();
            Actor npc = CreateNpc();
            Actor hero = Actor.Cutter;
            // One of Ranzaar's cutscenes (ProfileConfig's "neige" movies), which its scene holds.
            LegacyCutScene cutScene = LegacyCutScene.CutScenes["cutter_wake"];
            Slate.Cutscene slate = cutScene.cutScene;

            cmdCameraStateUpdate story = new cmdCameraStateUpdate { cameraState = CameraState.Story, position = new Vector3(5f, 3f, 5f), rotation = Quaternion.identity };
            OutcastPlugin.Push(hero.pOActor, new cmdActorCinematic());
            OutcastPlugin.Push(npc.pOActor, new cmdActorCinematic());
            OutcastPlugin.Push(new cmdCutScene { name = "cutter_wake", evt = cmdCutScene.Events.Started });
            CameraFrames(10, story);
            Assert.True(Cameraman.Instance.IsInCinematic);
            Assert.Same(SoundManager.Instance.cutsceneSnapshot, AudioMixerSnapshot.current);
            Assert.True(slate.isActive);
            Assert.Same(cutScene, OutcastBridge.Instance.CurrentCutScene);
            Assert.Equal(0.05f, Slate.DirectorCamera.current.cam.nearClipPlane);
            Assert.True(Called("EnableBehavior", npc.pOActor, 0));
            Assert.True(npc.IsInCinematic && hero.IsInCinematic && hero.LinkedRigidbody.isKinematic && hero.CurrentStateCinematic);
            // The plugin walks the hero in the cutscene.
            OutcastPlugin.Push(hero.pOActor, new cmdActorGoto { destination = new Vector3(0f, 0f, 3f), speed = 1f });
            CameraFrames(2, story);
            // The goto flag is set on the hero's animator, while the camera stays exactly where
            // the story state places it.
            Assert.True(hero.LinkedAnimator.GetBool(StateCinematic.GotoId));
            Assert.Equal(story.position, Cameraman.Instance.transform.position);

            // Stopping the cutscene, both actors' cinematic and the story camera undoes each part,
            // and EnableBehavior(…, 1) turns the NPC's behaviour back on.
            OutcastPlugin.Push(new cmdCutScene { name = "cutter_wake", evt = cmdCutScene.Events.Stopped });
            OutcastPlugin.Push(hero.pOActor, new cmdActorCinematic { stop = true });
            OutcastPlugin.Push(npc.pOActor, new cmdActorCinematic { stop = true });
            CameraFrames(10, new cmdCameraStateUpdate { cameraState = CameraState.ThirdPerson });
            Assert.False(slate.isActive || Cameraman.Instance.IsInCinematic || npc.IsInCinematic || hero.LinkedRigidbody.isKinematic || hero.CurrentStateCinematic);
            Assert.Null(OutcastBridge.Instance.CurrentCutScene);
            Assert.Same(SoundManager.Instance.defaultSnapshot, AudioMixerSnapshot.current);
            Assert.True(Called("EnableBehavior", npc.pOActor, 1));
        }
    
        /// <summary>
        /// Walks the camera through third person, first person, dialog and water, checking
        /// placement, probes, shake, flash, hidden props, snapshots and prism presets.
        /// </summary>
        [Fact]
        public void CameraStatesFromThePluginPlaceTheCameraWithProbesShakeFlashAndWaterEffects()
        {
            StartNewGame();
            Actor npc = CreateNpc();
            Cameraman cameraman = Cameraman.Instance;
            PrismEffects prism = cameraman.Camera.GetComponent<PrismEffects>();
            SaveGameManager.DirectoryEntry autosave = SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot];
            // Compared as PNG bytes with a blank texture of the same size, showing that the
            // autosave screenshot was already taken when the new game started.
            Assert.NotEqual(new Texture2D(SaveGameManager.ScreenshotWidth, SaveGameManager.ScreenshotHeight).EncodeToPNG(), autosave.Screenshot.EncodeToPNG());

            // Third person: behind the hero from the best probe, shaking after an explosion, flashing.
            cmdCameraStateUpdate thirdPerson = new cmdCameraStateUpdate { cameraState = CameraState.ThirdPerson, cameraPositionRelativeToTarget = new Vector3(0f, 1f, -4f) };
            // 150 frames let the camera settle more than 2 units behind and 1 unit above the hero.
            CameraFrames(150, thirdPerson);
            Vector3 behind = cameraman.Camera.transform.position - Actor.Cutter.transform.position;
            Assert.True(behind.z < -2f && behind.y > 1f);
            // Each frame, before the plugin places the hero, the player's capsule reports how far physics pushed it (nothing here).
            Assert.True(Called("SetPlayerPhysicsCounterReaction", 0f, 0f));
            OutcastPlugin.Push(new cmdEffectSpawn { effectType = EffectTypes.Explosion, rotation = Quaternion.identity });
            OutcastPlugin.Push(new cmdEffectSpawn { effectType = EffectTypes.Flash });
            CameraFrames(2, thirdPerson);
            // Two frames after the explosion and flash effects, shaking and the flash overlay are
            // on; 60 frames later both have ended.
            Assert.True(cameraman.ShakingNumber > 0 && cameraman.FlashScreenOverlay.enabled && cameraman.FlashScreenOverlay.intensity > 0f);
            CameraFrames(60, thirdPerson);
            Assert.False(cameraman.ShakingNumber > 0 || cameraman.FlashScreenOverlay.enabled);

            // First person: at the hero's eyes, the hero's own props hidden.
            CameraFrames(5, new cmdCameraStateUpdate { cameraState = CameraState.FirstPerson, freeMode = true });
            // In free first person the camera sits exactly CameraHeightInFirstPerson above the
            // hero, and the helmet's renderer stays hidden until third person returns.
            Assert.Equal(Actor.Cutter.transform.position + Vector3.up * Cameraman.CameraHeightInFirstPerson, cameraman.transform.position);
            Assert.False(Prop.CutterHelmet.GetComponentInChildren<Renderer>().enabled);
            CameraFrames(5, thirdPerson);
            Assert.True(Prop.CutterHelmet.GetComponentInChildren<Renderer>().enabled);

            // Dialog: where the plugin puts it, facing the speaker's head (1.8 m up for one whose head bone is lower), with the dialog snapshot.
            Vector3 shot = new Vector3(1f, 1.8f, -1f);
            CameraFrames(5, new cmdCameraStateUpdate { cameraState = CameraState.Dialogue, position = shot, rotation = Quaternion.identity, focusedId = NpcId });
            Assert.Equal(shot, cameraman.transform.position);
            // Within 1 degree of the line from the shot position to a point 1.8 above the NPC's
            // root.
            Assert.True(Vector3.Angle(cameraman.transform.forward, npc.transform.position + Vector3.up * 1.8f - shot) < 1f);
            Assert.Same(SoundManager.Instance.dialogSnapshot, AudioMixerSnapshot.current);
            CameraFrames(5, thirdPerson);
            Assert.Same(SoundManager.Instance.defaultSnapshot, AudioMixerSnapshot.current);

            // Underwater swaps in the underwater preset, and leaving the water restores the preset
            // indexed by the current world id.
            OutcastPlugin.Push(new cmdCameraUnderwater { underwater = true });
            Game.Frames(1);
            Assert.Same(cameraman.UnderwaterPrismPreset, prism.preset);
            OutcastPlugin.Push(new cmdCameraUnderwater { underwater = false });
            Game.Frames(1);
            Assert.Same(cameraman.WorldPrismPresets[(int)OutcastBridge.Instance.worldId], prism.preset);
        }
    
        /// <summary>
        /// With the fly camera on, that axis at -1 for 30 frames moves it 2.5 units (to two
        /// decimals); UpdateFlyCamera reports enable 1 and the position, pad button 0 writes
        /// screenshot_0.png into DataRoot, and disabling reports enable 0.
        /// </summary>
        [Fact]
        public void FlyCameraFliesReportsAndShootsAndCinematicRecordingHidesTheHeroAtTheCamera()
        {
            StartNewGame();
            Camera view = Cameraman.Instance.Camera;
            OutcastPlugin.Push(new cmdFlyCamera { enable = true });
            Game.Frames(1);
            Vector3 start = view.transform.position;
            Input.SetAxis("1.2", -1f);
            Game.Frames(30);
            Input.SetAxis("1.2", 0f);
            Assert.Equal(2.5f, Vector3.Distance(start, view.transform.position), 2);
            FlyCameraInfo reported = (FlyCameraInfo)OutcastPlugin.Calls.Last(c => c.Name == "UpdateFlyCamera").Args[0];
            Assert.True(reported.enable == 1 && reported.position == view.transform.position);
            Game.Key(KeyCode.Joystick1Button0);
            Assert.True(File.Exists(Path.Combine(DataRoot, "screenshot_0.png")));
            OutcastPlugin.Push(new cmdFlyCamera { enable = false });
            Game.Frames(1);
            Assert.Equal(0, ((FlyCameraInfo)OutcastPlugin.Calls.Last(c => c.Name == "UpdateFlyCamera").Args[0]).enable);

            // Recording a cutscene: the hero, invisible, follows the director camera for the sound.
            DebugSettings.Instance.CinematicRecording = true;
            Vector3 heroStart = Actor.Cutter.transform.position;
            // The director camera is placed before the start; the hero is then held 20 above it,
            // so (10, 4, 10) gives (10, 24, 10), with the camera's AudioListener off.
            Slate.DirectorCamera.current.transform.position = new Vector3(10f, 4f, 10f);
            OutcastPlugin.Push(new cmdCutScene { name = "cutter_call", evt = cmdCutScene.Events.Started });
            Game.Frames(2);
            Assert.True(Called("CallCommand", "cutter_invisible"));
            Assert.False(Cameraman.Instance.GetComponentInChildren<AudioListener>().enabled);
            Assert.Equal(new Vector3(10f, 24f, 10f), Actor.Cutter.transform.position);
            OutcastPlugin.Push(new cmdCutScene { name = "cutter_call", evt = cmdCutScene.Events.Stopped });
            Game.Frames(2);
            // Stopping sends cutter_invisible a second time, turns the listener back on and
            // returns the hero to where it stood before.
            Assert.Equal(2, OutcastPlugin.Calls.Count(c => c.Name == "CallCommand" && (string)c.Args[0] == "cutter_invisible"));
            Assert.True(Cameraman.Instance.GetComponentInChildren<AudioListener>().enabled);
            Assert.Equal(heroStart, Actor.Cutter.transform.position);
        }
    
        /// <summary>
        /// With Voices set to French before start, the common and Ranzaar French lines both
        /// register, bonjour0 as sample 0 and Ranzaar's line as sample 1.
        /// </summary>
        [Fact]
        public void VoicesAndLipSyncFollowTheVoicesOptionAtStartAndWhenChanged()
        {
            File.WriteAllLines(OptionsManager.FilePath, new[] { "Voices=" + (int)OptionsManager.Langages.French });
            foreach (WorldId world in new[] { WorldId.None, WorldId.Ranzaar })
            {
                InstallVoices("French", "fr", world, "bonjour" + (int)world);
                InstallBundle("dlganims" + (int)world, new AnimationClip { name = "talk_hands" });
            }
            // Ranzaar's data repeats a common dialog anim and a common German line.
            InstallVoices("German", "de", WorldId.None, "guten_tag0");
            InstallVoices("German", "de", WorldId.Ranzaar, "guten_tag" + (int)WorldId.Ranzaar, "guten_tag0");
            StartNewGame();
            Assert.True(Called("RegisterSample", "bonjour0", 0, 2f) && Called("RegisterSample", "bonjour" + (int)WorldId.Ranzaar, 1, 2f));
            Assert.NotNull(DialogAnimManager.Instance.GetLipSyncData("bonjour0"));

            // The options menu applies a new choice.
            OptionsManager.Instance.GetOption("Voices").Value = (int)OptionsManager.Langages.German;
            OptionsManager.Instance.Apply(false);
            Game.Frames(5);
            // Applying German unregisters the French samples and registers the German ones, the
            // common line at 0 and Ranzaar's at 1; the French lip-sync data is dropped.
            Assert.True(Called("UnregisterSample", "bonjour0") && Called("RegisterSample", "guten_tag0", 0, 2f));
            Assert.True(Called("RegisterSample", "guten_tag" + (int)WorldId.Ranzaar, 1, 2f));
            Assert.Null(DialogAnimManager.Instance.GetLipSyncData("bonjour0"));
            Assert.NotNull(DialogAnimManager.Instance.GetLipSyncData("guten_tag" + (int)WorldId.Ranzaar));

            // Leaving Ranzaar keeps the common ones.
            OutcastPlugin.Push(new cmdWorldChange { worldId = WorldId.Okaar });
            // Up to 900 frames for Okaar; the common anim and German line remain even though
            // Ranzaar's data held the same names.
            Assert.True(Game.RunUntil(() => Game.InWorld && OutcastBridge.Instance.worldId == WorldId.Okaar, 900));
            Assert.NotNull(DialogAnimManager.Instance.GetAnimationClip("talk_hands"));
            Assert.NotNull(DialogAnimManager.Instance.GetLipSyncData("guten_tag0"));
        }

        // The dialog anim waits for the plugin's own talk to end, except in a story scene.
        [Theory]
        [InlineData(CameraState.Story, 1f)]
        [InlineData(CameraState.ThirdPerson, 0f)]
        public void DialogAnimPlaysDuringThePluginsTalkOnlyInStoryScenes(CameraState camera, float sayingLayer)
        {
            // "unknown" has no voice data, so only the dialog anim is tested, with the plugin's
            // talk flagged as running.
            InstallBundle("dlganims0", new AnimationClip { name = "talk_hands" });
            StartNewGame();
            Actor npc = CreateNpc();
            // Six frames of the camera state first, so it is in place before the say arrives.
            CameraFrames(6, new cmdCameraStateUpdate { cameraState = camera });
            OutcastPlugin.Push(npc.pOActor, new cmdActorUpdate { isInDialog = true, saying = true, talkPluginRunnung = true, animationSpeed = 1f });
            OutcastPlugin.Push(npc.pOActor, new cmdActorSay { sentenceKey = "unknown", dialogAnim = "talk_hands" });
            CameraFrames(20, new cmdCameraStateUpdate { cameraState = camera });
            // A story scene gives the Saying layer a weight of 1, and third person gives 0.
            Assert.Equal(sayingLayer, Layer(npc.LinkedAnimator, "Saying"));
        }

        /// <summary>
        /// Sample 99 logs one error naming both ids and creates no source; sound id 5000 and a stop
        /// for sound 6, which was never created, log no OutcastBridge error; nothing stays active,
        /// and no sound status is reported.
        /// </summary>
        [Fact]
        public void SoundCommandsForUnknownSamplesAndSoundsPlayNothing()
        {
            StartNewGame();
            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 4, sampleId = 99 });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 4, play = 1, volume = 1f, pitch = 1f });
            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 5000, sampleId = 0 });
            OutcastPlugin.Push(new cmdSoundStop { soundId = 6, destroy = true });
            Game.Frames(2);
            Assert.Contains("Error: Audio clip not found.  SampleId = 99  SoundId = 4", Debug.Logged);
            Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Error: OutcastBridge"));
            Assert.Null(SoundManager.Instance.SoundGetAudioSource(4));
            Assert.Empty(SoundManager.Instance.activeSounds);
            Assert.False(OutcastPlugin.Calls.Any(c => c.Name == "SetSoundStatus"));
        }
    }
}
