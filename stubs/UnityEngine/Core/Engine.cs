// Stand-in for the Unity player loop (Unity engine): the host steps frames; this runs the lifecycle messages,
// FixedUpdate and physics, Update, coroutines, Invoke, LateUpdate, end-of-frame destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int batchDepth;

        // Called once per fixed step after FixedUpdate (the physics stand-in hooks in here, from a module initializer).
        public static event Action<float> FixedStep;
        // Called once per frame before Update (stand-ins that advance by themselves hook in here).
        public static event Action<float> FrameStep;

        class InvokeEntry { public MonoBehaviour target; public string method; public float time, repeat; }

        public static IReadOnlyList<GameObject> Objects => objects.Where(g => !g.destroyed).ToList();

        internal static void Register(GameObject go) { objects.Add(go); }

        // While a batch is open (a scene being built, an object being cloned or spawned) Awake and OnEnable wait,
        // so that every object of the batch exists before any of them wakes, as when Unity loads a scene.
        public static void BeginBatch() { batchDepth++; }
        public static void EndBatch()
        {
            if (--batchDepth > 0) return;
            while (pendingAwake.Count > 0)
            {
                MonoBehaviour[] wake = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (MonoBehaviour mb in wake) Wake(mb);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy)
            {
                if (batchDepth > 0) pendingAwake.Add(mb); else Wake(mb);
            }
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Invoke(mb, "Awake", null, false);
            }
            if (mb.enabled && !mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Invoke(mb, "OnEnable", null, false);
            }
        }

        static void Sleep(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Invoke(mb, "OnDisable", null, false);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) { if (batchDepth > 0 && !mb.awoken) pendingAwake.Add(mb); else Wake(mb); }
            else Sleep(mb);
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject g in go.SelfAndDescendants(true).ToArray())
            {
                if (g != go && !g.activeSelf) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                    if (now) { if (batchDepth > 0) pendingAwake.Add(mb); else Wake(mb); }
                    else { Sleep(mb); foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop(); }
                }
            }
        }

        // Finds a message method by name on the type or its bases, private ones too.
        internal static bool Invoke(MonoBehaviour mb, string name, object arg, bool passArg)
        {
            Type type = mb.GetType();
            bool withArg = passArg && arg != null;
            if (!methods.TryGetValue((type, name + withArg), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderByDescending(x => x.GetParameters().Length == (withArg ? 1 : 0)).FirstOrDefault();
                methods[(type, name + withArg)] = m;
            }
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
            try
            {
                if (m.Invoke(mb, args) is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = mb, method = method, time = Time.time + time, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method) { invokes.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method)); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
                invokes.RemoveAll(i => i.target.gameObject == go);
            }
            else if (obj is Component comp)
            {
                // Destroying a Transform silently does nothing here; Unity logs an error that it
                // cannot be destroyed.
                if (comp is Transform) return;
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Sleep(mb);
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Stop();
                invokes.RemoveAll(i => i.target == (object)mb);
                if (mb.awoken) Invoke(mb, "OnDestroy", null, false);
            }
            c.destroyed = true;
        }

        // One frame of the player loop, of dt seconds of real time.
        public static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            foreach (MonoBehaviour mb in Behaviours()) if (!mb.started) { mb.started = true; Invoke(mb, "Start", null, false); }

            // Unlike Unity, dt is not capped by a maximum delta time, so one long frame runs every
            // fixed step it spans: for example, dt 1 with fixedDeltaTime 0.02 runs about 50
            // FixedUpdate and physics passes before Update.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                float saved = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Behaviours()) if (mb.started) Invoke(mb, "FixedUpdate", null, false);
                FixedStep?.Invoke(Time.fixedDeltaTime);
                RunCoroutines(Coroutine.Wait.Fixed);
                Time.deltaTime = saved;
            }

            FrameStep?.Invoke(Time.deltaTime);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started) Invoke(mb, "Update", null, false);
            RunCoroutines(Coroutine.Wait.Frame);
            foreach (InvokeEntry e in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                if (e.repeat > 0f) e.time += e.repeat; else invokes.Remove(e);
                if (!e.target.destroyed) Invoke(e.target, e.method, null, false);
            }
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started) Invoke(mb, "LateUpdate", null, false);
            RunCoroutines(Coroutine.Wait.EndOfFrame);

            foreach (KeyValuePair<Object, float> d in pendingDestroy.Where(p => p.Value <= Time.time).ToArray())
            {
                pendingDestroy.Remove(d);
                DestroyNow(d.Key);
            }
            Input.EndFrame();
            SceneManager.EndFrame();
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && mb.awoken && !mb.destroyed) list.Add(mb);
            }
            return list;
        }

        static void RunCoroutines(Coroutine.Wait phase)
        {
            List<Coroutine> ready = new List<Coroutine>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        foreach (Coroutine co in mb.coroutines) if (co.Ready(phase)) ready.Add(co);
            foreach (Coroutine co in ready) if (!co.Done) co.Step();
        }

        // Unloads the objects of the old scene (all but those kept by DontDestroyOnLoad).
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            pendingDestroy.RemoveAll(p => p.Key.destroyed);
        }

        // Clears every object, as a fresh start of the player (the host and tests call it).
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); pendingAwake.Clear(); pendingDestroy.Clear(); invokes.Clear();
            batchDepth = 0;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
        }

        // Instantiate: clones the object's hierarchy and its components' fields, references inside the clone remapped.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            BeginBatch();
            GameObject copy = CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (parent == null || position.HasValue)
            {
                copy.transform.position = position ?? source.transform.position;
                copy.transform.rotation = rotation ?? source.transform.rotation;
            }
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Value is MonoBehaviour mb && mb.gameObject.activeInHierarchy) pendingAwake.Add(mb);
            EndBatch();
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (source.transform is RectTransform srt)
            {
                copy.AddComponentInternal(typeof(RectTransform));
                RectTransform crt = (RectTransform)copy.transform;
                crt.sizeDelta = srt.sizeDelta; crt.anchorMin = srt.anchorMin; crt.anchorMax = srt.anchorMax; crt.pivot = srt.pivot;
            }
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                Component cc = copy.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).enabledRaw = b.enabled;
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                GameObject childCopy = CloneHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            copy.SetActiveRaw(source.activeSelf);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool own = t.Assembly != typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    // Unlike Unity, a field's type is not checked for being serializable, so
                    // fields that Unity would leave at their initializer in the clone are copied
                    // here too.
                    if (own && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array arr)
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Other values, including plain class instances and dictionaries, end up shared by
            // reference between the original and the clone; Unity instead deep-copies fields of
            // [Serializable] classes and does not copy fields of types it cannot serialize.
            return value;
        }
    }
}
