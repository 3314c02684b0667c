/*
 * Full-screen trial-over screen that draws one background image, waits half a second, then lets
 * the player buy the game with Enter, Space, A or X, or quit with B. If the player's account
 * cannot buy, a message box is stacked on top and this screen exits, with the box's Accepted event
 * wired to SwarmGame.ReturnToTrialOverScreen. Each update checks whether trial mode has ended;
 * once it has, the Cancelled event is raised and the screen exits.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;

namespace Swarm
{
    class TrialEndedScreen : GameMenuScreen                   
    {
        Texture2D backgroundTexture;
        SpriteBatch spriteBatch;


        public TrialEndedScreen() : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/trial/buytrial");
        }
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }
        /// <summary>
        /// Milliseconds of game time counted up by HandleInput; it stops growing once it reaches
        /// 500.
        /// </summary>
        float elapsedTime = 0f;
        public event EventHandler<EventArgs> Cancelled;
        public override void HandleInput(GameTime gameTime)
        {
            
            // Input from the first 500 ms is dropped; the count runs even while the screen is
            // inactive, because it comes before the IsActive check.
            if (elapsedTime < 500)
            {
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                return;
            }

            SwarmData.Input.InputComponent inputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            if (!IsActive) return; //the screen isnt active, return so other screens can process input

            // Enter, Space, A and X all count as the buy choice.
            if (inputComponent.IsStrokeKey(Keys.Enter) || inputComponent.IsStrokeKey(Keys.Space) ||
                inputComponent.IsStrokeControlPad(ControlPad.A) || inputComponent.IsStrokeControlPad(ControlPad.X))
            {
                if (!SwarmGame.CanPlayerBuyGame())
                {
                    MessageBoxScreen msg = new MessageBoxScreen("The account associated with this controller is\r\nnot authorized to place a purchase. Please use a\r\ndifferent controller with an authorized account\r\nor else restart the game using a different account.", true);
                    msg.Accepted += SwarmGame.ReturnToTrialOverScreen;
                    GameScreenManager.AddScreen(msg,true);
                    NextScreen = null;
                    ExitScreen();
                }
                else
                {
                    SwarmGame.ShowBuyScreen();
                }
                
                
            }
            else if (inputComponent.IsStrokeControlPad(ControlPad.B))
            {
                NextScreen = null;
                FrameworkCore.Game.Exit();
            }

           
            base.HandleInput(gameTime);
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Cancelled is raised only from here, when trial mode has ended; HandleInput never
            // raises it, so quitting with B or choosing to buy does not notify listeners directly.
            if (!SwarmGame.IsTrialMode)
            {

                IsExiting = true;
                if (Cancelled != null)
                {
                    Cancelled(this, EventArgs.Empty);
                }
                ExitScreen();
            }
            // The covered flag is always passed to the base as false.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Fade the popup alpha during transitions.
            byte fade = TransitionAlpha;
            spriteBatch.Begin();
            // The tint multiplies each colour channel by TransitionAlpha while alpha stays full,
            // so the image fades from and to black during transitions rather than turning
            // transparent.
            spriteBatch.Draw(backgroundTexture, fullscreen,
                                             new Color( fade,  fade, fade));
            spriteBatch.End();
        }
    }
}
