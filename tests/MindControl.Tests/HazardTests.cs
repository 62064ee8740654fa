/*
 * Drives each hazard behaviour through the tutorial scene with text commands: every test builds a
 * Game through Level, then spawns and wires the hazard's objects with spawn, set, call and move
 * lines. It then steps frames and asserts on the objects' state and on how the player died. Died
 * proves a death by three signs together: PlayerBeh's dead flag, a death count of exactly one, and
 * a 100 reported to Social for the id that SocialMan's private table holds at the death type's
 * index. Several hazards are built under a parent that is deactivated first and switched on only
 * after every field is set.
 */
using System.Linq;
using System.Reflection;
using Play;
using UnityEngine;
using Xunit;

namespace MindControl.Tests
{
    // Jobs 17-26: each hazard placed in the tutorial as a level holds it, met by the player.
    public class HazardTests
    {
        // The tutorial with the menu's SocialMan kept (it holds the achievement ids a death reports).
        static Game Level(params string[] lines)
        {
            Game game = new Game();
            game.Tutorial();
            // ReportedAchievements is a static dictionary, so without clearing it an earlier
            // test's report could make Died's lookup pass here.
            Social.ReportedAchievements.Clear();
            // The extra line is spawned and given a frame before the level's own lines, so it is
            // in place before any death can report.
            game.Run("spawn SocialMan SocialManager 0 0", "frames 1");
            game.Run(lines);
            return game;
        }

