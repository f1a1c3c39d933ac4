// The actors', animals' and props' templates that the plugin names in cmdObjectCreate, under CharactersToRegister and
// PropsToRegister, with what their animator controllers held: layers, states and their StateMachineBehaviours, default
// states, transitions and clip events (AnimatorControllerData). Templates other than the hero's are kept inactive: a copy
// comes alive when the bridge creates it.
using System;
using RootMotion.Dynamics;
using RootMotion.FinalIK;
using UnityEngine;
using static OutcastHost.Build;
using Transition = OutcastHost.AnimatorControllerData.Transition;
using ClipEvent = OutcastHost.AnimatorControllerData.ClipEvent;

namespace OutcastHost
{
    /// <summary>
    /// Builds inactive templates for characters, animals and props under the two given parents,
    /// each with the components, child bones and IK targets that the game's scripts look up on it,
    /// and dresses the existing hero template in place. For animated templates, it declares layers
    /// and states on the Animator and attaches StateMachineBehaviours. It also records default
    /// states, transitions and clip events in an AnimatorControllerData on the same object, which
    /// plays them back in its LateUpdate. On each object, Controller must come first, because it
    /// adds the layers that later calls address by index and sizes Defaults to match.
    /// </summary>
    public static class ActorTemplates
    {
        /// <summary>
        /// Every name from here to CartPhysics is also the name of a template object created below,
        /// except TalanWork and Gun; for example, Character(Talan, parent) makes a child called
        /// "Talan".
        /// </summary>
        public const string Talan = "Talan";
        public const string Gorgor = "Gorgor";
        public const string TwonHa = "TwonHa";
        public const string Zeedog = "Zeedog";
        public const string Crow = "Crow";
        public const string Achondar = "Achondar";
        public const string Sankaar = "Sankaar";
        public const string Sannegta = "Sannegta";
        public const string Box = "Box";
        public const string Crate = "Crate";
        public const string Door = "Door";
        // The Talans' work anim (digging, praying) in the talananims bundle (Game.InstallData).
        public const string TalanWork = "talan_work";
        public const string Gun = "GunClassic"; // the first of ArmouryScene.Guns
        public const string Cart = "WaterCart";
        public const string CartPhysics = "WaterCartPhysics";
        // The hero's controller's layers, which its template declares (GameManagerScene.CreateHero): the face layers last.
        public static readonly string[] HeroLayers = { "Base Layer", "Aiming", "Actions", "Primary Anim", "Secondary Anim", "Saying", "Lipsync", "Eyebrows", "EyeBlink" };

        public static void Create(Transform characters, Transform props)
        {
            // The hero template must already be a child of characters, because Find returns null
            // otherwise and reading gameObject would then throw.
            DressHero(characters.Find(GameManagerScene.HeroTemplate).gameObject);
            CreateTalan(characters);
            CreateGorgor(characters);
            CreateTwonHa(characters);
            CreateAnimals(props);
            CreateProps(props);
        }

        // ==== Controllers ===================================================================

        static AnimatorControllerData Controller(GameObject go, params string[] layers)
        {
            Animator animator = go.GetComponent<Animator>();
            // Index 0 is skipped because the base layer is taken to be on the Animator already;
            // other layers are added only when GetLayerIndex reports them missing, so repeated
            // names add nothing.
            for (int i = 1; i < layers.Length; i++)
                if (animator.GetLayerIndex(layers[i]) < 0)
                    animator.AddLayer(layers[i]);
            AnimatorControllerData data = go.AddComponent<AnimatorControllerData>();
            data.Layers.AddRange(layers);
            // One null per layer keeps Defaults index-aligned with Layers; LateUpdate never enters
            // a default on a layer whose entry stays null.
            foreach (string layer in layers)
                data.Defaults.Add(null);
            return data;
        }

        static T State<T>(GameObject go, string state, int layer = 0) where T : StateMachineBehaviour, new()
        {
            // The behaviour is created with new and returned so the caller can set its fields, as
            // DressHero does for StateJump and StateRoll.
            T behaviour = new T();
            go.GetComponent<Animator>().AddBehaviour(state, behaviour, layer);
            return behaviour;
        }

