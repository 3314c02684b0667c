/*
 * Builds a game paused inside one level, then tests the game rules against it. PausedLevel starts
 * a trial or paid game, presses through the splash and story to the main menu, chains a loading
 * screen to a FirstStageScreen for the named level file, and sets PauseGame. xUnit's IClassFixture
 * shares that one level across all tests of a class, so each test does its work inside Driver.Do
 * on the game thread, and several put back what they change. TrialRuleTests use the demo level for
 * health, lives, mission end, trial award limits, collision grids, explosions, swarm animation and
 * the enemy ship. FullGameRuleTests use the paid fifth stage for combo banking, unlock and award
 * thresholds, extra lives and the boss victory condition.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Text;
using Xunit;

namespace Swarm.Tests
{
    /// <summary>
    /// A game playing one level, paused so that the bugs stand still while the tests set and read
    /// the rules' state (the award checks, Map and Health still run each frame).
    /// </summary>
    public abstract class PausedLevel : IDisposable
    {
        protected PausedLevel(bool paid, string level)
        {
            Driver = new GameDriver(paid);
            // Allows 90 seconds to reach an active main menu, pressing Enter whenever the splash
            // or story screen is on top and advancing 5 frames between checks.
            DateTime end = DateTime.UtcNow.AddSeconds(90);
            GameScreen top;
            // The condition assigns top on every pass, so after the loop top holds the active main
            // menu that the Do below replaces.
            while (!((top = Driver.TopScreen) is MainMenuScreen && top.ScreenState == ScreenState.Active))
            {
                Assert.True(DateTime.UtcNow < end, "no main menu");
                if (top is CydemexSplashScreen || top is StoryScreen)
                {
                    Driver.Press(Keys.Enter);
                }
                Driver.Frames(5);
            }
            Driver.Do(() =>
            {
                // Chaining NextScreen makes the menu's exit open the loading screen, which in turn
                // opens the stage for the given level file.
                top.NextScreen = new LoadingScreen();
                top.NextScreen.NextScreen = new FirstStageScreen(level);
                top.ExitScreen();
            });
            Assert.NotNull(Driver.WaitForScreen<FirstStageScreen>(180));
            // The stage gets two frames before the pause, and the tests rely on the state it
            // builds then.
            Driver.Frames(2);
            Driver.Do(() => SwarmGame.PauseGame = true);
        }

        public GameDriver Driver { get; private set; }

        public void Dispose()
        {
            Driver.Dispose();
        }
    }

    public sealed class TrialDemoLevel : PausedLevel
    {
        /// <summary>
        /// Trial game on the demo level.
        /// </summary>
        public TrialDemoLevel() : base(false, "Demo.level") { }
    }

    public sealed class PaidBossLevel : PausedLevel
    {
        /// <summary>
        /// Paid game on the fifth stage.
        /// </summary>
        public PaidBossLevel() : base(true, "Stage5.level") { }
    }

    [Collection("Game")]
    public class TrialRuleTests : IClassFixture<TrialDemoLevel>
    {
        private readonly GameDriver d;

        public TrialRuleTests(TrialDemoLevel level)
        {
            d = level.Driver;
        }

        /// <summary>
        /// A frame of the given length with zero total time, for driving Update calls by hand; 600
        /// ms is more than the half second Health waits between hits.
        /// </summary>
        private static GameTime Elapsed(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        [Fact]
        public void DamageIsHalvedScaledByDifficultyAndSpacedHalfASecond()
        {
            d.Do(() =>
            {
                Health health = SwarmGame.Health;
                float[] expected = { 9.5f, 9f, 8f };
                for (int difficulty = 0; difficulty < 3; difficulty++)
                {
                    SwarmGame.scores.Difficulty = difficulty;
                    health.healthLevel = 10f;
                    SwarmGame.currentComboKills = 5;
                    health.Update(Elapsed(600));
                    // A hit of -2 is halved to -1 and then scaled by difficulty: 0.5, 1 and 2 give
                    // 9.5, 9 and 8 from 10. CurrentHealth is the level divided by 10.
                    health.AdjustHealth(-2f, true);
                    Assert.Equal(expected[difficulty], health.healthLevel);
                    Assert.Equal(expected[difficulty] / 10f, SwarmGame.CurrentHealth);
                    Assert.Equal(0, SwarmGame.currentComboKills);

                    SwarmGame.currentComboKills = 5;
                    // With no Update since the last hit the damage is not applied, but the combo
                    // kills are still cleared.
                    health.AdjustHealth(-2f, true);
                    Assert.Equal(expected[difficulty], health.healthLevel);
                    Assert.Equal(0, SwarmGame.currentComboKills);
                }
                // Difficulty goes back to 1, the value the other tests use.
                SwarmGame.scores.Difficulty = 1;

                health.healthLevel = 5f;
                // Healing is neither halved nor scaled: 5 + 1 gives 6, and 9.5 + 2 is capped at 10
                // (CurrentHealth 1).
                health.AdjustHealth(1f, false);
                Assert.Equal(6f, health.healthLevel);
                health.healthLevel = 9.5f;
                health.AdjustHealth(2f, false);
                Assert.Equal(10f, health.healthLevel);
                Assert.Equal(1f, SwarmGame.CurrentHealth);
            });
        }

        [Fact]
        public void EmptyHealthSpendsAnExtraLifeElseEndsTheMission()
        {
            d.Do(() =>
            {
                Health health = SwarmGame.Health;
                GamePlayer player = SwarmGame.SinglePlayer;
                int life = player.Life;
                // Both text items are private, so they are read by reflection to check what the
                // HUD shows.
                TextItem pickup = (TextItem)typeof(BaseStageScreen)
                    .GetField("textPickup", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SwarmGame.CurrentStage);
                TextItem lives = (TextItem)typeof(Map)
                    .GetField("textMessageLives", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SwarmGame.Map);
                SwarmGame.scores.ExtraLives = 2;
                SwarmGame.Map.Update(Elapsed(0));
                // The lives text changes only on the next Map.Update, not when ExtraLives changes.
                Assert.Equal("X 2", lives.Text);

                SwarmGame.scores.ExtraLives = 1;
                health.healthLevel = 1f;
                health.Update(Elapsed(600));
                // At difficulty 1 the hit is -5 against 1 health. With one extra life left, the
                // life is spent, health refills to 10, the pickup text announces it and the
                // mission goes on.
                health.AdjustHealth(-10f, true);
                Assert.Equal(0, SwarmGame.scores.ExtraLives);
                Assert.Equal(10f, health.healthLevel);
                Assert.False(health.IsDead);
                Assert.Equal("USED A LIFE!", pickup.Text);
                Assert.False(SwarmGame.CurrentGameLevel.IsMissionFailed());
                SwarmGame.Map.Update(Elapsed(0));
                // With no extra lives the lives text is empty.
                Assert.Equal("", lives.Text);
                SwarmGame.scores.ExtraLives = 2;
                SwarmGame.Map.Update(Elapsed(0));
                Assert.Equal("X 2", lives.Text);
                SwarmGame.scores.ExtraLives = 0;

                health.Update(Elapsed(600));
                // With no extra lives, -40 halves to -20, health bottoms out at 0, the bug-free
                // player dies and the mission fails.
                health.AdjustHealth(-40f, true);
                Assert.Equal(0f, health.healthLevel);
                Assert.True(health.IsDead);
                Assert.Equal(0, player.Life);
                Assert.True(SwarmGame.CurrentGameLevel.IsMissionFailed());

                // Puts back the life, death flag and health so later tests in this class find a
                // living player.
                player.Life = life;
                health.IsDead = false;
                health.healthLevel = 10f;
            });
        }

        [Fact]
        public void TrialGrantsNoScoreAwardsButM4FromLevelTwo()
        {
            Assert.False(d.Get(() => SwarmGame.scores.M4Unlocked));
            d.Do(() =>
            {
                // Every score and count is pushed past its paid threshold, and the level is set to
                // 2.
                SwarmGame.scores.TotalHighScore = 2000000;
                SwarmGame.currentLifeScore = 30000;
                SwarmGame.scores.TotalBugsKilled = 10000;
                SwarmGame.scores.TotalBugsJumpedOn = 100;
                SwarmGame.scores.LevelsCompleted = 17;
                SwarmGame.CurrentLevel = 2;
            });
            // Only the M4 unlocks in the trial; the three extra frames let the award checks run
            // again before the rest is read.
            Assert.True(d.Until(() => SwarmGame.scores.M4Unlocked));
            d.Frames(3);
            d.Do(() =>
            {
                Scores s = SwarmGame.scores;
                Assert.False(s.ShotgunUnlocked || s.SMGUnlocked || s.SniperUnlocked || s.RocketLauncherUnlocked
                    || s.MiniGunUnlocked || s.HammerHeadUnlocked || s.Score1000000Points || s.Kill10000Bugs
                    || s.JumpOn100Bugs || s.CompleteAllLevels);
                Assert.Equal(0, s.ExtraLives);
                // A life score of 30000 is above the 25000 that earns a life in the paid game, yet
                // the trial grants no life and keeps the score.
                Assert.Equal(30000, SwarmGame.currentLifeScore);
                Assert.False(SwarmGame.CheckAwardChange);
                // Level is set back to 0.
                SwarmGame.CurrentLevel = 0;
            });
        }

        [Fact]
        public void MissionIsClearedByTheLevelsVictoryCondition()
        {
            d.Do(() =>
            {
                GameLevel level = SwarmGame.CurrentGameLevel;
                GameLevelInfo info = level.Info;
                Assert.Equal(VictoryConditionTypeId.DestroyAllEnemies, info.VictoryConditionType);
                int alive = level.SwarmManager.BugsAlive;
                Assert.True(alive > 0);
                // With DestroyAllEnemies the mission is clear only when BugsAlive is 0.
                Assert.False(level.IsMissionClear());
                level.SwarmManager.BugsAlive = 0;
                Assert.True(level.IsMissionClear());

                info.VictoryConditionType = VictoryConditionTypeId.Unknown;
                // Unknown never clears; Survive clears only once Level14Complete is set.
                Assert.False(level.IsMissionClear());
                info.VictoryConditionType = VictoryConditionTypeId.Survive;
                Assert.False(level.IsMissionClear());
                SwarmGame.Level14Complete = true;
                Assert.True(level.IsMissionClear());

                // Puts back the flag, the condition and the live count, then checks the mission
                // has not failed.
                SwarmGame.Level14Complete = false;
                info.VictoryConditionType = VictoryConditionTypeId.DestroyAllEnemies;
                level.SwarmManager.BugsAlive = alive;
                Assert.False(level.IsMissionFailed());
            });
        }

        private static SwarmEntity Bug(UnitTypeId type, float x, float y, float z)
        {
            return new SwarmEntity { Type = type, Position = new Vector3(x, y, z) };
        }

        [Fact]
        public void SwarmGridSeesNeighbourCellsAndKeepsBugsAndMoundsOffTheMapInIt()
        {
            d.Do(() =>
            {
                SwarmGroups groups = new SwarmGroups();
                SwarmEntity worm = Bug(UnitTypeId.Worm, 120, 0, 50);
                // A worm at x 120, turned a quarter turn about Y, is met by a radius-40 test 70
                // units away at x 50 but missed by one offset 100 along z.
                worm.Rotation.Y = MathHelper.PiOver2;
                groups.AddNode(worm);
                Assert.True(groups.CollisionTestWorm(new Vector3(50, 0, 50), 40f));
                Assert.False(groups.CollisionTestWorm(new Vector3(50, 0, 150), 40f));

                groups.AddNode(Bug(UnitTypeId.Ant, 3500, 0, 0));
                // An ant at x 3500 lies off the map yet is still stored, alone, in cell [59, 0,
                // 30].
                Assert.Single(groups.arrayGroups[59, 0, 30].listSwarm);
                groups.AddNode(new DirtMound { Position = new Vector3(-3500, 0, 0) });
                // A mound at x -3500 is stored and found the same way.
                Assert.True(groups.CheckPlayerCollisions(new Vector3(-3490, 0, 0)));
                groups.AddNode(new DirtMound { Position = new Vector3(110, 0, 50) });
                // Against a mound at x 110 the player collides 20 units away but not 60 units
                // away.
                Assert.True(groups.CheckPlayerCollisions(new Vector3(90, 0, 50)));
                Assert.False(groups.CheckPlayerCollisions(new Vector3(50, 0, 50)));
            });
        }

        [Fact]
        public void ExplosionsJudgeEachBugByItsOwnDistanceAndDepthAndCountWormKills()
        {
            d.Do(() =>
            {
                SwarmManager manager = SwarmGame.CurrentGameLevel.SwarmManager;
                SwarmGroups levelGroups = manager.swarmGroups;
                int killed = SwarmGame.scores.TotalBugsKilled;
                // Each explosion at the origin meets only the given bugs.
                void Explode(int type, params SwarmEntity[] bugs)
                {
                    // A fresh grid per blast, so each explosion sees only its own bugs and not the
                    // level's swarm.
                    manager.swarmGroups = new SwarmGroups();
                    foreach (SwarmEntity bug in bugs)
                    {
                        manager.swarmGroups.AddNode(bug);
                    }
                    manager.ProcessExplosion(Vector3.Zero, 1f, type);
                }
                try
                {
                    SwarmEntity worm = Bug(UnitTypeId.Worm, -150, 0, 0);
                    SwarmEntity ant = Bug(UnitTypeId.Ant, 150, 0, 0);
                    // At equal distance, 150 units, the worm dies and the ant lives, so the reach
                    // of type 1 depends on each bug's own type.
                    Explode(1, worm, ant);
                    Assert.True(worm.IsDead);
                    Assert.False(ant.IsDead);

                    SwarmEntity underground = Bug(UnitTypeId.Ant, 0, -100, 30);
                    SwarmEntity above = Bug(UnitTypeId.Ant, 0, 0, -30);
                    // The ant 100 units underground survives, while the one 30 units away at
                    // ground level dies.
                    Explode(2, underground, above);
                    Assert.False(underground.IsDead);
                    Assert.True(above.IsDead);

                    worm = Bug(UnitTypeId.Worm, 30, 0, 0);
                    int before = SwarmGame.scores.TotalBugsKilled;
                    Explode(3, worm);
                    Assert.True(worm.IsDead);
                    // A worm killed by a type 3 blast adds one to TotalBugsKilled.
                    Assert.Equal(before + 1, SwarmGame.scores.TotalBugsKilled);
                }
                finally
                {
                    // Restores the level's grid and kill total and zeroes the combo counters,
                    // whatever the asserts did.
                    manager.swarmGroups = levelGroups;
                    SwarmGame.scores.TotalBugsKilled = killed;
                    SwarmGame.currentComboKills = 0;
                    SwarmGame.currentComboScore = 0;
                }
            });
        }

        [Fact]
        public void BuildingTestsReachTheNextCellAndStopAtTheGridsEdge()
        {
            d.Do(() =>
            {
                Collision3D buildings = SwarmGame.Buildings;
                Vector3 repel;
                // At x -405 a radius-10 test finds no building with or without the repel output,
                // but at x -420 it does.
                Assert.False(buildings.CollisionTest(new Vector3(-405, 10, 0), 10f));
                Assert.False(buildings.CollisionTest(new Vector3(-405, 10, 0), 10f, out repel));
                Assert.True(buildings.CollisionTest(new Vector3(-420, 10, 0), 10f));

                Matrix orientation = Matrix.Identity;
                // Near the grid's edge at x -2990 the surface normal query returns false.
                Assert.False(buildings.GetSurfaceNormal(false, ref orientation, new Vector3(-2990, 10, 0), 10f,
                    out Vector3 normal, out Vector3 ul, out Vector3 br, out float distance));
            });
        }

        [Fact]
        public void SwarmSpreadsItsWalkingFramesAndDrawingEndsWhenNoBugCanBeDrawn()
        {
            d.Do(() =>
            {
                GameSwarmSpec spec = (GameSwarmSpec)GameDataSpecManager.Load("Data/Ant.xml", typeof(GameSwarmSpec));
                EnemySwarm swarm = new EnemySwarm(ref spec);
                swarm.NumSwarm = 3;
                swarm.Scale = Vector3.One;
                swarm.SpawnRadius = 100;
                swarm.Position = new Vector3(0, 0, 1000);
                swarm.Initialize();
                // Three bugs get walking frames 1, 0, 1, so neighbours are out of step.
                Assert.Equal(new[] { 1, 0, 1 }, swarm.Entities.Select(bug => bug.AnimationFrame));

                // No climbing models: a pass of the draw loop counts none of these bugs.
                foreach (SwarmEntity bug in swarm.Entities)
                {
                    bug.AnimationState = SwarmEntityState.ClimbUp;
                }
                // PauseGame is cleared only around the draw call and set again before asserting,
                // so the level stays paused for later tests.
                SwarmGame.PauseGame = false;
                // Wait(5000) returns false if the draw has not finished within five seconds, so a
                // loop that never ends fails the test instead of hanging it.
                bool ended = Task.Run(() => swarm.OnDraw2(FrameworkCore.RenderContext.renderTracer)).Wait(5000);
                SwarmGame.PauseGame = true;
                Assert.True(ended);
            });
        }

        [Fact]
        public void EnemyShipTurnsToTheCentreAndHoldsItsHeading()
        {
            d.Do(() =>
            {
                EnemyShip ship = SwarmGame.CurrentGameLevel.EnemyShip;
                ship.Reset();
                // Starting far out at x 31000, 34 updates of 16 ms each are run; from the 31st
                // update on, the heading's X must stay below -0.99, pointing back along -x.
                ship.Position = new Vector3(31000, 2000, 1000);
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                for (int i = 0; i < 34; i++)
                {
                    ship.Update(frame);
                    if (i >= 30)
                    {
                        Assert.True(ship.Direction.X < -0.99f, "heading " + ship.Direction);
                    }
                }
                // Reset again so later tests find the ship as the level left it.
                ship.Reset();
            });
        }
    }

    [Collection("Game")]
    public class FullGameRuleTests : IClassFixture<PaidBossLevel>
    {
        private readonly GameDriver d;

        public FullGameRuleTests(PaidBossLevel level)
        {
            d = level.Driver;
        }

        /// <summary>
        /// Taking Scores by ref lets each setter write straight into the SwarmGame.scores field
        /// passed at the call.
        /// </summary>
        private delegate void SetCount(ref Scores scores, int count);

        [Fact]
        public void ComboIsBankedAfterASecondAndAwardedAt50And100Kills()
        {
            d.Do(() =>
            {
                GameTime none = new GameTime(TimeSpan.Zero, TimeSpan.Zero);
                SwarmGame.currentLevelScore = 100;
                SwarmGame.currentLifeScore = 100;
                SwarmGame.currentComboScore = 30;
                SwarmGame.currentComboKills = 3;
                SwarmGame.currentElapsedCombo = 1000;
                // Nothing is banked at exactly 1000 ms of combo time; the combo is banked only
                // once it passes 1000.
                SwarmGame.Map.Update(none);
                Assert.Equal(100, SwarmGame.currentLevelScore);
                Assert.Equal(30, SwarmGame.currentComboScore);

                SwarmGame.currentElapsedCombo = 1001;
                SwarmGame.Map.Update(none);
                // 30 points with 3 kills adds 90, taking the level and life scores from 100 to
                // 190, and both combo counters are cleared.
                Assert.Equal(190, SwarmGame.currentLevelScore);
                Assert.Equal(190, SwarmGame.currentLifeScore);
                Assert.Equal(0, SwarmGame.currentComboScore);
                Assert.Equal(0, SwarmGame.currentComboKills);

                SwarmGame.currentComboScore = 20;
                // With kills at 0, the 20 points are added unmultiplied, from 190 to 210.
                SwarmGame.Map.Update(none);
                Assert.Equal(210, SwarmGame.currentLevelScore);
                Assert.Equal(210, SwarmGame.currentLifeScore);

                SwarmGame.currentElapsedCombo = 0;
                // 49 kills earn nothing; 50 earns the 50x award and marks it changed, and 100
                // earns the 100x award.
                SwarmGame.currentComboKills = 49;
                SwarmGame.Map.Update(none);
                Assert.False(SwarmGame.scores.Get50XCombo);
                SwarmGame.currentComboKills = 50;
                SwarmGame.Map.Update(none);
                Assert.True(SwarmGame.scores.Get50XCombo);
                Assert.False(SwarmGame.scores.Get100XCombo);
                Assert.True(SwarmGame.CheckAwardChange);
                Assert.True(SwarmGame.AwardHasChanged[(int)AwardManager.Quota50XCombo]);
                SwarmGame.currentComboKills = 100;
                SwarmGame.Map.Update(none);
                Assert.True(SwarmGame.scores.Get100XCombo);
                Assert.True(SwarmGame.AwardHasChanged[(int)AwardManager.Quota100XCombo]);
                // Combo kills are cleared so the Map stops re-checking them.
                SwarmGame.currentComboKills = 0;
            });
        }

        [Fact]
        public void UnlocksAndAwardsComeAtTheirThresholds()
        {
            (long score, Func<Scores, bool> unlocked, int award)[] thresholds =
            {
                (20000, s => s.ShotgunUnlocked, 2),
                (50000, s => s.SMGUnlocked, 3),
                (150000, s => s.SniperUnlocked, 4),
                (200000, s => s.RocketLauncherUnlocked, 7),
                (500000, s => s.MiniGunUnlocked, 8),
                (1000000, s => s.Score1000000Points, 10),
                (2000000, s => s.HammerHeadUnlocked, 9),
            };
            // Each loop variable is fresh per pass, so each lambda sees its own row.
            foreach ((long score, Func<Scores, bool> unlocked, int award) in thresholds)
            {
                d.Do(() =>
                {
                    // TotalHighScore is set 1001 under the threshold. A level score of 1000 leaves
                    // the sum one point short, and 1001 reaches it exactly. For the shotgun, 18999
                    // + 1000 = 19999 stays locked and 18999 + 1001 = 20000 unlocks.
                    SwarmGame.scores.TotalHighScore = score - 1001;
                    SwarmGame.currentLevelScore = 1000;
                });
                d.Frames(2);
                Assert.False(d.Get(() => unlocked(SwarmGame.scores)), "unlocked below " + score);
                d.Do(() => SwarmGame.currentLevelScore = 1001);
                Assert.True(d.Until(() => unlocked(SwarmGame.scores)), "locked at " + score);
                Assert.True(d.Get(() => SwarmGame.AwardHasChanged[award] && SwarmGame.CheckAwardChange));
            }

            (SetCount set, int below, int at, Func<Scores, bool> unlocked, int award)[] counts =
            {
                ((ref Scores s, int n) => s.TotalBugsKilled = n, 9999, 10000, s => s.Kill10000Bugs, 0),
                ((ref Scores s, int n) => s.TotalBugsJumpedOn = n, 99, 100, s => s.JumpOn100Bugs, 1),
                ((ref Scores s, int n) => s.LevelsCompleted = n, 16, 17, s => s.CompleteAllLevels, 11),
            };
            foreach ((SetCount set, int below, int at, Func<Scores, bool> unlocked, int award) in counts)
            {
                // Each count is checked one below and then exactly at its threshold: 9999/10000
                // kills, 99/100 jumps, 16/17 levels.
                d.Do(() => set(ref SwarmGame.scores, below));
                d.Frames(2);
                Assert.False(d.Get(() => unlocked(SwarmGame.scores)));
                d.Do(() => set(ref SwarmGame.scores, at));
                Assert.True(d.Until(() => unlocked(SwarmGame.scores)));
                Assert.True(d.Get(() => SwarmGame.AwardHasChanged[award]));
            }

            // On this paid stage the M4 is already unlocked.
            Assert.True(d.Get(() => SwarmGame.scores.M4Unlocked));
            d.Do(() =>
            {
                SwarmGame.scores.ExtraLives = 0;
                SwarmGame.currentLifeScore = 24999;
            });
            d.Frames(2);
            Assert.Equal(0, d.Get(() => SwarmGame.scores.ExtraLives));
            d.Do(() => SwarmGame.currentLifeScore = 25300);
            // Reaching 25000 life score grants one extra life, and the life score restarts at 0,
            // with the 300 over the mark not carried.
            Assert.True(d.Until(() => SwarmGame.scores.ExtraLives == 1));
            Assert.Equal(0, d.Get(() => SwarmGame.currentLifeScore));
        }

        [Fact]
        public void BossLevelIsClearedWhenItsBossesAloneAreDead()
        {
            d.Do(() =>
            {
                GameLevel level = SwarmGame.CurrentGameLevel;
                // The fifth stage's condition is DestroyOnlyBoss; the swarm list is private and is
                // read by reflection.
                Assert.Equal(VictoryConditionTypeId.DestroyOnlyBoss, level.Info.VictoryConditionType);
                IList swarms = (IList)typeof(SwarmManager)
                    .GetField("swarmList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level.SwarmManager);
                Assert.False(level.IsMissionClear());

                foreach (EnemySwarm swarm in swarms)
                {
                    foreach (SwarmEntity entity in swarm.Entities)
                    {
                        // Only beetles are marked dead; every other bug stays alive, yet the
                        // mission becomes clear.
                        entity.IsDead = entity.Type == UnitTypeId.Beetle;
                    }
                }
                Assert.True(level.IsMissionClear());

                // Revives every bug so the stage's swarms are whole again for later tests.
                foreach (EnemySwarm swarm in swarms)
                {
                    foreach (SwarmEntity entity in swarm.Entities)
                    {
                        entity.IsDead = false;
                    }
                }
            });
        }
    }
}
