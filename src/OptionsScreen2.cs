/*
 * Edits audio levels, difficulty and inverted look in a two-level menu. Vertical focus picks one
 * of five rows. Selecting a slider row enters editing mode (isActive), in which horizontal
 * movement changes that row's value and vertical movement is pinned; selecting again leaves that
 * mode. The menu callbacks only change the int fields. Update turns changed volume steps into 0-1
 * levels on SwarmGame.scores and the sound manager, and eases the highlight line toward the
 * focused row, which Draw renders scaled from a 1920x1080 layout. Confirming outside editing mode
 * flags the game for saving, raises Accepted and closes the screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData;

namespace Swarm
{
    internal class OptionsScreen2 : GameMenuScreen
    {
        #region Fields

        private Texture2D backgroundTexture;
        private Texture2D sliderTexture;
        private Texture2D checkTexture;
        private Texture2D lineTexture;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Index of the focused row: 0 music, 1 effects, 2 voices, 3 difficulty, 4 inverted look.
        /// It indexes menuPositions, so it must stay within 0-4.
        /// </summary>
        private int currentFocus;
        private int lastFocus;

        /// <summary>
        /// Editing mode for the focused row; this is separate from the base IsActive property
        /// checked in HandleInput.
        /// </summary>
        bool isActive;

        /// <summary>
        /// Volume steps from 0 to 9, where the stored level is step / 9.
        /// </summary>
        private int musicSetting;
        private int sfxSetting;
        private int voicesSetting;
        /// <summary>
        /// Difficulty from 0 to 2; OnFocusEntry forces the horizontal index into that range.
        /// </summary>
        private int difficultySetting=1;

        /// <summary>
        /// Step values last pushed to the sound manager; Update compares against them so a volume
        /// is reapplied only when its step changed.
        /// </summary>
        private int lastMusicSetting;
        private int lastSfxSetting;
        private int lastVoiceSetting;
        
        /// <summary>
        /// Highlight line target for each row as X and Y position plus Z width, in 1920x1080 layout
        /// pixels, indexed by currentFocus.
        /// </summary>
        private Vector3[] menuPositions = { new Vector3(425.0f, 285.0f, 386.0f), new Vector3(482.0f, 416.0f, 324.0f), new Vector3(430.0f, 545.0f, 385.0f), 
                                              new Vector3(485.0f, 674.0f, 316.0f), new Vector3(398.0f, 803.0f, 416.0f)};

        /// <summary>
        /// Layout-to-screen scale set in OnSize; a value of 1 means a 1920x1080 target.
        /// </summary>
        private float scaleX = 1.0f;
        private float scaleY = 1.0f;

        /// <summary>
        /// Current highlight line, using the same X, Y and width layout as menuPositions; Update
        /// moves it toward the focused entry.
        /// </summary>
        private Vector3 sliderPos = new Vector3(429.0f, 385.0f, 370.0f);

        private Vector2 musicPos = new Vector2(940, 346);
        private Vector2 sfxPos = new Vector2(940, 478);
        private Vector2 invertPos = new Vector2(926, 578);

        /// <summary>
        /// HandleInput ignores all input until more than 100 ms of game time have accumulated in
        /// elapsedTime.
        /// </summary>
        private bool timeElapsed;
        private float elapsedTime;

        /// <summary>
        /// Raised when the player confirms outside editing mode, just before the screen exits.
        /// </summary>
        public event EventHandler<EventArgs> Accepted;

        #endregion

        #region Initialization

        public OptionsScreen2()
        {
            verticalMenu = true;
            horizontalMenu = true;
            numVertical = 4;
            numHorizontal = 9;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);

            // Levels are 0-1 floats. Multiplying by 9 and truncating gives the step, so a stored
            // 0.5 shows as step 4; it is written back, as 4/9 ≈ 0.444, only if that step changes.
            musicSetting = (int)(SwarmGame.scores.MusicLevel * 9);
            sfxSetting = (int)(SwarmGame.scores.SFXLevel * 9);
            voicesSetting = (int)(SwarmGame.scores.VoiceLevel * 9);
            difficultySetting = SwarmGame.scores.Difficulty;

            // Matching the last values keeps Update from reapplying volumes on the first frame.
            lastVoiceSetting = voicesSetting;
            lastSfxSetting = sfxSetting;
            lastMusicSetting = musicSetting;

            
        }

        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/options2");
            sliderTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/slider2");
            checkTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/yaxischeck");
            lineTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/slider3");
            
        }

        /// <summary>
        /// Only the sprite batch made in LoadContent is disposed; the textures came from the shared
        /// FrameworkCore.ContentManager.
        /// </summary>
        public override void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        #endregion

        #region Handle Input

        public override void HandleInput(GameTime gameTime)
        {
            if (!timeElapsed)
            {
                // Adds the millisecond part of each frame's elapsed time, which is the whole frame
                // time for frames under a second; at about 16 ms per frame, input unlocks on the
                // seventh call (112 ms).
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds;
                if (elapsedTime > 100)
                {
                    timeElapsed = true;
                }

                return;
            }

            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            if (IsActive)
            {
                if (input.IsStrokeKey(Microsoft.Xna.Framework.Input.Keys.Enter) || input.IsStrokeKey(Microsoft.Xna.Framework.Input.Keys.Space) ||
                    input.IsStrokeControlPad(ControlPad.Accept) || input.IsStrokeControlPad(ControlPad.Click))
                {
                    // Accept while editing only leaves editing mode; accept outside editing mode
                    // saves and closes.
                    if (isActive)
                    {
                       
                        isActive = false;
                    }
                    else
                    {
                        SwarmGame.SaveGame = true;
                        if(Accepted!=null)
                            Accepted(this, EventArgs.Empty);
                        ExitScreen();
                    }
                }

                base.HandleInput(gameTime);
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            float currTime = gameTime.ElapsedGameTime.Milliseconds / 100.0f;

            sliderPos.X += (menuPositions[currentFocus].X - sliderPos.X) * currTime;
            sliderPos.Y += (menuPositions[currentFocus].Y - sliderPos.Y) * currTime;
            sliderPos.Z += (menuPositions[currentFocus].Z - sliderPos.Z) * currTime;

            // Once the line is within 1 pixel in both X and Y, it counts as having arrived at the
            // focused row.
            if ((menuPositions[currentFocus].X - sliderPos.X >= -1 && menuPositions[currentFocus].X - sliderPos.X <= 1)
                && (menuPositions[currentFocus].Y - sliderPos.Y >= -1 && menuPositions[currentFocus].Y - sliderPos.Y <= 1))
            {
                lastFocus = currentFocus;
            }

            // Volume changes apply immediately, so the new level is heard while still editing.
            if (lastMusicSetting != musicSetting)
            {
                SwarmGame.scores.MusicLevel = musicSetting / 9.0f;
                FrameworkCore.SoundManager.SetVolume(SoundCategory.Music.ToString(), SwarmGame.scores.MusicLevel);
                lastMusicSetting = musicSetting;
            }

            if (lastSfxSetting != sfxSetting)
            {
                SwarmGame.scores.SFXLevel = sfxSetting / 9.0f;
                FrameworkCore.SoundManager.SetVolume(SoundCategory.Effect.ToString(), SwarmGame.scores.SFXLevel);
                // Plays a sample effect so the new effects volume can be heard.
                GameSound.Play(SoundTrack.Sniper);
                lastSfxSetting = sfxSetting;
            }
            if (lastVoiceSetting != voicesSetting)
            {
                SwarmGame.scores.VoiceLevel = voicesSetting / 9.0f;
                FrameworkCore.SoundManager.SetVolume(SoundCategory.Voices.ToString(), SwarmGame.scores.VoiceLevel);
                lastVoiceSetting = voicesSetting;
            }
            
            // Difficulty is written every frame, with no change check.
            SwarmGame.scores.Difficulty = difficultySetting;

            // coveredByOtherScreen is passed as false, so the base update never treats this screen
            // as covered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;

            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            // Fade the popup alpha during transitions.
            byte fade = TransitionAlpha;
            
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // The background is tinted grey by fade with opaque alpha, so during transitions it
            // darkens toward black rather than turning see-through.
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            // Pixel spacing between volume steps at the current scale; at scaleX 1, step 0 sits at
            // x 940 and each step adds about 58 px.
            float distance = 58.333332f * scaleX;

            Rectangle musicPos = new Rectangle((int)(940 * scaleX + distance * musicSetting), (int)(259 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle sfxPos = new Rectangle((int)(940 * scaleX + distance * sfxSetting), (int)(390 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle voicesPos = new Rectangle((int)(940 * scaleX + distance * voicesSetting), (int)(519 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            // Difficulty steps are 4.5 volume steps apart, so difficulty 0, 1 and 2 sit about 0,
            // 262 and 525 px right of the track start, the same span as volume step 9.
            Rectangle difficultyPos = new Rectangle((int)(940 * scaleX + 4.5f * distance * difficultySetting), (int)(648 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle invertPos = new Rectangle((int)(926 * scaleX), (int)(747 * scaleY), (int)(90 * scaleX), (int)(90 * scaleY));
            
            // The knob of the row being edited is drawn red; every other knob is tinted grey by
            // fade.
            if (isActive && currentFocus == 0)
                spriteBatch.Draw(sliderTexture, musicPos, new Color(fade, 0, 0));
            else
                spriteBatch.Draw(sliderTexture, musicPos, new Color(fade, fade, fade));

            if (isActive && currentFocus == 1)
                spriteBatch.Draw(sliderTexture, sfxPos, new Color(fade, 0, 0));
            else
                spriteBatch.Draw(sliderTexture, sfxPos, new Color(fade, fade, fade));

            if (isActive && currentFocus == 2)
                spriteBatch.Draw(sliderTexture, voicesPos, new Color(fade, 0, 0));
            else
                spriteBatch.Draw(sliderTexture, voicesPos, new Color(fade, fade, fade));

            if (isActive && currentFocus == 3)
                spriteBatch.Draw(sliderTexture, difficultyPos, new Color(fade, 0, 0));
            else
                spriteBatch.Draw(sliderTexture, difficultyPos, new Color(fade, fade, fade));

            
            // The check mark is drawn only while inverted look is on.
            if (SwarmGame.scores.InvertY)
            {
                spriteBatch.Draw(checkTexture, invertPos, new Color(fade, fade, fade));
            }

            // The highlight line is hidden while editing, when the red knob marks the edited row
            // instead.
            if (!isActive)
            {
                Rectangle linePos = new Rectangle((int)(sliderPos.X * scaleX), (int)(sliderPos.Y * scaleY), (int)(sliderPos.Z * scaleX), (int)(10 * scaleY));

                spriteBatch.Draw(lineTexture, linePos, new Color(fade, fade, fade));
            }

            spriteBatch.End();
        }

        #endregion

        #region Events

        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Only the input recorded as SwarmGame.GamePadUsed can select; events from other
            // inputs are ignored.
            if (inputIndex != (int)SwarmGame.GamePadUsed)
            {
                return;
            }

            GameSound.Play(SoundTrack.Select);

            // Each selection toggles editing mode on or off for the focused row.
            isActive = !isActive;
            // The inverted look row acts as a toggle, not a slider: it flips InvertY and drops
            // straight back out of editing mode.
            if (currentFocus == 4 && isActive)
            {
                SwarmGame.scores.InvertY = !SwarmGame.scores.InvertY;
                isActive = false;
                return;
            }
            
            if (isActive)
            {
                
                if (currentFocus == 0)
                {
                    horizontalEntryIndex = musicSetting;
                }
                else if (currentFocus == 1)
                {
                    horizontalEntryIndex = sfxSetting;
                }
                else if (currentFocus == 2)
                {
                    horizontalEntryIndex = voicesSetting;
                }
                else if (currentFocus == 3)
                {
                    horizontalEntryIndex = difficultySetting;
                }
                else if (currentFocus == 4)
                {
                    if (!SwarmGame.scores.InvertY)
                    {
                        horizontalEntryIndex = 0;
                    }
                    else
                    {
                        horizontalEntryIndex = 1;
                    }
                }

                // Every input gets the horizontal index of the current value, so horizontal
                // movement starts from the value shown rather than from wherever the index was
                // left.
                for (int i = 0; i < InputCount; i++)
                {
                    SetHorizontalEntryIndex(i, horizontalEntryIndex);
                }
            }
        }

        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            if (inputIndex != (int)SwarmGame.GamePadUsed)
            {
                return;
            }

            // While editing, the horizontal index becomes the focused row's value.
            if (isActive)
            {
                
                if (currentFocus == 0)
                {
                    musicSetting = horizontalEntryIndex;
                }
                else if (currentFocus == 1)
                {
                    sfxSetting = horizontalEntryIndex;
                }
                else if (currentFocus == 2)
                {
                    voicesSetting = horizontalEntryIndex;
                }
                else if (currentFocus == 3)
                {
                    // Keeps difficulty within 0-2: index 3 becomes 0 and any index above 3 becomes
                    // 2, and every input's horizontal index is reset to match so the next step
                    // starts from the corrected value.
                    if (horizontalEntryIndex == 3)
                    {
                        horizontalEntryIndex = 0;
                        for (int i = 0; i < InputCount; i++)
                        {
                            SetHorizontalEntryIndex(i, horizontalEntryIndex);
                        }
                    }
                    else if (horizontalEntryIndex > 3)
                    {
                        horizontalEntryIndex = 2;
                        for (int i = 0; i < InputCount; i++)
                        {
                            SetHorizontalEntryIndex(i, horizontalEntryIndex);
                        }
                    }

                    GameSound.Play(SoundTrack.Select);
                    difficultySetting = horizontalEntryIndex;
                }
                else if (currentFocus == 4)
                {
                    SwarmGame.scores.InvertY = !SwarmGame.scores.InvertY;
                }
                

                // Vertical movement is undone while editing: every input's vertical index is put
                // back on the focused row, so up and down cannot leave it.
                verticalEntryIndex = currentFocus;

                for (int i = 0; i < InputCount; i++)
                {
                    SetVerticalEntryIndex(i, verticalEntryIndex);
                }
            }
            else
            {
                // Outside editing mode the vertical index moves focus, and Update then slides the
                // highlight line to the new row.
                lastFocus = currentFocus;
                currentFocus = verticalEntryIndex;

                GameSound.Play(SoundTrack.BttnHighLight);
            }
        }

        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);
            // Scale is relative to the 1920x1080 layout; for example, a 1280x720 area gives about
            // 0.667 on both axes.
            scaleX = newRect.Width / 1920.0f;
            scaleY = newRect.Height / 1080.0f;
        }

        public override void InitializeScreen()
        {
            // Sizing runs before the base initialization.
            OnSize();
            base.InitializeScreen();
        }

        #endregion
    }
}
