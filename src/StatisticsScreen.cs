/*
 * A results overlay drawn over whatever lies beneath it. LoadContent attaches a stats frame sprite
 * to the shared top 2D scene layer. Each frame, Draw dims the back buffer and sets the frame and
 * two columns of sixteen text items to the current transition alpha, and HandleInput starts the
 * exit on any accept, pause or click input. LoadContent must run before Draw, which uses the
 * sprite it creates. UnloadContent undoes that setup and queues a new main menu, so leaving this
 * screen always leads back there.
 */
using System;
using SwarmData.Screen;
using Microsoft.Xna.Framework;
using SwarmData.GameObject;
using SwarmData;
using SwarmData.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using SwarmData.Text;

namespace Swarm
{
    internal class StatisticsScreen : GameMenuScreen
    {
        #region Fiels
        
        /// <summary>
        /// Captured in the constructor; the same node receives the sprite in LoadContent and loses
        /// it in UnloadContent.
        /// </summary>
        private SwarmData.GameSceneNode refScene2DTopRoot; 

        private GameSprite2D spriteBox;
        private Sprite2DObject spriteObjBox;
        private SpriteBatch spriteBatch;
        private SpriteFont messageFont;
        /// <summary>
        /// One slot per level in each column; Draw and UnloadContent both walk exactly 16 slots, so
        /// these sizes must stay in step with those loops.
        /// </summary>
        private SwarmData.Text.TextItem[] textMessageItemLeft = new SwarmData.Text.TextItem[16];
        private SwarmData.Text.TextItem[] textMessageItemMiddle = new SwarmData.Text.TextItem[16];

        private string[] times = new string[16];
        private string[] shots = new string[16];

        private Vector2 orgPosLeft = new Vector2(1080, 280);
        private Vector2 orgPosMiddle = new Vector2(1360, 280);

        int[] numBugsPerLevel = new int[] { 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100 };
        #endregion
        
        #region Initialization

        public StatisticsScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.2f);

            messageFont = FontManager.CreateFont("MessageFont", "Font/SwarmGame_font");
            refScene2DTopRoot = FrameworkCore.Scene2DTopLayer;
        }
        
        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            spriteBox = new GameSprite2D();
            spriteBox.Create(1, "Textures/stats");
            refScene2DTopRoot.AddChild(spriteBox);

            spriteObjBox = spriteBox.AddSprite(0, "MessageBox frame");
        }

        public override void UnloadContent()
        {
            refScene2DTopRoot.RemoveChild(spriteBox, false);

            // The main menu is added during unload, so it appears whenever this screen is taken
            // down.
            FrameworkCore.ScreenManager.AddScreen(new MainMenuScreen(), true);

            // Text removal is skipped when TextManager is null at unload time.
            if (FrameworkCore.TextManager != null)
            {
                
                for(int i=0;i<16;i++)
                {
                    FrameworkCore.TextManager.RemoveText(textMessageItemLeft[i]);
                    FrameworkCore.TextManager.RemoveText(textMessageItemMiddle[i]);
                }
            }

            spriteBox = null;
            textMessageItemLeft = null;
            textMessageItemMiddle = null;


            spriteBatch.Dispose();
            spriteBatch = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            InputComponent input = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            if (IsActive)
            {
                
                // Enter, Space and the pad's accept, pause and click inputs all do the same thing:
                // the screen has no choices, only closing.
                if (input.IsStrokeKey(Keys.Enter) || input.IsStrokeKey(Keys.Space) || input.IsStrokeControlPad(ControlPad.Accept)
                    || input.IsStrokeControlPad(ControlPad.Pause) || input.IsStrokeControlPad(ControlPad.Click))
                {
                    
                    IsExiting = true;
                }

                base.HandleInput(gameTime);
            }
        }

        #endregion

        #region Updating and Drawings

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base update never treats this screen
            // as covered.
            base.Update(gameTime, otherScreenHasFocus,false);
                  
        }

        public override void Draw(GameTime gameTime)
        {
            
            // TransitionAlpha is multiplied before the integer division, so at full opacity 255 *
            // 2 / 3 gives 170 and the scene behind stays partly visible.
            FrameworkCore.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2/3);

            spriteObjBox.Color = new Color(255, 255, 255, (int)TransitionAlpha);

            for (int i = 0; i < 16; i++)
            {
                // Text uses the same alpha as the frame, so both fade in and out together.
                Color c = new Color(0, 253, 238, (int)TransitionAlpha);
                textMessageItemLeft[i].Color = c;
                textMessageItemMiddle[i].Color = c;
            }

            
        }

        #endregion
    }
}
