/*
 * Each area checks the player actor in Update and, when the actor is inside, writes its Type into
 * the shared static ActionHUDType. LateUpdate resets that value to None if no area reported the
 * actor that frame. When areas overlap, the last one updated sets the type.
 */
using UnityEngine;

public class ContextualActionHUDArea : AreaChecker
{
    public enum Types
    {
        None = 0,
        Jump,
        Crouch,
        Shoot,
    }

    public Types Type;

    public static Types ActionHUDType;

    private static bool InAtLeastOneArea;
    private static bool UpdatesDone;

    protected override void Update()
    {
        if (!Actor.Cutter)
        {
            return;
        }

        TransformToCheck = Actor.Cutter.transform;

        base.Update();

        if (InArea)
        {
            InAtLeastOneArea = true;
            ActionHUDType = Type;
        }

        UpdatesDone = true;
    }

    private void LateUpdate()
    {
        if (!Actor.Cutter)
        {
            return;
        }
        
        // UpdatesDone keeps the value from being cleared on frames where no area's Update ran.
        if (UpdatesDone && !InAtLeastOneArea)
        {
            ActionHUDType = Types.None;
        }

        UpdatesDone = false;
        InAtLeastOneArea = false;
    }

    private void OnDestroy()
    {
        ActionHUDType = Types.None;
    }
}