        static void Plain(GameObject go, string state, int layer = 0)
        {
            // The clip is named after the last dotted segment: "Air.Fall" gives "Fall", and
            // "Idle", where LastIndexOf returns -1, gives the whole name.
            go.GetComponent<Animator>().AddState(state, new AnimationClip { name = state.Substring(state.LastIndexOf('.') + 1) }, layer);
        }

        static void On(AnimatorControllerData data, string from, string to, string parameter, bool trigger = true, bool value = true, int layer = 0)
        {
            // Take fires this when the bool parameter equals value, and a null from means any
            // state but to. A trigger is reset as the transition is taken. Transitions are tried
            // in the order added and the first due one wins, so the order of these calls is their
            // priority.
            data.Transitions.Add(new Transition { Layer = layer, From = from, To = to, Parameter = parameter, Trigger = trigger, Value = value });
        }

        static void AtEnd(AnimatorControllerData data, string from, string to, int layer = 0)
        {
            // With no parameter, this is due once the state's normalized time reaches 1, at the
            // end of its first play.
            data.Transitions.Add(new Transition { Layer = layer, From = from, To = to });
        }

        static void Event(AnimatorControllerData data, string state, float time, string function, int value = 0, int layer = 0, bool loop = false)
        {
            // Time is normalized; with loop set, the event fires once per cycle, for example at
            // 0.25, then 1.25 and 2.25 while the state lasts.
            data.Events.Add(new ClipEvent { Layer = layer, State = state, Time = time, Function = function, Int = value, Loop = loop });
        }

        // The AnimContexts' layers (Actor.InitAnimVariables): an Idle state and the states whose clips the plugin's anims override.
        static void AnimLayer(GameObject go, AnimatorControllerData data, string layerName, string clipName, int count)
        {
            // The layer must be one passed to Controller, because IndexOf returns -1 for any other
            // and Defaults[-1] throws.
            int layer = data.Layers.IndexOf(layerName);
            Plain(go, "Idle", layer);
            data.Defaults[layer] = "Idle";
            // With clipName "PrimaryAnim" and count 4, this makes PrimaryAnim1 to PrimaryAnim4;
            // the loop starts at 1.
            for (int i = 1; i <= count; i++)
                Plain(go, clipName + i, layer);
        }

        // ==== The hero ======================================================================

