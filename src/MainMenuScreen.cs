/*
 * Runs the title and main menu: a press-start image fades in until a pad presses start, then the
 * title and a highlight slider fade in and six side-by-side entries become selectable. Update
 * drives the fades and eases the slider toward the focused entry. OnFocusEntry turns the
 * horizontal index into a MenuState or MenuStateDemo value, and OnSelectedEntry uses that value to
 * pick NextScreen and exit. There are two parallel layouts, chosen by isTrialMode, and each menu
 * path checks that flag to pick its enum and position table. Selection and focus are ignored until
 * startPressedFinished is set.
 */
using System;
using Microsoft.Xna.Framework;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData;
using SwarmData.GameObject;

namespace Swarm
{
    /// <summary>The main menu screen is the first thing displayed when the game starts up.</summary>
    public class MainMenuScreen : SwarmData.Screen.GameMenuScreen
    {
        #region Members
        /// <summary>
        /// Horizontal index last focused; OnFocusEntry compares against it so the highlight sound
        /// plays once per change, not on every call.
        /// </summary>
        int oldEntryIndex;
        /// <summary>
        /// First 2D scene layer, which holds every sprite of this screen; UnloadContent removes all
        /// of its children.
        /// </summary>
        GameSceneNode refScene2DRoot;
        GameSprite2D spriteStart, spriteMainDemo, spriteMain, spriteSlider;
        /// <summary>
        /// Drawable handles returned by AddSprite in InitializeScreen, whose Alpha, Visible,
        /// position and size are changed each frame; they stay null until then, which OnSize checks
        /// for.
        /// </summary>
        Sprite2DObject spriteObjStart, spriteObjMainDemo, spriteObjMain, spriteObjSlider;

        /// <summary>Designates menu position.</summary>
        private enum MenuState
        {
            /// <summary>
            /// Order matters: OnFocusEntry maps horizontal indexes 0 to 5 onto these values in this
            /// order, and the cast value indexes menuPositions.
            /// </summary>
            Engage,
            Options,
            HighScore,
            Awards,
            Credits,
            Return
        }

        /// <summary>Designates menu position.</summary>
        private enum MenuStateDemo
        {
            /// <summary>
            /// Same ordering rule as MenuState, but for menuPositionsDemo and the trial layout.
            /// </summary>
            Engage,
            Help,
            Options,
            Credits,
            Unlock,
            Return
        }

        /// <summary>
        /// While lastMenuState differs from currentMenuState the slider is easing; Update sets last
        /// to current once the slider is within one pixel, after which the slider is pinned exactly
        /// to the entry.
        /// </summary>
        MenuState lastMenuState = MenuState.Engage;
        MenuState currentMenuState = MenuState.Engage;
        /// <summary>
        /// Trial-layout counterparts of the two fields above, with the same ease-until-close rule.
        /// </summary>
        MenuStateDemo lastMenuStateDemo = MenuStateDemo.Engage;
        MenuStateDemo currentMenuStateDemo = MenuStateDemo.Engage;
        /// <summary>
        /// One slot per enum value: X and Y are the slider's screen position for that entry and Z
        /// is the slider width. OnSize fills them, scaled to the current screen.
        /// </summary>
        Vector3[] menuPositions = new Vector3[Enum.GetValues(typeof(MenuState)).Length];
        Vector3[] menuPositionsDemo = new Vector3[Enum.GetValues(typeof(MenuStateDemo)).Length];
        /// <summary>
        /// Current animated slider state, packed like menuPositions (X and Y position, Z width). Y
        /// is never eased because every entry shares the same Y.
        /// </summary>
        Vector3 sliderPos = new Vector3();

        // time the menu has been active
        TimeSpan activeElapsedTime = TimeSpan.Zero;

        // Start screen
        bool startPressed = false;
        /// <summary>
        /// startPressed becomes true when a pad presses start or when the press-start stage is
        /// skipped; startPressedFinished becomes true once the title has fully faded in, and only
        /// then does input reach the entries.
        /// </summary>
        bool startPressedFinished = false;

