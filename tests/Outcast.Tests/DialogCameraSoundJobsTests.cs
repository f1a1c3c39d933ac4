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
    // Issue 12: dialogs (J26), cinematics (J27), the Cameraman (J28), the fly and cinematic-recording cameras (J29), the sound manager (J43).
    public class DialogCameraSoundJobsTests : EngineTest
    {
        const int NpcId = 2;

        static void StartNewGame()
        {
            Assert.True(Game.Start());
            NewGame();
        }

        static void NewGame()
        {
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
        }

        static IntPtr Handle(int id)
        {
            return OutcastBridge.Instance.GetObjectInstance(id).handle;
        }

        // A talking NPC, as the plugin creates one.
        static Actor CreateNpc()
        {
            OutcastPlugin.Push(new cmdObjectCreate { id = NpcId, templateName = GameManagerScene.NpcTemplate, name = "farmer",
                type = ActorTypes.Farmer, position = new Vector3(0f, 0f, 2f), rotation = Quaternion.Euler(0f, 180f, 0f) });
            Game.Frames(1);
            return OutcastBridge.Instance.GetObjectInstance(NpcId).actor;
        }

        // The game's data that is not here: the common voices and lip-sync paks of a language, a dialog anim bundle.
        void InstallVoices(string language, string suffix, params string[] sentences)
        {
            Resources.Register("Voices/" + language + "/Voices0-" + suffix,
                new VoiceDataPak { voices = sentences.Select(s => new AudioClip(s, 2f, AudioClipLoadType.Streaming)).ToArray() });
            PhonemeMarker[] phonemes = { new PhonemeMarker(Phoneme.AE, 0.2f), new PhonemeMarker(Phoneme.B, 0.5f), new PhonemeMarker(Phoneme.None, 0.9f) };
            Resources.Register("Voices/" + language + "/LipSync0-" + suffix,
                new LipSyncDataPak { lipsyncData = sentences.Select(s => new LipSyncData(s, phonemes)).ToArray() });
        }

        static void InstallBundle(string bundle, params UnityEngine.Object[] assets)
        {
            string folder = Path.Combine(Application.streamingAssetsPath, "AssetBundles");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, bundle), new byte[0]);
            AssetBundle.Register(bundle, assets);
        }

        static float Layer(Animator animator, string layer)
        {
            return animator.GetLayerWeight(animator.GetLayerIndex(layer));
        }

        static bool Called(string name, params object[] args)
        {
            return OutcastPlugin.Calls.Any(c => c.Name == name && c.Args.SequenceEqual(args));
        }

        [Fact]
        public void SayTalksWithTheVoiceLipSyncAndBlinksUntilPauseAndStopSay()
        {
            InstallVoices("English", "en", "farmer_hello");
            InstallBundle("dlganims0", new AnimationClip { name = "talk_hands" });
            StartNewGame();
            Actor npc = CreateNpc();

            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 7, sampleId = 0 });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 7, play = 1, volume = 1f, pitch = 1f });
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdActorDialog { interlocutorId = NpcId });
            OutcastPlugin.Push(npc.pOActor, new cmdActorUpdate { isInDialog = true, saying = true, animationSpeed = 1f });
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
            float mouth = face.GetFloat(Animator.StringToHash("Viseme" + (int)Viseme.E));
            Game.Frames(5);
            Assert.False(voice.isPlaying);
            Assert.Equal(mouth, face.GetFloat(Animator.StringToHash("Viseme" + (int)Viseme.E)));
            OutcastPlugin.Push(npc.pOActor, new cmdActorSay { stop = true });
            OutcastPlugin.Push(Handle(WorldScene.HeroId), new cmdActorDialog { interlocutorId = NpcId, stop = true });
            Game.Frames(20);
            Assert.Equal(0f, Layer(face, "Saying"));
            Assert.True(Called("SetPresence", (int)PresenceMode.Exploring));
        }
    
        [Fact]
        public void SoundManagerRegistersSamplesPlaysThemAtTheOptionsVolumesAndReportsTheirEnd()
        {
            File.WriteAllLines(OptionsManager.FilePath, new[] { "MasterVolume=0", "MusicVolume=5" });
            InstallBundle("sfx", new AudioClip("gun_shot", 0.5f), new AudioClip("a_lava", 3f));
            Assert.True(Game.Start());
            SoundManager sound = SoundManager.Instance;
            float volume;
            Assert.True(Called("RegisterSample", "gun_shot", 0, 0.5f) && Called("RegisterSample", "a_lava", 1, 3f));
            Assert.True(sound.mixer.GetFloat("Master", out volume) && volume == -80f);
            Assert.True(sound.mixer.GetFloat("Music", out volume) && Math.Abs(volume - 20f * Mathf.Log(0.5f)) < 0.01f);

            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => OutcastBridge.Instance.IsChangingWorld, 60));
            Assert.Same(sound.loadingSnapshot, AudioMixerSnapshot.current);
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
            Assert.Same(sound.defaultSnapshot, AudioMixerSnapshot.current);

            OutcastPlugin.Push(new cmdSoundCreateDesc { soundId = 3, sampleId = 0, minDistance = 1f, maxDistance = 30f, spatialBlend = 1f });
            OutcastPlugin.Push(new cmdSoundUpdateDesc { soundId = 3, play = 1, position = new Vector3(1f, 2f, 3f), volume = 0.5f, pitch = 1f });
            OutcastPlugin.Push(new cmdSoundPlayAndDestroyDesc { sampleId = 1, volume = 0.3f, pitch = 1f, maxDistance = 20f });
            OutcastPlugin.Push(new cmdSoundAmbient { sampleId = 1, position = Vector3.one, minDistance = 5, maxDistance = 50 });
            Game.Frames(1);
            AudioSource shot = sound.SoundGetAudioSource(3);
            Assert.True(shot.isPlaying && shot.name == "gun_shot" && shot.volume == 0.5f && shot.transform.position == new Vector3(1f, 2f, 3f));
            Assert.Same(sound.sfxGroup, shot.outputAudioMixerGroup);
            AudioSource lava = sound.activeSounds.Select(a => a.audioSource).Single(a => a != shot);
            Assert.True(lava.isPlaying && lava.clip.name == "a_lava" && !lava.loop);
            Assert.Same(sound.ambientGroup, lava.outputAudioMixerGroup);
            AudioSource ambient = sound.ambientSounds.Single();
            Assert.True(ambient.isPlaying && ambient.loop && ambient.maxDistance == 50f);

            // A system pause holds every sound.
            OutcastBridge.Instance.SystemPause(true);
            Game.Frames(60);
            Assert.False(shot.isPlaying || lava.isPlaying || ambient.isPlaying);
            Assert.False(Called("SetSoundStatus", 3, 0, 0));
            OutcastBridge.Instance.SystemPause(false);
            Game.Frames(1);
            Assert.True(shot.isPlaying && lava.isPlaying && ambient.isPlaying);

            Game.Frames(30);
            Assert.True(Called("SetSoundStatus", 3, 0, 0));
            OutcastPlugin.Push(new cmdSoundStop { soundId = 3, destroy = true });
            OutcastPlugin.Push(new cmdSoundAmbient { sampleId = -1 });
            Game.Frames(2);
            Assert.True(shot == null && ambient == null && sound.SoundGetAudioSource(3) == null);
        }
    }
}
