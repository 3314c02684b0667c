/*
 * Title screen that draws one full-screen texture whose brightness follows the transition. A
 * confirm key or button only marks the screen as exiting. The main menu is queued from
 * UnloadContent, so it appears once this screen is unloaded.
 */
using System;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    class StartScreen : GameMenuScreen
    {
        #region メンバ変数

        Texture2D backgroundTexture;
        SpriteBatch spriteBatch;
        #endregion

        #region コンストラクタ・デストラクタ・ファイナライザー

        public StartScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }
        #endregion

        #region メソッド

        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            // Loaded through the shared content manager; UnloadContent disposes only the sprite
            // batch.
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/pressstart");
        }

        public override void UnloadContent()
        {
            // Queuing the main menu here rather than in HandleInput ties it to this screen's
            // unload.
            FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            InputComponent refInputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // An inactive screen skips both its own keys and base.HandleInput.
            if (this.IsActive == false) return;

            if (refInputComponent.IsStrokeKey(Keys.Enter) ||
                refInputComponent.IsStrokeKey(Keys.Space) ||
                refInputComponent.IsStrokeControlPad(ControlPad.A) ||
                refInputComponent.IsStrokeControlPad(ControlPad.Start))
            {
                this.IsExiting = true;
            }

            base.HandleInput(gameTime);
        }
        
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Rectangle rectTitle;
             // スクリーンサイズ
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;

            rectTitle = new Rectangle(0,0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);

            // Opaque blending ignores alpha, so the fade works by tinting with gray (fade, fade,
            // fade): 0 draws black and 255 draws the texture unchanged.
            spriteBatch.Draw(backgroundTexture, rectTitle, new Color(fade, fade, fade));
            
            spriteBatch.End();
            
        }

        #endregion

    }
}
