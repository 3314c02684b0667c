/*
 * Tracks player health on a 0 to 10 scale. AdjustHealth applies scaled damage or healing, spends
 * an extra life or marks death, and publishes health as a 0 to 1 fraction in
 * SwarmGame.CurrentHealth. Update, called every frame, advances the timer that spaces out hits and
 * plays heartbeat or flatline sounds at low health. While the player is dead, Update also raises
 * the red fade value and tilts the camera pitch. Draw renders that red full-screen overlay once
 * IsDead is set, and LoadContent must run before Draw because Draw uses the SpriteBatch it
 * creates.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Swarm
{
    public class Health
    {
        private SpriteBatch spriteBatch = null;
        private Texture2D redDeath = null;
        /// <summary>
        /// Health runs from 0 to 10, where 10 is full; AdjustHealth clamps it to that range.
        /// </summary>
        public float healthLevel = 10.0f;
        /// <summary>
        /// Set once the death sound has played, so it plays only once per death; while set, hit
        /// sounds are also skipped, and Update clears it whenever IsDead is false.
        /// </summary>
        private bool deathPlayer = false;
        public bool Active = false;

        public bool IsDead = false;

        private byte[] fadeLevel = new byte[] { 255, 255, 225, 200, 150, 100, 80, 80, 80, 80, 80 };
        private int[] pulseSize = new int[] { 120, 130, 124, 120, 120, 120, 120, 120, 120, 120, 120 };
        private int[] pulseSizeCorner = new int[] { 55, 50, 53, 55, 55, 55, 55, 55, 55, 55, 55 };
        /// <summary>
        /// Milliseconds between pulse toggles, indexed by the whole part of healthLevel, so there
        /// must be 11 entries for levels 0 to 10: level 1 waits 50 ms, level 2 waits 90 ms, and
        /// every other level waits 1000 ms.
        /// </summary>
        private int[] pulseTime = new int[] { 1000, 50, 90, 1000, 1000, 1000, 1000, 1000, 1000, 1000, 1000 };
        private Vector2 mapPos = new Vector2(0.02f, 0.02f);
        private Vector3 offsetGreenCow = new Vector3(55, 150, 85);
        private Vector3 offsetShields = new Vector3(55, 250, 85);
        private Vector3 offsetTickTocks = new Vector3(55, 350, 85);

        /// <summary>
        /// Milliseconds accumulated since the last pulse toggle.
        /// </summary>
        private long pulseTimer = 0;
        private bool showPulse = false;
        /// <summary>
        /// Milliseconds since the last damaging hit; AdjustHealth ignores damage until this exceeds
        /// 500.
        /// </summary>
        private long hitGapTimer = 0;
        /// <summary>
        /// Alpha factor for the red death overlay, raised each Update while dead and reset to 0
        /// while alive.
        /// </summary>
        private float deathFadeIn = 0.0f;

        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(SwarmData.FrameworkCore.Game.GraphicsDevice);
            redDeath = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("textures/red");
        }

        public void UnloadContent()
        {
            spriteBatch.Dispose();
            spriteBatch = null;
        }

        public void AdjustHealth(float setting, bool bugBite, int bugType = 0)
        {
            // Damage is halved, then halved again on difficulty 0 or doubled on difficulty 2, so a
            // setting of -2 becomes -0.5, -1 or -2. Any damage resets the combo kill count, even
            // when the hit is then ignored.
            if (setting < 0)
            {
                SwarmGame.currentComboKills = 0;

                setting = setting / 2;

                if (SwarmGame.scores.Difficulty == 0)
                {
                    setting = setting / 2;
                }
                else if (SwarmGame.scores.Difficulty == 2)
                {
                    setting = setting * 2f;
                }
            }

            // Damage arriving within 500 ms of the previous hit fails both branches and leaves
            // health unchanged.
            if (setting < 0 && hitGapTimer > 500)
            {  
                if (!deathPlayer)
                {
                    if (bugBite)
                    {
                        if (bugType == 1)
                        {
                            GameSound.Play(SoundTrack.WaspAttack);
                        }
                        else
                        {
                            GameSound.Play(SoundTrack.BugAttack2);
                        } 
                    }

                    // Randomi(0, 2) picks one of three hit sounds, and the final else covers any
                    // result other than 0 or 1.
                    int result = SwarmData.Helper.HelperMath.Randomi(0, 2);
                    if (result == 0)
                        GameSound.Play(SoundTrack.JonnyHit1);
                    else if (result == 1)
                        GameSound.Play(SoundTrack.JonnyHit2);
                    else
                        GameSound.Play(SoundTrack.JonnyHit3);
                }

                // Receives the health level from before this hit, truncated to an int.
                SwarmGame.BugSplat.Damage((int)healthLevel);

                // Health never drops below 0: at 0.4 health, a hit of -1 leaves 0.
                if (healthLevel + setting < 0)
                {
                    healthLevel = 0;
                }
                else
                {
                    healthLevel += setting;
                }

                // The gap timer restarts only when damage was actually applied.
                hitGapTimer = 0;
            }
            else if (setting > 0)
            {
                healthLevel += setting;
            }

            // Pulls health back to 10 when it passes the maximum.
            if (healthLevel > 10)
                healthLevel = 10.0f;

            // When health runs out, an extra life is spent if one remains and health refills to
            // 10; otherwise the player is marked dead.
            if (healthLevel <= 0)
            {
                if (SwarmGame.scores.ExtraLives > 0)
                {
                    SwarmGame.scores.ExtraLives--;
                    SwarmGame.CurrentStage.DisplayPickup((int)SwarmGame.GamePadUsed, "USED A LIFE!", 3.0f);
                    SwarmGame.SaveGame = true;
                    GameSound.Play(SoundTrack.Health);
                    healthLevel = 10;
                }
                else
                {
                    IsDead = true;
                    SwarmGame.SinglePlayer.Life = 0;

                    if (!deathPlayer)
                    {
                        GameSound.Play(SoundTrack.JonnyDeath);
                        deathPlayer = true;
                    }
                }
            }

            // Published as a fraction, so 7.5 health gives 0.75.
            SwarmGame.CurrentHealth = healthLevel / 10;
        }

        public void Update(GameTime gameTime)
        {
            // While dead, the overlay alpha climbs by 0.002 per call up to 90, and the camera
            // pitch grows by the same step without a cap.
            if (IsDead)
            {
                deathFadeIn += 0.002f;
                if (deathFadeIn > 90.0f)
                {
                    deathFadeIn = 90.0f;
                }

                SwarmData.FrameworkCore.CurrentCamera.FirstCamera.PitchAdjust += 0.002f;
            }
            else
            {
                deathPlayer = false;
                deathFadeIn = 0.0f;
            }

            // The hit gap timer keeps advancing even while dead.
            hitGapTimer += gameTime.ElapsedGameTime.Milliseconds;

            // Skips the heartbeat when health is outside 0 to 10, which also keeps the pulseTime
            // index in range.
            if (healthLevel < 0 || healthLevel > 10)
                return;

            // TimeSpan ticks are 100 ns, so dividing by 10000 gives milliseconds.
            pulseTimer += gameTime.ElapsedGameTime.Ticks / System.TimeSpan.TicksPerMillisecond;

            if (pulseTimer > pulseTime[(int)healthLevel])
            {
                // Each elapsed interval flips showPulse, and sounds play only on the flip to true,
                // so at 1000 ms intervals a heartbeat plays every 2 seconds. The comparisons are
                // exact floats, so only whole values such as 3.0 match.
                if (!showPulse && !IsDead)
                {
                    showPulse = true;

                    if (healthLevel == 3)
                    {
                        GameSound.Play(SoundTrack.Heartbeat);
                    }

                    if (healthLevel == 2)
                    {
                        GameSound.Play(SoundTrack.Heartbeat);
                        GameSound.Play(SoundTrack.Heartbeat);
                    }

                    if (healthLevel == 1)
                    {
                        GameSound.Play(SoundTrack.Heartbeat);
                        GameSound.Play(SoundTrack.Heartbeat);
                        GameSound.Play(SoundTrack.Heartbeat);
                    }

                    if (healthLevel == 0)
                    {
                        // Refills health to 10 here if an extra life remains, without changing
                        // ExtraLives; otherwise the flatline plays.
                        if (SwarmGame.scores.ExtraLives > 0)
                        {
                            GameSound.Play(SoundTrack.Health);
                            healthLevel = 10;
                        }
                        else
                        {
                            GameSound.Play(SoundTrack.Flatline);
                        }
                    }
                }
                else
                {
                    showPulse = false;
                }

                pulseTimer = 0;
            }
        }


        public void Draw()
        {
            // Nothing is drawn when health is out of range or either pause flag is set.
            if (healthLevel < 0 || healthLevel > 10)
            {
                return;
            }

            if (SwarmGame.PauseGame || SwarmGame.PauseGame2)
            {
                return;
            }

            Viewport v = SwarmData.FrameworkCore.ScreenManager.GraphicsDevice.Viewport;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (IsDead)
            {
                // Stretches the red texture over the whole viewport, with its alpha taken from
                // deathFadeIn.
                spriteBatch.Draw(redDeath, new Rectangle(0, 0, v.Width, v.Height), null, new Color(255.0f, 255.0f, 255.0f, deathFadeIn));
            }

            spriteBatch.End();
        }
    }
}
