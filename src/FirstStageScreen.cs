/*
 * Runs one level screen. LoadContent loads the named level file and sets the volumes, then calls
 * Init. Init maps the file name to a level number, the global current level and the next screen in
 * the chain, resets world counters and builds the "Follow" camera that OnSize and FinalizeScreen
 * later use. Every Update first checks score and kill totals for extra lives, awards and weapon
 * unlocks. Then, while not paused, it advances a voice state machine for the current level, driven
 * by elapsedSeconds. Levels 0, 1, 14, 15 and 16 have scripted chatter; all others fall to a
 * default branch that only starts the music.
 */
using SwarmData.Screen;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Input;

namespace Swarm
{
    /// <summary>
    /// Voice state for levels without a script. It moves from None to Music once, after Update has
    /// started the mixer if it was not already playing.
    /// </summary>
    public enum VoicesLevelD
    {
        None,
        Music,
    };

    /// <summary>
    /// States of the demo level script, in the order Update walks them: two timed lines, then a
    /// positional bug scream once the second line ends, then music.
    /// </summary>
    public enum VoicesLevel0
    {
        None,
        DispatchLovely,
        JonnyOfCourse,
        BugScream,
        Music,
    };

    /// <summary>
    /// States of the level 1 script. The step from JonnyIntro2 to BugScream also waits for
    /// SwarmGame.FirstBugSeesMe, so the scream and the lines after it depend on play and not only
    /// on time.
    /// </summary>
    public enum VoicesLevel1
    {
        None,
        DispatchIntro1,
        JonnyIntro1,
        DispatchIntro2,
        JonnyIntro2,
        JonnyIntro3,
        BugScream,
        Music,
    };

    /// <summary>
    /// Level 14 script states. There is no Music state because after Crush_14c Update hands the
    /// level to the default branch, which starts the music.
    /// </summary>
    public enum VoicesLevel14
    {
        None,
        Crush_14a,
        Dispatch_14b,
        Crush_14c,
    };

    /// <summary>
    /// Level 15 script states: one line, then music.
    /// </summary>
    public enum VoicesLevel15
    {
        None,
        Crush_15,
        Music,
    };

    /// <summary>
    /// Level 16 script states. Update walks them as None, Music, PreCrush_16a, Crush_16a,
    /// Dispatch_16b, which is not declaration order, and the last one leads to the credits.
    /// </summary>
    public enum VoicesLevel16
    {
        None,
        PreCrush_16a,
        Crush_16a,
        Dispatch_16b,
        Music,
    };

    public class FirstStageScreen : SingleStageScreen
    {
        #region Private Fields
        /// <summary>
        /// One state per scripted level. Each starts at None, the default enum value, and only the
        /// one matching levelNumber advances.
        /// </summary>
        private VoicesLevelD voicesLevelD;
        private VoicesLevel0 voicesLevel0;
        private VoicesLevel1 voicesLevel1;
        private VoicesLevel14 voicesLevel14;
        private VoicesLevel15 voicesLevel15;
        private VoicesLevel16 voicesLevel16;

        /// <summary>
        /// Selects the voice script in Update. The value -1 routes to the default music branch; it
        /// is the starting value, it stays for an unknown level name, and it is set again after the
        /// level 14 script ends.
        /// </summary>
        private int levelNumber = -1;
        
        // Load which level
        private string loadLevel;

        // Time out after first screen initialization
        private float elapsedSeconds;