        static void DressHero(GameObject go)
        {
            CapsuleCollider capsule = go.GetComponent<CapsuleCollider>();
            // A centre at 0.9 with height 1.8 puts the capsule's bottom at the root's origin and
            // its top at 1.8.
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.35f;
            // The hero must already hold BIPED, BACK and RT_SHOULDER; Find returns null for a
            // missing child, and the next Find would throw.
            Transform biped = go.transform.Find("BIPED"), back = biped.Find("BACK"), shoulder = back.Find("RT_SHOULDER");
            FullBodyBipedIK ik = go.AddComponent<FullBodyBipedIK>();
            // The hands are new empty children of BIPED, not existing bones.
            ik.references.leftHand = Node("LeftHand", biped).transform;
            ik.references.rightHand = Node("RightHand", biped).transform;
            ik.references.spine = new[] { back };
            // BIPED is the solver's root node, and BACK is the only spine bone.
            ik.solver.SetToReferences(ik.references, biped);
            // The aim IK along the back and the right arm (the head last), and the look-at IK.
            go.AddComponent<AimIK>().solver.bones = Array.ConvertAll(new[] { biped, back, shoulder, shoulder.Find("RT_ELBOW"), back.Find("NECK/HEAD") }, b => new IKSolver.Bone(b));
            go.AddComponent<LookAtIK>();

            // The order of HeroLayers fixes the layer indices used below: Aiming is 1, Actions is
            // 2, Primary Anim is 3 and Secondary Anim is 4.
            AnimatorControllerData data = Controller(go, HeroLayers);
            State<StateGroundChecker>(go, "");
            State<StateMoveOnGround>(go, "Move");
            State<StateIdle>(go, "Move.Idle");
            State<StateStartMove>(go, "Move.StartMove");
            State<StateMoveCycle>(go, "Move.MoveCycle");
            State<StateStopMove>(go, "Move.StopMove");
            State<StateTurn180>(go, "Move.Turn180");
            State<StateStartStopCrouch>(go, "Move.Crouch");
            State<StateFly>(go, "Air");
            StateJump jump = State<StateJump>(go, "Air.Jump");
            // From idle, the jump pushes 5 straight up; from a run, it adds 4 along z.
            jump.JumpImpulseFromIdle = new Vector3(0f, 5f, 0f);
            jump.JumpImpulseFromRun = new Vector3(0f, 5f, 4f);
            jump.AdditionalControlForceAtLowVelocity = 3f;
            Plain(go, "Air.Fall");
            State<StateLand>(go, "Land");
            State<StateClimbLedge>(go, "ClimbLedge").StartPositionRelativeToLedge = new Vector3(0f, -1.5f, 0.3f);
            // Both rolls share StateRoll, and only RollingRight tells them apart; LeftRoll keeps
            // its default.
            State<StateRoll>(go, "RightRoll").RollingRight = true;
            State<StateRoll>(go, "LeftRoll");
            State<StateSwim>(go, "Swim");
            State<StateDive>(go, "Dive");
            State<StatePunch>(go, "Punch");
            State<StateRide>(go, "Ride");
            State<StateRideOut>(go, "RideOut");
            State<StateGrabbed>(go, "Grabbed");
            State<StateHold>(go, "Hold");
            Plain(go, "Die");
            // The plugin's PlayAnim action with a give anim (Actor.Actions.cs:634): the action ends with the state.
            foreach (string give in new[] { "AnimGiveIn", "AnimGiveOut" })
                State<StateEndCurrentAction>(go, give);
            foreach (string interaction in new[] { "Insert", "PushDoor", "Push", "Blow" })
                State<StateFrontInteraction>(go, interaction);
            // LateUpdate enters Move.Idle whenever the base layer has no current state.
            data.Defaults[0] = "Move.Idle";

            // MoveInputNeutral is read as a bool, not a trigger: false leaves Idle for MoveCycle,
            // and true brings it back.
            On(data, "Move.Idle", "Move.MoveCycle", "MoveInputNeutral", false, false);
            On(data, "Move.MoveCycle", "Move.Idle", "MoveInputNeutral", false);
            On(data, "Move.Idle", "Move.Crouch", "Crouch");
            On(data, "Move.Crouch", "Move.Idle", "CrouchEnd");
            // Turn180 true enters the turn from Idle or MoveCycle, and Turn180 false ends it in
            // MoveCycle.
            On(data, "Move.Idle", "Move.Turn180", "Turn180", false);
            On(data, "Move.MoveCycle", "Move.Turn180", "Turn180", false);
            On(data, "Move.Turn180", "Move.MoveCycle", "Turn180", false, false);
            On(data, null, "Air.Jump", "Jump");
            On(data, "Air.Jump", "Move.Idle", "CancelJump");
            // In Air.Jump, CancelJump is tried first, then this end transition, then ClimbLedge,
            // so a jump whose clip has ended goes to Air.Fall even while ClimbLedge is set.
            AtEnd(data, "Air.Jump", "Air.Fall");
            // Grounded false drops Idle or MoveCycle into Air.Fall; Grounded true takes Air.Fall
            // to Land.
            On(data, "Move.Idle", "Air.Fall", "Grounded", false, false);
            On(data, "Move.MoveCycle", "Air.Fall", "Grounded", false, false);
            On(data, "Air.Fall", "ClimbLedge", "ClimbLedge");
            On(data, "Air.Jump", "ClimbLedge", "ClimbLedge");
            On(data, "Air.Fall", "Land", "Grounded", false);
            AtEnd(data, "Land", "Move.Idle");
            AtEnd(data, "ClimbLedge", "Move.Idle");
            On(data, null, "RightRoll", "RightRoll");
            On(data, null, "LeftRoll", "LeftRoll");
            AtEnd(data, "RightRoll", "Move.Idle");
            AtEnd(data, "LeftRoll", "Move.Idle");
            On(data, null, "Swim", "Swim");
            // Swim is left for Idle once the Swiming bool turns false.
            On(data, "Swim", "Move.Idle", "Swiming", false, false);
            On(data, null, "Dive", "Dive");
            // Exit ends a dive early; otherwise, the end of the dive clip returns to Swim.
            On(data, "Dive", "Move.Idle", "Exit");
            AtEnd(data, "Dive", "Swim");
            On(data, null, "Punch", "Punch");
            AtEnd(data, "Punch", "Move.Idle");
            On(data, null, "Ride", "RideIn");
            // Ride is read as a bool here, and false while riding plays RideOut; the ride itself
            // is entered by the RideIn trigger.
            On(data, "Ride", "RideOut", "Ride", false, false);
            AtEnd(data, "RideOut", "Move.Idle");
            On(data, null, "Grabbed", "Grabbed");
            On(data, "Grabbed", "Move.Idle", "Released");
            On(data, null, "Hold", "Hold");
            On(data, "Hold", "Move.Idle", "Released");
            On(data, null, "Die", "Die");
            // The save and cinematic states (their behaviours: GameManagerScene.CreateHero) go back to moving on "Move".
            On(data, null, "SaveGame", "SaveGame");
            On(data, "SaveGame", "Move.Idle", "Move");
            On(data, null, "Cinematic", "EnableCinematic");
            On(data, "Cinematic", "Move.Idle", "Move");
            // Each give anim is entered by a trigger of its own name and returns to Idle at its
            // end.
            foreach (string give in new[] { "AnimGiveIn", "AnimGiveOut" })
            {
                On(data, null, give, give);
                AtEnd(data, give, "Move.Idle");
            }
            // Each interaction is entered by a trigger of its own name. Its Exit transition is
            // added before its end transition, so Exit wins when both are due.
            foreach (string interaction in new[] { "Insert", "PushDoor", "Push", "Blow" })
            {
                On(data, null, interaction, interaction);
                On(data, interaction, "Move.Idle", "Exit");
                AtEnd(data, interaction, "Move.Idle");
            }
            // These fire every cycle with 0 and 1. For example, at normalized time 2.3 the cycle
            // for the 0.25 event is floor(2.05) = 2, so it fires once as the time passes 2.25.
            Event(data, "Move.MoveCycle", 0.25f, "OnFootContact", 0, loop: true);
            Event(data, "Move.MoveCycle", 0.75f, "OnFootContact", 1, loop: true);
            Event(data, "Air.Jump", 0.1f, "OnJumpAnimEvent");
            Event(data, "ClimbLedge", 0.5f, "OnActionAnimEvent");
            Event(data, "Dive", 0.3f, "OnActionAnimEvent");
            Event(data, "Dive", 0.6f, "OnActionAnimEvent");
            Event(data, "Punch", 0.3f, "OnActionAnimEvent");
            // StartTransitionExit fires at 0.8, before the end transition to Idle becomes due.
            Event(data, "Punch", 0.8f, "StartTransitionExit");
            // OnSitedAnimEvent carries 1 when entering the ride and 0 when leaving it.
            Event(data, "Ride", 0.3f, "OnSitedAnimEvent", 1);
            Event(data, "RideOut", 0.3f, "OnSitedAnimEvent", 0);
            Event(data, "Blow", 0.5f, "OnBlowAnimEvent");

            State<StateAim>(go, "Aim", 1);
            // Aim is the only state of layer 1 and its default.
            data.Defaults[1] = "Aim";

            Plain(go, "Empty", 2);
            State<StateReloadGun>(go, "ReloadGun", 2);
            State<StatePropFromToBackPack>(go, "PropFromToBackPack", 2);
            State<StatePropFromToBackPack>(go, "LeftPropFromToBackPack", 2).LeftHand = true;
            data.Defaults[2] = "Empty";
            // Each action on the Actions layer is entered from Empty by a trigger of its own name,
            // returns to Empty at its end, and signals halfway through its clip.
            foreach (string action in new[] { "ReloadGun", "PropFromToBackPack", "LeftPropFromToBackPack" })
            {
                On(data, "Empty", action, action, layer: 2);
                AtEnd(data, action, "Empty", 2);
                Event(data, action, 0.5f, "OnActionAnimEvent", layer: 2);
            }
            // Only the right-hand backpack move gets this effect event, at 0.3, ahead of its 0.5
            // action event.
            Event(data, "PropFromToBackPack", 0.3f, "OnEffectAnimEvent", layer: 2);

            AnimLayer(go, data, "Primary Anim", "PrimaryAnim", 4);
            AnimLayer(go, data, "Secondary Anim", "SecondaryAnim", 2);
            // Lipsync, Eyebrows and EyeBlink keep null defaults, so LateUpdate enters no default
            // state on them.
            data.Defaults[data.Layers.IndexOf("Saying")] = "Idle"; // its states: GameManagerScene.CreateDialogCast
        }

