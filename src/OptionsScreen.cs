/*
 * Options menu with five rows: music, effects and voice volume, difficulty and an inverted-look
 * toggle. Selecting a row switches it into an editing mode in which left and right change that
 * row's value while the vertical index stays pinned to the row. Enter, Space, A or B leave
 * editing, or, when not editing, flag the game for saving and start closing the screen. Update
 * pushes changed volumes to the sound manager and the shared settings and eases a highlight line
 * toward the focused row. Draw lays everything out in 1920×1080 units scaled by OnSize, and
 * unloading queues a new main menu screen.
 */
using System;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    class OptionsScreen : GameMenuScreen
    {
        Texture2D backgroundTexture;
        Texture2D sliderTexture;
        Texture2D checkTexture;
        Texture2D lineTexture;
        SpriteBatch spriteBatch;

        /// <summary>
        /// Focused row, 0 to 4: 0 music, 1 effects, 2 voices, 3 difficulty, 4 inverted look.
        /// </summary>
        int currentFocus = 0;
        /// <summary>
        /// Previous row; set when focus moves and again when the highlight line reaches the focused
        /// row.
        /// </summary>
        int lastFocus = 0;
        /// <summary>
        /// True while a row is being edited; separate from the base class's IsActive, which
        /// HandleInput checks first.
        /// </summary>
        bool isActive = false;

        /// <summary>
        /// Volume steps run from 0 to 9 and map to the stored 0–1 levels as step / 9.
        /// </summary>
        int musicSetting = 0;
        int sfxSetting = 0;
        int voicesSetting = 0;
        /// <summary>
        /// OnFocusEntry keeps difficulty at 0, 1 or 2.
        /// </summary>
        int difficultySetting = 1;

        /// <summary>
        /// Values last sent to the sound manager; Update compares against them so a volume is set
        /// only when its step changes.
        /// </summary>
        int lastMusicSetting = 0;
        int lastSfxSetting = 0;
        int lastVoiceSetting = 0;

        /// <summary>
        /// For each row, X and Y give the highlight line's top-left corner and Z its width, all in
        /// 1920×1080 units.
        /// </summary>
        Vector3[] menuPositions = { new Vector3( 425f, 285f, 386f), new Vector3( 482f, 416f, 324f),
                                    new Vector3( 430f, 545f, 385f), new Vector3( 485f, 674f, 316f),
                                    new Vector3( 398f, 803f, 416f) };

        float scaleX = 1f;
        float scaleY = 1f;

        /// <summary>
        /// Current highlight line position and width, eased toward menuPositions each Update; it
        /// starts away from row 0, so the line slides into place over the first frames.
        /// </summary>
        Vector3 sliderPos = new Vector3(377f, 340f, 386f);

        public OptionsScreen()
            : base()
        {
            verticalMenu = true;
            horizontalMenu = true;
            numVertical = 4;
            numHorizontal = 9;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            // Levels are truncated, not rounded: a stored 0.5 gives step (int)4.5 = 4, and if that
            // slider is later moved and brought back, the saved level becomes 4/9 ≈ 0.444.
            musicSetting = (int)(SwarmGame.scores.MusicLevel*9);
            sfxSetting = (int)(SwarmGame.scores.SFXLevel * 9);
            voicesSetting = (int)(SwarmGame.scores.VoiceLevel * 9);
            difficultySetting = SwarmGame.scores.Difficulty;
            // Seeding the last values with the loaded ones keeps Update from rewriting the volumes
            // on the first frame.
            lastVoiceSetting = voicesSetting;
            lastSfxSetting = sfxSetting;
            lastMusicSetting = musicSetting;

        }

        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(SwarmData.FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("textures/options");
            sliderTexture = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("textures/slider2");
            checkTexture = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("textures/yaxischeck");
            lineTexture = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("textures/slider3");
            
        }

        public override void UnloadContent()
        {
            // Leaving options always queues a fresh main menu screen when content is unloaded.
            SwarmData.FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            SwarmData.Input.InputComponent inputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            if (!IsActive) return;

            // B acts the same as A here: both leave editing mode, or, when not editing, flag the
            // game for saving and mark the screen as exiting.
            if (inputComponent.IsStrokeKey(Keys.Enter) || inputComponent.IsStrokeKey(Keys.Space) ||
                inputComponent.IsStrokeControlPad(ControlPad.A) || inputComponent.IsStrokeControlPad(ControlPad.B))
            {
                if (isActive)
                {
                    isActive = false;
                }
                else
                {
                    SwarmGame.SaveGame = true;
                    IsExiting = true;
                }
            }
            base.HandleInput(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Elapsed milliseconds over 100 is the fraction of the remaining gap closed this
            // frame: at 16 ms the line covers 16% of the distance, so it eases in over many
            // frames.
            float time = gameTime.ElapsedGameTime.Milliseconds / 100f;
            sliderPos.X += ((menuPositions[currentFocus].X - sliderPos.X) * time);
            sliderPos.Y += ((menuPositions[currentFocus].Y - sliderPos.Y) * time);
            sliderPos.Z += ((menuPositions[currentFocus].Z - sliderPos.Z) * time);
            // Arrival is tested on X and Y only, within 1 unit either way.
            if ((menuPositions[currentFocus].X - sliderPos.X) >= -1 && (menuPositions[currentFocus].X - sliderPos.X) <= 1 &&
                (menuPositions[currentFocus].Y - sliderPos.Y) >= -1 && (menuPositions[currentFocus].Y - sliderPos.Y) <= 1)
            {
                lastFocus = currentFocus;
            }
            // Each volume goes to the settings and the sound manager only when its step has
            // changed.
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
                // A sample plays so the new effects level can be heard at once.
                GameSound.Play(SoundTrack.Sniper);
                lastSfxSetting = sfxSetting;
            }
            if (lastVoiceSetting != voicesSetting)
            {
                SwarmGame.scores.VoiceLevel = voicesSetting / 9.0f;
                FrameworkCore.SoundManager.SetVolume(SoundCategory.Voices.ToString(), SwarmGame.scores.VoiceLevel);
                lastVoiceSetting = voicesSetting;
            }
            // Difficulty is copied to the settings every frame, whether or not it changed.
            SwarmGame.scores.Difficulty = difficultySetting;
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;
            // One volume step is 58.33 units at 1920 width, so step 9 puts the knob at 940 + 525 =
            // 1465.
            float sliderSize = 58.333333333f* scaleX;

            Rectangle musicRect = new Rectangle((int)(940 * scaleX + sliderSize * musicSetting), (int)(259 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle sfxRect = new Rectangle((int)(940 * scaleX + sliderSize * sfxSetting), (int)(390 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle voicesRect = new Rectangle((int)(940 * scaleX + sliderSize * voicesSetting), (int)(519 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            // Difficulty moves in steps of half a volume step times nine, 262.5 units each: levels
            // 0, 1 and 2 land at 940, 1202 and 1465, spanning the same track as the volume
            // sliders.
            Rectangle difficultyRect = new Rectangle((int)(940 * scaleX + (sliderSize/2) * 9 * difficultySetting), (int)(648 * scaleY), (int)(10 * scaleX), (int)(30 * scaleY));
            Rectangle yAxisRect = new Rectangle((int)(926 * scaleX ), (int)(747 * scaleY), (int)(90 * scaleX), (int)(90 * scaleY));
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture, fullscreen,
                                             new Color(fade, fade, fade));

            // The knob of the row being edited is drawn in red; the others stay white, and all of
            // them fade with TransitionAlpha.
            if (isActive && currentFocus == 0)
            {
                spriteBatch.Draw(sliderTexture, musicRect,
                             new Color(fade, 0, 0));

            }
            else
            {
                spriteBatch.Draw(sliderTexture, musicRect,
                             new Color(fade, fade, fade));
            }
            if (isActive && currentFocus == 1)
            {
                spriteBatch.Draw(sliderTexture, sfxRect,
                             new Color(fade, 0, 0));

            }
            else
            {
                spriteBatch.Draw(sliderTexture, sfxRect,
                             new Color(fade, fade, fade));
            }
            if (isActive && currentFocus == 2)
            {
                spriteBatch.Draw(sliderTexture, voicesRect,
                             new Color(fade, 0, 0));

            }
            else
            {
                spriteBatch.Draw(sliderTexture, voicesRect,
                             new Color(fade, fade, fade));
            }
            if (isActive && currentFocus == 3)
            {
                spriteBatch.Draw(sliderTexture, difficultyRect,
                             new Color(fade, 0, 0));

            }
            else
            {
                spriteBatch.Draw(sliderTexture, difficultyRect,
                             new Color(fade, fade, fade));
            }
            // The check mark is drawn only while inverted look is on.
            if (SwarmGame.scores.InvertY)
            {
                spriteBatch.Draw(checkTexture, yAxisRect,
                             new Color(fade, fade, fade));
            }
            // The highlight line is hidden while a row is being edited.
            if (!isActive)
            {
                // sliderPos is in 1920×1080 units: X and the Z width scale by the width factor,
                // while Y and the 10-unit height scale by the height factor.
                Rectangle lineRect = new Rectangle((int)(sliderPos.X * scaleX), (int)(sliderPos.Y * scaleY), (int)(sliderPos.Z * scaleX), (int)(10 * scaleY));
                spriteBatch.Draw(lineTexture, lineRect,
                             new Color(fade, fade, fade));
            }


            spriteBatch.End();
        }

        public override void OnSelectedEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Only selections from the controller stored in SwarmGame.GamePadUsed are acted on.
            if (inputIndex != (int)SwarmGame.GamePadUsed)
            {
                return;
            }
            GameSound.Play(SoundTrack.Select);
            // Select toggles editing; on row 4 it flips inverted look and leaves editing at once,
            // so that row never stays in editing mode.
            isActive = !isActive;
            if (currentFocus == 4 && isActive)
            {
                SwarmGame.scores.InvertY = !SwarmGame.scores.InvertY;
                isActive = false;
            }
            else if (isActive)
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
                    if(!SwarmGame.scores.InvertY)
                    {
                        horizontalEntryIndex = 0;
                    }
                    else
                    {
                        horizontalEntryIndex = 1;
                    }
                }
                // Every input's horizontal index is set to the row's current value, so left or
                // right starts from where the knob already is rather than from an index left over
                // from another row.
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
            if (isActive)
            {
                if (currentFocus == 0)
                {
                    // While editing, the horizontal index becomes the focused row's value.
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
                    // Difficulty keeps to 0–2: index 3 wraps round to 0 and anything higher
                    // becomes 2 (for example 8 becomes 2), and every input's index is reset to
                    // match.
                    if(horizontalEntryIndex == 3)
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
                // The vertical index is forced back to the edited row for every input, so pressing
                // up or down while editing does not move to another row.
                verticalEntryIndex = currentFocus;
                for (int i = 0; i < InputCount; i++)
                {
                    SetVerticalEntryIndex(i, verticalEntryIndex);
                    
                }

            }
            else
            {
                // When not editing, vertical movement changes the focused row, and Update then
                // eases the highlight line to it.
                lastFocus = currentFocus;
                currentFocus = verticalEntryIndex;
                GameSound.Play(SoundTrack.BttnHighLight);
            }
        }

        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);
            // Scale factors map the 1920×1080 layout to the actual size; a 1280×720 area gives
            // 0.667 on both axes.
            scaleX = newRect.Width/1920f;
            scaleY = newRect.Height/1080f;
        }

        public override void InitializeScreen()
        {
            // The scale factors are set before base initialization runs.
            OnSize();
            base.InitializeScreen();
        }

        
    }
}
