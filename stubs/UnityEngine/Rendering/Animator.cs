// Stand-in for UnityEngine.Animator, AnimatorStateInfo, legacy Animation, AnimationState and AnimationClip (Unity engine):
// no clips and no transitions; the Animator keeps its parameters, triggers and the state each layer last Play()ed.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The Animator records, per layer, the state last played and when it was played, and works out
    /// normalizedTime from Time.time and speed on each query. Animation only hands out
    /// AnimationState records and a playing flag.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public int shortNameHash => name == null ? 0 : Animator.StringToHash(name);
        public bool IsName(string stateName) { return name != null && (name == stateName || stateName.EndsWith("." + name)); }
    }

    public class Animator : Behaviour
    {
        class LayerState { public string name; public float time0, at; }

        // The state every layer is in before anything is played (this project's controllers start in "Idle").
        public string entryState = "Idle";
        float speedValue = 1f;
        readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly HashSet<string> triggers = new HashSet<string>();
        // Every trigger set, in order (for the host and tests).
        public readonly List<string> triggerLog = new List<string>();

        public static int StringToHash(string name)
        {
            unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
        }

        public float speed
        {
            get { return speedValue; }
            set { foreach (int l in new List<int>(layers.Keys)) Rebase(l); speedValue = value; }
        }

        LayerState Layer(int layer)
        {
            if (layer < 0) layer = 0;
            if (!layers.TryGetValue(layer, out LayerState s)) layers[layer] = s = new LayerState { name = entryState, at = Time.time };
            return s;
        }
        float NormalizedTime(LayerState s) { return s.time0 + (Time.time - s.at) * speedValue; }
        void Rebase(int layer) { LayerState s = Layer(layer); s.time0 = NormalizedTime(s); s.at = Time.time; }

        /// <summary>
        /// Triggers stay set until ResetTrigger or Rebind, since no transition here consumes them
        /// as Unity's do.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(name); triggerLog.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            names[StringToHash(stateName)] = stateName;
            LayerState s = Layer(layer);
            s.name = stateName; s.time0 = normalizedTime; s.at = Time.time;
        }
        // A hash of 0 replays the current state at the given time.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            string name = stateNameHash == 0 ? Layer(layer).name : names.TryGetValue(stateNameHash, out string n) ? n : Layer(layer).name;
            Play(name, layer, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = Layer(layerIndex);
            names[StringToHash(s.name)] = s.name;
            // length is always 1 here, so normalizedTime counts seconds times speed. A state
            // played at time 2 with speed 1 reads 0.5 at time 2.5.
            return new AnimatorStateInfo { name = s.name, normalizedTime = NormalizedTime(s), length = 1f, speed = speedValue };
        }
        // There are no transitions, so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public void Rebind() { layers.Clear(); bools.Clear(); triggers.Clear(); }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public float time, speed = 1f, length = 1f;
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip;
        public bool isPlaying { get; private set; }

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out AnimationState s))
                    states[name] = s = new AnimationState { name = name, length = clip != null && clip.name == name ? clip.length : 1f };
                return s;
            }
        }

        /// <summary>
        /// isPlaying stays true after Play until Stop is called, and time never advances. Unity
        /// runs the clip and stops at its end unless it loops.
        /// </summary>
        public bool Play()
        {
            if (clip == null) return false;
            this[clip.name].time = 0f;
            isPlaying = true;
            return true;
        }
        public void Stop() { isPlaying = false; }
    }
}
