// Stand-in for UnityEngine.Avatar and HumanBodyBones (Unity engine): see README.md.
namespace UnityEngine
{
    public sealed class Avatar : Object
    {
    }

    /// <summary>
    /// Unity's Chest, LeftShoulder and finger bones are absent here.
    /// </summary>
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Neck = 9,
        Head = 10,
        RightShoulder = 12,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftEye = 21,
        RightEye = 22
    }
}
