/*
 * Full-game tests that each build a GameDriver with paid: true, walk the menus with pressed keys
 * and check SwarmGame's static state, the top screen and the save files in the driver's storage
 * folder. The private helpers at the end chain the common steps: StartFullGame reaches the main
 * menu with the save loaded, StartLevel enters a stage from the level menu, and ClearLevel kills
 * every bug and reads the results screen. Values in the running game are set and read through
 * d.Do, d.Get and d.Until, so they run inside a game frame, and screen fields are reached by
 * reflection through GameDriver.Field. Two tests dispose one driver and then start another on the
 * same storage folder to check what was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Text;
using Xunit;
using static Swarm.Tests.GameDriver;

namespace Swarm.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and this collection name is shared
    /// with LevelTests, so no two games touch SwarmGame's static fields or MonoGame's keyboard list
    /// at the same time.
    /// </summary>
    [Collection("Game")]
    public class FullGameTests
    {
        [Fact]
        public void ScoringInTheFullGameEarnsAnExtraLifeAwardsAndWeapons()
        {
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                StartLevel(d);
                // The combo is set in one frame so the game sees all three values together on its
                // next update.
                d.Do(() =>
                {
                    SwarmGame.currentComboScore = 500;
                    SwarmGame.currentComboKills = 50;
                    SwarmGame.currentElapsedCombo = 0;
                });
                Assert.True(d.Until(() => SwarmGame.scores.ExtraLives == 1));
                // The expected 25000 equals the combo score times its kill count (500 × 50).
                Assert.Equal(25000, SwarmGame.currentLevelScore);
                Assert.Equal(0, SwarmGame.currentLifeScore);
                Assert.True(SwarmGame.scores.ShotgunUnlocked);
                Assert.False(SwarmGame.scores.SMGUnlocked);
                Assert.True(SwarmGame.scores.Get50XCombo);

                // Two award screens follow in turn: first the one with ID 5, then the one with ID
                // 2, and the game stays paused while they show.
                AwardShow combo = d.WaitForScreen<AwardShow>();
                Assert.Equal(5, Field<int>(combo, "awardID"));
                Assert.True(SwarmGame.PauseGame);
                // Forty frames pass before Enter at each award screen, and the same wait is used
                // wherever an AwardShow is closed.
                d.Frames(40);
                d.Press(Keys.Enter);
                AwardShow shotgun = d.WaitForScreen<AwardShow>();
                Assert.Equal(2, Field<int>(shotgun, "awardID"));
                d.Frames(40);
                d.Press(Keys.Enter);
                d.WaitForScreen<FirstStageScreen>();
                Assert.False(SwarmGame.PauseGame);
                // Once both awards have been shown, the test expects no award flag to be left set.
                Assert.DoesNotContain(true, SwarmGame.AwardHasChanged);
            }
        }

        [Fact]
        public void ALockedLevelIsRefusedAndAClearedLevelShowsItsResultsBeforeTheNext()
        {
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                // The game writes its save under a JonnyCrushData folder inside the driver's
                // storage folder, so the test can read the XML straight from disk.
                string saves = Path.Combine(d.StorageFolder, "JonnyCrushData", "Scores.xml");
                // One press of Right on the level menu moves the focus to the entry that the next
                // line expects to be level 1.
                FirstStageScreen stage = StartLevel(d, Keys.Right);
                Assert.Equal(1, SwarmGame.CurrentLevel);

                // Level 2's best is set before level 1 is cleared, so the totals on the results
                // screen include a second level.
                d.Do(() => SwarmGame.scores.LevelHighScores2 = 5000);
                // The expected figures fit a total that sums the level bests: before, 0 + 5000 =
                // 5000; after scoring 1200, 1200 + 5000 = 6200.
                Assert.Equal(new[] { "1200", "0", "6200", "5000" }, ClearLevel(d, stage, 1200));
                Assert.Equal(1200, SwarmGame.scores.LevelHighScores1);
                Assert.Equal(2, SwarmGame.CurrentLevel);
                Assert.Equal(2, SwarmGame.scores.LevelsCompleted);
                // Saving happens in later frames, so the file is polled until the new total
                // appears rather than read once.
                Assert.True(d.Until(() => File.ReadAllText(saves).Contains("<TotalHighScore>6200</TotalHighScore>")));
                Assert.Contains("<LevelsCompleted>2</LevelsCompleted>", File.ReadAllText(saves));

                d.Press(Keys.Enter);
                // The next stage may take up to 60 seconds to load, and it must be a new screen
                // object, not the one just cleared.
                FirstStageScreen next = d.WaitForScreen<FirstStageScreen>(60);
                Assert.NotSame(stage, next);
                Assert.Equal(2, SwarmGame.CurrentLevel);
                // The label is compared with its padding spaces, so any change to its padding
                // fails this check.
                Assert.Equal("   LEVEL 2     ", d.Get(() => Field<TextItem>(next, "textPickup").Text));

                // A score of 300 is below level 2's best of 5000, so that best stays and both
                // totals read 6200 (1200 + 5000).
                Assert.Equal(new[] { "300", "5000", "6200", "6200" }, ClearLevel(d, next, 300));
                Assert.Equal(5000, SwarmGame.scores.LevelHighScores2);
                Assert.Equal(3, SwarmGame.scores.LevelsCompleted);
            }
        }

        [Fact]
        public void TheSecretOpensTheGrandFinaleWhoseClearLeadsToTheCredits()
        {
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                // Left, Right, Up, Left pressed on the main menu sets SwarmGame.Unlocked; the Demo
                // weapon test uses the same sequence.
                foreach (Keys key in new[] { Keys.Left, Keys.Right, Keys.Up, Keys.Left })
                {
                    d.Press(key);
                }
                Assert.True(SwarmGame.Unlocked);
                // Three presses of Down move the level menu's focus to the entry the test expects
                // to be level 16.
                FirstStageScreen finale = StartLevel(d, Keys.Down, Keys.Down, Keys.Down);
                Assert.Equal(16, SwarmGame.CurrentLevel);

                d.Do(() =>
                {
                    // The stage's transition off is set to half a second before the bugs are
                    // killed, as in ClearLevel.
                    finale.TransitionOffTime = TimeSpan.FromSeconds(0.5);
                    SwarmGame.CurrentGameLevel.SwarmManager.KillAllBugs();
                });
                Assert.True(d.Until(() => SwarmGame.Level16Complete));
                // After level 16 the completed count is expected to be 17, one past the level
                // number, as 2 follows level 1 above.
                Assert.Equal(17, SwarmGame.scores.LevelsCompleted);
                AwardShow award = d.WaitForScreen<AwardShow>();
                Assert.Equal(11, Field<int>(award, "awardID"));
                d.Frames(40);
                d.Press(Keys.Enter);
                // The credits get 40 seconds to appear, and Enter on them returns to the main
                // menu.
                Assert.NotNull(d.WaitForScreen<Credits>(40));
                d.Press(Keys.Enter);
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>());
            }
        }

        [Fact]
        public void TheFullGamesPauseMenuResumesAndLeavesTheLevel()
        {
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                StartLevel(d);
                d.Press(Keys.Escape);
                d.WaitForScreen<PauseScreen>();
                Assert.True(SwarmGame.PauseGame);
                // Back closes the pause screen and unpauses without leaving the level.
                d.Press(Keys.Back);
                d.WaitForScreen<FirstStageScreen>();
                Assert.False(SwarmGame.PauseGame);

                d.Press(Keys.Escape);
                PauseScreen pause = d.WaitForScreen<PauseScreen>();
                // Ten frames pass before the focus moves; then four presses of Down put the focus
                // on entry 4, counted from 0.
                d.Frames(10);
                for (int i = 0; i < 4; i++)
                {
                    d.Press(Keys.Down);
                }
                Assert.Equal(4, d.Get(() => Field<int>(pause, "currentFocus")));
                d.Press(Keys.X);
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>());
                // Leaving through the pause menu drops the current level and clears the pause
                // flag.
                Assert.Null(SwarmGame.CurrentGameLevel);
                Assert.False(SwarmGame.PauseGame);
            }
        }

        [Fact]
        public void ProgressAndHighScoresAreSavedAndShownOnTheHighScoreAndAwardsScreens()
        {
            string storage;
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                storage = d.StorageFolder;
                d.Do(() =>
                {
                    SwarmGame.scores.LevelHighScores1 = 1500;
                    SwarmGame.scores.LevelHighScores2 = 700;
                    SwarmGame.scores.Kill10000Bugs = true;
                    // Three table entries are added: 900 and 1800 under one name and 3000 with an
                    // empty name.
                    SwarmGame.hsc.SetNewScore(PlayerIndex.One, 900, "Ann");
                    SwarmGame.hsc.SetNewScore(PlayerIndex.One, 3000, "");
                    SwarmGame.hsc.SetNewScore(PlayerIndex.One, 1800, "Ann");
                });
                // SaveGame is expected to go false once the write has finished, so the first game
                // is disposed only after its data is on disk.
                Assert.True(d.Until(() => !SwarmGame.SaveGame));
            }

            // A second game on the same folder must read back what the first one saved.
            using (GameDriver d = new GameDriver(paid: true, storage: storage))
            {
                StartFullGame(d);
                Assert.Equal(1500, SwarmGame.scores.LevelHighScores1);
                Assert.True(SwarmGame.scores.Kill10000Bugs);

                d.Press(Keys.Right);
                d.Press(Keys.Right);
                d.Press(Keys.X);
                HighScore highScore = d.WaitForScreen<HighScore>();
                // Each row joins a name from the left column with the score from the right column;
                // rows that are blank on both sides are dropped.
                string[] rows = d.Get(() => Texts(highScore, "textMessageItemLeft").Zip(Texts(highScore, "textMessageItemRight"),
                    (name, score) => name + " " + score).Where(row => row.Trim().Length > 0).ToArray());
                // The expected rows fit these rules: an empty name is shown as You, only the
                // higher of that name's two scores is listed, and a You row of 2200 (1500 + 700,
                // the two level bests set) is added.
                Assert.Equal(new[] { "You 3000", "Ann 1800", "You 2200" }, rows);

                d.Press(Keys.Back);
                d.WaitForScreen<MainMenuScreen>();
                // After Back, 55 frames pass before the menu keys are pressed, close to WaitMenu's
                // 60-frame wait for the entries to fade in.
                d.Frames(55);
                d.Press(Keys.Right);
                d.Press(Keys.Right);
                d.Press(Keys.Right);
                d.Press(Keys.X);
                Awards awards = d.WaitForScreen<Awards>();
                d.Press(Keys.X);
                Assert.NotNull(d.WaitForScreen<AwardShow>());
                d.Frames(40);
                d.Press(Keys.Enter);
                d.WaitForScreen<Awards>();
                // After one move right, X opens nothing: 10 frames later the same Awards screen is
                // still on top.
                d.Press(Keys.Right);
                d.Press(Keys.X);
                d.Frames(10);
                Assert.Same(awards, d.TopScreen);
                d.Press(Keys.Enter);
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>());
            }
        }

        [Fact]
        public void OptionsAreSavedInTheFullGame()
        {
            string storage;
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                storage = d.StorageFolder;
                // The menu and options keys below set the music level and invert-Y; the test
                // checks only their results, not each key's role.
                d.Press(Keys.Right);
                d.Press(Keys.X);
                d.WaitForScreen<OptionsScreen>();
                d.Press(Keys.X);
                d.Press(Keys.Right);
                d.Press(Keys.Right);
                d.Press(Keys.Enter);
                for (int i = 0; i < 4; i++)
                {
                    d.Press(Keys.Down);
                }
                d.Press(Keys.X);
                d.Press(Keys.Enter);
                d.WaitForScreen<MainMenuScreen>();
                // The music level is compared with the same float expression, 6 / 9f, so the exact
                // equality holds.
                Assert.Equal(6 / 9f, SwarmGame.scores.MusicLevel);
                Assert.True(SwarmGame.scores.InvertY);
            }

            using (GameDriver d = new GameDriver(paid: true, storage: storage))
            {
                StartFullGame(d);
                Assert.Equal(6 / 9f, SwarmGame.scores.MusicLevel);
                // The sound-effects level was not changed in the first game, and it reads back as
                // 0.5.
                Assert.Equal(0.5f, SwarmGame.scores.SFXLevel);
                Assert.True(SwarmGame.scores.InvertY);
            }
        }

        [Fact]
        public void RemovingTheStorageDeviceAsksToChangeItOrGoOnWithoutSaving()
        {
            using (GameDriver d = new GameDriver(paid: true))
            {
                StartFullGame(d);
                string table = Path.Combine(d.StorageFolder, "JonnyCrushData", "Highscores.xml");
                d.Do(() => SwarmGame.hsc.SetNewScore(PlayerIndex.One, 4321, ""));
                // The first table write must be finished before the folder is deleted, so that the
                // removal is what the game reacts to.
                Assert.True(d.Until(() => !SwarmGame.SaveGame));
                // Deleting the storage folder from outside stands in for removing the device, and
                // the game pauses behind a message box.
                Directory.Delete(d.StorageFolder, true);
                MessageBoxScreen box = d.WaitForScreen<MessageBoxScreen>();
                Assert.StartsWith("The selected memory device has been removed.", Message(box));
                Assert.True(SwarmGame.PauseGame);

                // Enter on the removal message takes storage up again: the table is written anew
                // with the earlier score, and the game unpauses.
                d.Press(Keys.Enter);
                Assert.True(d.Until(() => File.Exists(table)));
                Assert.Contains("<Score>4321</Score>", File.ReadAllText(table));
                Assert.False(SwarmGame.PauseGame);
                d.WaitForScreen<MainMenuScreen>();

                Directory.Delete(d.StorageFolder, true);
                d.WaitForScreen<MessageBoxScreen>();
                // Back on a second removal message leads to a warning that progress will not be
                // stored, and the game is not paused meanwhile.
                d.Press(Keys.Back);
                box = d.WaitForScreen<MessageBoxScreen>();
                Assert.StartsWith("All game progress will not be stored", Message(box));
                Assert.False(SwarmGame.PauseGame);

                // Once the player has chosen to go on without saving, a save request must not
                // bring the storage folder back.
                d.Do(() => SwarmGame.SaveGame = true);
                d.Frames(5);
                Assert.False(Directory.Exists(d.StorageFolder));
                d.Press(Keys.Enter);
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>());
            }
        }

        /// <summary>
        /// Starts the full game up to its main menu with the menu bar shown and the save loaded.
        /// </summary>
        private static void StartFullGame(GameDriver d)
        {
            d.ToMainMenu();
            // ToMainMenu returns once the menu is shown, and the load of the save is awaited
            // separately through gameLoaded.
            Assert.True(d.Until(() => SwarmGame.gameLoaded));
        }

        /// <summary>
        /// From the main menu, picks the level the keys move the level select's focus to, and
        /// waits until it is played.
        /// </summary>
        private static FirstStageScreen StartLevel(GameDriver d, params Keys[] keys)
        {
            d.Press(Keys.X);
            d.WaitForScreen<LevelMenuScreen>();
            // Fifty-five frames pass on the level menu before its focus keys are pressed, as after
            // returning to the main menu.
            d.Frames(55);
            foreach (Keys key in keys)
            {
                d.Press(key);
            }
            d.Press(Keys.X);
            // A stage gets up to 60 seconds to load.
            return d.WaitForScreen<FirstStageScreen>(60);
        }

        /// <summary>
        /// Clears the level played on stage with the score given and returns the figures of the
        /// results screen: level score, level best before, total, total before.
        /// </summary>
        private static string[] ClearLevel(GameDriver d, FirstStageScreen stage, long score)
        {
            // The score is set in the same frame as the kill, so the results screen shows exactly
            // the given score.
            d.Do(() =>
            {
                SwarmGame.currentLevelScore = score;
                stage.TransitionOffTime = TimeSpan.FromSeconds(0.5);
                SwarmGame.CurrentGameLevel.SwarmManager.KillAllBugs();
            });
            LevelCompleteScreen results = d.WaitForScreen<LevelCompleteScreen>();
            // The array keeps the order of these field names, which is the order the summary
            // gives.
            return d.Get(() => new[] { "textCurrentLevelScore", "textPreviousLevelScore", "textCurrentTotalScore", "textPreviousTotalScore" }
                .Select(name => Field<TextItem>(results, name).Text).ToArray());
        }

        /// <summary>
        /// Select is lazy, so the texts are read only when the sequence is enumerated; callers do
        /// that inside d.Get, as the high-score test does with ToArray.
        /// </summary>
        private static IEnumerable<string> Texts(GameScreen screen, string field)
        {
            return Field<TextItem[]>(screen, field).Select(item => item.Text);
        }

        private static string Message(MessageBoxScreen box)
        {
            // The message box's text is kept in a private field named message, read here by
            // reflection.
            return Field<string>(box, "message");
        }
    }
}
