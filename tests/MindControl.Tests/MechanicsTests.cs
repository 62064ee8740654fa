using System.Linq;
using Play;
using UnityEngine;
using Xunit;

namespace MindControl.Tests
{
    public class MechanicsTests
    {
        static T Get<T>(string name) where T : Component { return Host.Find(name).GetComponent<T>(); }

        [Fact]
        public void AButtonHitByThePlayerOpensItsDoor()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn Animator+BoxCollider2D+ButtonBeh Button -2 0.5", "spawn DoorBeh Door 5 0.5", "set Button.ButtonBeh.targets Door",
                "frames 60", "drag 0.3 0.5 -3 0.5", "frames 60");
            Assert.True(Get<ButtonBeh>("Button").State);
            Assert.Equal("DoorOpen", Get<Animator>("Door/door").triggerLog.Last());
        }

        [Fact]
        public void AChargedBatteryPlacedInAGeneratorPowersItsTargets()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn DoorBeh Door 8 0.5", "spawn SpriteRenderer+GeneratorBeh Gen 4 0.5", "set Gen.GeneratorBeh.targets Door",
                "spawn SpriteRenderer+Rigidbody2D+BoxCollider2D+PickableBeh+BatteryBeh Battery 4 3", "set Battery.GameObject.tag Pickable", "frames 120");
            Assert.Equal(new Vector3(4f, 0.5f, 0f), Host.Find("Battery").transform.position);
            Assert.Equal("DoorOpen", Get<Animator>("Door/door").triggerLog.Last());
        }

        [Fact]
        public void AnOrbDispenserShootsOutItsOrbWhenTheClipIsReady()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn SpriteRenderer+Rigidbody2D+CircleCollider2D+PickableBeh+OrbBeh Ball 20 3", "set Ball.GameObject.tag Pickable",
                "spawn SpriteRenderer+OrbDispenserBeh Disp 3 4", "set Disp.OrbDispenserBeh.orb Ball", "set Disp.OrbDispenserBeh.dispenseOnStart true", "frames 30");
            Assert.False(Get<CircleCollider2D>("Ball").enabled);
            Assert.True(Get<Animator>("Disp/orb").GetBool("Dispense"));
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
            foreach (string t in new[] { "TeleA 3 0.5", "TeleB 20 3" }) game.Run("spawn CircleCollider2D+TeleporterBeh " + t);
            foreach (string t in new[] { "TeleA", "TeleB" })
                game.Run($"call {t}/trigger.GameObject.SetActive false", $"call {t}/otherTele.GameObject.SetActive false",
                    $"set {t}.TeleporterBeh.trigger {t}", $"set {t}.CircleCollider2D.isTrigger true", $"call {t}.TeleporterBeh.SetState true");
            game.Run("set TeleA.TeleporterBeh.otherTele TeleB", "set TeleB.TeleporterBeh.otherTele TeleA", "frames 60", "drag 0.3 0.5 3 0.5", "frames 20");
            Assert.True(PlayerBeh.PB.transform.position.x > 19f);
        }

        [Fact]
        public void ABoosterBlockSendsAFallingPlayerUpAtItsCap()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn BoxCollider2D+TiledSpriteRenderer+BasicBounceBeh+BoosterBlockBeh Boost 5 0.5", "frames 5", "move Player 5 4");
            float up = 0f;
            for (int i = 0; i < 60; i++) { game.Run("frames 1"); up = Mathf.Max(up, PlayerBeh.PB.Rb.velocity.y); }
            Assert.InRange(up, 10f, 12f);
        }

        [Fact]
        public void AMovingPlatformFollowsItsWaypointsAndCarriesThePlayer()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn SpriteRenderer+WaypointBeh WP0 5 3", "spawn SpriteRenderer+WaypointBeh WP1 10 3", "spawn BoxCollider2D+MovingObjectBeh Plat 5 3",
                "set Plat.MovingObjectBeh.waypoints WP0;WP1", "set Plat.MovingObjectBeh.curWaypoint WP0", "move Player 5 4", "frames 60");
            Transform plat = Host.Find("Plat").transform;
            Assert.InRange(plat.position.x, 7f, 10f);
            Assert.Equal(plat, PlayerBeh.PB.transform.parent);
            Assert.Equal(plat.position.x, PlayerBeh.PB.transform.position.x, 2);
        }

        [Fact]
        public void AnEnergyPowerupReachedByThePlayerRefillsEnergyAndGoes()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn CircleCollider2D+FloatingEnergyPowerupBeh Energy 1.5 0.5", "set Energy.CircleCollider2D.isTrigger true",
                "set Energy.FloatingEnergyPowerupBeh.energyBonus 50", "set Player.PlayerBeh.curEnergy 40", "move Player 0.6 0.5", "frames 30");
            Assert.False(Get<FloatingEnergyPowerupBeh>("Energy").State);
            Assert.True(PlayerBeh.PB.CurEnergy > 90f);
        }
    }
}
