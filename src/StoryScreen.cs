/*
 * Plays the opening story as six full-screen pictures shown one after another while the main menu
 * song plays. Update drives a stage counter from 0 to 6. Each stage first waits three seconds,
 * then moves byte alpha values one step per call, fading the previous picture out while the next
 * fades in, and marks the stage done when the target is reached. After the last picture has faded
 * out the screen exits, and while it transitions off, Update adds NextScreen to the screen
 * manager, so NextScreen must be set beforehand. Any game pad use skips the sequence.
 */
namespace Swarm
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.IO;

    using SwarmData;
    using SwarmData.Screen;
    using SwarmData.GameObject;
    using SwarmData.Helper;

    public class StoryScreen : GameMenuScreen
    {
        /// <summary>
        /// Seconds counted since the current stage started. It keeps growing through the fade, so
        /// once it passes 3, every Update steps the fade.
        /// </summary>
        float elapsed = 0f;
        /// <summary>
        /// Stage index from 0 to 6, used by the switch in Update; reaching 7 ends the story.
        /// </summary>
        int currentStage = 0;
        GameSceneNode refScene2DRoot;

        GameSprite2D spriteBG1;
        GameSprite2D spriteBG2;
        GameSprite2D spriteBG3;
        GameSprite2D spriteBG4;
        GameSprite2D spriteBG5;
        GameSprite2D spriteBG6;

        /// <summary>
        /// Handles returned by AddSprite; their Alpha bytes are what Update fades.
        /// </summary>
        Sprite2DObject loadingSprite1;
        Sprite2DObject loadingSprite2;
        Sprite2DObject loadingSprite3;
        Sprite2DObject loadingSprite4;
        Sprite2DObject loadingSprite5;
        Sprite2DObject loadingSprite6;

        /// <summary>
        /// When true, Update skips the timed stages and only fades every picture toward zero.
        /// </summary>
        bool loadingComplete = false;
        /// <summary>
        /// Set when the current stage's fade reaches its target, and cleared when the stage counter
        /// advances on the next Update past the three-second wait.
        /// </summary>
        bool transitionComplete = false;

        /// <summary>
        /// Any non-empty value lengthens the exit transition from 0.2 to 0.5 seconds; this class
        /// reads the string for nothing else.
        /// </summary>
        public string LoadLevel = "";

        public StoryScreen()
            : base()
        {
            // The screen itself gets no fade-in; its exit takes 0.2 seconds unless Update
            // lengthens it for a level load.
            TransitionOnTime	= TimeSpan.FromSeconds(0.0f);
			TransitionOffTime	= TimeSpan.FromSeconds(0.2f);

            spriteBG1 = new GameSprite2D();
            spriteBG2 = new GameSprite2D();
            spriteBG3 = new GameSprite2D();
            spriteBG4 = new GameSprite2D();
            spriteBG5 = new GameSprite2D();
            spriteBG6 = new GameSprite2D();
        }

        /// <summary>
        /// Creates one 2D scene layer, hangs the six sprite nodes under its root in story order and
        /// stretches each picture to the current view size.
        /// </summary>
        public override void InitializeScreen()
        {
            FrameworkCore.RenderContext.CreateScene2DLayer(1);
            refScene2DRoot = FrameworkCore.Scene2DLayers[0];

            refScene2DRoot.AddChild(spriteBG1);
            refScene2DRoot.AddChild(spriteBG2);
            refScene2DRoot.AddChild(spriteBG3);
            refScene2DRoot.AddChild(spriteBG4);
            refScene2DRoot.AddChild(spriteBG5);
            refScene2DRoot.AddChild(spriteBG6);

            // The object returned by AddSprite is kept so that Update and OnSize can change its
            // Alpha and ScreenSize directly.
            loadingSprite1 = spriteBG1.AddSprite(0, "Loading screen1");
            loadingSprite2 = spriteBG2.AddSprite(0, "Loading screen2");
            loadingSprite3 = spriteBG3.AddSprite(0, "Loading screen3");
            loadingSprite4 = spriteBG4.AddSprite(0, "Loading screen4");
            loadingSprite5 = spriteBG5.AddSprite(0, "Loading screen5");
            loadingSprite6 = spriteBG6.AddSprite(0, "Loading screen6");

            loadingSprite1.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite2.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite3.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite4.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite5.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            loadingSprite6.ScreenSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);

            base.OnSize();
        }

        /// <summary>
        /// Requests the full 255 fade to black as the screen is finalized.
        /// </summary>
        public override void FinalizeScreen()
        {
            FrameworkCore.ScreenManager.FadeBackBufferToBlack(255);
        }

        /// <summary>
        /// Loads the six story textures in the same order as the sprite nodes, so StoryN pairs with
        /// loadingSpriteN. It then starts the menu song and records in
        /// SwarmGame.IsPlayingIntroMusic that the song is playing.
        /// </summary>
        public override void LoadContent()
        {
            spriteBG1.Create(1, "Textures/Story/Story1");
            spriteBG2.Create(1, "Textures/Story/Story2");
            spriteBG3.Create(1, "Textures/Story/Story3");
            spriteBG4.Create(1, "Textures/Story/Story4");
            spriteBG5.Create(1, "Textures/Story/Story5");
            spriteBG6.Create(1, "Textures/Story/Story6");
            GameSound.Play(SoundTrack.MainMenuSong);
            SwarmGame.IsPlayingIntroMusic = true;
        }

        public override void UnloadContent()
        {
            // Clears the 2D scene layer built in InitializeScreen.
            FrameworkCore.RenderContext.ClearScene2DLayer(false);
        }

        /// <summary>
        /// Resizes every picture to the new rectangle and resets all alphas to 0. A resize during
        /// the story therefore blanks the screen, and unless the stage had already finished, the
        /// current stage's incoming picture fades in again from transparent.
        /// </summary>
        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            loadingSprite1.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite2.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite3.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite4.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite5.ScreenSize = new Vector2(newRect.Width, newRect.Height);
            loadingSprite6.ScreenSize = new Vector2(newRect.Width, newRect.Height);

            loadingSprite1.Alpha = 0;
            loadingSprite2.Alpha = 0;
            loadingSprite3.Alpha = 0;
            loadingSprite4.Alpha = 0;
            loadingSprite5.Alpha = 0;
            loadingSprite6.Alpha = 0;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Once loadingComplete is set, every picture fades out by one step per Update,
            // whatever the stage. Each else branch clamps at 0, because subtracting 1 from a byte
            // at 0 would wrap it to 255.
            if(loadingComplete == true)
            {
                if (loadingSprite1.Alpha > 0)
                {
                    loadingSprite1.Alpha -= 1;
                }
                else
                {
                    loadingSprite1.Alpha = 0;
                }

                if (loadingSprite2.Alpha > 0)
                {
                    loadingSprite2.Alpha -= 1;
                }
                else
                {
                    loadingSprite2.Alpha = 0;
                }

                if (loadingSprite3.Alpha > 0)
                {
                    loadingSprite3.Alpha -= 1;
                }
                else
                {
                    loadingSprite3.Alpha = 0;
                }

                if (loadingSprite4.Alpha > 0)
                {
                    loadingSprite4.Alpha -= 1;
                }
                else
                {
                    loadingSprite4.Alpha = 0;
                }

                if (loadingSprite5.Alpha > 0)
                {
                    loadingSprite5.Alpha -= 1;
                }
                else
                {
                    loadingSprite5.Alpha = 0;
                }

                if (loadingSprite6.Alpha > 0)
                {
                    loadingSprite6.Alpha -= 1;
                }
                else
                {
                    loadingSprite6.Alpha = 0;
                }
            }
            else
            {
                elapsed += gameTime.ElapsedGameTime.Milliseconds / 1000f;
                // Nothing fades until more than 3 seconds have passed in this stage. At 60 updates
                // a second, a stage is about 3 s of holding plus 255 updates (roughly 4.25 s) of
                // fading, so the seven stages take close to 51 seconds.
                if (elapsed > 3f)
                {
                    // The stage finished on an earlier Update, so move to the next stage and
                    // restart the timer. The finished picture then holds for 3 seconds before the
                    // next crossfade begins.
                    if(transitionComplete == true)
                    {
                        transitionComplete = false;
                        elapsed = 0f;

                        currentStage++;

                        // Stage 6 fades the last picture out, so advancing past it to 7 ends the
                        // story.
                        if (currentStage > 6)
                        {
                            if (LoadLevel.Length > 0)
                            {
                                TransitionOffTime = TimeSpan.FromSeconds(0.5f);
                            }

                            ExitScreen();
                        }
                    }
                    else
                    {
                        switch (currentStage)
                        {
                            case 0:
                                // Stage 0 only fades the first picture in, from transparent to
                                // opaque in 255 steps.
                                if (loadingSprite1.Alpha < 255)
                                {
                                    loadingSprite1.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite1.Alpha = 255;
                                }

                                if (loadingSprite1.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            case 1:

                                // Stages 1 to 5 crossfade: the outgoing picture loses one step
                                // while the incoming one gains one. Both start at opposite ends of
                                // the 0 to 255 range, so they reach 0 and 255 on the same Update,
                                // and completion is judged on the incoming picture. The else
                                // branches clamp so the byte never wraps.
                                if (loadingSprite1.Alpha > 0)
                                {
                                    loadingSprite1.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite1.Alpha = 0;
                                }

                                if (loadingSprite2.Alpha < 255)
                                {
                                    loadingSprite2.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite2.Alpha = 255;
                                }

                                if (loadingSprite2.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            case 2:
                                if (loadingSprite2.Alpha > 0)
                                {
                                    loadingSprite2.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite2.Alpha = 0;
                                }

                                if (loadingSprite3.Alpha < 255)
                                {
                                    loadingSprite3.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite3.Alpha = 255;
                                }

                                if (loadingSprite3.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            case 3:
                                if (loadingSprite3.Alpha > 0)
                                {
                                    loadingSprite3.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite3.Alpha = 0;
                                }

                                if (loadingSprite4.Alpha < 255)
                                {
                                    loadingSprite4.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite4.Alpha = 255;
                                }

                                if (loadingSprite4.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            case 4:
                                if (loadingSprite4.Alpha > 0)
                                {
                                    loadingSprite4.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite4.Alpha = 0;
                                }

                                if (loadingSprite5.Alpha < 255)
                                {
                                    loadingSprite5.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite5.Alpha = 255;
                                }

                                if (loadingSprite5.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            case 5:
                                if (loadingSprite5.Alpha > 0)
                                {
                                    loadingSprite5.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite5.Alpha = 0;
                                }

                                if (loadingSprite6.Alpha < 255)
                                {
                                    loadingSprite6.Alpha += 1;
                                }
                                else
                                {
                                    loadingSprite6.Alpha = 255;
                                }

                                if (loadingSprite6.Alpha == 255)
                                {
                                    transitionComplete = true;
                                }
                                break;
                            // The last stage has no successor, so completion is judged on picture
                            // six reaching 0 instead of 255.
                            case 6:
                                if (loadingSprite6.Alpha > 0)
                                {
                                    loadingSprite6.Alpha -= 1;
                                }
                                else
                                {
                                    loadingSprite6.Alpha = 0;
                                }

                                if (loadingSprite6.Alpha == 0)
                                {
                                    transitionComplete = true;
                                }
                                break;
                        }

                    }
                }
            }

            // Update the base.
            base.Update(gameTime, otherScreenHasFocus, false);


            // While this screen transitions off, it adds NextScreen to the screen manager.
            // NextScreen must be set before the story ends or is skipped, or this throws.
            if (ScreenState == ScreenState.TransitionOff)
            {
                if (this.NextScreen == null)
                {
                    throw new InvalidOperationException("Cannot jump to screen. Not set a next screen");
                }

                FrameworkCore.ScreenManager.AddScreen(this.NextScreen, true);
            }
        }

        /// <summary>
        /// While transitioning, with TransitionPosition above 0, the fade argument is 255 minus
        /// TransitionAlpha; once the screen is fully on, it passes 0.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if(TransitionPosition > 0)
            {
                FrameworkCore.ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
            }
            else if(TransitionPosition <= 0)
            {
                FrameworkCore.ScreenManager.FadeBackBufferToBlack(0);
            }
        }

        /// <summary>
        /// Any game pad use skips the story: the detected pad is stored for the game and IsExiting
        /// is set, whatever stage is playing.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            if (DetectGamePadUsed())
            {
                SwarmGame.GamePadUsed = gamePadUsed;
                IsExiting = true;
            }
        }

    }
}
