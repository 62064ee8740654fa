/*
 * Each test builds one case, through Game.Run commands or through files saved before Host.Start.
 * It then asserts on the singletons the loaded scene exposes (PlayerBeh.PB, MenuHUDMan.MHM,
 * HUDMan.HM, GameMan.GM). The purchase test hooks Debug.Logged and removes the handler in finally.
 */
using Play;
using UnityEngine;
using Xunit;

namespace MindControl.Tests
{
    // The game's own rules that the jobs rest on: bounce surfaces, star locks and star times, real-time waits, the startled alien.
    public class RulesTests
    {
        [Fact]
        public void ABounceSurfaceThrowsThePlayerBackOnlyWhileEnabled()
        {
            using var game = new Game();
            game.Tutorial();
            // The wall is disabled at first, so the fling into it ends with the player's
            // horizontal velocity near 0.
            game.Run("spawn BoxCollider2D+BasicBounceBeh Wall 4 1", "set Wall.BoxCollider2D.size 1,4", "set Wall.BasicBounceBeh.bounciness 0.8",
                "set Wall.BasicBounceBeh.enabled false", "frames 5", "drag 0.3 0.5 3 0.5", "frames 40");
            Assert.Equal(0f, PlayerBeh.PB.Rb.velocity.x, 1);
            // The player is put back at the start and given 60 frames to settle before the same
            // drag, so the enabled bounce is the only difference between the two runs.
            game.Run("set Wall.BasicBounceBeh.enabled true", "move Player 0.3 0.5", "frames 60", "drag 0.3 0.5 3 0.5", "frames 40");
            Assert.True(PlayerBeh.PB.Rb.velocity.x < -1f);
        }

        [Fact]
        public void TooFewStarsKeepALaterLevelLockedAndStarTimesFollowTheDevTimes()
        {
            using var game = new Game();
            // Levels 2 and 6 are both saved as unlocked, but with only 3 earned stars the menu
            // still keeps Level 6 locked.
            Files.Save(false, Files.levelDetails, "Level 2" + Files.lockedTag);
            Files.Save(false, Files.levelDetails, "Level 6" + Files.lockedTag);
            Files.Save(3, Files.gameInfo, Files.numEarntStarsTag);
            game.Host.Start();
            game.Run("frames 600");
            Assert.False(MenuHUDMan.MHM.levelPanels[2].LevelLocked);
            Assert.True(MenuHUDMan.MHM.levelPanels[6].LevelLocked);
            float dev = MenuMan.MM.devTimes[1], star = Files.Load<float>(Files.starTimes, "Level 1");
            Assert.True(star > dev && star == Mathf.Round(star));
        }

        [Fact]
        public void TheOptionsButtonCoolsDownInRealTimeWhileTheGameIsPaused()
        {
            using var game = new Game();
            game.Tutorial();
            // With timeScale at 0 only real time can end the cooldown, so the button turning
            // interactable again after 30 frames shows that the cooldown runs on unscaled time.
            game.Run("call GameManager.GameMan.SetPaused true", "call HUD.HUDMan.OptionsPressed");
            Assert.Equal(0f, Time.timeScale);
            Assert.False(HUDMan.HM.optionsButton.interactable);
            game.Run("frames 30");
            Assert.True(HUDMan.HM.optionsButton.interactable);
        }

        [Fact]
        public void AnAlienSeenByThePlayerIsStartledAndARespawnResetsIt()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn Animator+AlienAnimationHelper Alien 6 1", "spawn SpriteRenderer+BoxCollider2D+AlienStartledTrigger Startle 3 1",
                "set Startle.AlienStartledTrigger.alienAnim Alien", "frames 2");
            Animator anim = Host.Find("Alien").GetComponent<Animator>();
            // The startle zone at x=3 holds the player, and within 2 frames the alien's trigger
            // has been set.
            Assert.True(anim.IsTriggerSet("StartledAndFleeSequence"));
            // Load, the reset a respawn runs, clears the pending trigger.
            game.Run("call Startle.AlienStartledTrigger.Load");
            Assert.False(anim.IsTriggerSet("StartledAndFleeSequence"));
        }
            [Fact]
        public void PurchaseButtonsInALevelShowTheNotInitialisedBoxOfflineAndLeaveTheGameUnpaidOnline()
        {
            using var game = new Game();
            game.Tutorial();
            var logged = new System.Collections.Generic.List<string>();
            Debug.Logged += logged.Add;
            try
            {
                Assert.False(HUDMan.HM.IAPNotInitialisedBox.activeSelf);
                // Offline, pressing unlock shows the not-initialised box.
                game.Run("call HUD.HUDMan.UnlockFullGamePressed");
                Assert.True(HUDMan.HM.IAPNotInitialisedBox.activeSelf);
                game.Run("call HUD.HUDMan.SetDisplayIAPNotInitialisedBox false");
                // Marking the connection as verified makes the same buttons log a purchase and a
                // restore request instead of showing the box.
                InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;
                game.Run("call HUD.HUDMan.UnlockFullGamePressed", "call HUD.HUDMan.RestorePurchasesPressed", "frames 5");
            }
            finally { Debug.Logged -= logged.Add; }
            Assert.False(HUDMan.HM.IAPNotInitialisedBox.activeSelf);
            Assert.Contains(logged, l => l.StartsWith("[SIS] purchase of mindcontrol_unlockfullgame"));
            Assert.Contains(logged, l => l.StartsWith("[SIS] restore"));
            // No purchase completes, so the full game stays locked.
            Assert.False(GameMan.GM.CheckFullGameUnlocked());
        }
    }
}
