// The "GameManager" scene: OutcastBridge and the game's managers under its root, which the bridge keeps across world loads.
using System;
using ADAOPS;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityStandardAssets.ImageEffects;
using static OutcastHost.Build;

namespace OutcastHost
{
    /// <summary>
    /// A static builder for the "GameManager" scene: Game.RegisterScenes maps Name to Create, so
    /// Create runs whenever the scripts load that scene by name.
    /// </summary>
    public static class GameManagerScene
    {
        /// <summary>
        /// The scene name Game.RegisterScenes registers; the root object in Create is named with a
        /// separate literal of the same text, so renaming one does not rename the other.
        /// </summary>
        public const string Name = "GameManager";

        // The template the plugin names when it creates the player.
        public const string HeroTemplate = "Cutter";
        // A talking NPC's template.
        public const string NpcTemplate = "Farmer";
        /// <summary>
        /// CreateProps creates the saver template under this name among the props the bridge
        /// registers.
        /// </summary>
        public const string SaveGameTemplate = "SaveGame";
        // The game's one mixer asset's Music group: SoundManager's, and the GUI scene's music plays through it.
        public static readonly AudioMixerGroup MusicGroup = new AudioMixerGroup { name = "Music" };

        /// <summary>
        /// Builds the scene in a single pass, and the order of the steps matters. CreateHero must
        /// run before CreateDialogCast, which finds the hero by HeroTemplate and clones it.
        /// ActorTemplates.Create runs only after the hero, the NPC copy and the saver are in place
        /// under the two template roots.
        /// </summary>
        public static void Create()
        {
            GameObject root = new GameObject("GameManager");
            // Every manager node hangs under this root transform, so each of them lives as long as
            // the root does.
            Transform r = root.transform;
            // Added first: SoundManager and DialogAnimManager use OutcastBridge.Instance in their Awake.
            OutcastBridge bridge = root.AddComponent<OutcastBridge>();
            bridge.ActorsInstancesRoot = Node("Actors Instances", r);
            bridge.ObjectInstancesRoot = Node("Objects Instances", r);
            bridge.NonResidentInstancesRoot = Node("NonResident Instances", r);
            // A single holder for the navigator, effect, interaction and armoury prefabs; it goes
            // through Hidden, as the props' templates do.
            Transform prefabs = Hidden(Node("Prefabs", r)).transform;
            // The agent, the obstacle and Navigator share one object, so each copy of the prefab
            // carries all three.
            bridge.NavigatorPrefab = Node("Navigator", prefabs, typeof(NavMeshAgent), typeof(NavMeshObstacle), typeof(Navigator));
            bridge.CharactersToRegister = Node("CharactersToRegister", r);
            // Must come first, because CreateDialogCast looks this template up by name.
            CreateHero(bridge.CharactersToRegister.transform);
            CreateDialogCast(bridge.CharactersToRegister.transform);
            bridge.PropsToRegister = Node("PropsToRegister", r);
            CreateProps(bridge.PropsToRegister.transform);
            // Both template roots are passed in, already holding the hero, the NPC copy and the
            // saver.
            ActorTemplates.Create(bridge.CharactersToRegister.transform, bridge.PropsToRegister.transform);

            SoundManager sound = Add<SoundManager>("SoundManager", r);
            // Each group and snapshot is a separate named object; only the music group is shared,
            // through the static MusicGroup that the GUI scene's music source also uses.
            sound.mixer = new AudioMixer { name = "Mixer" };
            sound.sfxGroup = new AudioMixerGroup { name = "Sfx" };
            sound.musicGroup = MusicGroup;
            sound.ambientGroup = new AudioMixerGroup { name = "Ambient" };
            sound.voicesGroup = new AudioMixerGroup { name = "Voices" };
            sound.defaultSnapshot = new AudioMixerSnapshot { name = "Default" };
            sound.dialogSnapshot = new AudioMixerSnapshot { name = "Dialog" };
            sound.cutsceneSnapshot = new AudioMixerSnapshot { name = "Cutscene" };
            sound.loadingSnapshot = new AudioMixerSnapshot { name = "Loading" };
            // A chained assignment, so all ten footstep fields point at one and the same array
            // holding a single 0.3 s clip; replacing an element through any one field replaces it
            // for all ten.
            sound.GrassFootStepSounds = sound.GravelFootStepSounds = sound.StoneStairsFootStepSounds = sound.WoordStairsFootStepSounds =
                sound.SandFootStepSounds = sound.SnowFootStepSounds = sound.StoneFootStepSounds = sound.WaterFootStepSounds =
                sound.WoodFootStepSounds = sound.TwonHaFootStepSounds = new[] { new AudioClip("FootStep", 0.3f) };
            // The same sharing applies here: the three punch fields and HammerHit all hold one
            // single-clip array.
            sound.LightPunchImpact = sound.MediumPunchImpact = sound.LoudPunchImpact = sound.HammerHit = new[] { new AudioClip("PunchImpact", 0.3f) };
            sound.TentacleHit = new AudioClip("TentacleHit", 0.3f);
            sound.Disolve = new AudioClip("Disolve", 0.3f);

            // Receives the shared prefab holder, so the effect prefabs sit beside the navigator.
            CreateEffects(r, prefabs);

            WeaponManager weapons = Add<WeaponManager>("WeaponManager", r);
            // The laser and its dot are children of WeaponManager's node; the dot starts hidden.
            weapons.AimingLazer = Add<LineRenderer>("AimingLazer", weapons.transform);
            weapons.AimingLazerDotGameObject = Hidden(Node("AimingLazerDot", weapons.transform));

            // Returns the Cameraman, which is not needed here.
            CreateCameraman(r);
            CreateDirectorCamera(r);

            Node("DialogAnimManager", r, typeof(DialogAnimManager));
            Node("PropsManager", r, typeof(PropsManager));
            Node("WarmUp", r, typeof(WarmUp));
            Node("ConsoleManager", r, typeof(ConsoleManager));
            Node("PlayerControler", r, typeof(PlayerControler));
            Node("DisplayStats", r, typeof(DisplayStats));
            // PluginPart goes on the root itself rather than on a child node.
            root.AddComponent<PluginPart>();
            InteractionManager interactions = Add<InteractionManager>("InteractionManager", r);
            interactions.PickupInteractionPrefab = Add<InteractionObject>("PickupInteraction", prefabs);
            // Only the pickup prefab gets an event, a single one at time 0.5 with pickUp set; the
            // other three prefabs keep whatever events they start with.
            interactions.PickupInteractionPrefab.events = new[] { new InteractionObject.InteractionEvent { time = 0.5f, pickUp = true } };
            interactions.DropInteractionPrefab = Add<InteractionObject>("DropInteraction", prefabs);
            interactions.Pickup2HandsInteractionPrefab = Add<InteractionObject>("Pickup2HandsInteraction", prefabs);
            interactions.GiveInteractionPrefab = Add<InteractionObject>("GiveInteraction", prefabs);
            // Runs last, with the root and the shared prefab holder.
            ArmouryScene.Create(r, prefabs);
        }

