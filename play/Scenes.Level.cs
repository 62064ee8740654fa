// A level scene (build index 2–28) as the start builds it: managers by tag, the HUD, the player with its
// components, a checkpoint, the start marker and portals, an exit portal, the camera; blank art.
using System.Linq;
using UnityEngine;

namespace Play
{
    public static partial class Scenes
    {
        /// <summary>
        /// All four points sit at y = 1. The ground's top is at y = 0, so the player, radius 0.5,
        /// starts half a unit above it.
        /// </summary>
        public static readonly Vector2 MarkerPosition = new Vector2(-5f, 1f), StartPosition = new Vector2(0f, 1f), CheckpointPosition = new Vector2(15f, 1f), ExitPosition = new Vector2(40f, 1f);

        /// <summary>
        /// Builds every scene from the tutorial (index 2) to the finale (index 28). The index only
        /// changes the start point, the starting portal, the tutorial flag and the finale object.
        /// </summary>
        static void BuildLevel(int index)
        {
            GameObject gameManager = new GameObject("GameManager") { tag = "GameManager" };
            GameMan gm = gameManager.AddComponent<GameMan>();
            gameManager.AddComponent<PauseTimeScript>();
            // The camera starts centred on StartPosition.
            MainCamera(StartPosition.x, StartPosition.y);
            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            new GameObject("ProjectileParent") { tag = "ProjectileParent" };
            // The block is centred at (0, -1) and measures 200 by 2, so it spans x from -100 to
            // 100 and y from -2 to 0.
            Block("Ground", new Vector2(0f, -1f), new Vector2(200f, 2f));

            // The tutorial has no starting portal: its player begins at the StartMarker, where the levels hold their portal.
            Vector2 start = index == Tutorial ? StartPosition : MarkerPosition;
            GameObject marker = new GameObject("StartMarker") { tag = "StartMarker" };
            marker.transform.position = start;

            Manager<OptionsMan>("OptionsManager");
            Manager<AudioMan>("AudioManager");
            // Effect prefabs live outside the scene: not among the manager's children, which DestroyChildren clears at each respawn.
            foreach (Transform prefab in Manager<ParticleMan>("ParticleManager").transform.Cast<Transform>().ToArray()) prefab.SetParent(null);
            Hud();
            // The player is built after the HUD and managers and before the checkpoint and
            // portals. The finale step later looks the player up by tag.
            Player(start);

            TBEventController tbec = Manager<TBEventController>("TBEventController");
            // The thought bubble is a placeholder child of the controller, with its own references
            // filled. Each message list holds one line.
            tbec.tb = Part<ThoughtBubbleTrigger>(tbec, "tb");
            tbec.respawnMessages = new[] { "Back again." };
            tbec.acidDeathMessages = new[] { "That burns!" };
            tbec.fireDeathMessages = new[] { "Too hot!" };
            tbec.elecDeathMessages = new[] { "Shocking." };
            tbec.closeCallMessages = new[] { "Close one." };
            tbec.camDestMessages = new[] { "No more watching." };
            tbec.slimeDestMessages = new[] { "Sorry, slime." };
            tbec.energyPickupMessages = new[] { "Energy!" };

            GameObject checkpoint = new GameObject("Checkpoint") { tag = "Checkpoint" };
            checkpoint.transform.position = CheckpointPosition;
            // The checkpoint stands at x = 15, between the start at 0 and the exit at 40.
            FillReferences(checkpoint.AddComponent<CheckpointBeh>());

            if (index != Tutorial) gm.startingPortal = Portal("StartPortal", StartPosition);
            Portal("ExitPortal", ExitPosition);

            // FillReferences runs after startingPortal is set, and it leaves fields that already
            // hold an object as they are.
            FillReferences(gm);
            gm.isTutorial = index == Tutorial;
            gm.mainMenuLevelIndex = MainMenu;
            gm.objsToDisableOnStart = new GameObject[0];
            // Host.Spawn gives a FinaleBeh its parts through FinaleParts, which needs the player
            // already built.
            if (index == Finale) Host.Spawn(typeof(FinaleBeh), "Finale", 30f, 1f);
        }

