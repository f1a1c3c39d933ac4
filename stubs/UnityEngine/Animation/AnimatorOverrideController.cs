// Stand-in for UnityEngine.RuntimeAnimatorController and AnimatorOverrideController (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    // Overrides are kept by original clip name. The controller asset is absent, so an original clip asked for by name
    // is a blank clip of that name (the same one each time).
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> mOriginals = new Dictionary<string, AnimationClip>();
        readonly Dictionary<string, AnimationClip> mOverrides = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                if (mOverrides.TryGetValue(name, out clip) && clip != null)
                {
                    return clip;
                }
                if (!mOriginals.TryGetValue(name, out clip))
                {
                    mOriginals[name] = clip = new AnimationClip { name = name };
                }
                return clip;
            }
            set
            {
                mOverrides[name] = value;
            }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get
            {
                AnimationClip overriding;
                return clip != null && mOverrides.TryGetValue(clip.name ?? "", out overriding) && overriding != null ? overriding : clip;
            }
            set
            {
                if (clip != null)
                {
                    mOverrides[clip.name ?? ""] = value;
                }
            }
        }
    }
}
