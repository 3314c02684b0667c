/*
 * Shows a full-screen purchase prompt while the game is in trial mode and acts on the player's
 * choice. Enter, Space, A or Start opens the purchase flow, or the sign-in prompt when buying is
 * not yet possible, and B exits the game. Input is ignored until about 500 ms of frame time has
 * built up. Each update checks whether the trial has ended; if it has, the screen exits itself,
 * and on unload it adds a new main menu screen.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Input;
using SwarmData.Screen;
#endregion

namespace Swarm
{
    /// <summary>
    /// Trial screen that offers to buy the full game or to exit.
    /// </summary>
    class BuyScreen : GameMenuScreen
    {
        #region Fields
        Texture2D backgroundTexture;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Milliseconds of frame time counted before input is accepted; it stops growing once it
        /// reaches 500.
        /// </summary>
        float elapsedTime = 0.0f;

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public BuyScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        #endregion
        #endregion

        #region Load Content


        /// <summary>
        /// Loads the sprite batch and the background texture.
        /// </summary>
        public override void LoadContent()
        {
            // The sprite batch lives from here until UnloadContent disposes it, so Draw relies on
            // LoadContent having run first.
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/trial/buyexit");
        } 
        #endregion

        #region Unload Content
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
            // A main menu is added only when the trial has ended. Leaving through B while still in
            // trial mode adds nothing.
            if (!SwarmGame.IsTrialMode)
            {
                FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            }
        }

        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, offering the purchase or exiting the game.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            // Grace period that swallows stray presses carried over from the previous screen. At
            // 16 ms per frame the check passes at 0, 16 … 496, so 32 frames are skipped and the
            // 33rd frame, at 512 ms, reads input.
            if (elapsedTime < 500.0f)
            {
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                return;
            }

            
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);
            if (!IsActive) return;

            // Look up inputs for accepting the purchase.
            if (input.IsStrokeKey(Keys.Enter) ||
                input.IsStrokeKey(Keys.Space) ||
                input.IsStrokeControlPad(ControlPad.A) ||
                input.IsStrokeControlPad(ControlPad.Start))
            {
                // Buying needs a player who is allowed to buy, so a failed check sends the player
                // to sign in instead. The player must then press accept again.
                if (!SwarmGame.CanPlayerBuyGame())
                {
                    SwarmGame.SignInToXbox();
                }
                else
                {
                    SwarmGame.ShowBuyScreen();
                }
            }
            else if (input.IsStrokeControlPad(ControlPad.B))
            {
                // Clearing NextScreen keeps any screen from being chained in while the game shuts
                // down.
                this.NextScreen = null;
                FrameworkCore.Game.Exit();
            }
            base.HandleInput(gameTime);
        } 

        #endregion

        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The trial ended, for example after a purchase. IsExiting is set before ExitScreen so
            // the screen transitions off, and UnloadContent then adds the main menu.
            if (!SwarmGame.IsTrialMode)
            {
                IsExiting = true;
                ExitScreen();
            }

            // Passing false for coveredByOtherScreen keeps the transition running even while
            // another screen is on top.
            base.Update(gameTime, otherScreenHasFocus, false);
        }
        #endregion

        #region Draw


        /// <summary>
        /// Draws the background.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // TransitionAlpha is used as a grey level, so the background fades from black to full
            // brightness as the screen transitions on.
            byte fade = TransitionAlpha;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            spriteBatch.End();
        } 
        #endregion

        #region Event Handlers


        /// <summary>
        /// Event-handler signature that only forwards to the sign-in prompt.
        /// </summary>
        void ShowSignIn(object sender, EventArgs e)
        {
            SwarmGame.SignInToXbox();
        }
        #endregion
    } 
}
