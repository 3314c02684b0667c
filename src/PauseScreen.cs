/*
 * Pause menu with five vertical entries whose choice is reported through events for the owning
 * screen to act on. A thin slider line eases each frame from its current place toward the focused
 * entry's position and width. These are stored as 1920x1080 reference values and scaled by the
 * factors OnSize computes. OnFocusEntry moves the focus and clamps it. HandleInput waits about 100
 * ms before reading input, then raises Cancelled or the event matching the focus and closes the
 * screen.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Screen;
using SwarmData.GameObject;
using SwarmData.Input;
#endregion

namespace Swarm
{
    class PauseScreen : SwarmData.Screen.GameMenuScreen
    {
        #region Events
        public event EventHandler<EventArgs> ExitGame;
        public event EventHandler<EventArgs> Help;
        public event EventHandler<EventArgs> Options;
        public event EventHandler<EventArgs> Cancelled;
        public event EventHandler<EventArgs> TellFriend;
        #endregion


        private Texture2D backgroundTexture;
        private Texture2D lineTexture;
        /// <summary>
        /// One row per entry in 1920x1080 reference units: X and Y are where the slider line goes
        /// and Z is its width.
        /// </summary>
        private Vector3[] menuPositions = new Vector3[]
        {       new Vector3(854,420,260),
                new Vector3(915,515,130),
                new Vector3(867,612,230),
                new Vector3(775,707,415),
                new Vector3(832,805,300),
        };
        private float scaleX = 1;
        private float scaleY = 1;

        /// <summary>
        /// Starts at entry 0's values.
        /// </summary>
        private Vector3 sliderPos = new Vector3(854,420,260);


        private SpriteBatch spriteBatch;
        private int currentFocus;
        private int lastFocus;
        private bool isActive;
        private bool timeElapsed;
        private float elapsedTime;


        public PauseScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);
            verticalMenu = true;
            horizontalMenu = false;
            numVertical = 4;
        }


        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/pause");
            lineTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/slider3");
        }
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }
        public override void HandleInput(GameTime gameTime)
        {
            // Until more than 100 ms of frame time have been summed, the method returns early and
            // skips base.HandleInput as well.
            if (!timeElapsed)
            {
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                if (elapsedTime > 100.0f)
                {
                    timeElapsed = true;
                }
                return;
            }
            InputComponent inputComponent;
            inputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);
            // Circle cancels from any entry, the same as choosing entry 0.
            if (inputComponent.IsStrokeControlPad(ControlPad.Circle))
            {
                GameSound.Play(SoundTrack.Select);
                if (Cancelled != null)
                    Cancelled(this, EventArgs.Empty);

                ExitScreen();
            }
            else if (inputComponent.IsStrokeControlPad(ControlPad.Square))
            {
                GameSound.Play(SoundTrack.Select);

                // Each branch raises its event, if it has subscribers, before ExitScreen; only one
                // branch matches because currentFocus holds a single value.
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
                    if (TellFriend != null)
                        TellFriend(this, EventArgs.Empty);

                    ExitScreen();
                }
                else if (currentFocus == 4)
                {
                    if (ExitGame != null)
                    {
                        ExitGame(this, EventArgs.Empty);

                    }
                    ExitScreen();

                }


            }
            base.HandleInput(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Fraction of the remaining gap covered this frame: a 16 ms frame gives 0.16, so the
            // slider moves 16% closer each frame and slows as it nears the target.
            float delts = gameTime.ElapsedGameTime.Milliseconds / 100.0f;

            sliderPos.X += (menuPositions[currentFocus].X - sliderPos.X) * delts;
            sliderPos.Y += (menuPositions[currentFocus].Y - sliderPos.Y) * delts;
            sliderPos.Z += (menuPositions[currentFocus].Z - sliderPos.Z) * delts;
            // lastFocus catches up once X and Y are both within one reference pixel of the target;
            // the width is not checked.
            if (menuPositions[currentFocus].X - sliderPos.X >= -1 && menuPositions[currentFocus].X - sliderPos.X <= 1 && menuPositions[currentFocus].Y - sliderPos.Y >= -1 && menuPositions[currentFocus].Y - sliderPos.Y <= 1)
            {
                lastFocus = currentFocus;
            }
            base.Update(gameTime, otherScreenHasFocus, false);
        }
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            if (isActive == false)
            {
                // Reference values times the scale factors: at 1280x720 entry 0 becomes X 569, Y
                // 280, width 173 and height 6.
                Rectangle sliderRect = new Rectangle((int)(sliderPos.X * scaleX), (int)(sliderPos.Y * scaleY), (int)(sliderPos.Z * scaleX), (int)(10 * scaleY));

                spriteBatch.Draw(lineTexture, sliderRect, new Color(fade, fade, fade));

            }
            spriteBatch.End();


        }

        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            //Do nothing
        }
        private void AbortCancelled(object sender, EventArgs e)
        {
        }
        private void ReturnToTitleAccepted(object sender, EventArgs e)
        {
            SwarmGame.PauseGame = false;
            SwarmGame.Reticles.SwitchReticle(ReticleType.None);
            NextScreen = new MainMenuScreen();
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);

            ExitScreen();

        }

        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            if (inputIndex != (int)SwarmGame.GamePadUsed)
                return;

            // Indices 0 to 4 are the five entries. A higher index is written back to the current
            // focus for every input.
            if (verticalEntryIndex < 5)
            {
                lastFocus = currentFocus;
                currentFocus = verticalEntryIndex;
            }
            else
            {
                verticalEntryIndex = currentFocus;
                for (int i = 0; i < InputCount; ++i)
                    SetVerticalEntryIndex(i, verticalEntryIndex);
            }
            // The highlight sound plays even when the index was rejected.
            GameSound.Play(SoundTrack.BttnHighLight);

        }

        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);
            // Float division keeps fractions: 1280 wide gives 0.667.
            scaleX = (newRect.Width / 1920f);
            scaleY = (newRect.Height / 1080f);

        }
        public override void InitializeScreen()
        {
            // Sizing runs before base initialization.
            OnSize();
            base.InitializeScreen();
        }
    }
}
