// Stand-in for UnityEngine.Motion, AnimationClip and AnimationEvent (Unity engine): see README.md.
namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        // Settable in the stand-in only (no curves here); 1 s unless the host says otherwise.
        public float length { get; set; } = 1f;
    }

    // Animator.FireEvent (stand-in only) fills the animator fields and delivers the event.
    public sealed class AnimationEvent
    {
        public string stringParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
    }
}