        // The finale's parts as scene 28 holds them: the player's and the aliens' thought bubbles, the aliens' bubble UI,
        // markers along the way, the outro helper; FinaleBeh's steps are then called as its animation events call them.
        public static FinaleBeh FinaleParts(FinaleBeh f)
        {
            // The precondition is an object tagged Player. Its components supply the finale's
            // player references.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (f.GetComponent<Animator>() == null) f.gameObject.AddComponent<Animator>();
            f.playerAnimBeh = player.GetComponent<PlayerAnimationBeh>();
            f.playerAnim = player.GetComponent<Animator>();
            f.playerVisuals = player.GetComponent<PlayerBeh>().playerVisuals; // frozen: the player's own sprites go, its dead sprite shows
            f.deadSpriteRen = player.GetComponent<PlayerDeathMan>().dsr;
            f.parallaxEffect = Part<Parallaxing>(f, "parallaxEffect");
            f.reactorSwitch = Part<SwitchBeh>(f, "reactorSwitch");
            f.alienCP1 = Part<AlienBeh>(f, "alienCP1");
            f.alienCP2 = Part<AlienBeh>(f, "alienCP2");
            f.mainAlien1 = Part<AlienBeh>(f, "mainAlien1");
            f.mainAlien2 = Part<AlienBeh>(f, "mainAlien2");
            // The counts are 7, 6 and 5 bubbles: PlayerTB0 to PlayerTB6 carry "What was that
            // alarm? (0)" through "(6)". Each shows for 1 second.
            f.playerTBs = Bubbles(f, "PlayerTB", 7, "What was that alarm?");
            f.mainAlien1TBs = Bubbles(f, "Alien1TB", 6, "The specimen has escaped!");
            f.mainAlien2TBs = Bubbles(f, "Alien2TB", 5, "Freeze it!");
            f.alienCP1Message = "Power failure in the core.";
            f.alienCP2Message = "Send the guards.";
            foreach (AlienBeh a in new[] { f.alienCP1, f.alienCP2, f.mainAlien1, f.mainAlien2 })
            {
                // Each alien gets a left and a right text and bubble under its own object. The
                // cast relies on a UI text's object having a RectTransform.
                a.tbTexts = new[] { Add<TMPro.TextMeshProUGUI>(a.gameObject, "tbTextLeft"), Add<TMPro.TextMeshProUGUI>(a.gameObject, "tbTextRight") };
                a.tbTextRects = new[] { (RectTransform)a.tbTexts[0].transform, (RectTransform)a.tbTexts[1].transform };
                a.tbBubbleRects = new[] { Add<RectTransform>(a.gameObject, "tbBubbleLeft"), Add<RectTransform>(a.gameObject, "tbBubbleRight") };
                // The canvas groups come from the alien's own fields, filled as placeholders when
                // Part created it.
                a.tbBubbleCanvasGroups = new[] { a.tbLeftBubbleCanvasGroup, a.tbRightBubbleCanvasGroup };
            }
            // These marker transforms are placeholders from FillReferences. With the finale at
            // (30, 1), the player marker sits at (32, 1) and both move markers at (32, 5).
            f.posPlayerMarker.position = f.transform.position + new Vector3(2f, 0f);
            f.playerMoveToMarker.position = f.tubeMoveToMarker.position = f.transform.position + new Vector3(2f, 4f);
            // The outro helper lives on a child and points back to its FinaleBeh.
            Add<OutroAnimationHelper>(f.gameObject, "Outro").finaleBeh = f;
            return f;
        }

        static ThoughtBubbleTrigger[] Bubbles(FinaleBeh f, string name, int n, string message)
        {
            return Enumerable.Range(0, n).Select(i =>
            {
                ThoughtBubbleTrigger tb = Add<ThoughtBubbleTrigger>(f.gameObject, name + i);
                tb.messages = new[] { message + " (" + i + ")" };
                tb.displayTimes = new[] { 1f };
                return tb;
            }).ToArray();
        }