        // Scene two key
        bool[] secretKey = new bool[4];

        #endregion

        /// <summary>Initializes a new instance of the <see cref="MainMenuScreen"/> class.</summary>
        public MainMenuScreen()
        {
            // Short fades in and out; OnSelectedEntry lengthens TransitionOffTime before leaving
            // to another screen.
            TransitionOnTime = TimeSpan.FromSeconds(0.2f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);
            spriteStart = new GameSprite2D();
            spriteMainDemo = new GameSprite2D();
            spriteMain = new GameSprite2D();
            spriteSlider = new GameSprite2D();
            // Entries sit side by side in one row, so focus follows the horizontal index passed to
            // OnFocusEntry.
            verticalMenu = false;
        }

        /// <summary>Called when a transition finished to load content onto the screen.</summary>
        public override void InitializeScreen()
        {
            // keep track of how long the menu has been opened for animations
            activeElapsedTime = TimeSpan.Zero;

            // Create a 2D scene layer.
            FrameworkCore.RenderContext.CreateScene2DLayer(1);
            // Takes the layer at index 0 as the root for all of this screen's sprites.
            refScene2DRoot = FrameworkCore.Scene2DLayers[0];

            // Add start image.
            refScene2DRoot.AddChild(spriteMain);
            // Each node is attached to the root, then AddSprite returns the object whose alpha and
            // layout this screen drives.
            spriteObjMain = spriteMain.AddSprite(0, "MainTitle");

            refScene2DRoot.AddChild(spriteMainDemo);
            spriteObjMainDemo = spriteMainDemo.AddSprite(0, "MainTitleDemo");

            refScene2DRoot.AddChild(spriteSlider);
            spriteObjSlider = spriteSlider.AddSprite(0, "Slider");

            refScene2DRoot.AddChild(spriteStart);
            spriteObjStart = spriteStart.AddSprite(0, "Start");

            // Six entries give the base menu six focus positions, matching the six values in both
            // MenuState and MenuStateDemo; they are passed null, and what is seen comes from the
            // title image and the slider.
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);

            // Runs layout once the sprite objects exist, so the position tables and sprite sizes
            // are ready before the slider is placed below.
            OnSize();

            // Start the background music
            if (!SwarmGame.IsPlayingIntroMusic)
            {
                // The menu song starts only when it is not already playing, so a new
                // MainMenuScreen created while it plays does not restart it.
                GameSound.StopAll();
                GameSound.Play(SoundTrack.MainMenuSong);
                SwarmGame.IsPlayingIntroMusic = true;
            }

            // play a sound for when the menu is opening
            GameSound.Play(SoundTrack.MenuOpen);

            // Menu Sliders
            if (SwarmGame.IsTrialMode)
            {
                // Start the slider on the first entry of whichever layout is in use.
                sliderPos = menuPositionsDemo[0];
            }
            else
            {
                sliderPos = menuPositions[0];
            }

            // Every sprite starts transparent; Update fades them in at 5 alpha steps per frame.
            spriteObjStart.Alpha = 0;
            spriteObjMain.Alpha = 0;
            spriteObjMainDemo.Alpha = 0;
            spriteObjSlider.Alpha = 0;
        }

        /// <summary>Called when a transition finished from the screen.</summary>
        public override void FinalizeScreen()
        {
            FrameworkCore.RenderContext.ClearScene3DRoot(false);
            FrameworkCore.RenderContext.ClearScene2DLayer(false);
        }

        /// <summary>Loads graphics content for this screen.</summary>
        public override void LoadContent()
        {
            spriteStart.Create(1, "Textures/PressStart");
            spriteMainDemo.Create(1, "Textures/Trial/MenuTrialScreen");
            spriteMain.Create(1, "Textures/MainTitle");
            spriteSlider.Create(1, "Textures/Slider");
        }

        /// <summary>Called when it is time to exit this screen.</summary>
        public override void UnloadContent()
        {
            // After the first visit the flag is cleared, so the next MainMenuScreen skips the
            // press-start stage (Update sets startPressed at once) and only fades in the title.
            SwarmGame.IsFirstTimeMenu = false;
            refScene2DRoot.RemoveAllChild(true);
        }

