/*
 * Shows a grid of twelve award plaques on one background image. Each plaque whose score flag is
 * not yet set is dimmed, and an outline is drawn over the selected cell. Update copies the flags
 * from SwarmGame.scores into unlocked every frame, and Draw reads them together with the cell
 * positions that OnSize computes for the current screen size. OnFocusEntry stores the selected
 * column and row, which HandleInput uses to open an AwardShow for an unlocked award or to leave
 * the screen. Unloading queues the main menu.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
#endregion

namespace Swarm
{
    class Awards : SwarmData.Screen.GameMenuScreen
    {

        private Texture2D textureSelection;
        private Texture2D backgroundTexture;
        private Texture2D outlineTexture;
        private SpriteBatch spriteBatch;

        private int oldHorizontalEntryIndex;
        private int oldVerticalEntryIndex;

        /// <summary>
        /// One flag per award, in the order Update fills it; a cell's index is column + row * 4.
        /// </summary>
        private bool[] unlocked = new bool[12];

        /// <summary>
        /// Per-plaque layout in screen pixels, written by OnSize: X and Y are the top-left corner
        /// and Z is the width.
        /// </summary>
        private Vector3[] menuPositions = new Vector3[12];
        /// <summary>
        /// startPos and spacing place the selection outline in 1920x1080 reference units, and Draw
        /// multiplies them by the current scale.
        /// </summary>
        private Vector2 startPos = new Vector2(148, 47);
        private Vector2 spacing = new Vector2(367, 260);
        private Vector2 scale = Vector2.One;
        /// <summary>
        /// height is the plaque height read from the source texture in reference pixels;
        /// scaleHeight is the drawn height before it is multiplied by the vertical scale.
        /// </summary>
        private int height = 213;
        private int scaleHeight = 210;

        public Awards()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);
            numHorizontal = 3;
            numVertical = 2;

        }

        public override void LoadContent()
        {
            OnSize();
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            backgroundTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/awards");
            // The selection texture is the same image as the background, and Draw copies
            // plaque-shaped pieces of it back over themselves with a darker tint.
            textureSelection = FrameworkCore.ContentManager.Load<Texture2D>("textures/awards");
            outlineTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/awards/plaqueoutline");
        }
        public override void UnloadContent()
        {
            // Leaving the awards screen queues the main menu before the sprite batch is released.
            FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);
            spriteBatch.Dispose();
            spriteBatch = null;
        }
        public override void HandleInput(GameTime gameTime)
        {
            InputComponent inputComponent;
            inputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // The input component is fetched before this check, but nothing is acted on while the
            // screen is inactive.
            if (!IsActive)
                return;

            // Enter, Space, Start and Circle all close the screen; because the checks form an
            // else-if chain, a Square press in the same frame is then ignored.
            if (inputComponent.IsStrokeKey(Keys.Enter) || inputComponent.IsStrokeKey(Keys.Space) ||
                inputComponent.IsStrokeControlPad(ControlPad.Start) || inputComponent.IsStrokeControlPad(ControlPad.Circle))
            {
                IsExiting = true;
            }
            else if (inputComponent.IsStrokeControlPad(ControlPad.Square))
            {
                // Row-major index with four columns: column 2 on row 1 gives 2 + 1 * 4 = 6, the
                // seventh award. A locked award only plays the error sound.
                if (unlocked[oldHorizontalEntryIndex + oldVerticalEntryIndex * 4])
                {
                    GameSound.Play(SoundTrack.Select);
                    AwardShow alert = new AwardShow(oldHorizontalEntryIndex + oldVerticalEntryIndex * 4, false);
                    // The award screen is stacked on top of this one through GameScreenManager.
                    GameScreenManager.AddScreen(alert,true);
                }
                else
                {
                    GameSound.Play(SoundTrack.MenuError);
                }
            }

            // The base call runs after this screen's own checks, including in the frame where
            // IsExiting was just set.
            base.HandleInput(gameTime);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The flags are re-read every frame, so an award unlocked while this screen is open
            // shows up without reloading. The order here decides which plaque each flag controls.
            unlocked[0] = SwarmGame.scores.Kill10000Bugs;
            unlocked[1] = SwarmGame.scores.JumpOn100Bugs;
            unlocked[2] = SwarmGame.scores.ShotgunUnlocked;
            unlocked[3] = SwarmGame.scores.SMGUnlocked;
            unlocked[4] = SwarmGame.scores.SniperUnlocked;
            unlocked[5] = SwarmGame.scores.Get50XCombo;
            unlocked[6] = SwarmGame.scores.Get100XCombo;
            unlocked[7] = SwarmGame.scores.RocketLauncherUnlocked;
            unlocked[8] = SwarmGame.scores.MiniGunUnlocked;
            unlocked[9] = SwarmGame.scores.HammerHeadUnlocked;
            unlocked[10] = SwarmGame.scores.Score1000000Points;
            unlocked[11] = SwarmGame.scores.CompleteAllLevels;

            // false is passed for coveredByOtherScreen whatever the real value, for example while
            // an AwardShow is on top.
            base.Update(gameTime, otherScreenHasFocus, false);
        }
        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;
            // Scale from the 1920x1080 layout: a 1280x720 viewport gives 0.667 on both axes.
            float scaleX = viewport.Width / 1920.0f;
            float scaleY = viewport.Height / 1080.0f;
            this.scale = new Vector2(scaleX, scaleY);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            // Only locked awards are drawn over; unlocked ones keep the full-brightness
            // background.
            for (int i = 0; i < 12; ++i)
            {
                if (unlocked[i])
                    continue;

                // The destination is the plaque cell in screen pixels. The source is the same cell
                // mapped back to 1920x1080 texture pixels by dividing by the scale, so at 1280x720
                // cell 0 at screen X 170 reads texture X 255.
                Rectangle rect = new Rectangle((int)menuPositions[i].X, (int)menuPositions[i].Y,
                    (int)menuPositions[i].Z, (int)(scaleHeight * scaleY));
                Rectangle spriteRectangle = new Rectangle((int)(menuPositions[i].X / scaleX), (int)(menuPositions[i].Y / scaleY),
                    (int)(menuPositions[i].Z / scaleX), height);
                Vector2 pos = new Vector2(menuPositions[i].X, menuPositions[i].Y) * scale;
                // A grey tint of half the transition alpha darkens the copied region, which is
                // what marks the award as locked.
                spriteBatch.Draw(textureSelection, rect, spriteRectangle, new Color(Convert.ToByte(TransitionAlpha / 2), Convert.ToByte(TransitionAlpha / 2), Convert.ToByte(TransitionAlpha / 2)));
            }

            Rectangle outlineRect = new Rectangle(0, 0, 512, 512);
            // The outline sits at startPos plus one spacing step per column and row: column 1, row
            // 2 at full size gives X 148 + 367 = 515 and Y 47 + 2 * 260 = 567. The 512x512 outline
            // texture is scaled with the viewport.
            Rectangle rectOutline = new Rectangle((int)(startPos.X * scaleX + oldHorizontalEntryIndex * spacing.X * scaleX), (int)(startPos.Y * scaleY + oldVerticalEntryIndex * spacing.Y * scaleY), (int)(512 * scaleX), (int)(512 * scaleY));
            spriteBatch.Draw(outlineTexture, rectOutline, outlineRect, new Color(Convert.ToByte(TransitionAlpha), Convert.ToByte(TransitionAlpha), Convert.ToByte(TransitionAlpha)));
            spriteBatch.End();


        }

        public override void OnSize(Rectangle newRect)
        {
            base.OnSize(newRect);
            // Row tops in reference pixels for the three rows of four plaques.
            int y = 200;
            int y1 = 457;
            int y2 = 715;

            //first column
            menuPositions[0].X = 255 * newRect.Width / 1920;
            menuPositions[0].Y = y * newRect.Height / 1080;
            // Z is the plaque width. Integer math multiplies before dividing, so at 1280 wide this
            // is 300 * 1280 / 1920 = 200 and the X above is 255 * 1280 / 1920 = 170, with any
            // fraction dropped.
            menuPositions[0].Z = 300 * newRect.Width / 1920;

            //second column
            menuPositions[1].X = 620 * newRect.Width / 1920;
            menuPositions[1].Y = y * newRect.Height / 1080;
            menuPositions[1].Z = 300 * newRect.Width / 1920;

            //Third column
            menuPositions[2].X = 989 * newRect.Width / 1920;
            menuPositions[2].Y = y * newRect.Height / 1080;
            menuPositions[2].Z = 300 * newRect.Width / 1920;

            //Fourth column
            menuPositions[3].X = 1355 * newRect.Width / 1920;
            menuPositions[3].Y = y * newRect.Height / 1080;
            menuPositions[3].Z = 300 * newRect.Width / 1920;

            //first column
            menuPositions[4].X = 255 * newRect.Width / 1920;
            menuPositions[4].Y = y1 * newRect.Height / 1080;
            menuPositions[4].Z = 300 * newRect.Width / 1920;

            //second column
            menuPositions[5].X = 620 * newRect.Width / 1920;
            menuPositions[5].Y = y1 * newRect.Height / 1080;
            menuPositions[5].Z = 300 * newRect.Width / 1920;

            //Third column
            menuPositions[6].X = 989 * newRect.Width / 1920;
            menuPositions[6].Y = y1 * newRect.Height / 1080;
            menuPositions[6].Z = 300 * newRect.Width / 1920;

            //Fourth column
            menuPositions[7].X = 1355 * newRect.Width / 1920;
            menuPositions[7].Y = y1 * newRect.Height / 1080;
            menuPositions[7].Z = 300 * newRect.Width / 1920;

            //first column
            menuPositions[8].X = 255 * newRect.Width / 1920;
            menuPositions[8].Y = y2 * newRect.Height / 1080;
            menuPositions[8].Z = 300 * newRect.Width / 1920;

            //second column
            menuPositions[9].X = 620 * newRect.Width / 1920;
            menuPositions[9].Y = y2 * newRect.Height / 1080;
            menuPositions[9].Z = 300 * newRect.Width / 1920;

            //Third column
            menuPositions[10].X = 989 * newRect.Width / 1920;
            menuPositions[10].Y = y2 * newRect.Height / 1080;
            menuPositions[10].Z = 300 * newRect.Width / 1920;

            //Fourth column
            menuPositions[11].X = 1355 * newRect.Width / 1920;
            menuPositions[11].Y = y2 * newRect.Height / 1080;
            menuPositions[11].Z = 300 * newRect.Width / 1920;

        }

        public override void InitializeScreen()
        {
            // Four null entries are registered with the base menu; Draw works from this screen's
            // own tables, not from entry objects.
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
            AddMenuEntry(null);
        }
        public override void OnFocusEntry(int inputIndex, int verticalEntryIndex, int horizontalEntryIndex)
        {
            // Focus reported for any pad other than SwarmGame.GamePadUsed is ignored.
            if (inputIndex != (int)SwarmGame.GamePadUsed)
                return;

            // check makes a diagonal move, where both indices change in one call, play the
            // highlight sound once instead of twice.
            bool check = false;

            if (oldHorizontalEntryIndex != horizontalEntryIndex)
            {
                GameSound.Play(SoundTrack.BttnHighLight);
                check = true;
                oldHorizontalEntryIndex = horizontalEntryIndex;
            }

            if (oldVerticalEntryIndex != verticalEntryIndex)
            {
                if (!check)
                {
                    GameSound.Play(SoundTrack.BttnHighLight);
                }
                oldVerticalEntryIndex = verticalEntryIndex;

            }

        }

    }
}