        // The player's template: a humanoid with the bones the scripts look up by path; its Actor stays disabled until the plugin initialises a copy.
        static void CreateHero(Transform templates)
        {
            // The bone names form the path BIPED/BACK/NECK/HEAD, which CreateDialogCast looks up
            // as a string, so renaming any of these nodes breaks that Find.
            GameObject go = Node(HeroTemplate, templates, typeof(Animator), typeof(CapsuleCollider), typeof(Rigidbody), typeof(AudioSource));
            Transform biped = Node("BIPED", go.transform).transform;
            Transform back = Node("BACK", biped).transform;
            // NECK is created inline; it can only be reached through HEAD's parent or by path.
            Transform head = Node("HEAD", Node("NECK", back).transform).transform;
            Transform rightShoulder = Node("RT_SHOULDER", back).transform;
            Node("LF_ELBOW", Node("LF_SHOULDER", back).transform);
            Node("RT_ELBOW", rightShoulder);
            Node("LF_KNEE", Node("LF_HIP", biped).transform);
            Node("RT_KNEE", Node("RT_HIP", biped).transform);

            Actor actor = AddActor(go);
            // Set on the template, so every copy made from it is driven by the plugin too.
            actor.DrivenByPlugin = true;
            // The controller's SaveGame and Cinematic states, with their behaviours (Mecanim enters them on their trigger); the NPC copy has them too.
            actor.LinkedAnimator.AddBehaviour("SaveGame", new StateSaveGame());
            actor.LinkedAnimator.AddBehaviour("Cinematic", new StateCinematic());
            // The ground node sits at the hero's root, while the eye shield and the bubbles root
            // sit on the head.
            actor.TransformForGroundInterpenetrations = Node("GroundInterpenetration", go.transform).transform;
            actor.EyeShieldTransform = Node("EyeShield", head).transform;
            actor.RightShoulderTransform = rightShoulder;
            actor.FootCollider = Add<CapsuleCollider>("Foot", go.transform);
            actor.DeadCollider = Add<CapsuleCollider>("Dead", go.transform);
            // Of the three colliders, only the dead one starts disabled; the foot and aiming
            // colliders stay on.
            actor.DeadCollider.enabled = false;
            actor.AimingCollider = Add<CapsuleCollider>("Aiming", go.transform);
            actor.RootForBodyTransitionEffect = biped;
            actor.RootForBubblesEffect = head;
            // The flies node is a hidden child of the head that carries a ParticleSystem.
            actor.Flies = Hidden(Node("Flies", head, typeof(ParticleSystem))).transform;
            actor.StandardResolutionBody = Node("Body", go.transform, typeof(SkinnedMeshRenderer));
            actor.HighResolutionBody = Hidden(Node("HighResolutionBody", go.transform, typeof(SkinnedMeshRenderer)));
            // The controller's layers (its states: ActorTemplates.DressHero, and the face's below).
            for (int i = 1; i < ActorTemplates.HeroLayers.Length; i++)
                actor.LinkedAnimator.AddLayer(ActorTemplates.HeroLayers[i]);
        }

