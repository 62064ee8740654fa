// The game's scenes as the start builds them: the build list (0 splash, 1 main menu, 2 tutorial, 3–27 levels 1–25,
// 28 finale), the project's layers, and each scene's objects with their inspector references set; blank art.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Play
{
    public static partial class Scenes
    {
        public const int Splash = 0, MainMenu = 1, Tutorial = 2, Finale = 28;

        /// <summary>
        /// The index is the layer number. Nulls at 3, 6 and 7 leave those layers unnamed; Player is
        /// 8 and PlayerHit 16.
        /// </summary>
        public static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Player", "Pickable", "Checkpoint", "Deadly", "DeadlyTrigger", "Explosive", "IgnoreRigidBody", "Indestructible", "PlayerHit" };

        public static void RegisterLayers()
        {
            for (int i = 0; i < Layers.Length; i++) LayerMask.SetLayerName(i, Layers[i]);
        }

        public static void RegisterBuildList()
        {
            SceneManager.Register(Splash, "Splash", BuildSplash);
            SceneManager.Register(MainMenu, "MainMenu", BuildMainMenu);
            SceneManager.Register(Tutorial, "Tutorial", () => BuildLevel(Tutorial));
            // The loop variable is copied, so each lambda keeps its own index instead of the final
            // one. Index 3 is named "Level1".
            for (int i = Tutorial + 1; i < Finale; i++) { int index = i; SceneManager.Register(index, "Level" + (index - Tutorial), () => BuildLevel(index)); }
            SceneManager.Register(Finale, "Finale", () => BuildLevel(Finale));
        }

        // Each empty inspector reference to an engine part gets a placeholder child of that type; a reference to one of the
        // game's own behaviours stays empty (null), as in Unity, until the scene or `set` gives it.
        public static void FillReferences(Component c)
        {
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only fields Unity serializes: public ones, or ones marked SerializeField.
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                // A null array becomes empty and a null string becomes "", so scripts never meet
                // null there.
                if (f.GetValue(c) == null && f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                if (f.GetValue(c) == null && f.FieldType == typeof(string)) f.SetValue(c, "");
                // A destroyed reference tests false and is filled again.
                if (f.GetCustomAttribute<HideInInspector>() != null || f.GetValue(c) as UnityEngine.Object) continue;
                if (f.FieldType == typeof(GameObject)) f.SetValue(c, Placeholder(c.gameObject, f.Name));
                else if (f.FieldType == typeof(Transform)) f.SetValue(c, Placeholder(c.gameObject, f.Name).transform);
                else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.FieldType.Assembly != typeof(GameMan).Assembly)
                {
                    GameObject g = Placeholder(c.gameObject, f.Name);
                    f.SetValue(c, g.GetComponent(f.FieldType) ?? g.AddComponent(f.FieldType));
                }
                else if (Asset(f.FieldType, f.Name) is UnityEngine.Object asset) f.SetValue(c, asset);
            }
        }

        // One of the game's own behaviours that a scene holds for another: a placeholder child of the owner, its references filled.
        public static T Part<T>(Component owner, string name) where T : Component
        {
            T c = Placeholder(owner.gameObject, name).AddComponent<T>();
            FillReferences(c);
            return c;
        }

        // Blank art and silent sound for an asset reference.
        public static UnityEngine.Object Asset(Type type, string name)
        {
            if (type == typeof(AudioClip)) return new AudioClip(name);
            if (type == typeof(Sprite)) return new Sprite { name = name };
            if (type == typeof(Material)) return new Material { name = name };
            if (type == typeof(AnimationClip)) return new AnimationClip { name = name };
            if (type == typeof(PhysicsMaterial2D)) return new PhysicsMaterial2D(name);
            return null;
        }

        public static GameObject MainCamera(float x, float y)
        {
            GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
            // z -10 puts the camera in front of the z 0 plane. Size 10 shows 20 world units from
            // top to bottom.
            cam.transform.position = new Vector3(x, y, -10f);
            Camera c = cam.AddComponent<Camera>();
            c.orthographic = true;
            c.orthographicSize = 10f;
            cam.AddComponent<AudioSource>();
            return cam;
        }

        // A manager object, named and tagged as the scripts look it up, its inspector references filled.
        static T Manager<T>(string name) where T : Component
        {
            // The tag equals the name.
            T c = new GameObject(name) { tag = name }.AddComponent<T>();
            FillReferences(c);
            return c;
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        static void BuildSplash()
        {
            MainCamera(0f, 0f);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            GameObject splash = new GameObject("Splash");
            FillReferences(splash.AddComponent<LoadNextLevelAfterTime>());
            splash.AddComponent<SplashScreenBeh>();
            FillReferences(splash.AddComponent<SplashScreenAnimationHelper>());
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent.transform, false);
            return g;
        }

        // A placeholder object holds what art usually holds: a blank sprite, a canvas group, particles, an animator.
        static GameObject Placeholder(GameObject parent, string name)
        {
            GameObject g = Child(parent, name);
            // A child of a UI object gets a RectTransform too.
            if (parent.transform is RectTransform) g.AddComponent<RectTransform>();
            g.AddComponent<SpriteRenderer>().sprite = new Sprite { name = name };
            g.AddComponent<CanvasGroup>();
            g.AddComponent<ParticleSystem>();
            g.AddComponent<Animator>();
            return g;
        }
    }
}
