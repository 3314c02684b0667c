/*
 * Shows a pulsing "Now Loading" text and a progress bar while NextScreen.LoadContent runs on a
 * worker thread. LoadContent creates the four sprites, and InitializeScreen puts them on a new 2D
 * layer and resets the shared progress value. Each Update starts the thread once, follows the
 * progress, exits the screen when the worker reports completion, and adds NextScreen once this
 * screen is hidden. The worker and the game thread share only the loadingComplete flag and
 * SwarmGame.LoadingProgressPercent.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Screen;

namespace Swarm
{
    /// <summary>
    /// Shows "Now Loading" over the loading picture and a progress bar while its NextScreen
    /// loads its content on a thread of its own; then it goes off and hands over to that screen,
    /// whose content is loaded already.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        private readonly GameSprite2D spriteBackground = new GameSprite2D();
        private readonly GameSprite2D spriteLoadingText = new GameSprite2D();
        private readonly GameSprite2D spriteProgress = new GameSprite2D();
        private readonly GameSprite2D spriteProgressBar = new GameSprite2D();
        private Sprite2DObject background;
        private Sprite2DObject nowLoading;
        private Sprite2DObject progress;
        private Sprite2DObject progressBar;
        private Thread thread;
        /// <summary>
        /// Volatile because the loading thread writes it and Update reads it on the game thread.
        /// </summary>
        private volatile bool loadingComplete;

        public LoadingScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void LoadContent()
        {
            spriteBackground.Create(1, "Textures/Loading");
            spriteLoadingText.Create(1, "Textures/Loading_Text");
            spriteProgress.Create(1, "Textures/Progress");
            spriteProgressBar.Create(1, "Textures/ProgressBar");
        }

        public override void InitializeScreen()
        {
            FrameworkCore.RenderContext.CreateScene2DLayer(1);
            GameSceneNode layer = FrameworkCore.Scene2DLayers[0];
            layer.AddChild(spriteBackground);
            layer.AddChild(spriteLoadingText);
            layer.AddChild(spriteProgress);
            layer.AddChild(spriteProgressBar);

            background = spriteBackground.AddSprite(0, "Loading screen");
            nowLoading = spriteLoadingText.AddSprite(0, "Loading text");
            // The 333x57 rectangle matches the size OnSize gives the text at a 1920-wide view,
            // where scale is 1.
            nowLoading.SourceRectangle = new Rectangle(362, 64, 333, 57);
            progress = spriteProgress.AddSprite(0, "Progress");
            progressBar = spriteProgressBar.AddSprite(0, "Progress Bar");

            SwarmGame.LoadingProgressPercent = 0f;
            OnSize();
        }

        public override void UnloadContent()
        {
            FrameworkCore.RenderContext.ClearScene2DLayer(false);
        }

        public override void OnSize(Rectangle newRect)
        {
            // Everything scales from a 1920-wide layout. At 1280x720, scale is 0.667, so the text
            // sits at (180, 93) and is 222x38; its height follows the width, which keeps its
            // aspect.
            float scale = newRect.Width / 1920f;
            background.ScreenRectangle = newRect;
            nowLoading.ScreenRectangle = new Rectangle((int)(270 * scale), (int)(140 * newRect.Height / 1080f),
                (int)(333 * scale), (int)(57 * scale));
            progress.ScreenRectangle = new Rectangle((int)(0.37f * newRect.Width), (int)(0.79f * newRect.Height),
                (int)(0.3f * newRect.Width), (int)(0.1f * newRect.Height));
            progressBar.ScreenPosition = new Vector2(0.38f * newRect.Width, 0.84f * newRect.Height);
        }

        /// <summary>
        /// Starts the loading thread, pulses the text and follows the progress; when the next
        /// screen is loaded this screen goes off, and once off it adds the next screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passing false for coveredByOtherScreen keeps this screen transitioning even when
            // something covers it.
            base.Update(gameTime, otherScreenHasFocus, false);

            // The null check starts the thread only once, and only after the transition on has
            // finished.
            if (thread == null && ScreenState == ScreenState.Active)
            {
                thread = new Thread(LoadNextScreen);
                thread.Name = "Loading Thread";
                thread.Start();
            }

            // At the 0.1 floor the alpha is 25, so the text never fully vanishes.
            float pulsate = Math.Max(0.1f, Math.Abs((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 2.5)));
            nowLoading.Alpha = (byte)(pulsate * 255f);
            // The bar is at most 28% of the view width. At a LoadingProgressPercent of 0.5 on a
            // 1280-wide view it is 179 pixels.
            progressBar.ScreenSize = new Vector2(FrameworkCore.ViewWidth * 0.28f * SwarmGame.LoadingProgressPercent,
                FrameworkCore.ViewHeight * 0.02f);

            // The IsExiting check keeps ExitScreen from being called again on every later frame.
            if (loadingComplete && !IsExiting)
            {
                ExitScreen();
            }

            if (ScreenState == ScreenState.Hidden)
            {
                FrameworkCore.ScreenManager.AddScreen(NextScreen, false);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens the back buffer by the part of the transition still to go, so the screen
            // fades in from black and out to black.
            FrameworkCore.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
        }

        private void LoadNextScreen()
        {
            // Runs on the loading thread, and the flag is set only after LoadContent returns.
            NextScreen.LoadContent();
            loadingComplete = true;
        }
    }
}