        // ==== Other actors ==================================================================

        // A plugin-driven character: the components OnInitalizedByPlugin looks for, its bones and a body to render.
        static GameObject Character(string name, Transform parent)
        {
            // The template is inactive and kinematic, and it carries an Actor that AddActor leaves
            // disabled.
            GameObject go = Hidden(Node(name, parent, typeof(Animator), typeof(CapsuleCollider), typeof(Rigidbody), typeof(AudioSource)));
            go.GetComponent<Rigidbody>().isKinematic = true;
            Actor actor = AddActor(go);
            actor.TransformForGroundInterpenetrations = Node("GroundInterpenetration", go.transform).transform;
            // The foot collider is a second capsule on its own child, separate from the root
            // capsule.
            actor.FootCollider = Add<CapsuleCollider>("Foot", go.transform);
            actor.RootForBodyTransitionEffect = go.transform;
            actor.StandardResolutionBody = Node("Body", go.transform, typeof(SkinnedMeshRenderer));
            actor.StandardResolutionBody.transform.localPosition = Vector3.up;
            // The body's mesh object sits 1 up, and the head node sits 1.7 up.
            Node("Head", go.transform).transform.localPosition = Vector3.up * 1.7f;
            return go;
        }

        static void CreateTalan(Transform parent)
        {
            GameObject go = Character(Talan, parent);
            // The capsule is centred 1 up, leaving its height and radius at their defaults.
            go.GetComponent<CapsuleCollider>().center = Vector3.up;
            FullBodyBipedIK ik = go.AddComponent<FullBodyBipedIK>();
            ik.references.leftHand = Node("LeftHand", go.transform).transform;
            ik.references.rightHand = Node("RightHand", go.transform).transform;
            // The root itself is the only spine bone and also the solver's root node.
            ik.references.spine = new[] { go.transform };
            ik.solver.SetToReferences(ik.references, go.transform);
            Ragdoll ragdoll = go.AddComponent<Ragdoll>();
            // The PuppetMaster sits on its own child, Puppet, rather than on the root.
            ragdoll.puppet = Add<PuppetMaster>("Puppet", go.transform);

            // The layer indices are: Base Layer 0, Primary Anim 1, Secondary Anim 2 and Saying 3.
            AnimatorControllerData data = Controller(go, "Base Layer", "Primary Anim", "Secondary Anim", "Saying");
            State<StateTalanMoveOnGround>(go, "Move");
            data.Defaults[0] = "Move";
            AnimLayer(go, data, "Primary Anim", "PrimaryAnim", 4);
            // This adds a StateTalanPrimaryAnim to each of the four PrimaryAnim states that
            // AnimLayer has just made on layer 1.
            for (int i = 1; i <= 4; i++)
                State<StateTalanPrimaryAnim>(go, "PrimaryAnim" + i, 1);
            // The work clip's effect event: digging dust for the Slave and Pickaxe Talans, the Priest's event for the plugin.
            data.Events.Add(new ClipEvent { Layer = 1, Clip = TalanWork, Time = 0.5f, Function = "OnEffectTalanAnimEvent", Loop = true });
            AnimLayer(go, data, "Secondary Anim", "SecondaryAnim", 2);
            State<StateImpact1>(go, "Impact1", 2);
            // Impact1 on Secondary Anim returns to that layer's Idle when its clip ends.
            AtEnd(data, "Impact1", "Idle", 2);
            // Saying gets Idle as its default, plus Say1 and Say2.
            AnimLayer(go, data, "Saying", "Say", 2);
        }