        // Dialogs and cutscenes: the characters' Saying states and eyes, a talking NPC copied from the hero ("Farmer"), then the
        // hero's own equipment (the props first person hides).
        static void CreateDialogCast(Transform templates)
        {
            GameObject hero = templates.Find(HeroTemplate).gameObject;
            Animator animator = hero.GetComponent<Animator>();
            // The index comes from the layers the animator already has, so "Saying" must be among
            // the layers CreateHero added from HeroLayers.
            int saying = animator.GetLayerIndex("Saying");
            foreach (string state in new[] { "Idle", "Say1", "Say2" })
            {
                // Three states without a motion (null), all in the Saying layer.
                animator.AddState(state, null, saying);
            }
            // StateSay is attached to the Saying layer after its states exist.
            animator.AddBehaviour("", new StateSay(), saying);
            // This path must match the bone nodes CreateHero built.
            Transform head = hero.transform.Find("BIPED/BACK/NECK/HEAD");
            Outcast.EyeController eyes = hero.AddComponent<Outcast.EyeController>();
            eyes.head = head;
            eyes.leftEye = Node("L_Eye", head).transform;
            eyes.rightEye = Node("R_Eye", head).transform;
            // Both blinking and random looking start on.
            eyes.blinkingEnabled = eyes.randomLookingEnabled = true;

            // The clone carries everything added to the hero up to this point: the Saying states,
            // StateSay and the eyes. worldPositionStays false keeps its local transform. The clone
            // is appended as the last child of templates.
            UnityEngine.Object.Instantiate(hero).transform.SetParent(templates, false);
            // This rename works only because the clone was just appended last; a child added in
            // between would rename the wrong node.
            templates.GetChild(templates.childCount - 1).name = NpcTemplate;

            // Added after the clone, so these three props exist on the hero only, not on the
            // Farmer copy.
            foreach (string equipment in new[] { "HMD", "bag", "bag_hook" })
            {
                Node(equipment, head, typeof(MeshRenderer), typeof(Prop));
            }
        }

