using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Input;
using SwarmData.Screen;
using SwarmData.Text;

namespace Swarm
{
    /// <summary>
    /// The screen a level is played on. It loads the level (LoadLevel) and starts it on its first
    /// update, once the level's camera exists; runs the HUD (the pickup and level messages, the
    /// mission clear and failed pictures, the map, health and reticle), the level music
    /// (soundMixer), the tracer streaks and the stage's cameras (Viewer); checks the mission
    /// each update; opens the pause menu, the award popups and, when the trial time is up, the
    /// trial-over screen. After a cleared level of the full game it moves the game on to the next
    /// level and shows the level's results before it.
    /// </summary>
    public class BaseStageScreen : GameScreen
    {
        /// <summary>Seconds after the mission's end before its result picture shows.</summary>
        protected const float MissionResultVisibleTime = 2f;

        /// <summary>How long the trial may be played, in seconds: the platform's 8 minutes.</summary>
        private const float TrialTime = 8f * 60f;

        /// <summary>The level after which the game ends (its clear leads to the credits).</summary>
        private const int LastLevel = 16;

        protected GameLevel gameLevel;
        protected bool IsMissionClear;
        protected bool IsMissionFailed;
        protected float missionResultElapsedTime;
        protected SoundMixer soundMixer = new SoundMixer();
        protected Cue soundVoice;
        protected Sprite2DObject spriteObjMissionClear;
        protected Sprite2DObject spriteObjMissionFailed;

        private readonly Viewer viewer = new Viewer();
        private TracerBulletManager tracerBulletManager;
        private GameSprite2D spriteMissionClear;
        private GameSprite2D spriteMissionFailed;
        private TextItem textPickup;
        private float pickupTimeLeft;
        private bool hudVisible = true;
        private bool levelStarted;
        private bool levelClearRecorded;

        public GameLevel GameLevel
        {
            get { return gameLevel; }
        }

        /// <summary>The stage's cameras by name.</summary>
        public Viewer Viewer
        {
            get { return viewer; }
        }

        /// <summary>Draws the streaks of the weapons' tracer bullets.</summary>
        public TracerBulletManager TracerBulletManager
        {
            get { return tracerBulletManager; }
        }

        /// <summary>
        /// Loads the level file (a path under the Content folder) and makes this the current
        /// stage: the level's scores, counters and timed items start afresh.
        /// </summary>
        protected void LoadLevel(string levelFile)
        {
            SwarmGame.CurrentStage = this;
            SwarmGame.currentLevelScore = 0;
            SwarmGame.currentComboScore = 0;
            SwarmGame.currentComboKills = 0;
            SwarmGame.FirstBugSeesMe = false;
            SwarmGame.ShieldActive = false;
            SwarmGame.TickTockActive = false;
            SwarmGame.QuickRotate = 0f;

            gameLevel = new GameLevel(levelFile);
            SwarmGame.CurrentGameLevel = gameLevel;
            gameLevel.Load();
            SwarmGame.SinglePlayer = gameLevel.SinglePlayer;
        }

        /// <summary>
        /// Releases the level and the HUD.
        /// </summary>
        protected void UnloadBaseContent()
        {
            soundMixer.Stop();

            gameLevel.Dispose();
            SwarmGame.CurrentGameLevel = null;
            SwarmGame.SinglePlayer = null;

            if (tracerBulletManager != null)
            {
                FrameworkCore.Scene3DRoot.RemoveChild(tracerBulletManager, true);
            }

            FrameworkCore.Scene2DTopLayer.RemoveChild(spriteMissionClear, true);
            FrameworkCore.Scene2DTopLayer.RemoveChild(spriteMissionFailed, true);
            FrameworkCore.TextManager.RemoveText(textPickup);
            SwarmGame.Reticles.Active = false;
        }

        /// <summary>
        /// Lays the screen out for the view (see OnSize).
        /// </summary>
        public override void InitializeScreen()
        {
            base.InitializeScreen();
            OnSize();
        }

        /// <summary>
        /// Sets up the HUD for a new level: the map, a full health bar, the reticle, the message
        /// line and the mission result pictures.
        /// </summary>
        protected void CreateHud()
        {
            SwarmGame.Map.Reset();
            SwarmGame.Map.Active = true;

            SwarmGame.Health.healthLevel = 10f;
            SwarmGame.Health.IsDead = false;
            SwarmGame.CurrentHealth = 1f;
            SwarmGame.Health.Active = true;

            SwarmGame.Reticles.Active = true;

            SpriteFont font = FrameworkCore.FontManager.CreateFont("MessageFont", "Font/GameFont");
            textPickup = new TextItem(font, string.Empty, 0, 0, new Color(136, 217, 224));
            textPickup.Visible = false;
            FrameworkCore.TextManager.AddText(textPickup);

            spriteMissionClear = new GameSprite2D();
            spriteMissionClear.Create(1, "Textures/MissionClear");
            spriteObjMissionClear = spriteMissionClear.AddSprite(0, "Mission clear");
            spriteObjMissionClear.Visible = false;
            FrameworkCore.Scene2DTopLayer.AddChild(spriteMissionClear);

            spriteMissionFailed = new GameSprite2D();
            spriteMissionFailed.Create(1, "Textures/MissionFailed");
            spriteObjMissionFailed = spriteMissionFailed.AddSprite(0, "Mission failed");
            spriteObjMissionFailed.Visible = false;
            FrameworkCore.Scene2DTopLayer.AddChild(spriteMissionFailed);

            ResizeHud();
        }

