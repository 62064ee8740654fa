// The engine's part of the start: steps frames, feeds input, and runs the typed commands on the scene's objects.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Play
{
    /// <summary>
    /// Drives the engine from typed text: Start builds scene 0, and Run turns each command line
    /// into engine steps, input changes or reflection on scene objects. Errors are thrown as
    /// ArgumentException or parse exceptions for the caller to report.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Each stepped frame advances the engine by one sixtieth of a second, so "frames 60" runs
        /// one second of game time.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        /// <summary>
        /// Lets Member, Set and Call reach public and non-public members, instance and static,
        /// including inherited public and protected statics through FlattenHierarchy.
        /// </summary>
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        /// <summary>
        /// Numbers always parse with '.' as the decimal point, whatever the machine's culture, so
        /// "1.5" is one and a half everywhere.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // Registers the project's layers and the build list, then loads scene 0 as a built player does.
        public void Start()
        {
            // The "load 0" command reaches this method too, so every restart repeats the same
            // reset, layer and build-list registration, and load of scene 0.
            Engine.Reset();
            Scenes.RegisterLayers();
            Scenes.RegisterBuildList();
            SceneManager.Load(Scenes.Splash);
        }

        /// <summary>
        /// Steps exactly n fixed frames; zero or a negative n steps nothing.
        /// </summary>
        public void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(FrameTime); }

        public void Run(string line)
        {
            // Everything after a '#' is a comment, so "move Player 3 2 # up" becomes the words
            // move, Player, 3, 2.
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            // A null separator splits on any whitespace, and empty entries are dropped, so runs of
            // spaces or tabs count as one break.
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank and comment-only lines do nothing. A command missing its words throws an index
            // error instead.
            if (w.Length == 0) return;
            switch (w[0])
            {
                case "frames": Frames(int.Parse(w[1])); break;
                case "load": if (w[1] != "0") throw new ArgumentException("only the game's own code changes scenes: load 0 restarts the player"); Start(); break;
                // The first word may list several types joined by '+', each resolved by Type,
                // followed by the name and then x and y.
                case "spawn": Spawn(w[1].Split('+').Select(Type).ToArray(), w[2], F(w[3]), F(w[4])); break;
                // The remaining words are joined again with single spaces, so a value may contain
                // spaces, but runs of spaces shrink to one.
                case "set": Set(w[1], string.Join(" ", w.Skip(2))); break;
                case "call": Console.WriteLine("> " + Describe(Call(w[1], w.Skip(2).ToArray()))); break;
                case "print": Console.WriteLine(w[1] + " = " + Describe(Get(w[1]))); break;
                // Only x and y change; the object keeps its z.
                case "move": Find(w[1]).transform.position = new Vector3(F(w[2]), F(w[3]), Find(w[1]).transform.position.z); break;
                case "drag": Drag(F(w[1]), F(w[2]), F(w[3]), F(w[4])); break;
                // A click is a drag of zero length: pressed at one point over eleven frames, then
                // released.
                case "click": Drag(F(w[1]), F(w[2]), F(w[1]), F(w[2])); break;
                case "button": Press(p => Input.SetButton(w[1], p)); break;
                // The key name must match a KeyCode member exactly, because Enum.Parse here is
                // case-sensitive.
                case "key": Press(p => Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), p)); break;
                // Unlike button and key, an axis value stays set until another axis command
                // changes it.
                case "axis": Input.SetAxis(w[1], F(w[2])); break;
                case "scene": Console.WriteLine("scene " + SceneManager.GetActiveScene().buildIndex + " " + SceneManager.GetActiveScene().name); break;
                // Only root objects are listed here; Tree prints each root's children beneath it.
                case "objects": foreach (GameObject g in Engine.Objects.Where(o => o.transform.parent == null)) Console.WriteLine(Tree(g, "")); break;
                default: throw new ArgumentException("unknown command " + w[0]);
            }
        }

        static float F(string s) { return float.Parse(s, Inv); }

        static string Tree(GameObject g, string indent)
        {
            // Skip(1) drops the first component, which is always the object's Transform. Inactive
            // is marked from activeSelf only, so a child of an inactive parent still shows as
            // active.
            string s = indent + g.name + (g.activeSelf ? "" : " (inactive)") + " [" + string.Join(", ", g.GetComponents<Component>().Skip(1).Select(c => c.GetType().Name)) + "]";
            // The tree is printed depth first, with each level indented two more spaces.
            foreach (Transform c in g.transform) s += "\n" + Tree(c.gameObject, indent + "  ");
            return s;
        }

        /// <summary>
        /// Holds the input for one frame, then releases it for one frame, so each press costs two
        /// frames.
        /// </summary>
        static void Press(Action<bool> set)
        {
            set(true);
            Engine.Step(FrameTime);
            set(false);
            Engine.Step(FrameTime);
        }

        // A mouse drag in world units: press at the start, move over a few frames, release at the end.
        void Drag(float x1, float y1, float x2, float y2)
        {
            // Ten steps give eleven positions at t = 0, 0.1, … 1. For "drag 0 0 5 0" the mouse
            // visits x = 0, 0.5, … 5.
            const int steps = 10;
            for (int i = 0; i <= steps; i++)
            {
                Input.mousePosition = ToScreen(Vector3.Lerp(new Vector3(x1, y1), new Vector3(x2, y2), i / (float)steps));
                // The button goes down only after the first position is set, so the press
                // registers at the start point.
                if (i == 0) Input.SetMouseButton(0, true);
                Engine.Step(FrameTime);
            }
            // The release gets a frame of its own, so a drag takes twelve frames in all.
            Input.SetMouseButton(0, false);
            Engine.Step(FrameTime);
        }

        static Vector3 ToScreen(Vector2 world)
        {
            Camera cam = Camera.main;
            // With no main camera, world coordinates pass through unchanged as screen coordinates,
            // with z = 0.
            return cam != null ? cam.WorldToScreenPoint(world) : (Vector3)world;
        }

        public static Type Type(string name)
        {
            // The game's assembly is searched before the engine's. The match is on the short name
            // only, so a game type hides an engine type of the same name.
            foreach (Assembly a in new[] { typeof(GameMan).Assembly, typeof(GameObject).Assembly })
            {
                Type t = a.GetTypes().FirstOrDefault(x => x.Name == name);
                if (t != null) return t;
            }
            throw new ArgumentException("no type " + name);
        }

        // Objects by name, or by path Parent/Child; inactive ones too.
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            // The first segment may match any object in the engine's list, not only roots. Each
            // later segment is looked up among the direct children of the previous one, so
            // "HUD/Credits" finds Credits under the first object named HUD.
            GameObject g = Engine.Objects.FirstOrDefault(o => o.name == path[0]) ?? throw new ArgumentException("no object " + path[0]);
            foreach (string p in path.Skip(1)) g = (g.transform.Find(p) ?? throw new ArgumentException("no child " + p)).gameObject;
            return g;
        }

        // Places a level object as a scene would hold it: each empty inspector reference gets a placeholder child of its type.
        // Type1+Type2 places several components on the one object (e.g. the collider a hazard's object holds);
        // Parent/name places it as a child of Parent, at local x y (under an inactive parent it wakes when the parent is activated).
        public static GameObject Spawn(Type type, string name, float x, float y) { return Spawn(new[] { type }, name, x, y); }

        public static GameObject Spawn(Type[] types, string name, float x, float y)
        {
            // Construction runs between BeginBatch and EndBatch, and the finally block calls
            // EndBatch even when a step throws.
            Engine.BeginBatch();
            // The name is split at its last slash: "Finale/Door" gives parent "Finale" and object
            // "Door". A slash at position 0 gives no parent.
            int slash = name.LastIndexOf('/');
            GameObject g = new GameObject(name.Substring(slash + 1));
            try
            {
                // Passing false keeps local coordinates, so x and y are measured from the parent.
                if (slash > 0) g.transform.SetParent(Find(name.Substring(0, slash)).transform, false);
                g.transform.localPosition = new Vector3(x, y, 0f);
                // A component already on the object is reused, not added twice, and each one gets
                // placeholders for its empty references.
                foreach (Type type in types) Scenes.FillReferences(g.GetComponent(type) ?? g.AddComponent(type));
                if (g.GetComponent<FinaleBeh>() is FinaleBeh finale) Scenes.FinaleParts(finale);
            }
            catch { UnityEngine.Object.DestroyImmediate(g); throw; }
            finally { Engine.EndBatch(); }
            // On failure, the catch destroys the half-built object before rethrowing, so nothing
            // partial stays in the scene.
            return g;
        }

        // name.Type.member[.member...]: the object, its component of that type (or "GameObject"), then members.
        object Target(string path, out string last)
        {
            // "Player.PlayerBeh.flingSpeed" resolves to the PlayerBeh component with last =
            // "flingSpeed". "Player.PlayerBeh" resolves to the component itself with last = null.
            string[] parts = path.Split('.');
            GameObject g = Find(parts[0]);
            object target = parts[1] == "GameObject" ? g : (object)g.GetComponent(Type(parts[1])) ?? throw new ArgumentException(parts[0] + " has no " + parts[1]);
            // Each middle segment is read through Member, so a value-type member here yields a
            // boxed copy. Set writes such copies back.
            for (int i = 2; i < parts.Length - 1; i++) target = Member(target, parts[i]);
            last = parts.Length > 2 ? parts[parts.Length - 1] : null;
            return target;
        }

        object Get(string path)
        {
            object target = Target(path, out string last);
            return last == null ? target : Member(target, last);
        }

        static object Member(object target, string name)
        {
            // A numeric segment indexes into lists and arrays, so "HUD.HUDMan.tbTexts.0" reads the
            // first text. Fields are tried before properties.
            if (target is IList list && int.TryParse(name, out int index)) return list[index];
            Type t = target.GetType();
            FieldInfo f = t.GetField(name, Members);
            if (f != null) return f.GetValue(target);
            PropertyInfo p = t.GetProperty(name, Members);
            if (p != null) return p.GetValue(target);
            throw new ArgumentException(t.Name + " has no member " + name);
        }

        // value: the typed text, or the changed copy of a struct member that goes back to its holder.
        void Set(string path, object value)
        {
            object target = Target(path, out string last);
            FieldInfo f = target.GetType().GetField(last, Members);
            if (f != null)
            {
                // The object the field referenced before the write is remembered, so its
                // placeholder can be removed afterwards.
                GameObject held = Held(f.GetValue(target));
                f.SetValue(target, value is string s ? Parse(s, f.FieldType) : value);
                // The placeholder the scene gave this reference goes with it (a solid collider left there would block the level).
                if (held && target is Component owner && held.name == last && held.transform.parent == owner.transform && held != Held(f.GetValue(target)))
                    UnityEngine.Object.DestroyImmediate(held);
            }
            else
            {
                PropertyInfo p = target.GetType().GetProperty(last, Members) ?? throw new ArgumentException("no member " + last);
                p.SetValue(target, value is string t ? Parse(t, p.PropertyType) : value);
            }
            // For "Player.GameObject.transform.position.x", the target is a boxed copy of
            // position. After x changes, the copy is set back through "…transform.position".
            if (target.GetType().IsValueType) Set(path.Substring(0, path.LastIndexOf('.')), target);
        }

        /// <summary>
        /// Yields the GameObject itself, the GameObject that holds a component, or null for
        /// anything else.
        /// </summary>
        static GameObject Held(object o) { return o as GameObject ?? (o as Component)?.gameObject; }

        object Call(string path, string[] args)
        {
            object target = Target(path, out string last);
            // The first method with this name and argument count wins. Overloads that differ only
            // by parameter types cannot be picked.
            MethodInfo m = target.GetType().GetMethods(Members).FirstOrDefault(x => x.Name == last && x.GetParameters().Length == args.Length)
                ?? throw new ArgumentException("no method " + last + " with " + args.Length + " arguments");
            object[] values = m.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray();
            object result = m.Invoke(target, values);
            // A returned IEnumerator is started as a coroutine on the target, so calling a
            // coroutine method actually runs it.
            if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return result;
        }

        // Values as typed: numbers, bools, strings, x,y[,z] vectors, r,g,b[,a] colours, enums, objects by name, arrays split by ';'.
        public static object Parse(string s, Type type)
        {
            // The order of tests matters: a string parameter receives the literal text, even
            // "null", because strings are checked before the "null" test.
            if (type == typeof(string)) return s;
            if (type == typeof(int)) return int.Parse(s, Inv);
            if (type == typeof(float)) return F(s);
            if (type == typeof(double)) return double.Parse(s, Inv);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsEnum) return Enum.Parse(type, s);
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                float[] v = s.Split(',').Select(F).ToArray();
                // "1,2" becomes (1, 2, 0). As a Vector2 it keeps (1, 2).
                Vector3 r = new Vector3(v[0], v[1], v.Length > 2 ? v[2] : 0f);
                return type == typeof(Vector2) ? (object)(Vector2)r : r;
            }
            if (type == typeof(Color))
            {
                float[] c = s.Split(',').Select(F).ToArray();
                // Alpha defaults to 1 when only r,g,b are given.
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }
            if (type == typeof(LayerMask)) return (LayerMask)int.Parse(s, Inv);
            if (type.IsArray)
            {
                // Empty text gives an empty array. "A;B" for a GameObject[] finds each object
                // through the recursive Parse.
                string[] items = s.Length == 0 ? new string[0] : s.Split(';');
                Array arr = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Parse(items[i], type.GetElementType()), i);
                return arr;
            }
            if (s == "null") return null;
            if (type == typeof(GameObject)) return Find(s);
            if (typeof(Component).IsAssignableFrom(type)) return Find(s).GetComponent(type) ?? throw new ArgumentException(s + " has no " + type.Name);
            // Any other asset type that Scenes.Asset knows gets a new blank asset named by the
            // text.
            if (Scenes.Asset(type, s) is UnityEngine.Object asset) return asset;
            throw new ArgumentException("can't set a " + type.Name);
        }

        static string Describe(object o)
        {
            // A destroyed Unity object compares false, so it prints as "null".
            if (o == null || (o is UnityEngine.Object u && !u)) return "null";
            if (o is string s) return s;
            // Strings are caught first because they are enumerable too. A Transform enumerates its
            // children, so it prints through ToString instead.
            if (o is IEnumerable e && !(o is Transform)) return "[" + string.Join(", ", e.Cast<object>().Select(Describe)) + "]";
            // At most three decimals: 0.016666 prints as "0.017".
            if (o is float f) return f.ToString("0.###", Inv);
            return o.ToString();
        }
    }
}
