// Stand-in for UnityEngine.Time (Unity engine): advanced by Engine.Step with the host's fixed frame step.
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        /// <summary>
        /// Unity's Time has no reset; this puts every value back to its startup default.
        /// </summary>
        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = fixedTime = 0f;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }
}