        static void CreateGorgor(Transform parent)
        {
            GameObject go = Character(Gorgor, parent);
            // Gorgor has two layers: a moving base layer and PrimaryAnim1 and PrimaryAnim2.
            AnimatorControllerData data = Controller(go, "Base Layer", "Primary Anim");
            State<StateAnimalMove>(go, "Move");
            data.Defaults[0] = "Move";
            AnimLayer(go, data, "Primary Anim", "PrimaryAnim", 2);
        }

        // The Twon-Ha mount: its skeleton as the ride and cart scripts find it, stirrups, pommel and leg IK.
        static void CreateTwonHa(Transform parent)
        {
            GameObject go = Character(TwonHa, parent);
            Actor actor = go.GetComponent<Actor>();
            // The loop nests each name under the previous one, so cocsis ends as
            // TamedTwonHa_Skin/X_Bipod/Global/Local/Cocsis, raised 1.5 from Local.
            Transform cocsis = Node("TamedTwonHa_Skin", go.transform).transform;
            foreach (string bone in new[] { "X_Bipod", "Global", "Local", "Cocsis" })
                cocsis = Node(bone, cocsis).transform;
            cocsis.localPosition = new Vector3(0f, 1.5f, 0f);
            actor.LeftStirrupTransform = Node("LeftStirrup", cocsis).transform;
            actor.RightStirrupTransform = Node("RightStirrup", cocsis).transform;
            actor.PommelTransform = Node("Pommel", cocsis).transform;
            // GrounderIK goes on the root, while each leg's LimbIK sits on its own child.
            actor.LinkedGrounderIK = go.AddComponent<GrounderIK>();
            actor.LeftLimbIK = Add<LimbIK>("LeftLeg", go.transform);
            actor.RightLimbIK = Add<LimbIK>("RightLeg", go.transform);

            AnimatorControllerData data = Controller(go, "Base Layer", "Primary Anim");
            State<StateGroundChecker>(go, "");
            State<StateTwonHaMove>(go, "Move");
            State<StateTwonHaControledMove>(go, "ControledMove");
            data.Defaults[0] = "Move";
            // Rided true switches to the controlled move, and Rided false switches back; neither
            // is a trigger.
            On(data, "Move", "ControledMove", "Rided", false);
            On(data, "ControledMove", "Move", "Rided", false, false);
            AnimLayer(go, data, "Primary Anim", "PrimaryAnim", 2);
        }

