/*
 * Shows level results. On load it compares the just-finished level's score with that level's
 * stored best and keeps the higher one. It then recomputes the sum of all sixteen level bests and
 * submits it to the high-score component. Four right-aligned texts show the level score, previous
 * level best, new total and previous total over a full-screen framed image, and fade in with the
 * screen transition through Draw. Confirm moves on to the queued next screen through a loading
 * screen, or to the main menu; Back goes to the main menu. LoadContent also resets the running
 * level score to zero, so it consumes that score.
 */
using System;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Input;
using SwarmData.GameObject;
using SwarmData.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    class LevelCompleteScreen : GameMenuScreen
    {
        #region フィールド

        /// <summary>
        /// Created in LoadContent and disposed in UnloadContent; Draw here does not use it.
        /// </summary>
        SpriteBatch spriteBatch;
        GameSceneNode refScene2DTopRoot;
        GameSprite2D spriteBox;
        Sprite2DObject spriteObjBox;
        SpriteFont messageFont;
        TextItem textCurrentLevelScore = new TextItem();
        TextItem textPreviousLevelScore = new TextItem();
        TextItem textCurrentTotalScore = new TextItem();
        TextItem textPreviousTotalScore = new TextItem();
        /// <summary>
        /// Right edges of the four value texts in 1920x1080 layout units, in the order level score,
        /// previous level best, new total, previous total.
        /// </summary>
        Vector2[] positions = {new Vector2(1100, 313),
                       new Vector2(1100, 398),
                                   new Vector2(1100, 601),
                                   new Vector2(1100, 687)};
        /// <summary>
        /// Set twice in LoadContent: first from the graphics viewport, then from
        /// FrameworkCore.ViewWidth and ViewHeight before any text is placed, so only the second
        /// value positions and scales the text.
        /// </summary>
        Vector2 viewportScale;

        #endregion

        #region コンストラクタ・デストラクタ・ファイナライザー

        public LevelCompleteScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            refScene2DTopRoot = FrameworkCore.Scene2DTopLayer;

            // メッセージ表示用フォント取得
            messageFont = FrameworkCore.FontManager.CreateFont("MessageFont",
                                        "Font/SwarmGame_font");
        }
        #endregion 

        #region メソッド

        public override void LoadContent()
        {
            long intScore;
            long intCurrentScore;
            string strScore;
            string strCurrentScore;
            string strPrevScore;
            string strPrevTotalScore;
            long intText;

            // スクリーンサイズ
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            // ラベル表示下、スケール係数
            viewportScale = new Vector2((float)viewport.Width / 1920,
                (float)viewport.Height / 1080);

            // テキスト表示用 旧ロジック
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            // タイトル画像のクリエイト
            spriteBox = new GameSprite2D();
            spriteBox.Create(1, "Textures/stats");
            // ゲームのノードへ追加
            refScene2DTopRoot.AddChild(spriteBox);
            // スプライトの作成
            spriteObjBox = spriteBox.AddSprite(0, "MessageBox frame");
            // Stretches the frame sprite over the whole viewport; Draw later replaces the black
            // with white at the transition alpha.
            spriteObjBox.ScreenSize = new Vector2(viewport.Width, viewport.Height);
            spriteObjBox.Color = Color.Black;

            // Captured before currentLevelScore is reset to zero at the end of LoadContent.
            strScore = SwarmGame.currentLevelScore.ToString();

            intScore = 0;
            // CurrentLevel-1 selects the level just completed, and cases 1 to 16 map to
            // LevelHighScores1 to LevelHighScores16. Example: CurrentLevel 4 reads
            // LevelHighScores3. Any other value, including 0, leaves intScore at 0.
            switch (SwarmGame.CurrentLevel-1)
            {
                case 1:
                    intScore = SwarmGame.scores.LevelHighScores1;
                    break;
                case 2:
                    intScore = SwarmGame.scores.LevelHighScores2;
                    break;
                case 3:
                    intScore = SwarmGame.scores.LevelHighScores3;
                    break;
                case 4:
                    intScore = SwarmGame.scores.LevelHighScores4;
                    break;
                case 5:
                    intScore = SwarmGame.scores.LevelHighScores5;
                    break;
                case 6:
                    intScore = SwarmGame.scores.LevelHighScores6;
                    break;
                case 7:
                    intScore = SwarmGame.scores.LevelHighScores7;
                    break;
                case 8:
                    intScore = SwarmGame.scores.LevelHighScores8;
                    break;
                case 9:
                    intScore = SwarmGame.scores.LevelHighScores9;
                    break;
                case 10:
                    intScore = SwarmGame.scores.LevelHighScores10;
                    break;
                case 11:
                    intScore = SwarmGame.scores.LevelHighScores11;
                    break;
                case 12:
                    intScore = SwarmGame.scores.LevelHighScores12;
                    break;
                case 13:
                    intScore = SwarmGame.scores.LevelHighScores13;
                    break;
                case 14:
                    intScore = SwarmGame.scores.LevelHighScores14;
                    break;
                case 15:
                    intScore = SwarmGame.scores.LevelHighScores15;
                    break;
                case 16:
                    intScore = SwarmGame.scores.LevelHighScores16;
                    break;
            }
            // Old level best, read before the possible overwrite below.
            strPrevScore = intScore.ToString();

            // Previous total: the sum of all sixteen bests before this level's result is applied.
            intText = 0;
            intText += SwarmGame.scores.LevelHighScores1;
            intText += SwarmGame.scores.LevelHighScores2;
            intText += SwarmGame.scores.LevelHighScores3;
            intText += SwarmGame.scores.LevelHighScores4;
            intText += SwarmGame.scores.LevelHighScores5;
            intText += SwarmGame.scores.LevelHighScores6;
            intText += SwarmGame.scores.LevelHighScores7;
            intText += SwarmGame.scores.LevelHighScores8;
            intText += SwarmGame.scores.LevelHighScores9;
            intText += SwarmGame.scores.LevelHighScores10;
            intText += SwarmGame.scores.LevelHighScores11;
            intText += SwarmGame.scores.LevelHighScores12;
            intText += SwarmGame.scores.LevelHighScores13;
            intText += SwarmGame.scores.LevelHighScores14;
            intText += SwarmGame.scores.LevelHighScores15;
            intText += SwarmGame.scores.LevelHighScores16;
            strPrevTotalScore = intText.ToString();

            // A level best is replaced only by a strictly higher score; a tie or a lower score
            // leaves it unchanged. The same CurrentLevel-1 mapping as the read above picks the
            // slot. Example: stored best 500 and this run 800 set the slot to 800.
            if (intScore < SwarmGame.currentLevelScore)
            {
                switch (SwarmGame.CurrentLevel-1)
                {
                    case 1:
                        SwarmGame.scores.LevelHighScores1 = SwarmGame.currentLevelScore;
                        break;
                    case 2:
                        SwarmGame.scores.LevelHighScores2 = SwarmGame.currentLevelScore;
                        break;
                    case 3:
                        SwarmGame.scores.LevelHighScores3 = SwarmGame.currentLevelScore;
                        break;
                    case 4:
                        SwarmGame.scores.LevelHighScores4 = SwarmGame.currentLevelScore;
                        break;
                    case 5:
                        SwarmGame.scores.LevelHighScores5 = SwarmGame.currentLevelScore;
                        break;
                    case 6:
                        SwarmGame.scores.LevelHighScores6 = SwarmGame.currentLevelScore;
                        break;
                    case 7:
                        SwarmGame.scores.LevelHighScores7 = SwarmGame.currentLevelScore;
                        break;
                    case 8:
                        SwarmGame.scores.LevelHighScores8 = SwarmGame.currentLevelScore;
                        break;
                    case 9:
                        SwarmGame.scores.LevelHighScores9 = SwarmGame.currentLevelScore;
                        break;
                    case 10:
                        SwarmGame.scores.LevelHighScores10 = SwarmGame.currentLevelScore;
                        break;
                    case 11:
                        SwarmGame.scores.LevelHighScores11 = SwarmGame.currentLevelScore;
                        break;
                    case 12:
                        SwarmGame.scores.LevelHighScores12 = SwarmGame.currentLevelScore;
                        break;
                    case 13:
                        SwarmGame.scores.LevelHighScores13 = SwarmGame.currentLevelScore;
                        break;
                    case 14:
                        SwarmGame.scores.LevelHighScores14 = SwarmGame.currentLevelScore;
                        break;
                    case 15:
                        SwarmGame.scores.LevelHighScores15 = SwarmGame.currentLevelScore;
                        break;
                    case 16:
                        SwarmGame.scores.LevelHighScores16 = SwarmGame.currentLevelScore;
                        break;
                }
            }

            // New total after the possible update. Continuing the example, a previous total of
            // 3000 becomes 3300.
            intCurrentScore = 0;
            intCurrentScore += SwarmGame.scores.LevelHighScores1;
            intCurrentScore += SwarmGame.scores.LevelHighScores2;
            intCurrentScore += SwarmGame.scores.LevelHighScores3;
            intCurrentScore += SwarmGame.scores.LevelHighScores4;
            intCurrentScore += SwarmGame.scores.LevelHighScores5;
            intCurrentScore += SwarmGame.scores.LevelHighScores6;
            intCurrentScore += SwarmGame.scores.LevelHighScores7;
            intCurrentScore += SwarmGame.scores.LevelHighScores8;
            intCurrentScore += SwarmGame.scores.LevelHighScores9;
            intCurrentScore += SwarmGame.scores.LevelHighScores10;
            intCurrentScore += SwarmGame.scores.LevelHighScores11;
            intCurrentScore += SwarmGame.scores.LevelHighScores12;
            intCurrentScore += SwarmGame.scores.LevelHighScores13;
            intCurrentScore += SwarmGame.scores.LevelHighScores14;
            intCurrentScore += SwarmGame.scores.LevelHighScores15;
            intCurrentScore += SwarmGame.scores.LevelHighScores16;
            strCurrentScore = intCurrentScore.ToString();

            // The new total, not the level score, is submitted under the pad in use with an empty
            // name, and is also stored as TotalHighScore.
            SwarmGame.hsc.SetNewScore(SwarmGame.GamePadUsed, intCurrentScore, "");
            SwarmGame.scores.TotalHighScore = intCurrentScore;

            // 表示サイズからスケール係数を取得
            viewportScale = new Vector2(FrameworkCore.ViewWidth / 1920f,
                FrameworkCore.ViewHeight / 1080f);

            // テキストの追加
            int textPos = GetRightAlignPos(strScore, (int)(positions[0].X * viewportScale.X), viewportScale.X);
            // Created with alpha 0, so it stays invisible until Draw applies the transition alpha.
            // x is the right-aligned start computed just above.
            textCurrentLevelScore = new TextItem(
                messageFont,
                strScore, textPos, (int)(positions[0].Y * viewportScale.Y),
                new Color(136, 217, 224, 0));
            textPos = GetRightAlignPos(strPrevScore, (int)(positions[1].X * viewportScale.X), viewportScale.X);
            textPreviousLevelScore = new TextItem(
                messageFont,
                strPrevScore, textPos,
                (int)(positions[1].Y * viewportScale.Y),
                new Color(136, 217, 224, 0));
            textPos = GetRightAlignPos(strCurrentScore, (int)(positions[2].X * viewportScale.X), viewportScale.X);
            textCurrentTotalScore = new TextItem(
                messageFont,
                strCurrentScore, textPos,
                (int)(positions[2].Y * viewportScale.Y),
                new Color(136, 217, 224, 0));
            textPos = GetRightAlignPos(strPrevTotalScore, (int)(positions[3].X * viewportScale.X), viewportScale.X);
            textPreviousTotalScore = new TextItem(
                messageFont, strPrevTotalScore, textPos,
                (int)(positions[3].Y * viewportScale.Y),
                new Color(136, 217, 224, 0));
            // Font scale is 1.5 times the horizontal viewport scale, for example 1.5 at 1920
            // pixels wide.
            textCurrentLevelScore.Scale = viewportScale.X * 1.5f;
            textPreviousLevelScore.Scale = viewportScale.X * 1.5f;
            textCurrentTotalScore.Scale = viewportScale.X * 1.5f;
            textPreviousTotalScore.Scale = viewportScale.X * 1.5f;
            // Registered with the text manager; UnloadContent removes the same four items.
            FrameworkCore.TextManager.AddText(textCurrentLevelScore);
            FrameworkCore.TextManager.AddText(textPreviousLevelScore);
            FrameworkCore.TextManager.AddText(textCurrentTotalScore);
            FrameworkCore.TextManager.AddText(textPreviousTotalScore);
            // レベルスコア初期化
            SwarmGame.currentLevelScore = 0;
        }

        public override void UnloadContent()
        {
            // Detaches the frame sprite and the four texts added in LoadContent, then disposes the
            // sprite batch that LoadContent created.
            refScene2DTopRoot.RemoveChild(spriteBox, false);
            FrameworkCore.TextManager.RemoveText(textCurrentLevelScore);
            FrameworkCore.TextManager.RemoveText(textPreviousLevelScore);
            FrameworkCore.TextManager.RemoveText(textCurrentTotalScore);
            FrameworkCore.TextManager.RemoveText(textPreviousTotalScore);

            textCurrentLevelScore = null;
            textPreviousLevelScore = null;
            textCurrentTotalScore = null;
            textPreviousTotalScore = null;

            spriteBatch.Dispose();
            spriteBatch = null;
            spriteBox = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            InputComponent refInputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // An inactive screen returns before base.HandleInput, so no input is processed at all.
            if (this.IsActive == false) return;

            // Confirm is checked first, so it wins over Back when both are struck in the same
            // frame.
            if (refInputComponent.IsStrokeKey(Keys.Enter) ||
                refInputComponent.IsStrokeKey(Keys.Space) ||
                refInputComponent.IsStrokeControlPad(ControlPad.A) ||
                refInputComponent.IsStrokeControlPad(ControlPad.Start))
            {
                this.IsExiting = true;
                // next screen
                if (this.NextScreen != null)
                {
                    // A non-null NextScreen is not shown directly but handed to a new
                    // LoadingScreen; without one, confirm falls back to the main menu.
                    LoadingScreen refScreen = new LoadingScreen();
                    refScreen.NextScreen = this.NextScreen;
                    GameScreenManager.AddScreen(refScreen, true);
                }
                else
                {
                    GameScreenManager.AddScreen(new MainMenuScreen(), true);
                }
            }
            // 戻る(ハイスコアリスト)
            else if (refInputComponent.IsStrokeKey(Keys.Back) ||
                refInputComponent.IsStrokeControlPad(ControlPad.B))
            {
                // Back or pad B ignores any NextScreen and returns to the main menu.
                this.IsExiting = true;
                GameScreenManager.AddScreen(new MainMenuScreen(), true);
            }
            base.HandleInput(gameTime);
        }
        
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen, so the base update treats this screen as
            // uncovered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Sprite and text colors follow TransitionAlpha each frame, replacing the alpha-0
            // colors set in LoadContent.
            spriteObjBox.Color = new Color(255, 255, 255, (int)TransitionAlpha);

            Color color = new Color(0, 253, 238, (int)TransitionAlpha);

            textCurrentLevelScore.Color = color;
            textPreviousLevelScore.Color = color;
            textCurrentTotalScore.Color = color;
            textPreviousTotalScore.Color = color;
        }
        private int GetRightAlignPos(string text,int posX,float scale)
        {
            // Returns posX minus the string width times scale, so posX is where the text ends.
            // Example: posX 1100, width 120 and scale 1 give 980.
            Vector2 strMeasure = messageFont.MeasureString(text) * scale;
            return (int)(posX - strMeasure.X) + 0;
        }

        #endregion

    }
}