        // Bug scream sound
        private Cue bugSounds;
        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Constructs a new stage screen.
        /// </summary>
        public FirstStageScreen(string level)
        {
            // The name is only stored here and is read later by LoadContent and Init. A screen
            // built as the next one in the chain therefore loads nothing until its own LoadContent
            // runs.
            loadLevel = level;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Initializes the screen.
        /// </summary>
        public override void InitializeScreen()
        {
            // Cleared so that the level 16 script, which waits in its Music state for this flag,
            // reacts only to a completion raised during this screen.
            SwarmGame.Level16Complete = false;
            base.InitializeScreen();
            
            // Turn off game pause
            SwarmGame.PauseGame = false;
            
            // Create the HUD for this level
            CreateHud();

            // Each label is padded to 15 characters, the length of "FINAL ENCOUNTER". A level
            // outside 0 to 16 leaves the label empty.
            string hudDisplay = "";

            // Reads the global SwarmGame.CurrentLevel, which Init sets for the staged files but
            // leaves unchanged for Demo.level.
            switch (SwarmGame.CurrentLevel)
            {
                case 0:
                    hudDisplay = "DEMO LEVEL     ";
                    break;
                case 1:
                    hudDisplay = "   LEVEL 1     ";
                    break;
                case 2:
                    hudDisplay = "   LEVEL 2     ";
                    break;
                case 3:
                    hudDisplay = "   LEVEL 3     ";
                    break;
                case 4:
                    hudDisplay = "   LEVEL 4     ";
                    break;
                case 5:
                    hudDisplay = "   LEVEL 5     ";
                    break;
                case 6:
                    hudDisplay = "   LEVEL 6     ";
                    break;
                case 7:
                    hudDisplay = "   LEVEL 7     ";
                    break;
                case 8:
                    hudDisplay = "   LEVEL 8     ";
                    break;
                case 9:
                    hudDisplay = "   LEVEL 9     ";
                    break;
                case 10:
                    hudDisplay = "   LEVEL 10    ";
                    break;
                case 11:
                    hudDisplay = "   LEVEL 11    ";
                    break;
                case 12:
                    hudDisplay = "   LEVEL 12    ";
                    break;
                 case 13:
                    hudDisplay = "   LEVEL 13    ";
                    break;
                 case 14:
                    hudDisplay = "   LEVEL 14    ";
                    break;
                 case 15:
                    hudDisplay = "   LEVEL 15    ";
                    break;
                 case 16:
                    hudDisplay = "FINAL ENCOUNTER";
                    break;
            }

            SwarmGame.CurrentStage.DisplayPickup((int)SwarmGame.GamePadUsed, hudDisplay, 15.0f);
        }

        /// <summary>
        /// Called from LoadContent after the level file is loaded. An unrecognised file name
        /// matches no case, so levelNumber stays -1, the global level and NextScreen keep their old
        /// values, and Update uses the default music branch.
        /// </summary>
        private void Init()
        {
            // Reset here so that only the level 14 script in Update raises it again for this
            // screen.
            SwarmGame.Level14Complete = false;
            
            SwarmGame.SetGamerPresence();
            
            // Select the level number and the screen that follows it
            switch (loadLevel)
            {
                // The demo sets no global level and a null next screen, so the demo does not chain
                // into another level.
                case "Demo.level":
                    levelNumber = 0;
                    base.NextScreen = null;
                    break;

                // Each stage sets the global level and the local script selector, and builds the
                // screen for the following file. That screen only stores the name until it is
                // loaded.
                case "Stage1.level":
                    SwarmGame.CurrentLevel = 1;
                    levelNumber = 1;
                    base.NextScreen = new FirstStageScreen("Stage2.level");
                    break;

                case "Stage2.level":
                    SwarmGame.CurrentLevel = 2;
                    levelNumber = 2;
                    base.NextScreen = new FirstStageScreen("Stage3.level");
                    break;

                case "Stage3.level":
                    SwarmGame.CurrentLevel = 3;
                    levelNumber = 3;
                    base.NextScreen = new FirstStageScreen("Stage4.level");
                    break;

                case "Stage4.level":
                    SwarmGame.CurrentLevel = 4;
                    levelNumber = 4;
                    base.NextScreen = new FirstStageScreen("Stage5.level");
                    break;

                case "Stage5.level":
                    SwarmGame.CurrentLevel = 5;
                    levelNumber = 5;
                    base.NextScreen = new FirstStageScreen("Stage6.level");
                    break;

                case "Stage6.level":
                    SwarmGame.CurrentLevel = 6;
                    levelNumber = 6;
                    base.NextScreen = new FirstStageScreen("Stage7.level");
                    break;

                case "Stage7.level":
                    SwarmGame.CurrentLevel = 7;
                    levelNumber = 7;
                    base.NextScreen = new FirstStageScreen("Stage8.level");
                    break;

                case "Stage8.level":
                    SwarmGame.CurrentLevel = 8;
                    levelNumber = 8;
                    base.NextScreen = new FirstStageScreen("Stage9.level");
                    break;

                case "Stage9.level":
                    SwarmGame.CurrentLevel = 9;
                    levelNumber = 9;
                    base.NextScreen = new FirstStageScreen("Stage10.level");
                    break;

                case "Stage10.level":
                    SwarmGame.CurrentLevel = 10;
                    levelNumber = 10;
                    base.NextScreen = new FirstStageScreen("Stage11.level");
                    break;

                case "Stage11.level":
                    SwarmGame.CurrentLevel = 11;
                    levelNumber = 11;
                    base.NextScreen = new FirstStageScreen("Stage12.level");
                    break;

                case "Stage12.level":
                    SwarmGame.CurrentLevel = 12;
                    levelNumber = 12;
                    base.NextScreen = new FirstStageScreen("Stage13.level");
                    break;

                case "Stage13.level":
                    SwarmGame.CurrentLevel = 13;
                    levelNumber = 13;
                    base.NextScreen = new FirstStageScreen("Stage14.level");
                    break;

                case "Stage14.level":
                    SwarmGame.CurrentLevel = 14;
                    levelNumber = 14;
                    base.NextScreen = new FirstStageScreen("Stage15.level");
                    break;

                case "Stage15.level":
                    SwarmGame.CurrentLevel = 15;
                    levelNumber = 15;
                    base.NextScreen = new FirstStageScreen("GrandFinale.level");
                    break;

                // The final level chains to the main menu, but its script in Update replaces
                // NextScreen with Credits before exiting.
                case "GrandFinale.level":
                    SwarmGame.CurrentLevel = 16;
                    levelNumber = 16;
                    base.NextScreen = new MainMenuScreen();
                    break;
            }

            // The sum is 6 + 4 + 0.1 + 0.1 = 10.2 seconds for the transition off.
            base.TransitionOffTime = System.TimeSpan.FromSeconds(6.0f + 4.0f + 0.1f + 0.1f);

            FrameworkCore.RenderContext.ClearColor = new Color(0, 50, 105);

            // Shared game state is cleared before the camera and weapon HUD are set up for the new
            // level.
            InitWorld();
            InitCamera();


            // Set the weapon HUD when necessary
            for (int i = 0; i < GameLevel.PlayerCountInLevel; i++)
            {
                // Keeps each player's weapon HUD in step with the weapon that player holds when
                // the level starts.
                GamePlayer player = GameLevel.GetPlayerInLevel(i);
                SetCurrentWeaponHud(i, player.CurrentWeapon.WeaponType);
            }
        }

        /// <summary>
        /// Finalizes the screen.
        /// </summary>
        public override void FinalizeScreen()
        {
            // Removes the camera that InitCamera registered as "Follow"; a later screen's
            // InitCamera registers one under the same name.
            base.FinalizeScreen();
            Viewer.RemoveCamera("Follow");
        }

        #region Camera
        /// <summary>
        /// The field of view comes from the level info in degrees and is converted to radians. The
        /// near and far planes are 0.1 and 100000, and the offsets come from the single player's
        /// spec data. The viewport covers the whole view, and the camera is registered and made
        /// current as "Follow", the name OnSize and FinalizeScreen rely on.
        /// </summary>
        public void InitCamera()
        {
            SwarmData.Camera.FollowCamera camera = new SwarmData.Camera.FollowCamera();
            camera.SetPespective(MathHelper.ToRadians(GameLevel.Info.FOV),
                                 FrameworkCore.ViewWidth,
                                 FrameworkCore.ViewHeight,
                                 0.1f,
                                 100000.0f);
            camera.TargetOffset = GameLevel.SinglePlayer.SpecData.CameraTargetOffset;
            camera.PositionOffset = GameLevel.SinglePlayer.SpecData.CameraPositionOffset;

            SwarmData.Render.ViewCamera viewCamera = new SwarmData.Render.ViewCamera(camera,
                new Rectangle(0, 0, FrameworkCore.ViewWidth, FrameworkCore.ViewHeight));

            Viewer.AddCamera("Follow", viewCamera);
            Viewer.SetCurrentCamera("Follow");
        }
        #endregion Camera

        #region World
        /// <summary>
        /// Static and free of screen state. It empties the decal manager and zeroes three global
        /// counters, so their values from an earlier level do not remain.
        /// </summary>
        public static void InitWorld()
        {
            SwarmGame.DecalManager.Clear();
            SwarmGame.GreenCows = 0;
            SwarmGame.Shields = 0;
            SwarmGame.TickTocks = 0;
        }
        #endregion World

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
            
            // Load the level file 
            LoadLevel("Data/Stage/" + loadLevel);

            // Set the sound volumes
            FrameworkCore.SoundManager.SetVolume(SoundCategory.Default.ToString(), 0.8f);
            // The default category is fixed at 0.8, while effects, music and voices use the levels
            // stored in SwarmGame.scores.
            FrameworkCore.SoundManager.SetVolume(SoundCategory.Effect.ToString(), SwarmGame.scores.SFXLevel);
            FrameworkCore.SoundManager.SetVolume(SoundCategory.Music.ToString(), SwarmGame.scores.MusicLevel);
            FrameworkCore.SoundManager.SetVolume(SoundCategory.Voices.ToString(), SwarmGame.scores.VoiceLevel);

            // Init runs after LoadLevel and the volume settings; its camera and weapon HUD setup
            // read GameLevel.
            Init();
        }

        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Resets and hides the map and hides the two overlays before base content is released.
            // Pause is cleared last, so the game is left unpaused.
            SwarmGame.Map.Reset();
            SwarmGame.Map.Active = false;

