/*
 * Holds inspector-editable debug, cheat, marketing and profiling options on one scene object and
 * exposes the live component through the static Instance. Other code reads its fields directly.
 * Loader.Awake reads Instance.EnvironmentViewer, and Loader.Start writes DemoMode and reads
 * LinkedProfileConfig, so this component's Awake must run before those.
 */
using System;
using UnityEngine;

public class DebugSettings : MonoBehaviour
{
    /// <summary>
    /// Each member is a distinct power of two, so several actor types can be combined in one int
    /// with OR. Hero starts at 2, so the lowest bit is never set.
    /// </summary>
    public enum ActorTypeMask
    {
        Hero = 2,
        HeroHolo = 4,
        HeroNpc = 8,
        Soldier = 16,
        Commander = 32,
        Farmer = 64,
        Trader = 128,
        WeaponTrader = 256,
        Slave = 512,
        Crusher = 1024,
        Pickaxe = 2048,
        Wheel = 4096,
        Beggar = 8192,
        Bartender = 16384,
        Citizen = 32768,
        Fisher = 65536,
        Rower = 131072,
        Priest = 262144,
        Artist = 524288,
        Primitive = 1048576,
        SacrificePrimitive = 2097152,
        Rebel = 4194304,
        RebelChief = 8388608,
        Bipod = 16777216,
        Gamor = 33554432,
        Ventilop = 67108864,
        SwampMonster = 134217728,
        Spider = 268435456,
        SelectedActor = 1073741824,
    }

    [Serializable]
    public struct CheatKey
    {
        public KeyCode TriggeringKey;
        public string Command;
    }

    [Serializable]
    public struct Command
    {
        public string CommandText;
        public bool Enabled;
        public bool LaunchEarly;
        public bool NotInDemoMode;
        public bool OnlyInDemoMode;
        public bool ExecuteEvenWithNoCheatCommandLineArg;
    }

    /// <summary>
    /// These values line up with ActorTypeMask bits. For example, AllSoldiers is 48 = Soldier (16)
    /// + Commander (32), and Hero and SelectedActor carry the same single bits as there.
    /// </summary>
    public enum DumpActorCategory
    {
        None = 0,
        Hero = 2,
        AllSoldiers = 48,
        AllHumans = 16777213,
        AllTalans = 16777165,
        AllTalansAndHero = 16777167,
        AllAnimals = 520093696,
        SelectedActor = 1073741824,
    }

    /// <summary>
    /// These are flags, so a dump can ask for any mix, e.g. Behavior | Logs = 9.
    /// </summary>
    [Flags]
    public enum DumpActorModeFlags
    {
        Behavior = 1,
        BehaviorData = 2,
        Animations = 4,
        Logs = 8,
    }

    public enum ShowPathFilter
    {
        None,
        SelectedActor,
        AllActors,
    }

    public enum ShowStatsMode
    {
        None,
        Fps,
        Commands,
        PluginTimers,
        UnitySamplers,
        Length,
    }

    public ShowStatsMode showStats;
    [EnumFlagsField]
    public OutcastBridge.DebugVerbosityFlags DebugVerbosity;
    [EnumFlagsField]
    public DumpActorModeFlags DumpActorMode;
    public DumpActorCategory DumpActorsOfType;
    public ShowPathFilter ShowActorPath;
    public Actor DebugActor;
    public bool EnvironmentViewer;

    [Header("Cheat modes")]
    [Space(10)]
    public CheatKey[] CheatKeys;
    public Command[] CheatCommandAtLaunch;

    [Header("Marketing modes")]
    [Space(10)]
    public bool DemoMode;
    public bool CinematicRecording;
    public bool RemoveGUI;
    public bool RemoveMusicAndAmbiantSounds;
    public bool RemoveCutterHelmet;
    public bool DontParseMarks;
    public bool DisableFlyCam;

    /// <summary>
    /// Set in Awake; whichever DebugSettings awakes last is the one kept here.
    /// </summary>
    public static DebugSettings Instance;

    [Header("Profiling settings")]
    [Space(10)]
    public ProfileConfig LinkedProfileConfig;
    [Range(0, 1)]
    public float TimeScale = 1f;
    [Range(1, 4)]
    public int MaxDumpedActors = 4;

    /// <summary>
    /// Registers the singleton and forces the recording and GUI-removal switches off at runtime,
    /// whatever the inspector holds. DemoMode and DisableFlyCam keep their serialized values here.
    /// </summary>
    void Awake()
    {
        Instance = this;
        CinematicRecording = RemoveGUI = RemoveMusicAndAmbiantSounds = DontParseMarks = RemoveCutterHelmet = false;
    }
}