        /// <summary>
        /// Places the HUD for the view's size.
        /// </summary>
        protected void ResizeHud()
        {
            if (textPickup == null)
            {
                return;
            }

            PlacePickupText();

            Rectangle result = new Rectangle((int)(FrameworkCore.ViewWidth * 0.2f), (int)(FrameworkCore.ViewHeight * 0.35f),
                (int)(FrameworkCore.ViewWidth * 0.6f), (int)(FrameworkCore.ViewHeight * 0.3f));
            spriteObjMissionClear.ScreenRectangle = result;
            spriteObjMissionFailed.ScreenRectangle = result;
        }

        /// <summary>
        /// Shows or hides the stage's own HUD (its message line).
        /// </summary>
        public void SetVisibleHud(bool visible)
        {
            hudVisible = visible;
        }

        /// <summary>
        /// Shows message on the HUD for time seconds (one HUD serves every player).
        /// </summary>
        public void DisplayPickup(int playerIndex, string message, float time)
        {
            textPickup.Text = message;
            pickupTimeLeft = time;
            PlacePickupText();
        }

        /// <summary>
        /// Shows the reticle of the weapon type in hand.
        /// </summary>
        protected void SetCurrentWeaponHud(int playerIndex, WeaponType type)
        {
            ReticleType reticle;
            switch (type)
            {
                case WeaponType.BugSpray:
                    reticle = ReticleType.BugSpray;
                    break;
                case WeaponType.M4:
                    reticle = ReticleType.M4;
                    break;
                case WeaponType.ShotGun:
                case WeaponType.PlayerShotgun:
                    reticle = ReticleType.ShotGun;
                    break;
                case WeaponType.SMG:
                    reticle = ReticleType.SMG;
                    break;
                case WeaponType.Sniper:
                    reticle = ReticleType.Sniper;
                    break;
                case WeaponType.RocketLauncher:
                    reticle = ReticleType.RocketLauncher;
                    break;
                case WeaponType.MiniGun:
                    reticle = ReticleType.MiniGun;
                    break;
                case WeaponType.HammerHead:
                    reticle = ReticleType.HammerHead;
                    break;
                default:
                    reticle = ReticleType.None;
                    break;
            }
            SwarmGame.Reticles.SwitchReticle(reticle);
        }

        /// <summary>
        /// Sets IsMissionFailed and IsMissionClear from the level.
        /// </summary>
        protected virtual void CheckMission(GameTime gameTime)
        {
            if (!IsMissionFailed)
            {
                IsMissionFailed = gameLevel.IsMissionFailed();
            }

            if (!IsMissionFailed && !IsMissionClear)
            {
                IsMissionClear = gameLevel.IsMissionClear();
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!levelStarted)
            {
                StartLevel();
            }

            soundMixer.Update(gameTime);

            pickupTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            textPickup.Visible = hudVisible && pickupTimeLeft > 0f && !SwarmGame.PauseGame;

            if (!levelClearRecorded && !IsExiting && !IsMissionFailed && !gameLevel.IsMissionFailed() && gameLevel.IsMissionClear())
            {
                levelClearRecorded = true;
                RecordLevelClear();
            }

            CheckMission(gameTime);

            if (!IsExiting && !otherScreenHasFocus && !SwarmGame.PauseGame && !SwarmGame.PauseGame2)
            {
                ShowNewAward();
                CheckTrialTime();
            }
        }

        /// <summary>
        /// Opens the pause menu on the pause key (pad Start, P or Escape).
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            if (!IsExiting && (input.IsStrokeControlPad(ControlPad.Pause) || input.IsStrokeKey(Keys.Escape)))
            {
                ShowPauseMenu();
            }
        }

        /// <summary>
        /// Lets the level loose, now that its camera exists: the swarms spawn, the level joins the
        /// scene, and so do the tracer streaks.
        /// </summary>
        private void StartLevel()
        {
            levelStarted = true;
            gameLevel.Start();

            tracerBulletManager = new TracerBulletManager();
            FrameworkCore.Scene3DRoot.AddChild(tracerBulletManager);
        }

        /// <summary>
        /// A level is cleared: in the full game the next level becomes the current one and is
        /// unlocked, the game is saved, and the results of the level show before the next one
        /// (after the last level the stage itself goes on to the credits). A cleared level with
        /// no level after it (the trial's demo) leads back to the main menu.
        /// </summary>
        private void RecordLevelClear()
        {
            if (!SwarmGame.IsTrialMode)
            {
                SwarmGame.CurrentLevel++;
                if (SwarmGame.scores.LevelsCompleted < SwarmGame.CurrentLevel)
                {
                    SwarmGame.scores.LevelsCompleted = SwarmGame.CurrentLevel;
                }
                SwarmGame.LevelCompleted = true;

                if (SwarmGame.CurrentLevel <= LastLevel)
                {
                    LevelCompleteScreen results = new LevelCompleteScreen();
                    results.NextScreen = NextScreen;
                    NextScreen = results;
                }
            }
            else if (NextScreen == null)
            {
                NextScreen = new MainMenuScreen();
            }
        }

