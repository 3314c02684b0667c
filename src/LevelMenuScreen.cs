/*
 * Runs the level-select menu, in three phases driven by two flags. First a start prompt fades in
 * until the player presses a key. Then the prompt fades out while the title and slider fade in.
 * After that the slider eases toward whichever level is focused. OnSize lays out one screen
 * position and slider width per level in menuPositions, and Update, Draw and OnFocusEntry all
 * index that array by LevelState. Focus events are clamped against
 * SwarmGame.scores.LevelsCompleted unless the game is unlocked, and locked tiles are drawn dimmed.
 * A confirmed selection or a back press sets NextScreen and calls ExitScreen, and Update adds
 * NextScreen once the screen reaches Hidden.
 */
#region Using Statements

using System;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData.GameObject;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion Using Statements

namespace Swarm
{
    /// <summary>
    /// The level menu screen lets the player pick the level to play.
    /// </summary>
    public class LevelMenuScreen : GameMenuScreen
    {
        /// <summary>
        /// Each value doubles as an index into menuPositions and equals the flattened grid index
        /// used in OnFocusEntry, so Level1 through Level15 sit in three rows of five and
        /// GrandFinale is index 15 on its own row.
        /// </summary>
        private enum LevelState
        {
            Level1 = 0,
            Level2 = 1,
            Level3 = 2,
            Level4 = 3,
            Level5 = 4,
            Level6 = 5,
            Level7 = 6,
            Level8 = 7,
            Level9 = 8,
            Level10 = 9,
            Level11 = 10,
            Level12 = 11,
            Level13 = 12,
            Level14 = 13,
            Level15 = 14,
            GrandFinale = 15,
        };

        /// <summary>
        /// Horizontal column from the previous focus event; a change triggers a resync of every
        /// input's column and the highlight sound.
        /// </summary>
        int oldEntryIndex;

        SpriteBatch spriteBatch;
        Texture2D textureSelection;
        /// <summary>
        /// Only grows while IsActive is true; it is reset to zero in InitializeScreen.
        /// </summary>
        TimeSpan activeElapsedTime = TimeSpan.Zero;
 
        /// <summary>
        /// One entry per LevelState: X and Y hold the slider's screen position and Z holds the
        /// slider width, all scaled from a 1920x1080 layout in OnSize.
        /// </summary>
        Vector3[] menuPositions = new Vector3[16];
        GameSceneNode refScene2DRoot;

        GameSprite2D spriteStart;
        GameSprite2D spriteMain;
        GameSprite2D spriteSlider;

        Sprite2DObject spriteObjStart;
        Sprite2DObject spriteObjMain;
        Sprite2DObject spriteObjSlider;

        /// <summary>
        /// When lastMenuState equals currentMenuState, the slider is at rest on its target; when
        /// they differ, Update eases sliderPos toward the target each frame.
        /// </summary>
        LevelState lastMenuState;
        LevelState currentMenuState;
        /// <summary>
        /// Current eased slider position and width (Z), carried between frames so that each move
        /// starts from wherever the slider was last drawn.
        /// </summary>
        Vector3 sliderPos;
        /// <summary>
        /// Set once the start prompt is dismissed, either by input in HandleInput or automatically
        /// in Update when this is not the first visit to the menu.
        /// </summary>
        bool startPressed;
        /// <summary>
        /// Set when the cross-fade finishes; selection and slider movement are ignored until then.
        /// </summary>
        bool startPressedFinished;

        /// <summary>
        /// Flattened grid index, computed as column + row * 5 and clamped to unlocked levels;
        /// UpdateMenuSelection maps it back to a row and column.
        /// </summary>
        int selectedLevel;

        /// <summary>
        /// Default Constructor for LevelMenuScreen instances.
        /// </summary>
        public LevelMenuScreen()
        {
            // Grid dimensions handed to the base menu class.
            numHorizontal = 4;
            numVertical = 3;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.20);

            spriteStart = new GameSprite2D();
            spriteMain = new GameSprite2D();
            spriteSlider = new GameSprite2D();

            // Flag consumed by the base class to mark this as the level-select menu.
            isLevelScreen = true;
        }

