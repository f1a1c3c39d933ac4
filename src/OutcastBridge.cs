// OutcastBridge: the game's own class joining the scripts to the native game-logic plugin (stubs/OutcastPlugin stands in for it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Bridges the scripts and OutcastPlugin. Each Update advances the plugin, then drains
/// OutcastPlugin.Commands through Deliver, which routes each command by its struct type to an
/// object found by handle or to a scene singleton. It keeps the map from plugin ids and handles to
/// scene objects, and its coroutines run the main menu, world loading, saving and pausing.
/// </summary>
public class OutcastBridge : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this component, so a
    /// second bridge being destroyed does not clear the one in use.
    /// </summary>
    public static OutcastBridge Instance;

    // ==== Enums and constants ================================================================

    // Numbered as DebugSettings.ActorTypeMask (1 << value); Human and Hag keep the old bounds for IsHuman / IsTalan.
    public enum ActorTypes
    {
        /// <summary>
        /// Several names share a value: Generic with Undefined, Human with Soldier, and Bipod, Hag,
        /// FirstAnimal and Dragon at 24. An equality test or switch cannot tell aliases apart, and
        /// ToString on such a value returns only one of the names. Spider at 28 is the highest, and
        /// 1 &lt;&lt; 28 is 268435456, still below the sign bit of a 32-bit int.
        /// </summary>
        Undefined = 0,
        Generic = 0,
        Hero = 1,
        HeroHolo = 2,
        HeroNpc = 3,
        Soldier = 4,
        Human = 4,
        Commander = 5,
        Farmer = 6,
        Trader = 7,
        WeaponTrader = 8,
        Slave = 9,
        Crusher = 10,
        Pickaxe = 11,
        Wheel = 12,
        Beggar = 13,
        Bartender = 14,
        Citizen = 15,
        Fisher = 16,
        Rower = 17,
        Priest = 18,
        Artist = 19,
        Primitive = 20,
        SacrificePrimitive = 21,
        Rebel = 22,
        RebelChief = 23,
        Bipod = 24,
        Hag = 24,
        FirstAnimal = 24,
        Dragon = 24,  // only compared with <: dialog anim contexts for talans and the hero
        Gamor = 25,
        Ventilop = 26,
        SwampMonster = 27,
        Gorgor = 27,
        Spider = 28,
    }

    // Values from the slots of Actor.ActionDescriptors (Actor.AnimTypesAndStatics.cs).
    public enum HumanActions
    {
        /// <summary>
        /// Values are sparse. A number the plugin sends that is not listed still casts to this
        /// type, but as an unnamed value that no case on these names matches.
        /// </summary>
        Undefined = 0,
        Stop = 3,
        Move = 4,
        Jump = 6,
        Dead = 12,
        Dive = 23,
        Swim = 24,
        Ride = 25,
        RideOut = 26,
        RideEject = 27,
        Riding = 28,
        PropFromToBackPack = 29,
        ReloadWeapon = 30,
        PlayAnim = 34,
        Take = 38,
        Insert = 41,
        PushDoor = 42,
        LeftPropFromToBackPack = 43,
        PushButton = 45,
        UseBinocular = 52,
        BeSniper = 53,
        Grabbed = 54,
        Eated = 56,
        Released = 57,
        Crouch = 58,
        Punch = 64,
        Blow = 77,
    }

    // Player weapons from 72 (PieMenu's bridgeWeaponId), in weapon menu order.
    public enum ObjectTypes
    {
        /// <summary>
        /// Values from Saver run up implicitly: Medecine is 2 and BipodFruit is 10. The aliases
        /// mark the range FirstPlayerWeapon 72 to LastPlayerWeapon 77 inclusive, six values, the
        /// same count as the slots of WeaponStatesForMenu.
        /// </summary>
        None = 0,
        Saver = 1,
        Medecine,
        Svision,
        Invisibility,
        Holo,
        Dynamite,
        RemoteControl,
        RemoteRemoteControl,
        Spad,
        BipodFruit,
        CrowMensaGun = 71,
        GunClassic = 72,
        FirstPlayerWeapon = 72,
        MachineGun = 72,
        TracerGun = 73,
        DartGun = 74,
        PerforatorGun = 75,
        BoomerGun = 76,
        CookerGun = 77,
        CoockerGun = 77,
        LastPlayerWeapon = 77,
        CrossbowGun = 78,
        Mace2 = 84,
    }

    // Indexes Map.MapNames.
    public enum WorldId
    {
        /// <summary>
        /// None is 0 and Ranzaar2 is 7. WorldSceneNames indexes SceneInfos with the int value,
        /// UnloadWorld treats None as no world loaded, and GameLoad accepts only saved worlds above
        /// 0.
        /// </summary>
        None,
        Shamazaar,
        Okasankaar,
        Motazaar,
        Talanzaar,
        Okaar,
        Ranzaar,
        Ranzaar2,
    }

    // Low 4 bits: flags; bits 4 and up: ground code.
    [Flags]
    public enum GroundAtributes
    {
        /// <summary>
        /// The aliases share bits, so a value with bit 1 set matches both NotSuitable and
        /// NOT_SUITABLE_TO_LAST_MAN_STANDING. GetGroundAttributes casts the plugin's int straight
        /// to this type, so bits with no name here are kept rather than dropped.
        /// </summary>
        NotSuitable = 1,
        NOT_SUITABLE_TO_LAST_MAN_STANDING = 1,
        Slope = 2,
        NOT_SUITABLE_TO_JUMP = 2,
        Stair = 4,
        Indoor = 8,
        Water = 0x100,
    }

    /// <summary>
    /// Default and None are the same value 0. This is the type of cmdActorUpdate.groundType.
    /// </summary>
    public enum GroundTypes
    {
        Default = 0,
        None = 0,
        Water = 1,
        Swamp = 2,
        Stone = 3,
    }

    /// <summary>
    /// Dialogue is an alias of FirstNonInteractive (3), and Story follows at 4. The values from
    /// FirstNonInteractive up are therefore Dialogue and Story, after ThirdPerson 0, FirstPerson 1
    /// and Scripted 2.
    /// </summary>
    public enum CameraState
    {
        ThirdPerson,
        FirstPerson,
        Scripted,
        FirstNonInteractive,
        Dialogue = FirstNonInteractive,
        Story,
    }

    public enum CameraDialogMode
    {
        NormalDialog,
        FirstDialog,
        CloseDialog,
        FollowDialog,
        ZoomDialog,
        WaterDirstDialog,
    }

    /// <summary>
    /// Values are implicit from None 0 to SwimUnderWater 8, as carried by
    /// cmdHUDStatusUpdate.contextualAction. Inserting a member renumbers every member after it.
    /// </summary>
    public enum ContextualActions
    {
        None,
        Talk,
        Take,
        Insert,
        Push,
        Blow,
        Ride,
        Save,
        SwimUnderWater,
    }

    public enum ContextualActionIconeIDs
    {
        /// <summary>
        /// None1 is set to -1, so the implicit numbering gives Jump 0, Dive 1 and Under 2.
        /// </summary>
        None1 = -1,
        Jump,
        Dive,
        Under,
    }

    /// <summary>
    /// Deliver reads None in cmdActorStartEffect as a request to stop the actor's effect. Every
    /// other value starts that effect.
    /// </summary>
    public enum ActorEffect
    {
        None,
        Burning,
        PrepareHealing,
        LaunchHealing,
        EnterPortal,
        ExitPortal,
        Disolve,
        HammerHit,
        VentilopeGrab,
    }

    [Flags]
    public enum ActorDramaFlags
    {
        /// <summary>
        /// These are independent bits that can combine. For example, Important | FireEssence is 1 +
        /// 4 = 5.
        /// </summary>
        Important = 1,
        Deadlock = 2,
        FireEssence = 4,
        WateEssence = 8,
        WindEssence = 16,
        EarthEssence = 32,
    }

    public enum ActorNameId
    {
        Undefined,
    }

    /// <summary>
    /// Out is 0. This is the mode field of cmdCutterUpdateSwim.
    /// </summary>
    public enum SwimMode
    {
        Out,
        Swim,
        DragHero,
    }

    [Flags]
    public enum SwimFlags
    {
        /// <summary>
        /// These are combinable bits. For example, IsUnderwater | EmitWaves is 5.
        /// </summary>
        IsUnderwater = 1,
        EmitBubles = 2,
        EmitWaves = 4,
    }

    // Topic i is the notes of world i; Notepad shows them in its own order.
    public enum NotepadTopics
    {
        General,
        Temples,
        Marshes,
        Mountain,
        Town,
        Forest,
        Snow,
    }

    public enum LanguageId
    {
        /// <summary>
        /// None takes slot 0, so English is 1, French 2 and German 3. LanguageNames and
        /// LanguageSuffixes are indexed by these values, and ApplyVoiceLanguage adds 1 to the
        /// option index to reach them.
        /// </summary>
        None,
        English,
        French,
        German,
    }

    public enum BulletTypes
    {
        /// <summary>
        /// Only two bullet kinds are named. Other numbers in cmdBulletSpawn.bulletType still cast
        /// to this type, unnamed.
        /// </summary>
        PerforatorGunBullet = 3,
        CrossbowGunBullet = 6,
    }

    public enum CartType
    {
        Water,
        Mining,
    }

    public enum ActionLevel
    {
        Primary,
        Secondary,
    }

    public enum ActionPriority
    {
        Low,
        High,
    }

    [Flags]
    public enum AnimFlags
    {
        /// <summary>
        /// LockHead | LockBody is 3. cmdActorPlayAnim carries its flags as a plain int.
        /// </summary>
        LockHead = 1,
        LockBody = 2,
    }

    public enum PresenceMode
    {
        Exploring,
        Dialoging,
    }

    // Plain ints: SetCameraConfig also takes literals.
    public static class CameraVector3
    {
        /// <summary>
        /// These are constants, not enum members, so they pass to SetCameraConfig(int) without a
        /// cast.
        /// </summary>
        public const int CameraType_MarioBase = 1;
        public const int CameraType_PlatformingDistantCamera = 2;
    }

    public enum EffectTypes
    {
        /// <summary>
        /// Values are implicit from 0: SimpleGunBulletImpact 0, Explosion 3, CinematicGeyser 40.
        /// Inserting or reordering a member shifts the number of every later effect that
        /// cmdEffectSpawn.effectType carries.
        /// </summary>
        SimpleGunBulletImpact,
        TracerGunBulletImpact,
        PerforatorGunBulletImpact,
        Explosion,
        BoomerExplosion,
        Crumbs,
        Lava,
        CactusWarning,
        ExplodingFruit,
        CactusExplode,
        SarbacanBulletImpact,
        DartImpact,
        ObjectExplosion,
        RockVentiraidExplode,
        BrokenMachine,
        WhellSplash,
        Gaz,
        FishBitBlood,
        DyingEssence,
        ClawGunBulletImpact,
        DrillGunBulletImpact,
        ScytheGunBulletImpact,
        GrenadeGunBulletImpact,
        LazerGunBulletImpact,
        Flash,
        Dust,
        DustLong,
        LootAppear,
        KrakitVenom,
        SharkBlood,
        ZeedogSpitImpact,
        MusroomExplosion,
        RemoteRemoteControl,
        XueBullet,
        XuePalaceSink,
        XuePalaceColapse,
        XuePalaceExplosion,
        XuePalaceFinalExplosion,
        ProbeWarning,
        ProbeLaunch,
        CinematicGeyser,
    }

    public enum EffectSupportEnvironmentTypes
    {
        OnLandscape,
        OnActor,
        OnProp,
    }

    public enum EffectSizeType
    {
        Normal,
        Big,
    }

    [Flags]
    public enum DebugVerbosityFlags
    {
        /// <summary>
        /// No flags are defined besides None.
        /// </summary>
        None = 0,
    }

    // ==== Commands from the plugin and data for it ===========================================
    // Target handle of a queued command: the object it is about (pOActor, pPMesh, bullet or cart); ids and names ride in the cmd.

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorUpdate
    {
        [Flags]
        public enum ActorUpdateFlags
        {
            aiming = 1,
            eyeShieldClosed = 2,
        }

        /// <summary>
        /// The aiming flag lives here as bit 1 and also as the separate aiming bool. Deliver copies
        /// the whole struct into actor.PluginState before it calls UpdateFromPlugin.
        /// </summary>
        public ActorUpdateFlags flags;
        public bool aiming;
        public Vector3 aimingPoint;
        public Vector3 aimingRotation;
        public float animationSpeed;
        public bool coockerFiring;
        public bool definetlyDisabled;
        public bool disableMoves;
        public bool discoveredByHero;
        public bool flies;
        public float groundInterpenetration;
        public GroundTypes groundType;
        public bool inOrangeAlert;
        public bool isFighting;
        public bool isInDialog;
        public bool isInvisible;
        public bool isOutOfWorldLimits;
        public bool isPointingOut;
        public bool isSnapingDisabled;
        public bool isUnderAttack;
        public bool lazerActive;
        public int lookatEntity;
        public int lookatMode;
        public Vector3 lookatPoint;
        public float lookatYAngle;
        public float normalizedSpeed;
        public float relationship;
        public bool ridingVentilop;
        public bool saying;
        public bool swiming;
        public bool talkPluginRunnung;
        public bool userControlEnabled;
        public bool weaponOverHeating;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorStartAction
    {
        /// <summary>
        /// Before StartAction runs, Deliver resolves targetId as a prop (FrontInteractor) and, for
        /// Ride, as an actor (RidedTwonHa). It also stores anim in PlayedAnim.
        /// </summary>
        public HumanActions action;
        public ActionPriority level;
        public int targetId;              // the prop interacted with, or the Twon-Ha ridden
        public Actor.HumanAnimID anim;    // for PlayAnim
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorPlayAnim
    {
        /// <summary>
        /// These are plain ints, not the ActionLevel or AnimFlags enums. Deliver passes the struct
        /// unchanged to Actor.PlayAnim.
        /// </summary>
        public int actionLevel;
        public int animFlags;
        public int animID;
        public int unityAnimID;
        public float speed;
        public int transitionSpeedHint;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorStopAnim
    {
        /// <summary>
        /// Deliver passes this to Actor.StopAnim as it is.
        /// </summary>
        public int actionLevel;
        public int unityAnimID;
        public float fadeOutDuration;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorSetAnimSpeed
    {
        public int actionlevel;
        public float speed;
    }

    // effect None stops the current effect.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorStartEffect
    {
        public ActorEffect effect;
        /// <summary>
        /// Resolved through ActorOf, so an id with no registered instance reaches StartActorEffect
        /// as a null partner.
        /// </summary>
        public int partnerId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorGoto
    {
        /// <summary>
        /// Deliver passes this to Actor.Goto together with the command's target handle.
        /// </summary>
        public Vector3 origin;
        public Vector3 destination;
        public Vector3 dangerPos;
        public float dangerDist;
        public int flags;
        public float minDist;
        public float speed;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorImpact
    {
        /// <summary>
        /// Deliver passes this to Actor.ReactionToImpact.
        /// </summary>
        public Actor.ReactionTypes reaction;
        public Vector3 veloc;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorAddOrientationRequest
    {
        public float forwardAngle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCutterUpdateSwim
    {
        /// <summary>
        /// Deliver passes this to Actor.UpdateSwiming for the target actor.
        /// </summary>
        public Vector3 position;
        public float rotationX;
        public float rotationY;
        public SwimMode mode;
        public SwimFlags flags;
        public float waterAltitude;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdHumanGetOrRemoveObjectInOrFromHand
    {
        /// <summary>
        /// Deliver resolves propId with PropOf, and remove picks between the detach case and the
        /// SetObjectInHand case.
        /// </summary>
        public ObjectTypes objectType;
        public int rightHand;
        public int propId;
        public bool remove;  // the prop leaves the hand (Actor.DetachPropFromHand) and falls where it is
    }

    // Target: the giver; the receiver takes the prop in its left hand.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorGiveObject
    {
        /// <summary>
        /// Both ids are resolved in Deliver. The gift is skipped unless the giver has a
        /// LinkedInteractionSystem and both the receiver and the prop are registered.
        /// </summary>
        public int propId;
        public int receiverId;
        public int rightHand;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdChangeWeaponRepresentation
    {
        public int propId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdAnimalUpdate
    {
        /// <summary>
        /// Each one re-activates the animal's object if it was inactive and stamps the instance's
        /// lastUpdateTime before Animal.OnUpdateFromPlugin.
        /// </summary>
        public Vector3 pos;
        public Quaternion rot;
        public int state;
        public float speed;
        public int animTrigger;
        public int attackType;
        public bool spiting;
        public Vector3 targetPos;
        public int health;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCameraStateUpdate
    {
        /// <summary>
        /// Deliver resolves focusedId to a Transform, which is null for unregistered ids, and
        /// passes both to Cameraman.SetStateFromGamePlugin.
        /// </summary>
        public CameraState cameraState;
        public bool freeMode;
        public bool indoor;
        public CameraDialogMode dialogMode;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 target;
        public Vector3 cameraPositionRelativeToTarget;
        public int focusedId;
        public float scaleFactor;
    }

    // Say for the target actor: the voice is the sound soundId (made by SoundCreate from a voice sample), the dialog anim a clip
    // of the dlganims bundles, the lip-sync data the sentence's; stop: StopSay.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorSay
    {
        /// <summary>
        /// The key selects both the sentence and its lip-sync data from DialogAnimManager. A null
        /// dialogAnim gives no clip.
        /// </summary>
        public string sentenceKey;
        public int soundId;
        public string dialogAnim;
        public bool stop;
    }

    // The target actor starts (stop: ends) a dialog with the actor interlocutorId.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorDialog
    {
        public int interlocutorId;
        public bool stop;
    }

    // The target actor, dead, comes back to life.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorReborn
    {
    }

    // The target actor wears (or leaves off) its backpack and equipment.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorEnableBackPack
    {
        /// <summary>
        /// Passed to Actor.EnableBackPack as it is.
        /// </summary>
        public bool enable;
    }

    // The target actor's skin changed: its animator and IKs take the new bones.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorUpdateSkinMeshReferences
    {
    }

    // The target actor's generic interaction (a door pushed...) stops (resume: goes on).
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorGenericInteraction
    {
        /// <summary>
        /// When false, Deliver stops the generic interaction instead.
        /// </summary>
        public bool resume;
    }

    // The target actor enters (stop: leaves) a cinematic.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorCinematic
    {
        public bool stop;
    }

    // The camera goes under (or above) the water surface.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCameraUnderwater
    {
        public bool underwater;
    }

    // The fly camera takes (or gives back) the view.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdFlyCamera
    {
        public bool enable;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdHUDStatusUpdate
    {
        [Flags]
        public enum ArmyFlags
        {
            /// <summary>
            /// These are single bits that combine. For example, LowMoney | LowFood is 5, and
            /// IridiumConvoyRunning alone is 1 &lt;&lt; 13 = 8192.
            /// </summary>
            LowMoney = 1 << 0,
            HighMoney = 1 << 1,
            LowFood = 1 << 2,
            HighFood = 1 << 3,
            LowIridium = 1 << 4,
            HighIridium = 1 << 5,
            LowFoodInMarches = 1 << 6,
            HighFoodInMarches = 1 << 7,
            LowFoodInTemples = 1 << 8,
            HighFoodInTemples = 1 << 9,
            FoodConvoyInTemplesRunning = 1 << 10,
            FoodConvoyInMarchesRunning = 1 << 11,
            MoneyConvoyRunning = 1 << 12,
            IridiumConvoyRunning = 1 << 13,
        }

        /// <summary>
        /// The whole struct goes both to HUD.UpdateStatus and to WeaponManager.UpdateFromPlugin.
        /// contextualActionTargetId is resolved to its GameObject for the HUD only.
        /// </summary>
        public float life;
        public float airLevel;
        public int o2Number;
        public int enphasisLife;
        public int enphasisAirLevel;
        public ObjectTypes weaponType;
        public int ammoNumber;
        public int weaponLevelNumber;
        public float cutterReputation;
        public float armyMoney;
        public float armyFood;
        public float armyIridium;
        public float mainProgression;
        public float subProgression;
        public ArmyFlags armyFlags;
        public ContextualActions contextualAction;
        public ContextualActionIconeIDs contextualActionIconeId;
        public bool isVisible;
        public int contextualActionTargetId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBinocularesUpdate
    {
        public bool xRay;
        public int lockedId;
        public int totalGuards;
    }

    // Builds a PieMenu (Initialise then Show); hide: only hides menu id.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdPieMenuInitialize
    {
        public enum BoxTypes
        {
            /// <summary>
            /// Buttons whose index lies beyond the boxTypes array default to Normal in ShowPieMenu.
            /// </summary>
            Normal,
            Dimmed,
            Locator,
            SubMenu,
        }

        /// <summary>
        /// The plugin's menu id. When hide is set, it is the only field ShowPieMenu reads.
        /// </summary>
        public int id;
        public PieMenu.Types type;
        public string title;
        public string[] texts;
        public BoxTypes[] boxTypes;
        public PieMenuButton.States[] buttonStates;
        public bool hide;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WeaponStateForMenu
    {
        /// <summary>
        /// Deliver copies these into WeaponStatesForMenu, at most six.
        /// </summary>
        public int ammoNumber;
        public int availableLevel;
        public int curentLevel;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdWeaponMenuShow
    {
        /// <summary>
        /// A null array leaves WeaponStatesForMenu as it was. A short one overwrites only the
        /// leading slots.
        /// </summary>
        public WeaponStateForMenu[] weaponStates;
        public PieMenuButton.States[] buttonStates;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdPauseMenuShow
    {
        /// <summary>
        /// True shows the game-over menu, false the pause menu. The game is paused in either case.
        /// </summary>
        public bool gameOver;
    }

    // The open pie menu's title.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdPieMenuUpdateTitle
    {
        public string title;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBackpackScreenAddEntry
    {
        /// <summary>
        /// Backpack.AddItem takes the struct plus the two strings separately.
        /// </summary>
        public ObjectTypes objectType;
        public int count;
        public bool selectable;
        public string representationName;
        public string helpText;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdOnboardComputerShow
    {
        /// <summary>
        /// OnboardComputer.SetupSecondaryData receives this together with the two toy names, and
        /// the computer is then shown.
        /// </summary>
        public ObjectTypes rigthHandObjectType;
        public int credits;
        public string leftHandToyRepresentationName;
        public string rightHandToyRepresentationName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBulletSpawn
    {
        /// <summary>
        /// WeaponManager keys its bullets by this id. Spawn, update and destroy must use the same
        /// value.
        /// </summary>
        public int id;
        public BulletTypes bulletType;
        public Vector3 pos;
        public Quaternion rot;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBulletUpdate
    {
        public int id;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 secondary_pos;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBulletDestroy
    {
        public int id;
        /// <summary>
        /// Passed as the second argument of WeaponManager.DestroyBullet.
        /// </summary>
        public float time;
    }

    // Target: the cart mesh prop (with CartMesh); the physics object is a template under PropsToRegister.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCartCreate
    {
        /// <summary>
        /// CreateCart builds the physics object from the template named physicsTemplateName and
        /// hands it to CartMesh.Initialyze.
        /// </summary>
        public CartType type;
        public Vector3 position;
        public Quaternion rotation;
        public string physicsTemplateName;
    }

    // bipodId 0 detaches.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCartAttach
    {
        /// <summary>
        /// Any other id is resolved with TransformOf. An unregistered id gives Attach a null
        /// Transform.
        /// </summary>
        public int bipodId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdSoundCreateDesc
    {
        /// <summary>
        /// The id that later update, stop and say commands use to reach this sound in SoundManager.
        /// </summary>
        public int soundId;
        public int sampleId;
        public float minDistance;
        public float maxDistance;
        public float spatialBlend;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdSoundUpdateDesc
    {
        public int soundId;
        public Vector3 position;
        public float volume;
        public float pitch;
        /// <summary>
        /// A non-zero play routes the command to SoundPlay. Zero routes it to SoundUpdate.
        /// </summary>
        public int loop;
        public int play;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdSoundPlayAndDestroyDesc
    {
        /// <summary>
        /// A one-shot that SoundManager plays and then disposes of. It takes no soundId, so no
        /// later command can reach it.
        /// </summary>
        public int sampleId;
        public Vector3 position;
        public float volume;
        public float spatialBlend;
        public float pitch;
        public float maxDistance;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdSoundStop
    {
        /// <summary>
        /// destroy true calls SoundDestroy, false calls SoundStop.
        /// </summary>
        public int soundId;
        public bool destroy;
    }

    // sampleId < 0 removes all ambient sounds.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdSoundAmbient
    {
        /// <summary>
        /// Non-negative ids create one more ambient sound at position. The distances are ints here.
        /// </summary>
        public int sampleId;
        public Vector3 position;
        public int minDistance;
        public int maxDistance;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdEffectSpawn
    {
        /// <summary>
        /// parentId is passed to SpawnEffect as a separate argument next to the struct.
        /// </summary>
        public EffectTypes effectType;
        public int effectSubType;
        public Vector3 position;
        public Quaternion rotation;
        public EffectSizeType sizeType;
        public EffectSupportEnvironmentTypes supportEnvironmentType;
        public int parentId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdGeysersCreate
    {
        /// <summary>
        /// EffectManager keys geysers by this id for update and destroy.
        /// </summary>
        public int id;
        public Vector3 pos;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdGeysersUpdate
    {
        public int id;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdGeysersDestroy
    {
        public int id;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdTorshCreate
    {
        /// <summary>
        /// EffectManager keys torches by this id for activate and destroy.
        /// </summary>
        public int id;
        public float size;
        public Vector3 pos;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdTorshActivate
    {
        public int id;
        public bool active;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdTorshDestroy
    {
        public int id;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdTrackerUpdate
    {
        /// <summary>
        /// The two colours arrive as separate int channels. The struct goes whole to
        /// Tracker.UpdateFromPlugin.
        /// </summary>
        public float rotation;
        public int color1R;
        public int color1G;
        public int color1B;
        public int color2R;
        public int color2G;
        public int color2B;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdRopeUpdate
    {
        /// <summary>
        /// Delivered only when the target prop is a Rope.
        /// </summary>
        public Vector3 origin;
        public Vector3 end;
    }

    // The props' plugin-facing calls; target: the prop's handle.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectShowHUD
    {
        /// <summary>
        /// Delivered only to a target registered with a Prop.
        /// </summary>
        public bool visible;
        public string text;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectActivate
    {
        /// <summary>
        /// Passed to Prop.Activate for the target prop.
        /// </summary>
        public bool active;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectPickup
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectStopMoving
    {
    }

    // Prop.Parent: the prop rides on another (parentId 0: on none), unless its instance's parenting is off.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectSetParent
    {
        /// <summary>
        /// Resolved with PropOf, so any id with no registered prop sets Parent to null.
        /// </summary>
        public int parentId;
    }

    // Actor.ChargeGun: the held gun's charge (BoomerGun), shown at localPosition on its hot spot.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdActorChargeGun
    {
        /// <summary>
        /// Delivered only while the actor holds a gun, and shown at that gun's HotSpot.
        /// </summary>
        public float charge;
        public Color color;
        public Vector3 localPosition;
    }

    // LightHouse.Working (LightHouse.Instance) and EffectManager.ElectricBarrierActive.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdLightHouseWorking
    {
        /// <summary>
        /// Passed to LightHouse.Working on LightHouse.Instance.
        /// </summary>
        public bool working;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdElectricBarriers
    {
        /// <summary>
        /// Assigned straight to EffectManager.ElectricBarrierActive.
        /// </summary>
        public bool active;
    }

    // Creates an actor (template under CharactersToRegister) or a prop or animal (under PropsToRegister); target: its handle (0: the id).
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectCreate
    {
        /// <summary>
        /// Keys mInstancesById. A repeated id replaces the earlier entry in that map.
        /// </summary>
        public int id;
        /// <summary>
        /// Looked up first under CharactersToRegister and then under PropsToRegister. An empty or
        /// unknown name logs an error and creates nothing.
        /// </summary>
        public string templateName;
        /// <summary>
        /// Falls back to templateName when null or empty. For actors, it also names the per-actor
        /// container.
        /// </summary>
        public string name;
        public ActorTypes type;
        public ActorNameId nameId;
        public ActorDramaFlags dramaFlags;
        public int palette;
        public Vector3 position;
        public Quaternion rotation;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectDestroy
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdObjectUpdatePosition
    {
        /// <summary>
        /// Actors take this through UpdatePositionFromPlugin. Props take the position relative to
        /// their parent and the rotation as world rotation. Other objects take both as world
        /// values.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation;
    }

    // word set: a lexicon entry, else a notepad entry.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdNotepadEntry
    {
        /// <summary>
        /// Used only when word is null.
        /// </summary>
        public NotepadTopics topic;
        public bool dimmed;
        public string word;
        public string text;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdMapShow
    {
        /// <summary>
        /// Ignored when fullscreen is set.
        /// </summary>
        public bool visible;
        public bool scanning;
        public bool fullscreen;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdBoardMessage
    {
        /// <summary>
        /// Forwarded with duration and flags to Board.AddMessage.
        /// </summary>
        public string message;
        public float duration;
        public Board.Flags flags;
    }

    // The in-game document viewer (ImageViewer.Show); an empty name closes it.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdImageViewerShow
    {
        /// <summary>
        /// Forwarded to ImageViewer.Show.
        /// </summary>
        public string name;
    }

    // The pickup icons: an icon (PickupHUD.AddItem), or O2 used (OnO2Used), or clear (RemoveAllItems).
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdPickupHUD
    {
        /// <summary>
        /// Used only when neither clear nor o2Used is set. clear is checked first.
        /// </summary>
        public string representationName;
        public bool o2Used;
        public bool clear;
    }

    // Target: the aiming actor; the object the plugin found on its aiming line (StateAim.TargettedObjectIdFromPlugin), -1 for none.
    [StructLayout(LayoutKind.Sequential)]
    public struct cmdAimingTarget
    {
        /// <summary>
        /// Stored on the actor's current StateAim, and dropped when the actor is not aiming.
        /// </summary>
        public int targetId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdCutScene
    {
        public enum Events
        {
            Loaded,
            Started,
            Stopped,
        }

        /// <summary>
        /// Looked up in LegacyCutScene.CutScenes. A null or unknown name is ignored.
        /// </summary>
        public string name;
        public Events evt;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct cmdWorldChange
    {
        /// <summary>
        /// Starts ChangeWorldAndAutoSave as its own coroutine, so Deliver returns before the world
        /// has changed.
        /// </summary>
        public WorldId worldId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MecanimFeedback
    {
        public enum GroundType
        {
            NotGrounded,
            OnGround,
            OnProp,
        }

        /// <summary>
        /// The handle of the actor this feedback is about, the same value stored as
        /// ObjectInstance.handle and Actor.pOActor.
        /// </summary>
        public IntPtr pOActor;
        public Vector3 ActorPosition;
        public Vector3 ActorEulerRotation;
        public float NormalizedForwardSpeed;
        public float NormalizedSpeed;
        /// <summary>
        /// These and the later int fields are plain ints rather than bools.
        /// </summary>
        public int force;
        public int inCinematic;
        public Vector3 HeadPosition;
        public Vector3 HeadDir;
        public Vector3 RightHandObjectPosition;
        public Quaternion RightHandObjectRotation;
        public Vector3 LeftHandObjectPosition;
        public Quaternion LeftHandObjectRotation;
        public Vector3 rootDeltaPos;
        public GroundType onGround;
        public float groundY;
        public float closestActorSqrDistance;
        public int preventDiving;
        public int swimingObstacle;
        public int preventDialog;
        public int preventSaving;
        public int preventOnboardComputer;
        public int collidingWithGorgor;
        public int onLava;
        public int preventContextualActions;
        public int preventDroppingTeleport;
        public int seeCutter;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AimingInfo
    {
        /// <summary>
        /// Forwarded to OutcastPlugin.SetAiming.
        /// </summary>
        public Vector3 position;
        public Vector3 direction;
        public IntPtr aquiredTargetOActor;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FlyCameraInfo
    {
        /// <summary>
        /// An int rather than a bool. The struct goes through UpdateFlyCamera.
        /// </summary>
        public int enable;
        public Vector3 position;
        public Quaternion rotation;
    }

    // A scene object the plugin manages.
    public class ObjectInstance
    {
        /// <summary>
        /// id keys mInstancesById and handle keys mInstancesByHandle. When the create command
        /// carried a zero handle, handle is the id cast to IntPtr.
        /// </summary>
        public int id;
        public IntPtr handle;
        public Actor actor;
        public Prop prop;
        public Animal animal;
        public Transform transform;
        public Renderer renderer;
        /// <summary>
        /// For actors this is the container made for that actor alone. For others it is
        /// ObjectInstancesRoot's transform, shared by all of them, so DestroyInstance destroys it
        /// only for actors.
        /// </summary>
        public Transform rootContainer;
        public bool activityCullingEnabled = true;
        /// <summary>
        /// When false, UpdatePosition still stamps lastUpdateTime but leaves the object where it
        /// is.
        /// </summary>
        public bool updateTransformEnabled = true;
        /// <summary>
        /// When false, cmdObjectSetParent is ignored for this instance.
        /// </summary>
        public bool showHideAndParentingEnabled = true;
        /// <summary>
        /// Stamped with Time.time at creation and on every actor, animal or position update.
        /// </summary>
        public float lastUpdateTime;
        /// <summary>
        /// The delay DestroyInstance passes to Destroy when cmdObjectDestroy arrives. UnloadWorld
        /// uses 0 instead.
        /// </summary>
        public float destructionDelay;
    }

    /// <summary>
    /// Serializable, so Unity saves and shows it inline as the ActorTextureVariations field.
    /// </summary>
    [Serializable]
    public class TextureVariations
    {
        public List<Material> PerTalanNameMaterials = new List<Material>();
        public List<Material> FarmersRandomVariations = new List<Material>();
        public List<Material> FatTraderRandomVariations = new List<Material>();
        public List<Material> TraderRandomVariations = new List<Material>();
        public List<Material> SlavesRandomVariations = new List<Material>();
        public List<Material> FishersRandomVariations = new List<Material>();
        public List<Material> RebelsRandomVariations = new List<Material>();
        public List<Material> EliteSoldierRandomVariations = new List<Material>();
        public List<Material> SiteSoldierRandomVariations = new List<Material>();
        public List<Material> SupervisorSoldierRandomVariations = new List<Material>();
        public List<Material> PatrolSoldierRandomVariations = new List<Material>();
        public List<Material> ConvoyDefenceSoldierRandomVariations = new List<Material>();
        public Material RecreatorsVariation;
        public Material ConvoyDriverSoldierVariation;
        public Material BeggarsVariation;
        public Material WeaponTraderVariation;
        public Material BarTenderVariation;
        public Material ArtistVariation;
    }

    // ==== Static state and events ============================================================

    public static bool paused;
    /// <summary>
    /// Counts only unpaused Update frames, and Awake resets it to 0.
    /// </summary>
    public static int frameCounter;
    /// <summary>
    /// Counts only unpaused FixedUpdate steps.
    /// </summary>
    public static int fixedFrameCounter;
    /// <summary>
    /// Zero while paused, otherwise Time.deltaTime. This value, not Time.deltaTime, is what Update
    /// hands to the plugin.
    /// </summary>
    public static float deltaTime;
    /// <summary>
    /// Indexed by LanguageId, so slot 0 (None) repeats English and "en".
    /// </summary>
    public static readonly string[] LanguageNames = { "English", "English", "French", "German" };
    public static readonly string[] LanguageSuffixes = { "en", "en", "fr", "de" };

    /// <summary>
    /// Both events are static, and Awake sets them to null. Handlers added before this component's
    /// Awake are dropped.
    /// </summary>
    public static event Action<bool> OnPauseEvent;
    public static event Action<bool> OnSystemPauseEvent;

    // ==== Instance state =====================================================================

    public GameObject CharactersToRegister;
    /// <summary>
    /// Found by name in FindTemplateRoots when not assigned.
    /// </summary>
    public GameObject PropsToRegister;
    /// <summary>
    /// Created under this object in Awake when unassigned, so they survive scene loads with the
    /// bridge's root.
    /// </summary>
    public GameObject ActorsInstancesRoot;
    public GameObject ObjectInstancesRoot;
    public GameObject NonResidentInstancesRoot;
    public GameObject NavigatorPrefab;
    public TextureVariations ActorTextureVariations = new TextureVariations();

    /// <summary>
    /// worldId returns to None in UnloadWorld, while LastLoadedWorldId keeps the last loaded world.
    /// </summary>
    [NonSerialized] public WorldId worldId;
    [NonSerialized] public WorldId LastLoadedWorldId;
    [NonSerialized] public bool IsChangingWorld;
    [NonSerialized] public bool CommingFromUnderwaterPortal;
    [NonSerialized] public bool WorldFileOperationInProgress;
    [NonSerialized] public bool IsLoadingGame;
    [NonSerialized] public bool IsTeleporting;
    [NonSerialized] public bool GoingToMainMenu;
    [NonSerialized] public bool cheatMode;
    /// <summary>
    /// Set by SendLaunchCommands(false), so ChangeWorld sends the late launch commands only after
    /// the first world load.
    /// </summary>
    bool mLateLaunchCommandsSent;
    DisplayStats mDisplayStats;
    [NonSerialized] public float pausedTime;
    [NonSerialized] public int FrameNumberSinceLastPause;
    [NonSerialized] public LegacyCutScene CurrentCutScene;
    /// <summary>
    /// Six slots, one per value from FirstPlayerWeapon 72 to LastPlayerWeapon 77. cmdWeaponMenuShow
    /// copies at most this many.
    /// </summary>
    [NonSerialized] public WeaponStateForMenu[] WeaponStatesForMenu = new WeaponStateForMenu[6];

    /// <summary>
    /// Raised by ChangeWorld and UnloadWorld in a fixed order: BeforeUnloadingWorld,
    /// BeforeUnloadingScene, BeforeLoadingScene, AfterLoadingScene, AfterLoadingWorld.
    /// </summary>
    public event Action<WorldId> BeforeLoadingSceneEvent;
    public event Action<WorldId> BeforeUnloadingSceneEvent;
    public event Action<WorldId> AfterLoadingSceneEvent;
    public event Action<WorldId> AfterLoadingWorldEvent;
    public event Action<WorldId> BeforeUnloadingWorldEvent;
    /// <summary>
    /// One-shot. Update takes the delegate and clears the field before invoking it, so a handler
    /// added during the call runs on the next frame.
    /// </summary>
    public event Action PluginCallbacks;

    /// <summary>
    /// Both maps hold the same ObjectInstance objects. CreateObject adds to both and
    /// DestroyInstance removes from both.
    /// </summary>
    readonly Dictionary<int, ObjectInstance> mInstancesById = new Dictionary<int, ObjectInstance>();
    readonly Dictionary<IntPtr, ObjectInstance> mInstancesByHandle = new Dictionary<IntPtr, ObjectInstance>();
    /// <summary>
    /// Combined by UpdatePaused into the static paused flag. Either one being true keeps the game
    /// paused.
    /// </summary>
    bool mGamePaused;
    bool mSystemPaused;

    // ==== Plugin entry points ================================================================

    public static void CallCommand(string command) => OutcastPlugin.CallCommand(command);
    /// <summary>
    /// These forward straight to OutcastPlugin. Parameters declared ref are passed on without ref,
    /// so no wrapper ever writes back into the caller's variable.
    /// </summary>
    public static void SetPieMenuAnswer(int menuType, IntPtr owner, int boxIndex) => OutcastPlugin.SetPieMenuAnswer(menuType, owner, boxIndex);
    public static void EndCurrentAction(IntPtr actor, bool secondary = false) => OutcastPlugin.EndCurrentAction(actor, secondary);
    public static void SetCurrentActionStep(IntPtr actor, bool secondary, int step) => OutcastPlugin.SetCurrentActionStep(actor, secondary, step);
    public static void SetMecanimFlags(IntPtr actor, int flags) => OutcastPlugin.SetMecanimFlags(actor, flags);
    public static void SetMecanimFeedback(ref MecanimFeedback feedback) => OutcastPlugin.SetMecanimFeedback(feedback);
    public static void EnableBehavior(IntPtr actor, int behaviour) => OutcastPlugin.EnableBehavior(actor, behaviour);
    public static void UpdateGoto(IntPtr actor, ref Vector3 position, float yaw, float speed, float remainingDistance, int status) => OutcastPlugin.UpdateGoto(actor, position, yaw, speed, remainingDistance, status);
    public static float GetWaterAltitude(Vector3 position) => OutcastPlugin.GetWaterAltitude(position);
    /// <summary>
    /// A plain cast of the plugin's int, so unnamed bits are kept.
    /// </summary>
    public static GroundAtributes GetGroundAttributes(Vector3 position) => (GroundAtributes)OutcastPlugin.GetGroundAttributes(position);
    public static int CheckWorldLimit(Vector3 position) => OutcastPlugin.CheckWorldLimit(position);
    public static bool IsValidPosition(Vector3 position) => OutcastPlugin.IsValidPosition(position);
    public static void UpdateCart(ref IntPtr cart, ref Vector3 position, ref Quaternion rotation, float wheelRotationL, float wheelRotationR) => OutcastPlugin.UpdateCart(cart, position, rotation, wheelRotationL, wheelRotationR);
    public static void SetCameraConfig(int config) => OutcastPlugin.SetCameraConfig(config);
    public static void SetFirstPersonMode(int enable) => OutcastPlugin.SetFirstPersonMode(enable);
    public static void UpdateFlyCamera(ref FlyCameraInfo info) => OutcastPlugin.UpdateFlyCamera(info);
    public static void SetPlayerPhysicsCounterReaction(float dx, float dz) => OutcastPlugin.SetPlayerPhysicsCounterReaction(dx, dz);
    public static void SetAiming(ref AimingInfo info) => OutcastPlugin.SetAiming(info);
    public static void SetDartPosition(IntPtr bullet, ref Vector3 cameraPosition) => OutcastPlugin.SetDartPosition(bullet, cameraPosition);
    public static void CollideBulletWithActor(IntPtr bullet, int gunType, IntPtr actor, ref Vector3 hitPoint) => OutcastPlugin.CollideBulletWithActor(bullet, gunType, actor, hitPoint);
    public static void CollideBulletWithObject(IntPtr bullet, int gunType, IntPtr mesh, ref Vector3 hitPoint) => OutcastPlugin.CollideBulletWithObject(bullet, gunType, mesh, hitPoint);
    public static void CollideBulletWithBackground(IntPtr bullet, int gunType, ref Vector3 hitPoint, ref Vector3 hitNormal) => OutcastPlugin.CollideBulletWithBackground(bullet, gunType, hitPoint, hitNormal);
    public static void CollidePunchWithActor(IntPtr actor) => OutcastPlugin.CollidePunchWithActor(actor);
    public static void AddDamages(IntPtr actor, int damages) => OutcastPlugin.AddDamages(actor, damages);
    public static void AddPlayerDamagesAfterFall(float fallHeight) => OutcastPlugin.AddPlayerDamagesAfterFall(fallHeight);
    public static void TentacleSpit(ref Vector3 position, ref Vector3 direction) => OutcastPlugin.TentacleSpit(position, direction);
    public static void SetDragonFeedback(ref Vector3 position, ref Quaternion rotation) => OutcastPlugin.SetDragonFeedback(position, rotation);
    public static void ActorIsDiscoveredByHero(IntPtr actor) => OutcastPlugin.ActorIsDiscoveredByHero(actor);
    public static void SetObjectInHandFromUnity(IntPtr actor, IntPtr mesh, int rightHand) => OutcastPlugin.SetObjectInHandFromUnity(actor, mesh, rightHand);
    public static void DropObjectFromUnity(IntPtr actor, IntPtr mesh, int rightHand, ref Vector3 position, ref Quaternion rotation) => OutcastPlugin.DropObjectFromUnity(actor, mesh, rightHand, position, rotation);
    public static void SetObjectPosition(IntPtr mesh, ref Vector3 position, ref Quaternion rotation) => OutcastPlugin.SetObjectPosition(mesh, position, rotation);
    public static void EnableMeshFrameUpdate(IntPtr mesh, bool enable) => OutcastPlugin.EnableMeshFrameUpdate(mesh, enable);
    public static void ClearCutterLeftHand() => OutcastPlugin.ClearCutterLeftHand();
    public static void AnimationEvent() => OutcastPlugin.AnimationEvent();
    /// <summary>
    /// The name arrives as a pointer to an ANSI C string and is converted with
    /// Marshal.PtrToStringAnsi before it is forwarded.
    /// </summary>
    public static int RegisterAnim(IntPtr animName, int unityAnimId, float length) => OutcastPlugin.RegisterAnim(Marshal.PtrToStringAnsi(animName), unityAnimId, length);
    public static void RegisterSample(IntPtr clipName, int sampleId, float length) => OutcastPlugin.RegisterSample(Marshal.PtrToStringAnsi(clipName), sampleId, length);
    public static void UnregisterSample(IntPtr clipName) => OutcastPlugin.UnregisterSample(Marshal.PtrToStringAnsi(clipName));
    public static void SetSoundStatus(int soundId, int status, int p3) => OutcastPlugin.SetSoundStatus(soundId, status, p3);
    public static void SetBackpackAnswer(int answer) => OutcastPlugin.SetBackpackAnswer(answer);
    public static void SetWeaponLevel(int weaponIndex, int level) => OutcastPlugin.SetWeaponLevel(weaponIndex, level);
    public static void SetPresence(PresenceMode mode) => OutcastPlugin.SetPresence((int)mode);
    public static void PausePlugin(int pause) => OutcastPlugin.PausePlugin(pause);
    public static void CaptureConsoleLog(int enable) => OutcastPlugin.CaptureConsoleLog(enable);

    // ==== Unity side =========================================================================

    void Awake()
    {
        // Any code reaching Instance from another Awake may run before or after this line,
        // depending on script order.
        Instance = this;
        // Keeps the whole root across LoadSceneMode.Single loads in ChangeWorld, together with the
        // instance containers made below.
        DontDestroyOnLoad(transform.root.gameObject);
        // The statics outlive any one instance, so a new bridge restarts the counters and drops
        // old event subscribers.
        paused = false;
        frameCounter = fixedFrameCounter = 0;
        deltaTime = 0f;
        OnPauseEvent = null;
        OnSystemPauseEvent = null;
        // The "cheat" command-line argument (DebugSettings.Command.ExecuteEvenWithNoCheatCommandLineArg), as ResolutionManager reads "exclusive".
        cheatMode = Array.IndexOf(Environment.GetCommandLineArgs(), "cheat") >= 0;

        // Each root is made as a child of this object, which keeps it in the DontDestroyOnLoad
        // hierarchy.
        if (ActorsInstancesRoot == null) ActorsInstancesRoot = NewRoot("ActorsInstances");
        if (ObjectInstancesRoot == null) ObjectInstancesRoot = NewRoot("ObjectInstances");
        if (NonResidentInstancesRoot == null) NonResidentInstancesRoot = NewRoot("NonResidentInstances");
    }

    GameObject NewRoot(string rootName)
    {
        // The new GameObject is created at the scene root, then parented to this transform.
        var root = new GameObject(rootName);
        root.transform.parent = transform;
        return root;
    }

    void OnDestroy()
    {
        // Guarded so that destroying a second bridge leaves the live Instance in place.
        if (Instance == this) Instance = null;
    }

    IEnumerator Start()
    {
        // The order matters. The early launch commands and menu setup run before the coroutine
        // waits on Actor.StaticInitialization, and the main menu is acted on only after that.
        mDisplayStats = GetComponentInChildren<DisplayStats>();
        SendLaunchCommands(true);
        if (PieMenu.Instance) PieMenu.Instance.InitializeMenus();
        // The preload runs as SoundManager's own coroutine, so this Start does not wait for it.
        if (SoundManager.Instance) SoundManager.Instance.StartCoroutine(SoundManager.Instance.PreloadAndRegisterSamples());
        ApplyVoiceLanguage();
        // Actor statics must be ready before a world can create actors.
        yield return Actor.StaticInitialization();
        yield return ActOnMainMenuCommand();
    }

    // DebugSettings' enabled launch commands: the LaunchEarly ones at start, the others once the first world is loaded.
    void SendLaunchCommands(bool early)
    {
        // For example, an enabled late command with ExecuteEvenWithNoCheatCommandLineArg set runs
        // without the cheat argument. The same command is skipped if NotInDemoMode is set while
        // DemoMode is on.
        DebugSettings debug = DebugSettings.Instance;
        // Set whenever early is false, even with no DebugSettings, so the late pass is not
        // attempted again.
        mLateLaunchCommandsSent |= !early;
        if (!debug || debug.CheatCommandAtLaunch == null) return;
        foreach (DebugSettings.Command command in debug.CheatCommandAtLaunch)
        {
            // Each command must be enabled and match this pass. It must run in cheat mode or be
            // allowed without the cheat argument. It must also pass both demo-mode rules.
            if (command.Enabled && command.LaunchEarly == early && (cheatMode || command.ExecuteEvenWithNoCheatCommandLineArg)
                && !(command.NotInDemoMode && debug.DemoMode) && !(command.OnlyInDemoMode && !debug.DemoMode))
                CallCommand(command.CommandText);
        }
    }

    IEnumerator ActOnMainMenuCommand()
    {
        // With no main menu this ends at once and no game is started.
        var menu = MainMenu.Instance;
        if (menu == null) yield break;

        while (menu.CommandForGameManager == MainMenu.Command.None) yield return null;
        // The menu fades out, hides the GUI and fades the loading screen in before it goes: the world's fades come after.
        while (menu.gameObject.activeSelf) yield return null;
        // What the main menu's options screen changed (key bindings...) applies in game, as it does when closed in game.
        if (OptionsManager.Instance) OptionsManager.Instance.Apply(false);
        // NewGame only adds the intro. Since the test below checks for LoadGame alone, every other
        // command, NewGame included, ends in GameNew(Ranzaar).
        if (menu.CommandForGameManager == MainMenu.Command.NewGame) yield return PlayIntro();

        // GameLoad reads the slot the menu stored in GameSlotForGameManager.
        if (menu.CommandForGameManager == MainMenu.Command.LoadGame) yield return GameLoad(menu.GameSlotForGameManager);
        else yield return GameNew(WorldId.Ranzaar);
    }

    // The intro movie before a new game, unless Loader.SkipIntro; Cancel skips it (IntroMovie.Update).
    IEnumerator PlayIntro()
    {
        // Returns at once with no intro movie or with SkipIntro set. Otherwise it waits each frame
        // until the movie stops playing.
        IntroMovie intro = GUIManager.Instance ? GUIManager.Instance.IntroMovie : null;
        if (intro == null || (Loader.Instance && Loader.Instance.SkipIntro)) yield break;
        intro.Play();
        while (intro.IsPlaying) yield return null;
    }

    void Update()
    {
        // Unity keeps a pad that was unplugged in the list with an empty name: while the player was on it, the game waits for it.
        string[] pads = Input.GetJoystickNames();
        // TrueForAll is true on an empty array, so the Length check keeps a machine with no pads
        // from showing the disconnected message.
        if (InputControler.Instance) InputControler.Instance.ShowPadDisconnected(InputControler.Instance.IsUsingJoypad && pads.Length > 0 && Array.TrueForAll(pads, string.IsNullOrEmpty));
        // Computed before the plugin update so that a paused frame hands it 0.
        deltaTime = paused ? 0f : Time.deltaTime;
        // The player's physics capsule reports how far physics pushed it, before the plugin places the hero again.
        if (PlayerControler.Instance) PlayerControler.Instance.OnPrePlayerPositioning();
        // The input buffer is null when there is no InputControler. The plugin advances before
        // this frame's commands are drained below.
        OutcastPlugin.Update(InputControler.Instance ? (object)InputControler.Instance.BufferForPlugin : null, deltaTime);
        // Counters stop while paused, and UpdatePaused resets FrameNumberSinceLastPause to 0 on
        // each change.
        if (!paused)
        {
            frameCounter++;
            FrameNumberSinceLastPause++;
        }

        DebugSettings debug = DebugSettings.Instance;
        // Cheat keys work only with the cheat command-line argument, and each key press sends its
        // command once.
        if (cheatMode && debug && debug.CheatKeys != null)
        {
            foreach (DebugSettings.CheatKey key in debug.CheatKeys)
                if (Input.GetKeyDown(key.TriggeringKey)) CallCommand(key.Command);
        }
        // Stats are shown only in the Fps mode. Without DebugSettings they are off.
        if (mDisplayStats) mDisplayStats.enabled = debug && debug.showStats == DebugSettings.ShowStatsMode.Fps;

        // Taken and cleared before the call, so handlers that subscribe again are not run twice
        // this frame.
        var callbacks = PluginCallbacks;
        PluginCallbacks = null;
        if (callbacks != null) callbacks();

        // Commands enqueued while delivering are drained in the same loop. Each delivery sits in
        // its own try, so one failure is logged and the rest still run.
        while (OutcastPlugin.Commands.Count > 0)
        {
            var command = OutcastPlugin.Commands.Dequeue();
            try
            {
                Deliver(command.Target, command.Cmd);
            }
            catch (Exception e)
            {
                Debug.LogError("OutcastBridge: " + command.Cmd + " failed: " + e);
            }
        }
    }

    void FixedUpdate()
    {
        if (!paused) fixedFrameCounter++;
    }

    // ==== Command delivery ===================================================================

    void Deliver(IntPtr handle, object cmd)
    {
        // An unknown or zero-registered handle leaves target and actor null. Most cases then do
        // nothing and raise no error.
        ObjectInstance target;
        mInstancesByHandle.TryGetValue(handle, out target);
        Actor actor = target != null ? target.actor : null;

        switch (cmd)
        {
            // Uses the raw handle, since the object does not exist yet.
            case cmdObjectCreate c: CreateObject(handle, ref c); break;
            // Uses the instance's own destructionDelay.
            case cmdObjectDestroy _: if (target != null) DestroyInstance(target, target.destructionDelay); break;
            case cmdObjectUpdatePosition c: UpdatePosition(target, ref c); break;

            // Re-enables a disabled actor and stamps lastUpdateTime before the new state is
            // applied, so UpdateFromPlugin always runs on an enabled actor.
            case cmdActorUpdate c:
                if (actor)
                {
                    target.lastUpdateTime = Time.time;
                    if (!actor.IsEnabled) actor.Enable(true);
                    actor.PluginState = c;
                    actor.UpdateFromPlugin();
                }
                break;
            case cmdActorStartAction c:
                if (actor)
                {
                    // FrontInteractor changes only when targetId names a registered prop.
                    // Otherwise the previous one stays.
                    if (PropOf(c.targetId)) actor.FrontInteractor = PropOf(c.targetId);
                    // RidedTwonHa is touched only for Ride, and may be set to null if the id is
                    // unknown.
                    if (c.action == HumanActions.Ride) actor.RidedTwonHa = ActorOf(c.targetId);
                    // Set before StartAction so the action can read the anim it was given.
                    actor.PlayedAnim = c.anim;
                    actor.StartAction(ref c);
                }
                break;
            case cmdActorPlayAnim c: if (actor) actor.PlayAnim(ref c); break;
            case cmdActorStopAnim c: if (actor) actor.StopAnim(ref c); break;
            case cmdActorSetAnimSpeed c: if (actor) actor.SetAnimSpeed(ref c); break;
            case cmdActorStartEffect c:
                if (actor)
                {
                    if (c.effect == ActorEffect.None) actor.StopActorEffect();
                    else actor.StartActorEffect(ref c, ActorOf(c.partnerId));
                }
                break;
            case cmdActorGoto c: if (actor) actor.Goto(handle, ref c); break;
            case cmdActorImpact c: if (actor) actor.ReactionToImpact(ref c); break;
            case cmdActorAddOrientationRequest c: if (actor) actor.AddOrientationRequest(ref c); break;
            case cmdCutterUpdateSwim c: if (actor) actor.UpdateSwiming(ref c); break;
            // This guarded case must stay above the unguarded one, which would otherwise take
            // every such command and which the compiler rejects once it subsumes this one.
            case cmdHumanGetOrRemoveObjectInOrFromHand c when c.remove: if (actor) actor.DetachPropFromHand(PropOf(c.propId)); break;
            case cmdHumanGetOrRemoveObjectInOrFromHand c: if (actor) actor.SetObjectInHand(PropOf(c.propId), ref c); break;
            case cmdActorGiveObject c:
                // The receiver's LinkedInteractionSystem is passed as it is. The giver's system
                // performs the transfer.
                if (actor && actor.LinkedInteractionSystem && ActorOf(c.receiverId) && PropOf(c.propId))
                    actor.LinkedInteractionSystem.GiveObject(PropOf(c.propId), ActorOf(c.receiverId).LinkedInteractionSystem, c.rightHand);
                break;
            case cmdChangeWeaponRepresentation c: if (actor) actor.ChangeWeaponRepresentation(PropOf(c.propId), ref c); break;

            // Animals have no Actor, so this checks target.animal. It re-activates an inactive
            // animal object before updating it.
            case cmdAnimalUpdate c:
                if (target != null && target.animal)
                {
                    target.lastUpdateTime = Time.time;
                    if (!target.animal.gameObject.activeSelf) target.animal.gameObject.SetActive(true);
                    target.animal.OnUpdateFromPlugin(ref c);
                }
                break;

            case cmdCameraStateUpdate c: if (Cameraman.Instance) Cameraman.Instance.SetStateFromGamePlugin(ref c, TransformOf(c.focusedId)); break;
            // stop calls StopSay and skips everything else. Otherwise a missing SoundManager or
            // DialogAnimManager just passes null audio, clip or lip-sync data to Say.
            case cmdActorSay c:
                if (actor && c.stop) actor.StopSay();
                else if (actor)
                {
                    DialogAnimManager dialogs = DialogAnimManager.Instance;
                    actor.Say(c.sentenceKey, SoundManager.Instance ? SoundManager.Instance.SoundGetAudioSource(c.soundId) : null,
                        dialogs && c.dialogAnim != null ? dialogs.GetAnimationClip(c.dialogAnim) : null, dialogs ? dialogs.GetLipSyncData(c.sentenceKey) : null);
                }
                break;
            // The interlocutor may resolve to null when its id is unregistered.
            case cmdActorDialog c:
                if (actor && c.stop) actor.OnStopDialog(ActorOf(c.interlocutorId));
                else if (actor) actor.OnStartDialog(ActorOf(c.interlocutorId));
                break;
            case cmdActorReborn _: if (actor) actor.Reborn(); break;
            case cmdActorEnableBackPack c: if (actor) actor.EnableBackPack(c.enable); break;
            case cmdActorUpdateSkinMeshReferences _: if (actor) actor.UpdateSkinMeshReferences(); break;
            // With resume false, or with no LinkedInteractionSystem, the resume branch is skipped.
            // Only the stop branch can then run.
            case cmdActorGenericInteraction c:
                if (actor && actor.LinkedInteractionSystem && c.resume) actor.LinkedInteractionSystem.ResumeGenericInteraction();
                else if (actor && actor.LinkedInteractionSystem) actor.LinkedInteractionSystem.StopGenericInteraction();
                break;
            case cmdActorCinematic c:
                if (actor && c.stop) actor.OnStopCinematic();
                else if (actor) actor.OnStartCinematic();
                break;
            case cmdCameraUnderwater c:
                if (Cameraman.Instance && c.underwater) Cameraman.Instance.OnGoingUnderwater();
                else if (Cameraman.Instance) Cameraman.Instance.OnGoingAboveWater();
                break;
            // Both the camera man and the fly controller must exist. Otherwise neither changes,
            // which keeps their modes in step.
            case cmdFlyCamera c:
                if (Cameraman.Instance && FlyCameraController.Instance)
                {
                    Cameraman.Instance.IsInFlyMode = c.enable;
                    FlyCameraController.Instance.enabled = c.enable;
                }
                break;

            // The HUD and WeaponManager are each updated if present, independently of the other.
            case cmdHUDStatusUpdate c:
                if (HUD.Instance)
                {
                    Transform contextualTarget = TransformOf(c.contextualActionTargetId);
                    HUD.Instance.UpdateStatus(ref c, contextualTarget ? contextualTarget.gameObject : null);
                }
                if (WeaponManager.Instance) WeaponManager.Instance.UpdateFromPlugin(ref c);
                break;
            case cmdBinocularesUpdate c: if (HUD.Instance) HUD.Instance.UpdateBinoculars(ref c); break;

            case cmdPieMenuInitialize c: ShowPieMenu(handle, ref c); break;
            // Copies min(length, 6) entries. Eight states fill all six slots, while three leave
            // slots 3 to 5 with their old values.
            case cmdWeaponMenuShow c:
                if (c.weaponStates != null) Array.Copy(c.weaponStates, WeaponStatesForMenu, Math.Min(c.weaponStates.Length, WeaponStatesForMenu.Length));
                if (PieMenu.Instance) PieMenu.Instance.ShowWeaponMenu(handle, c.buttonStates);
                break;
            case cmdPieMenuUpdateTitle c: if (PieMenu.Instance) PieMenu.Instance.UpdateTitle(c.title); break;
            // Pauses the game before the menu appears, even when no PieMenu exists.
            case cmdPauseMenuShow c:
                Pause(true);
                if (PieMenu.Instance)
                {
                    if (c.gameOver) PieMenu.Instance.ShowGameOverMenu();
                    else PieMenu.Instance.ShowPauseMenu();
                }
                break;

            // Passed to Backpack.AddItem with its two strings.
            case cmdBackpackScreenAddEntry c: if (Backpack.Instance) Backpack.Instance.AddItem(ref c, c.representationName, c.helpText); break;
            // Sets up the secondary data first, then shows the computer.
            case cmdOnboardComputerShow c:
                if (OnboardComputer.Instance)
                {
                    OnboardComputer.Instance.SetupSecondaryData(ref c, c.leftHandToyRepresentationName, c.rightHandToyRepresentationName);
                    OnboardComputer.Instance.Show(true);
                }
                break;
            // Any non-null word, even an empty one, sends the entry to the lexicon instead of the
            // notepad.
            case cmdNotepadEntry c:
                if (c.word != null)
                {
                    if (Notepad.LexiconInstance) Notepad.LexiconInstance.AddLexiconEntry(c.word, c.text);
                }
                else if (Notepad.NotepadInstance) Notepad.NotepadInstance.AddNotepadEntry(c.topic, c.dimmed, c.text);
                break;
            // fullscreen takes precedence, and visible and scanning are then ignored.
            case cmdMapShow c:
                if (Map.Instance)
                {
                    if (c.fullscreen) Map.Instance.SwitchToFullscreen();
                    else Map.Instance.Show(c.visible, c.scanning);
                }
                break;
            case cmdBoardMessage c: if (Board.Instance) Board.Instance.AddMessage(c.message, c.duration, c.flags); break;
            case cmdImageViewerShow c: if (ImageViewer.Instance) ImageViewer.Instance.Show(c.name); break;
            // Only one action per command, in priority order: clear, then O2 used, then add an
            // icon.
            case cmdPickupHUD c:
                if (!PickupHUD.Instance) break;
                if (c.clear) PickupHUD.Instance.RemoveAllItems();
                else if (c.o2Used) PickupHUD.Instance.OnO2Used();
                else PickupHUD.Instance.AddItem(c.representationName);
                break;
            // Ignored unless the actor is currently in an aiming state.
            case cmdAimingTarget c: if (actor && actor.CurrentStateAim) actor.CurrentStateAim.TargettedObjectIdFromPlugin = c.targetId; break;

            // Spawn alone also receives the command's target handle.
            case cmdBulletSpawn c: if (WeaponManager.Instance) WeaponManager.Instance.SpawnBullet(c.id, ref c, handle); break;
            case cmdBulletUpdate c: if (WeaponManager.Instance) WeaponManager.Instance.UpdateBullet(c.id, ref c); break;
            case cmdBulletDestroy c: if (WeaponManager.Instance) WeaponManager.Instance.DestroyBullet(c.id, c.time); break;

            case cmdCartCreate c: CreateCart(handle, target, ref c); break;
            // Reads CartMesh from the target's transform, so a cart prop must be registered first.
            case cmdCartAttach c:
                {
                    CartMesh cart = target != null ? target.transform.GetComponent<CartMesh>() : null;
                    if (cart)
                    {
                        if (c.bipodId == 0) cart.Detach();
                        else cart.Attach(TransformOf(c.bipodId));
                    }
                }
                break;

            case cmdSoundCreateDesc c: if (SoundManager.Instance) SoundManager.Instance.SoundCreate(c); break;
            // play selects between starting playback and only updating the sound's parameters.
            case cmdSoundUpdateDesc c:
                if (SoundManager.Instance)
                {
                    if (c.play != 0) SoundManager.Instance.SoundPlay(ref c);
                    else SoundManager.Instance.SoundUpdate(ref c);
                }
                break;
            case cmdSoundPlayAndDestroyDesc c: if (SoundManager.Instance) SoundManager.Instance.SoundPlayAndDestroy(ref c); break;
            case cmdSoundStop c:
                if (SoundManager.Instance)
                {
                    if (c.destroy) SoundManager.Instance.SoundDestroy(c.soundId);
                    else SoundManager.Instance.SoundStop(c.soundId);
                }
                break;
            case cmdSoundAmbient c:
                if (SoundManager.Instance)
                {
                    // Any negative id clears all ambient sounds, and 0 or above adds one.
                    if (c.sampleId < 0) SoundManager.Instance.SoundRemoveAllAmbientSounds();
                    else SoundManager.Instance.SoundCreateAmbientSound(c.sampleId, c.position, c.minDistance, c.maxDistance);
                }
                break;

            // Effects, geysers, torches and barriers are all ignored when no EffectManager exists.
            case cmdEffectSpawn c: if (EffectManager.Instance) EffectManager.Instance.SpawnEffect(ref c, c.parentId); break;
            case cmdGeysersCreate c: if (EffectManager.Instance) EffectManager.Instance.GeysersCreate(c.id, ref c); break;
            case cmdGeysersUpdate c: if (EffectManager.Instance) EffectManager.Instance.GeysersUpdate(c.id, ref c); break;
            case cmdGeysersDestroy c: if (EffectManager.Instance) EffectManager.Instance.GeysersDestory(c.id); break;
            case cmdTorshCreate c: if (EffectManager.Instance) EffectManager.Instance.TorshCreate(c.id, ref c); break;
            case cmdTorshActivate c: if (EffectManager.Instance) EffectManager.Instance.TorshActivate(c.id, c.active); break;
            case cmdTorshDestroy c: if (EffectManager.Instance) EffectManager.Instance.TorshDestroy(c.id); break;

            case cmdTrackerUpdate c: if (Tracker.Instance) Tracker.Instance.UpdateFromPlugin(ref c); break;
            // A target whose prop is not a Rope makes the as cast null, and the command is
            // dropped.
            case cmdRopeUpdate c:
                {
                    Rope rope = target != null ? target.prop as Rope : null;
                    if (rope) rope.UpdateFromPlugin(ref c);
                }
                break;

            case cmdObjectShowHUD c: if (target != null && target.prop) target.prop.ShowHUD(c.visible, c.text); break;
            case cmdObjectActivate c: if (target != null && target.prop) target.prop.Activate(c.active); break;
            case cmdObjectPickup _: if (target != null && target.prop) target.prop.OnPickup(); break;
            case cmdObjectStopMoving _: if (target != null && target.prop) target.prop.OnStopMoving(); break;
            // The Parent change is skipped when the instance's showHideAndParentingEnabled is
            // false.
            case cmdObjectSetParent c: if (target != null && target.prop && target.showHideAndParentingEnabled) target.prop.Parent = PropOf(c.parentId); break;
            // Needs a held gun. Its HotSpot is the anchor that localPosition refers to.
            case cmdActorChargeGun c: if (actor && actor.CurrentGun) actor.ChargeGun(c.charge, actor.CurrentGun.HotSpot, c.color, c.localPosition); break;
            case cmdLightHouseWorking c: if (LightHouse.Instance) LightHouse.Instance.Working(c.working); break;
            case cmdElectricBarriers c: if (EffectManager.Instance) EffectManager.Instance.ElectricBarrierActive = c.active; break;

            case cmdCutScene c: DeliverCutScene(ref c); break;
            // Started as a separate coroutine. The world change and the autosave after it run over
            // later frames.
            case cmdWorldChange c: StartCoroutine(ChangeWorldAndAutoSave(c.worldId)); break;

            // A command type with no case here is logged as a warning and dropped.
            default: Debug.LogWarning("OutcastBridge: no receiver for " + cmd); break;
        }
    }

    Transform TransformOf(int id)
    {
        // Any id missing from mInstancesById gives null.
        ObjectInstance instance = GetObjectInstance(id);
        return instance != null ? instance.transform : null;
    }

    Actor ActorOf(int id)
    {
        ObjectInstance instance = GetObjectInstance(id);
        return instance != null ? instance.actor : null;
    }

    Prop PropOf(int id)
    {
        ObjectInstance instance = GetObjectInstance(id);
        return instance != null ? instance.prop : null;
    }

    void ShowPieMenu(IntPtr owner, ref cmdPieMenuInitialize cmd)
    {
        // With no PieMenu the command is dropped, hide included.
        PieMenu menu = PieMenu.Instance;
        if (!menu) return;
        // hide only hides menu id. The other fields are not read.
        if (cmd.hide)
        {
            menu.Show(cmd.id, false);
            return;
        }

        // One button per text, with BoxIndex equal to its position. A null texts array gives a
        // menu with no buttons.
        var descriptors = new List<PieMenuButton.Descriptor>();
        for (int i = 0; cmd.texts != null && i < cmd.texts.Length; i++)
        {
            descriptors.Add(new PieMenuButton.Descriptor
            {
                Text = cmd.texts[i],
                BoxIndex = i,
                BoxType = cmd.boxTypes != null && i < cmd.boxTypes.Length ? cmd.boxTypes[i] : cmdPieMenuInitialize.BoxTypes.Normal
            });
        }
        // A null title becomes "". owner is the command's target handle.
        menu.Initialise(cmd.id, cmd.type, owner, descriptors, cmd.title ?? "");
        menu.Show(cmd.id, true, cmd.buttonStates);
    }

    void DeliverCutScene(ref cmdCutScene cmd)
    {
        LegacyCutScene cutScene;
        // Unknown names are ignored without a log.
        if (cmd.name == null || !LegacyCutScene.CutScenes.TryGetValue(cmd.name, out cutScene)) return;

        switch (cmd.evt)
        {
            case cmdCutScene.Events.Loaded:
                cutScene.OnLoaded();
                break;
            case cmdCutScene.Events.Started:
                // Set before OnStarted so the cut scene is current while it starts.
                CurrentCutScene = cutScene;
                cutScene.OnStarted();
                break;
            case cmdCutScene.Events.Stopped:
                cutScene.OnStopped();
                // Cleared only when the stopped cut scene is the current one, so stopping another
                // leaves it in place.
                if (CurrentCutScene == cutScene) CurrentCutScene = null;
                break;
        }
    }

    // ==== Objects made for the plugin ========================================================

    public ObjectInstance GetObjectInstance(int id)
    {
        // Returns null for any id not registered or already destroyed.
        ObjectInstance instance;
        return mInstancesById.TryGetValue(id, out instance) ? instance : null;
    }

    // The world scene's template roots, found while active (WarmUp hides them after its frames).
    void FindTemplateRoots()
    {
        // GameObject.Find returns only active objects, so the lookup must happen before the roots
        // are hidden. A root once found stays cached.
        if (CharactersToRegister == null) CharactersToRegister = GameObject.Find("CharactersToRegister");
        if (PropsToRegister == null) PropsToRegister = GameObject.Find("PropsToRegister");
    }

    GameObject FindTemplate(string templateName)
    {
        // Null or empty names return null without searching.
        if (string.IsNullOrEmpty(templateName)) return null;
        FindTemplateRoots();
        // Transform.Find looks through direct children by name, characters first. A name found in
        // both roots resolves to the character.
        Transform template = CharactersToRegister ? CharactersToRegister.transform.Find(templateName) : null;
        if (template == null && PropsToRegister) template = PropsToRegister.transform.Find(templateName);
        return template ? template.gameObject : null;
    }

    void CreateObject(IntPtr handle, ref cmdObjectCreate cmd)
    {
        // A zero handle is replaced by the id, so the handle map still gets a distinct key.
        if (handle == IntPtr.Zero) handle = (IntPtr)cmd.id;
        GameObject template = FindTemplate(cmd.templateName);
        if (template == null)
        {
            Debug.LogError("OutcastBridge: no template named " + cmd.templateName);
            return;
        }

        string objectName = string.IsNullOrEmpty(cmd.name) ? cmd.templateName : cmd.name;
        bool isActor = template.GetComponent<Actor>() != null;
        Transform container = ObjectInstancesRoot.transform;
        // Each actor gets its own container under ActorsInstancesRoot, named like the actor. Other
        // objects share ObjectInstancesRoot.
        if (isActor)
        {
            container = new GameObject(objectName).transform;
            container.SetParent(ActorsInstancesRoot.transform, false);
        }

        // Placed in world space here, and SetParent keeps that world pose.
        GameObject go = Instantiate(template, cmd.position, cmd.rotation);
        go.name = objectName;
        go.transform.SetParent(container, true);
        // A clone of an inactive template is inactive, so it is activated explicitly.
        go.SetActive(true);

        var instance = new ObjectInstance
        {
            id = cmd.id,
            handle = handle,
            transform = go.transform,
            renderer = go.GetComponentInChildren<Renderer>(),
            rootContainer = container,
            lastUpdateTime = Time.time
        };
        // Registered in both maps before the component setup and SendMessage below, so receivers
        // can already look the instance up.
        mInstancesById[cmd.id] = instance;
        mInstancesByHandle[handle] = instance;

        Actor actor = go.GetComponent<Actor>();
        if (actor)
        {
            instance.actor = actor;
            // These fields are set before OnInitalizedByPlugin is sent, so receivers see the
            // plugin's type, name and drama flags.
            actor.Type = cmd.type;
            actor.NameId = cmd.nameId;
            actor.DramaFlags = cmd.dramaFlags;
            actor.Palette = cmd.palette;
            actor.ObjectInstance = instance;
            actor.pOActor = handle;
            // A Hero becomes Actor.Cutter. A later Hero replaces it.
            if (cmd.type == ActorTypes.Hero) Actor.Cutter = actor;
            // Reaches Actor.OnInitalizedByPlugin() and the other components' OnInitalizedByPlugin(Actor) (CutterHologram).
            go.SendMessage("OnInitalizedByPlugin", actor, SendMessageOptions.DontRequireReceiver);
        }

        // Actor, Prop and Animal are each checked on their own, so one object can register more
        // than one role.
        Prop prop = go.GetComponent<Prop>();
        if (prop)
        {
            instance.prop = prop;
            prop.ObjectInstance = instance;
            prop.pPMesh = handle;
            // Runs after pPMesh and ObjectInstance are set.
            prop.InitializeInRegistery();
        }

        Animal animal = go.GetComponent<Animal>();
        if (animal)
        {
            instance.animal = animal;
            animal.ObjectInstance = instance;
            animal.pPMesh = handle;
        }
    }

    void UpdatePosition(ObjectInstance target, ref cmdObjectUpdatePosition cmd)
    {
        // Returns before stamping lastUpdateTime when the instance is missing or its object is
        // gone.
        if (target == null || !target.transform) return;
        target.lastUpdateTime = Time.time;
        if (!target.updateTransformEnabled) return;

        if (target.actor)
        {
            target.actor.UpdatePositionFromPlugin(cmd.position, cmd.rotation);
        }
        else if (target.prop)
        {
            // Props take a position local to their parent. For example, a parent at (10,0,0) with
            // no rotation or scale turns (12,1,0) into (2,1,0), while the rotation is applied in
            // world space.
            Transform parent = target.transform.parent;
            target.prop.UpdatePositionFromPlugin(parent ? parent.InverseTransformPoint(cmd.position) : cmd.position);
            target.transform.rotation = cmd.rotation;
        }
        else
        {
            target.transform.SetPositionAndRotation(cmd.position, cmd.rotation);
        }
    }

    void DestroyInstance(ObjectInstance instance, float delay)
    {
        // Removed from both maps first, so lookups stop finding it even when its object is already
        // gone.
        mInstancesById.Remove(instance.id);
        mInstancesByHandle.Remove(instance.handle);
        if (!instance.transform) return;

        // Sent before Destroy, so receivers run while the object is intact. Actors lose their
        // whole container, others only their own object.
        instance.transform.gameObject.SendMessage("OnImminentDestruction", SendMessageOptions.DontRequireReceiver);
        Destroy(instance.actor ? instance.rootContainer.gameObject : instance.transform.gameObject, delay);
    }

    void CreateCart(IntPtr handle, ObjectInstance target, ref cmdCartCreate cmd)
    {
        // The cart mesh must already exist as a registered prop. The physics template is then
        // looked up like any other.
        CartMesh cart = target != null ? target.transform.GetComponent<CartMesh>() : null;
        GameObject template = FindTemplate(cmd.physicsTemplateName);
        if (!cart || template == null)
        {
            Debug.LogError("OutcastBridge: no cart mesh or physics template for " + cmd.physicsTemplateName);
            if (cart) cart.enabled = false; // without its physics it has nothing to follow
            return;
        }

        // The physics object is activated, since its template may be inactive, and then handed to
        // the cart.
        GameObject physics = Instantiate(template);
        physics.SetActive(true);
        cart.Initialyze(physics, handle, ref cmd);
    }

    public Vector3 GetPlayerPosition()
    {
        // Falls back to Vector3.zero when no Hero has been created.
        return Actor.Cutter ? Actor.Cutter.transform.position : Vector3.zero;
    }

    public Transform GetPlayerTranform()
    {
        // Null when no Hero has been created.
        return Actor.Cutter ? Actor.Cutter.transform : null;
    }

    public string Localize(string key)
    {
        // Forwarded to OutcastPlugin.Localize.
        return OutcastPlugin.Localize(key);
    }

    // ==== Game flow ==========================================================================

    public IEnumerator GameNew(WorldId newWorldId)
    {
        // The plugin starts the new game before the world loads, and the world change is followed
        // by an autosave.
        IsLoadingGame = false;
        OutcastPlugin.NewGame((int)newWorldId);
        yield return ChangeWorldAndAutoSave(newWorldId);
    }

    public IEnumerator GameLoad(int slot)
    {
        IsLoadingGame = true;
        // The plugin returns the saved world. Only values above 0 count, so 0 (None) means the
        // slot holds no game.
        int savedWorld = OutcastPlugin.LoadGame(slot);
        if (savedWorld > 0)
        {
            // Remembers the slot, so SaveGameManager knows which save to return to.
            if (SaveGameManager.Instance) SaveGameManager.Instance.RetrySlot = slot;
            yield return ChangeWorld((WorldId)savedWorld);
        }
        else
        {
            Debug.LogError("OutcastBridge: no saved game in slot " + slot);
            // GotoMainMenu only starts its coroutine. IsLoadingGame is cleared below without
            // waiting for it.
            GotoMainMenu();
        }
        IsLoadingGame = false;
    }

    public IEnumerator GameSave(int slot)
    {
        // The plugin writes first, one frame passes, and then SaveGameManager records the slot.
        // The flag covers both steps.
        WorldFileOperationInProgress = true;
        OutcastPlugin.SaveGame(slot);
        yield return null;
        if (SaveGameManager.Instance) SaveGameManager.Instance.SaveSlot(slot);
        WorldFileOperationInProgress = false;
    }

    public IEnumerator GameQuit()
    {
        // Fades out before the plugin quits and the application exits.
        yield return Fade(true);
        OutcastPlugin.QuitGame();
        Application.Quit();
    }

    public void GotoMainMenu()
    {
        // GoingToMainMenu keeps repeated calls from starting a second coroutine.
        if (!GoingToMainMenu) StartCoroutine(GotoMainMenuCoroutine());
    }

    IEnumerator GotoMainMenuCoroutine()
    {
        // The order is fade, plugin quit, world unload, camera off, then both pause flags cleared.
        // UpdatePaused raises OnPauseEvent if the game was paused.
        GoingToMainMenu = true;
        yield return Fade(true);
        OutcastPlugin.QuitGame();
        UnloadWorld();
        if (Cameraman.Instance) Cameraman.Instance.Enable(false);
        mGamePaused = mSystemPaused = false;
        UpdatePaused();
        GoingToMainMenu = false;

        MainMenu menu = MainMenu.Instance;
        // The flag is already cleared here, so without a main menu the coroutine just ends.
        if (menu == null) yield break;
        if (GUIManager.Instance) GUIManager.Instance.Show(true);
        menu.gameObject.SetActive(true);
        menu.StartCoroutine(menu.ShowMainMenu());
        // Waits for the next menu command, just as Start does.
        yield return ActOnMainMenuCommand();
    }

    IEnumerator ChangeWorldAndAutoSave(WorldId newWorldId)
    {
        // The autosave always goes to SaveGameManager.AutoSaveSlot, after the new world is fully
        // faded in.
        yield return ChangeWorld(newWorldId);
        yield return GameSave(SaveGameManager.AutoSaveSlot);
    }

    IEnumerator ChangeWorld(WorldId newWorldId)
    {
        // Both flags stay set from the fade-out until the view is restored, just before the
        // fade-in.
        IsChangingWorld = true;
        WorldFileOperationInProgress = true;
        if (SoundManager.Instance) SoundManager.Instance.OnGameFadingOut();
        yield return Fade(true);
        // Unloading happens behind the fade. Its events fire before BeforeLoadingSceneEvent.
        UnloadWorld();

        // As Viewer does: the first scene replaces the previous world (this object's root is kept), the others add to it.
        if (BeforeLoadingSceneEvent != null) BeforeLoadingSceneEvent(newWorldId);
        string[] sceneNames = WorldSceneNames(newWorldId);
        for (int i = 0; i < sceneNames.Length; i++)
        {
            // The first scene is loaded Single and the rest Additive. Each load finishes before
            // the next starts.
            yield return SceneManager.LoadSceneAsync(sceneNames[i], i > 0 ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }
        // Set only after all scenes are in, so AfterLoadingScene handlers see the new world.
        worldId = LastLoadedWorldId = newWorldId;
        // Roots must be found now, while the new scene's templates are still active.
        FindTemplateRoots();
        if (AfterLoadingSceneEvent != null) AfterLoadingSceneEvent(worldId);

        // The plugin learns of the world before WarmUp and the AfterLoadingWorld handlers run.
        OutcastPlugin.WorldLoaded((int)worldId);
        if (WarmUp.Instance) WarmUp.Instance.OnWorldLoaded();
        if (AfterLoadingWorldEvent != null) AfterLoadingWorldEvent(worldId);
        if (!mLateLaunchCommandsSent) SendLaunchCommands(false);
        // The play view comes back: MainMenu left the loading effect up and the GUI hidden, and Cameraman starts disabled.
        if (Loader.Instance) Loader.Instance.LoadingEffectRoot.SetActive(false);
        if (GUIManager.Instance) GUIManager.Instance.Show(true);
        if (Cameraman.Instance) Cameraman.Instance.Enable(true);

        // Flags are cleared before the fade-in, so the world counts as loaded while it fades in.
        IsChangingWorld = false;
        WorldFileOperationInProgress = false;
        yield return Fade(false);
        if (SoundManager.Instance) SoundManager.Instance.OnGameFadingIn();
    }

    void UnloadWorld()
    {
        // With no world loaded this does nothing, and no events are raised.
        if (worldId == WorldId.None) return;

        if (BeforeUnloadingWorldEvent != null) BeforeUnloadingWorldEvent(worldId);
        // Iterates a copy, since DestroyInstance removes entries from the map. Every instance goes
        // at once, ignoring destructionDelay.
        foreach (ObjectInstance instance in new List<ObjectInstance>(mInstancesById.Values)) DestroyInstance(instance, 0f);
        // Children of NonResidentInstancesRoot are destroyed as well, though they were never
        // registered.
        foreach (Transform child in NonResidentInstancesRoot.transform) Destroy(child.gameObject);
        CurrentCutScene = null;
        if (BeforeUnloadingSceneEvent != null) BeforeUnloadingSceneEvent(worldId);
        worldId = WorldId.None;
    }

    // World scenes as Viewer loads them (WorldSettings.SceneInfos), else the scene named after the world.
    static string[] WorldSceneNames(WorldId id)
    {
        WorldSettings settings = WorldSettings.Instance;
        // SceneInfos must be long enough for the world's int value and hold a non-null entry.
        // Otherwise it falls back.
        if (settings && settings.SceneInfos != null && (int)id < settings.SceneInfos.Length && settings.SceneInfos[(int)id] != null)
        {
            string[] sceneNames = settings.SceneInfos[(int)id].sceneNames;
            // With sceneNames {"X","Y"} and merged scenes on, the result is the single scene
            // "XAll". With them off, both scenes load.
            if (sceneNames != null && sceneNames.Length > 0) return settings.useMergedScenes ? new[] { sceneNames[0] + "All" } : sceneNames;
        }
        // The fallback is the enum name, for example Motazaar loads the scene "Motazaar".
        return new[] { id.ToString() };
    }

    IEnumerator Fade(bool fadeOut)
    {
        // Without a fader or overlay it completes at once. Otherwise it takes 0.5 s each way.
        if (ScreenFader.Instance && ScreenFader.screenOverlay != null)
        {
            yield return fadeOut ? ScreenFader.Instance.FadeOut(0.5f) : ScreenFader.Instance.FadeIn(0.5f);
        }
    }

    public void Pause(bool pause)
    {
        // Always forwards to the plugin, even when the value is unchanged. UpdatePaused then
        // raises OnPauseEvent only on a real change.
        mGamePaused = pause;
        OutcastPlugin.Pause(pause ? 1 : 0);
        UpdatePaused();
    }

    public void SystemPause(bool pause)
    {
        // Repeated calls with the same value return early, so OnSystemPauseEvent fires only on a
        // change.
        if (mSystemPaused == pause) return;
        mSystemPaused = pause;
        OutcastPlugin.SystemPause(pause ? 1 : 0);
        if (OnSystemPauseEvent != null) OnSystemPauseEvent(pause);
        UpdatePaused();
    }

    void UpdatePaused()
    {
        // For example, with the game paused and the system then paused too, pause stays true and
        // no event fires. Only clearing both unpauses.
        bool pause = mGamePaused || mSystemPaused;
        if (pause == paused) return;
        paused = pause;
        // Resets the frame count on each change and records pausedTime only when pausing.
        FrameNumberSinceLastPause = 0;
        if (pause) pausedTime = Time.time;
        if (OnPauseEvent != null) OnPauseEvent(pause);
    }

    // The voices are in the language of the Voices option (OptionsManager.Langages order; LanguageId counts None first).
    public void ApplyVoiceLanguage()
    {
        // Option index 0 gives English (1) and 2 gives German (3). With no OptionsManager it uses
        // English.
        LanguageId language = (LanguageId)(OptionsManager.Instance ? OptionsManager.Instance.GetInt("Voices") + 1 : (int)LanguageId.English);
        if (SoundManager.Instance) SoundManager.Instance.SetVoiceLanguage(language);
        if (DialogAnimManager.Instance) DialogAnimManager.Instance.SetVoiceLanguage(language);
    }

    public void ExitFromGUI()
    {
        // Forwarded to OutcastPlugin.ExitFromGUI.
        OutcastPlugin.ExitFromGUI();
    }

    public void ToggleStats()
    {
        // Toggles the plugin's stats, then steps the local mode modulo Length, so the last mode
        // wraps back to 0.
        OutcastPlugin.ToggleStats();
        if (DebugSettings.Instance)
        {
            DebugSettings.Instance.showStats = (DebugSettings.ShowStatsMode)(((int)DebugSettings.Instance.showStats + 1) % (int)DebugSettings.ShowStatsMode.Length);
        }
    }
}
