// Stand-in for UnityEngine.SceneManagement (Unity engine): the build list that the host registers, scene loads
// (the old scene's objects destroyed, the new one built), async loads with allowSceneActivation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool allowSceneActivation = true;
        public bool isDone { get; internal set; }
        public float progress => isDone ? 1f : 0.9f;
        internal int sceneIndex;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int index;
        internal Scene(int index) { this.index = index; }
        public int buildIndex => index;
        public string name => SceneManager.NameOf(index);
    }

    public static class SceneManager
    {
        static readonly SortedDictionary<int, (string name, Action build)> buildList = new SortedDictionary<int, (string, Action)>();
        internal static int activeIndex = -1;
        static AsyncOperation pending;

        // Host: registers a scene of the build list, with the code that builds its objects.
        public static void Register(int index, string name, Action build) { buildList[index] = (name, build); }

        internal static string NameOf(int index) { return buildList.TryGetValue(index, out var s) ? s.name : ""; }
        public static int sceneCountInBuildSettings => buildList.Count;
        public static Scene GetActiveScene() { return new Scene(activeIndex); }

        static int IndexOf(string name)
        {
            foreach (var pair in buildList) if (pair.Value.name == name) return pair.Key;
            throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }

        public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex); }
        public static void LoadScene(string sceneName) { LoadScene(IndexOf(sceneName)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(IndexOf(sceneName)); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (!buildList.ContainsKey(sceneBuildIndex))
                throw new ArgumentException("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
            pending = new AsyncOperation { sceneIndex = sceneBuildIndex };
            return pending;
        }

        // A load asked for during a frame completes at its end, as Unity's does by the next frame.
        internal static void EndFrame()
        {
            if (pending == null || !pending.allowSceneActivation) return;
            AsyncOperation op = pending;
            pending = null;
            Load(op.sceneIndex);
            op.isDone = true;
        }

        // Host: loads a scene at once (the first scene, as a built player does at its start).
        public static void Load(int index)
        {
            Engine.UnloadScene();
            activeIndex = index;
            Debug.Log("[scene] loaded " + index + " " + NameOf(index));
            Engine.BeginBatch();
            try { buildList[index].build(); }
            finally { Engine.EndBatch(); }
        }

        internal static void Reset()
        {
            activeIndex = -1; pending = null;
        }
    }
}
