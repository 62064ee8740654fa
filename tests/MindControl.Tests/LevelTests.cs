/*
 * Plays whole levels through a scripted Game host and checks what the player sees and what gets
 * saved: loading, the intro, flinging, pausing, death and respawn, level completion, tutorial
 * panels, thought bubbles, music and the finale. Each test creates its own Game and starts the
 * tutorial scene with Tutorial. It then passes Game.Run text commands such as frames, set, call,
 * spawn, move, drag and button, and reads the results from the singletons HUDMan.HM, InputBeh.IB,
 * PlayerBeh.PB, GameMan.GM and AudioMan.AM. Assertions only see state reached by commands already
 * run, so the command order and the frame counts between checks carry the timing of each scenario.
 * Saved progress is read back with Files.Load and the tag constants on Files.
 */
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MindControl.Tests
{
    /// <summary>
    /// No test shares a fixture. Each one creates its own Game, and the using declaration disposes
    /// it when the method ends, even when an assertion throws first.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Slash-separated names such as "Raised/CP" are passed through unchanged, the same way the
        /// script commands address children of spawned objects.
        /// </summary>
        static GameObject Find(string name) { return Host.Find(name); }

        [Fact]
        public void LevelStartsBehindTheLoadingScreenThenTheTutorialPlayerStartsAtItsMarkerWithHudAndNoTimer()
        {
            using var game = new Game();
            // These checks run before any frames are stepped with Run. The loading screen is fully
            // opaque, input is off, and neither the thanks box nor the authentication failure box
            // is showing.
            game.Tutorial(20);
            Assert.Equal(1f, HUDMan.HM.loadingScreen.alpha);
            Assert.False(InputBeh.IB.InputEnabled);
            Assert.False(HUDMan.HM.ThanksForBuyingBox.activeSelf || HUDMan.HM.authenticationFailureBox.activeSelf);
            // After 300 frames the loading screen has faded to 0 and the HUD to 1. The player's x
            // must equal the StartMarker x when both are rounded to one decimal place, which is
            // what the precision argument of 1 does.
            game.Run("frames 300");
            Assert.Equal(0f, HUDMan.HM.loadingScreen.alpha);
            Assert.Equal(1f, HUDMan.HM.gameHudCanvasGroup.alpha);
            Assert.True(InputBeh.IB.InputEnabled);
            Assert.Equal(Find("StartMarker").transform.position.x, PlayerBeh.PB.transform.position.x, 1);
            // The time text stays disabled in the tutorial, even after the level has started.
            Assert.False(HUDMan.HM.time.enabled);
        }

        [Fact]
        public void IntroHoldsInputWithTheSkipButtonAndSkipIntroStartsTheGameAndTheTutorial()
        {
            using var game = new Game();
            game.Tutorial(5);
            // The intro flags are set before the first frames run, so the intro plays. The skip
            // button is visible and input stays off the whole time it is playing.
            game.Run("set GameManager.GameMan.hasIntroAnimation true", "set GameManager.GameMan.introAnimationName IntroAnimationTutorial",
                "frames 100");
            Assert.True(HUDMan.HM.skipButton.activeSelf);
            Assert.False(InputBeh.IB.InputEnabled);
            // SkipIntro does four observable things: it hides the skip button, gives input back,
            // opens the tutorial and starts the level clock, which is why GetLevelTime is above
            // zero.
            game.Run("call HUD.HUDMan.SkipIntro", "frames 200");
            Assert.False(HUDMan.HM.skipButton.activeSelf);
            Assert.True(InputBeh.IB.InputEnabled);
            Assert.True(HUDMan.HM.tuteCon.ShowingTutorial);
            Assert.True(GameMan.GM.GetLevelTime() > 0f);
            Assert.Equal(Find("StartMarker").transform.position.x, PlayerBeh.PB.transform.position.x, 1);
        }

        [Fact]
        public void DragFlingsThePlayerSpendingEnergyThatRegeneratesAndTooLittleEnergyDoesNotFling()
        {
            using var game = new Game();
            game.Tutorial();
            // The drag runs from 0,0 to 0,2.5. It must give an upward speed above 5, and the
            // energy left must fall between 1 and 99, meaning the fling cost something but did not
            // empty the bar.
            game.Run("drag 0 0 0 2.5");
            Assert.True(PlayerBeh.PB.GetComponent<Rigidbody2D>().velocity.y > 5f);
            float spent = PlayerBeh.PB.CurEnergy;
            Assert.InRange(spent, 1f, 99f);
            // Thirty frames later, regeneration has raised energy above the amount left after the
            // fling, but the radial bar is still short of full.
            game.Run("frames 30");
            Assert.True(PlayerBeh.PB.CurEnergy > spent);
            Assert.True(HUDMan.HM.radialEnergyBarImg.fillAmount < 1f);

            // Regeneration is switched off and energy set to 4, so energy can only change by being
            // spent. A second, longer drag leaves it at exactly 4, and vertical speed falls below
            // the earlier reading, so no new impulse was applied.
            game.Run("set Player.PlayerBeh.energyRegenRate 0", "set Player.PlayerBeh.CurEnergy 4");
            float vy = PlayerBeh.PB.GetComponent<Rigidbody2D>().velocity.y;
            game.Run("drag 0 0 0 5");
            Assert.Equal(4f, PlayerBeh.PB.CurEnergy);
            Assert.True(PlayerBeh.PB.GetComponent<Rigidbody2D>().velocity.y < vy);
        }

        [Fact]
        public void BackPausesTimeAndAudioAndThePauseMenuButtonsContinueRestartAndLeave()
        {
            using var game = new Game();
            game.Tutorial();
            // The Back button only sets the "Pause" trigger on the pause animator. The pause
            // itself is checked after TogglePaused has been called: timeScale 0, the global audio
            // listener paused and input off.
            game.Run("button Back");
            Assert.True(HUDMan.HM.pauseAnim.IsTriggerSet("Pause"));
            game.Run("call HUD/pauseAnim.PauseMenuHelper.TogglePaused");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(AudioListener.pause);
            Assert.False(InputBeh.IB.InputEnabled);
            // Continue needs ContinuePressed followed by a second TogglePaused. timeScale comes
            // back to GameMan.GM.gameTimeScale rather than a fixed 1.
            game.Run("call HUD.HUDMan.ContinuePressed", "call HUD/pauseAnim.PauseMenuHelper.TogglePaused");
            Assert.Equal(GameMan.GM.gameTimeScale, Time.timeScale);
            Assert.False(AudioListener.pause);
            Assert.True(InputBeh.IB.InputEnabled);

            // With confRestartLevel on, RestartLevelPressed only opens the confirmation box.
            // RestartLevel then reloads the level, which shows up as a new GameMan instance while
            // the active build index stays the tutorial's.
            game.Run("set OptionsManager.OptionsMan.confRestartLevel true", "call HUD.HUDMan.RestartLevelPressed");
            Assert.True(HUDMan.HM.restartLevelConfBox.activeSelf);
            GameMan before = GameMan.GM;
            game.Run("call HUD.HUDMan.RestartLevel", "frames 300");
            Assert.NotSame(before, GameMan.GM);
            Assert.Equal(Scenes.Tutorial, SceneManager.GetActiveScene().buildIndex);

            // The main-menu path follows the same pattern: with confMainMenu on, a confirmation
            // box comes first, and GoToMainMenu switches the active scene to the main menu.
            game.Run("set OptionsManager.OptionsMan.confMainMenu true", "call HUD.HUDMan.MainMenuPressed");
            Assert.True(HUDMan.HM.mainMenuConfBox.activeSelf);
            game.Run("call HUD.HUDMan.GoToMainMenu", "frames 10");
            Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void DeathIsCountedAndRespawnsAtTheLastCheckpointOrReloadsTheLevelWithoutOne()
        {
            using var game = new Game();
            game.Tutorial();
            // One death raises both the per-level NumDeaths and the saved timesDied achievement
            // counter to 1.
            game.Run("call Player.PlayerDeathMan.Death SAW");
            Assert.True(PlayerBeh.PB.Dead);
            Assert.Equal(1, GameMan.GM.NumDeaths);
            Assert.Equal(1, Files.Load<int>(Files.achievementProgress, Files.timesDiedTag));
            GameMan first = GameMan.GM;
            // No checkpoint has been reached yet, so this death reloads the level. A different
            // GameMan instance afterwards proves it, along with a live player and input enabled.
            game.Run("frames 300");
            Assert.NotSame(first, GameMan.GM);
            Assert.False(PlayerBeh.PB.Dead);
            Assert.True(InputBeh.IB.InputEnabled);

            GameMan second = GameMan.GM;
            // Going to x 15 and waiting 10 frames comes before the LASER death. Afterwards the
            // GameMan instance is the same object and the player is back between x 14 and 16, so
            // this death respawns at a checkpoint instead of reloading.
            game.Run("move Player 15 1", "frames 10", "move Player 10 1", "call Player.PlayerDeathMan.Death LASER", "frames 120");
            Assert.Same(second, GameMan.GM);
            Assert.False(PlayerBeh.PB.Dead);
            // The saved death count carries over the earlier reload and now reads 2.
            Assert.Equal(2, Files.Load<int>(Files.achievementProgress, Files.timesDiedTag));
            Assert.InRange(PlayerBeh.PB.transform.position.x, 14f, 16f);
            Assert.True(ParticleMan.PM.hit, "the effect prefabs outlive the respawn");

            // The parent is spawned inactive, and the checkpoint's base markers are placed at
            // local y 1 and 4 before the parent is activated. The expected collider height of 3 is
            // 4 minus 1.
            game.Run("spawn SpriteRenderer Raised 20 0", "call Raised.GameObject.SetActive false", "spawn CheckpointBeh Raised/CP 0 0",
                "set Raised/CP/bottomBase.Transform.localPosition 0,1", "set Raised/CP/topBase.Transform.localPosition 0,4", "call Raised.GameObject.SetActive true");
            Assert.Equal(new Vector2(1f, 3f), Find("Raised/CP").GetComponent<BoxCollider2D>().size);
        }

        [Fact]
        public void ExitPortalCompletesTheLevelWithStarsBestTimeAndTheNextLevelUnlocked()
        {
            using var game = new Game();
            game.Tutorial();
            // Moving the player to x 40 and waiting 200 frames is how these tests finish a level.
            // In the tutorial this opens the tutorial-complete screen, saves the completion flag
            // and clears Level 1's locked flag.
            game.Run("move Player 40 1", "frames 200");
            Assert.True(HUDMan.HM.tutorialCompleteScreen.activeSelf);
            Assert.True(Files.Load<bool>(Files.gameInfo, Files.tutorialCompleteTag));
            Assert.False(Files.Load<bool>(Files.levelDetails, "Level 1" + Files.lockedTag));
            // NextLevelPressed loads the build index right after the tutorial. Once it has loaded,
            // the player is near x 0 to 1 with input on and the level clock running.
            game.Run("call HUD.HUDMan.NextLevelPressed", "frames 300");
            Assert.Equal(Scenes.Tutorial + 1, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(Vector3.one, PlayerBeh.PB.transform.localScale); // out of the starting portal, the timer running
            Assert.InRange(PlayerBeh.PB.transform.position.x, 0f, 1f);
            Assert.True(InputBeh.IB.InputEnabled && GameMan.GM.GetLevelTime() > 0f);

            // The reported-score list is cleared so that Assert.Single only sees the score from
            // finishing this level.
            Social.ReportedScores.Clear();
            game.Run("move Player 40 1", "frames 300");
            Assert.True(HUDMan.HM.levelCompleteScreen.activeSelf);
            // The leaderboard value is the saved best time in seconds times 1000, turned into a
            // long by Convert.ToInt64, which rounds to the nearest whole number. For example,
            // 12.3456 seconds becomes 12346.
            Assert.Equal(System.Convert.ToInt64(Files.Load<float>(Files.levelDetails, "Level 1" + Files.bestTimeTag) * 1000f), Assert.Single(Social.ReportedScores).Value);
            Assert.Equal(new[] { true, true, true }, GameMan.GM.EarntStars);
            // The time shown on the complete screen is the saved best time run through
            // Utilities.FormatTime. The heading reads "New Best Time" because this is the first
            // completion of Level 1.
            Assert.Equal(Utilities.FormatTime(Files.Load<float>(Files.levelDetails, "Level 1" + Files.bestTimeTag)), HUDMan.HM.levelTimeText.text);
            Assert.Equal("New Best Time", HUDMan.HM.levelTimeHeadingText.text);
            // Completing Level 1 clears Level 2's locked flag and shows the next-level button.
            Assert.False(Files.Load<bool>(Files.levelDetails, "Level 2" + Files.lockedTag));
            Assert.True(HUDMan.HM.nextLevelButton.activeSelf);
        }

        [Fact]
        public void TutorialPanelsShowTheirTextAndTheClosePromptHidesThem()
        {
            using var game = new Game();
            game.Tutorial();
            TutorialController tc = HUDMan.HM.tuteCon;
            Assert.True(tc.ShowingTutorial);
            // The tutorial opens showing its first panel, whose text starts with the drag
            // instruction line.
            Assert.StartsWith("Drag anywhere to fling.\n", tc.tuteText.text);
            // TutorialTriggerEntered 1 switches to panel index 1. Panel 0 is hidden, and after 120
            // frames panel 1's canvas group is at alpha 1 to two decimal places.
            game.Run("call HUD.HUDMan.TutorialTriggerEntered 1", "frames 120");
            Assert.True(tc.tutePanels[1].activeSelf);
            Assert.False(tc.tutePanels[0].activeSelf);
            Assert.Equal(1f, tc.canvasGroups[1].alpha, 2);
            Assert.StartsWith("Each fling uses energy.", tc.tuteText.text);
            // The close prompt ends the tutorial display and hides the current panel.
            game.Run("call HUD/tuteCon.TutorialController.ClosePromptPressed", "frames 120");
            Assert.False(tc.ShowingTutorial);
            Assert.False(tc.tutePanels[1].activeSelf);
        }
            [Fact]
        public void ThoughtBubbleTriggerShowsItsMessagesWithInputHeldAndTheDeathMessageFollowsADeathInALevel()
        {
            using var game = new Game();
            game.Tutorial();
            // The tutorial prompt is closed first. A bubble trigger at x 5 then gets two messages
            // of 1 each and holds input for 1, and a ThoughtBubbleCloseTrigger waits at x 10.
            // Moving onto the first trigger shows its first message at once, with input off.
            game.Run("call HUD/tuteCon.TutorialController.ClosePromptPressed", "frames 120", "spawn ThoughtBubbleTrigger+BoxCollider2D TB 5 1", "set TB.BoxCollider2D.isTrigger true", "set TB.BoxCollider2D.size 2,4",
                "set TB.ThoughtBubbleTrigger.messages Where am I?;What is this place?", "set TB.ThoughtBubbleTrigger.displayTimes 1;1",
                "set TB.ThoughtBubbleTrigger.disableInputForDisplayTime true", "set TB.ThoughtBubbleTrigger.inputDisableTime 1",
                "spawn ThoughtBubbleCloseTrigger+BoxCollider2D Close 10 1", "set Close.BoxCollider2D.isTrigger true", "move Player 5 1", "frames 5");
            Assert.Contains(HUDMan.HM.tbTexts, t => t.text == "Where am I?");
            Assert.False(InputBeh.IB.InputEnabled);
            // After 80 more frames the second message is on the HUD. After 200 more, input is back
            // and the HUD reports it is free for another bubble.
            game.Run("frames 80");
            Assert.Contains(HUDMan.HM.tbTexts, t => t.text == "What is this place?");
            game.Run("frames 200");
            Assert.True(InputBeh.IB.InputEnabled);
            Assert.True(HUDMan.HM.FreeToDisplayThoughtBubble());

            // Leaving the first trigger and entering it again shows nothing, so the HUD stays
            // free. The trigger only displays once.
            game.Run("move Player 2 1", "frames 5", "move Player 5 1", "frames 5");
            Assert.True(HUDMan.HM.FreeToDisplayThoughtBubble());
            // A second trigger with a 5-long message takes the HUD, so it is no longer free.
            // Reaching the close trigger at x 10 frees it, and the close trigger's object ends up
            // inactive.
            game.Run("spawn ThoughtBubbleTrigger+BoxCollider2D TB2 8 1", "set TB2.BoxCollider2D.isTrigger true", "set TB2.ThoughtBubbleTrigger.messages Hmm.",
                "set TB2.ThoughtBubbleTrigger.displayTimes 5", "move Player 8 1", "frames 5");
            Assert.False(HUDMan.HM.FreeToDisplayThoughtBubble());
            game.Run("move Player 10 1", "frames 5");
            Assert.True(HUDMan.HM.FreeToDisplayThoughtBubble());
            Assert.False(Find("Close").activeSelf);

            // The tutorial is finished and the next level loaded before the FIRE death. In that
            // level the death puts "Too hot!" into a HUD bubble.
            game.Run("move Player 40 1", "frames 200", "call HUD.HUDMan.NextLevelPressed", "frames 300", "call Player.PlayerDeathMan.Death FIRE", "frames 5");
            Assert.Contains(HUDMan.HM.tbTexts, t => t.text == "Too hot!");
        }
        [Fact]
        public void ADeathUnderABubbleThatHoldsInputLeavesInputOffUntilTheRespawnGivesItBack()
        {
            using var game = new Game();
            game.Tutorial();
            // The checkpoint at x 15 is reached first. A bubble at x 18 holds input for its two
            // messages, and a mine with floatAmp 0, so it stays where it was spawned, is placed
            // beside the player and kills it.
            game.Run("call HUD/tuteCon.TutorialController.ClosePromptPressed", "frames 120", "move Player 15 1", "frames 30",
                "spawn ThoughtBubbleTrigger+BoxCollider2D TB 18 1", "set TB.BoxCollider2D.isTrigger true", "set TB.ThoughtBubbleTrigger.messages One;Two",
                "set TB.ThoughtBubbleTrigger.displayTimes 3;3", "set TB.ThoughtBubbleTrigger.disableInputForDisplayTime true", "move Player 18 1", "frames 5",
                "spawn CircleCollider2D+MineBeh Mine 18.6 0.6", "set Mine.CircleCollider2D.isTrigger true", "set Mine.MineBeh.floatAmp 0", "frames 10");
            Assert.True(PlayerBeh.PB.Dead);
            // Input is still off after the death, and a drag made while dead spends nothing,
            // leaving energy at the full 100.
            Assert.False(InputBeh.IB.InputEnabled);
            game.Run("drag 18 1 18 4");
            Assert.Equal(100f, PlayerBeh.PB.CurEnergy);
            // The respawn gives input back even though the bubble had turned it off.
            game.Run("frames 60");
            Assert.False(PlayerBeh.PB.Dead);
            Assert.True(InputBeh.IB.InputEnabled);
        }

        [Fact]
        public void HoldingTheMouseOnAPickableCarriesItAndReleasingDropsIt()
        {
            using var game = new Game();
            game.Tutorial();
            // The box gets the "Pickable" tag and layer 9 before it settles for 30 frames. The
            // drag starts on the box's own position.
            game.Run("spawn PickableBeh+BoxCollider2D+SpriteRenderer+PickableSpriteSwitchBeh Box 3 0.5", "set Box.GameObject.tag Pickable", "set Box.GameObject.layer 9", "frames 30");
            PickableBeh box = Find("Box").GetComponent<PickableBeh>();
            Vector3 player = PlayerBeh.PB.transform.position;
            // The drag carries the box to its end point, 3.4,0.9, within 0.1. On release it is no
            // longer being moved, its gravity scale is back to 1 and the player has not moved, so
            // a drag on a pickable is not a fling.
            game.Run("drag 3 0.5 3.4 0.9");
            Assert.True(Vector3.Distance(new Vector3(3.4f, 0.9f, 0f), box.transform.position) < 0.1f);
            Assert.False(box.BeingMoved);
            Assert.Equal(1f, box.GetComponent<Rigidbody2D>().gravityScale);
            Assert.True(Vector3.Distance(player, PlayerBeh.PB.transform.position) < 0.1f);
            // After 60 frames of gravity the box is back on the floor at y 0.5, compared to one
            // decimal place.
            game.Run("frames 60");
            Assert.Equal(0.5f, box.transform.position.y, 1);
        }
            [Fact]
        public void PersistentObjectSavedAtTheCheckpointIsRestoredOnRespawn()
        {
            using var game = new Game();
            game.Tutorial();
            // The box starts at x 3 with gravity 0. The player reaches the checkpoint at x 15
            // while the box is still at 3, and only then is the box moved to x 8.
            game.Run("spawn PickableBeh+BoxCollider2D+SpriteRenderer+PickableSpriteSwitchBeh+ObjectPersistence Box 3 0.5", "set Box.GameObject.tag Pickable",
                "set Box.Rigidbody2D.gravityScale 0", "frames 30", "move Player 15 1", "frames 10", "move Box 8 0.5", "move Player 10 1", "frames 30");
            Transform box = Find("Box").transform;
            Assert.Equal(8f, box.position.x, 1);
            // After the ELEC respawn the box is back at x 3 and keeps its gravity scale of 0, both
            // values from when the checkpoint was reached. The player is back at x 15.
            game.Run("call Player.PlayerDeathMan.Death ELEC", "frames 200");
            Assert.False(PlayerBeh.PB.Dead);
            Assert.Equal(3f, box.position.x, 1);
            Assert.Equal(0f, box.GetComponent<Rigidbody2D>().gravityScale);
            Assert.Equal(15f, PlayerBeh.PB.transform.position.x, 1);
        }
            /// <summary>
            /// Reads a private instance field of the live AudioMan.AM by reflection. A misspelt
            /// name makes GetField return null, and the GetValue call then throws a
            /// NullReferenceException.
            /// </summary>
            static AudioSource Source(string name) { return (AudioSource)typeof(AudioMan).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AudioMan.AM); }

        [Fact]
        public void LevelMusicAndAmbienceStartKeepPlayingThroughThePauseFadeAndGiveWayToTheLevelCompleteTrack()
        {
            using var game = new Game();
            game.Tutorial();
            AudioSource music = Source("mainThemeSource"), ambience = Source("ambienceSource");
            // Once the tutorial has started, the music source plays mainThemeTrack and the
            // ambience source plays gameAmbience.
            Assert.Equal("mainThemeTrack", music.clip.name);
            Assert.Equal("gameAmbience", ambience.clip.name);
            Assert.True(music.isPlaying && ambience.isPlaying);
            // Pausing sets the global AudioListener.pause, but the music source is not stopped. It
            // still reports playing with a time above 0.
            game.Run("button Back", "call HUD/pauseAnim.PauseMenuHelper.TogglePaused", "frames 10");
            Assert.True(AudioListener.pause);
            Assert.True(music.isPlaying && music.time > 0f);
            // FadeOutMainTheme 1 runs after unpausing. Thirty frames in, the volume is somewhere
            // between 0.01 and 0.49, and sixty frames later it has reached 0.
            game.Run("call HUD.HUDMan.ContinuePressed", "call HUD/pauseAnim.PauseMenuHelper.TogglePaused", "call AudioManager.AudioMan.FadeOutMainTheme 1", "frames 30");
            Assert.InRange(music.volume, 0.01f, 0.49f);
            game.Run("frames 60");
            Assert.Equal(0f, music.volume);
            // Finishing the level swaps the music clip to levelCompleteTrack and plays it at the
            // options music volume, so the faded-out volume of 0 is not carried over.
            game.Run("move Player 40 1", "frames 200");
            Assert.Equal("levelCompleteTrack", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.Equal(OptionsMan.OM.musicVol, music.volume);
        }
        [Fact]
        public void FinaleRunsThroughItsStepsToTheCreditsAndBackToTheMenu()
        {
            using var game = new Game();
            game.Tutorial();
            // The finale is spawned after the tutorial prompt is closed. Two frames pass before
            // SetState so the new component can start before it is switched on.
            game.Run("call HUD/tuteCon.TutorialController.ClosePromptPressed", "frames 120", "spawn FinaleBeh Finale 5 0.5");
            FinaleBeh f = Host.Find("Finale").GetComponent<FinaleBeh>();
            // Starting the finale takes input away, brings the player to x 7 and shows the first
            // alarm line with its "(0)" suffix.
            game.Run("frames 2", "call Finale.FinaleBeh.SetState true", "frames 150");
            Assert.False(InputBeh.IB.InputEnabled);
            Assert.Equal(7f, PlayerBeh.PB.transform.position.x, 1);
            Assert.Contains(HUDMan.HM.tbTexts, t => t.text == "What was that alarm? (0)");
            // The control-desk step switches on the alien control-desk camera and shows the
            // power-failure line in the first control-panel alien's bubble. Four hundred frames
            // later the camera is off and the "(1)" alarm line is on the HUD.
            game.Run("call Finale.FinaleBeh.SwitchToAlienControlDesk", "frames 130");
            Assert.Equal("Power failure in the core.", f.alienCP1.tbTexts[0].text);
            Assert.True(f.alienControlDeskCam.gameObject.activeSelf);
            game.Run("frames 400");
            Assert.False(f.alienControlDeskCam.gameObject.activeSelf);
            Assert.Contains(HUDMan.HM.tbTexts, t => t.text == "What was that alarm? (1)");
            // The alien steps are called in order, each followed by 300 frames. By the end, the
            // second main alien shows the "(2)" freeze line.
            game.Run("call Finale.FinaleBeh.AliensEnter", "frames 300");
            Assert.Equal("The specimen has escaped! (0)", f.mainAlien1.tbTexts[0].text);
            game.Run("call Finale.FinaleBeh.AliensPart1", "frames 300", "call Finale.FinaleBeh.AliensPart2", "frames 300", "call Finale.FinaleBeh.AliensPart3", "frames 300");
            Assert.Equal("Freeze it! (2)", f.mainAlien2.tbTexts[0].text);
            // OutroTB brings the outro bubble's canvas group up to full alpha.
            game.Run("call Finale/Outro.OutroAnimationHelper.OutroTB", "frames 60");
            Assert.Equal(1f, f.outroTBCanvasGroup.alpha);
            // The credit canvas groups, the player visuals and the death sprite renderer are all
            // read before AliensPart4 starts the last stretch.
            CanvasGroup[] credits = HUDMan.HM.creditsParent.GetComponentsInChildren<CanvasGroup>();
            float[] shown = new float[credits.Length];
            GameObject visuals = PlayerBeh.PB.playerVisuals;
            SpriteRenderer dead = PlayerBeh.PB.GetComponent<PlayerDeathMan>().dsr;
            bool frozen = false;
            game.Run("call Finale.FinaleBeh.AliensPart4");
            // Steps one frame at a time, for at most 3600 frames, until the main menu becomes
            // active. Along the way it records each credit group's highest alpha and whether the
            // player visuals were ever hidden while the death sprite showed frozenSprite.
            for (int i = 0; i < 3600 && SceneManager.GetActiveScene().buildIndex != Scenes.MainMenu; i++)
            {
                game.Run("frames 1");
                frozen |= !visuals.activeSelf && dead.sprite == f.frozenSprite;
                for (int c = 0; c < credits.Length; c++) shown[c] = Mathf.Max(shown[c], credits[c].alpha);
            }
            // The array comparison also checks the count, so there must be exactly three credit
            // groups and each must have reached alpha 1.
            Assert.Equal(new[] { 1f, 1f, 1f }, shown);
            Assert.True(frozen);
            Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void TheLevel25LeaveClipTurnsBothAliensToThrustLeftAndTheFirstLooksLeft()
        {
            using var game = new Game();
            game.Tutorial();
            // Both alien helpers are linked to the leave helper by name, and two frames pass
            // before the switch is called.
            game.Run("spawn Animator+AlienAnimationHelper Alien1 6 3", "spawn Animator+AlienAnimationHelper Alien2 8 3", "spawn Lvl25AlienLeaveAnimationHelper Leave 7 3",
                "set Leave.Lvl25AlienLeaveAnimationHelper.alien1Helper Alien1", "set Leave.Lvl25AlienLeaveAnimationHelper.alien2Helper Alien2",
                "frames 2", "call Leave.Lvl25AlienLeaveAnimationHelper.SwitchAliensToMoveThrust");
            Animator a1 = Find("Alien1").GetComponent<Animator>(), a2 = Find("Alien2").GetComponent<Animator>();
            // Both aliens have MoveThrust on. The first alien's trigger log is RotateThrustLeft
            // then MoveEyeLeft in that order, and the second gets only RotateThrustLeft.
            Assert.True(a1.GetBool("MoveThrust") && a2.GetBool("MoveThrust"));
            Assert.Equal(new[] { "RotateThrustLeft", "MoveEyeLeft" }, a1.triggerLog);
            Assert.Equal(new[] { "RotateThrustLeft" }, a2.triggerLog);
        }

        [Fact]
        public void AnAlienBubbleFadesOutEachMessageBeforeTheNextFadesInAndThenHides()
        {
            using var game = new Game();
            game.Tutorial();
            game.Run("spawn AlienBeh Al 6 3", "frames 2");
            AlienBeh al = Find("Al").GetComponent<AlienBeh>();
            // InitThoughtBubble is called directly with two messages of 1 each. After 110 frames
            // the left bubble is fully shown, and 90 frames later, with both messages done, it is
            // at alpha 0.
            al.InitThoughtBubble(new[] { "Hello", "Goodbye" }, new[] { 1f, 1f });
            game.Run("frames 110");
            Assert.Equal(1f, al.tbLeftCanvasGroup.alpha);
            game.Run("frames 90");
            Assert.Equal(0f, al.tbLeftCanvasGroup.alpha);
        }
    }
}