        // The player died once, of the death type whose achievement PlayerDeathMan reported.
        static void Died(int achievement)
        {
            // Reads SocialMan's private static id table by reflection; the Achievement constant
            // indexes into it, and 100 is the progress a finished achievement reports.
            string[] ids = (string[])typeof(SocialMan).GetField("achievementIdsAndroid", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(PlayerBeh.PB.Dead);
            Assert.Equal(1, GameMan.GM.NumDeaths);
            Assert.Equal(100, Social.ReportedAchievements[ids[achievement]]);
        }

        /// <summary>
        /// Prefixes each entry with the target; for example, Set("C/M.CrusherBeh", "pillar C/P")
        /// gives "set C/M.CrusherBeh.pillar C/P".
        /// </summary>
        static string[] Set(string target, params string[] values) { return values.Select(v => "set " + target + "." + v).ToArray(); }

        /// <summary>
        /// Host.Find resolves an object by name or path, as in "C/H/K"; the component of type T is
        /// then taken from it.
        /// </summary>
        static T Get<T>(string name) { return Host.Find(name).GetComponent<T>(); }


        /// <summary>
        /// The head starts at y 3, with its kill strip 0.6 below it (0.8 by 0.3). The root C is
        /// switched off before its parts are spawned, so the head, pillar and trigger are all
        /// cross-wired before the crusher runs.
        /// </summary>
        static readonly string[] Crusher = new[] { "spawn SpriteRenderer C 0.3 0", "call C.GameObject.SetActive false",
            "spawn TiledSpriteRenderer+BoxCollider2D C/P 0 0", "spawn CrusherBeh C/M 0 0",
            "spawn BoxCollider2D+CrusherHeadBeh C/H 0 3",
            "spawn BoxCollider2D+SpriteRenderer+CrusherKillTriggerBeh C/H/K 0 -0.6",
            "set C/H/K.BoxCollider2D.size 0.8,0.3", "set C/H/K.BoxCollider2D.isTrigger true",
            "set C/H/K.CrusherKillTriggerBeh.crusherHead C/H", "set C/H.CrusherHeadBeh.crusherBeh C/M" }
            .Concat(Set("C/M.CrusherBeh", "pillar C/P", "head C/H", "killTrigger C/H/K", "bottomHeight 1.2")).ToArray();

        [Fact]
        public void CrusherHeadComesDownAndCrushesThePlayerCaughtUnderIt()
        {
            using Game game = Level(Crusher);
            // Ten frames are enough to see the head leave y 3 while the player still lives; the
            // further 40 let it land on him.
            game.Run("call C.GameObject.SetActive true", "frames 10");
            Assert.False(PlayerBeh.PB.Dead);
            Assert.True(Host.Find("C/H").transform.position.y < 3f);
            game.Run("frames 40");
            Died(Achievement.DEATH_CRUNCH);
        }

        [Fact]
        public void CrusherCrushesBothBatteriesItsHeadLandsOnAtOnce()
        {
            using Game game = Level(Crusher);
            // The player is sent to x -10, out of reach. The head and its kill strip are widened
            // to 3, so the strip spans x -1.5 to 1.5 and covers both batteries, at -0.5 and 1, in
            // the same landing.
            game.Run("move Player -10 0.5", "set C/H.BoxCollider2D.size 3,1", "set C/H/K.BoxCollider2D.size 3,0.3",
                "spawn SpriteRenderer+BoxCollider2D+PickableBeh+BatteryBeh+BatteryDeathMan B1 -0.5 0.5", "set B1.GameObject.tag Pickable",
                "spawn SpriteRenderer+BoxCollider2D+PickableBeh+BatteryBeh+BatteryDeathMan B2 1 0.5", "set B2.GameObject.tag Pickable",
                "call C.GameObject.SetActive true", "frames 60");
            Assert.True(Get<PickableBeh>("B1").Dead);
            Assert.True(Get<PickableBeh>("B2").Dead);
        }

        [Fact]
        public void SawKillsOnContactAndRetractsWhenSwitchedOff()
        {
            using Game game = Level("spawn BoxCollider2D+SawBeh Saw 3 0.5", "set Saw.BoxCollider2D.isTrigger true",
                "set Saw.SawBeh.onPos 3,0.5", "set Saw.SawBeh.offPos 3,-1", "frames 5", "call Saw.SawBeh.SetState false", "frames 60");
            Assert.Equal(new Vector3(3f, -1f, 0f), Host.Find("Saw").transform.position);
            // The switched-off saw is also checked to sit on layer 0.
            Assert.Equal(0, Host.Find("Saw").layer);
            game.Run("call Saw.SawBeh.SetState true", "frames 60");
            // Switched back on, the saw has 60 frames to return to onPos, and the player, not yet
            // moved, is still alive; only moving him to x 2.5, against the saw, kills him.
            Assert.False(PlayerBeh.PB.Dead);
            game.Run("move Player 2.5 0.5", "frames 3");
            Died(Achievement.DEATH_SAW);
        }

        [Fact]
        public void LaserBetweenTwoHubsStopsAtAnIndestructibleObjectKillsAndSwitchesOff()
        {
            using Game game = Level("move Player -10 0.5", "spawn LaserHubBeh HubB 6 3", "spawn LaserHubBeh HubA -6 3",
                "set HubA.LaserHubBeh.connectedHubs HubB", "set HubA.LaserHubBeh.indestructibleMask 32768",
                "spawn BoxCollider2D Wall 2 3", "set Wall.GameObject.layer 15", "frames 3");
            Transform line = Host.Find("HubA/Line").transform;
            // The beam runs from HubA at x -6 and stops at the wall's near face rather than at
            // HubB. The face lies at x 1.5 for a box 1 wide centred at 2, which gives 7.5 instead
            // of the 12 between the hubs.
            Assert.Equal(7.5f, line.Find("Collider").GetComponent<BoxCollider2D>().size.x);
            Assert.False(PlayerBeh.PB.Dead);
            // The point (-2, 3) lies on the beam between HubA and the wall.
            game.Run("move Player -2 3", "frames 3");
            Died(Achievement.DEATH_LASER);
            game.Run("frames 20");
            Assert.True(Host.Find("cutPlayerTwoPrefab(Clone)").transform.position.x - Host.Find("cutPlayerOnePrefab(Clone)").transform.position.x > 2f); // the halves part
            // No frames pass before the check, so SetState false must hide the line at once.
            game.Run("call HubA.LaserHubBeh.SetState false");
            Assert.False(line.gameObject.activeSelf);
        }

        [Fact]
        public void FlameJetCyclesOnAndOffAndBurnsThePlayer()
        {
            using Game game = Level("spawn SpriteRenderer Jet 3 0", "call Jet.GameObject.SetActive false",
                "spawn BoxCollider2D+FlameJetBeh Jet/F 0 0", "set Jet/F.BoxCollider2D.isTrigger true", "set Jet/F.BoxCollider2D.size 0.5,3");
            game.Run(Set("Jet/F.FlameJetBeh", "triggerBox Jet/F", "intermittent true", "onTime 1", "offTime 1"));
            game.Run("call Jet.GameObject.SetActive true", "frames 30");
            BoxCollider2D flame = Get<BoxCollider2D>("Jet/F");
            // 30 frames into the cycle the flame is on at full height. After 60 more it is in its
            // off phase, with height 0 and particles stopped; 60 more bring it back on for the
            // player to walk into.
            Assert.Equal(3f, flame.size.y);
            game.Run("frames 60");
            Assert.Equal(0f, flame.size.y);
            Assert.False(Get<FlameJetBeh>("Jet/F").flameParticles.isPlaying);
            game.Run("frames 60", "move Player 3 0.5", "frames 3");
            Died(Achievement.DEATH_FLAME);
        }

        [Fact]
        public void FlameThrowerOpensTracksThePlayerAndFires()
        {
            using Game game = Level();
            // The player starts at x -20, so the thrower first opens only once he is moved to x 8.
            // The jet is turned -90 degrees about z, so its 5-long box lies along x, the way the
            // gun points.
            game.Run("move Player -20 0.5", "spawn SpriteRenderer FT 4.5 1.5", "call FT.GameObject.SetActive false",
                "spawn Animator+FlameThrowerBeh FT/T 0 0", "spawn SpriteRenderer FT/T/P 0 0", "spawn SpriteRenderer FT/T/P/F 0.6 0",
                "spawn BoxCollider2D+FlameJetBeh FT/T/P/F/J 0 0",
                "set FT/T/P/F/J.Transform.eulerAngles 0,0,-90", "set FT/T/P/F/J.GameObject.layer 11");
            game.Run(Set("FT/T/P/F/J.BoxCollider2D", "isTrigger true", "size 0.5,5"));
            game.Run(Set("FT/T.FlameThrowerBeh", "flameJet FT/T/P/F/J", "gunPivot FT/T/P", "firePos FT/T/P/F", "LOSmask 65537"));
            game.Run("set FT/T/P/F/J.FlameJetBeh.triggerBox FT/T/P/F/J", "call FT.GameObject.SetActive true", "frames 2", "move Player 8 0.5", "frames 2");
            // After opening the thrower has only set its Open trigger and not fired. Calling
            // OpeningComplete directly lets it turn its pivot toward the player (a non-zero z
            // angle) and burn him.
            Assert.True(Get<Animator>("FT/T").IsTriggerSet("Open"));
            Assert.False(PlayerBeh.PB.Dead);
            game.Run("call FT/T.FlameThrowerBeh.OpeningComplete", "frames 30");
            Assert.NotEqual(0f, Host.Find("FT/T/P").transform.eulerAngles.z);
            Died(Achievement.DEATH_FLAME);
        }

        [Fact]
        public void MineExplodesOnContactKillingThePlayerInRange()
        {
            using Game game = Level("spawn CircleCollider2D+MineBeh Mine 3 0.6", "set Mine.CircleCollider2D.isTrigger true",
                "set Mine.MineBeh.floatAmp 0", "frames 5");
            Assert.False(PlayerBeh.PB.Dead);
            game.Run("move Player 2.2 0.5", "frames 3");
            Died(Achievement.DEATH_EXPLODE);
            // The mine's collider is switched off after it goes off.
            Assert.False(Get<CircleCollider2D>("Mine").enabled);
        }

        /// <summary>
        /// The missile template sits under an inactive parent 50 below the level as a kinematic
        /// trigger of radius 0.2 on layer 2, tagged Missile.
        /// </summary>
        static readonly string[] MissilePrefab = { "spawn SpriteRenderer Pre 0 -50", "call Pre.GameObject.SetActive false",
            "spawn CircleCollider2D+Rigidbody2D+MissileBeh Pre/M 0 0", "set Pre/M.Rigidbody2D.isKinematic true",
            "set Pre/M.GameObject.tag Missile", "set Pre/M.GameObject.layer 2", "set Pre/M.CircleCollider2D.isTrigger true",
            "set Pre/M.CircleCollider2D.radius 0.2" };

        [Fact]
        public void MissileLauncherSeesThePlayerAndFiresAPooledMissileThatExplodes()
        {
            using Game game = Level();
            game.Run(MissilePrefab);
            game.Run("move Player 8 0.5", "spawn SpriteRenderer ML 3 1.5", "call ML.GameObject.SetActive false",
                "spawn Animator+LineRenderer+MissileLauncherBeh ML/L 0 0", "spawn SpriteRenderer ML/L/P 0 0",
                "spawn SpriteRenderer ML/L/P/F 0.6 0");
            game.Run(Set("ML/L.MissileLauncherBeh", "gunPivot ML/L/P", "firePos ML/L/P/F", "laserStartPoint ML/L/P/F", "missilePrefab Pre/M", "LOSmaskTargeting 65537", "LOSmaskActual 65537", "attackTime 0.5", "attackTimeVar 0"));
            game.Run("call ML.GameObject.SetActive true", "frames 2");
            Assert.True(Get<Animator>("ML/L").IsTriggerSet("Open"));
            // Activation alone fills ProjectileParent with five missiles, before any is fired.
            Transform pool = Host.Find("ProjectileParent").transform;
            Assert.Equal(5, pool.childCount);
            game.Run("call ML/L.MissileLauncherBeh.OpeningComplete");
            // Steps one frame at a time, at most 150, until the launcher starts an attack. It is
            // then switched off mid-attack, closed, reopened and given 25 frames.
            for (int i = 0; i < 150 && !Get<MissileLauncherBeh>("ML/L").attacking; i++) game.Run("frames 1");
            game.Run("call ML/L.MissileLauncherBeh.SetState false", "frames 120", "call ML/L.MissileLauncherBeh.ClosingComplete", "frames 2",
                "call ML/L.MissileLauncherBeh.SetState true", "frames 2", "call ML/L.MissileLauncherBeh.OpeningComplete", "frames 25");
            Assert.False(Get<Animator>("ML/L").IsTriggerSet("Fire")); // switched off mid-attack, it warms up again before firing
            // Steps up to 150 frames until the missile lands. The pool must still hold the same
            // five missiles afterwards, all inactive, so the spent missile went back to it.
            for (int i = 0; i < 150 && !PlayerBeh.PB.Dead; i++) game.Run("frames 1");
            Died(Achievement.DEATH_EXPLODE);
            Assert.True(Get<Animator>("ML/L").IsTriggerSet("Fire"));
            Assert.Equal(5, pool.childCount);
            foreach (Transform missile in pool) Assert.False(missile.gameObject.activeSelf);
        }

        [Fact]
        public void MissileBreaksTheGasPipe()
        {
            using Game game = Level(MissilePrefab);
            // The pipe's missileLoc child is moved to (5, 3) before SetState false breaks the
            // pipe.
            game.Run("spawn CircleCollider2D+MissileBreaksPipeTrigger Pipe 8 3", "set Pipe.CircleCollider2D.isTrigger true",
                "set Pipe.MissileBreaksPipeTrigger.col Pipe",
                "set Pipe.MissileBreaksPipeTrigger.missile Pre/M", "move Pipe/missileLoc 5 3",
                "call Pipe.MissileBreaksPipeTrigger.SetState false", "frames 30");
            MissileBreaksPipeTrigger pipe = Get<MissileBreaksPipeTrigger>("Pipe");
            // After 30 frames the intact chamber is hidden, the broken one shown and the pipe's
            // collider off. After 120 more the water's maxVelocity has settled at 0.5.
            Assert.False(pipe.normalGasChamber.activeSelf);
            Assert.True(pipe.brokenGasChamber.activeSelf);
            Assert.False(pipe.col.enabled);
            game.Run("frames 120");
            Assert.Equal(0.5f, pipe.waterSim.maxVelocity);
        }

        [Fact]
        public void ElectrifiedBlockChargesABatteryKillsThePlayerAndSwitchesOff()
        {
            using Game game = Level("spawn BoxCollider2D+SpriteRenderer+ElectrifiedBlockBeh+ElectricitySoundBeh Block 3 0.5",
                "set Block.BoxCollider2D.isTrigger true", "set Block.BoxCollider2D.size 1.2,1.2", "spawn CircleCollider2D Block/Solid 0 0",
                "set Block.ElectrifiedBlockBeh.trigger Block", "set Block.ElectrifiedBlockBeh.col Block/Solid",
                "spawn SpriteRenderer+BoxCollider2D+PickableBeh+BatteryBeh+BatteryDeathMan Battery 6 0.5", "set Battery.GameObject.tag Pickable",
                "set Battery.GameObject.layer 9", "call Battery.BatteryBeh.SetCharged false", "frames 5");
            Assert.False(Get<BatteryBeh>("Battery").Charged);
            game.Run("move Battery 3 1", "frames 3");
            Assert.True(Get<BatteryBeh>("Battery").Charged);
            Assert.False(PlayerBeh.PB.Dead);
            game.Run("move Player 2.4 0.5", "frames 3");
            Died(Achievement.DEATH_ELEC);
            // The electrocuted player is reparented to the block.
            Assert.Same(Host.Find("Block").transform, Host.Find("Player").transform.parent);
            // No frames are stepped after the two SetState calls, so the sound must go silent and
            // the trigger switch off within the calls themselves.
            game.Run("call Block.ElectricitySoundBeh.SetState false", "call Block.ElectrifiedBlockBeh.SetState false");
            Assert.Equal(0f, Get<AudioSource>("Block").volume);
            Assert.False(Get<BoxCollider2D>("Block").enabled);
        }

        [Fact]
        public void PlatformSquashesThePlayerInItsKillTrigger()
        {
            using Game game = Level("spawn TiledSpriteRenderer+BoxCollider2D+PlatformBeh Plat 0.3 3", "set Plat.BoxCollider2D.size 2,0.5",
                "set Plat.TiledSpriteRenderer.size 2,0.5", "spawn BoxCollider2D+SpriteRenderer+PlatformKillTriggerBeh Plat/Kill 0 -0.35",
                "set Plat/Kill.BoxCollider2D.isTrigger true", "set Plat/Kill.BoxCollider2D.size 1,0.2",
                "set Plat/Kill.PlatformKillTriggerBeh.parentTiledSpriteRenderer Plat", "set Plat.PlatformBeh.ktb Plat/Kill", "frames 3");
            // After three frames the kill trigger has been taken off the platform and scaled to
            // the platform's width of 2.
            Assert.Null(Host.Find("Kill").transform.parent);
            Assert.Equal(2f, Host.Find("Kill").transform.localScale.x);
            Assert.False(PlayerBeh.PB.Dead);
            // Since the trigger no longer follows the platform, both are moved: the platform to y
            // 1.2 and the trigger to 0.85, which keeps the 0.35 gap. This brings it down onto the
            // player.
            game.Run("move Plat 0.3 1.2", "move Kill 0.3 0.85", "frames 3");
            Died(Achievement.DEATH_EXPLODE);
        }

        [Fact]
        public void DeadlyTriggerSetsTheDangerLookAndAcidDeathCorrodesThePlayer()
        {
            using Game game = Level("frames 2");
            Animator look = Get<PlayerAnimationBeh>("Player").anim;
            Assert.False(look.IsTriggerSet("Deadly"));
            // A layer-11 trigger placed near the player's spot at x 0.9 is enough to set the
            // player's Deadly look, without any death.
            game.Run("spawn BoxCollider2D Hazard 0.9 0.5", "set Hazard.BoxCollider2D.isTrigger true", "set Hazard.GameObject.layer 11", "frames 2");
            Assert.True(look.IsTriggerSet("Deadly"));

            // The acid pool is 6 by 2, its vapor and bubbles aimed at it before the parent P is
            // switched on.
            game.Run("spawn SpriteRenderer P 10 -1", "call P.GameObject.SetActive false", "spawn BoxCollider2D+Water2D_Tool+AcidAudioBeh P/A 0 0",
                "set P/A.BoxCollider2D.isTrigger true", "set P/A.BoxCollider2D.size 6,2", "set P/A.Water2D_Tool.width 6",
                "set P/A.Water2D_Tool.height 2", "spawn ParticleSystem+AcidVaporBeh P/A/Vapor 0 0", "set P/A/Vapor.AcidVaporBeh.water P/A",
                "spawn ParticleSystem+BubblesBeh P/A/Bubbles 0 0", "set P/A/Bubbles.BubblesBeh.water P/A", "call P.GameObject.SetActive true");
            // Activation alone sets the pool's audio range and scales the vapor to the pool's
            // width of 6 (y 0) and the bubbles to 6 by 1. It starts the vapor, and sets the
            // bubbles' rate to 24.
            Assert.Equal(2.1f, Get<AudioSource>("P/A").minDistance, 3);
            Transform vapor = Host.Find("P/A/Vapor").transform, bubbles = Host.Find("P/A/Bubbles").transform;
            Assert.Equal(new Vector3(6f, 0f, 0f), vapor.localScale);
            Assert.True(vapor.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(new Vector3(6f, 1f, 0f), bubbles.localScale);
            Assert.Equal(24f, bubbles.GetComponent<ParticleSystem>().emission.rate.constantMax);

            // The death is called directly, with no contact with the acid.
            game.Run("call Player.PlayerDeathMan.Death ACID", "frames 2");
            Died(Achievement.DEATH_ACID);
            Assert.Equal("deadPlayerGenericSprite", PlayerDeathMan.PDM.dsr.sprite.name);
            SpriteRenderer corroded = Host.Find("Player").transform.Find("corrodedPlayer(Clone)").GetComponent<SpriteRenderer>();
            game.Run("frames 10");
            Assert.Equal(1f, corroded.color.a); // the corroded copy shows while the player fades
            Assert.False(PlayerBeh.PB.PlayerVisuals.GetComponent<SpriteRenderer>().enabled); // and the player's own visuals are hidden
        }

        [Fact]
        public void AKilledOrbDiesItsOwnDeathAndReturnsToItsDispenser()
        {
            // Debug.Logged is unhooked right after the orb's first frames, so the list holds only
            // what was logged while the orb had no dispenser.
            var logged = new System.Collections.Generic.List<string>();
            Debug.Logged += logged.Add;
            using Game game = Level("spawn SpriteRenderer+CircleCollider2D+PickableBeh+OrbBeh+OrbDeathMan Orb 4 0.5",
                "set Orb.GameObject.tag Pickable", "set Orb.GameObject.layer 9", "frames 2");
            Debug.Logged -= logged.Add;
            Assert.DoesNotContain(logged, l => l.StartsWith("Exception")); // an orb with no dispenser yet
            // The dispenser is added afterwards and given the orb, with startInWorld true, two
            // frames before the orb burns.
            game.Run("spawn SpriteRenderer+OrbDispenserBeh ODisp 10 3", "set ODisp.OrbDispenserBeh.orb Orb", "set ODisp.OrbDispenserBeh.startInWorld true",
                "frames 2", "call Orb.OrbDeathMan.Death FIRE", "frames 2");
            Assert.Equal("burnedOrbSprite", Get<SpriteRenderer>("Orb").sprite.name);
            // 75 frames after burning, the orb is switched off, back under its dispenser, and the
            // player is unharmed.
            game.Run("frames 75");
            Assert.False(Get<OrbBeh>("Orb").State);
            Assert.Same(Host.Find("ODisp").transform, Host.Find("Orb").transform.parent);
            Assert.False(PlayerBeh.PB.Dead);
        }

        [Fact]
        public void AnOrbWithNoDispenserCorrodesInAcidAndGoesInactive()
        {
            using Game game = Level("spawn SpriteRenderer+CircleCollider2D+PickableBeh+OrbBeh+OrbDeathMan Orb 4 0.5",
                "set Orb.GameObject.tag Pickable", "frames 2", "call Orb.OrbDeathMan.Death ACID", "frames 150");
            Assert.False(Get<OrbBeh>("Orb").State);
            Assert.Equal(RigidbodyType2D.Static, Get<Rigidbody2D>("Orb").bodyType);
        }
    }
}
