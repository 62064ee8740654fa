/*
 * Drives the game from the splash scene into the main menu, which is build index 1, and checks
 * what the menu does. It covers saved progress on the level tiles, the level-select and back
 * transitions, the purchase tile, options kept in PlayerPrefs, each data-clearing action and
 * social sign-in. Most tests start through ToMenu, some passing a callback that writes saved files
 * before the host starts so the menu reads them on its first load. Each test then scripts input
 * with Game.Run commands and asserts on the singletons (MenuHUDMan.MHM, MenuMan.MM, OptionsMan.OM)
 * of whichever scene is current. Two tests capture Debug.Logged and remove the handler in finally
 * so it does not outlive the test.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MindControl.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The tests treat index 1 as the main menu and index 2 as the scene that tile 0 loads.
        /// </summary>
        static int Scene => SceneManager.GetActiveScene().buildIndex;
        /// <summary>
        /// Reads MenuHUDMan.MHM on every call instead of caching it, so after a menu reload it
        /// returns the tile of whichever menu is current.
        /// </summary>
        static LevelPanelBeh Tile(int i) => MenuHUDMan.MHM.levelPanels[i];

        // Frames stepped until the main menu is loaded (at most 20 s).
        static int FramesToMenu(Game game)
        {
            int n = 0;
            // The scene is checked before each step, so this returns 0 if the menu is already
            // active. Hitting the cap returns 1200 without failing, which leaves it to the
            // caller's assertions to catch a menu that never loaded.
            while (Scene != 1 && n < 1200) { game.Host.Frames(1); n++; }
            return n;
        }

        // A fresh player (with the saved progress written by `save` first) in the main menu.
        static Game ToMenu(System.Action save = null)
        {
            Game game = new Game();
            // The callback runs after Game is constructed and before Host.Start, so saved values
            // are in place when the splash and menu first read them.
            save?.Invoke();
            game.Host.Start();
            // 600 frames is 10 s at the 60 frames per second these tests assume; the assertion
            // then fails early if the menu has not loaded.
            game.Run("frames 600");
            Assert.Equal(1, Scene);
            return game;
        }

        [Fact]
        public void SplashSavesGameStartedAndLoadsTheMenuAfterItsDisplayTimeOrSoonerWhenSkipped()
        {
            // Both values are frame counts from start to menu, one without a skip and one with it.
            int natural, skipped;
            using (Game game = new Game())
            {
                game.Host.Start();
                // After a single frame the splash has already saved the game-started flag.
                game.Host.Frames(1);
                Assert.True(Files.Load<bool>(Files.gameInfo, Files.gameStartedTag));
                float display = Object.FindObjectOfType<LoadNextLevelAfterTime>().displayTime;
                // The +1 adds the frame already stepped above, so natural is the total number of
                // frames from start to menu.
                natural = FramesToMenu(game) + 1;
                // displayTime is in seconds at 60 frames each, so a 5 s display, for example,
                // needs more than 300 frames; this shows the splash did not cut its wait short.
                Assert.True(natural > display * 60, "menu after " + natural + " frames");
                Assert.Equal(1, Scene);
            }
            using (Game game = new Game())
            {
                game.Host.Start();
                game.Run("frames 60", "call Splash.LoadNextLevelAfterTime.SkipButtonPressed");
                // The +60 adds the frames run before the skip, so skipped counts from the same
                // start as natural.
                skipped = FramesToMenu(game) + 60;
            }
            // A lead of more than 60 frames (one second) is required, so a skip that saves only a
            // frame or two fails.
            Assert.True(skipped < natural - 60, "skipped " + skipped + ", natural " + natural);
        }

        [Fact]
        public void LevelSelectShowsSavedProgressLoadsTheTutorialRefusesALockedTileAndBackShowsTheMainMenu()
        {
            using Game game = ToMenu(() =>
            {
                // Saved state: Level 1 unlocked with a 30.5 s best time, its complete and death
                // stars earned, and 2 stars counted in total.
                Files.Save(false, Files.levelDetails, "Level 1" + Files.lockedTag);
                Files.Save(30.5f, Files.levelDetails, "Level 1" + Files.bestTimeTag);
                Files.Save(true, Files.levelDetails, "Level 1" + Files.completeStarTag);
                Files.Save(true, Files.levelDetails, "Level 1" + Files.deathStarTag);
                Files.Save(2, Files.gameInfo, Files.numEarntStarsTag);
            });

            LevelPanelBeh t1 = Tile(1);
            Assert.False(t1.LevelLocked);
            Assert.Same(t1.starSprite, t1.completeStar.sprite);
            Assert.Same(t1.starSprite, t1.deathStar.sprite);
            // No time star was saved, so that slot shows the empty sprite.
            Assert.Same(t1.noStarSprite, t1.timeStar.sprite);
            for (int i = 0; i < 400 && !t1.timeText.text.StartsWith("Best"); i++) game.Host.Frames(1); // it alternates with the dev time
            // 30.5 s is shown as minutes:seconds with two decimals, which gives 00:30.50.
            Assert.Equal("Best: 00:30.50", t1.timeText.text);
            // Level 2 has no saved lock flag, and without one its tile reads as locked.
            Assert.True(Tile(2).LevelLocked);
            Assert.Equal("Locked", Tile(2).subtitleText.text);
            Assert.False(Tile(2).reqStarsElement.activeSelf); // it needs no stars, only the level before it
            // The 2 stars saved in gameInfo lead the earned-stars counter.
            Assert.StartsWith("2/", MenuHUDMan.MHM.earntStarsText.text);

            // The first AudioSource on the audio manager is the UI channel checked below.
            AudioSource ui = AudioMan.AM.GetComponents<AudioSource>()[0];
            AudioMan.AM.buttonUIMain = null; // only the inactive sound can play now
            List<string> log = new List<string>();
            Debug.Logged += log.Add;
            // Opening level select posts an analytics event to the captured log, and pressing
            // locked Tile 2 must still play a sound on the UI channel.
            try { game.Run("call MainMenuHudManager.MenuHUDMan.LevelSelectPressed", "call Tile2.LevelPanelBeh.ButtonPressed"); }
            finally { Debug.Logged -= log.Add; }
            Assert.Contains("[Analytics] MainMenuButtonPressed {Function=LevelSelect}", log);
            Assert.True(ui.isPlaying);
            // 60 frames later the locked tile has not changed the scene, and the level-select
            // panel is fully shown.
            game.Run("frames 60");
            Assert.Equal(1, Scene);
            Assert.Equal(1f, MenuHUDMan.MHM.levelSelect.alpha);

            game.Run("button Back");
            Assert.Equal(1f, MenuHUDMan.MHM.mainMenu.alpha);
            Assert.Equal(0f, MenuHUDMan.MHM.levelSelect.alpha);

            // Tile 0 needs no saved data to be unlocked, and pressing it loads build index 2
            // within 60 frames.
            game.Run("call Tile0.LevelPanelBeh.ButtonPressed", "frames 60");
            Assert.Equal(2, Scene);
        }

        [Fact]
        public void IAPTileOpensThePanelLoadsNothingAndTheGameStaysUnpaid()
        {
            using Game game = ToMenu();
            // This tile is the purchase gate: it shows the unlock subtitle in place of a level.
            Assert.Equal("Unlock Full Game", Tile(4).subtitleText.text);
            Assert.False(MenuHUDMan.MHM.IAPPanel.activeSelf);
            // Pressing it opens the purchase panel instead of loading a level, so the scene stays
            // 1, the loading screen stays at alpha 0 and no unlock is recorded.
            game.Run("call Tile4.LevelPanelBeh.ButtonPressed", "frames 60");
            Assert.True(MenuHUDMan.MHM.IAPPanel.activeSelf);
            Assert.Equal(1, Scene);
            Assert.Equal(0f, MenuHUDMan.MHM.loadingScreen.alpha);
            Assert.False(MenuMan.MM.CheckFullGameUnlocked());
        }

        [Fact]
        public void OptionsWidgetsSaveToPlayerPrefsSurviveASceneLoadAndSetTheMasterVolume()
        {
            using Game game = ToMenu();
            MenuHUDMan hud = MenuHUDMan.MHM;
            // Each slider value is set and then passed to its OptionsMan handler explicitly, as
            // the slider's change event would do.
            hud.masterVolSlider.value = 0.3f;
            OptionsMan.OM.UpdateMasterVol(hud.masterVolSlider.value);
            hud.sensitivitySlider.value = 1.75f;
            OptionsMan.OM.UpdateSensitivity(hud.sensitivitySlider.value);
            Assert.Equal(0.3f, PlayerPrefs.GetFloat("MasterVolume"));
            // The master volume goes to AudioListener.volume as well as to PlayerPrefs.
            Assert.Equal(0.3f, AudioListener.volume);

            OptionsMan before = OptionsMan.OM;
            // ClearUserData reloads the menu and creates a new OptionsMan. The new one must read
            // 0.3 and 1.75 back from PlayerPrefs, which shows that clearing user data leaves the
            // options in place.
            game.Run("call MenuManager.MenuMan.ClearUserData", "frames 2");
            Assert.NotSame(before, OptionsMan.OM);
            Assert.Equal(0.3f, OptionsMan.OM.masterVol);
            Assert.Equal(1.75f, MenuHUDMan.MHM.sensitivitySlider.value);
            Assert.Equal(1.75f, PlayerPrefs.GetFloat("Sensitivity"));
            // Loading the first level carries the saved sensitivity into the in-game HUD's slider
            // as well.
            game.Run("call Tile0.LevelPanelBeh.ButtonPressed", "frames 60");
            Assert.Equal(1.75f, HUDMan.HM.sensitivitySlider.value);
            // Both energy-bar side toggles are switched on in turn, each followed by its handler;
            // the left one, set last, ends up as the only one on.
            game.Run("set HUD.HUDMan.energyBarRightToggle.isOn true", "call HUD.HUDMan.EnergyBarRightChange",
                "set HUD.HUDMan.energyBarLeftToggle.isOn true", "call HUD.HUDMan.EnergyBarLeftChange");
            Assert.False(HUDMan.HM.energyBarRightToggle.isOn); // the bar's side toggles share a group
        }

        [Fact]
        public void EachMenuDataActionDeletesOrWritesItsFilesAndReloadsTheMenu()
        {
            using Game game = ToMenu();
            // Runs one menu action and checks that it reloaded the menu: after two frames there is
            // a fresh MenuMan.MM and the scene is still 1. Each step below first seeds a file or
            // pref for the action to remove, so its check fails if the action did nothing.
            void Act(string action)
            {
                MenuMan before = MenuMan.MM;
                game.Run("call MenuManager.MenuMan." + action, "frames 2");
                Assert.NotSame(before, MenuMan.MM);
                Assert.Equal(1, Scene);
            }
            Files.Save(true, Files.secureInfo, Files.fullGameUnlockedTag);
            Act("ClearSecureIAPData");
            Assert.False(Files.Exists(Files.secureInfo, Files.fullGameUnlockedTag));

            Files.Save(true, Files.persistentObjs, "cam" + Files.collectCamDestroyedTag);
            Act("ClearUserData");
            Assert.False(Files.Exists(Files.persistentObjs, "cam" + Files.collectCamDestroyedTag));

            PlayerPrefs.SetFloat("MasterVolume", 0.2f);
            Act("DefaultOptions");
            Assert.False(PlayerPrefs.HasKey("MasterVolume"));

            // UnlockAllLevels writes the lock flags as false instead of deleting them, and records
            // that it was used.
            Act("UnlockAllLevels");
            Assert.False(Files.Load<bool>(Files.levelDetails, "Level 7" + Files.lockedTag));
            Assert.True(Files.Exists(Files.gameInfo, Files.unlockAllLevelsUsedTag));
            Assert.False(Tile(7).LevelLocked);
            Assert.Equal("Unlock Full Game", Tile(7).subtitleText.text); // the purchase gate still holds

            Files.Save(3, Files.achievementProgress, Files.timesDiedTag);
            // ClearPlayerProgress removes level lock flags, the unlock-all marker and achievement
            // counts; with no lock flag, Tile 7 reads as locked again.
            Act("ClearPlayerProgress");
            Assert.False(Files.Exists(Files.levelDetails, "Level 7" + Files.lockedTag));
            Assert.False(Files.Exists(Files.gameInfo, Files.unlockAllLevelsUsedTag));
            Assert.False(Files.Exists(Files.achievementProgress, Files.timesDiedTag));
            Assert.True(Tile(7).LevelLocked);
        }

        [Fact]
        public void SocialManSignsInReportsAchievementsAndScoresAndTheRatePromptShowsOnce()
        {
            List<string> log = new List<string>();
            // The log is hooked before ToMenu so that sign-in messages logged during startup are
            // caught.
            Debug.Logged += log.Add;
            try
            {
                using Game game = ToMenu(() => Files.Save(10, Files.gameInfo, Files.numEarntStarsTag));
                Assert.Contains("Authentication successful", log);
                Assert.True(Social.localUser.authenticated);
                // The failure box is forced on, and 90 frames later it has closed again with the
                // user signed in.
                MenuHUDMan.MHM.SetDisplayAuthenticationFailureBox(true);
                game.Run("frames 90");
                Assert.False(MenuHUDMan.MHM.authenticationFailureBox.activeSelf);

                // Achievement progress is reported exactly as given (40.0), while the leaderboard
                // time 12.5 is stored as the long 12500, scaled by 1000.
                SocialMan.ProgressAchievement(SocialMan.SPEED_GEEK_INDEX, 40.0);
                SocialMan.PostToLeaderboard(1, 12.5f);
                Assert.Equal(40.0, Social.ReportedAchievements["CgkI-_6M-8YEEAIQGg"]);
                Assert.Contains(new KeyValuePair<string, long>(SocialMan.LEVEL1_LB_ID_ANDROID, 12500), Social.ReportedScores);

                // On this first menu visit with 10 saved stars the rate prompt is up; after the
                // reload caused by ClearUserData it does not show again.
                Assert.True(MenuHUDMan.MHM.rateGamePrompt.activeSelf);
                game.Run("call MenuManager.MenuMan.ClearUserData", "frames 2");
                Assert.False(MenuHUDMan.MHM.rateGamePrompt.activeSelf);
            }
            finally { Debug.Logged -= log.Add; }
        }
    }
}
