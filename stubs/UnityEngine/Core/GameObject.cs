// Stand-in for UnityEngine.GameObject (Unity engine): components, tag, layer, activity, messages, lookups by tag.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        bool activeSelfFlag = true;

        /// <summary>
        /// Any string is accepted; Unity rejects a tag that is not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any value is accepted; Unity rejects a layer outside 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform));
            Engine.Register(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            Engine.ActivityChanged(this, was);
        }

        internal void SetActiveRaw(bool value) { activeSelfFlag = value; }
        public bool CompareTag(string t) { return tag == t; }

        internal Component AddComponentInternal(Type type)
        {
            Component c;
            if (type == typeof(RectTransform) && components.Count > 0 && components[0].GetType() == typeof(Transform))
            {
                RectTransform rt = new RectTransform();
                rt.CopyFrom((Transform)components[0]);
                components[0] = rt;
                rt.Attach(this);
                return rt;
            }
            c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AddComponentInternal(type);
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (c is RectTransform) return transform;
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // Messages as Unity sends them: by name, private and inherited methods too, to every behaviour of the object.
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) received |= Engine.Invoke(mb, methodName, value, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in SelfAndDescendants(false).ToArray())
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !c.destroyed) received |= Engine.Invoke(mb, methodName, parameter, true);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            // The name must match exactly, so a path such as "Parent/Child", which Unity's Find
            // resolves through the hierarchy, finds nothing here.
            return Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag simply finds nothing here; Unity throws.
            return Engine.Objects.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.Objects.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }
    }
}