        // ==== Animals =======================================================================

        static GameObject Animal(string name, Transform parent, params Type[] components)
        {
            // Animals get no Actor, collider or Rigidbody unless components lists one; listed
            // types are added after Animator and AudioSource.
            GameObject go = Hidden(Node(name, parent, typeof(Animator), typeof(AudioSource)));
            foreach (Type type in components)
                go.AddComponent(type);
            return go;
        }

        static void CreateAnimals(Transform parent)
        {
            GameObject zeedog = Animal(Zeedog, parent, typeof(CapsuleCollider), typeof(Rigidbody), typeof(Zeedog));
            zeedog.layer = LayerMask.NameToLayer("Monsters");
            zeedog.GetComponent<Zeedog>().Head = Node("Head", zeedog.transform).transform;
            zeedog.GetComponent<Zeedog>().audioSource = zeedog.GetComponent<AudioSource>();
            AnimatorControllerData data = Controller(zeedog, "Base Layer");
            foreach (string state in new[] { "Sleep", "Awake", "Attack", "Spit", "Impact" })
                Plain(zeedog, state);
            // Sleep is both the default and the target of the Sleep trigger; it has no end
            // transition, so the dog stays in it until another trigger.
            data.Defaults[0] = "Sleep";
            On(data, null, "Awake", "WakeUp");
            On(data, null, "Sleep", "Sleep");
            On(data, null, "Attack", "Attack");
            On(data, null, "Spit", "Spit");
            On(data, null, "Impact", "Impact");
            // Attack, Spit and Impact return to Awake when their clips end.
            AtEnd(data, "Attack", "Awake");
            AtEnd(data, "Spit", "Awake");
            AtEnd(data, "Impact", "Awake");
            Event(data, "Spit", 0.5f, "OnAnimSpitEvent");

            GameObject crow = Animal(Crow, parent, typeof(Crow));
            crow.GetComponent<Crow>().LinkedAnimator = crow.GetComponent<Animator>();

            GameObject achondar = Animal(Achondar, parent, typeof(Achondar));
            Achondar dragon = achondar.GetComponent<Achondar>();
            // Jaw and Fire hang under Root; the AimIK on the animal's root uses Jaw as its aimed
            // transform and a separate AimTarget child as its target.
            dragon.RootForToations = Node("Root", achondar.transform).transform;
            dragon.Jaw = Node("Jaw", dragon.RootForToations).transform;
            dragon.Fire = Add<ParticleSystem>("Fire", dragon.RootForToations);
            dragon.Aim = achondar.AddComponent<AimIK>();
            dragon.Aim.solver.transform = dragon.Jaw;
            dragon.Aim.solver.target = Node("AimTarget", achondar.transform).transform;

            Animal(Sankaar, parent, typeof(Sankaar));

            GameObject sannegta = Animal(Sannegta, parent, typeof(Sannegta));
            Sannegta shark = sannegta.GetComponent<Sannegta>();
            // Hips carries Head and a three-link tail, with each link a child of the one before.
            shark.Hips = Node("Hips", sannegta.transform).transform;
            shark.Head = Node("Head", shark.Hips).transform;
            shark.Tail1 = Node("Tail1", shark.Hips).transform;
            shark.Tail2 = Node("Tail2", shark.Tail1).transform;
            shark.Tail3 = Node("Tail3", shark.Tail2).transform;
            shark.DelayFactor = 0.1f;
        }

