// Stand-in for UnityEngine.SendMessageOptions, HideFlags and Space (Unity engine): see README.md.
using System;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }
}