        /// <summary>
        /// Pops up the next award the game has flagged (SwarmGame.AwardHasChanged), one at a time.
        /// </summary>
        private void ShowNewAward()
        {
            if (!SwarmGame.CheckAwardChange)
            {
                return;
            }

            int award = Array.IndexOf(SwarmGame.AwardHasChanged, true);
            if (award < 0)
            {
                SwarmGame.CheckAwardChange = false;
                return;
            }

            SwarmGame.AwardHasChanged[award] = false;
            GameScreenManager.AddScreen(new AwardShow(award, true), true);
        }

        /// <summary>
        /// Ends the level for the trial-over screen once the trial time is used up; the game
        /// stays paused until the stage is gone.
        /// </summary>
        private void CheckTrialTime()
        {
            if (!SwarmGame.IsTrialMode || SwarmGame.elapsedTrialTime < TrialTime)
            {
                return;
            }

            EndPlay();
            SwarmGame.PauseGame = true;

            TrialEndedScreen trialEnded = new TrialEndedScreen();
            trialEnded.Cancelled += SwarmGame.ReturnToMainTitle;
            NextScreen = trialEnded;
            TransitionOffTime = TimeSpan.FromSeconds(1);
            ExitScreen();
        }

        /// <summary>
        /// Pauses the game under the pause menu: the trial's menu (with Buy) in the trial.
        /// </summary>
        private void ShowPauseMenu()
        {
            SwarmGame.PauseGame = true;
            GameSound.Play(SoundTrack.MenuOpen);

            if (SwarmGame.IsTrialMode)
            {
                PauseTrialScreen pause = new PauseTrialScreen();
                pause.Cancelled += OnResume;
                pause.Help += OnHelp;
                pause.Options += OnOptions;
                pause.Buy += OnBuy;
                pause.TellFriend += OnTellFriend;
                pause.ExitGame += OnExitGame;
                GameScreenManager.AddScreen(pause, true);
            }
            else
            {
                PauseScreen pause = new PauseScreen();
                pause.Cancelled += OnResume;
                pause.Help += OnHelp;
                pause.Options += OnOptions;
                pause.TellFriend += OnTellFriend;
                pause.ExitGame += OnExitGame;
                GameScreenManager.AddScreen(pause, true);
            }
        }

        private void OnResume(object sender, EventArgs e)
        {
            SwarmGame.PauseGame = false;
        }

        /// <summary>The help pictures over the game; closing them returns to the pause menu.</summary>
        private void OnHelp(object sender, EventArgs e)
        {
            HelpScreen help = new HelpScreen();
            help.InGame = true;
            help.Accepted += OnPauseItemClosed;
            GameScreenManager.AddScreen(help, true);
        }

        /// <summary>The in-game options; leaving them returns to the pause menu.</summary>
        private void OnOptions(object sender, EventArgs e)
        {
            OptionsScreen2 options = new OptionsScreen2();
            options.Accepted += OnPauseItemClosed;
            GameScreenManager.AddScreen(options, true);
        }

        private void OnBuy(object sender, EventArgs e)
        {
            SwarmGame.ShowBuyScreen();
            ShowPauseMenu();
        }

        private void OnTellFriend(object sender, EventArgs e)
        {
            SwarmGame.SendTextMessage();
            ShowPauseMenu();
        }

        private void OnPauseItemClosed(object sender, EventArgs e)
        {
            ShowPauseMenu();
        }

        /// <summary>
        /// Leaves the level for the main menu; the game stays paused until the stage is gone.
        /// </summary>
        private void OnExitGame(object sender, EventArgs e)
        {
            SwarmGame.Reticles.SwitchReticle(ReticleType.None);
            EndPlay();

            NextScreen = new MainMenuScreen();
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);
            ExitScreen();
        }

        /// <summary>
        /// Stops the players and the music of a level that is left before its mission ended.
        /// </summary>
        private void EndPlay()
        {
            for (int i = 0; i < gameLevel.PlayerCountInLevel; i++)
            {
                gameLevel.GetPlayerInLevel(i).MissionEnd("");
            }
            soundMixer.Stop();
        }

        /// <summary>
        /// Centres the message line near the top of the view.
        /// </summary>
        private void PlacePickupText()
        {
            float scale = FrameworkCore.ViewHeight / 1080f * 1.5f;
            Vector2 size = textPickup.Font.MeasureString(textPickup.Text) * scale;
            textPickup.Scale = scale;
            textPickup.Position = new Vector2((FrameworkCore.ViewWidth - size.X) / 2f, FrameworkCore.ViewHeight * 0.25f);
        }
    }
}