        /// <summary>
        /// Initialize a new instance of the Level Menu Screen.
        /// </summary>
        public override  void InitializeScreen()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            textureSelection = FrameworkCore.ContentManager.Load<Texture2D>("textures/levelselect1");
            activeElapsedTime = TimeSpan.Zero;

            // The layer has to exist before Scene2DLayers[0] is read on the next line.
            FrameworkCore.RenderContext.CreateScene2DLayer(1);

            refScene2DRoot = FrameworkCore.Scene2DLayers[0];

            // Add the main title
            refScene2DRoot.AddChild(spriteMain);
            // Sprite objects are created here, before OnSize runs below; OnSize writes the
            // slider's position and size without a null check.
            spriteObjMain = spriteMain.AddSprite(0, "MainTitle");

            refScene2DRoot.AddChild(spriteSlider);
            spriteObjSlider = spriteSlider.AddSprite(0, "Slider");

            // Add the start menu logo
            refScene2DRoot.AddChild(spriteStart);
            spriteObjStart = spriteStart.AddSprite(0, "Start");

            // Add the other menu entries
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);

            // Fills menuPositions, so it must run before sliderPos is seeded from
            // menuPositions[0].
            OnSize();

            // The intro track starts only once; the shared flag stops it from restarting each time
            // the menu is re-entered.
            if (!SwarmGame.IsPlayingIntroMusic)
            {
                GameSound.Play(SoundTrack.SlowChill);
                SwarmGame.IsPlayingIntroMusic = true;
            }

            GameSound.Play(SoundTrack.MenuOpen);

            sliderPos = menuPositions[0];

            // All three sprites start transparent; Update fades them in by 5 alpha per frame.
            spriteObjStart.Alpha = 0;
            spriteObjMain.Alpha = 0;
            spriteObjSlider.Alpha = 0;
        }

        /// <summary>
        /// Finalize the screen, this will clear the Scene 3d Root,
        /// and the Scene 2d Layers, this screen will be hidden.
        /// </summary>
        public override void FinalizeScreen()
        {
            // Clears both the 3D root and the 2D layers when the screen is finalized.
            FrameworkCore.RenderContext.ClearScene3DRoot(false);
            FrameworkCore.RenderContext.ClearScene2DLayer(false);
        }

        /// <summary>
        /// Load the required content for the Level Menu.
        /// </summary>
        public override void LoadContent()
        {
            // The start prompt and the selection overlay loaded in InitializeScreen both use the
            // levelselect1 art.
            spriteStart.Create(1, "Textures/LevelSelect1");
            spriteMain.Create(1, "Textures/LevelSelect");
            spriteSlider.Create(1, "Textures/Slider");
        }

        /// <summary>
        /// Unload any required content when leaving.
        /// </summary>
        public override  void UnloadContent()
        {
            // Clearing this flag makes Update set startPressed on the next visit, so the start
            // prompt is skipped after the first time.
            SwarmGame.IsFirstTimeMenu = false;
            // Detaches every sprite added in InitializeScreen from the 2D root.
            refScene2DRoot.RemoveAllChild(true);

            // The batch was created in InitializeScreen and is disposed and dropped here.
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        /// <summary>
        /// Update is called when the Menu Screen is active,
        /// and allow user input
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update</param>
        /// <param name="otherScreenHasFocus">Whether or not this input component is currently active.</param>
        /// <param name="coveredByOtherScreen">Whether or not this screen is covered by another.</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // After the first visit the start phase is skipped at once, and the cross-fade below
            // begins on the first frame.
            if (!SwarmGame.IsFirstTimeMenu)
            {
                startPressed = true;
            }

            if (!startPressed)
            {
                // Fades the prompt in by 5 per frame, so going from 0 to 250 takes 50 updates; it
                // then stays at 250 until start is pressed.
                if (spriteObjStart.Alpha < 250)
                {
                    spriteObjStart.Alpha += 5;
                }
            }

            if (startPressed)
            {
                // Cross-fade: the prompt loses 5 alpha per frame while the title and slider each
                // gain 5, and the clamps below keep both values within 0..255.
                if (!startPressedFinished)
                {
                    if (spriteObjStart.Alpha > 0)
                    {
                        spriteObjStart.Alpha -= 5;
                    }
                    if (spriteObjStart.Alpha < 0)
                    {
                        spriteObjStart.Alpha = 0;
                    }

                    if (spriteObjMain.Alpha < 250)
                    {
                        spriteObjMain.Alpha += 5;
                    }
                    if (spriteObjMain.Alpha > 255)
                    {
                        spriteObjMain.Alpha = 255;
                    }

                    if (spriteObjSlider.Alpha < 250)
                    {
                        spriteObjSlider.Alpha += 5;
                    }
                    if (spriteObjSlider.Alpha > 255)
                    {
                        spriteObjSlider.Alpha = 255;
                    }

                    // The fade ends once the prompt is nearly gone and the title is nearly opaque;
                    // both are snapped to 255 so later frames draw them fully visible.
                    if (spriteObjStart.Alpha <= 5 && spriteObjMain.Alpha >= 250)
                    {
                        spriteObjMain.Alpha = 255;
                        spriteObjSlider.Alpha = 255;
                        startPressedFinished = true;
                    }
                }
            }

            if (startPressedFinished)
            {
                // At rest, the slider is pinned exactly to the target's position and width.
                if (lastMenuState == currentMenuState)
                {
                    spriteObjSlider.ScreenPosition = new Vector2(menuPositions[(int)currentMenuState].X,
                                                                 menuPositions[(int)currentMenuState].Y);
                    spriteObjSlider.ScreenSize = new Vector2(menuPositions[(int)currentMenuState].Z, 10);
                }
                else
                {
                    // Frame-time-based easing factor: a 16 ms frame gives 0.32, so the slider
                    // covers 32% of the remaining distance each frame. The factor is built from
                    // the Milliseconds component of the elapsed time.
                    float moveToSpeed = gameTime.ElapsedGameTime.Milliseconds / 50f;

                    // Each axis moves a fraction of its remaining gap; for example, going from
                    // X=120 to X=336 at 0.32 moves about 69 px in the first frame.
                    sliderPos.X += ((menuPositions[(int)currentMenuState].X - sliderPos.X) * moveToSpeed);
                    sliderPos.Y += ((menuPositions[(int)currentMenuState].Y - sliderPos.Y) * moveToSpeed);
                    sliderPos.Z += ((menuPositions[(int)currentMenuState].Z - sliderPos.Z) * moveToSpeed);

                    // Arrival is judged only on X and Y being within 1 px; width (Z) is not
                    // checked, and the rest branch snaps it to the exact value on the next frame.
                    if (((menuPositions[(int)currentMenuState].X - sliderPos.X) >= -1 && (menuPositions[(int)currentMenuState].X - sliderPos.X) <= 1) &&
                        ((menuPositions[(int)currentMenuState].Y - sliderPos.Y) >= -1 && (menuPositions[(int)currentMenuState].Y - sliderPos.Y) <= 1))
                    {
                        lastMenuState = currentMenuState;
                    }

                    spriteObjSlider.ScreenPosition = new Vector2(sliderPos.X, sliderPos.Y);
                    spriteObjSlider.ScreenSize = new Vector2(sliderPos.Z, 10);
                }
            }
 
            // Always passes false for coveredByOtherScreen, so the base class keeps this screen
            // updating even while another screen covers it.
            base.Update(gameTime, otherScreenHasFocus, false);

            if (IsActive)
            {
                activeElapsedTime += gameTime.ElapsedGameTime;
            }

            if (ScreenState == ScreenState.Hidden)
            {
                // Screen switching happens here rather than in the input handlers: ExitScreen
                // starts the transition-off, and the queued NextScreen is added only once this
                // screen is fully hidden.
                FrameworkCore.ScreenManager.AddScreen(NextScreen, true);
            }
        }

        /// <summary>
        /// Draws the screen, alert about its eventual state (or transition)
        /// </summary>
        /// <param name="gameTime">The time remained since last update.</param>
        public override void Draw(GameTime gameTime)
        {
            // Both branches do the same thing: while transitioning, the back buffer is faded by
            // 255 - TransitionAlpha; once fully on, no fade is applied.
            if (startPressedFinished)
            {
                if (TransitionPosition > 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack((255 - TransitionAlpha));
                }
                else if (TransitionPosition <= 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
                }
            }
            else
            {
                if (TransitionPosition > 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
                }
                else if (TransitionPosition <= 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
                }
            }

            Viewport viewPort = FrameworkCore.ScreenManager.GraphicsDevice.Viewport; 
            // Scale of the current viewport relative to the 1920x1080 layout that menuPositions
            // and the overlay texture are designed for.
            float scaleX = viewPort.Width / 1920f;
            float scaleY = viewPort.Height / 1080f;

            // When the game is unlocked, no level is treated as locked and nothing is overlaid.
            if (!SwarmGame.Unlocked)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // Draw also writes saved progress here, raising LevelsCompleted to at least 1 so
                // that Level1 is never dimmed and the clamp in OnFocusEntry never falls below
                // index 0.
                if (SwarmGame.scores.LevelsCompleted < 1)
                {
                    SwarmGame.scores.LevelsCompleted = 1;
                }

                // Every level index from LevelsCompleted up to 15 counts as locked; with
                // LevelsCompleted = 3, indices 3..15 (Level4 onward) get the overlay.
                for (int i = SwarmGame.scores.LevelsCompleted; i < 16; i++)
                {
                    // Converts the tile's screen rectangle back into 1920x1080 texture space so
                    // that the matching patch of the texture is sampled. On a 1280-wide screen,
                    // scaleX is 0.667 and Level2's X of 336 becomes a source X of (336 - 20) /
                    // 0.667 ≈ 474.
                    Rectangle sourceRectangle = new Rectangle((int)((menuPositions[i].X - 20) / scaleX),
                                                              (int)((menuPositions[i].Y - 50) / scaleY),
                                                              (int)((menuPositions[i].Z + 40) / scaleX),
                                                              (int)(80 / scaleY));

                    // Padded 20 px left and 50 px up from the slider point, in screen space; the
                    // source patch is then drawn back at the screen scale.
                    Vector2 selectorPos = new Vector2(menuPositions[i].X - 20, menuPositions[i].Y - 50);

                    // Each RGB channel is set to half of TransitionAlpha with full alpha, so the
                    // overlay is darkened and also tracks the screen's fade.
                    spriteBatch.Draw(textureSelection, selectorPos, sourceRectangle,
                                     new Color(Convert.ToByte(TransitionAlpha / 2), Convert.ToByte(TransitionAlpha / 2),
                                               Convert.ToByte(TransitionAlpha / 2)), 0, Vector2.Zero,
                                               new Vector2(scaleX, scaleY), SpriteEffects.None, 0);
                }

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Handle all input of Level Menu screen here.
        /// This includes an update of sub menu entries
        /// </summary>
        /// <param name="gameTime">The time remained since last update.</param>
        public override void HandleInput(GameTime gameTime)
        {
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // Enter, Space, or DPad up/down dismisses the start prompt; Update then runs the
            // cross-fade.
            if (!startPressed)
            {
                if ((input.IsStrokeKey(Keys.Enter)) ||
                    (input.IsStrokeKey(Keys.Space)) ||
                    (input.IsStrokeControlPad(ControlPad.DPadDown)) ||
                    (input.IsStrokeControlPad(ControlPad.DPadUp)))
                {
                    startPressed = true;
                }
            }

            // Back is always available, even during the intro. It queues the main menu and starts
            // the exit transition, and Update adds the main menu once this screen is hidden.
            if ((input.IsStrokeKey(Keys.B)) ||
                (input.IsStrokeControlPad(ControlPad.B)) ||
                (input.IsStrokeControlPad(ControlPad.DPadLeft)))
            {
                NextScreen = new MainMenuScreen();
                ExitScreen();
            }

            base.HandleInput(gameTime);       
        }

        #region OnSelectedEntry

        /// <summary>
        /// Event Notif from the Base Class allowing selecting any Menu Entries in this class.
        /// </summary>
        /// <param name="inputIndex">The input manager that is playing on this</param>
        /// <param name="verticalEntryIndex">The array of vertical entries index</param>
        /// <param name="horizontalEntryIndex">The array of horizontal entries index </param>
        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Selections are ignored until the cross-fade is done, and they are accepted only from
            // the active gamepad.
            if (!startPressedFinished)
                return;

            if (inputIndex != (int)SwarmGame.GamePadUsed)
                return;

            // Only an Active screen accepts a selection, so a repeat press during the
            // transition-off cannot queue a second level.
            if (ScreenState == ScreenState.Active)
            {
                // The stage is wrapped in a loading screen: the loading screen is queued first,
                // and the stage screen is set as its own NextScreen.
                NextScreen = new LoadingScreen();

                // The level comes from currentMenuState, not from the entry indices passed in;
                // currentMenuState was already clamped to unlocked levels in OnFocusEntry.
                switch (currentMenuState)
                {
                    case LevelState.Level1:
                        NextScreen.NextScreen = new FirstStageScreen("Stage1.level");
                        // CurrentLevel is 1-based, one more than the LevelState value; GrandFinale
                        // (15) becomes 16.
                        SwarmGame.CurrentLevel = 1;
                        break;
                    case LevelState.Level2:
                        NextScreen.NextScreen = new FirstStageScreen("Stage2.level");
                        SwarmGame.CurrentLevel = 2;
                        break;
                    case LevelState.Level3:
                        NextScreen.NextScreen = new FirstStageScreen("Stage3.level");
                        SwarmGame.CurrentLevel = 3;
                        break;
                    case LevelState.Level4:
                        NextScreen.NextScreen = new FirstStageScreen("Stage4.level");
                        SwarmGame.CurrentLevel = 4;
                        break;
                    case LevelState.Level5:
                        NextScreen.NextScreen = new FirstStageScreen("Stage5.level");
                        SwarmGame.CurrentLevel = 5;
                        break;
                    case LevelState.Level6:
                        NextScreen.NextScreen = new FirstStageScreen("Stage6.level");
                        SwarmGame.CurrentLevel = 6;
                        break;
                    case LevelState.Level7:
                        NextScreen.NextScreen = new FirstStageScreen("Stage7.level");
                        SwarmGame.CurrentLevel = 7;
                        break;
                    case LevelState.Level8:
                        NextScreen.NextScreen = new FirstStageScreen("Stage8.level");
                        SwarmGame.CurrentLevel = 8;
                        break;
                    case LevelState.Level9:
                        NextScreen.NextScreen = new FirstStageScreen("Stage9.level");
                        SwarmGame.CurrentLevel = 9;
                        break;
                    case LevelState.Level10:
                        NextScreen.NextScreen = new FirstStageScreen("Stage10.level");
                        SwarmGame.CurrentLevel = 10;
                        break;
                    case LevelState.Level11:
                        NextScreen.NextScreen = new FirstStageScreen("Stage11.level");
                        SwarmGame.CurrentLevel = 11;
                        break;
                    case LevelState.Level12:
                        NextScreen.NextScreen = new FirstStageScreen("Stage12.level");
                        SwarmGame.CurrentLevel = 12;
                        break;
                    case LevelState.Level13:
                        NextScreen.NextScreen = new FirstStageScreen("Stage13.level");
                        SwarmGame.CurrentLevel = 13;
                        break;
                    case LevelState.Level14:
                        NextScreen.NextScreen = new FirstStageScreen("Stage14.level");
                        SwarmGame.CurrentLevel = 14;
                        break;
                    case LevelState.Level15:
                        NextScreen.NextScreen = new FirstStageScreen("Stage15.level");
                        SwarmGame.CurrentLevel = 15;
                        break;
                    case LevelState.GrandFinale:
                        NextScreen.NextScreen = new FirstStageScreen("GrandFinale.level");
                        SwarmGame.CurrentLevel = 16;
                        break;
                }

                // Sets the transition-off time again before exiting; Update adds the loading
                // screen once the transition completes.
                TransitionOffTime = TimeSpan.FromSeconds(0.2);
                ExitScreen();

                GameSound.Play(SoundTrack.Select);
            }
        }

        #endregion

        #region OnFocusEntry
        /// <summary>
        /// Turns a focus move into a clamped level index, updates the slider target, and writes the
        /// clamped position back into the base class's selection arrays. Events from any pad other
        /// than the active one are ignored.
        /// </summary>
        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            if (inputIndex != (int)SwarmGame.GamePadUsed)
                return;

            // Row 3 holds only the grand finale, so every input's column is forced to 0 there.
            if (verticalEntryIndex == 3)
            {
                for (int i = 0; i < SwarmData.Screen.GameMenuScreen.InputCount; ++i)
                {
                    SetHorizontalEntryIndex(i, 0);
                }

                horizontalEntryIndex = 0;
            }

            // Keeps every input on the same column, and plays the highlight sound only when the
            // column actually changes.
            if (oldEntryIndex != horizontalEntryIndex)
            {
                for (int i = 0; i < SwarmData.Screen.GameMenuScreen.InputCount; ++i)
                {
                    SetHorizontalEntryIndex(i, horizontalEntryIndex);
                }

                GameSound.Play(SoundTrack.BttnHighLight);
                oldEntryIndex = horizontalEntryIndex;
            }

            // Flattens the grid into a level index using five columns per row; for example, row 2,
            // column 3 gives 3 + 2 * 5 = 13, which is Level14.
            selectedLevel = horizontalEntryIndex + (verticalEntryIndex * 5);

            // Lock levels until done
            if (!SwarmGame.Unlocked)
            {
                // Clamps to the last unlocked level; with LevelsCompleted = 3, any index above 2
                // becomes 2 (Level3).
                if (selectedLevel > (SwarmGame.scores.LevelsCompleted - 1))
                {
                    selectedLevel = (SwarmGame.scores.LevelsCompleted - 1);
                }
            }

            // Each case repeats the unlock test, so a level that fails it leaves currentMenuState,
            // and therefore the slider, unchanged. An index of -1 (LevelsCompleted of 0) falls
            // through to default the same way.
            switch (selectedLevel)
            {
                case 0:
                    currentMenuState = LevelState.Level1;
                    break;
                case 1:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 1))
                    {
                        currentMenuState = LevelState.Level2;
                    }
                    break;
                case 2:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 2))
                    {
                        currentMenuState = LevelState.Level3;
                    }
                    break;
                case 3:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 3))
                    {
                        currentMenuState = LevelState.Level4;
                    }
                    break;
                case 4:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 4))
                    {
                        currentMenuState = LevelState.Level5;
                    }
                    break;
                case 5:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 5))
                    {
                        currentMenuState = LevelState.Level6;
                    }
                    break;
                case 6:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 6))
                    {
                        currentMenuState = LevelState.Level7;
                    }
                    break;
                case 7:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 7))
                    {
                        currentMenuState = LevelState.Level8;
                    }
                    break;
                case 8:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 8))
                    {
                        currentMenuState = LevelState.Level9;
                    }
                    break;
                case 9:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 9))
                    {
                        currentMenuState = LevelState.Level10;
                    }
                    break;
                case 10:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 10))
                    {
                        currentMenuState = LevelState.Level11;
                    }
                    break;
                case 11:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 11))
                    {
                        currentMenuState = LevelState.Level12;
                    }
                    break;
                case 12:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 12))
                    {
                        currentMenuState = LevelState.Level13;
                    }
                    break;
                case 13:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 13))
                    {
                        currentMenuState = LevelState.Level14;
                    }
                    break;
                case 14:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 14))
                    {
                        currentMenuState = LevelState.Level15;
                    }
                    break;
                case 15:
                    if ((SwarmGame.Unlocked) || (SwarmGame.scores.LevelsCompleted > 15))
                    {
                        currentMenuState = LevelState.GrandFinale;
                    }
                    break;
                default:
                    break;
            }

            // Play Sound layer for Focus
            GameSound.Play(SoundTrack.Select);

            // Pushes the clamped index back into the base arrays, so a move onto a locked tile
            // snaps the cursor back to the last unlocked one.
            UpdateMenuSelection();

        }

        #endregion

        #region OnExit
        /// <summary>
        /// Ignored unless this screen is active. Otherwise it opens a confirmation box whose
        /// Accepted event is wired to SwarmGame.ExitAccepted.
        /// </summary>
        public override void OnExit(int inputIndex)
        {
            if (!IsActive)
                return;

            MessageBoxScreen messageBox = new MessageBoxScreen("Are you sure you want to exit?");

            // Hook up events to find out whether the message box was confirmed.
            messageBox.Accepted += new EventHandler<EventArgs>(SwarmGame.ExitAccepted);

            this.GameScreenManager.AddScreen(messageBox, true);
            GameSound.Play(SoundTrack.MenuClose);
        }

        #endregion

        #region OnUpdateEntry
        /// <summary>
        /// Returns early while inactive and does no other per-entry work.
        /// </summary>
        public override void OnUpdateEntry(GameTime gameTime, int[]verticalEntryIndex, int[] horizontalEntryIndex)
        {
            if (!IsActive)
                return;
        }

        #endregion

        #region OnSize
        /// <summary>
        /// Recomputes every level's slider position and width for the new screen rectangle, then
        /// refits the title and start-prompt sprites and resets the slider to Level1.
        /// </summary>
        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            // Width-to-height ratio of the new rectangle, used below to decide how the
            // start-prompt art is cropped.
            float fastScreenRectRatio = 0.0f;
            int texturePos = 0;

            const int LEVEL_LINE_1 = 360;
            const int LEVEL_LINE_2 = 490;
            const int LEVEL_LINE_3 = 620;
            const int LEVEL_LINE_4 = 848;

            // Levels
            menuPositions[(int)LevelState.Level1].X = (180 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level1].Y = (LEVEL_LINE_1 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level1].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level2].X = (505 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level2].Y = (LEVEL_LINE_1 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level2].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level3].X = (830 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level3].Y = (LEVEL_LINE_1 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level3].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level4].X = (1155 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level4].Y = (LEVEL_LINE_1 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level4].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level5].X = (1502 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level5].Y = (LEVEL_LINE_1 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level5].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level6].X = (180 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level6].Y = (LEVEL_LINE_2 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level6].Z = (210 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level7].X = (505 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level7].Y = (LEVEL_LINE_2 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level7].Z = (205 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level8].X = (830 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level8].Y = (LEVEL_LINE_2 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level8].Z = (208 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level9].X = (1155 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level9].Y = (LEVEL_LINE_2 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level9].Z = (208 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level10].X = (1488 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level10].Y = (LEVEL_LINE_2 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level10].Z = (240 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level11].X = (180 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level11].Y = (LEVEL_LINE_3 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level11].Z = (233 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level12].X = (505 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level12].Y = (LEVEL_LINE_3 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level12].Z = (234 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level13].X = (830 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level13].Y = (LEVEL_LINE_3 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level13].Z = (234 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level14].X = (1155 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level14].Y = (LEVEL_LINE_3 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level14].Z = (234 * newRect.Width) / 1920;

            menuPositions[(int)LevelState.Level15].X = (1493 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.Level15].Y = (LEVEL_LINE_3 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.Level15].Z = (234 * newRect.Width) / 1920;

            // The grand finale's slider is much wider than the others because it spans the bottom
            // row by itself.
            menuPositions[(int)LevelState.GrandFinale].X = (600 * newRect.Width) / 1920;
            menuPositions[(int)LevelState.GrandFinale].Y = (LEVEL_LINE_4 * newRect.Height) / 1080;
            menuPositions[(int)LevelState.GrandFinale].Z = (690 * newRect.Width) / 1920;

            // Main Title
            if (spriteObjMain != null)
            {
                spriteObjMain.SourceRectangle = new Rectangle(0, 0,
                    spriteMain.TextureResource.Width, spriteMain.TextureResource.Height);

                spriteObjMain.ScreenSize = new Vector2(
                    newRect.Width,
                    newRect.Height);
            }

            if (spriteObjStart != null)
            {
                fastScreenRectRatio = ((float)newRect.Width / (float)newRect.Height);

                // Screens narrower than 16:10 show only a slice of the prompt art. At 4:3 the
                // ratio is 1.333, so texturePos is 1.333 / 1.6 ≈ 0.833 of the texture width; for a
                // 1920-wide texture that is 1600 px, starting at x = 1920 - 1600 - 80 = 240.
                if (1.6f > fastScreenRectRatio)
                {
                    // 16 / 10 = 1.6
                    texturePos = (int)((fastScreenRectRatio / 1.6f) * spriteStart.TextureResource.Width);

                    spriteObjStart.SourceRectangle = new Rectangle(spriteStart.TextureResource.Width - texturePos - 80,
                 0, texturePos, spriteStart.TextureResource.Height);

                    spriteObjStart.ScreenSize = new Vector2(
                        newRect.Width,
                        newRect.Height);
                }
                else
                {
                    // 16 / 10 = 1.6
                    spriteObjStart.SourceRectangle = new Rectangle(0, 0,
                 spriteStart.TextureResource.Width, spriteStart.TextureResource.Height);

                    spriteObjStart.ScreenSize = new Vector2(
                        newRect.Width,
                        newRect.Height);
                }
            }

            // A resize moves the slider to Level1 directly, while sliderPos and the menu state
            // keep their earlier values.
            spriteObjSlider.ScreenPosition = new Vector2(menuPositions[(int)LevelState.Level1].X,
                                                         menuPositions[(int)LevelState.Level1].Y);
            spriteObjSlider.ScreenSize = new Vector2(menuPositions[(int)LevelState.Level1].Z, 10);
        }

        #endregion

        #region Update & Set Array
        /// <summary>
        /// Inverse of the flattening in OnFocusEntry, applied to every input. Indices 0..14 map to
        /// rows 0..2 and columns 0..4; any other value, including 15 and negative indices, maps to
        /// row 3, column 0.
        /// </summary>
        private void UpdateMenuSelection()
        {
            for (int i = 0; i < FrameworkCore.ScreenManager.InputCount; i++)
            {
                switch (selectedLevel)
                {
                    case 0:
                        selectedVerticalEntryIndex[i] = 0;
                        selectedHorizontalEntryIndex[i] = 0;
                        break;
                    case 1:
                        selectedVerticalEntryIndex[i] = 0;
                        selectedHorizontalEntryIndex[i] = 1;
                        break;
                    case 2:
                        selectedVerticalEntryIndex[i] = 0;
                        selectedHorizontalEntryIndex[i] = 2;
                        break;
                    case 3:
                        selectedVerticalEntryIndex[i] = 0;
                        selectedHorizontalEntryIndex[i] = 3;
                        break;
                    case 4:
                        selectedVerticalEntryIndex[i] = 0;
                        selectedHorizontalEntryIndex[i] = 4;
                        break;
                    case 5:
                        selectedVerticalEntryIndex[i] = 1;
                        selectedHorizontalEntryIndex[i] = 0;
                        break;
                    case 6:
                        selectedVerticalEntryIndex[i] = 1;
                        selectedHorizontalEntryIndex[i] = 1;
                        break;
                    case 7:
                        selectedVerticalEntryIndex[i] = 1;
                        selectedHorizontalEntryIndex[i] = 2;
                        break;
                    case 8:
                        selectedVerticalEntryIndex[i] = 1;
                        selectedHorizontalEntryIndex[i] = 3;
                        break;
                    case 9:
                        selectedVerticalEntryIndex[i] = 1;
                        selectedHorizontalEntryIndex[i] = 4;
                        break;
                    case 10:
                        selectedVerticalEntryIndex[i] = 2;
                        selectedHorizontalEntryIndex[i] = 0;
                        break;
                    case 11:
                        selectedVerticalEntryIndex[i] = 2;
                        selectedHorizontalEntryIndex[i] = 1;
                        break;
                    case 12:
                        selectedVerticalEntryIndex[i] = 2;
                        selectedHorizontalEntryIndex[i] = 2;
                        break;
                    case 13:
                        selectedVerticalEntryIndex[i] = 2;
                        selectedHorizontalEntryIndex[i] = 3;
                        break;
                    case 14:
                        selectedVerticalEntryIndex[i] = 2;
                        selectedHorizontalEntryIndex[i] = 4;
                        break;
                    default:
                        selectedVerticalEntryIndex[i] = 3;
                        selectedHorizontalEntryIndex[i] = 0;
                        break;
                }

            }
        }

        #endregion

    }

}
