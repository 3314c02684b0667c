/*
 * Shows one of five full-screen help pictures at a time. The pad's Right pages forward, and Enter,
 * Space, the pad's Left or A close the screen. HandleInput advances numPicture, which Draw reads
 * to pick the texture, and closing raises Accepted before the screen starts exiting. When the
 * screen unloads outside play (InGame false), it adds a new main menu screen. During play the
 * picture is alpha-blended over the game instead of drawn opaque.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;

namespace Swarm
{
    /// <summary>
    /// The help screen shows a series of full-screen help pictures
    /// that the user can page through.
    /// </summary>
    class HelpScreen : GameMenuScreen
    {
        #region Fields

        /// <summary>
        /// Hides the base class event of the same name. HandleInput raises this one, with empty
        /// arguments, before the close sound plays and IsExiting is set.
        /// </summary>
        public new event EventHandler<EventArgs> Accepted;
        /// <summary>
        /// Set by the caller to mark help opened during play. It selects blended drawing in Draw
        /// and stops UnloadContent from adding the main menu.
        /// </summary>
        public bool InGame = false;

        /// <summary>
        /// Help pictures in display order, all loaded together in LoadContent. Draw picks one by
        /// numPicture, 0 through 4.
        /// </summary>
        Texture2D backgroundTexture1;
        Texture2D backgroundTexture2;
        Texture2D backgroundTexture3;
        Texture2D backgroundTexture4;
        Texture2D backgroundTexture5;

        SpriteBatch spriteBatch;
        /// <summary>
        /// Index of the picture shown, starting at 0. It only ever increases, and HandleInput caps
        /// it at 4, the last case in Draw.
        /// </summary>
        int numPicture = 0;

        bool firstTime = true;
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpScreen()
        {
            // Half a second to fade in, a fifth of a second to fade out.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            backgroundTexture1 = FrameworkCore.ContentManager.Load<Texture2D>("textures/help/help1");
            backgroundTexture2 = FrameworkCore.ContentManager.Load<Texture2D>("textures/help/help2");
            backgroundTexture3 = FrameworkCore.ContentManager.Load<Texture2D>("textures/help/help3");
            backgroundTexture4 = FrameworkCore.ContentManager.Load<Texture2D>("textures/help/help4");
            backgroundTexture5 = FrameworkCore.ContentManager.Load<Texture2D>("textures/help/help5");

        }


        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            // Runs whenever the screen is unloaded, so every way of leaving help outside play
            // brings back a new main menu. This happens before the sprite batch is disposed.
            if (!InGame) FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);

            spriteBatch.Dispose();
            spriteBatch = null;
        }

        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, closing the screen or showing the next picture.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            // The first call returns before reading any input, so nothing is acted on the first
            // time the screen handles input.
            if (firstTime)
            {
                firstTime = false;
                return;
            }

            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // Ignoramos si la ventana pierde el foco
            if (!IsActive)
                return;

            // Closing is checked first, so a frame with both a close key and Right closes the
            // screen without paging.
            if (input.IsStrokeKey(Keys.Enter) ||
                input.IsStrokeKey(Keys.Space) ||
                input.IsStrokeControlPad(ControlPad.Left) ||
                input.IsStrokeControlPad(ControlPad.A))
            {
                if (Accepted != null)
                    Accepted(this, EventArgs.Empty);

                GameSound.Play(SoundTrack.MenuClose);

                IsExiting = true;
            }
            else if (input.IsStrokeControlPad(ControlPad.Right) && numPicture < 4)
            {
                // Right pages forward only while numPicture is below 4. On the last picture it
                // does nothing and plays no sound.
                numPicture++;

                GameSound.Play(SoundTrack.MenuFocus);
            }

            // The base input handling runs after this screen's own checks on every call past the
            // first.
            base.HandleInput(gameTime);
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the screen. This overridden method does not pass along the
        /// coveredByOtherScreen flag when calling the base, so the screen does
        /// not transition off when it is covered by another screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
        }


        /// <summary>
        /// Draws the current help picture.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Fade the help screen on and off
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;


            Rectangle fullscreen = new Rectangle(0, 0,
                                                 viewport.Width,
                                                 viewport.Height);

            // The same byte goes into red, green and blue, with alpha left at full. The picture
            // therefore brightens from black to its true colours as the transition runs, rather
            // than becoming see-through.
            byte transitionalAlpha = TransitionAlpha;

            // During play, alpha blending lets transparent parts of a picture show the game behind
            // it. Outside play the picture is drawn without blending.
            if (InGame)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            }

            switch (numPicture)
            {
                case 0:
                    spriteBatch.Draw(backgroundTexture1, fullscreen,
                                     new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));               
                    break;
                case 1:
                    spriteBatch.Draw(backgroundTexture2, fullscreen,
                                     new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));               
                    break;
                case 2:
                    spriteBatch.Draw(backgroundTexture3, fullscreen,
                                     new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));               
                    break;
                case 3:
                    spriteBatch.Draw(backgroundTexture4, fullscreen,
                                     new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));               
                    break;
                case 4:
                    spriteBatch.Draw(backgroundTexture5, fullscreen,
                                     new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));               
                    break;
            }

            spriteBatch.End();

        }


        #endregion
    }
}
