/*
 * Shows a full-screen logo with the logo sound, then moves on after three seconds or as soon as
 * controller input is detected. Update counts elapsed ticks and HandleInput records which pad was
 * used, and either path sets IsExiting. UnloadContent stops all sound and queues either the story
 * screen followed by the main menu (trial mode) or the main menu alone, then marks the splash as
 * complete.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Screen;

namespace Swarm
{
    class CydemexSplashScreen : GameMenuScreen
    {
        private Texture2D backgroundTexture;
        private long elapsed;
        /// <summary>
        /// Measured in TimeSpan ticks of 100 ns, so 30,000,000 is three seconds.
        /// </summary>
        private long duration = 30000000;
        private SpriteBatch spriteBatch;
        private bool musicStarted = false;

        public CydemexSplashScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.0f);
            TransitionOffTime = TimeSpan.FromSeconds(2.5f);
        }


        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/oesislogo");
        }
        public override void UnloadContent()
        {
            GameSound.StopAll();
            if (SwarmGame.IsTrialMode)
            {
                StoryScreen storyScreen = new StoryScreen();
                storyScreen.NextScreen = new MainMenuScreen();
                
                FrameworkCore.ScreenManager.AddScreen(storyScreen, true);
            }
            else
            {
                FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            }
            spriteBatch.Dispose();
            spriteBatch = null;
            SwarmGame.SplashComplete = true;
        }
        public override void HandleInput(GameTime gameTime)
        {
            if (!IsActive)
                return;
            if (DetectGamePadUsed())
            {
                // The detected pad is stored in SwarmGame.GamePadUsed, which the other screens
                // here use to pick their input component.
                SwarmGame.GamePadUsed = gamePadUsed;
                IsExiting = true;

            }

            base.HandleInput(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            elapsed += gameTime.ElapsedGameTime.Ticks;
            if (elapsed > duration)
            {
                IsExiting = true;
            }

            base.Update(gameTime, otherScreenHasFocus, false);
        }
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            // Opaque blending ignores alpha, so the fade comes only from darkening the colour.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            spriteBatch.End();

            // The sound starts on the first drawn frame, and the flag keeps it from restarting on
            // later frames.
            if (!musicStarted)
            {
                GameSound.Play(SoundTrack.Logo);
                musicStarted = true;
            }
        }
    }
}