        // The cutscenes' director camera (Slate), whose render camera carries CinematicCamera and its sky camera; off until a cutscene plays.
        static void CreateDirectorCamera(Transform parent)
        {
            // The director carries its own Camera, the Slate director and CinematicCamera on one
            // object.
            GameObject director = Node("DirectorCamera", parent, typeof(Camera), typeof(Slate.DirectorCamera), typeof(CinematicCamera));
            Add<Camera>("SkyCamera", director.transform);
            // GetComponentsInChildren covers the director and its SkyCamera child, so both cameras
            // and every other Behaviour end up disabled.
            foreach (UnityEngine.Behaviour behaviour in director.GetComponentsInChildren<UnityEngine.Behaviour>())
            {
                behaviour.enabled = false;
            }
        }

        // The props' templates, kept inactive: the plugin names them when it creates a prop.
        static void CreateProps(Transform templates)
        {
            // The saver the plugin puts in the hero's left hand for the save action, with its light.
            SaveGameProp saver = Hidden(Node(SaveGameTemplate, templates)).AddComponent<SaveGameProp>();
            // The light is a child of the saver and starts disabled.
            saver.LightEffect = Add<Light>("Light", saver.transform);
            saver.LightEffect.enabled = false;
        }

        static void CreateEffects(Transform parent, Transform prefabs)
        {
            // DecalInGameManager and EffectManager share one node.
            EffectManager effects = Node("EffectManager", parent, typeof(DecalInGameManager), typeof(EffectManager)).GetComponent<EffectManager>();
            // Blank effect prefabs, each with the component the scripts take from its copies.
            foreach (System.Reflection.FieldInfo field in typeof(EffectManager).GetFields())
            {
                // GetFields returns the public fields. Each GameObject field gets a new node named
                // after the field and carrying a ParticleSystem, and each GameObject[] field gets
                // a one-element array of such a node. Fields of any other type are left to the
                // lines below.
                if (field.FieldType == typeof(GameObject))
                {
                    field.SetValue(effects, Node(field.Name, prefabs, typeof(ParticleSystem)));
                }
                else if (field.FieldType == typeof(GameObject[]))
                {
                    field.SetValue(effects, new[] { Node(field.Name, prefabs, typeof(ParticleSystem)) });
                }
            }
            // These lines depend on the loop above having filled these fields, so they must stay
            // after it.
            effects.ShieldPrefab.AddComponent<Shield>();
            effects.GeyserPrefabs.AddComponent<Geyser>();
            effects.DeathGhostPrefab.AddComponent<DeathGhost>();
            // The death ghost prefab also gets a Light child.
            Add<Light>("Light", effects.DeathGhostPrefab.transform);
            // Material fields fall outside the reflection loop, so they are set here one by one.
            effects.BurnsDecal = BlankMaterial("BurnsDecal");
            effects.InvisibilityMaterial = BlankMaterial("Invisibility");
            effects.HoloCharactersMaterial = BlankMaterial("HoloCharacters");
        }