        /// <summary>Updates the main menu screen.</summary>
        public override void Update(
            GameTime gameTime,
            bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            #region Trial mode

            // isTrialMode can change while the menu is open; when it does, the slider jumps back
            // to entry 0 of the newly chosen layout, both in sliderPos and on the sprite itself.
            if (SwarmGame.IsTrialMode != isTrialMode)
            {
                isTrialMode = SwarmGame.IsTrialMode;

                // Menu Sliders
                if (SwarmGame.IsTrialMode)
                {
                    sliderPos = menuPositionsDemo[0];
                }
                else
                {
                    sliderPos = menuPositions[0];
                }

                if (isTrialMode)
                {
                    spriteObjSlider.ScreenPosition = new Vector2(menuPositionsDemo[0].X, menuPositionsDemo[0].Y);
                    spriteObjSlider.ScreenSize = new Vector2(menuPositionsDemo[0].Z, 10.0f);
                }
                else
                {
                    spriteObjSlider.ScreenPosition = new Vector2(menuPositions[0].X, menuPositions[0].Y);
                    spriteObjSlider.ScreenSize = new Vector2(menuPositions[0].Z, 10.0f);
                }
            }

            #endregion

            #region Start Screen

            // Skips the press-start stage for every visit after the first.
            if (SwarmGame.IsFirstTimeMenu == false) { startPressed = true; }

            if (startPressed == false)
            {
                // Fades the press-start image in by 5 per frame until start is pressed; from 0
                // that takes 51 frames to reach 255.
                if (spriteObjStart.Alpha < 255) { spriteObjStart.Alpha += 5; }
            }

            // Cross-fade stage: the press-start image fades out while the title of the current
            // layout and the slider fade in, 5 per frame each.
            if (startPressed == true && startPressedFinished == false)
            {
                if (spriteObjStart.Alpha > 0) { spriteObjStart.Alpha -= 5; }
                if (spriteObjStart.Alpha < 0) { spriteObjStart.Alpha = 0; }

                if (isTrialMode)
                {
                    // The below-254 test and the clamp keep alpha from passing 255; the other
                    // title is held at 0 so only one of them shows.
                    if (spriteObjMainDemo.Alpha < 254) { spriteObjMainDemo.Alpha += 5; }
                    if (spriteObjMainDemo.Alpha > 255) { spriteObjMainDemo.Alpha = 255; }
                    spriteObjMain.Alpha = 0;
                }
                else
                {
                    if (spriteObjMain.Alpha < 254) { spriteObjMain.Alpha += 5; }
                    if (spriteObjMain.Alpha > 255) { spriteObjMain.Alpha = 255; }
                    spriteObjMainDemo.Alpha = 0;
                }

                if (spriteObjSlider.Alpha < 254) { spriteObjSlider.Alpha += 5; }
                if (spriteObjSlider.Alpha > 255) { spriteObjSlider.Alpha = 255; }
                if (spriteObjStart.Alpha < 5) { spriteObjStart.Alpha = 0; }

                // The stage ends once a title passes 250, which from 0 is the 51st step at 255.
                // The other title is pinned at 0, so the test for the active layout is the one
                // that ends it.
                if (spriteObjMain.Alpha > 250)
                {
                    spriteObjMain.Alpha = 255;
                    spriteObjSlider.Alpha = 255;
                    startPressedFinished = true;
                }
                if (spriteObjMainDemo.Alpha > 250)
                {
                    spriteObjMainDemo.Alpha = 255;
                    spriteObjSlider.Alpha = 255;
                    startPressedFinished = true;
                }
            }

            // Steady state: only the title of the active layout is shown, at full alpha.
            if (startPressedFinished == true)
            {
                if (isTrialMode)
                {
                    spriteObjMainDemo.Visible = true;
                    spriteObjMainDemo.Alpha = 255;
                    spriteObjMain.Visible = false;
                }
                else
                {
                    spriteObjMain.Visible = true;
                    spriteObjMain.Alpha = 255;
                    spriteObjMainDemo.Visible = false;
                }

                // && binds tighter than ||, so each layout compares only its own pair. When the
                // slider has arrived it is pinned to the entry's exact position and width;
                // otherwise it eases toward it.
                if ( !isTrialMode && lastMenuState == currentMenuState ||
                     isTrialMode && lastMenuStateDemo == currentMenuStateDemo )
                {
                    if (isTrialMode)
                    {
                        spriteObjSlider.ScreenPosition = new Vector2(menuPositionsDemo[(int)currentMenuStateDemo].X, menuPositionsDemo[(int)currentMenuStateDemo].Y);
                        spriteObjSlider.ScreenSize = new Vector2(menuPositionsDemo[(int)currentMenuStateDemo].Z, 10.0f);
                    }
                    else
                    {
                        spriteObjSlider.ScreenPosition = new Vector2(menuPositions[(int)currentMenuState].X, menuPositions[(int)currentMenuState].Y);
                        spriteObjSlider.ScreenSize = new Vector2(menuPositions[(int)currentMenuState].Z, 10.0f);
                    }
                }
                else
                {
                    // Easing factor from the frame's millisecond part: at 16 ms it is 0.32, so
                    // each frame covers 32% of the remaining gap in X and width. Example: slider X
                    // 180, target 321, gap 141, so it moves 45.12 to 225.12.
                    float moveToSpeed = gameTime.ElapsedGameTime.Milliseconds / 50.0f;
                    if (isTrialMode)
                    {
                        sliderPos.X = sliderPos.X + (menuPositionsDemo[(int)currentMenuStateDemo].X - sliderPos.X) * moveToSpeed;
                        sliderPos.Z = sliderPos.Z + (menuPositionsDemo[(int)currentMenuStateDemo].Z - sliderPos.Z) * moveToSpeed;

                        // Arrival is judged on X alone: once within one pixel the pair is marked
                        // equal, and the next Update snaps position and width exactly to the
                        // target.
                        if (menuPositionsDemo[(int)currentMenuStateDemo].X - sliderPos.X >= -1.0f &&
                            menuPositionsDemo[(int)currentMenuStateDemo].X - sliderPos.X <= 1.0f)
                        {
                            lastMenuStateDemo = currentMenuStateDemo;
                        }
                    }
                    else
                    {
                        sliderPos.X = sliderPos.X + (menuPositions[(int)currentMenuState].X - sliderPos.X) * moveToSpeed;
                        sliderPos.Z = sliderPos.Z + (menuPositions[(int)currentMenuState].Z - sliderPos.Z) * moveToSpeed;

                        if (menuPositions[(int)currentMenuState].X - sliderPos.X >= -1.0f &&
                            menuPositions[(int)currentMenuState].X - sliderPos.X <= 1.0f)
                        {
                            lastMenuState = currentMenuState;
                        }
                    }

                    // Y comes straight from sliderPos, which is only ever set from an entry's Y;
                    // height is fixed at 10.
                    spriteObjSlider.ScreenPosition = new Vector2(sliderPos.X, sliderPos.Y);
                    spriteObjSlider.ScreenSize = new Vector2(sliderPos.Z, 10.0f);
                }
            }

            #endregion

            // Passes false for coveredByOtherScreen, so the base update is always told this screen
            // is uncovered.
            base.Update(gameTime, otherScreenHasFocus, false);

            // update the active time
            if (IsActive)
                activeElapsedTime += gameTime.ElapsedGameTime;

            // exit transition state
            if (ScreenState == ScreenState.TransitionOff)
            {
                // Once exiting has begun, hands the screen chosen in OnSelectedEntry to the screen
                // manager; this runs on each Update while the state is TransitionOff.
                FrameworkCore.ScreenManager.AddScreen(NextScreen, true);
            }
        }

