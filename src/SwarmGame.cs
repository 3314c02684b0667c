/*
 * Hosts the game loop along with a large set of static fields that screens and other game objects
 * read and write as shared state. The constructor sets default settings and a 1920x1080 display.
 * Initialize starts a worker thread that loads overlays, collision sets and weapon-wheel textures,
 * then queues the splash screen. Each Update tracks trial status, creates the save component once
 * a gamepad is chosen after the splash, watches for a removed storage device, runs pause-aware
 * power-up timers and triggers saves. Draw lays the map, health, splat and reticle overlays over
 * the screens, and the remaining static helpers wrap gamer-profile queries or push menu and
 * message screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using System.Xml.Serialization;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Swarm
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class SwarmGame : FrameworkCore
    {
        // progress information
        public static float LoadingProgressPercent = 0.0f;
        public static float LoadingProgressNextPercent = 0.0f;

        /// <summary>
        /// Player pose and direction values are public statics so other objects can share them
        /// without a reference to the game instance; this class only declares them.
        /// </summary>
        public static Vector3 PlayerPosition;
        public static Vector3 PlayerVelocity;
        public static float PlayerRotation;

        /// <summary>
        /// Set elsewhere to request a save. Update saves through hsc on the next frame in which hsc
        /// exists, then clears the flag, so several requests in one frame produce one save.
        /// </summary>
        public static bool SaveGame = false;

        public static Cue cueAwards = null;
        /// <summary>
        /// Set true by the worker thread only after every overlay and wheel texture load has
        /// returned.
        /// </summary>
        public static bool ResourcesLoaded = false;

        public static bool CheckAwardChange = false;
        /// <summary>
        /// Twelve flags, all false at start; this class never touches them again after this
        /// initialiser.
        /// </summary>
        public static  bool[] AwardHasChanged = new bool[12]{false, false, false, false, 
            false, false, false, false, false, false, false, false};

        /// <summary>
        /// Save component. It stays null until Update creates it for the full version, and
        /// ChangeStorage replaces it with a new instance after a storage loss.
        /// </summary>
        public static HighscoreComponent hsc = null;
        /// <summary>
        /// Seconds accumulated while in trial mode; Update zeroes it on every frame once the full
        /// version is detected.
        /// </summary>
        public static float elapsedTrialTime = 0;
        public static String StoragePath = "";

        public static Scores scores = new Scores();
        public static Int64 currentLevelScore = 0;
        public static Int64 currentLifeScore = 0;
        public static int currentComboScore = 0;
        public static int currentComboKills = 0;
        public static float currentElapsedCombo = 0;
        public static float currentElapsedComboDescription = 0;

        /// <summary>
        /// Loading thread, started in Initialize and joined in UnloadContent.
        /// </summary>
        public static Thread threadWorker = null;

        public static bool SplashComplete = false;
        public static bool Level16Complete = false;
        public static bool Level14Complete = false;
        public static TimeSpan TimerAI = TimeSpan.Zero;

        public static Vector3 FiringDirection = Vector3.Zero;
        public static Vector3 WalkingDirection = Vector3.Zero;
        public static Vector3 LookingDirection = Vector3.Zero;
        /// <summary>
        /// Created here but initialised lazily on the first Draw, where the graphics device is in
        /// use.
        /// </summary>
        public static DecalManager DecalManager = new DecalManager();
        public static int CurrentAmmo = 0;
        public static float CurrentHealth = 1.0f;
        public static bool MapZoomed = true;
        public static List<Vector2> GreenCowPositions = new List<Vector2>();
        public static List<Vector2> ShieldPositions = new List<Vector2>();
        public static List<Vector2> TickTockPositions = new List<Vector2>();
        public static List<Vector2> HealthPositions = new List<Vector2>();
        public static List<Vector2> AmmoPositions = new List<Vector2>();

        // private access
        private static float quickRotate = 0.0f;
        private static int greenCows = 0;
        private static int shields = 0;
        private static int tickTocks = 0;
        private static bool wormAttacking = false;
        private static GamePlayer singlePlayer = null;
        private static GameLevel currentGameLevel = null;
        private static BaseStageScreen currentStage = null;
        private static bool isFirstTimeMenu = true;
        private static bool gameHasEnded = false;
        private static bool pauseGame = false;
        private static bool pauseGame2 = false;
        private static int currentWeapon = 0;
        private static WeaponSelectorSetting weaponSetting = new WeaponSelectorSetting();
        private static bool isPlayingIntroMusic = false;
        private static int currentLevel = 0;
        private static bool fistBugSeesMe = false;
        private static bool shieldActive = false;
        private static bool tickTockActive = false;
        private static float shieldTime = 0;
        private static float tickTockTime = 0;
        private static bool unlocked = false;
        /// <summary>
        /// Starts true so the first Update queries Guide.IsTrialMode; once that reads false, it is
        /// never queried again.
        /// </summary>
        private static bool isTrialMode = true;
        /// <summary>
        /// Controller index whose signed-in profile every gamer helper in this class looks up.
        /// </summary>
        private static PlayerIndex gamePadUsed = PlayerIndex.One;

        private static bool levelStarted = false;
        /// <summary>
        /// Consumed by Update: a true value triggers one save and is then reset.
        /// </summary>
        private static bool levelCompleted = false;
        public static bool gameLoaded = false;

        // all textures
        // gun bar
        public static Texture2D wheelTexture;
        public static Texture2D backgroundTexture;
        public static Texture2D frameTexture;
        public static Texture2D infoTexture;

        private static BugSplat bugSplat;
        private static Map map;
        private static ReticleScreen reticles;
        private static Health health;
        /// <summary>
        /// Three collision sets built on the worker thread with ids 1, 2 and 3; the matching Ready
        /// flags below are declared here but not set in this class.
        /// </summary>
        public static Collision3D Buildings;
        public static Collision3D BuildingsPhysics;
        public static Collision3D BuildingsAI;
        private static WeaponSelector weaponSelector;
        public static bool BuildingsReady = false;
        public static bool BuildingsPhysicsReady = false;
        public static bool BuildingsAIReady = false;

        /// <summary>
        /// Beep cue; Update stops and clears it whenever PauseGame is set.
        /// </summary>
        public static Cue RocketLauncherBeep = null;

        public static bool IsGamepadSelected = false;

        public static bool ShowStory = false;

        public static bool IsCroching = false;
        public static float CrouchPosition = 0;
        public static float CrouchAmount = 7;
        public static float CrouchIncrement = 1;
        /// <summary>
        /// Instance flag that makes the profile's invert-Y default get copied into scores only once
        /// per run.
        /// </summary>
        private bool InvertChecked = false;

        // properties:
        public static ReticleScreen Reticles
        {
            get { return reticles; }
            set { reticles = value; }
        }

        /// <summary>
        /// Like Reticles above, each property from here down to CurrentStage reads and writes its
        /// private field directly, with no validation or side effects.
        /// </summary>
        public static float QuickRotate
        {
            get { return quickRotate; }
            set { quickRotate = value; }
        }

        public static int GreenCows
        {
            get { return greenCows; }
            set { greenCows = value; }
        }

        public static int Shields
        {
            get { return shields; }
            set { shields = value; }
        }

        public static int TickTocks
        {
            get { return tickTocks; }
            set { tickTocks = value; }
        }

        public static bool WormAttacking
        {
            get { return wormAttacking; }
            set { wormAttacking = value; }
        }

        public static bool LevelStarted
        {
            get { return levelStarted; }
            set { levelStarted = value; }
        }

        public static bool LevelCompleted
        {
            get { return levelCompleted; }
            set { levelCompleted = value; }
        }

        public static PlayerIndex GamePadUsed
        {
            get { return gamePadUsed; }
            set { gamePadUsed = value; }
        }

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
            set { isTrialMode = value; }
        }

        public static bool Unlocked
        {
            get { return unlocked; }
            set { unlocked = value; }
        }

        public static bool TickTockActive
        {
            get { return tickTockActive; }
            set { tickTockActive = value; }
        }

        public static bool ShieldActive
        {
            get { return shieldActive; }
            set { shieldActive = value; }
        }

        public static float TickTockTime
        {
            get { return tickTockTime; }
            set { tickTockTime = value; }
        }

        public static float ShieldTime
        {
            get { return shieldTime; }
            set { shieldTime = value; }
        }

        /// <summary>
        /// Wraps the fistBugSeesMe field.
        /// </summary>
        public static bool FirstBugSeesMe
        {
            get { return fistBugSeesMe; }
            set { fistBugSeesMe = value; }
        }

        public static int CurrentLevel
        {
            get { return currentLevel; }
            set { currentLevel = value; }
        }

        public static bool IsPlayingIntroMusic
        {
            get { return isPlayingIntroMusic; }
            set { isPlayingIntroMusic = value; }
        }

        public static Map Map
        {
            get { return map; }
            set { map = value; }
        }

        public static Health Health
        {
            get { return health; }
            set { health = value; }
        }

        public static WeaponSelectorSetting WeaponSelectorSetting
        {
            get { return weaponSetting; }
            set { weaponSetting = value; }
        }

        public static int CurrentWeapon
        {
            get { return currentWeapon; }
            set { currentWeapon = value; }
        }

        public static bool PauseGame2
        {
            get { return pauseGame2; }
            set { pauseGame2 = value; }
        }

        public static bool PauseGame
        {
            get { return pauseGame; }
            set { pauseGame = value; }
        }

        public static WeaponSelector WeaponSelector
        {
            get { return weaponSelector; }
            set { weaponSelector = value; }
        }

        public static BugSplat BugSplat
        {
            get { return bugSplat; }
            set { bugSplat = value; }
        }

        public static bool GameHasEnded
        {
            get { return gameHasEnded; }
            set { gameHasEnded = value; }
        }

        public static bool IsFirstTimeMenu
        {
            get { return isFirstTimeMenu; }
            set { isFirstTimeMenu = value; }
        }

        public static GamePlayer SinglePlayer
        {
            get { return singlePlayer; }
            set { singlePlayer = value; }
        }

        public static GameLevel CurrentGameLevel
        {
            get { return currentGameLevel; }
            set { currentGameLevel = value; }
        }

        public static BaseStageScreen CurrentStage
        {
            get { return currentStage; }
            set { currentStage = value; }
        }

        /// <summary>
        /// One wheel icon per weapon, indexed 0 to 7 in the load order used by StartWorkerThread.
        /// </summary>
        public static Texture2D[] gunTexture = new Texture2D[8];

        public SwarmGame()
        {
            // clear the scores
            scores.VoiceLevel = 0.5f;
            // Audio levels start at half. Update later pushes these three values to the sound
            // categories when it creates the save component.
            scores.SFXLevel = 0.5f;
            scores.MusicLevel = 0.5f;
            scores.InvertY = false;
            scores.Difficulty = 1;
            scores.Kill10000Bugs = false;
            scores.JumpOn100Bugs = false;
            scores.Get50XCombo = false;
            scores.Get100XCombo = false;
            scores.Score1000000Points = false;
            scores.CompleteAllLevels = false;
            // Bug spray is the only weapon unlocked by default, as in ResetScores.
            scores.BugSprayUnlocked = true;
            scores.M4Unlocked = false;
            scores.ShotgunUnlocked = false;
            scores.SMGUnlocked = false;
            scores.SniperUnlocked = false;
            scores.RocketLauncherUnlocked = false;
            scores.MiniGunUnlocked = false;
            scores.HammerHeadUnlocked = false;
            scores.TotalBugsKilled = 0;
            scores.TotalBugsJumpedOn = 0;
            scores.ExtraLives = 0;
            scores.LevelsCompleted = 0;
            scores.LevelHighScores1 = 0;
            scores.LevelHighScores2 = 0;
            scores.LevelHighScores3 = 0;
            scores.LevelHighScores4 = 0;
            scores.LevelHighScores5 = 0;
            scores.LevelHighScores6 = 0;
            scores.LevelHighScores7 = 0;
            scores.LevelHighScores8 = 0;
            scores.LevelHighScores9 = 0;
            scores.LevelHighScores10 = 0;
            scores.LevelHighScores11 = 0;
            scores.LevelHighScores12 = 0;
            scores.LevelHighScores13 = 0;
            scores.LevelHighScores14 = 0;
            scores.LevelHighScores15 = 0;
            scores.LevelHighScores16 = 0;
            scores.TotalHighScore = 0;

            //initialize sign in gamer component
            Components.Add(new GamerServicesComponent(this));

            // The gamer services component added just above is what the Gamer and Guide calls
            // throughout this class depend on.
            Window.Title = "Swarm";

            // Requests a 1920x1080 back buffer with the Reach profile through the base class's
            // ChangeGraphics.
            GraphicsInfo graphicsInfo = new GraphicsInfo();
            graphicsInfo.screenWidth = 1920;
            graphicsInfo.screenHeight = 1080;
            graphicsInfo.pixelShaderProfile = GraphicsProfile.Reach;
            graphicsInfo.vertexShaderProfile = GraphicsProfile.Reach;
            ChangeGraphics(graphicsInfo);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize runs first so the graphics device and content manager exist before
            // the worker thread loads content through them.
            base.Initialize();

            // Must start this after the game has initialized. Failure to do so will cause undesirable crashes.
            threadWorker = new Thread(new ThreadStart(StartWorkerThread));
            threadWorker.Start();

            // The splash screen is queued as the first screen; SplashComplete later gates the
            // storage setup in Update.
            GameSound.Initialize();

            ScreenManager.AddScreen(new CydemexSplashScreen(), true);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Waits for the loader to finish so no content is still loading while these overlays
            // unload theirs.
            threadWorker.Join();
            bugSplat.UnloadContent();
            map.UnloadContent();
            health.UnloadContent();
            reticles.UnloadContent();

            base.UnloadContent();
        }

        public static bool DefaultInvertYAxis()
        {
            bool option = false;

            try
            {
                // The indexer yields null when nobody is signed in on that pad; the catch turns
                // that and any other failure into the default of false.
                option = Gamer.SignedInGamers[GamePadUsed].GameDefaults.InvertYAxis;
            }
            catch
            {
                option = false;
            }

            return option;
        }

        private void ChangeStorage(object sender, EventArgs e)
        {
            // Removing and disposing the old component before adding a new one keeps a single save
            // component registered. The new one is marked as having lost its storage.
            Components.Remove(hsc);
            hsc.Dispose();
            hsc = null;
            hsc = new HighscoreComponent(this, null, "JonnyCrushData");
            // show the storage lost message
            hsc.storageWasLost = true;
            Components.Add(hsc);

            // Lifts the pause that Update set when the device was removed.
            PauseGame = false;
        }

        private void CancelStorage(object sender, EventArgs e)
        {
            // Unpauses and warns that progress will not be saved. hsc stays in place with
            // isDisconnected set, so the removal prompt is not raised again for it.
            PauseGame = false;
            MessageBoxScreen confirmStorageScreen = new MessageBoxScreen("All game progress will not be stored\r\nuntil the game is restarted.", true);
            ScreenManager.AddScreen(confirmStorageScreen, true);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            try
            {
                // While in trial mode, the status is re-checked every frame so a purchase is
                // picked up. The time added is the milliseconds part of the frame time, so a 16 ms
                // frame adds 0.016 s.
                if (isTrialMode)
                {
                    isTrialMode = Guide.IsTrialMode;
                    elapsedTrialTime += (float)gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                }
                else
                    elapsedTrialTime = 0.0f;

                // retrieve information about the storage device if we don't have it already
                if (IsGamepadSelected && SplashComplete && !gameLoaded &&
                    !Guide.IsVisible)
                {
                    // Full version with no save component: apply the stored volume levels, clear
                    // progress and create the component with a fixed container name. Once the
                    // component exists, or in trial mode, the else branch copies the profile's
                    // invert-Y default instead, only once.
                    if (!isTrialMode && hsc == null)
                    {
                        SoundManager.SetVolume(SoundCategory.Voices.ToString(), scores.VoiceLevel);
                        SoundManager.SetVolume(SoundCategory.Music.ToString(), scores.MusicLevel);
                        SoundManager.SetVolume(SoundCategory.Effect.ToString(), scores.SFXLevel);

                        ResetScores();
                        hsc = new HighscoreComponent(this, null, "JonnyCrushData");
                        Components.Add(hsc);
                    }
                    else if (!InvertChecked)
                    {
                        InvertChecked = true;
                        scores.InvertY = DefaultInvertYAxis();
                    }
                }

                // if the storage device has been disconnected
                if (hsc != null)
                    if (!hsc.isDisconnected && hsc.storage_ != null && !hsc.storage_.IsConnected)
                    {
                        // Pausing first freezes the power-up timers while the prompt is up.
                        // isDisconnected is set at the end so this block fires only once for this
                        // component.
                        PauseGame = true;

                        // ask the user if we should switch to a new storage device
                        MessageBoxScreen confirmStorageScreen = new MessageBoxScreen("The selected memory device has been removed.\r\nPlease reinstall it to keep from losing your progress.\r\nIf only a hard drive is available it will be used instead.");
                        ScreenManager.AddScreen(confirmStorageScreen, true);
                        // Handlers are attached after AddScreen; both paths end by clearing
                        // PauseGame.
                        confirmStorageScreen.Accepted += new EventHandler<EventArgs>(ChangeStorage);
                        confirmStorageScreen.Cancelled += new EventHandler<EventArgs>(CancelStorage);
                        hsc.isDisconnected = true;
                    }

                // Stops the beep during a pause and clears the reference, so it is stopped only
                // once.
                if (PauseGame && RocketLauncherBeep != null)
                {
                    GameSound.Stop(RocketLauncherBeep);
                    RocketLauncherBeep = null;
                }

                if (bugSplat != null)
                    bugSplat.Update(gameTime);

                // levelStarted stays set while either pause flag holds, and clears on the first
                // frame with both flags off.
                if (levelStarted)
                {
                    if (!PauseGame && !pauseGame2)
                        levelStarted = false;
                }

                // save the levels end
                if (levelCompleted)
                {
                    // A completed level triggers at most one save. The flag is cleared even when
                    // no save component exists, as in trial mode.
                    if (hsc != null)
                        hsc.SaveGame();

                    levelCompleted = false;
                }

                // pauseGame2 tracks window focus. It is recomputed before the timers below, so a
                // frame spent inactive does not drain them.
                if (!SwarmGame.Game.IsActive)
                    pauseGame2 = true;
                else
                    pauseGame2 = false;

                // The timers run only when neither pause flag is set.
                if (PauseGame || pauseGame2)
                {
                }
                else
                {
                    // compute the shield time left
                    if (shieldActive)
                    {
                        // Times are in milliseconds. A 10000 ms shield with 16 ms frames reaches
                        // exactly 0 after 625 frames and is still active, then turns off on frame
                        // 626 when the value drops to -16.
                        shieldTime -= gameTime.ElapsedGameTime.Milliseconds;
                        if (shieldTime < 0)
                            shieldActive = false;
                    }
                    if (tickTockActive)
                    {
                        tickTockTime -= gameTime.ElapsedGameTime.Milliseconds;
                        if (tickTockTime < 0)
                            tickTockActive = false;
                    }
                }

                // Overlays update only while Active, whereas bugSplat above updates whenever it
                // has been assigned.
                if (map != null && map.Active)
                    map.Update(gameTime);

                if (Reticles != null && Reticles.Active)
                    Reticles.Update(gameTime);

                if (Health != null && Health.Active)
                    Health.Update(gameTime);

                // External save requests are handled after the level-completion save, so both can
                // fire in the same frame.
                if (hsc != null && SaveGame == true)
                {
                    SaveGame = false;
                    hsc.SaveGame();
                }

                // base.Update runs the screen and component updates after the checks above. Any
                // exception thrown in this frame is caught and dropped, so the loop keeps running.
                base.Update(gameTime);
            }
            catch
            {
            }

        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            try
            {
                // Screens draw first so the overlays below appear on top of them, in the order
                // map, health, splat, reticles.
                base.Draw(gameTime);

                // Decals are initialised here, on the first frame, rather than on the loader
                // thread; the Initialized flag keeps this to a single call.
                if (DecalManager != null)
                    if (!DecalManager.Initialized)
                    {
                        DecalManager.Initialize();
                        DecalManager.Initialized = true;
                    }

                if (map != null && map.Active)
                    map.Draw();

                if (Health != null && Health.Active)
                    Health.Draw();

                if (bugSplat != null)
                    bugSplat.Draw();

                if (Reticles != null && Reticles.Active)
                    Reticles.Draw();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the event-handler signature so it can be attached to a confirmation screen's
        /// Accepted event.
        /// </summary>
        internal static void ExitAccepted(object sender, EventArgs e)
        {
            Game.Exit();
        }

        protected override void EndRun()
        {
            // Flag that other code can poll to see that the loop has ended.
            gameHasEnded = true;

            base.EndRun();
        }

        public static void ShowBuyScreen()
        {
            // Skipped while the guide is already open; any failure of the marketplace call is
            // ignored.
            if (!Guide.IsVisible)
                try
                {
                    Guide.ShowMarketplace(GamePadUsed);
                }
                catch
                {
                }
        }

        /// <summary>
        /// Uses the event-handler signature so a message box's Accepted or Cancelled event can
        /// route straight to the main menu.
        /// </summary>
        public static void ReturnToMainTitle(Object sender, EventArgs e)
        {
            GameScreen mainMenu = new MainMenuScreen();
            ScreenManager.AddScreen(mainMenu, true);
        }

        public static void ReturnToBuyScreen(Object sender, EventArgs e)
        {
            GameScreen buyScreen = new BuyScreen();
            ScreenManager.AddScreen(buyScreen, true);
        }

        public static void ReturnToTrialOverScreen(Object sender, EventArgs e)
        {
            GameScreen buyScreen = new TrialEndedScreen();
            ScreenManager.AddScreen(buyScreen, true);
        }

        static void Main()
        {
            // using disposes the game once Run returns after the loop exits.
            using (SwarmGame game = new SwarmGame())
            {
                game.Run();
            }
        }

        public static void SetGamerPresence()
        {
            // Does nothing when no profile is signed in on the chosen pad.
            SignedInGamer myGamer = Gamer.SignedInGamers[SwarmGame.GamePadUsed];
            if (myGamer != null)
            {
                // Set the presence mode to Level and set the value to the level the player is playing.
                myGamer.Presence.PresenceMode = GamerPresenceMode.Level;
                myGamer.Presence.PresenceValue = CurrentLevel;
            }
        }

        public static void SignInToXbox()
        {
            // Opens the sign-in guide with one pane and online profiles only.
            Guide.ShowSignIn(1, true);
        }

        public static Boolean CanPlayerBuyGame()
        {
            // Buying needs a signed-in profile, a Live connection and the purchase privilege; if
            // any one of these is missing, the result is false.
            SignedInGamer myGamer = Gamer.SignedInGamers[SwarmGame.GamePadUsed];
            if (myGamer == null)
                return false;
            else if (myGamer.IsSignedInToLive == false)
                return false;
            else
                return myGamer.Privileges.AllowPurchaseContent;
        }

        public static String GetPlayerName()
        {
            SignedInGamer myGamer = Gamer.SignedInGamers[SwarmGame.GamePadUsed];
            // Returns an empty string when there is no profile, unlike GetGamerTag, which
            // substitutes a word.
            if (myGamer == null)
                return "";
            else
                return myGamer.Gamertag.ToString();
        }

        public static void ShowMessage(String message)
        {
            GameScreen msg = new MessageBoxScreen(message, true);
            SwarmGame.ScreenManager.AddScreen(msg, true);
        }

        public static string GetGamerTag()
        {
            // Falls back to You when no profile is signed in, the lookup throws or the tag is
            // empty, so callers always get a non-empty name.
            String gamerTag = "";

            try
            {
                if (Gamer.SignedInGamers[SwarmGame.gamePadUsed] != null)
                    gamerTag = Gamer.SignedInGamers[SwarmGame.gamePadUsed].Gamertag.ToString();
            }
            catch
            {
            }

            if (gamerTag.Length == 0)
                gamerTag = "You";

            return gamerTag;
        }

        public static Boolean SendTextMessage()
        {
            // error out if there aren't any signed in gamers
            if (Gamer.SignedInGamers[SwarmGame.gamePadUsed] == null ||
                Gamer.SignedInGamers[SwarmGame.gamePadUsed].Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
            {
                // Returns false when there is no profile or communication is Blocked. Any other
                // setting, friends-only included, opens the compose screen and returns true.
                return false;
            }
            else
                Guide.ShowComposeMessage(SwarmGame.gamePadUsed, "Check out Jonny Crush on the Community Games Channel!", null);

            return true;
        }

        private void StartWorkerThread()
        {
            // Runs on the thread created in Initialize and names itself through the shared field,
            // which Initialize assigns before calling Start.
            threadWorker.Name = "Worker Thread";

            // The splat is built in a local and assigned to bugSplat only after its content loads,
            // so Update and Draw, which only null-check it, get it fully loaded. Map, health and
            // reticles are assigned before loading, and Update and Draw call them only while
            // Active.
            BugSplat splat = new BugSplat();
            map = new Map();
            health = new Health();
            reticles = new ReticleScreen();

            // The three collision sets differ only in the id passed here.
            Buildings = new Collision3D(1);
            BuildingsPhysics = new Collision3D(2);
            BuildingsAI = new Collision3D(3);

            splat.LoadContent();
            bugSplat = splat;
            map.LoadContent();
            health.LoadContent();
            reticles.LoadContent();

            // bug spray bar
            backgroundTexture = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/background");
            // Weapon wheel art, made up of the background, tab, border and info panel, exposed
            // through public fields for other screens to read.
            wheelTexture = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/wheeltab");
            frameTexture = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/border");
            infoTexture = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/info");

            // for unlocking and random disable of guns
            gunTexture[0] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/bugspray");
            // The index order here defines gunTexture: 0 is bug spray and 7 is hammerhead.
            gunTexture[1] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/m4");
            gunTexture[2] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/shotgun");
            gunTexture[3] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/smg");
            gunTexture[4] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/sniper");
            gunTexture[5] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/rocketlauncher");
            gunTexture[6] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/chaingun");
            gunTexture[7] = SwarmGame.ContentManager.Load<Texture2D>("textures/wheel/hammerhead");

            // Set last, after every load above has returned.
            ResourcesLoaded = true;
        }

        public void ResetScores()
        {
            // Clears progress only: awards, unlocks, kill and jump counts, lives and per-level
            // scores. Audio levels, InvertY and Difficulty keep their values, so the volumes
            // Update applies just before calling this still match scores.
            scores.Kill10000Bugs = false;
            scores.JumpOn100Bugs = false;
            scores.Get50XCombo = false;
            scores.Get100XCombo = false;
            scores.Score1000000Points = false;
            scores.CompleteAllLevels = false;
            // Bug spray stays unlocked after a reset.
            scores.BugSprayUnlocked = true;
            scores.M4Unlocked = false;
            scores.ShotgunUnlocked = false;
            scores.SMGUnlocked = false;
            scores.SniperUnlocked = false;
            scores.RocketLauncherUnlocked = false;
            scores.MiniGunUnlocked = false;
            scores.HammerHeadUnlocked = false;
            scores.TotalBugsKilled = 0;
            scores.TotalBugsJumpedOn = 0;
            scores.ExtraLives = 0;
            scores.LevelsCompleted = 0;
            scores.LevelHighScores1 = 0;
            scores.LevelHighScores2 = 0;
            scores.LevelHighScores3 = 0;
            scores.LevelHighScores4 = 0;
            scores.LevelHighScores5 = 0;
            scores.LevelHighScores6 = 0;
            scores.LevelHighScores7 = 0;
            scores.LevelHighScores8 = 0;
            scores.LevelHighScores9 = 0;
            scores.LevelHighScores10 = 0;
            scores.LevelHighScores11 = 0;
            scores.LevelHighScores12 = 0;
            scores.LevelHighScores13 = 0;
            scores.LevelHighScores14 = 0;
            scores.LevelHighScores15 = 0;
            scores.LevelHighScores16 = 0;
            scores.TotalHighScore = 0;
        }
    }
}
