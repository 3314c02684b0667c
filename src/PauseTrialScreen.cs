/*
 * Shows a pause menu over a full-screen background, and turns a confirm press on the highlighted
 * entry into one of six events before closing itself. HandleInput ignores input for roughly the
 * first 100 ms. After that it treats the B button as resuming and the A button as choosing
 * whichever entry currentFocus names, while focus changes arrive through OnFocusEntry. Update
 * eases a highlight bar toward menuPositions[currentFocus] each frame, and Draw paints the
 * background and that bar, both tinted by the transition fade. Positions are laid out on a
 * 1920x1080 canvas and scaled by factors that OnSize computes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData.Helper;


namespace Swarm
{
    class PauseTrialScreen : GameMenuScreen
    {
        #region Event handlers and delegates

        /// <summary>
        /// These are raised from HandleInput when A is pressed on the matching focused entry, and
        /// Cancelled is raised on B as well. Every raise is followed by ExitScreen, so a subscriber
        /// runs while this screen is starting its exit.
        /// </summary>
        public event EventHandler<EventArgs> ExitGame;
        public event EventHandler<EventArgs> Help;
        public event EventHandler<EventArgs> Options;
        public event EventHandler<EventArgs> Cancelled;
        public event EventHandler<EventArgs> Buy;
        public event EventHandler<EventArgs> TellFriend;

        #endregion

        #region Screen constructer

        /// <summary>
        /// Initializes a new instance of the <see cref="PauseTrialScreen"/> class.
        /// </summary>
        public PauseTrialScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            verticalMenu = true;
            horizontalMenu = false;
            numVertical = 5;

        }
        #endregion

        #region Field menu items

        private Texture2D backgroundTexture;
        private Texture2D lineTexture;
        private SpriteBatch spriteBatch;
        private float scaleX = 1f;
        private float scaleY = 1f;

        #endregion

        #region Settings

        /// <summary>
        /// Index of the highlighted entry, set by OnFocusEntry and read by HandleInput to pick the
        /// event and by Update to pick the bar target.
        /// </summary>
        private int currentFocus = 0;
        private int lastFocus = 0;
        private bool isActive;
        /// <summary>
        /// One entry per menu row, indexed by currentFocus from 0 to 5. X and Y are the bar's
        /// top-left corner and Z is its width, all in 1920x1080 layout pixels.
        /// </summary>
        Vector3[] menuPositions = new Vector3[]{
            new Vector3(854, 420, 260),
            new Vector3(915, 515, 130),
            new Vector3(867, 612, 230),
            new Vector3(717, 707, 525),
            new Vector3(775, 805, 415),
            new Vector3(832, 903, 300)};

        /// <summary>
        /// Starts on entry 0's position, so the bar first appears on the top row without sliding
        /// in.
        /// </summary>
        Vector3 sliderPos = new Vector3(854, 420, 260);
        #endregion

        #region Methods

        /// <summary>
        /// Load the content
        /// </summary>
        public override void LoadContent()
        {
            
            // Draw relies on this batch, so LoadContent must run before the first Draw. The
            // textures come from the shared content manager and are not disposed in UnloadContent;
            // only this batch is.
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/trial/pausetrial");

            lineTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/slider3");

        }

        /// <summary>
        /// Unload the content
        /// </summary>
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        /// <summary>
        /// Input gate: elapsedTime gathers frame milliseconds until it passes 100, and then
        /// timeElapsed is set to true. Nothing here sets it back to false.
        /// </summary>
        bool timeElapsed = false;
        float elapsedTime = 0;
        /// <summary>
        /// Handle the User Input
        /// </summary>
        /// <param name="gameTime"></param>
        public override void HandleInput(GameTime gameTime)
        {
            // While the gate is closed, the early return skips base.HandleInput too, so no press
            // of any kind is acted on in the first 100 ms.
            if(!timeElapsed)
            {
                // Milliseconds is the millisecond part of the frame span, truncated: at 60 fps
                // each frame adds 16, so the gate opens on the seventh frame (112 > 100).
                elapsedTime += (gameTime.ElapsedGameTime.Milliseconds);
                if (elapsedTime > 100) timeElapsed = true;
                return;
            }
            
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);
           
            
            // B behaves like choosing entry 0: it raises Cancelled and closes the screen.
            if (input.IsStrokeControlPad(ControlPad.B))
            {
                GameSound.Play(SoundTrack.Select);
                
                if (Cancelled != null)
                    Cancelled(this, EventArgs.Empty);
                ExitScreen();
            }
            else if (input.IsStrokeControlPad(ControlPad.A))
            {

                GameSound.Play(SoundTrack.Select);
                // The checks for 0 and 1 are separate ifs ahead of the else-if chain starting at
                // 2, but currentFocus holds a single value, so at most one branch runs.
                if (currentFocus == 0)
                {
                    if (Cancelled != null)
                        Cancelled(this, EventArgs.Empty);
                    ExitScreen();
                    
                }

                if (currentFocus == 1)
                {
                    if (Help != null)
                        Help(this, EventArgs.Empty);
                    ExitScreen();
                }

                if (currentFocus == 2)
                {
                    if (Options != null)
                        Options(this, EventArgs.Empty);
                    ExitScreen();
                }
                else if (currentFocus == 3)
                {
                    // Buy is raised only in trial mode, but the screen exits either way.
                    if (SwarmGame.IsTrialMode)
                    {
                        if (Buy != null)
                            Buy(this, EventArgs.Empty);
                        
                    }
                    ExitScreen();
 
                }
                else if (currentFocus == 4)
                {
                    if (TellFriend != null)
                        TellFriend(this, EventArgs.Empty);
                    ExitScreen();
 
                }
                else if (currentFocus == 5)
                {
                    if (ExitGame != null)
                        ExitGame(this, EventArgs.Empty);
                    ExitScreen();
                }
            }

            // The base class's input handling still runs in the same frame after a selection has
            // been made.
            base.HandleInput(gameTime);

        }

        /// <summary>
        /// Update the gamestates
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="otherScreenHasFocus"></param>
        /// <param name="coveredByOtherScreen"></param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Exponential ease: delta is frame milliseconds / 100, so a 16 ms frame moves the bar
            // 16% of the remaining gap. Moving from row 0 to row 1 (Y 420 to 515), the first frame
            // advances Y by 15.2.
            float delta = (gameTime.ElapsedGameTime.Milliseconds / 100.0f);
            sliderPos.X += ((menuPositions[currentFocus].X) - sliderPos.X) * delta;
            sliderPos.Y += ((menuPositions[currentFocus].Y) - sliderPos.Y) * delta;
            sliderPos.Z += ((menuPositions[currentFocus].Z) - sliderPos.Z) * delta;

            // Only X and Y are tested against a 1-pixel tolerance; Z (the width) may still be
            // easing when lastFocus is updated.
            if ((menuPositions[currentFocus].X) - sliderPos.X >= -1 &&
                (menuPositions[currentFocus].X) - sliderPos.X <= 1 &&
                (menuPositions[currentFocus].Y) - sliderPos.Y >= -1 &&
                (menuPositions[currentFocus].Y) - sliderPos.Y <= 1)
            {
                lastFocus = currentFocus;
            }

            // The screen always passes false for coveredByOtherScreen, whatever value it received.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Draw the Screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {

            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle r = new Rectangle(0, 0, viewport.Width, viewport.Height);
            // TransitionAlpha is used as an equal RGB tint with full alpha, so during transitions
            // both textures darken toward black rather than turning see-through.
            byte fadeAlpha = TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(backgroundTexture, r, new Color(fadeAlpha, fadeAlpha, fadeAlpha));

            // The bar's height is a fixed 10 layout pixels, scaled by scaleY, and it is drawn only
            // while isActive is false.
            if(!isActive)
                spriteBatch.Draw(lineTexture, new Rectangle((int)(sliderPos.X * scaleX), (int)(sliderPos.Y * scaleY), (int)(sliderPos.Z * scaleX), (int)(10 * scaleY)), new Color(fadeAlpha, fadeAlpha, fadeAlpha));


            spriteBatch.End();

        }

        /// <summary>
        /// Handle clicking
        /// </summary>
        /// <param name="inputIndex"></param>
        /// <param name="verticalEntryIndex"></param>
        /// <param name="horizontalEntryIndex"></param>
        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
           
        }

        private void AbortCancelled(object sender, EventArgs e)
        {

        }

        private void ReturnToTitleAccepted(object sender, EventArgs e)
        {
            SwarmGame.PauseGame = false;
            SwarmGame.Reticles.SwitchReticle(ReticleType.None);
            this.NextScreen = new MainMenuScreen();
            // The longer off-transition is set before ExitScreen so that it applies to this exit
            // to the main menu.
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
            ExitScreen();
            
        }

        /// <summary>
        /// Handle Focus
        /// </summary>
        /// <param name="inputIndex"></param>
        /// <param name="verticalEntryIndex"></param>
        /// <param name="horizontalEntryIndex"></param>
        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Focus reports from any input other than the game pad currently in use are ignored.
            if (inputIndex != (int)SwarmGame.GamePadUsed)
            {
                return;
            }

            // Indices below 6 become the new focus. A larger index is rejected by resetting every
            // input's vertical index back to currentFocus, so the highlight stays on its row.
            if (verticalEntryIndex < 6)
            {
                lastFocus = currentFocus;
                currentFocus = verticalEntryIndex;
                GameSound.Play(SoundTrack.BttnHighLight);
            }
            else
            {
                verticalEntryIndex = currentFocus;
                for (int i = 0; i < InputCount; i++)
                {
                    SetVerticalEntryIndex(i, verticalEntryIndex);
                }
            }

            
        }

        public override void OnSize( Rectangle newRect)
        {
            base.OnSize(newRect);

            // With a 1280x720 screen both factors are 2/3, so row 0's bar is drawn at (569, 280)
            // with width 173.
            scaleX = newRect.Width / 1920f;
            scaleY = newRect.Height / 1080f;
        }

        public override void InitializeScreen()
        {
            OnSize();
            base.InitializeScreen();
        }

        #endregion

    }
}