        /// <summary>Draws the main menu screen.</summary>
        public override void Draw(GameTime gameTime)
        {
            // Both branches fade the back buffer the same way: by 255 minus TransitionAlpha while
            // TransitionPosition is positive (TransitionAlpha 200 gives 55), and by 0 otherwise.
            if (startPressedFinished)
            {
                // Fade the screen to black when exiting the game.
                if (TransitionPosition > 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(
                        255 - TransitionAlpha
                    );
                }
                else if (TransitionPosition <= 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
                }
            }
            else
            {
                // Fade the screen to black when exiting the game.
                if (TransitionPosition > 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(
                        255 - TransitionAlpha
                    );
                }
                else if (TransitionPosition <= 0)
                {
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
                }
            }
        }

        /// <summary>Handle user input, this option allows the user to choose which input device to use.</summary>
        public override void HandleInput(GameTime gameTime)
        {
            // Only the pad stored in SwarmGame.GamePadUsed is read for the unlock sequence.
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            #region Secret Key Unlock

            // Unlock sequence Left, Right, Up, Left. Each flag is set only after its predecessor,
            // and presses that don't match are ignored rather than resetting, so Left, Down,
            // Right, Up, Left also unlocks. The else-if chain sets at most one flag per call.
            if (secretKey[0] == false && input.IsStrokeControlPad(ControlPad.Left))
            {
                secretKey[0] = true;
            }
            else
                if (secretKey[0] == true && input.IsStrokeControlPad(ControlPad.Right))
                {
                    secretKey[1] = true;
                }
                else
                    if (secretKey[1] == true && input.IsStrokeControlPad(ControlPad.Up))
                    {
                        secretKey[2] = true;
                    }
                    else
                        if (secretKey[2] == true && input.IsStrokeControlPad(ControlPad.Left))
                        {
                            secretKey[3] = true;
                        }

            // Nothing here clears the flags, so once all four are set Unlocked is assigned true on
            // every call.
            if (secretKey[0] && secretKey[1] && secretKey[2] && secretKey[3])
                SwarmGame.Unlocked = true;

            #endregion

            // Before start is pressed, the pad detected here becomes the game's pad: gamePadUsed
            // is stored in SwarmGame and startPressed begins the cross-fade in Update.
            if (startPressed == false && DetectGamePadUsed())
            {
                SwarmGame.IsGamepadSelected = true;
                SwarmGame.GamePadUsed = gamePadUsed;
                startPressed = true;
                GameSound.Play(SoundTrack.Select);
            }

            base.HandleInput(gameTime);
        }

