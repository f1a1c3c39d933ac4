// Stand-in for UnityEngine.Audio.AudioMixer, AudioMixerGroup and AudioMixerSnapshot (Unity engine): see README.md.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            mFloats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return mFloats.TryGetValue(name, out value);
        }
    }

    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        // Stand-in only: the snapshot last transitioned to, so that a test can see it.
        public static AudioMixerSnapshot current { get; private set; }

        public void TransitionTo(float timeToReach)
        {
            current = this;
        }
    }
}
