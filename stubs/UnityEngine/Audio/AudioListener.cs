// Stand-in for UnityEngine.AudioListener (Unity engine): the master volume and the global pause.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        static float masterVolume = 1f;
        public static float volume { get { return masterVolume; } set { masterVolume = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
    }
}
