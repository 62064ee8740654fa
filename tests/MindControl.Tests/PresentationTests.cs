/*
 * Plays short scripted scenes to check presentation scripts. These are the camera and parallax
 * follow, HUD ping placement, self-destroying particles, the glass-pipe orb, the animated menu,
 * screenshots, the free camera, the alternate input check, tiled-sprite replacement and trigger
 * sounds. Most tests start in the level loaded by Game.Tutorial; the menu test starts the host
 * itself. They spawn objects by component name with Game.Run commands, set fields, step frames and
 * read the objects back through Host.Find.
 */
using System;
using System.IO;
using System.Linq;
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MindControl.Tests
{
    public class PresentationTests
    {
        [Fact]
        public void CameraParallaxAndHudPingFollowTheFlungPlayer()
        {
            using var game = new Game();
            game.Tutorial();
            // Hills starts at (10,3,0.5) so its exact starting position can be checked after the
            // parallax reset; the ping targets the checkpoint on a 1920x1080 canvas.
            game.Run("spawn SpriteRenderer Hills 10 3", "set Hills.Transform.position 10,3,0.5",
                "spawn Parallaxing Parallax 0 0", "set Parallax.Parallaxing.backgrounds Hills",
                "spawn HudElementPositioningBeh Ping 0 0", "set Ping.HudElementPositioningBeh.targetObject Checkpoint",
                "set Ping.HudElementPositioningBeh.canvas.transform.sizeDelta 1920,1080", "frames 2");
            RectTransform ping = Host.Find("Ping").GetComponent<HudElementPositioningBeh>().pingTrans;
            float pingX = ping.anchoredPosition.x;
            Assert.True(pingX > 0f);

            // The drag sends the player left; after 120 frames it is past x=-3.
            game.Run("drag 0.3 0.5 -1 0", "frames 120");
            Vector3 p = PlayerBeh.PB.transform.position, cam = Camera.main.transform.position;
            Assert.True(p.x < -3f);
            // The camera sits exactly 2 units above the player at z -10.
            Assert.Equal(new Vector3(p.x, p.y + 2f, -10f), cam);
            // The background's x is 10 + (10 - p.x) × -0.5; for a player at x=-5 that gives 10 +
            // 15 × -0.5 = 2.5.
            Assert.Equal(10f + (10f - p.x) * -0.5f, Host.Find("Hills").transform.position.x, 2);
            // As the player moves away to the left, the ping's x grows.
            Assert.True(ping.anchoredPosition.x > pingX);

            // ResetAndDisable puts the background back at the exact position it started from.
            game.Run("call Parallax.Parallaxing.ResetAndDisable");
            Assert.Equal(new Vector3(10f, 3f, 0.5f), Host.Find("Hills").transform.position);
        }

        [Fact]
        public void FinishedEffectDestroysItselfAndGlassPipeOrbLoopsBackToItsOrigin()
        {
            using var game = new Game();
            game.Tutorial();
            // The effect and its particles last 0.5 s each. At 30 frames (0.5 s) the object still
            // exists, and by 70 frames (about 1.17 s) it has destroyed itself; Host.Find throws
            // ArgumentException for a name that no longer exists.
            game.Run("spawn ParticleSystem+ParticleAutoDestruct Effect 0 3", "set Effect.ParticleSystem.duration 0.5",
                "set Effect.ParticleSystem.startLifetime 0.5", "frames 30");
            Assert.NotNull(Host.Find("Effect"));
            game.Run("frames 40");
            Assert.Throws<ArgumentException>(() => Host.Find("Effect"));

            // The orb starts at y=5 and moves toward the waypoint at y=8 at 5 units per second.
            // After 20 frames (1/3 s) it has gone about 1.67, to y≈6.67, which is inside the
            // asserted range.
            game.Run("spawn GlassPipeSectionBeh Pipe 0 5", "set Pipe.GlassPipeSectionBeh.speed 5",
                "set Pipe.GlassPipeSectionBeh.destWaypoint.position 0,8", "frames 20");
            Transform orb = Host.Find("Pipe").GetComponent<GlassPipeSectionBeh>().orb.transform;
            Assert.InRange(orb.position.y, 6f, 7.9f);
            game.Run("frames 40");
            Assert.Equal(new Vector3(0f, 5f, 0f), orb.position);
        }

        [Fact]
        public void MenuBarrelPushedByAClickCharacterAnimatesOrbSpinsCrusherDeactivates()
        {
            using var game = new Game();
            game.Host.Start();
            // A click at (6,2), beside the barrel at (4,2), leaves it at rest; a click on the
            // barrel itself gives it a downward velocity.
            game.Run("frames 600", "click 6 2");
            Rigidbody2D barrel = Host.Find("Barrel").GetComponent<Rigidbody2D>();
            Assert.Equal(new Vector3(4f, 2f, 0f), barrel.transform.position);
            Assert.Equal(Vector2.zero, barrel.velocity);
            game.Run("click 4 2");
            Assert.True(barrel.velocity.y < 0f);

            game.Run("frames 1200", "call MenuCrusher.MenuCrusherBeh.Deactivate");
            MenuOrbAnimationBeh orb = Host.Find("MenuOrb").GetComponent<MenuOrbAnimationBeh>();
            var log = Host.Find("MenuCharacter").GetComponent<Animator>().triggerLog;
            Assert.True(log.Count >= 3);
            // Pairs each trigger with the one before it, so no animation name may be triggered
            // twice in a row.
            Assert.All(log.Skip(1).Zip(log), t => Assert.NotEqual(t.First, t.Second));
            Assert.True(orb.GetComponent<Animation>().isPlaying);
            // The orb must show one of its configured sprites: the normal one, the brain one or
            // one of the specials.
            Assert.Contains(orb.GetComponent<Image>().sprite, new[] { orb.normalSprite, orb.brainSprite }.Concat(orb.specialSprites));
            Assert.NotEqual(Quaternion.identity, orb.transform.rotation);
            Assert.False(Host.Find("MenuCrusher").activeSelf);

            // With Blink as the only name at weight 1, the last trigger logged is Blink, and no
            // trigger in the log is an empty name.
            game.Run("set MenuCharacter.MainMenuCharAnimationMan.animNames Blink", "set MenuCharacter.MainMenuCharAnimationMan.weights 1", "frames 1200");
            Assert.Equal("Blink", log[^1]);
            Assert.DoesNotContain("", log);
        }

        [Fact]
        public void ScreenshotButtonWritesAPngOfTheSetSize()
        {
            using var game = new Game();
            game.Tutorial();
            string cwd = Directory.GetCurrentDirectory(), dir = AppContext.BaseDirectory; // run from the checkout, as the start is
            string bare = Directory.CreateTempSubdirectory().FullName;
            while (!File.Exists(Path.Combine(dir, "MindControl.sln"))) dir = Path.GetDirectoryName(dir);
            Directory.SetCurrentDirectory(dir);
            dir = Path.Combine(dir, "Screenshots");
            string logged = null;
            // The screenshot's file path is taken from its log line.
            Action<string> log = l => { if (l.StartsWith("Screenshot Taken")) logged = l; };
            Debug.Logged += log;
            try
            {
                game.Run("spawn Screenshot Shot 0 2", "set Shot.Screenshot.screenshotWidthPx 64", "set Shot.Screenshot.screenshotHeightPx 36", "button Screenshot");
                // Cuts the log line from the Screenshots path onward to get the file name.
                string file = logged.Substring(logged.IndexOf(dir, StringComparison.Ordinal));
                byte[] png = File.ReadAllBytes(file);
                File.Delete(file);
                // A PNG's IHDR chunk stores the width in bytes 16-19 and the height in bytes
                // 20-23, big-endian; the two low bytes are enough for 64 and 36.
                Assert.Equal(64, png[19] | png[18] << 8);
                Assert.Equal(36, png[23] | png[22] << 8);

                Directory.SetCurrentDirectory(bare); // a data path with no Screenshots folder yet
                game.Run("button Screenshot");
                // The screenshot creates the missing Screenshots folder and writes exactly one PNG
                // into it.
                Assert.Single(Directory.GetFiles(Path.Combine(bare, "Screenshots"), "*.png"));
            }
            finally
            {
                Debug.Logged -= log;
                // The working directory is restored and the temporary folder deleted even if an
                // assertion fails.
                Directory.SetCurrentDirectory(cwd);
                Directory.Delete(bare, true);
            }
        }

        [Fact]
        public void FreeCameraMovesWithTheAxesFasterWithShiftZoomsAndTogglesThePlayer()
        {
            using var game = new Game();
            game.Tutorial();
            // Gravity is off so only the axis moves it: 30 frames at full Horizontal reach x=2,
            // which is 4 units per second.
            game.Run("spawn Rigidbody2D+InvisiblePlayerScript Free 0 5", "set Free.Rigidbody2D.gravityScale 0", "frames 1", "axis Horizontal 1", "frames 30");
            Transform free = Host.Find("Free").transform;
            Assert.Equal(2f, free.position.x, 2);
            game.Run("key LeftShift", "axis Horizontal 0"); // one frame at five times the speed, one at the normal speed
            // At 4 units/s one frame moves 1/15 of a unit, and five times that is 1/3, so 2 +
            // 0.333 + 0.067 gives 2.4.
            Assert.Equal(2.4f, free.position.x, 2);
            game.Run("key I");
            Assert.True(Camera.main.orthographicSize > 10f);

            // ToggleVisible switches the player's gravity off, and a second press sets it back to
            // 1.
            game.Run("button ToggleVisible");
            Assert.Equal(0f, PlayerBeh.PB.GetComponent<Rigidbody2D>().gravityScale);
            game.Run("button ToggleVisible");
            Assert.Equal(1f, PlayerBeh.PB.GetComponent<Rigidbody2D>().gravityScale);
        }

        [Fact]
        public void InputBehCheckOnThePlayerFlingsItByADrag()
        {
            using var game = new Game();
            game.Tutorial();
            // With InputBeh disabled, InputBehCheck must fling the player on the same drag that
            // InputBeh answers elsewhere.
            game.Run("set Player.InputBeh.enabled false", "set Player.InputBehCheck.enabled true", "drag 0.3 0.5 -1 0", "frames 60");
            Assert.True(PlayerBeh.PB.transform.position.x < -3f);
        }

        [Fact]
        public void ReplaceAllInSceneSwapsTiledRenderersAndIsVisibleFromAnswersForTheCameraView()
        {
            using var game = new Game();
            game.Tutorial();
            // Size 4x2 and sorting order 5 are set so the check can see both carried over to the
            // SpriteRenderer.
            game.Run("spawn TiledSpriteRenderer Wall 3 3", "set Wall.TiledSpriteRenderer.size 4,2", "set Wall.TiledSpriteRenderer.sortingOrder 5",
                "spawn ReplaceTiledSpriteRendererBeh Tool 0 0", "call Tool.ReplaceTiledSpriteRendererBeh.ReplaceAllInScene");
            GameObject wall = Host.Find("Wall");
            SpriteRenderer sr = wall.GetComponent<SpriteRenderer>();
            // The replacement removes the TiledSpriteRenderer and leaves a SpriteRenderer in Tiled
            // mode with the same values.
            Assert.Null(wall.GetComponent<TiledSpriteRenderer>());
            Assert.Equal(SpriteDrawMode.Tiled, sr.drawMode);
            Assert.Equal(new Vector2(4f, 2f), sr.size);
            Assert.Equal(5, sr.sortingOrder);

            Assert.True(sr.IsVisibleFrom(Camera.main));
            // At x=60 the wall is outside the camera view.
            game.Run("move Wall 60 3");
            Assert.False(sr.IsVisibleFrom(Camera.main));
        }

        [Fact]
        public void SoundTriggerPlaysOnceWhenThePlayerEntersAndFanHumsFromTheStart()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn BoxCollider2D+SoundTriggerBeh Sound 3 0.5", "set Sound.SoundTriggerBeh.vols 0.8", "spawn FanAudioBeh Fan 8 1");
            // A 2 s clip named hum is assigned in code before the trigger runs its first frames.
            Host.Find("Sound").GetComponent<SoundTriggerBeh>().sounds = new[] { new AudioClip("hum", 2f) };
            game.Run("frames 2");
            AudioSource sound = Host.Find("Sound").GetComponent<AudioSource>();
            Assert.False(sound.isPlaying);
            // The fan plays the fan clip from AudioMan without any trigger.
            Assert.True(Host.Find("Fan").GetComponent<AudioSource>().isPlaying);
            Assert.Equal(AudioMan.AM.fan, Host.Find("Fan").GetComponent<AudioSource>().clip);

            // Entering the trigger plays the sound and disables its collider, so no further entry
            // can play it again.
            game.Run("move Player 3 0.5", "frames 2");
            Assert.True(sound.isPlaying);
            Assert.False(Host.Find("Sound").GetComponent<Collider2D>().enabled);
        }
    }
}
