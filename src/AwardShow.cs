/*
 * Pops up an award over a paused game. Loading the screen stops a follow camera walking, sets
 * SwarmGame.PauseGame, plays a sound and loads the picture chosen by the award ID. Each Update
 * adds the frame time to elapsedTime and grows currentScale from 0 to 1 over half a second. Draw
 * uses that scale for both a centred square picture and the player's gamer tag drawn on top. After
 * five seconds, or on A or Right once half a second has passed, the screen clears PauseGame and
 * calls ExitScreen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData.Camera;

namespace Swarm
{
    /// <summary>
    /// The award screen pauses the game and shows an unlocked award
    /// together with the player's gamer tag.
    /// </summary>
    class AwardShow : GameMenuScreen2
    {
        #region Fields

        SpriteFont messageFont;
        Texture2D backgroundTexture;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Factors set by OnSize relative to a 1920 by 1080 base.
        /// </summary>
        float scaleX = 1.0f;
        float scaleY = 1.0f;
        /// <summary>
        /// Seconds summed from each Update's frame time. It gates input and triggers the automatic
        /// close.
        /// </summary>
        float elapsedTime = 0;

        int awardID;
        /// <summary>
        /// Grow factor for both the picture and the text, kept between 0 and 1 by Update. At 0 both
        /// are drawn with zero size.
        /// </summary>
        float currentScale = 0;
        /// <summary>
        /// Base text scale for the gamer tag. Draw multiplies it by currentScale and the viewport
        /// ratios.
        /// </summary>
        float textScale = 2.7f;

        /// <summary>
        /// Set in LoadContent. Update grows the picture only once this is true.
        /// </summary>
        bool loadingAward = false;
        string gamerTag = "";
        bool playVictory;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public AwardShow(int award, bool PlayVictory)
        {
            playVictory = PlayVictory;
            awardID = award;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }


        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            // A follow camera is told to stop walking while the award shows. Other camera types
            // are left as they are.
            if (FrameworkCore.CurrentCamera.FirstCamera is FollowCamera)
            {
                FollowCamera cam = (FollowCamera)FrameworkCore.CurrentCamera.FirstCamera;
                cam.Walk(false);
            }

            loadingAward = true;

            // Pausing starts here. Both close paths, in HandleInput and Update, clear it again.
            SwarmGame.PauseGame = true;

            if (playVictory)
            {
                // Only the victory sound's return value is kept, in SwarmGame.cueAwards.
                SwarmGame.cueAwards = GameSound.Play(SoundTrack.MissionClear);
            }
            else
            {
                GameSound.Play(SoundTrack.MenuSelected);
            }

            messageFont = FrameworkCore.FontManager.CreateFont("MessageFont", "Font/GameFont");
            gamerTag = SwarmGame.GetGamerTag();

            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            string path = "";

            // awardID must be 0 through 11 to select a picture. The constructor does not check it.
            switch (awardID)
			{
    			case 0: path = "textures/awards/killingxbugs"; break; 
    			case 1: path = "textures/awards/jumpingonbugs"; break; 
    			case 2: path = "textures/awards/unlockingshotgun"; break; 
    			case 3: path = "textures/awards/unlockingsmgs"; break; 
    			case 4: path = "textures/awards/unlockingsniper"; break; 
    			case 5: path = "textures/awards/50xcombo"; break; 
    			case 6: path = "textures/awards/100xcombo"; break; 
    			case 7: path = "textures/awards/unlockingrocketlauncher"; break; 
    			case 8: path = "textures/awards/unlockingminigun"; break;        
                case 9: path = "textures/awards/unlockinghammerhead"; break;
                case 10: path = "textures/awards/scoringxpoints"; break;
                case 11: path = "textures/awards/completingalllevels"; break;
			}

            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>(path);
        }


        /// <summary>
        /// Unload graphics content used by the screen.
        /// </summary>
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        #endregion

        #region Handle Input


        /// <summary>
        /// Responds to user input, closing the screen.
        /// </summary>
        public override void HandleInput(GameTime gameTime)
        {
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // Presses are ignored until more than half a second has built up in elapsedTime.
            if (elapsedTime > 0.5f && (input.IsStrokeControlPad(ControlPad.A) || input.IsStrokeControlPad(ControlPad.Right)))
            {
                GameSound.Play(SoundTrack.Select);

                SwarmGame.PauseGame = false;


                ExitScreen();
            }

            base.HandleInput(gameTime);
        }


        #endregion

        #region Update and Draw


        /// <summary>
        /// Updates the screen, growing the award and closing it after a while.
        /// This overridden method does not pass along the coveredByOtherScreen
        /// flag when calling the base.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // Milliseconds is the millisecond part of the frame's TimeSpan, divided by 1000 to
            // give seconds.
            elapsedTime += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            // Closes on its own once more than five seconds have built up, whether or not a button
            // was pressed.
            if (elapsedTime > 5f)
            {
                SwarmGame.PauseGame = false;

                ExitScreen();
            }

            if (loadingAward && currentScale <= 1f)
            {
                // Adding milliseconds divided by 500 grows the scale to 1 in half a second. At 16
                // ms a frame that is 0.032 per frame, about 31 frames.
                currentScale += gameTime.ElapsedGameTime.Milliseconds / 500.0f;
            }

            // The last step can overshoot, for example 0.992 + 0.032 = 1.024, so the clamp holds
            // the scale at 1.
            if (currentScale < 0)
            {
                currentScale = 0.0f;
            }
            else if (currentScale > 1.0f)
            {
                currentScale = 1.0f;
            }

            base.Update(gameTime, otherScreenHasFocus, false);
        }


        /// <summary>
        /// Draws the award screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Fade the award screen on and off
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;

            // A square whose side is the viewport height times currentScale, centred on screen.
            // For 1280 by 720 at scale 0.5, the side is 360 and the corner is at (460, 180).
            Rectangle fullscreen = new Rectangle((int)((viewport.Width - viewport.Height * currentScale) / 2.0f),
                                                 (int)(viewport.Height / 2 - viewport.Height * currentScale / 2.0f),
                                                 (int)(viewport.Height * currentScale),
                                                 (int)(viewport.Height * currentScale));

            byte transitionalAlpha = TransitionAlpha;

            // Scales text against a 1920 by 1080 base. At 1280 by 720 both ratios are about 0.667,
            // so the full tag scale is 2.7 × 0.667 ≈ 1.8.
            Vector2 ratios = new Vector2(viewport.Width / 1920.0f, viewport.Height / 1080.0f);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(transitionalAlpha, transitionalAlpha, transitionalAlpha));

            spriteBatch.End();

            // The measured size includes every scale factor passed to DrawString, so subtracting
            // half of it centres the tag on messagePosition.
            Vector2 SizeofMessage = messageFont.MeasureString(gamerTag) * textScale * currentScale * ratios;

            // Centred horizontally, placed slightly above the vertical middle at 47.5 percent of
            // the height.
            Vector2 messagePosition = new Vector2(viewport.Width / 2, viewport.Height * 0.95f / 2);

            // Additive blending adds the tag's colour to the picture beneath it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            spriteBatch.DrawString(messageFont,
                                            gamerTag,
                                            messagePosition - (SizeofMessage / 2),
                                            new Color((byte)150, (byte)120, (byte)00, (byte)255),
                                            0,
                                            Vector2.Zero,
                                            textScale * currentScale * ratios,
                                            SpriteEffects.None,
                                            0);

            spriteBatch.End();

        }


        #endregion


        /// <summary>
        /// Selection needs no response. Closing is handled in HandleInput and Update.
        /// </summary>
        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
        }

        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);

            // For a 1280 by 720 rectangle, both factors come to about 0.667.
            scaleX = newRect.Width / 1920.0f;
            scaleY = newRect.Height / 1080.0f;
        }


        public override void InitializeScreen()
        {
            // Runs the base sizing before the base initialization.
            base.OnSize();
            base.InitializeScreen();
        }
    }
}
