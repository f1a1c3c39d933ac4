// Stand-in for UnityEngine.Video.VideoPlayer, VideoAspectRatio, VideoAudioOutputMode and VideoRenderMode (Unity engine): see README.md.
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoAspectRatio
    {
        Stretch = 5
    }

    public enum VideoAudioOutputMode
    {
        None = 0
    }

    public enum VideoRenderMode
    {
        CameraNearPlane = 1
    }

    // The video is not had: Prepare completes on the next frame; Play plays an existing file
    // for PlayDuration seconds and a missing one not at all (Unity would report an error and
    // never complete the preparation; completing it lets the callers go on).
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        // Stand-in only: how long an existing file plays (the file's own length is not read).
        public static float PlayDuration { get; set; } = 1f;

        bool mPreparing;
        float mPrepareTime;
        float mPlayedTime;

        public string url { get; set; }
        public Camera targetCamera { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isPlaying { get; private set; }

        public event EventHandler prepareCompleted;

        internal static void Clear()
        {
            PlayDuration = 1f;
        }

        public void Prepare()
        {
            mPreparing = true;
            mPrepareTime = Time.time;
        }

        public void Play()
        {
            mPreparing = false;
            mPlayedTime = 0f;
            isPlaying = File.Exists(url);
        }

        public void Stop()
        {
            mPreparing = false;
            isPlaying = false;
        }

        internal override void OnEngineUpdate()
        {
            if (mPreparing)
            {
                if (Time.time > mPrepareTime)
                {
                    mPreparing = false;
                    prepareCompleted?.Invoke(this);
                }
            }
            else if (isPlaying)
            {
                mPlayedTime += Time.deltaTime;
                if (mPlayedTime >= PlayDuration)
                {
                    isPlaying = false;
                }
            }
        }
    }
}