        // ==== Props =========================================================================

        static void CreateProps(Transform parent)
        {
            Hidden(Node(Box, parent, typeof(MeshRenderer), typeof(BoxCollider), typeof(Prop)));
            // A prop carried in both hands, with the hand handles PropHandles.Initialize finds.
            GameObject crate = Hidden(Node(Crate, parent, typeof(MeshRenderer), typeof(BoxCollider), typeof(Prop)));
            // Each of the two carriers gets its own InHand with LeftHand and RightHand, all built
            // before Initialize runs on the crate.
            foreach (string actor in new[] { "Talan", "Cutter" })
            {
                Transform inHand = Node("InHand", Node(actor, crate.transform).transform).transform;
                Node("LeftHand", inHand);
                Node("RightHand", inHand);
            }
            // TwoHands is set after Initialize, and the same handles object is then linked from
            // the crate's Prop.
            PropHandles handles = crate.AddComponent<PropHandles>();
            handles.Initialize();
            handles.TwoHands = true;
            crate.GetComponent<Prop>().Handles = handles;

            // A door the hero pushes open, with the hand target of its generic interaction.
            GameObject door = Hidden(Node(Door, parent, typeof(MeshRenderer), typeof(BoxCollider), typeof(Prop)));
            // The InteractionObject goes on a HandTarget child, not on the door itself.
            Add<InteractionObject>("HandTarget", door.transform);

            // The cart's mesh and its physics are separate templates, and only the physics one has
            // a Rigidbody.
            Hidden(Node(Cart, parent, typeof(Prop), typeof(CartMesh)));
            Hidden(Node(CartPhysics, parent, typeof(Rigidbody), typeof(AudioSource), typeof(CartPhysics)));
        }
    }
}
