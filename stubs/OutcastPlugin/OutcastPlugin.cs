// Stand-in for the native game-logic plugin (the original Outcast engine) that OutcastBridge drives: see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class OutcastPlugin
{
    public struct Call
    {
        public string Name;
        public object[] Args;

        public override string ToString()
        {
            return Name + "(" + string.Join(", ", Args) + ")";
        }
    }

    public struct Command
    {
        public IntPtr Target;
        public object Cmd;
    }

    const int MaxCalls = 100000;

    // Every entry point called, oldest first (the per-frame Update is not recorded).
    public static readonly List<Call> Calls = new List<Call>();
    // Each call as it is recorded, for the host's part of the plugin.
    public static event Action<Call> Recorded;
    // Commands for OutcastBridge: the target object's handle and an OutcastBridge.cmd* value.
    public static readonly Queue<Command> Commands = new Queue<Command>();
    public static object Inputs;
    public static int Frames;
    public static int World;

    static int sLastAnimId;
    static int sLastSampleId;

    public static void Push(IntPtr target, object cmd)
    {
        Commands.Enqueue(new Command { Target = target, Cmd = cmd });
    }

    public static void Push(object cmd)
    {
        Push(IntPtr.Zero, cmd);
    }

    public static void Reset()
    {
        Calls.Clear();
        Commands.Clear();
        Recorded = null;
        Inputs = null;
        Frames = World = sLastAnimId = sLastSampleId = 0;
    }

    static void Record(string name, params object[] args)
    {
        if (Calls.Count >= MaxCalls) Calls.RemoveRange(0, MaxCalls / 2);
        Call call = new Call { Name = name, Args = args };
        Calls.Add(call);
        if (Recorded != null) Recorded(call);
    }

    static string SavePath(int slot)
    {
        return Path.Combine(Application.persistentDataPath, "SaveGames", "Slot" + slot + ".sav");
    }

    // Game flow
    public static void Update(object inputs, float deltaTime)
    {
        Inputs = inputs;
        Frames++;
    }

    public static void NewGame(int worldId)
    {
        Record("NewGame", worldId);
        World = worldId;
    }

    public static void WorldLoaded(int worldId)
    {
        Record("WorldLoaded", worldId);
        World = worldId;
    }

    public static void QuitGame()
    {
        Record("QuitGame");
        World = 0;
    }

    public static void Pause(int pause) => Record("Pause", pause);
    public static void SystemPause(int pause) => Record("SystemPause", pause);
    public static void ExitFromGUI() => Record("ExitFromGUI");
    public static void ToggleStats() => Record("ToggleStats");

    public static string Localize(string key)
    {
        Record("Localize", key);
        return key;
    }

    public static void SaveGame(int slot)
    {
        Record("SaveGame", slot);
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath(slot)));
        File.WriteAllText(SavePath(slot), World.ToString());
    }

    // The saved world id, 0 when the slot is empty.
    public static int LoadGame(int slot)
    {
        Record("LoadGame", slot);
        int world;
        if (!File.Exists(SavePath(slot)) || !int.TryParse(File.ReadAllText(SavePath(slot)), out world)) return 0;
        return World = world;
    }

    // Entry points of the scripts
    public static void CallCommand(string command) => Record("CallCommand", command);
    public static void SetPieMenuAnswer(int menuType, IntPtr owner, int boxIndex) => Record("SetPieMenuAnswer", menuType, owner, boxIndex);
    public static void EndCurrentAction(IntPtr actor, bool secondary) => Record("EndCurrentAction", actor, secondary);
    public static void SetCurrentActionStep(IntPtr actor, bool secondary, int step) => Record("SetCurrentActionStep", actor, secondary, step);
    public static void SetMecanimFlags(IntPtr actor, int flags) => Record("SetMecanimFlags", actor, flags);
    public static void SetMecanimFeedback(object feedback) => Record("SetMecanimFeedback", feedback);
    public static void EnableBehavior(IntPtr actor, int behaviour) => Record("EnableBehavior", actor, behaviour);
    public static void UpdateGoto(IntPtr actor, Vector3 position, float yaw, float speed, float remainingDistance, int status) => Record("UpdateGoto", actor, position, yaw, speed, remainingDistance, status);

    public static float GetWaterAltitude(Vector3 position)
    {
        Record("GetWaterAltitude", position);
        return 0f;
    }

    public static int GetGroundAttributes(Vector3 position)
    {
        Record("GetGroundAttributes", position);
        return 0;
    }

    public static int CheckWorldLimit(Vector3 position)
    {
        Record("CheckWorldLimit", position);
        return 0;
    }

    public static bool IsValidPosition(Vector3 position)
    {
        Record("IsValidPosition", position);
        return true;
    }

    public static void UpdateCart(IntPtr cart, Vector3 position, Quaternion rotation, float wheelRotationL, float wheelRotationR) => Record("UpdateCart", cart, position, rotation, wheelRotationL, wheelRotationR);
    public static void SetCameraConfig(int config) => Record("SetCameraConfig", config);
    public static void SetFirstPersonMode(int enable) => Record("SetFirstPersonMode", enable);
    public static void UpdateFlyCamera(object info) => Record("UpdateFlyCamera", info);
    public static void SetPlayerPhysicsCounterReaction(float dx, float dz) => Record("SetPlayerPhysicsCounterReaction", dx, dz);
    public static void SetAiming(object info) => Record("SetAiming", info);
    public static void SetDartPosition(IntPtr bullet, Vector3 cameraPosition) => Record("SetDartPosition", bullet, cameraPosition);
    public static void CollideBulletWithActor(IntPtr bullet, int gunType, IntPtr actor, Vector3 hitPoint) => Record("CollideBulletWithActor", bullet, gunType, actor, hitPoint);
    public static void CollideBulletWithObject(IntPtr bullet, int gunType, IntPtr mesh, Vector3 hitPoint) => Record("CollideBulletWithObject", bullet, gunType, mesh, hitPoint);
    public static void CollideBulletWithBackground(IntPtr bullet, int gunType, Vector3 hitPoint, Vector3 hitNormal) => Record("CollideBulletWithBackground", bullet, gunType, hitPoint, hitNormal);
    public static void CollidePunchWithActor(IntPtr actor) => Record("CollidePunchWithActor", actor);
    public static void AddDamages(IntPtr actor, int damages) => Record("AddDamages", actor, damages);
    public static void AddPlayerDamagesAfterFall(float fallHeight) => Record("AddPlayerDamagesAfterFall", fallHeight);
    public static void TentacleSpit(Vector3 position, Vector3 direction) => Record("TentacleSpit", position, direction);
    public static void SetDragonFeedback(Vector3 position, Quaternion rotation) => Record("SetDragonFeedback", position, rotation);
    public static void ActorIsDiscoveredByHero(IntPtr actor) => Record("ActorIsDiscoveredByHero", actor);
    public static void SetObjectInHandFromUnity(IntPtr actor, IntPtr mesh, int rightHand) => Record("SetObjectInHandFromUnity", actor, mesh, rightHand);
    public static void DropObjectFromUnity(IntPtr actor, IntPtr mesh, int rightHand, Vector3 position, Quaternion rotation) => Record("DropObjectFromUnity", actor, mesh, rightHand, position, rotation);
    public static void SetObjectPosition(IntPtr mesh, Vector3 position, Quaternion rotation) => Record("SetObjectPosition", mesh, position, rotation);
    public static void EnableMeshFrameUpdate(IntPtr mesh, bool enable) => Record("EnableMeshFrameUpdate", mesh, enable);
    public static void ClearCutterLeftHand() => Record("ClearCutterLeftHand");
    public static void AnimationEvent() => Record("AnimationEvent");

    public static int RegisterAnim(string animName, int unityAnimId, float length)
    {
        Record("RegisterAnim", animName, unityAnimId, length);
        return ++sLastAnimId;
    }

    public static int RegisterSample(string clipName, int sampleId, float length)
    {
        Record("RegisterSample", clipName, sampleId, length);
        return ++sLastSampleId;
    }

    public static void UnregisterSample(string clipName) => Record("UnregisterSample", clipName);
    public static void SetSoundStatus(int soundId, int status, int p3) => Record("SetSoundStatus", soundId, status, p3);
    public static void SetBackpackAnswer(int answer) => Record("SetBackpackAnswer", answer);
    public static void SetWeaponLevel(int weaponIndex, int level) => Record("SetWeaponLevel", weaponIndex, level);
    public static void SetPresence(int mode) => Record("SetPresence", mode);
    public static void PausePlugin(int pause) => Record("PausePlugin", pause);
    public static void CaptureConsoleLog(int enable) => Record("CaptureConsoleLog", enable);
}