        /// <summary>Designates what happens when a menu entry has been selected.</summary>
        /// <param name="inputIndex">Gamepad that is calling the action.</param>
        /// <param name="verticalEntryIndex">The current vertical index of the menu.</param>
        /// <param name="horizontalEntryIndex">The current horizontal index of the menu.</param>
        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Selection is ignored until the title has finished fading in, and from any pad but
            // the game's pad.
            if (!startPressedFinished) { return; }
            if (inputIndex != (int)SwarmGame.GamePadUsed) { return; }

            // Ignored unless the screen state is Active.
            if (ScreenState == ScreenState.Active)
            {
                if (isTrialMode)
                {
                    if (currentMenuStateDemo == MenuStateDemo.Engage)
                    {
                        // Trial Engage goes through a loading screen whose NextScreen is the first
                        // stage built from the level name given here.
                        NextScreen = new LoadingScreenTrial();
                        NextScreen.NextScreen = new FirstStageScreen("Demo.level");
                        TransitionOffTime = TimeSpan.FromSeconds(0.5);
                        ExitScreen();
                    }

                    if (currentMenuStateDemo == MenuStateDemo.Help)
                    {
                        NextScreen = new HelpScreen();
                        // Chains a fresh MainMenuScreen as the submenu's NextScreen; the other
                        // submenu branches do the same.
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuStateDemo == MenuStateDemo.Options)
                    {
                        NextScreen = new OptionsScreen();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuStateDemo == MenuStateDemo.Credits)
                    {
                        NextScreen = new Credits();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuStateDemo == MenuStateDemo.Unlock)
                    {
                        // Unlock: a profile that can't purchase gets a prompt whose Accepted
                        // handler calls ShowSignIn; otherwise the buy screen opens and focus is
                        // reset to the first entry.
                        if (SwarmGame.CanPlayerBuyGame() == false)
                        {
                            MessageBoxScreen messageBox = new MessageBoxScreen("This account is unauthorized to purchase,\r\npress A to select new profile or B to cancel.");

                            messageBox.Accepted += ShowSignIn;
                            GameScreenManager.AddScreen(messageBox, true);
                        }
                        else
                        {
                            SwarmGame.ShowBuyScreen();
                            currentMenuStateDemo = MenuStateDemo.Engage;
                            // Resets every input's horizontal index to 0 so the base menu's focus
                            // agrees with currentMenuStateDemo being Engage.
                            for (int i = 0; i < InputCount; i++)
                                selectedHorizontalEntryIndex[i] = 0;
                        }
                    }

                    // Trial Return asks for confirmation, and accepting calls ShowBuyScreen, which
                    // moves to the buy screen.
                    if (currentMenuStateDemo == MenuStateDemo.Return)
                    {
                        MessageBoxScreen messageBox = new MessageBoxScreen("Are you sure you want to exit?");
                        messageBox.Accepted += ShowBuyScreen;
                        GameScreenManager.AddScreen(messageBox, true);
                    }
                }
                else
                {
                    if (currentMenuState == MenuState.Engage)
                    {
                        // Engage in the full layout goes to level selection; no return chain is
                        // set here.
                        NextScreen = new LevelMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(0.5);
                        ExitScreen();
                    }

                    if (currentMenuState == MenuState.Options)
                    {
                        NextScreen = new OptionsScreen();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuState == MenuState.HighScore)
                    {
                        NextScreen = new HighScore();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuState == MenuState.Awards)
                    {
                        NextScreen = new Awards();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    if (currentMenuState == MenuState.Credits)
                    {
                        NextScreen = new Credits();
                        NextScreen.NextScreen = new MainMenuScreen();
                        TransitionOffTime = TimeSpan.FromSeconds(1);
                        ExitScreen();
                    }

                    // Full-layout Return asks for confirmation; accepting calls
                    // SwarmGame.ExitAccepted.
                    if (currentMenuState == MenuState.Return ||
                        currentMenuStateDemo == MenuStateDemo.Return)
                    {

                        MessageBoxScreen messageBox = new MessageBoxScreen("Are you sure you want to exit?");
                        messageBox.Accepted += SwarmGame.ExitAccepted;
                        GameScreenManager.AddScreen(messageBox, true);
                    }
                }

                // Plays for any selection made while Active, including the Unlock and Return
                // prompts.
                GameSound.Play(SoundTrack.Select);
            }
        }

