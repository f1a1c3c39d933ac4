// Stand-in for UnityEngine.AudioClip and AudioClipLoadType (Unity engine): see README.md.
namespace UnityEngine
{
    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        Streaming = 2
    }

    public sealed class AudioClip : Object
    {
        // Stand-in only: the sound data is not had, so a clip is made from its name and length.
        public AudioClip(string name, float length, AudioClipLoadType loadType = AudioClipLoadType.DecompressOnLoad)
        {
            this.name = name;
            this.length = length;
            this.loadType = loadType;
        }

        public float length { get; }
        public AudioClipLoadType loadType { get; }
    }
}
