/*
 * Checks single level mechanics one by one: buttons, switches, generators, dispensers,
 * teleporters, boosters, platforms, pickups, suction tubes, tractor beams, breakables, airlocks,
 * gravity zones, magnets and field doors. Each is spawned into the tutorial scene with script
 * commands, and its reference fields are set to other objects by name, with semicolon-separated
 * lists. Several setups spawn a parent inactive, add and wire its children, and only then activate
 * it, so the children's fields are set before they become active. SuckedUp is a shared setup for
 * two tests and returns its Game still open, so the caller's using declaration owns it.
 */
using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace MindControl.Tests
{
    public class MechanicsTests
    {
        /// <summary>
        /// Looks up an object by path and returns its component of type T. Unity's GetComponent
        /// gives null when the object has no such component.
        /// </summary>
        static T Get<T>(string name) where T : Component { return Host.Find(name).GetComponent<T>(); }

        [Fact]
        public void AButtonHitByThePlayerOpensItsDoor()
        {
            using var game = new Game();
            game.Tutorial();
            // The panel is kept inactive until the button, the power lines and the door target are
            // wired. Before any press, the lines show offColor with alpha 0.5.
            game.Run("spawn SpriteRenderer Panel 0 0", "call Panel.GameObject.SetActive false", "spawn Animator+BoxCollider2D+ButtonBeh Panel/Button -2 0.5",
                "spawn SpriteRenderer+PowerLineBeh Panel/Lines 1 3", "set Panel/Lines.PowerLineBeh.onColor 0,1,0", "set Panel/Lines.PowerLineBeh.offColor 1,0,0,0.5",
                "spawn DoorBeh Door 5 0.5", "set Panel/Button.ButtonBeh.targets Door", "set Panel/Button.ButtonBeh.powerLines Panel/Lines",
                "call Panel.GameObject.SetActive true", "frames 60");
            Assert.Equal(new Color(1f, 0f, 0f, 0.5f), Get<SpriteRenderer>("Panel/Lines").color);
            // The drag starts at 0.3,0.5 and points left, sending the player into the button at x
            // -2. The button turns on, the door's child animator ends on DoorOpen and the lines
            // switch to onColor.
            game.Run("drag 0.3 0.5 -3 0.5", "frames 60");
            Assert.True(Get<ButtonBeh>("Panel/Button").State);
            Assert.Equal("DoorOpen", Get<Animator>("Door/door").triggerLog.Last());
            Assert.Equal(new Color(0f, 1f, 0f), Get<SpriteRenderer>("Panel/Lines").color);
            // A switch with startState false is added aimed at the same door. Within two frames it
            // logs "Down", and the door's last trigger becomes DoorClose, replacing the button's
            // opening.
            game.Run("spawn Animator+SwitchBeh Switch -3 3", "set Switch.SwitchBeh.startState false", "set Switch.SwitchBeh.targets Door", "frames 2");
            Assert.Equal("Down", Get<Animator>("Switch").triggerLog.Last());
            Assert.Equal("DoorClose", Get<Animator>("Door/door").triggerLog.Last());
        }

        [Fact]
        public void AChargedBatteryPlacedInAGeneratorPowersItsTargets()
        {
            using var game = new Game();
            game.Tutorial();
            // With batteryPosMarker null, a battery dropped from y 3 over the generator ends up
            // exactly at the generator's own position. Vector3 equality allows a tiny tolerance.
            // Its power opens the door.
            game.Run("spawn DoorBeh Door 8 0.5", "spawn SpriteRenderer+GeneratorBeh Gen 4 0.5", "set Gen.GeneratorBeh.targets Door", "set Gen.GeneratorBeh.batteryPosMarker null",
                "spawn SpriteRenderer+Rigidbody2D+BoxCollider2D+PickableBeh+BatteryBeh Battery 4 3", "set Battery.GameObject.tag Pickable", "frames 120");
            Assert.Equal(new Vector3(4f, 0.5f, 0f), Host.Find("Battery").transform.position);
            Assert.Equal("DoorOpen", Get<Animator>("Door/door").triggerLog.Last());
        }

        [Fact]
        public void AnOrbDispenserShootsOutItsOrbWhenTheClipIsReady()
        {
            using var game = new Game();
            game.Tutorial();
            // The orb starts far away at x 20. Dispensing on start turns off the orb's collider
            // and sets the dispenser animator's Dispense flag, then the test waits for
            // readyToSpawn.
            game.Run("spawn SpriteRenderer+Rigidbody2D+CircleCollider2D+PickableBeh+OrbBeh Ball 20 3", "set Ball.GameObject.tag Pickable",
                "spawn Animator+SpriteRenderer+OrbDispenserBeh Disp 3 4", "set Disp.OrbDispenserBeh.orb Ball", "set Disp.OrbDispenserBeh.dispenseOnStart true", "frames 30");
            Assert.False(Get<CircleCollider2D>("Ball").enabled);
            Assert.True(Get<Animator>("Disp").GetBool("Dispense"));
            // Once readyToSpawn is set, the orb's collider is back on within two frames, the orb
            // moves down faster than 10 and it sits at the dispenser's x of 3, compared to two
            // decimal places.
            game.Run("set Disp.OrbDispenserBeh.readyToSpawn true", "frames 2");
            Assert.True(Get<CircleCollider2D>("Ball").enabled);
            Assert.True(Get<Rigidbody2D>("Ball").velocity.y < -10f);
            Assert.Equal(3f, Host.Find("Ball").transform.position.x, 2);
        }

        [Fact]
        public void ATeleporterMovesThePlayerToItsPair()
        {
            using var game = new Game();
            game.Tutorial();
            // Each teleporter uses itself as its own trigger, with its collider set as a trigger
            // and its state switched on. The otherTele fields then pair A with B.
            foreach (string t in new[] { "TeleA 3 0.5", "TeleB 20 3" }) game.Run("spawn CircleCollider2D+TeleporterBeh " + t);
            foreach (string t in new[] { "TeleA", "TeleB" })
                game.Run($"set {t}.TeleporterBeh.trigger {t}", $"set {t}.CircleCollider2D.isTrigger true", $"call {t}.TeleporterBeh.SetState true");
            // The fling toward TeleA at x 3 lands the player past x 19, at the TeleB end at x 20.
            game.Run("set TeleA.TeleporterBeh.otherTele TeleB", "set TeleB.TeleporterBeh.otherTele TeleA", "frames 60", "drag 0.3 0.5 3 0.5", "frames 20");
            Assert.True(PlayerBeh.PB.transform.position.x > 19f);
            // Switching TeleA on again and waiting 90 frames leaves TeleB's collider enabled.
            game.Run("call TeleA.TeleporterBeh.SetState true", "frames 90");
            Assert.True(Get<CircleCollider2D>("TeleB").enabled);
        }

        [Fact]
        public void ABoosterBlockSendsAFallingPlayerUpAtItsCap()
        {
            using var game = new Game();
            game.Tutorial();
            // The player is dropped from y 4 onto the booster at y 0.5. The upward speed is
            // sampled every frame because its peak is short, and the highest value must fall
            // between 10 and 12.
            game.Run("spawn BoxCollider2D+TiledSpriteRenderer+BasicBounceBeh+BoosterBlockBeh Boost 5 0.5", "frames 5", "move Player 5 4");
            float up = 0f;
            for (int i = 0; i < 60; i++) { game.Run("frames 1"); up = Mathf.Max(up, PlayerBeh.PB.Rb.velocity.y); }
            Assert.InRange(up, 10f, 12f);
        }

        [Fact]
        public void AMovingPlatformFollowsItsWaypointsAndCarriesThePlayerAndARotatingObjectTurns()
        {
            using var game = new Game();
            game.Tutorial();
            // The platform starts on WP0 heading for WP1 at x 10, and the player is dropped onto
            // it. The rotating object is made kinematic.
            game.Run("spawn SpriteRenderer+WaypointBeh WP0 5 3", "spawn SpriteRenderer+WaypointBeh WP1 10 3", "spawn BoxCollider2D+MovingObjectBeh Plat 5 3",
                "set Plat.MovingObjectBeh.waypoints WP0;WP1", "set Plat.MovingObjectBeh.curWaypoint WP0",
                "spawn RotatingObjectBeh Rot -5 8", "set Rot.Rigidbody2D.bodyType Kinematic", "move Player 5 4", "frames 60");
            Transform plat = Host.Find("Plat").transform;
            // After 60 frames the platform is between x 7 and 10 and carries the player as a
            // child, at the same x to two decimal places. The rotator's z angle is between 250 and
            // 290 degrees.
            Assert.InRange(plat.position.x, 7f, 10f);
            Assert.Same(plat, PlayerBeh.PB.transform.parent);
            Assert.Equal(plat.position.x, PlayerBeh.PB.transform.position.x, 2);
            Assert.InRange(Host.Find("Rot").transform.eulerAngles.z, 250f, 290f);
            // A platform with no waypoints parent is spawned under an inactive holder. Switching
            // it off leaves its audio volume at 0.
            game.Run("spawn SpriteRenderer Holder 0 8", "call Holder.GameObject.SetActive false", "spawn BoxCollider2D+MovingObjectBeh Holder/Still 0 0",
                "set Holder/Still.MovingObjectBeh.waypointsParent null", "call Holder.GameObject.SetActive true", "call Holder/Still.MovingObjectBeh.SetState false");
            Assert.Equal(0f, Get<AudioSource>("Holder/Still").volume);
        }

        [Fact]
        public void APingPongPlatformSavedAtTheCheckpointGoesOnTheWayItWasGoingAfterTheRespawn()
        {
            using var game = new Game();
            game.Tutorial();
            // The ping-pong platform has three waypoints and moves at speed 2. It is saved when
            // the player passes the checkpoint at x 15, keeps running for 120 frames, and then the
            // LASER death restores it.
            game.Run("spawn SpriteRenderer+WaypointBeh WA 20 6", "spawn SpriteRenderer+WaypointBeh WB 22 6", "spawn SpriteRenderer+WaypointBeh WC 24 6",
                "spawn BoxCollider2D+MovingObjectBeh Ping 20 6", "set Ping.MovingObjectBeh.waypoints WA;WB;WC", "set Ping.MovingObjectBeh.curWaypoint WA",
                "set Ping.MovingObjectBeh.moveSpeed 2", "frames 40", "move Player 15 1", "frames 10", "move Player 10 1", "frames 120",
                "call Player.PlayerDeathMan.Death LASER", "frames 260");
            // Being past x 22, WB, after the respawn means it kept heading for WC instead of
            // turning back.
            Assert.True(Host.Find("Ping").transform.position.x > 22f);
        }

        [Fact]
        public void AnEnergyPowerupAndAStarReachedByThePlayerAreCollected()
        {
            using var game = new Game();
            game.Tutorial();
            // Regeneration is off and energy is set to 40 just before the player falls into the
            // powerup at y 8. A bonus of 50 gives the expected 90, and the powerup's state turns
            // off.
            game.Run("spawn CircleCollider2D+FloatingEnergyPowerupBeh Energy 1.5 8", "set Energy.CircleCollider2D.isTrigger true",
                "set Energy.FloatingEnergyPowerupBeh.energyBonus 50", "set Player.PlayerBeh.energyRegenRate 0",
                "move Player 1.5 14", "frames 6", "set Player.PlayerBeh.curEnergy 40", "frames 45");
            Assert.False(Get<FloatingEnergyPowerupBeh>("Energy").State);
            Assert.Equal(90f, PlayerBeh.PB.CurEnergy);
            // A star with floatAmp 0 stays on the floor at y 0.5. Moving the player onto it
            // collects it, turning its state off.
            game.Run("spawn SpriteRenderer+CircleCollider2D+StarBeh Star 1.5 0.5", "set Star.CircleCollider2D.isTrigger true", "set Star.StarBeh.floatAmp 0", "move Player 0.6 0.5", "frames 30");
            Assert.False(Get<StarBeh>("Star").State);
        }

        /// <summary>
        /// Builds the tube's spline path, 3,0.5 then 3,6 then 10,6, with a mover speed of 5 and a
        /// release time of 3. It walks the player into the trigger and checks the player is a child
        /// of the follower with input off. The Game is returned open. If an assertion here fails,
        /// the exception leaves before the caller's using declaration exists.
        /// </summary>
        static Game SuckedUp()
        {
            Game game = new Game();
            game.Tutorial();
            game.Run("spawn BoxCollider2D+SuckUpPlayerTrigger Tube 3 0.5", "set Tube.BoxCollider2D.isTrigger true",
                "set Tube.SuckUpPlayerTrigger.trigger Tube", "set Tube.SuckUpPlayerTrigger.splineMover Tube/followSplineBeh",
                "set Tube/followSplineBeh.FollowSpline.spline Tube/suckUpSpline", "set Tube/followSplineBeh.FollowSpline.moveObject Tube/moveObjBeh",
                "set Tube/moveObjBeh.MoveObject.speed 5", "set Tube/suckUpSpline.Spline.points 3,0.5;3,6;10,6", "set Tube.SuckUpPlayerTrigger.releaseTime 3",
                "frames 10", "move Player 2.9 0.5", "frames 60");
            Assert.Same(Host.Find("Tube/followSplineBeh").transform, PlayerBeh.PB.transform.parent);
            Assert.False(InputBeh.IB.InputEnabled);
            return game;
        }

        [Fact]
        public void TheSuckUpTubeCarriesThePlayerAlongItsSplineAndReleasesIt()
        {
            using var game = SuckedUp();
            // A hundred frames on, the player is released: no parent, at the spline's end x of 10,
            // with input back. The release blocker collider turns on 60 frames later.
            game.Run("frames 100");
            Assert.Null(PlayerBeh.PB.transform.parent);
            Assert.Equal(10f, PlayerBeh.PB.transform.position.x, 1);
            Assert.True(InputBeh.IB.InputEnabled);
            game.Run("frames 60");
            Assert.True(Get<BoxCollider2D>("Tube/releaseColBlocker").enabled);
        }

        [Fact]
        public void AfterARespawnTheSuckUpTubesOldReleaseNoLongerFires()
        {
            using var game = SuckedUp();
            // Calling Load while the player is still in the tube, then running 300 frames, leaves
            // the blocker off and the tube trigger's collider on. The pending release never
            // finished.
            game.Run("call Tube.SuckUpPlayerTrigger.Load", "frames 300");
            Assert.False(Get<BoxCollider2D>("Tube/releaseColBlocker").enabled);
            Assert.True(Get<BoxCollider2D>("Tube").enabled);
        }

        [Fact]
        public void ATractorBeamCarriesThePlayerAndItsLeverReversesIt()
        {
            using var game = new Game();
            game.Tutorial();
            // The beam and switch reference each other, and the lever points at the switch. The
            // beam's destination child is moved to 3,8 before InitialiseBeam, so the beam runs
            // upward from the beam's position at 3,0.
            game.Run("spawn Animator+TractorSwitchBeh Switch -3 2", "spawn Rigidbody2D+TractorBeamBeh Beam 3 0", "set Beam.Rigidbody2D.bodyType Kinematic",
                "set Beam.TractorBeamBeh.tractorSwitch Switch", "set Switch.TractorSwitchBeh.tractorBeam Beam",
                "spawn BoxCollider2D+TractorLeverBeh Lever -3 0.5", "set Lever.TractorLeverBeh.tractorSwitch Switch",
                "move Beam/destTractor 3 8", "call Beam.TractorBeamBeh.InitialiseBeam", "frames 5", "move Player 3 0.6", "frames 60");
            // Inside the beam the player moves up faster than 0.5 and is above y 1. Dropping onto
            // the lever at x -3 reverses the beam, after which the player in it moves down.
            Assert.True(PlayerBeh.PB.Rb.velocity.y > 0.5f && PlayerBeh.PB.transform.position.y > 1f);
            game.Run("move Player -3 4", "frames 60");
            Assert.True(Get<TractorBeamBeh>("Beam").Reversed);
            game.Run("move Player 3 5", "frames 60");
            Assert.True(PlayerBeh.PB.Rb.velocity.y < -0.5f);

            // A beam with no switch is spawned under an inactive parent with startReversed set and
            // its destination at 12,8, then activated.
            game.Run("spawn SpriteRenderer Lone 12 0", "call Lone.GameObject.SetActive false", "spawn Rigidbody2D+TractorBeamBeh Lone/Beam 0 0",
                "set Lone/Beam.Rigidbody2D.bodyType Kinematic", "set Lone/Beam.TractorBeamBeh.startReversed true", "move Lone/Beam/destTractor 12 8",
                "call Lone.GameObject.SetActive true", "frames 5", "move Player 12 5", "frames 60");
            Assert.True(Get<TractorBeamBeh>("Lone/Beam").Reversed); // a beam with no switch is always on, in its starting direction
            Assert.True(PlayerBeh.PB.Rb.velocity.y < -0.5f);
        }

        [Fact]
        public void AWallSlimeAndAWallCameraDestroyedByHardHitsAreSavedAndCountedAtLevelComplete()
        {
            using var game = new Game();
            game.Tutorial();
            // Both breakables get the PersistentObj tag and are listed in persistentObjects. The
            // camera's brokenCams field is set to a name, and the slime gets the id slime1. The
            // first fling to the right kills the slime at x 4.
            game.Run("spawn UniqueId+BoxCollider2D+WallSlimeBeh Slime 4 0.5", "set Slime.UniqueId.uniqueId slime1", "set Slime.GameObject.tag PersistentObj",
                "spawn UniqueId+BoxCollider2D+WallCameraBeh Cam -3 0.5", "set Cam.WallCameraBeh.brokenCams broken", "set Cam.GameObject.tag PersistentObj",
                "set GameManager.GameMan.persistentObjects Slime;Cam", "frames 60", "drag 0.3 0.5 3 0.5", "frames 30");
            Assert.False(Get<WallSlimeBeh>("Slime").alive);
            // The camera at x -3 gets two separate left flings from x 0. Its sparks child is
            // active after the second.
            for (int i = 0; i < 2; i++) game.Run("move Player 0 0.5", "frames 30", "drag 0 0.5 -3 0.5", "frames 30");
            Assert.True(Host.Find("Cam/sparks").activeSelf);
            // Finishing the level writes the saved entries. The slime1 collectSlimeKilled entry
            // reads false, and the slimes-killed and cameras-destroyed achievement counters read 1
            // each.
            game.Run("move Player 40 1", "frames 600");
            Assert.False(Files.Load<bool>(Files.persistentObjs, "slime1" + Files.collectSlimeKilledTag));
            Assert.Equal(1, Files.Load<int>(Files.achievementProgress, Files.slimesKilledTag));
            Assert.Equal(1, Files.Load<int>(Files.achievementProgress, Files.camerasDestTag));
        }

        [Fact]
        public void ATimerButtonPowersItsAirlockOnlyForItsActiveTime()
        {
            using var game = new Game();
            game.Tutorial();
            // The timer button at x -2 is hit by the left fling and turns on. A right fling then
            // carries the player into the airlock trigger at x 6, whose animator logs
            // AirlockEntered.
            game.Run("spawn Animator+BoxCollider2D+AirlockBeh Airlock 6 0.5", "set Airlock.BoxCollider2D.isTrigger true",
                "spawn Animator+BoxCollider2D+ButtonToggleBeh Timer -2 0.5", "set Timer.ButtonToggleBeh.targets Airlock",
                "frames 60", "drag 0.3 0.5 -3 0.5", "frames 10");
            Assert.True(Get<ButtonToggleBeh>("Timer").State);
            game.Run("drag -1 0.5 3 0.5", "frames 60");
            Assert.Equal("AirlockEntered", Get<Animator>("Airlock").triggerLog.Last());
            // Four hundred frames later the timer button's state is off again, so its active time
            // has run out.
            game.Run("frames 400");
            Assert.False(Get<ButtonToggleBeh>("Timer").State);
        }

        [Fact]
        public void AZeroGravityZoneHoldsThePlayerAfloatUntilItLeavesAndASteamJetLiftsIt()
        {
            using var game = new Game();
            game.Tutorial();
            // With no offset, the 4 by 4 zone at 3,4 covers x 1 to 5 and y 2 to 6, and the 2 by 3
            // jet at -10,0 covers y -1.5 to 1.5. The player is placed in the zone first.
            game.Run("spawn BoxCollider2D+ZeroGravityZoneBeh Zone 3 4", "set Zone.BoxCollider2D.isTrigger true", "set Zone.BoxCollider2D.size 4,4",
                "spawn BoxCollider2D+SteamJetBeh Jet -10 0", "set Jet.BoxCollider2D.isTrigger true", "set Jet.BoxCollider2D.size 2,3", "frames 5", "move Player 3 4", "frames 60");
            // Inside the zone the player stays above y 3 with gravity scale 0. Moving out to -6,4
            // brings gravity back to 1.
            Assert.True(PlayerBeh.PB.transform.position.y > 3f);
            Assert.Equal(0f, PlayerBeh.PB.Rb.gravityScale);
            game.Run("move Player -6 4", "frames 60");
            Assert.Equal(1f, PlayerBeh.PB.Rb.gravityScale);
            // A crate that enters and leaves the zone also ends up with gravity scale 1.
            game.Run("spawn Rigidbody2D+BoxCollider2D Crate 4.5 5", "frames 10", "move Crate -6 4", "frames 10");
            Assert.Equal(1f, Get<Rigidbody2D>("Crate").gravityScale);
            // Placing the player in the jet at -10,1 lifts it above y 2 within 30 frames.
            game.Run("move Player -10 1", "frames 30");
            Assert.True(PlayerBeh.PB.transform.position.y > 2f);
        }

        [Fact]
        public void AMagneticBlockPullsThePlayerInAndHoldsItUntilSwitchedOff()
        {
            using var game = new Game();
            game.Tutorial();
            // The block's own collider is off. Spawning particle systems at child paths creates
            // the particles, trigger and col children. The trigger is 5 wide with a 2.5 offset, so
            // it spans local x 0 to 5.
            game.Run("spawn Rigidbody2D+BoxCollider2D+BasicBounceBeh+ParentOnContactBeh+MagneticBlockBeh Mag 6 4", "set Mag.Rigidbody2D.bodyType Kinematic",
                "set Mag.BoxCollider2D.enabled false", "spawn ParticleSystem Mag/particles/p 0 0", "spawn ParticleSystem Mag/trigger/p 0 0", "spawn ParticleSystem Mag/col/p 0 0",
                "set Mag/trigger.BoxCollider2D.isTrigger true", "set Mag/trigger.BoxCollider2D.size 5,1", "set Mag/trigger.BoxCollider2D.offset 2.5,0",
                "frames 2", "move Player 7.1 5", "frames 60");
            // The block pulls the player in as a child with gravity 0. Switching it off drops the
            // player back below y 1 with no parent.
            Assert.Same(Host.Find("Mag").transform, PlayerBeh.PB.transform.parent);
            Assert.Equal(0f, PlayerBeh.PB.Rb.gravityScale);
            game.Run("call Mag.MagneticBlockBeh.SetState false", "frames 60");
            Assert.Null(PlayerBeh.PB.transform.parent);
            Assert.True(PlayerBeh.PB.transform.position.y < 1f);
            // A second block, set up with nothing but the spawn, is switched off. Its particles
            // child must end up inactive.
            game.Run("spawn SpriteRenderer+Rigidbody2D+BoxCollider2D+BasicBounceBeh+ParentOnContactBeh+MagneticBlockBeh Single -8 6", "set Single.Rigidbody2D.bodyType Kinematic",
                "frames 2", "call Single.MagneticBlockBeh.SetState false");
            Assert.False(Host.Find("Single/particles").activeSelf);
        }

        [Fact]
        public void AFieldDoorHoldsThePlayerUpUntilToggledOff()
        {
            using var game = new Game();
            game.Tutorial();
            // The field runs between the door at 2,3 and its other source moved to 6,3. The player
            // dropped at 4,6 is held above y 3 while the field is on.
            game.Run("spawn FieldDoorBeh Field 2 3", "move Field/otherSource 6 3", "frames 2", "call Field.FieldDoorBeh.SetState true", "move Player 4 6", "frames 90");
            Assert.True(PlayerBeh.PB.transform.position.y > 3f);
            // ToggleState turns the field off, so the player falls below y 1 and the field's audio
            // stops.
            game.Run("call Field.FieldDoorBeh.ToggleState", "frames 60");
            Assert.True(PlayerBeh.PB.transform.position.y < 1f);
            Assert.False(Get<AudioSource>("Field").isPlaying);
        }

        [Fact]
        public void ABlockParentsThePlayerOnContactAndTheSpeedModeratorSpeedsAFarPlatformOnly()
        {
            using var game = new Game();
            game.Tutorial();
            // Landing on the block makes the player its child, and moving away to 9,3 clears the
            // parent.
            game.Run("spawn BoxCollider2D+ParentOnContactBeh Block 5 2", "move Player 5 4", "frames 60");
            Assert.Same(Host.Find("Block").transform, PlayerBeh.PB.transform.parent);
            game.Run("move Player 9 3", "frames 60");
            Assert.Null(PlayerBeh.PB.transform.parent);
            // With the player far off, the moderated platform runs at moveSpeed 5. Two frames
            // after the player is placed at 31,6, near it, the speed is 3.
            game.Run("spawn SpriteRenderer+WaypointBeh WP0 30 3", "spawn SpriteRenderer+WaypointBeh WP1 35 3", "spawn BoxCollider2D+MovingObjectBeh+MovingObjSpeedModerator Plat 30 3",
                "set Plat.MovingObjectBeh.waypoints WP0;WP1", "set Plat.MovingObjectBeh.curWaypoint WP0", "frames 30");
            Assert.Equal(5f, Get<MovingObjectBeh>("Plat").moveSpeed);
            game.Run("move Player 31 6", "frames 2");
            Assert.Equal(3f, Get<MovingObjectBeh>("Plat").moveSpeed);
        }

        [Fact]
        public void AWallSlimesEyeFollowsThePlayer()
        {
            using var game = new Game();
            game.Tutorial();
            // The slime is kept inactive while its eye is added and wired both ways, and the
            // targeting mask is set to 65536. Then it is activated.
            game.Run("spawn UniqueId+BoxCollider2D+WallSlimeBeh Slime 4 2", "set Slime.UniqueId.uniqueId slime1", "call Slime.GameObject.SetActive false",
                "spawn WallSlimeEyeBeh Slime/Eye 0 0.3", "set Slime/Eye.WallSlimeEyeBeh.wsb Slime",
                "set Slime.WallSlimeBeh.eyes Slime/Eye", "set Slime.WallSlimeBeh.LOSmaskTargeting 65536", "call Slime.GameObject.SetActive true", "frames 90");
            Transform pupil = Host.Find("Slime/Eye/pupil").transform;
            // With the player to the left of the slime at x 4, the pupil sits left of 3.95. Moving
            // the player to x 8 brings the pupil right of 4.05.
            Assert.True(pupil.position.x < 3.95f);
            game.Run("move Player 8 0.5", "frames 90");
            Assert.True(pupil.position.x > 4.05f);
        }

        [Fact]
        public void ADeadBatteryComesBackUnchargedInItsDispenserWhenTheClipFinishes()
        {
            using var game = new Game();
            game.Tutorial();
            // The EXPLODE death of the battery sets the dispenser's Dispense flag. The test then
            // calls FinishesSpawningBattery itself.
            game.Run("spawn SpriteRenderer+BoxCollider2D+PickableBeh+BatteryBeh+BatteryDeathMan Battery 6 0.5", "set Battery.GameObject.tag Pickable",
                "set Battery.GameObject.layer 9", "spawn SpriteRenderer+BatteryDispenseBeh Disp 8 3", "set Disp.BatteryDispenseBeh.battery Battery",
                "frames 2", "call Battery.BatteryDeathMan.Death EXPLODE", "frames 30");
            Animator anim = Host.Find("Disp").GetComponentInChildren<Animator>();
            Assert.True(anim.GetBool("Dispense"));
            game.Run("call Disp.BatteryDispenseBeh.FinishesSpawningBattery", "frames 60");
            // After dispensing finishes, the flag is cleared. The battery is active, uncharged and
            // not dead, at exactly the dispenser's position of 8,3.
            Assert.False(anim.GetBool("Dispense"));
            Assert.True(Get<BatteryBeh>("Battery").State && !Get<BatteryBeh>("Battery").Charged && !Get<PickableBeh>("Battery").Dead);
            Assert.Equal(new Vector3(8f, 3f, 0f), Host.Find("Battery").transform.position);
        }
    }
}
