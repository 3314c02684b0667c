/*
 * Shows a leaderboard screen: a full-screen framed image with two columns of eleven text rows,
 * names right-aligned to one x position and scores to another. LoadContent fills the first ten
 * rows from the high-score component's list, skipping repeated gamer names, and fills the eleventh
 * row with the local player's name and the sum of the sixteen per-level best scores. Each frame,
 * Draw recolors the sprite and every row with the transition alpha so they fade with the screen.
 * HandleInput returns to the main menu, and UnloadContent removes everything LoadContent
 * registered.
 */
using System;
using SwarmData;
using SwarmData.Input;
using SwarmData.Screen;
using SwarmData.GameObject;
using SwarmData.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    class HighScore : GameMenuScreen
    {
        #region フィールド

        GameSceneNode refScene2DTopRoot;
        GameSprite2D spriteBox;
        Sprite2DObject spriteObjBox;

        // フォント
        SpriteFont messageFont;

        /// <summary>
        /// Right edges of the name and score columns, in 1920x1080 layout units; LoadContent scales
        /// them by the viewport and right-aligns text against them.
        /// </summary>
        Vector2 startPosLeft = new Vector2(750, 285);
        Vector2 startPosRight = new Vector2(1450, 285);
        /// <summary>
        /// Row pitch in layout units; row i sits at 285 + 54 * i before scaling, so at 1080 pixels
        /// tall the last row (i = 10) lands at y = 825.
        /// </summary>
        int verticalSpacing = 54;

        /// <summary>
        /// Eleven rows per column: indices 0 to 9 hold leaderboard entries and index 10 holds the
        /// local player's total.
        /// </summary>
        TextItem[] textMessageItemLeft = new TextItem[11];
        TextItem[] textMessageItemRight = new TextItem[11];

        #endregion

        #region コンストラクタ・デストラクタ・ファイナライザー

        public HighScore()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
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
            // スクリーンサイズ
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            // ラベル表示下、スケール係数
            Vector2 viewportScale = new Vector2((float)viewport.Width / 1920,
                (float)viewport.Height / 1080);

            // タイトル画像のクリエイト
                spriteBox = new GameSprite2D();
            spriteBox.Create(1, "Textures/highscores");
            // ゲームのノードへ追加
            refScene2DTopRoot.AddChild(spriteBox);
            // スプライトの作成
            spriteObjBox = spriteBox.AddSprite(0, "MessageBox frame");
            // Stretches the frame sprite over the whole viewport; it starts black and Draw
            // replaces the color with white at the transition alpha.
            spriteObjBox.ScreenSize = new Vector2(viewport.Width, viewport.Height);
            spriteObjBox.Color = Color.Black;

            // ハイスコア検索
            Highscore[] highscores = new Highscore[HighscoreComponent.MaxHighscores];
            // entrys is the number of entries written into highscores and only indices below it
            // are read, so an empty list leaves rows 0 to 9 as a single space.
            int entrys = SwarmGame.hsc.GetHighscores(highscores);
            // j walks the list separately from the row index i, because skipped duplicates use up
            // entries without filling rows.
            int j = 0;
            // Names already placed in rows; a later entry whose Gamer equals any of them is
            // skipped. Slots not yet filled stay null.
            string[] gamerNames = new string[10];

            // テキスト表示格納枠の生成
            for (int i = 0; i < 11; i++)
            {
                textMessageItemLeft[i] = new TextItem(
                    messageFont,
                    " ", (int)(startPosLeft.X * viewportScale.X),
                    (int)(startPosLeft.Y * viewportScale.Y + i * verticalSpacing * viewportScale.Y),
                    Color.Black);
                textMessageItemRight[i] = new TextItem(
                    messageFont,
                    " ", (int)(startPosRight.X * viewportScale.X),
                    (int)(startPosRight.Y * viewportScale.Y + i * verticalSpacing * viewportScale.Y),
                    Color.Black);
                // Text is drawn at 1.5 times the horizontal viewport scale, and the same factor
                // goes to GetRightAlignPos so the measured width matches the drawn width.
                textMessageItemLeft[i].Scale = viewportScale.X * 1.5f;
                textMessageItemRight[i].Scale = viewportScale.X * 1.5f;
                // トップ10
                if (j < entrys && i < 10)
                {
                    // 同じ名前の重複を除去
                    bool dupName = false;
                    // Consumes entries until one with an unseen name fills row i or the list runs
                    // out. Example: names A, A, B give row 0 = A; for row 1 the second A is
                    // skipped (j goes from 1 to 2) and B is shown. If every remaining entry
                    // repeats a name, row i keeps its blank text.
                    do
                    {
                        dupName = false;
                        for (int k = 0; k < 10; k++)
                        {
                            if (gamerNames[k] == highscores[j].Gamer)
                            {
                                dupName = true;
                            }
                        }
                        if (!dupName)      // すでに登録されている場合は、登録はしない
                        {
                            // 表示領域配列に名前を格納
                                gamerNames[i] = highscores[j].Gamer;
                            // スコアー表示領域配列に名前を格納
                            textMessageItemLeft[i].Text = highscores[j].Gamer;
                            // 右位置揃え
                            textMessageItemLeft[i].PosX = GetRightAlignPos(textMessageItemLeft[i].Text,
                                textMessageItemLeft[i].PosX,
                                viewportScale.X * 1.5f);
                            // スコアー表示領域配列にスコアを格納
                            textMessageItemRight[i].Text = highscores[j].Score.ToString();
                            // 右位置揃え
                            textMessageItemRight[i].PosX = GetRightAlignPos(textMessageItemRight[i].Text,
                                textMessageItemRight[i].PosX,
                                viewportScale.X * 1.5f);
                        }
                        // j advances whether or not the entry was used, so each list entry is
                        // examined at most once across all rows.
                        j++;
                    }
                    while (j < entrys && dupName == true);
                }

                // The last row is always the local player, shown as "You" when GetPlayerName
                // returns an empty string.
                if (i == 10)
                {
                    string name = SwarmGame.GetPlayerName();
                    if (name.Length == 0) { name = "You"; }
                    textMessageItemLeft[i].Text = name;
                    textMessageItemLeft[i].PosX = GetRightAlignPos(textMessageItemLeft[i].Text,
                            textMessageItemLeft[i].PosX,
                            viewportScale.X * 1.5f);
                    // Total of the sixteen per-level best scores, accumulated in a long;
                    // LevelCompleteScreen sums the same fields when it submits a score.
                    long intText;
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
                    textMessageItemRight[i].Text = intText.ToString();
                    textMessageItemRight[i].PosX = GetRightAlignPos(textMessageItemRight[i].Text,
                            textMessageItemRight[i].PosX,
                            viewportScale.X * 1.5f);
                }

                // Every row, blank or filled, is registered with the text manager, so
                // UnloadContent can remove all eleven pairs by index.
                FrameworkCore.TextManager.AddText(textMessageItemLeft[i]);
                FrameworkCore.TextManager.AddText(textMessageItemRight[i]);
            }
        }

        public override void UnloadContent()
        {
            // 作成したシーングラフを破棄
            refScene2DTopRoot.RemoveChild(spriteBox, false);
            // テキストマネージャー破棄
            if (FrameworkCore.TextManager != null)
            {
                for (int i = 0; i < 11; i++)
                {
                    FrameworkCore.TextManager.RemoveText(textMessageItemLeft[i]);
                    FrameworkCore.TextManager.RemoveText(textMessageItemRight[i]);
                }
            }

            textMessageItemLeft = null;
            textMessageItemRight = null;
            spriteBox = null;
        }

        public override void HandleInput(GameTime gameTime)
        {
            InputComponent refInputComponent = FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);

            // An inactive screen returns before base.HandleInput, so neither its own keys nor the
            // base handling run.
            if (this.IsActive == false) return;

            // 戻る
            if (refInputComponent.IsStrokeKey(Keys.Back) ||
                refInputComponent.IsStrokeControlPad(ControlPad.B) ||
                refInputComponent.IsStrokeControlPad(ControlPad.Left))
            {
                // Back, pad B or pad Left all mark this screen as exiting and queue a fresh main
                // menu.
                this.IsExiting = true;
                GameScreenManager.AddScreen(new MainMenuScreen(), true);
            }
            base.HandleInput(gameTime);
        }
        
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Passes false for coveredByOtherScreen whatever the caller gives, so the base update
            // treats this screen as uncovered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draw only updates colors: the sprite and text items registered in LoadContent take
            // the transition alpha here each frame, replacing the black they were created with.
            spriteObjBox.Color = new Color(255, 255, 255, (int)TransitionAlpha);

            // スクリーンサイズ
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;

            Rectangle rectBackground = new Rectangle(0, 0, viewport.Width, viewport.Height);

            byte fade = TransitionAlpha;

            for (int i = 0; i < 11; i++)
            {
                // Mid-gray at the current transition alpha, shared by both columns.
                Color color = new Color(150, 150, 150, (int)fade);
                textMessageItemLeft[i].Color = color;
                textMessageItemRight[i].Color = color;
            }
        }

        private int GetRightAlignPos(string text, int posX, float scale)
        {
            // Width is the measured string times scale; subtracting it from posX makes posX the
            // right edge. Example: a 100-pixel string at scale 1.5 with posX 750 starts at 600.
            Vector2 strMeasure = messageFont.MeasureString(text) * scale;
            return (int)(posX - strMeasure.X);
        }

        #endregion
    }
}
