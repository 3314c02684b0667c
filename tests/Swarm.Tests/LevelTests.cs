/*
 * Trial-game tests that each start a fresh GameDriver through Play, and all but the first reach a
 * running Demo stage through PlayDemo before their own steps. Keys are held or pressed for counted
 * frames, and the player, camera, weapon, radar and screens are then checked through SwarmGame's
 * static state or private fields read by reflection inside a frame. The helpers at the end wrap
 * repeated steps: choosing a weapon on the wheel, picking a pause entry, firing at nearby bugs
 * until a condition holds, and reading the field of view from the camera's projection. Bugs and
 * BugsNear read the swarm manager's live lists, so every call runs inside d.Get or d.Until.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Screen;
using SwarmData.Text;
using Xunit;
using static Swarm.Tests.GameDriver;

namespace Swarm.Tests
{
    /// <summary>
    /// The Demo level as the trial plays it: loading, moving, firing, the weapon wheel, bites and
    /// death, pickups and the radar, pause, and the level's ends.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        [Fact]
        public void DemoLoadsFromTrialMenuThroughLoadingScreen()
        {
            Play(d =>
            {
                d.ToMainMenu();
                // The trial's main menu is left with X, pressed again every 10 frames until the
                // loading screen is on top.
                PressUntil<LoadingScreenTrial>(d, Keys.X);
                LoadingScreenTrial loading = (LoadingScreenTrial)d.TopScreen;

                // The first loading sprite must be fully opaque at once, and the progress bar must
                // then take on a width.
                Assert.Equal(255, d.Get(() => (int)Field<Sprite2DObject>(loading, "loadingSprite1").Alpha));
                Assert.True(d.Until(() => Field<Sprite2DObject>(loading, "progressBarSprite").ScreenSize.X > 0f));
                // Loading the level's graphics may take up to 120 seconds; after that the prompt
                // to continue replaces the now-loading sprite.
                Assert.True(d.Until(() => Field<bool>(loading, "loadNextScreenGraphicsContent"), 120));
                Assert.True(d.Get(() => Field<Sprite2DObject>(loading, "spriteObjPressToContinue").Visible));
                Assert.False(d.Get(() => Field<Sprite2DObject>(loading, "spriteObjNowLoading").Visible));
                // The bug threads wait here for the level to start; closing the window now must still end the process.
                SwarmManager bugs = d.Get(() => SwarmGame.CurrentGameLevel.SwarmManager);
                Assert.True(Field<Thread>(bugs, "threadAI").IsBackground && Field<Thread>(bugs, "threadAnimation").IsBackground);

                // Enter pressed while LeftAlt is held must not leave the loading screen, so
                // LeftAlt goes down before the press and is released after it.
                d.Do(() => Keyboard().Add(Keys.LeftAlt));
                d.Press(Keys.Enter);
                d.Do(() => Keyboard().Remove(Keys.LeftAlt));
                d.Frames(10);
                Assert.Same(loading, d.TopScreen);

                // A plain Enter then moves on to the stage.
                d.Press(Keys.Enter);
                FirstStageScreen stage = d.WaitForScreen<FirstStageScreen>();
                Assert.NotNull(stage);
                TextItem label = d.Get(() => Field<TextItem>(stage, "textPickup"));
                // The level label is trimmed before comparison, so its padding does not matter
                // here.
                Assert.Equal("DEMO LEVEL", d.Get(() => label.Text).Trim());
                Assert.True(d.Get(() => label.Visible));
                Assert.Equal(VictoryConditionTypeId.DestroyAllEnemies, d.Get(() => SwarmGame.CurrentGameLevel.Info.VictoryConditionType));
                Assert.True(d.Get(() => SwarmGame.CurrentGameLevel.SwarmManager.BugsAlive) > 0);
            });
        }

        [Fact]
        public void PlayerMovesLooksJumpsAndCrouches()
        {
            PlayDemo(d =>
            {
                // A building of Content/Data/Stage/FirstStage.raw stands left of the spawn point (x -400..-300,
                // z -50..50): strafing into it stops the player at its face.
                d.Do(() => Keyboard().Add(Keys.LeftShift));
                // Shift is held while strafing with A for 150 frames, long enough to reach the
                // building whatever the speed.
                d.Hold(Keys.A, 150);
                d.Do(() => Keyboard().Remove(Keys.LeftShift));
                // The player is expected within 30 units of the building's face at x -300, on the
                // spawn side.
                Assert.InRange(d.Get(() => SwarmGame.PlayerPosition.X), -300f, -270f);
                d.Hold(Keys.D, 10);

                Vector3 start = d.Get(() => SwarmGame.PlayerPosition);
                Vector3 eye = d.Get(() => FrameworkCore.CurrentCamera.FirstCamera.Position);

                // Walking forward lowers Z by more than 30 in 30 frames, and the camera must move
                // by the same amount to one decimal place.
                d.Hold(Keys.W, 30);
                Vector3 walked = d.Get(() => SwarmGame.PlayerPosition);
                Assert.True(walked.Z < start.Z - 30f);
                Assert.Equal(walked.Z - start.Z, d.Get(() => FrameworkCore.CurrentCamera.FirstCamera.Position.Z) - eye.Z, 1);

                d.Do(() => Keyboard().Add(Keys.LeftShift));
                d.Hold(Keys.W, 30);
                d.Do(() => Keyboard().Remove(Keys.LeftShift));
                // Shift is expected to double the walking distance, within 5 units: for example,
                // if the walk covered -40 in Z, the next 30 frames cover about -80.
                Assert.Equal(2f * (walked.Z - start.Z), d.Get(() => SwarmGame.PlayerPosition.Z) - walked.Z, 5f);

                // Holding Left turns the player, so its rotation grows past 0.5 and the looking
                // direction swings toward negative X.
                d.Hold(Keys.Left, 20);
                Assert.True(d.Get(() => SwarmGame.PlayerRotation) > 0.5f);
                Assert.True(d.Get(() => SwarmGame.LookingDirection.X) < -0.4f);

                d.Hold(Keys.Up, 20);
                Assert.True(d.Get(() => SwarmGame.LookingDirection.Y) > 0.3f);
                d.Hold(Keys.Up, 90);
                // After long holds of Up the looking direction's Y settles at sin 1.4 ≈ 0.985, so
                // the test expects the pitch to stop at 1.4 radians.
                Assert.Equal(Math.Sin(1.4), d.Get(() => SwarmGame.LookingDirection.Y), 2);
                d.Do(() => SwarmGame.scores.InvertY = true);
                // With InvertY set, Up is expected to bring the view back down below 0.8.
                d.Hold(Keys.Up, 30);
                Assert.True(d.Get(() => SwarmGame.LookingDirection.Y) < 0.8f);

                d.Press(Keys.Space);
                // A jump must raise both the player above 5 and the camera above its starting eye
                // height, and the player must then land back at exactly 0.
                Assert.True(d.Until(() => SwarmGame.PlayerPosition.Y > 5f && FrameworkCore.CurrentCamera.FirstCamera.Position.Y > eye.Y));
                Assert.True(d.Until(() => SwarmGame.PlayerPosition.Y == 0f));

                d.Do(() => Keyboard().Add(Keys.C));
                // Holding C lowers the crouch to CrouchAmount and the camera by the same amount;
                // releasing C brings the crouch back to 0.
                Assert.True(d.Until(() => SwarmGame.CrouchPosition == SwarmGame.CrouchAmount));
                Assert.Equal(eye.Y - SwarmGame.CrouchAmount, d.Get(() => FrameworkCore.CurrentCamera.FirstCamera.Position.Y), 1);
                d.Do(() => Keyboard().Remove(Keys.C));
                Assert.True(d.Until(() => SwarmGame.CrouchPosition == 0f));
            });
        }

        [Fact]
        public void FiringKillsBugsAndReloadRefillsTheClip()
        {
            PlayDemo(d =>
            {
                // The test first waits up to 90 seconds for a bug to come within 120 units, then
                // fires 20-frame bursts, at most 30 of them, until one kill is counted.
                Assert.True(d.Until(() => BugsNear(120f) > 0, 90));
                for (int i = 0; i < 30 && d.Get(() => SwarmGame.scores.TotalBugsKilled) == 0; i++)
                {
                    d.Hold(Keys.LeftControl, 20);
                }

                Assert.True(d.Get(() => SwarmGame.scores.TotalBugsKilled) > 0);
                Assert.True(d.Until(() => SwarmGame.CurrentGameLevel.SwarmManager.BugsAlive < 20));
                // Points may still sit in the combo rather than the level score, so the two are
                // summed.
                Assert.True(d.Get(() => SwarmGame.currentComboScore + SwarmGame.currentLevelScore) > 0);

                d.Hold(Keys.LeftControl, 5);
                d.Frames(10);
                Assert.True(d.Get(() => SwarmGame.CurrentAmmo) < 100);
                d.Press(Keys.R);
                Assert.Equal(GameWeapon.WeaponState.Reloading, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.State));
                // A reload started with R must refill the clip to 100 within 10 seconds.
                Assert.True(d.Until(() => SwarmGame.CurrentAmmo == 100, 10));
                d.Frames(2);
                // R on a full clip must leave the weapon Ready instead of starting a reload.
                d.Press(Keys.R);
                Assert.Equal(GameWeapon.WeaponState.Ready, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.State));

                // With the clip emptied, pulling the trigger starts a reload by itself.
                d.Do(() => SwarmGame.SinglePlayer.CurrentWeapon.CurrentAmmo = 0);
                d.Hold(Keys.LeftControl, 5);
                Assert.Equal(GameWeapon.WeaponState.Reloading, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.State));
                Assert.True(d.Until(() => SwarmGame.CurrentAmmo == 100, 10));
            });
        }

        [Fact]
        public void WeaponWheelRefusesLockedWeapons()
        {
            PlayDemo(d =>
            {
                d.Press(Keys.Tab);
                WeaponSelector wheel = d.WaitForScreen<WeaponSelector>();
                Assert.True(d.Get(() => SwarmGame.PauseGame));
                // The wheel's controls text must be registered with the text manager's items while
                // the wheel is open.
                Assert.True(d.Get(() => Field<List<TextItem>>(FrameworkCore.TextManager, "items").Contains(Field<TextItem>(wheel, "textControlsItem"))));

                d.Press(Keys.E);
                Assert.True(d.Until(() => Field<TextItem>(wheel, "textMessageItem").Text.Contains("Locked")));
                // Enter on a locked weapon keeps the wheel open and the current weapon, BugSpray,
                // in hand.
                d.Press(Keys.Enter);
                d.Frames(10);
                Assert.Same(wheel, d.TopScreen);
                Assert.Equal(WeaponType.BugSpray, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.WeaponType));

                d.Press(Keys.Back);
                d.WaitForScreen<FirstStageScreen>();
                Assert.False(d.Get(() => SwarmGame.PauseGame));

                // Setting the current level to 2 unlocks the M4 within a frame or so, and the same
                // turn of the wheel then selects it.
                d.Do(() => SwarmGame.CurrentLevel = 2);
                Assert.True(d.Until(() => SwarmGame.scores.M4Unlocked));
                d.Press(Keys.Tab);
                d.WaitForScreen<WeaponSelector>();
                d.Press(Keys.E);
                d.Press(Keys.Enter);
                d.WaitForScreen<FirstStageScreen>();
                Assert.Equal(WeaponType.M4, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.WeaponType));
                // Choosing the M4 also switches the reticle to the M4's type.
                Assert.Equal(ReticleType.M4, d.Get(() => Field<ReticleType>(SwarmGame.Reticles, "currentType")));
                Assert.False(d.Get(() => SwarmGame.PauseGame));
            });
        }

        [Fact]
        public void ScopeZoomsSniperOnlyShotsMarkTheGroundAndHeavyWeaponsDismemberAndDesintegrate()
        {
            PlayDemo(d =>
            {
                // The menu keys passed to PlayDemo below are the secret sequence, so every weapon
                // on the wheel can be chosen.
                Assert.True(d.Get(() => SwarmGame.Unlocked));
                d.Press(Keys.Z);
                // With the starting weapon the scope key leaves the field of view at 45 degrees.
                Assert.Equal(45f, FieldOfView(d), 1);

                ChooseWeapon(d, Keys.E, 4);
                Assert.Equal(WeaponType.Sniper, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.WeaponType));
                d.Press(Keys.Z);
                // With the sniper rifle Z cycles the field of view from 45 to 12 to 4 degrees and
                // back to 45.
                Assert.Equal(12f, FieldOfView(d), 1);
                d.Press(Keys.Z);
                Assert.Equal(4f, FieldOfView(d), 1);
                d.Press(Keys.Z);
                Assert.Equal(45f, FieldOfView(d), 1);
                // Looking down for 40 frames before firing makes the shot land near the player,
                // and either a bullet hole or a bug splat decal must then be in use.
                d.Hold(Keys.Down, 40);
                d.Hold(Keys.LeftControl, 5);
                Assert.True(d.Until(() => new[] { "decalsBulletHole", "decalsBugSplat" }
                    .Any(decals => Field<List<Decal>>(SwarmGame.DecalManager, decals).Any(decal => decal.InUse))));
                // A new BugSplat decal with a drip rate set must read 0 in that drip rate after
                // Clear.
                Decal splat = new Decal(DecalType.BugSplat);
                splat.DripRate[0] = 1f;
                splat.Clear();
                Assert.Equal(0f, splat.DripRate[0]);
                // The view is raised again so the later weapons fire toward the bugs.
                d.Hold(Keys.Up, 40);

                ChooseWeapon(d, Keys.E, 1);
                Assert.Equal(WeaponType.RocketLauncher, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.WeaponType));
                // The rocket launcher is fired with the view lowered for 20 frames, until some bug
                // is flagged Dimembered.
                d.Hold(Keys.Down, 20);
                FireAtNearBugsUntil(d, () => Bugs().Any(bug => bug.Dimembered));

                ChooseWeapon(d, Keys.E, 2);
                Assert.Equal(WeaponType.HammerHead, d.Get(() => SwarmGame.SinglePlayer.CurrentWeapon.WeaponType));
                // The HammerHead is fired until some bug is flagged Desintigrated.
                FireAtNearBugsUntil(d, () => Bugs().Any(bug => bug.Desintigrated));
            }, Keys.Left, Keys.Right, Keys.Up, Keys.Left);
        }

        [Fact]
        public void BugsBiteAndDeathFailsTheMission()
        {
            PlayDemo(d =>
            {
                FirstStageScreen stage = (FirstStageScreen)d.TopScreen;
                // The player stands still and bugs are given up to 90 seconds to bite health below
                // 10; CurrentHealth must then read below 1.
                Assert.True(d.Until(() => SwarmGame.Health.healthLevel < 10f, 90));
                Assert.True(d.Get(() => SwarmGame.CurrentHealth) < 1f);

                // Health is cut to 0.5 so the next bites end the life within the wait.
                d.Do(() => SwarmGame.Health.healthLevel = 0.5f);
                Assert.True(d.Until(() => SwarmGame.Health.IsDead, 90));
                Assert.Equal(0, d.Get(() => SwarmGame.SinglePlayer.Life));
                // Death must start the stage's exit with the Mission Failed sprite shown and the
                // main menu as the next screen.
                Assert.True(d.Until(() => stage.IsExiting && Field<Sprite2DObject>(stage, "spriteObjMissionFailed").Visible));
                Assert.IsType<MainMenuScreen>(d.Get(() => stage.NextScreen));
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>(20));
            });
        }

        [Fact]
        public void PickupsCountAndLeaveTheRadarAndMapZoomScalesIt()
        {
            PlayDemo(d =>
            {
                // The distance between the first health and first ammo markers on the radar is the
                // measure for the zoom scale.
                float near = d.Get(() => Vector2.Distance(SwarmGame.HealthPositions[0], SwarmGame.AmmoPositions[0]));
                bool zoomed = d.Get(() => SwarmGame.MapZoomed);
                d.Press(Keys.M);
                d.Frames(2);
                Assert.NotEqual(zoomed, d.Get(() => SwarmGame.MapZoomed));
                float far = d.Get(() => Vector2.Distance(SwarmGame.HealthPositions[0], SwarmGame.AmmoPositions[0]));
                // Leaving zoom multiplies radar distances by 4 and entering it divides them by 4:
                // for example, 20 becomes 80 or 5.
                Assert.Equal(zoomed ? 4f : 0.25f, far / near, 2);

                d.Press(Keys.V);
                // V turns the player fully round until it faces +Z, with the tick-tock pickup on
                // the radar.
                Assert.True(d.Until(() => SwarmGame.QuickRotate == 0f && SwarmGame.LookingDirection.Z > 0.99f));
                Assert.Single(d.Get(() => SwarmGame.TickTockPositions.ToList()));
                d.Do(() => Keyboard().Add(Keys.W));
                // Walking forward with W held picks up the tick-tock, after which the pickup label
                // shows and the radar entry is gone.
                Assert.True(d.Until(() => SwarmGame.TickTocks == 1));
                d.Do(() => Keyboard().Remove(Keys.W));

                TextItem message = d.Get(() => Field<TextItem>(SwarmGame.CurrentStage, "textPickup"));
                Assert.Equal("TICK TOCK", d.Get(() => message.Text));
                Assert.True(d.Until(() => message.Visible));
                Assert.Empty(d.Get(() => SwarmGame.TickTockPositions.ToList()));

                // T uses the tick-tock, making it active and bringing the count back to 0.
                d.Press(Keys.T);
                Assert.True(d.Get(() => SwarmGame.TickTockActive));
                Assert.Equal(0, d.Get(() => SwarmGame.TickTocks));

                // A count that drops to one and comes back is shown again.
                foreach (string count in new[] { "GreenCow", "Shield", "TickTock" })
                {
                    // The SwarmGame properties read here are GreenCows, Shields and TickTocks,
                    // each set through reflection to 2, 1 and 2.
                    PropertyInfo property = typeof(SwarmGame).GetProperty(count + "s");
                    TextItem text = d.Get(() => Field<TextItem>(SwarmGame.Map, "textMessage" + count));
                    foreach (int value in new[] { 2, 1, 2 })
                    {
                        d.Do(() => property.SetValue(null, value));
                        // The map's label for each count must read X2 above one and be empty at
                        // one.
                        Assert.True(d.Until(() => text.Text == (value > 1 ? "X2" : "")), count + " " + value);
                    }
                }
            });
        }

        [Fact]
        public void PauseMenuEntriesReturnToItAndExitLeavesTheLevel()
        {
            PlayDemo(d =>
            {
                OpenPause(d);
                Vector3 position = d.Get(() => SwarmGame.PlayerPosition);
                // Holding W while paused must leave the position unchanged.
                d.Hold(Keys.W, 10);
                Assert.Equal(position, d.Get(() => SwarmGame.PlayerPosition));
                // Enter on the first entry resumes play.
                d.Press(Keys.Enter);
                d.WaitForScreen<FirstStageScreen>();
                Assert.False(d.Get(() => SwarmGame.PauseGame));

                // Entries 1 and 2 open the help and options screens, and Enter on each returns to
                // a pause screen.
                PickPauseEntry(d, OpenPause(d), 1);
                d.WaitForScreen<HelpScreen>();
                d.Press(Keys.Enter);
                PickPauseEntry(d, d.WaitForScreen<PauseTrialScreen>(), 2);
                d.WaitForScreen<OptionsScreen2>();
                d.Frames(10);
                d.Press(Keys.Enter);
                // Entries 3 and 4 are picked in turn, and a pause screen is expected on top after
                // each.
                PickPauseEntry(d, d.WaitForScreen<PauseTrialScreen>(), 3);
                PickPauseEntry(d, d.WaitForScreen<PauseTrialScreen>(), 4);
                PauseTrialScreen pause = d.WaitForScreen<PauseTrialScreen>();
                Assert.True(d.Get(() => SwarmGame.PauseGame));

                // Entry 5 leaves the level for the main menu, dropping the level and clearing the
                // pause flag.
                PickPauseEntry(d, pause, 5);
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>());
                Assert.Null(d.Get(() => SwarmGame.CurrentGameLevel));
                Assert.False(d.Get(() => SwarmGame.PauseGame));
            });
        }

        [Fact]
        public void FocusLossPausesAndTrialTimeEndsTheLevel()
        {
            PlayDemo(d =>
            {
                // Taking the focus away pauses the game through PauseGame2, and W then moves
                // nothing; with the focus back, W moves the player again.
                d.Do(() => SetActive(d.Game, false));
                Assert.True(d.Until(() => SwarmGame.PauseGame2));
                Vector3 position = d.Get(() => SwarmGame.PlayerPosition);
                d.Hold(Keys.W, 10);
                Assert.Equal(position, d.Get(() => SwarmGame.PlayerPosition));
                d.Do(() => SetActive(d.Game, true));
                Assert.True(d.Until(() => !SwarmGame.PauseGame2));
                d.Hold(Keys.W, 10);
                Assert.NotEqual(position, d.Get(() => SwarmGame.PlayerPosition));

                // The trial time is set to 481, one more than 8 × 60, which must bring up the
                // trial-ended screen and drop the level.
                d.Do(() => SwarmGame.elapsedTrialTime = 8 * 60 + 1);
                Assert.NotNull(d.WaitForScreen<TrialEndedScreen>());
                Assert.Null(d.Get(() => SwarmGame.CurrentGameLevel));
            });
        }

        [Fact]
        public void KillingEveryBugClearsTheDemoAndReturnsToTheMenu()
        {
            PlayDemo(d =>
            {
                FirstStageScreen stage = (FirstStageScreen)d.TopScreen;
                // The mission is not clear at the start, because bugs are alive.
                Assert.False(d.Get(() => SwarmGame.CurrentGameLevel.IsMissionClear()));
                d.Do(() => SwarmGame.CurrentGameLevel.SwarmManager.KillAllBugs());
                Assert.True(d.Until(() => SwarmGame.CurrentGameLevel.SwarmManager.BugsAlive == 0));
                // Killing every bug must start the stage's exit with Mission Clear shown, the
                // player still alive and the main menu next.
                Assert.True(d.Until(() => stage.IsExiting && Field<Sprite2DObject>(stage, "spriteObjMissionClear").Visible));
                Assert.False(d.Get(() => SwarmGame.Health.IsDead));
                Assert.IsType<MainMenuScreen>(d.Get(() => stage.NextScreen));
                Assert.NotNull(d.WaitForScreen<MainMenuScreen>(30));
            });
        }

        /// <summary>Runs play on a new trial game.</summary>
        private static void Play(Action<GameDriver> play)
        {
            // The driver is built with its defaults, so the game runs as a trial with a new
            // storage folder, and it is disposed once play returns.
            using (GameDriver d = new GameDriver())
            {
                play(d);
            }
        }

        /// <summary>Plays the Demo from the trial menu, after pressing the menu keys given there.</summary>
        private static void PlayDemo(Action<GameDriver> play, params Keys[] menuKeys)
        {
            Play(d =>
            {
                // Each menu key is followed by two frames so the menu reads the presses one at a
                // time.
                d.ToMainMenu();
                foreach (Keys key in menuKeys)
                {
                    d.Press(key);
                    d.Frames(2);
                }
                PressUntil<LoadingScreenTrial>(d, Keys.X);
                LoadingScreenTrial loading = (LoadingScreenTrial)d.TopScreen;
                // The result of this wait is not checked; the Enter below and the wait for the
                // stage carry on either way.
                d.Until(() => Field<bool>(loading, "loadNextScreenGraphicsContent"), 120);
                d.Press(Keys.Enter);
                d.WaitForScreen<FirstStageScreen>();
                play(d);
            });
        }

        private static void PressUntil<T>(GameDriver d, Keys key) where T : GameScreen
        {
            // X is pressed up to 60 times, 10 frames apart, until a screen of type T is on top,
            // and the assert fails if none came.
            for (int i = 0; i < 60 && !(d.TopScreen is T); i++)
            {
                d.Press(key);
                d.Frames(10);
            }
            Assert.IsType<T>(d.TopScreen);
        }

        private static PauseTrialScreen OpenPause(GameDriver d)
        {
            // Escape opens the trial's pause screen, which must pause the game.
            d.Press(Keys.Escape);
            PauseTrialScreen pause = d.WaitForScreen<PauseTrialScreen>();
            Assert.True(d.Get(() => SwarmGame.PauseGame));
            return pause;
        }

        private static void PickPauseEntry(GameDriver d, PauseTrialScreen pause, int entry)
        {
            // Ten frames pass before the focus moves; the entry number is the count of Down
            // presses from entry 0, and the assert checks that the focus landed there.
            d.Frames(10);
            for (int i = 0; i < entry; i++)
            {
                d.Press(Keys.Down);
            }
            Assert.Equal(entry, d.Get(() => Field<int>(pause, "currentFocus")));
            d.Press(Keys.Enter);
            // This waits until another screen is on top, even a new pause screen; the wait's
            // result is not checked.
            d.Until(() => TopOfStack() != pause);
        }

        private static void ChooseWeapon(GameDriver d, Keys turn, int steps)
        {
            // The wheel is opened, turned by the given number of presses and closed with Enter,
            // which returns to the stage.
            d.Press(Keys.Tab);
            d.WaitForScreen<WeaponSelector>();
            for (int i = 0; i < steps; i++)
            {
                d.Press(turn);
            }
            d.Press(Keys.Enter);
            d.WaitForScreen<FirstStageScreen>();
        }

        private static void FireAtNearBugsUntil(GameDriver d, Func<bool> done)
        {
            // The test waits up to 90 seconds for a bug within 150 units, fires at most 30 bursts
            // of 20 frames while the condition is false, then allows up to 20 more seconds for it
            // to become true.
            Assert.True(d.Until(() => BugsNear(150f) > 0, 90));
            for (int i = 0; i < 30 && !d.Get(done); i++)
            {
                d.Hold(Keys.LeftControl, 20);
            }
            Assert.True(d.Until(done));
        }

        private static float FieldOfView(GameDriver d)
        {
            // One frame passes first, so the projection reflects the last key press.
            d.Frames(1);
            // M22 of a perspective projection is 1 / tan(fov / 2), so the angle is recovered as
            // 2·atan(1 / M22): for example, M22 ≈ 2.414 gives 2 × 22.5 = 45 degrees.
            return d.Get(() => MathHelper.ToDegrees(2f * (float)Math.Atan(1f / FrameworkCore.CurrentCamera.FirstCamera.ProjectionMatrix.M22)));
        }

        private static IEnumerable<SwarmEntity> Bugs()
        {
            // The entities of every swarm are flattened into one sequence read from the live
            // lists, so it must be enumerated inside a game frame.
            return Field<List<EnemySwarm>>(SwarmGame.CurrentGameLevel.SwarmManager, "swarmList").SelectMany(swarm => swarm.Entities);
        }

        private static int BugsNear(float distance)
        {
            // Dead bugs are skipped, and the distance must be strictly less than the limit.
            return Bugs().Count(bug => !bug.IsDead && Vector3.Distance(bug.Position, SwarmGame.PlayerPosition) < distance);
        }

        /// <summary>Makes the window lose or regain the focus, as the platform reports it.</summary>
        private static void SetActive(Game game, bool active)
        {
            // The private Platform field and its non-public IsActive setter are reached by
            // reflection, and the call runs inside d.Do on the game's thread.
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            platform.GetType().GetProperty("IsActive").GetSetMethod(true).Invoke(platform, new object[] { active });
        }
    }
}
