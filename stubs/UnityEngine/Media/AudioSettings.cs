// Stand-in for UnityEngine.AudioSettings, AudioConfiguration and AudioSpeakerMode (Unity engine): see README.md.
namespace UnityEngine
{
    public enum AudioSpeakerMode
    {
        Stereo = 2
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
    }

    public sealed class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);

        static AudioConfiguration sConfiguration = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo };

        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;

        /// <summary>
        /// Always Stereo in this stub, while Unity reports what the output device supports.
        /// </summary>
        public static AudioSpeakerMode driverCapabilities { get { return AudioSpeakerMode.Stereo; } }

        public static AudioConfiguration GetConfiguration()
        {
            return sConfiguration;
        }

        // As in Unity, a reset raises OnAudioConfigurationChanged with deviceWasChanged false.
        public static bool Reset(AudioConfiguration config)
        {
            sConfiguration = config;
            OnAudioConfigurationChanged?.Invoke(false);
            return true;
        }
    }
}
