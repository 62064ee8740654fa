// Stand-in for UnityEngine.AudioClip (Unity engine): a silent clip with a name and a length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Unity's AudioClip has no public constructor.
        /// </summary>
        public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
        public float length { get; }
    }
}
