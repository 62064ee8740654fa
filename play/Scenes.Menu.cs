// The main menu scene (build index 1) as the start builds it: the managers (objects named as the tags the
// scripts look them up by), the HUD with a tile per level (Tile0 = tutorial .. Tile26 = finale), and the scenery.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    public static partial class Scenes
    {
        // Dev times in seconds, index = level number (0 unused).
        static readonly float[] DevTimes = { 0f, 12f, 15f, 18f, 20f, 22f, 25f, 24f, 28f, 30f, 27f, 32f, 35f, 33f, 38f,
            40f, 36f, 42f, 45f, 44f, 48f, 50f, 47f, 55f, 58f, 62f };

        // Level names, index = level number (0 = the tutorial, shown as "Introduction").
        static readonly string[] LevelNames = { "Introduction", "First Steps", "The Lab", "Crush Hour", "Sawmill", "Laser Show",
            "Hot Stuff", "Minefield", "Incoming", "Live Wire", "Squeeze", "Acid Bath", "Power Up", "Orb Keeper", "Tractor",
            "Beam Me Up", "Zero G", "Magnetism", "Boosters", "Steam", "Moving Parts", "The Tube", "Gauntlet", "Escape Plan",
            "The Core", "Breakout" };

        static void BuildMainMenu()
        {
            MainCamera(0f, 0f);
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // MenuMan first: its Awake initialises the other managers (found by tag) before their own Awake.
            MenuMan mm = Manager<MenuMan>("MenuManager");
            mm.devTimes = (float[])DevTimes.Clone();
            mm.starTimes = new float[DevTimes.Length];

            MenuHUDMan hud = Manager<MenuHUDMan>("MainMenuHudManager");
            hud.levelNames = (string[])LevelNames.Clone();
            hud.levelPanels = new LevelPanelBeh[Finale - Tutorial + 1];
            for (int i = 0; i < hud.levelPanels.Length; i++)
            {
                LevelPanelBeh tile = Add<LevelPanelBeh>(hud.levelSelect.gameObject, "Tile" + i);
                tile.gameObject.AddComponent<Button>();
                tile.lockedColor = new Color(0.5f, 0.5f, 0.5f, 1f);
                tile.unlockedColor = Color.white;
                FillReferences(tile);
                tile.reqStarsElement.SetActive(false); // shown only by SetRequiredStars
                hud.levelPanels[i] = tile;
            }
            OptionRanges(hud.sensitivitySlider, hud.thoughtBubbleSpeedSlider);

            Manager<OptionsMan>("OptionsManager");
            Manager<AudioMan>("AudioManager");
            Manager<ParticleMan>("ParticleManager");
            Manager<SocialMan>("SocialManager");
            Manager<AuthenticationCheckerForPopup>("AuthenticationChecker");

            // Scenery: a barrel to poke, the brain character, an orb, a crusher.
            GameObject barrel = new GameObject("Barrel");
            barrel.transform.position = new Vector3(4f, 2f, 0f);
            Rigidbody2D barrelBody = barrel.AddComponent<Rigidbody2D>();
            barrelBody.gravityScale = 0f; // it floats where the player sees it; a click nudges it and drag slows it again
            barrelBody.drag = 1f;
            barrel.AddComponent<CircleCollider2D>();
            barrel.AddComponent<MainMenuBarrelForceBeh>();
            GameObject character = new GameObject("MenuCharacter");
            character.AddComponent<Animator>();
            MainMenuCharAnimationMan chars = character.AddComponent<MainMenuCharAnimationMan>();
            chars.animNames = new[] { "Blink", "LookAround", "Wobble" };
            chars.weights = new[] { 3f, 2f, 1f };
            GameObject orb = new GameObject("MenuOrb");
            orb.AddComponent<Image>();
            orb.AddComponent<Animation>().clip = new AnimationClip { name = "OrbPulse" };
            MenuOrbAnimationBeh orbBeh = orb.AddComponent<MenuOrbAnimationBeh>();
            FillReferences(orbBeh);
            orbBeh.specialSprites = new[] { new Sprite { name = "special0" }, new Sprite { name = "special1" } };
            new GameObject("MenuCrusher").AddComponent<MenuCrusherBeh>();
        }

        // The options' sliders, in the menu and in a level: volumes keep 0–1, sensitivity and thought-bubble speed take 0.5–2.
        static void OptionRanges(Slider sensitivity, Slider thoughtBubbleSpeed)
        {
            sensitivity.minValue = thoughtBubbleSpeed.minValue = 0.5f;
            sensitivity.maxValue = thoughtBubbleSpeed.maxValue = 2f;
        }
    }
}