        /// <summary>Designates what happens when a menu entry has been focused.</summary>
        /// <param name="inputIndex">Gamepad that is calling the action.</param>
        /// <param name="verticalEntryIndex">The current vertical index of the menu.</param>
        /// <param name="horizontalEntryIndex">The current horizontal index of the menu.</param>
        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Same guards as OnSelectedEntry: no focus changes before the title is shown or from
            // other pads.
            if (!startPressedFinished) { return; }
            if (inputIndex != (int)SwarmGame.GamePadUsed) { return; }

            // keep the focus inside the range of menu entries
            if (horizontalEntryIndex >= MenuEntries.Count)
            {
                // Clamps the index into 0 to Count minus 1 and writes it back to every input so
                // all pads share one focus; with six entries, 6 becomes 5 and -1 becomes 0.
                int newPosition = MenuEntries.Count - 1;
                for (int i = 0; i < InputCount; i++)
                {
                    SetHorizontalEntryIndex(i, newPosition);
                }
                horizontalEntryIndex = newPosition;
            }
            else if (horizontalEntryIndex < 0)
            {
                for (int i = 0; i < InputCount; i++)
                {
                    SetHorizontalEntryIndex(i, 0);
                }
                horizontalEntryIndex = 0;
            }

            // make the sound only when first changing menu selection
            if (oldEntryIndex != horizontalEntryIndex)
            {
                // Syncs all inputs to the new index, plays the highlight sound once and remembers
                // the index so later calls with the same index stay silent.
                for (int i = 0; i < InputCount; i++)
                {
                    SetHorizontalEntryIndex(i, horizontalEntryIndex);
                }
                GameSound.Play(SoundTrack.BttnHighLight);
                oldEntryIndex = horizontalEntryIndex;
            }

