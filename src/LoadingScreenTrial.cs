#region File Description
//-----------------------------------------------------------------------------
// LoadingScreenTrial.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using SwarmData;
using SwarmData.GameObject;
using SwarmData.Screen;

#endregion

namespace Swarm
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself.  Normally one screen will transition off at the same time as
    /// the next screen is transitioning on, but for larger transitions that can
    /// take longer to load their data, we want the menu system to be entirely
    /// gone before we start loading the game.  This is done as follows:
    /// 
    /// - Tell all the existing screens to transition off.
    /// - Activate a loading screen, which will transition on at the same time.
    /// - The loading screen watches the state of the previous screens.
    /// - When it sees they have finished transitioning off, it activates the real
    ///    next screen, which may take a long time to load its data. The loading
    ///    screen will be the only thing displayed while this load is taking place.
    /// </summary>
    public class LoadingScreenTrial : GameScreen
    {
        /// <summary>
        /// Seconds spent on the current trial slide. Once it passes 5, the cross-fade to the next
        /// slide begins.
        /// </summary>
        float elapsed;
        /// <summary>
        /// Worker thread that runs StartThread. FinalizeScreen joins it before tearing down.
        /// </summary>
        Thread thread;

        /// <summary>
        /// Which of slides 1–5 is fading out. It runs 1→2→3→4→5 and then wraps back to 1.
        /// </summary>
        int currentBuyScreen = 1;

        // background
        GameSceneNode           refScene2DRoot;
        /// <summary>
        /// General loading background. It starts transparent and fades in over the slides once
        /// loading completes.
        /// </summary>
        GameSprite2D            spriteBG;
        Sprite2DObject          loadingSprite;
        
        /// <summary>
        /// Five trial slides, each a full-screen sprite, shown in turn while the level loads.
        /// </summary>
        GameSprite2D            spriteBG1;
        GameSprite2D            spriteBG2;
        GameSprite2D            spriteBG3;
        GameSprite2D            spriteBG4;
        GameSprite2D            spriteBG5;

        Sprite2DObject          loadingSprite1;
        Sprite2DObject          loadingSprite2;
        Sprite2DObject          loadingSprite3;
        Sprite2DObject          loadingSprite4;
        Sprite2DObject          loadingSprite5;

        GameSprite2D            spriteProgress;
        Sprite2DObject          progressSprite;

        GameSprite2D            spriteBarProgress;
        Sprite2DObject          progressBarSprite;

        /// <summary>
        /// Set by the worker thread after NextScreen.LoadContent returns. It switches the display
        /// to "press to continue" and lets HandleInput accept the player's input.
        /// </summary>
        bool loadNextScreenGraphicsContent = false;
        GameSprite2D            spriteLoadingText;
        Sprite2DObject          spriteObjNowLoading;
        Sprite2DObject          spriteObjPressToContinue;
        
        /// <summary>
        /// It starts at 0.02, so the "&gt; 2.0" test in Update fails and the very first update
        /// starts the loader thread.
        /// </summary>
        float drawingWaitTime = 0.02f;
        /// <summary>
        /// When the reported load percent changes, currentProgress jumps to it. Between changes it
        /// creeps forward on its own so the bar keeps moving.
        /// </summary>
        float lastProgressUpdate = 0;
        float currentProgress = 0f;

        /// <summary>
        /// loadingComplete drives the final fade to the general background. transitionComplete
        /// marks that the incoming slide has reached full alpha.
        /// </summary>
        bool loadingComplete = false;
        bool transitionComplete = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadingScreenTrial() : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            spriteBG  = new GameSprite2D();
            spriteBG1 = new GameSprite2D();
            spriteBG2 = new GameSprite2D();
            spriteBG3 = new GameSprite2D();
            spriteBG4 = new GameSprite2D();
            spriteBG5 = new GameSprite2D();

            spriteLoadingText = new GameSprite2D();

            spriteProgress = new GameSprite2D();
            spriteBarProgress = new GameSprite2D();
            
        }

        public override void InitializeScreen()
        {
            // Creates one 2D layer and uses its first node as the root for every sprite on this
            // screen.
            FrameworkCore.RenderContext.CreateScene2DLayer(1);

            refScene2DRoot = FrameworkCore.Scene2DLayers[0];

            refScene2DRoot.AddChild(spriteBG);
            refScene2DRoot.AddChild(spriteBG1);
            refScene2DRoot.AddChild(spriteBG2);
            refScene2DRoot.AddChild(spriteBG3);
            refScene2DRoot.AddChild(spriteBG4);
            refScene2DRoot.AddChild(spriteBG5);

            refScene2DRoot.AddChild(spriteLoadingText);

            refScene2DRoot.AddChild(spriteProgress);
            refScene2DRoot.AddChild(spriteBarProgress);

            progressSprite = spriteProgress.AddSprite(0, "Progress");
            progressBarSprite = spriteBarProgress.AddSprite(0, "Progress Bar");

            progressSprite.ScreenSize = new Vector2(FrameworkCore.ViewWidth * 0.4f, FrameworkCore.ViewHeight * 0.15f);
            progressBarSprite.ScreenSize = new Vector2(FrameworkCore.ViewWidth * 0.05f, FrameworkCore.ViewHeight * 0.05f);

            progressSprite.Visible = true;
            progressBarSprite.Visible = true;

            // One sprite per background node. Each is sized to the full view here, and OnSize
            // resizes them later.
            loadingSprite = spriteBG.AddSprite(0, "Loading screen");
            loadingSprite1 = spriteBG1.AddSprite(0, "Loading screen1");
            loadingSprite2 = spriteBG2.AddSprite(0, "Loading screen2");
            loadingSprite3 = spriteBG3.AddSprite(0, "Loading screen3");
            loadingSprite4 = spriteBG4.AddSprite(0, "Loading screen4");
            loadingSprite5 = spriteBG5.AddSprite(0, "Loading screen5");

            loadingSprite.ScreenSize  = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite1.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite2.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite3.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite4.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite5.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);

            // The "now loading" text starts transparent and is pulsed in by Update. The source
            // rectangle selects its region of the shared text texture.
            spriteObjNowLoading = spriteLoadingText.AddSprite(0, "Loading text");
            spriteObjNowLoading.Alpha = 0;
            spriteObjNowLoading.SourceRectangle = new Rectangle(362, 64, 333, 57);
            spriteObjNowLoading.Visible = true;

            // The "press to continue" text uses a second region of the same texture. It stays
            // hidden until the worker thread finishes loading.
            spriteObjPressToContinue = spriteLoadingText.AddSprite(1, "Press A to Continue");
            spriteObjPressToContinue.SourceRectangle = new Rectangle(170, 139, 653, 76);
            spriteObjPressToContinue.Visible = false;
            
            base.OnSize();
        }
        
        public override void FinalizeScreen()
        {
            // Blocks until the loader thread has finished loading NextScreen, then stops all
            // sounds and blacks out the back buffer.
            thread.Join();
            GameSound.StopAll();
            FrameworkCore.ScreenManager.FadeBackBufferToBlack(255);
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // background
            spriteBG.Create(1, @"Textures/Loading");

            // Textures for the five rotating trial slides.
            spriteBG1.Create(1, @"Textures/Trial/LoadingBuy1");
            spriteBG2.Create(1, @"Textures/Trial/LoadingBuy2");
            spriteBG3.Create(1, @"Textures/Trial/LoadingBuy3");
            spriteBG4.Create(1, @"Textures/Trial/LoadingBuy4");
            spriteBG5.Create(1, @"Textures/Trial/LoadingBuy5");

            spriteLoadingText.Create(2, @"Textures/Loading_Text");

            spriteProgress.Create(1, @"Textures/Progress");
            spriteBarProgress.Create(1, @"Textures/ProgressBar");
        }

        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            FrameworkCore.RenderContext.ClearScene2DLayer(false);
        }

        /// <summary>
        /// Lays the screen out against a 1920×1080 reference. At 1280×720 the scale is 0.667, so
        /// "now loading" lands at (180, 93) with size 222×38. "Press to continue", also shrunk by
        /// ratioPillars 0.8, lands at (494, 590) with size 348×40.
        /// </summary>
        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            float width = 1920;
            float height = 1080;

            Vector2 scale = new Vector2(newRect.Width / width, newRect.Height / height);
            float ratioPillars = 0.8f;

            float logoRatio   = newRect.Width / width;

            loadingSprite.ScreenSize  = new Vector2(newRect.Width, newRect.Height);
            loadingSprite1.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite2.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite3.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite4.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite5.ScreenSize = new Vector2(newRect.Width, newRect.Height);

            // Every resize resets the alphas so that slide 1 is fully opaque and all other
            // backgrounds are transparent.
            loadingSprite.Alpha = 0;
            loadingSprite1.Alpha = 255;
            loadingSprite2.Alpha = 0;
            loadingSprite3.Alpha = 0;
            loadingSprite4.Alpha = 0;
            loadingSprite5.Alpha = 0;

            spriteObjNowLoading.ScreenRectangle = new Rectangle((int)(270 * scale.X), (int)(140 * scale.Y), (int)(333 * logoRatio), (int)(57 * logoRatio));
            spriteObjPressToContinue.ScreenRectangle = new Rectangle((int)(742 * scale.X), (int)(885 * scale.Y), (int)(653 * logoRatio * ratioPillars), (int)(76 * logoRatio * ratioPillars));

            progressSprite.ScreenPosition = new Vector2(0.37f * newRect.Width, 0.79f * newRect.Height);
            progressSprite.ScreenSize = new Vector2(FrameworkCore.ViewWidth * 0.3f, FrameworkCore.ViewHeight * 0.1f);
            progressBarSprite.ScreenPosition = new Vector2(0.38f * newRect.Width, 0.84f * newRect.Height);
            // The bar starts with zero width; Update sets its width from the load progress.
            progressBarSprite.ScreenSize = new Vector2(0.0f, FrameworkCore.ViewHeight * 0.019f);

        }

        /// <summary>
        /// Updates the loading screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Once loading completes, each update raises the general background by one alpha step
            // and lowers every slide by one. The full swap takes up to 255 updates, about 4.25 s
            // at 60 fps.
            if (loadingComplete)
            {
                if (loadingSprite.Alpha < 255) loadingSprite.Alpha += 1;
                else loadingSprite.Alpha = 255;

                if (loadingSprite1.Alpha > 0) loadingSprite1.Alpha -= 1;
                else loadingSprite1.Alpha = 0;

                if (loadingSprite2.Alpha > 0) loadingSprite2.Alpha -= 1;
                else loadingSprite2.Alpha = 0;

                if (loadingSprite3.Alpha > 0) loadingSprite3.Alpha -= 1;
                else loadingSprite3.Alpha = 0;

                if (loadingSprite4.Alpha > 0) loadingSprite4.Alpha -= 1;
                else loadingSprite4.Alpha = 0;

                if (loadingSprite5.Alpha > 0) loadingSprite5.Alpha -= 1;
                else loadingSprite5.Alpha = 0;
            }
            else
            {
                // Milliseconds is only the millisecond part of the frame's elapsed time, converted
                // here to seconds.
                elapsed += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                // After a 5 s hold, the current slide fades out while the next fades in, one alpha
                // step per update. When the incoming slide hits 255, transitionComplete is set.
                // The next update then advances currentBuyScreen, wrapping 5 back to 1, and zeroes
                // elapsed to start a new hold. At 60 fps each cycle is 5 s of hold plus about 4.25
                // s of fade.
                if (elapsed > 5)
                {

                    if (transitionComplete)
                    {
                        transitionComplete = false;
                        currentBuyScreen++;
                        if (currentBuyScreen > 5) currentBuyScreen = 1;
                        elapsed = 0;

                    }
                    else
                    switch (currentBuyScreen)
                    {
                        // Slide 1 → 2. Each case fades out the current slide and fades in the next
                        // one.
                        case 1:
                            if (loadingSprite1.Alpha > 0) loadingSprite1.Alpha -= 1;
                            else loadingSprite1.Alpha = 0;

                            if (loadingSprite2.Alpha < 255) loadingSprite2.Alpha += 1;
                            else loadingSprite2.Alpha = 255;
                            if (loadingSprite2.Alpha == 255) transitionComplete = true;
                            break;
                        case 2:
                            
                            if (loadingSprite2.Alpha > 0) loadingSprite2.Alpha -= 1;
                            else loadingSprite2.Alpha = 0;
                            

                            if (loadingSprite3.Alpha < 255) loadingSprite3.Alpha += 1;
                            else loadingSprite3.Alpha = 255;
                            if (loadingSprite3.Alpha == 255) transitionComplete = true;
                            break;
                        case 3:


                            if (loadingSprite3.Alpha > 0) loadingSprite3.Alpha -= 1;
                            else loadingSprite3.Alpha = 0;


                            if (loadingSprite4.Alpha < 255) loadingSprite4.Alpha += 1;
                            else loadingSprite4.Alpha = 255;
                            if (loadingSprite4.Alpha == 255) transitionComplete = true;
                            break;
                        case 4:

                            if (loadingSprite4.Alpha > 0) loadingSprite4.Alpha -= 1;
                            else loadingSprite4.Alpha = 0;


                            if (loadingSprite5.Alpha < 255) loadingSprite5.Alpha += 1;
                            else loadingSprite5.Alpha = 255;
                            if (loadingSprite5.Alpha == 255) transitionComplete = true;
                            break;
                        // Slide 5 → 1 closes the loop, so slide 1 is opaque again for the next
                        // round.
                        case 5:

                            if (loadingSprite5.Alpha > 0) loadingSprite5.Alpha -= 1;
                            else loadingSprite5.Alpha = 0;


                            if (loadingSprite1.Alpha < 255) loadingSprite1.Alpha += 1;
                            else loadingSprite1.Alpha = 255;
                            if (loadingSprite1.Alpha == 255) transitionComplete = true;
                            break;

                        default:
                            break;
                    }


                }
            }
            
            // Passing false for coveredByOtherScreen keeps this screen transitioning even when it
            // is covered.
            base.Update(gameTime, otherScreenHasFocus, false);

            // The progress value is smoothed. A new LoadingProgressPercent is taken at once.
            // Otherwise the value gains ms/70000 per update, about 0.014 per second, until it
            // passes LoadingProgressNextPercent. Because the test is <=, it can end one step above
            // that value.
            if (lastProgressUpdate != SwarmGame.LoadingProgressPercent)
            {
                lastProgressUpdate = SwarmGame.LoadingProgressPercent;
                currentProgress = lastProgressUpdate;
            }
            else if (currentProgress <= SwarmGame.LoadingProgressNextPercent)
            {
                currentProgress += (gameTime.ElapsedGameTime.Milliseconds / 70000.0f);
            }
            
            if (!loadNextScreenGraphicsContent)
            {
                if (drawingWaitTime > 2.0f)
                {
                    drawingWaitTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    spriteObjNowLoading.Visible = true;
                    spriteObjPressToContinue.Visible = false;
                    
                    FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
                }
                else
                {
                    // The thread null check ensures the loader thread is started only once,
                    // however many updates run before loading ends.
                    drawingWaitTime = 0.0f;
                    if (thread == null)
                    {
                        thread = new Thread(new ThreadStart(StartThread));
                        thread.Start();
                    }

                    double totalSeconds = gameTime.TotalGameTime.TotalSeconds;
                    // Pulse of |sin(2.5·t)| with a floor of 0.1. The alpha therefore swings
                    // between 25 and 255, repeating about every 1.26 s.
                    float pulsate = Math.Abs((float)Math.Sin(totalSeconds * 2.5f));

                    if (pulsate < 0.1f)
                    {
                        pulsate = 0.1f;
                    }

                    spriteObjNowLoading.Alpha = (byte)(pulsate * 255.0f);
                }

                // Bar width is 28% of the view width times the progress, so at a width of 1280 and
                // progress 0.5 the bar is about 179 px wide.
                progressBarSprite.ScreenSize = new Vector2(FrameworkCore.ViewWidth * 0.28f * currentProgress, FrameworkCore.ViewHeight * 0.02f);
            }
            else
            {
                // Once loading is done, the progress bar is hidden and the "press to continue"
                // text pulses the same way "now loading" did.
                progressSprite.Visible = false;
                progressBarSprite.Visible = false;

                double totalSeconds = gameTime.TotalGameTime.TotalSeconds;
                float pulsate = Math.Abs((float)Math.Sin(totalSeconds * 2.5f));

                if (pulsate < 0.1f)
                {
                    pulsate = 0.1f;
                }

                spriteObjPressToContinue.Alpha = (byte)(pulsate * 255.0f);
            }
            


            // When the exit transition has fully hidden this screen, the loaded NextScreen is
            // added. Reaching Hidden with no NextScreen set is treated as an error.
            if (ScreenState == ScreenState.Hidden)
            {
                if (NextScreen == null)
                    throw new InvalidOperationException("Cannot jump to screen. Not set a next screen");

                FrameworkCore.ScreenManager.AddScreen(this.NextScreen, false);
            }
        }

        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (TransitionPosition > 0)
            {
                // The back buffer is darkened while the screen transitions, and not at all once
                // the transition is done.
                FrameworkCore.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
            else if (TransitionPosition <= 0)
            {
                FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
            }
        }

        /// <summary>
        /// Handles input for background screen..
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            SwarmData.Input.InputComponent inputData = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // Input is ignored until the worker thread has finished loading.
            if (loadNextScreenGraphicsContent)
            {
                // Accepts A, Start or Space. Enter counts only while neither Alt key is held.
                if (inputData.IsStrokeControlPad(SwarmData.Input.ControlPad.A) ||
                    inputData.IsStrokeControlPad(SwarmData.Input.ControlPad.Start) ||
                    inputData.IsStrokeKey(Keys.Space) ||
                    (!inputData.IsPressKey(Keys.LeftAlt) && !inputData.IsPressKey(Keys.RightAlt) && inputData.IsStrokeKey(Keys.Enter)))
                {
                
                    // Unpauses the game, stops all sounds including the intro music, and starts
                    // the exit transition. Update then adds NextScreen once this screen is hidden.
                    SwarmGame.PauseGame = false;


                    GameSound.StopAll();
                    SwarmGame.IsPlayingIntroMusic = false;
                    this.ExitScreen();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It loads NextScreen's content, then sets the flags and sprite
        /// visibility that Update and HandleInput read on the game thread.
        /// loadNextScreenGraphicsContent is set only after LoadContent returns, so the player
        /// cannot continue before the content exists.
        /// </summary>
        void StartThread()
        {
            NextScreen.LoadContent();

            loadNextScreenGraphicsContent = true;

            spriteObjNowLoading.Visible = false;
            spriteObjPressToContinue.Visible = true;
            
            loadingComplete = true;
        }

    }
}
