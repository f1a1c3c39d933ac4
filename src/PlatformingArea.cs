/*
 * Each area's Update uses the AreaChecker base to test whether the Cutter actor is inside it. An
 * area that contains the actor links itself to the actor and may switch the camera to the distant
 * preset. Static flags combine the frame's results across all areas, so LateUpdate unlinks the
 * actor and restores the base camera only when the actor is in none of them.
 */
using UnityEngine;
public class PlatformingArea : AreaChecker
{
    public bool ClimbOnlyOnPlatformLedges;
    public bool JumpHigher;
    public bool EaseGrabLedges;
    public bool DisableGrabLedges;
    public bool DistantCamera;
    public bool JumpForwardBasedOnStickInsteadOfSpeed;
    public float JumpForwardBasedOnStickMultiplicator = 1f;
    public bool PreventDiving;
    public bool DontBlockOnSlope;
    public bool ForceHealthBar;
    public bool PreventContextualActions;
    public bool preventDroppingTeleport;

    static bool InAtLeastOneArea;
    static bool UpdatesDone;
    static bool OutOfAllAreas;
    protected override void Update()
    {
        if (Actor.Cutter)
        {
            TransformToCheck = Actor.Cutter.transform;
            base.Update();
            // When several areas contain the actor, the one whose Update runs last stays linked.
            if (InArea)
            {
                InAtLeastOneArea = true;
                Actor.Cutter.LinkedPlatformingArea = this;
                if (DistantCamera)
                {
                    OutcastBridge.SetCameraConfig(OutcastBridge.CameraVector3.CameraType_PlatformingDistantCamera);
                }
            }
            UpdatesDone = true;
        }
    }
    private void LateUpdate()
    {
        if (Actor.Cutter)
        {
            // The first late update of the frame reads the flags for all the areas.
            if (UpdatesDone)
                OutOfAllAreas = InAtLeastOneArea == false;
            if (OutOfAllAreas)
            {
                Actor.Cutter.LinkedPlatformingArea = null;
                if (DistantCamera)
                {
                    OutcastBridge.SetCameraConfig(OutcastBridge.CameraVector3.CameraType_MarioBase);
                }
            }
            // Reset so the next frame's Updates start a fresh tally; later LateUpdates in this
            // frame reuse OutOfAllAreas without recomputing it.
            UpdatesDone = false;
            InAtLeastOneArea = false;
        }
    }
    private void OnDestroy()
    {
        if (Actor.Cutter != null)
        {
            Actor.Cutter.LinkedPlatformingArea = null;
        }
    }
}