            // Maps the clamped index to the active layout's enum; Update then sees current differ
            // from last and starts easing the slider.
            if (isTrialMode)
            {
                switch (horizontalEntryIndex)
                {
                    case 0: currentMenuStateDemo = MenuStateDemo.Engage; break;
                    case 1: currentMenuStateDemo = MenuStateDemo.Help; break;
                    case 2: currentMenuStateDemo = MenuStateDemo.Options; break;
                    case 3: currentMenuStateDemo = MenuStateDemo.Credits; break;
                    case 4: currentMenuStateDemo = MenuStateDemo.Unlock; break;
                    case 5: currentMenuStateDemo = MenuStateDemo.Return; break;
                }
            }
            else
            {
                switch (horizontalEntryIndex)
                {
                    case 0: currentMenuState = MenuState.Engage; break;
                    case 1: currentMenuState = MenuState.Options; break;
                    case 2: currentMenuState = MenuState.HighScore; break;
                    case 3: currentMenuState = MenuState.Awards; break;
                    case 4: currentMenuState = MenuState.Credits; break;
                    case 5: currentMenuState = MenuState.Return; break;
                }
            }

        }

        /// <summary>Handles the exit action for this menu screen.</summary>
        /// <param name="inputIndex">Gamepad that is calling the action.</param>
        public override void OnExit(int inputIndex)
        {
            // Exiting from the main menu always asks for confirmation, and only while this screen
            // is active.
            if (!IsActive) { return; }

            MessageBoxScreen messageBox = new MessageBoxScreen("Are you sure you want to exit?");
            messageBox.Accepted += SwarmGame.ExitAccepted;
            GameScreenManager.AddScreen(messageBox, true);
            GameSound.Play(SoundTrack.MenuClose);
        }

        /// <summary>Updates the items on the menu screen.</summary>
        /// <param name="gameTime">Gametime snapshot.</param>
        /// <param name="verticalEntryIndex">The current vertical index of the menu.</param>
        /// <param name="horizontalEntryIndex">The current horizontal index of the menu.</param>
        public override void OnUpdateEntry(GameTime gameTime, int[] verticalEntryIndex, int[] horizontalEntryIndex)
        {
            bool isSelected = IsActive;
        }

        /// <summary>Transforms all controls on the screen when the screen size changes.</summary>
        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            // Positions are authored for 1920 by 1080 and scaled with integer arithmetic before
            // being stored as floats; at 1280 by 720 entry 0 becomes X 180, Y 660, width 117 (176
            // times 1280 over 1920 is 117.33, truncated).
            menuPositions[0].X = 270 * newRect.Width / 1920;
            menuPositions[0].Y = 990 * newRect.Height / 1080;
            menuPositions[0].Z = 176 * newRect.Width / 1920;

            menuPositions[1].X = 482 * newRect.Width / 1920;
            menuPositions[1].Y = 990 * newRect.Height / 1080;
            menuPositions[1].Z = 210 * newRect.Width / 1920;

            menuPositions[2].X = 715 * newRect.Width / 1920;
            menuPositions[2].Y = 990 * newRect.Height / 1080;
            menuPositions[2].Z = 325 * newRect.Width / 1920;

            menuPositions[3].X = 1067 * newRect.Width / 1920;
            menuPositions[3].Y = 990 * newRect.Height / 1080;
            menuPositions[3].Z = 178 * newRect.Width / 1920;

            menuPositions[4].X = 1285 * newRect.Width / 1920;
            menuPositions[4].Y = 990 * newRect.Height / 1080;
            menuPositions[4].Z = 205 * newRect.Width / 1920;

            menuPositions[5].X = 1528 * newRect.Width / 1920;
            menuPositions[5].Y = 990 * newRect.Height / 1080;
            menuPositions[5].Z = 120 * newRect.Width / 1920;

            // Trial layout table, scaled the same way and indexed by MenuStateDemo.
            menuPositionsDemo[0].X = 207 * newRect.Width / 1920;
            menuPositionsDemo[0].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[0].Z = 148 * newRect.Width / 1920;

            menuPositionsDemo[1].X = 415 * newRect.Width / 1920;
            menuPositionsDemo[1].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[1].Z = 115 * newRect.Width / 1920;

            menuPositionsDemo[2].X = 597 * newRect.Width / 1920;
            menuPositionsDemo[2].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[2].Z = 210 * newRect.Width / 1920;

            menuPositionsDemo[3].X = 870 * newRect.Width / 1920;
            menuPositionsDemo[3].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[3].Z = 210 * newRect.Width / 1920;

            menuPositionsDemo[4].X = 1140 * newRect.Width / 1920;
            menuPositionsDemo[4].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[4].Z = 328 * newRect.Width / 1920;

            menuPositionsDemo[5].X = 1523 * newRect.Width / 1920;
            menuPositionsDemo[5].Y = 990 * newRect.Height / 1080;
            menuPositionsDemo[5].Z = 265 * newRect.Width / 1920;

            // The three full-screen images are stretched over the whole screen with the source
            // rectangle covering the full texture; the null checks cover calls made before
            // InitializeScreen has created the sprite objects.
            if (spriteObjMain != null)
            {
                float aspectRatio = (float)newRect.Width / (float)newRect.Height;

                spriteObjMain.SourceRectangle = new Rectangle(0, 0,
                    spriteMain.TextureResource.Width,
                    spriteMain.TextureResource.Height);
                spriteObjMain.ScreenSize =
                    new Vector2(
                        newRect.Width,
                        newRect.Height);
            }
            if (spriteObjMainDemo != null)
            {
                float aspectRatio = (float)newRect.Width / (float)newRect.Height;

                spriteObjMainDemo.SourceRectangle = new Rectangle(0, 0,
                    spriteMainDemo.TextureResource.Width,
                    spriteMainDemo.TextureResource.Height);
                spriteObjMainDemo.ScreenSize =
                    new Vector2(
                        newRect.Width,
                        newRect.Height);
            }
            if (spriteObjStart != null)
            {
                float aspectRatio = (float)newRect.Width / (float)newRect.Height;

                spriteObjStart.SourceRectangle = new Rectangle(0, 0,
                    spriteStart.TextureResource.Width,
                    spriteStart.TextureResource.Height);
                spriteObjStart.ScreenSize =
                    new Vector2(
                        newRect.Width,
                        newRect.Height);
            }

            // Menu Sliders
            if (isTrialMode)
            {
                // Resizing puts the slider back on entry 0 of the active layout; sliderPos is left
                // unchanged here.
                spriteObjSlider.ScreenPosition = new Vector2(menuPositionsDemo[0].X, menuPositionsDemo[0].Y);
                spriteObjSlider.ScreenSize = new Vector2(menuPositionsDemo[0].Z, 10.0f);
            }
            else
            {
                spriteObjSlider.ScreenPosition = new Vector2(menuPositions[0].X, menuPositions[0].Y);
                spriteObjSlider.ScreenSize = new Vector2(menuPositions[0].Z, 10.0f);
            }
        }

        /// <summary>
        /// Accepted handler for the trial Return prompt: leaves this screen for the buy screen over
        /// a one-second transition.
        /// </summary>
        private void ShowBuyScreen(object sender, EventArgs e)
        {
            NextScreen = new BuyScreen();
            TransitionOffTime = TimeSpan.FromSeconds(1);
            ExitScreen();
        }

        /// <summary>
        /// Accepted handler for the purchase prompt: starts the sign-in flow through SwarmGame.
        /// </summary>
        private void ShowSignIn(object sender, EventArgs e)
        {
            SwarmGame.SignInToXbox();
        }
    }
}