        public static GameObject Block(string name, Vector2 position, Vector2 size)
        {
            GameObject g = new GameObject(name);
            g.transform.position = position;
            // The collider's size is in the object's local units; the renderer has no sprite.
            g.AddComponent<BoxCollider2D>().size = size;
            g.AddComponent<SpriteRenderer>();
            return g;
        }

        static PortalBeh Portal(string name, Vector2 position)
        {
            GameObject g = new GameObject(name) { tag = "Portal" };
            g.transform.position = position;
            // The portal's collider is a trigger, so the player passes into it instead of bumping
            // it.
            g.AddComponent<CircleCollider2D>().isTrigger = true;
            g.AddComponent<Animator>();
            PortalBeh portal = g.AddComponent<PortalBeh>();
            FillReferences(portal);
            return portal;
        }

        static void Player(Vector2 start)
        {
            // NameToLayer needs RegisterLayers to have run first, which Start does before loading
            // any scene.
            GameObject p = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
            p.transform.position = start;
            p.AddComponent<Rigidbody2D>();
            p.AddComponent<CircleCollider2D>().radius = 0.5f;
            p.AddComponent<Animator>();
            p.AddComponent<SpriteRenderer>();
            GameObject hit = Child(p, "PlayerHit");
            hit.tag = "PlayerHit";
            hit.layer = LayerMask.NameToLayer("PlayerHit");
            hit.AddComponent<CircleCollider2D>().isTrigger = true;
            // The hit trigger's radius is 0.45, slightly inside the 0.5 body, so hazards register
            // only on real overlap.
            hit.GetComponent<CircleCollider2D>().radius = 0.45f;
            Child(p, "Particles");
            foreach (System.Type t in new[] { typeof(InputBeh), typeof(PlayerBeh), typeof(PlayerDeathMan), typeof(PlayerAnimationBeh), typeof(DeadlyTriggerBeh), typeof(InputBehCheck) })
                FillReferences(p.GetComponent(t) ?? p.AddComponent(t));
            PlayerDeathMan pdm = p.GetComponent<PlayerDeathMan>();
            // The placeholder collider is destroyed and replaced with the PlayerHit trigger.
            Object.DestroyImmediate(pdm.targetCol.gameObject);
            pdm.targetCol = hit.GetComponent<CircleCollider2D>();
            // The death manager's own placeholder visuals go, and it shares PlayerBeh's visuals
            // instead.
            Object.DestroyImmediate(pdm.playerVisuals);
            pdm.playerVisuals = p.GetComponent<PlayerBeh>().playerVisuals; // one set of visuals, hidden by a death and by a portal
            pdm.opaque = Color.white;
            pdm.transparent = new Color(1f, 1f, 1f, 0f);
            // The cut halves' prefabs wait in an inactive holder, as outside the scene: their clones come out active.
            GameObject prefabs = Child(p, "Prefabs");
            // The holder is deactivated before the prefabs move in. Passing false to SetParent
            // keeps their local placement.
            prefabs.SetActive(false);
            foreach (GameObject prefab in new[] { pdm.cutPlayerOnePrefab, pdm.cutPlayerTwoPrefab })
            {
                prefab.AddComponent<Rigidbody2D>();
                prefab.transform.SetParent(prefabs.transform, false);
            }
            InputBeh input = p.GetComponent<InputBeh>();
            // Pulls range from 0.5 to 5 world units.
            input.maxPullDis = 5f;
            input.minPullDis = 0.5f;
            // The developer's alternative input script, switched on in place of InputBeh.
            InputBehCheck check = p.GetComponent<InputBehCheck>();
            check.maxPullDis = input.maxPullDis;
            check.minPullDis = input.minPullDis;
            // The alternative script gets the same pull range but stays off.
            check.enabled = false;
            PlayerBeh player = p.GetComponent<PlayerBeh>();
            player.flingSpeed = 3f;
            // Layers 0, 9 and 15 give the mask 1 + 512 + 32768 = 33281. The button mask is 1,
            // Default only.
            player.isLandedLayerMask = LayerMask.GetMask("Default", "Pickable", "Indestructible");
            player.buttonOverlapMask = LayerMask.GetMask("Default");
            // The player's physics material is shared with the rigidbody, so a change to one shows
            // in the other.
            if (player.physMat == null) player.physMat = new PhysicsMaterial2D();
            p.GetComponent<Rigidbody2D>().sharedMaterial = player.physMat;
        }

