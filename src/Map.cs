/*
 * Draws the in-game HUD: a minimap with player, enemy and pickup dots, a health bar that blinks
 * when low, pickup and life icons, the current weapon icon and a temporary extra-life banner. It
 * also drives text items for counts, scores, combo and ammo. LoadContent must run first; it loads
 * textures, registers the text items with the shared text manager and lays them out from a
 * 1920x1080 reference scaled to the viewport. Each frame Update reads SwarmGame state, banks combo
 * points, fades the HUD in and rewrites texts only when a cached value changes; Draw then renders
 * sprites. Static helpers turn a camera rotation into Euler angles.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using SwarmData;
using SwarmData.Text;
#endregion

namespace Swarm
{
    #region class Map
    public class Map
    {
        /// <summary>
        /// Base tint for HUD text; its alpha of 150 is multiplied by transparency, so at half
        /// fade-in the alpha becomes 75.
        /// </summary>
        private Color hudPickupColor = new Color(0, 180, 196, 150);
        /// <summary>
        /// Created in LoadContent and disposed in UnloadContent; Draw issues every sprite through
        /// one Begin/End pair on it.
        /// </summary>
        private SpriteBatch spriteBatch;

        private Texture2D mapTexture;

        /// <summary>
        /// Minimap centre as fractions of viewport width and height; at 1920x1080 with no
        /// title-safe inset it lands at (153.6, 961.2).
        /// </summary>
        private Vector2 mapPos = new Vector2(0.08f, 0.89f);
        private Texture2D playerTexture;
        private Texture2D enemyTexture;
        /// <summary>
        /// One dot texture shared by every pickup kind on the minimap: green cows, shields,
        /// tick-tocks, ammo and health.
        /// </summary>
        private Texture2D itemTexture;

        private Texture2D extraLifeTexture;

        //Item Textures
        private Texture2D bugsprayTexture;
        private Texture2D chaingunTexture;
        private Texture2D greencowTexture;
        private Texture2D hammerheadTexture;
        private Texture2D m4Texture;
        private Texture2D rocketlauncherTexture;
        private Texture2D shotgunTexture;
        private Texture2D smgTexture;
        private Texture2D sniperTexture;
        private Texture2D shieldTexture;
        private Texture2D ticktockTexture;

        private Texture2D health1Texture;
        private Texture2D health2Texture;
        private Texture2D healthbarTexture;

        private Texture2D lifeTexture;

        /// <summary>
        /// Seconds accumulated for the low-health blink; Draw sets it back to 0 each time it passes
        /// 0.4.
        /// </summary>
        float elapsedHealth;
        /// <summary>
        /// Seconds since the last Reset; drives the one-second HUD fade-in.
        /// </summary>
        float elapsedTime;
        /// <summary>
        /// Fade factor from 0 to 1 multiplied into every HUD alpha; it is 0 on a fresh instance, so
        /// the HUD starts invisible.
        /// </summary>
        float transparency;

        // Offsets
        private Vector4 health1Offset = new Vector4(704f, 36f, 512f, 64f);
        /// <summary>
        /// Each Vector4 holds X, Y position and Z, W size in 1920x1080 reference pixels; Draw
        /// multiplies X and Z by the width ratio and Y and W by the height ratio. For the health
        /// bar, Z is the width at full health.
        /// </summary>
        private Vector4 healthbarOffset = new Vector4(717f, 60f, 482f, 19f);

        private Vector4 mapZoomedOffset = new Vector4(260f, 1000f, 150f, 150f);

        /// <summary>
        /// The three pickup icons sit in a row 100 reference pixels apart along the top-left edge.
        /// </summary>
        private Vector4 greencowOffset = new Vector4(0f, 0f, 150f, 150f);
        private Vector4 shieldsOffset = new Vector4(100f, 0f, 150f, 150f);
        private Vector4 ticktocksOffset = new Vector4(200f, 0f, 150f, 150f);

        private Vector4 remainingOffset = new Vector4(1620f, -40f, 220f, 220f);

        /// <summary>
        /// Weapon icon rectangle at the bottom right; every weapon texture in Draw uses it.
        /// </summary>
        private Vector4 bugsprayOffset = new Vector4(1650f, 800f, 220f, 220f);

        /// <summary>
        /// Horizontal centre and top of the level score, combo score and combo multiplier texts, in
        /// that order; each text is re-centred on its X whenever its string changes.
        /// </summary>
        private Vector2[] remainingBugsOffset = new Vector2[3] {new Vector2(1620f, 50f), new Vector2(1620f, 85f), new Vector2(1620f, 120f)};

        /// <summary>
        /// Top-left of the ammo count text; unlike the score texts it is not centred.
        /// </summary>
        private Vector4 remainingAmmoOffset = new Vector4(1760f, 970f, 220f, 220f);

        // Text displayed
        private TextItem textMessageLives;
        private TextItem textMessageMapZoomed;
        private TextItem textMessageGreenCow;
        private TextItem textMessageShield;
        private TextItem textMessageTickTock;
        private TextItem textMessageRemainingAmmo;
        private TextItem textMessageLevelScore;
        private TextItem textMessageComboScore;
        private TextItem textMessageComboDescription;

        private SpriteFont messageFont;

        /// <summary>
        /// Last values written into the text items; Update rebuilds a string only when the live
        /// value differs from its cached copy, so text is not reformatted every frame.
        /// </summary>
        private bool lastMapZoomed = false;
        private int lastLives = 0;
        private int lastGreenCows = 0;
        private int lastShield = 0;
        private int lastTickTocks = 0;
        private int lastRemainingAmmo = 0;
        private long lastLevelScore = 0;
        private int lastComboScore = 0;
        private int lastComboDescription = 0;

        /// <summary>
        /// Viewport size divided by 1920x1080, set once in LoadContent; e.g. a 1280x720 viewport
        /// gives 0.667 for both.
        /// </summary>
        float scaleX;
        float scaleY;
        /// <summary>
        /// Offset from a pickup icon's top-left to its count text in reference pixels, so the green
        /// cow count sits at (64, 105) at 1920x1080.
        /// </summary>
        int moveX = 64;
        int moveY = 105;

        /// <summary>
        /// ExtraLives count that the banner logic has already acknowledged; Update raises it 3
        /// seconds after a gain and lowers it at once on a loss.
        /// </summary>
        int previousExtraLife;
        /// <summary>
        /// Seconds the extra-life banner has been shown; Draw shows it while this is above 0.
        /// Starting at 5, not below 3, makes the first Update adopt any lives already held without
        /// showing the banner.
        /// </summary>
        float elapsedextraLife = 5f;

        public bool Active;

        #region Content
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        public void LoadContent()
        {
            // Needs the game's graphics device, so this must run once the device exists;
            // everything below reads shared FrameworkCore services.
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);

            mapTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/minimap");
            playerTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/playerdot");
            enemyTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/enemydot");
            itemTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/shielddot");

            extraLifeTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/awards/extralife");

            bugsprayTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/bugspray");
            chaingunTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/chaingun");
            greencowTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/greencow");
            hammerheadTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/hammerhead");
            m4Texture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/m4");
            rocketlauncherTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/rocketlauncher");
            shotgunTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/shotgun");
            smgTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/smg");
            sniperTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/sniper");
            shieldTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/shield");
            ticktockTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/ticktock");

            health1Texture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/health1");
            health2Texture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/health2");
            healthbarTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/map/healthbar");

            lifeTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/powerups/life");

            // Every HUD text shares this font; its MeasureString widths are used to centre the
            // score texts.
            messageFont = FrameworkCore.FontManager.CreateFont("MessageFont", "Font/GameFont");

            // Each text item is registered with the shared text manager, and this class never
            // draws them itself; it only changes text, position, colour and visibility. The X and
            // Y passed here are overwritten by the layout below.
            textMessageLives = new TextItem(messageFont, "X 2", 85, 160, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageLives);

            textMessageMapZoomed = new TextItem(messageFont, "X 2", 85, 150, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageMapZoomed);

            textMessageGreenCow = new TextItem(messageFont, "X 1", 85, 150, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageGreenCow);

            textMessageShield = new TextItem(messageFont, "X 1", 85, 250, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageShield);

            textMessageTickTock = new TextItem(messageFont, "X 1", 85, 350, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageTickTock);

            textMessageRemainingAmmo = new TextItem(messageFont, "0", 85, 350, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageRemainingAmmo);

            textMessageLevelScore = new TextItem(messageFont, "0", 85, 350, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageLevelScore);

            textMessageComboScore = new TextItem(messageFont, "0", 85, 350, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageComboScore);

            textMessageComboDescription = new TextItem(messageFont, " ", 85, 350, new Color(136, 217, 224, 0));
            FrameworkCore.TextManager.AddText(textMessageComboDescription);


            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafe = viewport.TitleSafeArea;

            // The layout is authored for 1920x1080; these ratios map reference pixels to the
            // actual viewport.
            scaleX = viewport.Width / 1920f;
            scaleY = viewport.Height / 1080f;

            Color hudColor = hudPickupColor;
            // With transparency still 0, as on a fresh instance, the alpha becomes 0, so texts
            // laid out here stay invisible until Update fades them in.
            hudColor.A = (byte)(hudColor.A * transparency);

            // The Z component carries the screen Y of the minimap centre, moved right by half the
            // title-safe X inset and up by half the Y inset; Draw computes the same point. E.g.
            // 1920x1080 with a title-safe origin of (96, 54): X = 153.6 + 48 = 201.6, Z = 961.2 -
            // 27 = 934.2.
            Vector3 position = new Vector3(mapPos.X * viewport.Width + titleSafe.X / 2f, 0f, mapPos.Y * viewport.Height - titleSafe.Y / 2f);

            textMessageLives.Scale = scaleY;
            // titleSafe.X / 2 is integer division, so an odd inset is rounded down.
            textMessageLives.Position = new Vector2((int)(titleSafe.X / 2 + 100f * scaleX), (int)(145f * scaleY));
            textMessageLives.Color = new Color(hudColor, transparency / 5);
            textMessageLives.Visible = true;

            textMessageMapZoomed.Scale = scaleY;
            // The zoom indicator sits 120 reference pixels right of and 39 below the minimap
            // centre, both scaled by the height ratio.
            textMessageMapZoomed.Position = new Vector2((int)position.X + (120f * scaleY), (int)(position.Z + (39f * scaleY)));
            textMessageMapZoomed.Color = hudColor;
            textMessageMapZoomed.Visible = true;

            textMessageGreenCow.Scale = scaleY * 0.65f;
            // At 1920x1080 this is (64, 105); the shield and tick-tock texts below use the same Y,
            // 100 and 200 pixels further right.
            textMessageGreenCow.Position = new Vector2((int)(greencowOffset.X + moveX) * scaleX, (int)((greencowOffset.Y + moveY) * scaleY));
            textMessageGreenCow.Color = hudColor;
            textMessageGreenCow.Visible = true;

            textMessageShield.Scale = scaleY * 0.65f;
            textMessageShield.Position = new Vector2((int)(shieldsOffset.X + moveX) * scaleX, (int)((greencowOffset.Y + moveY) * scaleY));
            textMessageShield.Color = hudColor;
            textMessageShield.Visible = true;

            textMessageTickTock.Scale = scaleY * 0.65f;
            textMessageTickTock.Position = new Vector2((int)(ticktocksOffset.X + moveX) * scaleX, (int)((greencowOffset.Y + moveY) * scaleY));
            textMessageTickTock.Color = hudColor;
            textMessageTickTock.Visible = true;

            // Half the unscaled string width is subtracted so the text is centred on its
            // remainingBugsOffset X; Update repeats this whenever the string changes.
            Vector2 orig = (messageFont.MeasureString(textMessageLevelScore.Text)) / 2;

            textMessageLevelScore.Scale = scaleY * 1.5f;
            textMessageLevelScore.Position = new Vector2((int)(remainingBugsOffset[0].X - orig.X) * scaleX, (int)(remainingBugsOffset[0].Y * scaleY));
            textMessageLevelScore.Color = hudColor;
            textMessageLevelScore.Visible = true;

            orig = (messageFont.MeasureString(textMessageComboScore.Text)) / 2;

            textMessageComboScore.Scale = scaleY * 1.5f;
            textMessageComboScore.Position = new Vector2((int)(remainingBugsOffset[1].X - orig.X) * scaleX, (int)(remainingBugsOffset[1].Y * scaleY));
            textMessageComboScore.Color = hudColor;
            textMessageComboScore.Visible = true;

            orig = (messageFont.MeasureString(textMessageComboDescription.Text)) / 2;

            textMessageComboDescription.Scale = scaleY * 1.5f;
            textMessageComboDescription.Position = new Vector2((int)(remainingBugsOffset[2].X - orig.X) * scaleX, (int)(remainingBugsOffset[2].Y * scaleY));
            textMessageComboDescription.Color = hudColor;
            textMessageComboDescription.Visible = true;

            textMessageRemainingAmmo.Scale = scaleY;
            textMessageRemainingAmmo.Position = new Vector2((int)remainingAmmoOffset.X * scaleX, (int)(remainingAmmoOffset.Y * scaleY));
            textMessageRemainingAmmo.Color = hudColor;
            textMessageRemainingAmmo.Visible = true;

            // Left-side texts move right and right-side texts move left by half the title-safe
            // inset, matching the shift Draw applies to the icon rectangles.
            textMessageGreenCow.Position += new Vector2(titleSafe.X / 2, 0f);
            textMessageShield.Position += new Vector2(titleSafe.X / 2, 0f);
            textMessageTickTock.Position += new Vector2(titleSafe.X / 2, 0f);
            textMessageLevelScore.Position += new Vector2(-titleSafe.X / 2, 0f);
            textMessageComboScore.Position += new Vector2(-titleSafe.X / 2, 0f);
            textMessageComboDescription.Position += new Vector2(-titleSafe.X / 2, 0f);
            textMessageRemainingAmmo.Position += new Vector2(-titleSafe.X / 2, 0f);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        public void UnloadContent()
        {
            // After this, Reset, Update and Draw would dereference null fields, so LoadContent
            // must run again before any of them is used.
            spriteBatch.Dispose();
            spriteBatch = null;

            // The text manager may already be gone during shutdown; the fields are nulled either
            // way.
            if (FrameworkCore.TextManager != null)
            {
                FrameworkCore.TextManager.RemoveText(textMessageLives);
                FrameworkCore.TextManager.RemoveText(textMessageMapZoomed);
                FrameworkCore.TextManager.RemoveText(textMessageGreenCow);
                FrameworkCore.TextManager.RemoveText(textMessageShield);
                FrameworkCore.TextManager.RemoveText(textMessageTickTock);
                FrameworkCore.TextManager.RemoveText(textMessageRemainingAmmo);
                FrameworkCore.TextManager.RemoveText(textMessageLevelScore);
                FrameworkCore.TextManager.RemoveText(textMessageComboScore);
                FrameworkCore.TextManager.RemoveText(textMessageComboDescription);
            }

            textMessageLives = null;
            textMessageMapZoomed = null;
            textMessageGreenCow = null;
            textMessageShield = null;
            textMessageTickTock = null;
            textMessageRemainingAmmo = null;
            textMessageLevelScore = null;
            textMessageComboScore = null;
            textMessageComboDescription = null;
        }
        #endregion

        #region Reset

        public void Reset()
        {
            // Restarts the one-second fade-in. The cached last values and text strings are kept,
            // so texts reappear with their old content as the fade runs.
            elapsedHealth = 0f;
            elapsedTime = 0f;
            transparency = 0f;

            // Hides the texts at once, until Update assigns colours from the restarted fade.
            textMessageLives.Color = Color.Transparent;
            textMessageMapZoomed.Color = Color.Transparent;
            textMessageGreenCow.Color = Color.Transparent;
            textMessageShield.Color = Color.Transparent;
            textMessageTickTock.Color = Color.Transparent;
            textMessageRemainingAmmo.Color = Color.Transparent;
            textMessageLevelScore.Color = Color.Transparent;
            textMessageComboScore.Color = Color.Transparent;
            textMessageComboDescription.Color = Color.Transparent;
        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// This will be called each frame and will update the game
        /// logic.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // Both combo timers live in SwarmGame and advance here. Milliseconds is the
            // millisecond component of the frame's TimeSpan, so it equals the frame time only for
            // frames shorter than a second.
            SwarmGame.currentElapsedCombo += gameTime.ElapsedGameTime.Milliseconds;
            SwarmGame.currentElapsedComboDescription += gameTime.ElapsedGameTime.Milliseconds;

            // Once more than 1000 ms have accumulated, pending combo points are banked into the
            // level and life scores, multiplied by the kill count when there were kills: 50 points
            // with 4 kills adds 200, and 50 points with 0 kills adds 50.
            if (SwarmGame.currentElapsedCombo > 1000)
            {
                if (SwarmGame.currentComboKills > 0)
                {
                    SwarmGame.currentLevelScore += (SwarmGame.currentComboScore * SwarmGame.currentComboKills);
                    SwarmGame.currentLifeScore += (SwarmGame.currentComboScore * SwarmGame.currentComboKills);
                }
                else
                {
                    SwarmGame.currentLevelScore += SwarmGame.currentComboScore;
                    SwarmGame.currentLifeScore += SwarmGame.currentComboScore;
                }

                // Zeroing both means later passes through this block add nothing until new combo
                // points arrive.
                SwarmGame.currentComboScore = 0;
                SwarmGame.currentComboKills = 0;
            }

            elapsedHealth += gameTime.ElapsedGameTime.Milliseconds / 1000f;

            // Fades in linearly over one second after Reset: at 0.25 s transparency is 0.25 and
            // the text alpha is (byte)(150 * 0.25) = 37. The clamp stops it at exactly 1.
            if (transparency < 1f)
            {
                elapsedTime += gameTime.ElapsedGameTime.Milliseconds / 1000f;
                transparency = elapsedTime / 1f;
                if (transparency > 1f)
                {
                    transparency = 1f;
                }
            }

            Color hudColor = hudPickupColor;
            hudColor.A = (byte)(hudColor.A * transparency);

            // The zoom indicator reads "X 2" while the map is zoomed and is empty otherwise; the
            // string is rewritten only when the zoom state flips.
            if (SwarmGame.MapZoomed)
            {
                if (lastMapZoomed != SwarmGame.MapZoomed)
                {
                    lastMapZoomed = SwarmGame.MapZoomed;
                    textMessageMapZoomed.Text = "X 2";
                }

                // Once the fading alpha passes 10, the indicator uses a fixed alpha of 80 instead
                // of following the fade.
                if (hudColor.A > 10)
                {
                    textMessageMapZoomed.Color = new Color( hudColor, 80);
                }
                else
                {
                    textMessageMapZoomed.Color = hudColor;
                }
            }
            else if (!SwarmGame.MapZoomed)
            {
                if (lastMapZoomed != SwarmGame.MapZoomed)
                {
                    lastMapZoomed = SwarmGame.MapZoomed;
                    textMessageMapZoomed.Text = "";
                }

                textMessageGreenCow.Color = Color.Transparent;
            }


            // Counts are shown only from 2 upward, as "X n"; with 0 or 1 the text is blank and the
            // icon alone shows whether the item is held. The else branch also updates the cache,
            // so going from 2 to 1 and back to 2 rebuilds the string.
            if (SwarmGame.scores.ExtraLives > 1)
            {
                if (lastLives != SwarmGame.scores.ExtraLives)
                {
                    lastLives = SwarmGame.scores.ExtraLives;
                    textMessageLives.Text = "X " + SwarmGame.scores.ExtraLives.ToString();
                }

                // Lives use the fixed alpha 80 rather than the fading hudColor alpha.
                textMessageLives.Color = new Color(hudColor, 80);
            }
            else
            {
                lastLives = SwarmGame.scores.ExtraLives;
                textMessageLives.Text = "";
            }

            // Same rule as lives, formatted without the space, e.g. "X3".
            if (SwarmGame.GreenCows > 1)
            {
                if (lastGreenCows != SwarmGame.GreenCows)
                {
                    lastGreenCows = SwarmGame.GreenCows;
                    textMessageGreenCow.Text = "X" + lastGreenCows.ToString();
                }

                textMessageGreenCow.Color = hudColor;
            }
            else
            {
                lastGreenCows = SwarmGame.GreenCows;
                textMessageGreenCow.Text = "";
            }

            if (SwarmGame.Shields > 1)
            {
                if (lastShield != SwarmGame.Shields)
                {
                    lastShield = SwarmGame.Shields;
                    textMessageShield.Text = "X" + lastShield.ToString();
                }

                textMessageShield.Color = hudColor;
            }
            else
            {
                lastShield = SwarmGame.Shields;
                textMessageShield.Text = "";
            }


            if (SwarmGame.TickTocks > 1)
            {
                if (lastTickTocks != SwarmGame.TickTocks)
                {
                    lastTickTocks = SwarmGame.TickTocks;
                    textMessageTickTock.Text = "X" + lastTickTocks.ToString();
                }

                textMessageTickTock.Color = hudColor;
            }
            else
            {
                lastTickTocks = SwarmGame.TickTocks;
                textMessageTickTock.Text = "";
            }


            // Score texts are re-centred after each change; e.g. if the new string measures 60
            // pixels wide, PosX = (1620 - 30) * scaleX, which is 1060 on a 1280-wide viewport.
            if (lastLevelScore != SwarmGame.currentLevelScore)
            {
                lastLevelScore = SwarmGame.currentLevelScore;
                textMessageLevelScore.Text = lastLevelScore.ToString();

                Vector2 orig = (messageFont.MeasureString(textMessageLevelScore.Text)) / 2;

                textMessageLevelScore.PosX = (int)((remainingBugsOffset[0].X - orig.X) * scaleX);
            }

            if (lastComboScore != SwarmGame.currentComboScore)
            {
                lastComboScore = SwarmGame.currentComboScore;
                textMessageComboScore.Text = lastComboScore.ToString();

                Vector2 orig = (messageFont.MeasureString(textMessageComboScore.Text)) / 2;

                textMessageComboScore.PosX = (int)((remainingBugsOffset[1].X - orig.X) * scaleX);

            }

            // The combo kill count, cached as lastComboDescription, drives both the multiplier
            // text and the combo awards.
            if (lastComboDescription != SwarmGame.currentComboKills)
            {
                lastComboDescription = SwarmGame.currentComboKills;

                // Each award fires once per scores record, because its flag in scores blocks
                // repeats; CheckAwardChange and the AwardHasChanged slot signal the award code. A
                // jump from below 50 to 100 or more sets both awards in the same frame.
                if (!SwarmGame.scores.Get50XCombo && lastComboDescription >= 50)
                {
                    SwarmGame.CheckAwardChange = true;
                    SwarmGame.AwardHasChanged[(int)AwardManager.Quota50XCombo] = true;
                    SwarmGame.scores.Get50XCombo = true;
                }

                if (!SwarmGame.scores.Get100XCombo && lastComboDescription >= 100)
                {
                    SwarmGame.CheckAwardChange = true;
                    SwarmGame.AwardHasChanged[(int)AwardManager.Quota100XCombo] = true;
                    SwarmGame.scores.Get100XCombo = true;
                }

                // A count of 12 shows "12X"; zero clears the text.
                if (lastComboDescription > 0)
                {
                    textMessageComboDescription.Text = lastComboDescription.ToString() + "X";
                    Vector2 orig = (messageFont.MeasureString(textMessageComboDescription.Text)) / 2;

                    textMessageComboDescription.PosX = (int)((remainingBugsOffset[2].X - orig.X) * scaleX);
                }
                else
                {
                    textMessageComboDescription.Text = "";
                }
            }

            textMessageLevelScore.Color = hudColor;
            textMessageComboScore.Color = hudColor;
            textMessageComboDescription.Color = hudColor;

            // The ammo text is refreshed on change but not re-centred, so it stays anchored at its
            // left edge.
            if (lastRemainingAmmo != SwarmGame.CurrentAmmo)
            {
                lastRemainingAmmo = SwarmGame.CurrentAmmo;
                textMessageRemainingAmmo.Text = lastRemainingAmmo.ToString();
            }

            textMessageRemainingAmmo.Color = hudColor;

            // When ExtraLives rises above previousExtraLife, the timer counts up from 0 and Draw
            // shows the banner. Once the timer reaches 3 seconds the gain is acknowledged and the
            // timer returns to 0, which hides the banner. E.g. lives go from 1 to 2: about 3 s of
            // banner, then previousExtraLife becomes 2.
            if (previousExtraLife < SwarmGame.scores.ExtraLives && elapsedextraLife < 3)
            {
                elapsedextraLife += gameTime.ElapsedGameTime.Milliseconds / 1000f;
            }
            else if (previousExtraLife < SwarmGame.scores.ExtraLives && elapsedextraLife >= 3)
            {
                previousExtraLife = SwarmGame.scores.ExtraLives;
                elapsedextraLife = 0f;
            }
            else if (SwarmGame.scores.ExtraLives < previousExtraLife)
            {
                // A loss is acknowledged immediately, without a banner.
                previousExtraLife = SwarmGame.scores.ExtraLives;
            }
            else
            {
                // While the count is steady the timer stays at 0, so the next gain starts a fresh
                // 3 seconds.
                elapsedextraLife = 0;
            }
        }

        /// <summary>
        /// This will be called each frame and is used to draw the game.
        /// </summary>
        public void Draw()
        {
            // While paused, every text item is hidden and nothing is drawn; the texts are shown
            // again on the next unpaused Draw.
            if (SwarmGame.PauseGame)
            {
                textMessageLives.Visible = false;
                textMessageMapZoomed.Visible = false;
                textMessageGreenCow.Visible = false;
                textMessageShield.Visible = false;
                textMessageTickTock.Visible = false;
                textMessageRemainingAmmo.Visible = false;
                textMessageLevelScore.Visible = false;
                textMessageComboScore.Visible = false;
                textMessageComboDescription.Visible = false;

                return;
            }

            textMessageLives.Visible = true;
            textMessageMapZoomed.Visible = true;
            textMessageGreenCow.Visible = true;
            textMessageShield.Visible = true;
            textMessageTickTock.Visible = true;
            textMessageRemainingAmmo.Visible = true;
            textMessageLevelScore.Visible = true;
            textMessageComboScore.Visible = true;
            textMessageComboDescription.Visible = true;

            // Owned items and map dots use half alpha and missing items 0.15, both scaled by the
            // fade; at transparency 0.5 these become 0.25 and 0.075.
            Color hudHighlightColor = new Color(1f, 1f, 1f, 0.5f * transparency);
            Color hudObtainColor = new Color(1f, 1f, 1f, 0.15f * transparency);

            Color mapColor = new Color(1f, 1f, 1f, 0.5f * transparency);

            // No sprites are drawn until the swarm manager has bug positions, although the texts
            // were already made visible above.
            if (SwarmGame.CurrentGameLevel.SwarmManager.BugPositions == null)
                return;

            // The second pause flag skips sprite drawing but, unlike PauseGame, leaves the texts
            // visible.
            if (SwarmGame.PauseGame || SwarmGame.PauseGame2)
                return;

            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafe = viewport.TitleSafeArea;

            // Recomputed every frame, so sprites follow the current viewport size rather than the
            // ratios stored at load time.
            float screenX = viewport.Width / 1920f;
            float screenY = viewport.Height / 1080f;

            Vector3 position = new Vector3(mapPos.X * viewport.Width + titleSafe.X / 2f, 0f, mapPos.Y * viewport.Height - titleSafe.Y / 2f);

            // NonPremultiplied blending matches the straight-alpha colours built above. The
            // minimap is a 210-reference-pixel square starting 100 up and left of the centre,
            // scaled by the height ratio on both axes so it stays square; the player dot is a
            // 20-pixel square centred on the same point.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            //  MAP
            spriteBatch.Draw(mapTexture, new Rectangle((int)(position.X - 100 * screenY), (int)(position.Z - 100 * screenY), (int)(210 * screenY), (int)(210 * screenY)), mapColor);

            //  PLAYER
            spriteBatch.Draw(playerTexture, new Rectangle((int)(position.X - 10 * screenY), (int)(position.Z - 10 * screenY), (int)(20 * screenY), (int)(20 * screenY)), hudHighlightColor);

            //  ENEMIES
            for (int i = 0; i < 1000; i++)
            {
                // Positions are used directly as screen pixels. The list is read for at most 1000
                // entries, and a Vector2.Zero entry marks its end.
                Vector2 enemyPos = SwarmGame.CurrentGameLevel.SwarmManager.BugPositions[i];

                if (enemyPos == Vector2.Zero)
                    break;

                // Each dot is a 14-pixel square whose top-left lies 10 left of and 7 above the
                // stored point, all scaled by the height ratio.
                spriteBatch.Draw(enemyTexture, new Rectangle((int)(enemyPos.X - screenY * 10), (int)(enemyPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  GREENCOWS
            for (int i = 0; i < SwarmGame.GreenCowPositions.Count; i++)
            {
                Vector2 itemPos = SwarmGame.GreenCowPositions[i];

                // Every pickup kind uses the same dot texture and size as the enemies; only the
                // source list differs.
                spriteBatch.Draw(itemTexture, new Rectangle((int)(itemPos.X - screenY * 10), (int)(itemPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  SHIELDS
            for (int i = 0; i < SwarmGame.ShieldPositions.Count; i++)
            {
                Vector2 itemPos = SwarmGame.ShieldPositions[i];
                spriteBatch.Draw(itemTexture, new Rectangle((int)(itemPos.X - screenY * 10), (int)(itemPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  TICKTOCKS
            for (int i = 0; i < SwarmGame.TickTockPositions.Count; i++)
            {
                Vector2 itemPos = SwarmGame.TickTockPositions[i];
                spriteBatch.Draw(itemTexture, new Rectangle((int)(itemPos.X - screenY * 10), (int)(itemPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  AMMOS
            for (int i = 0; i < SwarmGame.AmmoPositions.Count; i++)
            {
                Vector2 itemPos = SwarmGame.AmmoPositions[i];
                spriteBatch.Draw(itemTexture, new Rectangle((int)(itemPos.X - screenY * 10), (int)(itemPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  HEALTH
            for (int i = 0; i < SwarmGame.HealthPositions.Count; i++)
            {
                Vector2 itemPos = SwarmGame.HealthPositions[i];
                spriteBatch.Draw(itemTexture, new Rectangle((int)(itemPos.X - screenY * 10), (int)(itemPos.Y - screenY * 7), (int)(screenY * 14), (int)(screenY * 14)), hudHighlightColor);
            }

            //  HEALTH
            if (SwarmGame.CurrentHealth > 0.1f)
            {
                // Above 10% health the frame is steady.
                spriteBatch.Draw(health1Texture, new Rectangle((int)(health1Offset.X * screenX), (int)(health1Offset.Y * screenY), (int)(health1Offset.Z * screenX), (int)(health1Offset.W * screenY)), hudHighlightColor);
            }
            else
            {
                // At or below 0.1 the frame blinks: health1 shows while elapsedHealth is between 0
                // and 0.2 s and health2 between 0.2 and 0.4 s. Passing 0.4 wraps the timer to 0,
                // giving a cycle of about 0.4 s.
                if (elapsedHealth > 0.2f)
                {
                    if (elapsedHealth > 0.4f)
                        elapsedHealth = 0f;

                    spriteBatch.Draw(health2Texture, new Rectangle((int)(health1Offset.X * screenX), (int)(health1Offset.Y * screenY), (int)(health1Offset.Z * screenX), (int)(health1Offset.W * screenY)), hudHighlightColor);
                }
                else
                {
                    spriteBatch.Draw(health1Texture, new Rectangle((int)(health1Offset.X * screenX), (int)(health1Offset.Y * screenY), (int)(health1Offset.Z * screenX), (int)(health1Offset.W * screenY)), hudHighlightColor);
                }
            }

            // The bar width is CurrentHealth times 482 reference pixels, so CurrentHealth acts as
            // a 0-to-1 fraction; at 0.5 on a 1920-wide viewport the bar is 241 pixels.
            spriteBatch.Draw(healthbarTexture, new Rectangle((int)(healthbarOffset.X * screenX), (int)(healthbarOffset.Y * screenY), (int)(SwarmGame.CurrentHealth * healthbarOffset.Z * screenX), (int)(healthbarOffset.W * screenY)), hudHighlightColor);

            //  GREENCOW
            if (SwarmGame.GreenCows > 0)
            {
                // Icons are highlighted when at least one is held and dimmed at zero, while their
                // count texts appear only from 2 upward.
                spriteBatch.Draw(greencowTexture, new Rectangle((int)(titleSafe.X / 2 + greencowOffset.X * screenX), (int)(greencowOffset.Y * screenY), (int)(greencowOffset.Z * screenX), (int)(greencowOffset.W * screenY)), hudHighlightColor);
            }
            else
            {
                spriteBatch.Draw(greencowTexture, new Rectangle((int)(titleSafe.X / 2 + greencowOffset.X * screenX), (int)(greencowOffset.Y * screenY), (int)(greencowOffset.Z * screenX), (int)(greencowOffset.W * screenY)), hudObtainColor);
            }

            //  SHIELDS
            if (SwarmGame.Shields > 0)
            {
                spriteBatch.Draw(shieldTexture, new Rectangle((int)(titleSafe.X / 2 + shieldsOffset.X * screenX), (int)(shieldsOffset.Y * screenY), (int)(shieldsOffset.Z * screenX), (int)(shieldsOffset.W * screenY)), hudHighlightColor);
            }
            else
            {
                spriteBatch.Draw(shieldTexture, new Rectangle((int)(titleSafe.X / 2 + shieldsOffset.X * screenX), (int)(shieldsOffset.Y * screenY), (int)(shieldsOffset.Z * screenX), (int)(shieldsOffset.W * screenY)), hudObtainColor);
            }

            //  TICKTOCKS
            if (SwarmGame.TickTocks > 0)
            {
                spriteBatch.Draw(ticktockTexture, new Rectangle((int)(titleSafe.X / 2 + ticktocksOffset.X * screenX), (int)(ticktocksOffset.Y * screenY), (int)(ticktocksOffset.Z * screenX), (int)(ticktocksOffset.W * screenY)), hudHighlightColor);
            }
            else
            {
                spriteBatch.Draw(ticktockTexture, new Rectangle((int)(titleSafe.X / 2 + ticktocksOffset.X * screenX), (int)(ticktocksOffset.Y * screenY), (int)(ticktocksOffset.Z * screenX), (int)(ticktocksOffset.W * screenY)), hudObtainColor);
            }

            //  LIFE
            if (SwarmGame.scores.ExtraLives > 0)
            {
                // The life icon is a 50-reference-pixel square at (48, 130), under the pickup row
                // and beside the lives count text.
                spriteBatch.Draw(lifeTexture, new Rectangle((int)(titleSafe.X / 2 + 48f * screenX), (int)(130f * screenY), (int)(50f * screenX), (int)(50f * screenY)), hudHighlightColor);
            }
            else
            {
                spriteBatch.Draw(lifeTexture, new Rectangle((int)(titleSafe.X / 2 + 48f * screenX), (int)(130f * screenY), (int)(50f * screenX), (int)(50f * screenY)), hudObtainColor);
            }

            // Weapon indices 0 to 7 map to their own textures, all drawn in the same rectangle;
            // any other value draws no weapon icon.
            switch (SwarmGame.CurrentWeapon)
            {
                case 0:
                    spriteBatch.Draw(bugsprayTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 1:
                    spriteBatch.Draw(m4Texture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 2:
                    spriteBatch.Draw(shotgunTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 3:
                    spriteBatch.Draw(smgTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 4:
                    spriteBatch.Draw(sniperTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 5:
                    spriteBatch.Draw(rocketlauncherTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 6:
                    spriteBatch.Draw(chaingunTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
                case 7:
                    spriteBatch.Draw(hammerheadTexture, new Rectangle((int)(-titleSafe.X / 2 + bugsprayOffset.X * screenX), (int)(bugsprayOffset.Y * screenY), (int)(bugsprayOffset.Z * screenX), (int)(bugsprayOffset.W * screenY)), hudHighlightColor);
                    break;
            }

            // The banner is 256 reference pixels wide, centred horizontally and placed 20% of the
            // way down the screen.
            if (elapsedextraLife > 0)
            {
                spriteBatch.Draw(extraLifeTexture, new Rectangle((int)(viewport.Width / 2 - 128f * screenX), (int)(viewport.Height * 0.2f), (int)(256f * screenX), (int)(256f * screenY)), hudHighlightColor);
            }

            spriteBatch.End();
        }
        #endregion

        #region Rotation
        /// <summary>
        /// Decomposes the first camera's view matrix and returns the heading (Y) of its rotation in
        /// radians; scale and translation are discarded.
        /// </summary>
        public float GetPlayerRotation()
        {
            Vector3 skaleV;
            Quaternion rotationV;
            Vector3 positionV;

            FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix.Decompose(out skaleV, out rotationV, out positionV);

            Vector3 euler = QuaternionToEuler(rotationV);

            return euler.Y;
        }

        /// <summary>
        /// Maps an XZ direction to degrees using the labels in its own comments: forward +Z is 0,
        /// right +X is 90, backward 180 and left 270. The zero vector returns -1 as a marker.
        /// </summary>
        private float Vector3dToDegree(Vector3 vector)
        {
            // X (left - right)
            // Z (back - forward)

            if (vector.X == 0)
            {
                if (vector.Z > 0)
                    return 0;        // forward
                else if (vector.Z == 0)
                    return -1;       // 0,0,0
                else
                    return 180;      // backward
            }
            else if (vector.Z == 0)
            {
                if (vector.X < 0)
                    return 270;      // left
                else
                    return 90;       // right
            }

            // Off-axis vectors take the arctangent of -X/Z in degrees, then add 180 when Z is
            // positive, nothing when X is positive, and 360 otherwise.
            float shiftDegree = ((float)Math.Atan((vector.X * -1) / vector.Z)) * (180.0f / (float)Math.PI);

            if (vector.Z * -1 < 0)
                return shiftDegree + 180;                                                        // quadrant 4 and 3     
            else if (vector.X > 0)
                return shiftDegree;                                                              // quadrant 1        
            else
                return shiftDegree + 360;                                                        // quadrant 2 
        }

        /// <summary>
        /// Converts a rotation to pitch (X), heading (Y) and roll (Z) in radians by rotating the
        /// Forward and Up unit vectors. For the identity rotation, forward is (0, 0, -1), which
        /// gives pitch asin(0) = 0 and heading ArcTanAngle(1, 0) = 0; the unrotated up then gives a
        /// roll of 0.
        /// </summary>
        public static Vector3 QuaternionToEuler(Quaternion rotation)
        {
            Vector3 o;
            o = new Vector3();

            Vector3 forward = Vector3.Transform(Vector3.Forward, rotation);
            Vector3 up = Vector3.Transform(Vector3.Up, rotation);

            o = AngleTo(new Vector3(0, 0, 0), forward);

            // When the pitch is exactly straight up or down, heading and roll cannot be separated,
            // so heading is read from the rotated up vector and roll is set to 0.
            if (o.X == MathHelper.PiOver2)
            {
                o.Y = ArcTanAngle(up.Z, up.X);
                o.Z = 0;
            }
            else if (o.X == -MathHelper.PiOver2)
            {
                o.Y = ArcTanAngle(-up.Z, -up.X);
                o.Z = 0;
            }
            else
            {
                // Rotate the up vector by the rotation described by the heading and
                // attitude angles
                up = Vector3.Transform(up, Matrix.CreateRotationY(-o.Y));
                // Undoing heading and then pitch leaves only roll in the up vector, which is
                // measured in its XY plane.
                up = Vector3.Transform(up, Matrix.CreateRotationX(-o.X));

                o.Z = ArcTanAngle(up.Y, -up.X);
            }

            return o;
        }

        /// <summary>
        /// Returns pitch in X from the arcsine of the normalized direction's height, and heading in
        /// Y from its horizontal components; Z stays 0.
        /// </summary>
        public static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 o;
            o = new Vector3();

            Vector3 d = Vector3.Normalize(location - from);

            o.X = (float)Math.Asin(d.Y);
            o.Y = ArcTanAngle(-d.Z, -d.X);

            return o;
        }

        /// <summary>
        /// Quadrant-aware arctangent of Y / X in radians, with results from -pi to pi. E.g.
        /// ArcTanAngle(-1, 1) = atan(-1) + pi = 3pi/4.
        /// </summary>
        public static float ArcTanAngle(float X, float Y)
        {
            // An X of zero returns +pi/2 for positive Y and -pi/2 otherwise, including when Y is
            // zero.
            if (X == 0)  // avoid divide by zero
            {
                if (Y > 0)
                    return MathHelper.PiOver2;
                else
                    return -MathHelper.PiOver2;
            }
            else if (X > 0)
            {
                return (float)Math.Atan(Y / X);
            }
            else if (X < 0)
            {
                if (Y > 0) return (float)Math.Atan(Y / X) + MathHelper.Pi;
                else return (float)Math.Atan(Y / X) - MathHelper.Pi;
            }
            else
                return 0;
        }
        #endregion
    }
    #endregion
}
