/*
 * Shows a full-screen credits image that fades with the screen transition and closes on Enter,
 * Space, A or Start. When it unloads it adds the main menu, so the game returns there after the
 * credits.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Screen;
using Microsoft.Xna.Framework.Input;
using SwarmData;

namespace Swarm
{
    class Credits : GameMenuScreen
    {
        private Texture2D backgroundTexture;

        private SpriteBatch spriteBatch;

        public Credits()
        {            
            // Half a second to fade in and 0.2 seconds to fade out.
            TransitionOnTime = TimeSpan.FromSeconds(0.50);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {            
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/credits");
        }

        public override void UnloadContent()
        {
            // The main menu is added on unload, so any way of leaving this screen leads back to
            // it.
            FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            SwarmData.Input.InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // Input is fetched first but ignored while the screen is not active.
            if (IsActive == false)
                return;

            if (input.IsStrokeKey(Keys.Enter) || 
                input.IsStrokeKey(Keys.Space) || 
                input.IsStrokeControlPad(SwarmData.Input.ControlPad.A) || 
                input.IsStrokeControlPad(SwarmData.Input.ControlPad.Start))
            {
                // Any of the two keys or two pad buttons starts the exit.
                IsExiting = true;
            }            
            base.HandleInput(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Using TransitionAlpha for all three colour channels darkens the image toward black
            // during a fade; for example, 128 draws it at about half brightness. Blend mode None
            // ignores the texture's own alpha.
            byte fade = TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            spriteBatch.End();
        }
    }
}