        static void Hud()
        {
            GameObject g = new GameObject("HUD") { tag = "HudManager" };
            // With a RectTransform on the HUD, every placeholder made under it gets a
            // RectTransform too.
            g.AddComponent<RectTransform>();
            HUDMan hud = g.AddComponent<HUDMan>();
            FillReferences(hud);
            hud.MenuButton.AddComponent<UnityEngine.UI.Button>();
            hud.tbTexts = new[] { Add<TMPro.TextMeshProUGUI>(hud.gameObject, "tbTextLeft"), Add<TMPro.TextMeshProUGUI>(hud.gameObject, "tbTextRight") };
            hud.tbBubbleCanvasGroups = new[] { hud.tbLeftBubbleCanvasGroup, hud.tbRightBubbleCanvasGroup };
            hud.tbTextRects = new[] { (RectTransform)hud.tbTexts[0].transform, (RectTransform)hud.tbTexts[1].transform };
            hud.tbBubbleRects = new[] { Add<RectTransform>(hud.gameObject, "tbBubbleLeft"), Add<RectTransform>(hud.gameObject, "tbBubbleRight") };
            hud.levelCompleteStars = new[] { Add<UnityEngine.UI.Image>(hud.gameObject, "Star1"), Add<UnityEngine.UI.Image>(hud.gameObject, "Star2"), Add<UnityEngine.UI.Image>(hud.gameObject, "Star3") };
            hud.levelReqOverlayStars = new[] { Add<UnityEngine.UI.Image>(hud.gameObject, "ReqStar1"), Add<UnityEngine.UI.Image>(hud.gameObject, "ReqStar2"), Add<UnityEngine.UI.Image>(hud.gameObject, "ReqStar3") };
            hud.pauseAnim.gameObject.AddComponent<PauseMenuHelper>();
            TutorialController tc = hud.tuteCon = Part<TutorialController>(hud, "tuteCon");
            // Three panels, each a child with a CanvasGroup. Their state names are the panel
            // names.
            tc.tutePanels = new[] { "TuteFling", "TuteEnergy", "TuteCheckpoint" }.Select(n => Add<CanvasGroup>(tc.gameObject, n).gameObject).ToArray();
            tc.tuteStateNames = tc.tutePanels.Select(t => t.name).ToArray();
            tc.tuteTextArr = new[] { "Drag anywhere to fling.NEWLINEThe longer the drag, the harder the fling.", "Each fling uses energy.NEWLINEIt refills when you land.", "Touch a checkpoint to restart there." };
            tc.tuteTextPanelSizes = new[] { 400f, 400f, 400f };
            tc.fadeIncr = 2f;
            // The credits lie outside the credit panel, which starts inactive: DisplayCredits collects them before it shows the panel.
            hud.creditsParent = Add<RectTransform>(hud.gameObject, "Credits");
            foreach (string credit in new[] { "Mind Control", "Design and code", "Thanks for playing" })
            {
                GameObject c = Child(hud.creditsParent.gameObject, credit);
                c.AddComponent<RectTransform>();
                // Every credit starts fully transparent and shows for 1 second.
                c.AddComponent<CanvasGroup>().alpha = 0f;
                c.AddComponent<CreditTextBeh>().displayTime = 1f;
            }
            // The three popup boxes start hidden.
            foreach (GameObject box in new[] { hud.IAPNotInitialisedBox, hud.ThanksForBuyingBox, hud.authenticationFailureBox }) box.SetActive(false);
            OptionRanges(hud.sensitivitySlider, hud.thoughtBubbleSpeedSlider);
            // Both energy-bar toggles share one group, so only one side can be on at a time.
            hud.energyBarLeftToggle.group = hud.energyBarRightToggle.group = hud.energyBarToggleGroup;
            // Both energy bars share the one HUD material.
            hud.energyBarLeft.material = hud.energyBarMat;
            hud.energyBarRight.material = hud.energyBarMat;
        }
    }
}
