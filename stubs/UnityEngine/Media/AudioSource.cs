// Stand-in for UnityEngine.AudioSource, AudioBehaviour, AudioListener and AudioRolloffMode (Unity engine): see README.md.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioBehaviour : Behaviour
    {
    }

    public sealed class AudioListener : AudioBehaviour
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    // No sound comes out: a playing source only advances its time each frame until the clip's end.
    public sealed class AudioSource : AudioBehaviour
    {
        bool mPlaying;
        bool mPaused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        /// <summary>
        /// Read-only here, while in Unity setting time seeks within the clip.
        /// </summary>
        public float time { get; private set; }
        public bool isPlaying { get { return mPlaying && !mPaused; } }

        public void Play()
        {
            mPlaying = clip != null;
            mPaused = false;
            time = 0f;
        }

        public void Stop()
        {
            mPlaying = false;
            mPaused = false;
            time = 0f;
        }

        public void Pause()
        {
            mPaused = mPlaying;
        }

        public void UnPause()
        {
            mPaused = false;
        }

        /// <summary>
        /// Does nothing here, while Unity plays the clip once alongside the source's own clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        internal override void OnEngineEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        internal override void OnEngineDisable()
        {
            Stop();
        }

        internal override void OnEngineUpdate()
        {
            if (!mPlaying || mPaused)
            {
                return;
            }
            if (clip == null)
            {
                Stop();
                return;
            }
            // A negative pitch still moves time forward here, while Unity plays the clip
            // backwards.
            time += Time.deltaTime * Math.Abs(pitch);
            if (time >= clip.length)
            {
                if (loop && clip.length > 0f)
                {
                    time %= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
