/*
 * Runs the game's menus end to end: each test builds a fresh GameDriver, presses keys, waits for a
 * given screen to reach the top of the screen stack, and reads game state back through the
 * driver's Get, Until and Field helpers. Every test is in the "Game" collection, so xUnit never
 * runs them in parallel with one another or with the rule tests that share static SwarmGame state.
 * Choose turns a main-menu position into right presses plus a select, and Strokes replays a key
 * sequence. Volume reads a sound category's level through private fields, and ConsoleCapture
 * redirects Console.Out for one test so it can check what the game printed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using Xunit;
using static Swarm.Tests.GameDriver;

namespace Swarm.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        [Fact]
        public void TrialStartsWithSplashSkippableStoryAndTrialMenu()
        {
            using (GameDriver d = new GameDriver())
            {
                // A driver built with no arguments starts a trial game, so the guide already
                // reports trial mode before any screen is reached.
                Assert.True(Guide.IsTrialMode);
                // The splash has to end on its own before the story screen shows; the next check
                // confirms SplashComplete was set by then.
                Assert.NotNull(d.WaitForScreen<StoryScreen>(60));
                Assert.True(d.Get(() => SwarmGame.SplashComplete));
                // Enter skips the story instead of waiting for it to play out.
                d.Press(Keys.Enter);
                int frames = 0;
                // The ++frames side effect counts how often Until evaluates the condition and is
                // always true, so it never changes the result; the InRange check then bounds how
                // many polls the skip took (1 to 120).
                Assert.True(d.Until(() => ++frames > 0 && TopOfStack() is MainMenuScreen menu && menu.IsActive));
                Assert.InRange(frames, 1, 120);
                // No input device is chosen until a key is pressed on the active main menu; the
                // first Enter there selects it.
                Assert.False(d.Get(() => SwarmGame.IsGamepadSelected));
                d.Press(Keys.Enter);
                Assert.True(d.Until(() => SwarmGame.IsGamepadSelected));
                Assert.True(d.Get(() => SwarmGame.IsTrialMode));
                // In the trial the hsc object is never created.
                Assert.Null(d.Get(() => SwarmGame.hsc));
            }
        }

        [Fact]
        public void ExitBoxCancelKeepsTheMenuAndAcceptEndsTheGame()
        {
            using (GameDriver d = new GameDriver())
            {
                MainMenuScreen menu = d.ToMainMenu();
                // Escape on the main menu opens the exit confirmation box.
                d.Press(Keys.Escape);
                Assert.NotNull(d.WaitForScreen<MessageBoxScreen>());
                // Back cancels the box, and Assert.Same shows the original menu instance comes
                // back rather than a rebuilt one, with the game still running.
                d.Press(Keys.Back);
                Assert.Same(menu, d.WaitForScreen<MainMenuScreen>());
                Assert.True(d.IsRunning);
                d.Press(Keys.Escape);
                d.WaitForScreen<MessageBoxScreen>();
                d.Press(Keys.Enter);
                // Accepting stops the game, so IsRunning is polled directly from the test thread
                // for up to 30 seconds instead of through the driver.
                Assert.True(SpinWait.SpinUntil(() => !d.IsRunning, TimeSpan.FromSeconds(30)));
            }
        }

        [Fact]
        public void SecretCodeOnTheMainMenuUnlocks()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                d.Press(Keys.Left);
                d.Press(Keys.Right);
                d.Press(Keys.Left);
                // Left, Right, Left is only a prefix of the code and must not unlock; Up, Left
                // completes it.
                Assert.False(d.Get(() => SwarmGame.Unlocked));
                d.Press(Keys.Up);
                d.Press(Keys.Left);
                Assert.True(d.Get(() => SwarmGame.Unlocked));
            }
        }

        [Fact]
        public void OptionsChangeVolumesDifficultyAndInvertYAtOnceAndTheTrialSavesNothing()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Entry 2 is Options.
                Choose(d, 2);
                Assert.NotNull(d.WaitForScreen<OptionsScreen>());

                // Volumes are fractions of 9; this sequence leaves music at 6/9. Until waits
                // because the new level reaches the audio category on the game's own schedule.
                Strokes(d, Keys.X, Keys.Right, Keys.Down, Keys.Right, Keys.Enter);
                Assert.True(d.Until(() => Volume("Music") == 6 / 9f));
                Strokes(d, Keys.Down, Keys.X, Keys.Left, Keys.Enter);
                // Effects go down to 3/9 while music stays at 6/9, showing each row changes only
                // its own category.
                Assert.True(d.Until(() => Volume("Effect") == 3 / 9f));
                Assert.Equal(6 / 9f, d.Get(() => Volume("Music")));
                Strokes(d, Keys.Down, Keys.X, Keys.Right, Keys.Right, Keys.Enter);
                // Two rights leave voices at 6/9.
                Assert.True(d.Until(() => Volume("Voices") == 6 / 9f));

                Strokes(d, Keys.Down, Keys.X, Keys.Right);
                // Difficulty runs 0 to 2 and wraps both ways: one step past 2 goes to 0, and a
                // left from 0 goes back to 2.
                Assert.Equal(2, d.Get(() => SwarmGame.scores.Difficulty));
                d.Press(Keys.Right);
                Assert.Equal(0, d.Get(() => SwarmGame.scores.Difficulty));
                d.Press(Keys.Left);
                Assert.Equal(2, d.Get(() => SwarmGame.scores.Difficulty));
                Strokes(d, Keys.Enter, Keys.Down, Keys.X);
                // Selecting the row below difficulty toggles InvertY on.
                Assert.True(d.Get(() => SwarmGame.scores.InvertY));

                d.Press(Keys.Enter);
                d.WaitMenu();
                // The chosen music level is kept in scores after leaving the options screen.
                Assert.Equal(6 / 9f, d.Get(() => SwarmGame.scores.MusicLevel));
                // Passes when the storage folder is missing or holds no files in any subfolder, so
                // the trial writes nothing to storage.
                Assert.False(Directory.Exists(d.StorageFolder) &&
                    Directory.GetFiles(d.StorageFolder, "*", SearchOption.AllDirectories).Length > 0);
            }
        }

        [Fact]
        public void HelpPagesToItsLastPictureAndCreditsCloseBackToTheMenu()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Entry 1 is Help.
                Choose(d, 1);
                HelpScreen help = d.WaitForScreen<HelpScreen>();
                for (int i = 0; i < 6; i++)
                {
                    d.Press(Keys.Right);
                }
                // Six rights would go past the end, but numPicture stops at 4, the last picture.
                Assert.Equal(4, d.Get(() => Field<int>(help, "numPicture")));
                d.Press(Keys.Enter);
                d.WaitMenu();

                // Entry 3 is Credits; Enter closes it and the main menu becomes active again.
                Choose(d, 3);
                Assert.NotNull(d.WaitForScreen<Credits>());
                d.Press(Keys.Enter);
                Assert.NotNull(d.WaitMenu());
            }
        }

        [Fact]
        public void UnlockAsksForAnotherProfileAndTheGameStaysATrial()
        {
            using (GameDriver d = new GameDriver())
            using (ConsoleCapture console = new ConsoleCapture())
            {
                MainMenuScreen menu = d.ToMainMenu();
                // Entry 4 is Unlock; the box says the profile is unauthorized.
                Choose(d, 4);
                MessageBoxScreen box = d.WaitForScreen<MessageBoxScreen>();
                Assert.Contains("unauthorized", d.Get(() => Field<string>(box, "message")));
                d.Press(Keys.Back);
                Assert.Same(menu, d.WaitForScreen<MainMenuScreen>());
                // Cancelling with Back prints nothing, so no sign-in was requested.
                Assert.DoesNotContain("Sign-in", console.ToString());

                // Focus is still on Unlock, so X reopens the same box; accepting it prints the
                // sign-in request, returns to the same menu and leaves the game a trial.
                d.Press(Keys.X);
                d.WaitForScreen<MessageBoxScreen>();
                d.Press(Keys.Enter);
                Assert.Same(menu, d.WaitForScreen<MainMenuScreen>());
                Assert.Contains("Sign-in", console.ToString());
                Assert.True(d.Get(() => SwarmGame.IsTrialMode));
            }
        }

        [Fact]
        public void ReturnLeadsToTheBuyScreenWhichSignsInAndExits()
        {
            using (GameDriver d = new GameDriver())
            using (ConsoleCapture console = new ConsoleCapture())
            {
                d.ToMainMenu();
                // Entry 5 is Return; accepting its box replaces the menu with the buy screen.
                Choose(d, 5);
                d.WaitForScreen<MessageBoxScreen>();
                d.Press(Keys.Enter);
                Assert.True(d.Until(() => TopOfStack() is BuyScreen));
                d.Press(Keys.Enter);
                // An Enter pressed as soon as the buy screen appears does nothing; only after 40
                // frames does Enter print the sign-in request.
                Assert.DoesNotContain("Sign-in", console.ToString());
                BuyScreen buy = d.WaitForScreen<BuyScreen>();
                d.Frames(40);
                d.Press(Keys.Enter);
                Assert.Contains("Sign-in", console.ToString());
                // The buy screen stays on top and the game stays a trial after the sign-in, and
                // Back from it ends the game.
                Assert.Same(buy, d.TopScreen);
                Assert.True(d.Get(() => SwarmGame.IsTrialMode));
                d.Press(Keys.Back);
                Assert.True(SpinWait.SpinUntil(() => !d.IsRunning, TimeSpan.FromSeconds(30)));
            }
        }

        [Fact]
        public void TrialEndedBuyShowsANoticeThatLeadsBackToItAndBQuits()
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                // Called on the game thread with a null sender, as an event handler would be, to
                // show the trial-over screen directly.
                d.Do(() => SwarmGame.ReturnToTrialOverScreen(null, EventArgs.Empty));
                TrialEndedScreen ended = d.WaitForScreen<TrialEndedScreen>();
                Assert.NotNull(ended);
                d.Frames(40);
                // As on the buy screen, input is only acted on after the 40-frame wait; Enter then
                // shows a not-authorized notice.
                d.Press(Keys.Enter);
                MessageBoxScreen notice = d.WaitForScreen<MessageBoxScreen>();
                Assert.Contains("not authorized", d.Get(() => Field<string>(notice, "message")));
                d.Press(Keys.Back);
                // Back does not dismiss the notice; the same box stays on top.
                Assert.Same(notice, d.WaitForScreen<MessageBoxScreen>());
                d.Press(Keys.Enter);
                TrialEndedScreen again = d.WaitForScreen<TrialEndedScreen>();
                Assert.NotNull(again);
                // Enter leads to a new TrialEndedScreen instance rather than the earlier one, and
                // Back from it quits the game.
                Assert.NotSame(ended, again);
                d.Frames(40);
                d.Press(Keys.Back);
                Assert.True(SpinWait.SpinUntil(() => !d.IsRunning, TimeSpan.FromSeconds(30)));
            }
        }

        /// <summary>Moves the main menu's focus from the first entry to <paramref name="entry"/> and selects it.</summary>
        private static void Choose(GameDriver d, int entry)
        {
            for (int i = 0; i < entry; i++)
            {
                d.Press(Keys.Right);
            }
            d.Press(Keys.X);
        }

        private static void Strokes(GameDriver d, params Keys[] keys)
        {
            // Presses the keys in order; an empty list presses nothing.
            foreach (Keys key in keys)
            {
                d.Press(key);
            }
        }

        /// <summary>The volume the sound manager has set on an XACT category.</summary>
        private static float Volume(string category)
        {
            // Both values are read by reflection; the first element of the category's _volume
            // array is what the tests compare with the n/9 fractions.
            AudioEngine engine = Field<AudioEngine>(FrameworkCore.SoundManager, "audioEngine");
            return Field<float[]>(engine.GetCategory(category), "_volume")[0];
        }

        /// <summary>Collects what the game writes to the console (the stand-ins report their calls there).</summary>
        private sealed class ConsoleCapture : IDisposable
        {
            /// <summary>
            /// The writer active at construction, put back by Dispose; nested captures must
            /// therefore be disposed in reverse order.
            /// </summary>
            private readonly TextWriter console = Console.Out;
            private readonly StringWriter output = new StringWriter();

            public ConsoleCapture()
            {
                // TextWriter.Synchronized puts every write behind one lock, so output from the
                // game's thread and the test thread cannot interleave inside the StringWriter.
                Console.SetOut(TextWriter.Synchronized(output));
            }

            public override string ToString()
            {
                return output.ToString();
            }

            public void Dispose()
            {
                Console.SetOut(console);
            }
        }
    }
}