            SwarmGame.BugSplat.Active = false;

            SwarmGame.Health.Active = false;

            UnloadBaseContent();
            SwarmGame.PauseGame = false;
        }

        /// <summary>
        /// On Size Updated
        /// </summary>
        /// <param name="newRect">New Size</param>
        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            // Update the camera aspect ratio
            Viewport viewport = FrameworkCore.CurrentViewport;
            SwarmData.Render.ViewCamera viewCamera = Viewer.GetViewCamera("Follow");
            // The camera is found by the "Follow" name, so this relies on InitCamera having run.
            // It is resized to the current viewport's position and size.
            viewCamera.Resize(0, viewport.X, viewport.Y, viewport.Width, viewport.Height);

            // For game area resizing. Mainly for
            // Xbox TV.
            ResizeHud();
        }

        /// <summary>
        /// Updates the state of this object.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Always hands the base false for coveredByOtherScreen, whatever the caller passed.
            // The award checks below run on every update, paused or not, because the pause test
            // comes after them.
            base.Update(gameTime, otherScreenHasFocus, false);

            // This section for awards
            // Award an extra life if player achieves 25,000 points
            if (SwarmGame.currentLifeScore >= 25000 && 
                !SwarmGame.IsTrialMode)
            {
                // The life counter is set to zero rather than reduced, so points above 25000 do
                // not count toward the next life. For example, 25300 gives one life and the
                // counter restarts at 0.
                SwarmGame.scores.ExtraLives++;
                SwarmGame.currentLifeScore = 0;
                GameSound.Play(SoundTrack.Health);
            }

            // Check for kill 10,000 bugs award
            if (!SwarmGame.scores.Kill10000Bugs &&
                SwarmGame.scores.TotalBugsKilled >= 10000 &&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[0] = true;
                // Setting the saved flag makes this check fire only once. CheckAwardChange and
                // AwardHasChanged slot 0 record that this award changed.
                SwarmGame.scores.Kill10000Bugs = true;
            }

            // Check for jump on 100 bugs
            if (!SwarmGame.scores.JumpOn100Bugs &&
                SwarmGame.scores.TotalBugsJumpedOn >= 100 &&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[1] = true;
                // Same pattern as above, using slot 1, for 100 bugs jumped on.
                SwarmGame.scores.JumpOn100Bugs = true;
            }

            // Check for M4 Unlocked on level play
            if (!SwarmGame.scores.M4Unlocked &&
                SwarmGame.CurrentLevel > 1)
            {
                // Unlocked on reaching any level above 1, in trial mode too, and without raising
                // CheckAwardChange or any AwardHasChanged slot.
                SwarmGame.scores.M4Unlocked = true;
            }

            // Check for Shotgun Unlocked
            if (!SwarmGame.scores.ShotgunUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 20000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[2] = true;
                // The score test adds the current level's score to the stored total, so an unlock
                // can happen mid-level. For example, a total of 15000 plus 6000 this level gives
                // 21000, which passes 20000.
                SwarmGame.scores.ShotgunUnlocked = true;
            }

            // Check for SMG Unlocked
            if (!SwarmGame.scores.SMGUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 50000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[3] = true;
                SwarmGame.scores.SMGUnlocked = true;
            }

            // Check for Sniper Rifle Unlocked
            if (!SwarmGame.scores.SniperUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 150000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[4] = true;
                SwarmGame.scores.SniperUnlocked = true;
            }

            // Check for Rocket Launcher Unlocked
            if (!SwarmGame.scores.RocketLauncherUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 200000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[7] = true;
                // Uses slot 7; slots 5 and 6 are never set in this method.
                SwarmGame.scores.RocketLauncherUnlocked = true;
            }

            // Check for Minigun Unlocked
            if (!SwarmGame.scores.MiniGunUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 500000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[8] = true;
                SwarmGame.scores.MiniGunUnlocked = true;
            }

            // Check for Hammerhead Unlocked
            if (!SwarmGame.scores.HammerHeadUnlocked &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 2000000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[9] = true;
                // The threshold of 2000000 is higher than that of the 1000000 points award below,
                // so a steadily rising score triggers that award first.
                SwarmGame.scores.HammerHeadUnlocked = true;
            }

            // Check for 1,000,000 points earned
            if (!SwarmGame.scores.Score1000000Points &&
                ( SwarmGame.currentLevelScore + SwarmGame.scores.TotalHighScore >= 1000000 )&&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[10] = true;
                SwarmGame.scores.Score1000000Points = true;
            }

            // Check for Complete All Levels
            if (!SwarmGame.scores.CompleteAllLevels &&
                SwarmGame.scores.LevelsCompleted >= 17 &&
                !SwarmGame.IsTrialMode)
            {
                // An award change in the system
                SwarmGame.CheckAwardChange = true;
                
                // Specify which award
                SwarmGame.AwardHasChanged[11] = true;
                // The threshold of 17 equals the number of level files Init recognises, the demo
                // included.
                SwarmGame.scores.CompleteAllLevels = true;
            }


            // Don't do sound if we are paused
            if ((SwarmGame.PauseGame == false) && (SwarmGame.PauseGame2 == false))
            {
                // Time only advances while neither pause flag is set. The script timings below are
                // therefore unpaused time since the first update.
                elapsedSeconds += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                // Returning here also freezes the voice scripts; the award checks above have
                // already run for this update.
                return;
            }

            // Each scripted level is a state machine that moves at most one state per update. Its
            // thresholds are absolute seconds since the first update, not intervals, except on
            // level 16 where the timer is reset.
            switch (levelNumber)
            {
                case 0:
                    switch (voicesLevel0)
                    {
                        case VoicesLevel0.None:
                            if (elapsedSeconds >= 4.0f)
                            {
                                voicesLevel0 = VoicesLevel0.DispatchLovely;

                                // soundVoice is kept so that a later state can wait for this line
                                // to finish.
                                soundVoice = GameSound.Play(SoundTrack.DispatchLovely);
                            }
                            break;
                        case VoicesLevel0.DispatchLovely:
                            if (elapsedSeconds >= 7.0f)
                            {
                                voicesLevel0 = VoicesLevel0.JonnyOfCourse;

                                soundVoice = GameSound.Play(SoundTrack.JonnyOfCourse);
                            }
                            break;
                        case VoicesLevel0.JonnyOfCourse:
                            // Waits for the line to end rather than for a time, so the scream
                            // follows straight after it.
                            if (soundVoice.IsPlaying == false)
                            {
                                voicesLevel0 = VoicesLevel0.BugScream;

                                AudioEmitter emitter = new AudioEmitter();

                                // The scream is placed 10 units along the camera's forward
                                // direction, so it is heard from in front of the view.
                                emitter.Position = SwarmData.FrameworkCore.CurrentCamera.FirstCamera.Position +
                                    SwarmData.FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix.Forward * 10.0f;

                                // Play next screen intro sequence
                                bugSounds = GameSound.Play3D(SoundTrack.BugScream, emitter);
                            }
                            break;
                        case VoicesLevel0.BugScream:
                            if (bugSounds.IsPlaying == false)
                            {
                                // Music is the final state; no case handles it, so the script
                                // stays idle from here on.
                                voicesLevel0 = VoicesLevel0.Music;

                                // Play music
                                soundMixer.Start();
                            }
                            break;
                    }
                    break;
                case 1:
                    switch (voicesLevel1)
                    {
                        case VoicesLevel1.None:
                            // Timeline: the first dispatch line plays at 7 s, then lines follow at
                            // 15, 19 and 24 s of unpaused time.
                            if (elapsedSeconds >= 7.0f)
                            {
                                voicesLevel1 = VoicesLevel1.DispatchIntro1;

                                soundVoice = GameSound.Play(SoundTrack.DispatchIntro1);
                            }
                            break;
                        case VoicesLevel1.DispatchIntro1:
                            if (elapsedSeconds >= 15.0f)
                            {
                                voicesLevel1 = VoicesLevel1.JonnyIntro1;

                                soundVoice = GameSound.Play(SoundTrack.JonnyIntro1);
                            }
                            break;
                        case VoicesLevel1.JonnyIntro1:
                            if (elapsedSeconds >= 19.0f)
                            {
                                voicesLevel1 = VoicesLevel1.DispatchIntro2;

                                soundVoice = GameSound.Play(SoundTrack.DispatchIntro2);
                            }
                            break;
                        case VoicesLevel1.DispatchIntro2:
                            if (elapsedSeconds >= 24.0f)
                            {
                                voicesLevel1 = VoicesLevel1.JonnyIntro2;

                                soundVoice = GameSound.Play(SoundTrack.JonnyIntro2);
                            }
                            break;
                        case VoicesLevel1.JonnyIntro2:
                            // Holds here until a bug has spotted the player and the previous line
                            // has ended, however long that takes.
                            if ((SwarmGame.FirstBugSeesMe == true) &&
                                (soundVoice.IsPlaying == false))
                            {
                                voicesLevel1 = VoicesLevel1.BugScream;

                                AudioEmitter emitter = new AudioEmitter();

                                // This scream is placed 100 units ahead, ten times farther than
                                // the demo scream.
                                emitter.Position = SwarmData.FrameworkCore.CurrentCamera.FirstCamera.Position +
                                    SwarmData.FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix.Forward * 100.0f;

                                // Play next screen intro sequence
                                bugSounds = GameSound.Play3D(SoundTrack.BugScream, emitter);
                            }
                            break;
                        case VoicesLevel1.BugScream:
                            if (bugSounds != null)
                            {
                                if (bugSounds.IsPlaying == false)
                                {
                                    voicesLevel1 = VoicesLevel1.JonnyIntro3;

                                    soundVoice = GameSound.Play(SoundTrack.JonnyIntro3);
                                }
                            }
                            break;
                        case VoicesLevel1.JonnyIntro3:
                            if (soundVoice.IsPlaying == false)
                            {
                                // Music starts only after the third Jonny line has ended.
                                voicesLevel1 = VoicesLevel1.Music;

                                // Play music
                                soundMixer.Start();
                            }
                            break;
                    }
                    break;
                case 14:
                    switch (voicesLevel14)
                    {
                        case VoicesLevel14.None:
                            // Lines play at 7, 15 and 20 s, and the script ends at 25 s.
                            if (elapsedSeconds >= 7.0f)
                            {
                                voicesLevel14 = VoicesLevel14.Crush_14a;

                                soundVoice = GameSound.Play(SoundTrack.Crush_14a);
                            }
                            break;
                        case VoicesLevel14.Crush_14a:
                            if (elapsedSeconds >= 15.0f)
                            {
                                voicesLevel14 = VoicesLevel14.Dispatch_14b;

                                soundVoice = GameSound.Play(SoundTrack.Dispatch_14b);
                            }
                            break;
                        case VoicesLevel14.Dispatch_14b:
                            if (elapsedSeconds >= 20.0f)
                            {
                                voicesLevel14 = VoicesLevel14.Crush_14c;

                                soundVoice = GameSound.Play(SoundTrack.Crush_14c);
                            }
                            break;
                        case VoicesLevel14.Crush_14c:
                            if (elapsedSeconds >= 25.0f)
                            {
                                // Done with sounds now, so inform the game of the level
                                // completion
                                SwarmGame.Level14Complete = true;
                                // Setting -1 sends later updates to the default branch, which
                                // starts the music while voicesLevelD is still None.
                                levelNumber = -1;
                            }
                            break;
                    }
                    break;
                case 15:
                    switch (voicesLevel15)
                    {
                        case VoicesLevel15.None:
                            // One line plays at 10 s and the music starts at 15 s, whether or not
                            // the line has ended.
                            if (elapsedSeconds >= 10.0f)
                            {
                                voicesLevel15 = VoicesLevel15.Crush_15;

                                soundVoice = GameSound.Play(SoundTrack.Crush_15);
                            }
                            break;
                        case VoicesLevel15.Crush_15:
                            if (elapsedSeconds >= 15.0f)
                            {
                                voicesLevel15 = VoicesLevel15.Music;

                                // Play music
                                soundMixer.Start();
                            }
                            break;
                    }
                    break;
                case 16:
                    switch (voicesLevel16)
                    {
                         case VoicesLevel16.None:
                            // Music starts on the first unpaused update. The script then waits in
                            // the Music state until the level reports completion.
                            voicesLevel16 = VoicesLevel16.Music;

                            // Play music
                            soundMixer.Start();
                            break;
                        case VoicesLevel16.Music:
                            if (SwarmGame.Level16Complete == true)
                            {
                                // Restarting the timer makes the closing thresholds of 5, 9 and 20
                                // s count from completion rather than from the level start.
                                elapsedSeconds = 0.0f;
                                voicesLevel16 = VoicesLevel16.PreCrush_16a;
                            }
                            break;
                        case VoicesLevel16.PreCrush_16a:
                            if (elapsedSeconds > 5.0f)
                            {
                                voicesLevel16 = VoicesLevel16.Crush_16a;

                                soundVoice = GameSound.Play(SoundTrack.Crush_16a);
                            }
                            break;                        
                         case VoicesLevel16.Crush_16a:
                            if (elapsedSeconds >= 9.0f)
                            {
                                voicesLevel16 = VoicesLevel16.Dispatch_16b;

                                soundVoice = GameSound.Play(SoundTrack.Dispatch_16b);
                            }
                            break;
                        case VoicesLevel16.Dispatch_16b:
                            if (elapsedSeconds >= 20.0f)
                            {
                                // Show the credits after the final level
                                NextScreen = new Credits();
                                // Replaces the MainMenuScreen that Init chained, so this exit
                                // leads to Credits, which adds the main menu itself when unloaded.
                                this.ExitScreen();
                            }
                            break;
                    }
                    break;
                default:
                    // Default music level.
                    switch (voicesLevelD)
                    {
                        case VoicesLevelD.None:
                            // Checks IsPlaying so that a mixer already running is not started
                            // again. The state then moves to Music either way, so this branch acts
                            // only once.
                            if (soundMixer.IsPlaying == false)
                            {
                                soundMixer.Start();
                            }
                            
                            voicesLevelD = VoicesLevelD.Music;
                            break;
                    }
                    break;
            }
        }
        #endregion Methods
    }
}