        /// <summary>
        /// Public and returns the Cameraman, so it can build one under any parent.
        /// </summary>
        public static Cameraman CreateCameraman(Transform parent)
        {
            GameObject go = Node("Cameraman", parent);
            Cameraman cameraman = go.AddComponent<Cameraman>();
            // Added disabled.
            go.AddComponent<RuntimeQualitySettings>().enabled = false;
            // All post effects and the fly controller sit on the main camera.
            GameObject main = Node("MainCamera", go.transform, typeof(Camera), typeof(AudioListener), typeof(PrismEffects), typeof(SunShafts),
                typeof(ScreenOverlay), typeof(EnvironmentScanningPostEffect), typeof(FlyCameraController), typeof(SSAOPro));
            // Unity's Camera.main finds a camera by this tag.
            main.tag = "MainCamera";
            cameraman.Camera = main.GetComponent<Camera>();
            cameraman.FlashScreenOverlay = main.GetComponent<ScreenOverlay>();
            // The flash overlay starts off.
            cameraman.FlashScreenOverlay.enabled = false;
            cameraman.EnvironmentScanningEffect = main.GetComponent<EnvironmentScanningPostEffect>();
            // The sky and X-ray cameras are children of the main camera, so they follow it. The
            // map camera hangs under the Cameraman node instead, and the X-ray and map cameras
            // both start hidden.
            cameraman.SkyCamera = Add<Camera>("SkyCamera", main.transform);
            cameraman.XRayCamera = Add<Camera>("XRayCamera", main.transform);
            Hidden(cameraman.XRayCamera.gameObject);
            cameraman.MapCamera = Add<Camera>("MapCamera", go.transform);
            Hidden(cameraman.MapCamera.gameObject);

            // The size 3 must equal the length of the offsets array below; the loop fills one
            // probe per offset.
            cameraman.Probes = new CameraProbe[3];
            // Local offsets: one straight behind and above (z −5, y 2), and two at x −2 and +2, a
            // little higher and closer.
            Vector3[] probes = { new Vector3(0f, 2f, -5f), new Vector3(-2f, 2.5f, -4.5f), new Vector3(2f, 2.5f, -4.5f) };
            for (int i = 0; i < probes.Length; i++)
            {
                cameraman.Probes[i] = Add<CameraProbe>("Probe" + i, go.transform);
                cameraman.Probes[i].transform.localPosition = probes[i];
            }
            // Distance scales each value per platform; for example 1500 gives PCLow 1125, PCMedium
            // 1500, PCHigh 1875, and 1500 for PS4 and XB1.
            cameraman.FarClipping = Distance(1500f);
            cameraman.MediumClipping = Distance(400f);
            cameraman.CloseClipping = Distance(150f);
            cameraman.VeryCloseClipping = Distance(60f);
            cameraman.RelativePositionFromTargetIndoor = new Vector3(0f, 1.8f, -3f);
            cameraman.RelativePositionFromTargetWhenAiming = new Vector3(0.6f, 1.8f, -2f);
            cameraman.RelativePositionFromRidingTargetWhenAiming = new Vector3(0.6f, 3f, -3f);
            cameraman.RelativePositionFromTargetWhenHandFigthing = new Vector3(0f, 2f, -3.5f);
            cameraman.RelativePositionFromTargetSafe = new Vector3(0f, 2f, -4f);
            cameraman.RelativePositionFromRidingTargetSafe = new Vector3(0f, 3.5f, -6f);
            cameraman.OffsetFromTargetIn3DDialogMode = new Vector3(0.5f, 0.3f, 1.2f);
            cameraman.OffsetFromTargetIn3DDialogCollisionMode = new Vector3(0.3f, 0.3f, 0.8f);
            // One preset per WorldId member, None included, named World0 up to World(n−1).
            int worlds = Enum.GetValues(typeof(OutcastBridge.WorldId)).Length;
            cameraman.WorldPrismPresets = new Prism.Utils.PrismPreset[worlds];
            cameraman.WorldPrismDialogPresets = new Prism.Utils.PrismPreset[worlds];
            for (int i = 0; i < worlds; i++)
            {
                cameraman.WorldPrismPresets[i] = new Prism.Utils.PrismPreset { name = "World" + i };
                cameraman.WorldPrismDialogPresets[i] = new Prism.Utils.PrismPreset { name = "WorldDialog" + i };
            }
            cameraman.UnderwaterPrismPreset = new Prism.Utils.PrismPreset { name = "Underwater" };
            cameraman.XRayPrismPreset = new Prism.Utils.PrismPreset { name = "XRay" };
            return cameraman;
        }

        static Cameraman.DistanceSetting Distance(float meters)
        {
            // Low is 0.75 times the value and High 1.25 times; medium and the two consoles keep it
            // unchanged.
            return new Cameraman.DistanceSetting { PCLow = meters * 0.75f, PCMedium = meters, PCHigh = meters * 1.25f, PS4 = meters, XB1 = meters };
        }
    }
}
