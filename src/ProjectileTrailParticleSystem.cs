/*
 * Sets up a smoke particle effect whose puffs linger, drift slowly and swell as they age, to trail
 * behind a moving source. The base ParticleSystem reads these values through the
 * InitializeSettings override.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;


namespace Swarm
{
    /// <summary>
    /// Custom particle system for creating the continuous flame and smoke
    /// that gets left behind the projectile as it flies through the air.
    /// </summary>
    class ProjectileTrailParticleSystem : ParticleSystem
    {
        #region Constructor

       
        public ProjectileTrailParticleSystem()
        { }


        #endregion

        #region Initialization


        /// <summary>
        /// Helper used by the constructor to specify the
        /// trail particle system settings.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/smoke";

            settings.MaxParticles = 10000;

            settings.Duration = TimeSpan.FromSeconds(7);
            // Randomness applied to the seven-second lifetime, so the puffs do not all expire
            // together.
            settings.DurationRandomness = 1.5f;

            settings.EmitterVelocitySensitivity = 0.1f; // high number makes particles move with attached source

            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 1.0f;

            // The vertical range is symmetric, so puffs may drift up or down.
            settings.MinVerticalVelocity = -1.0f;
            settings.MaxVerticalVelocity = 1.0f;

            //Arguments: r, g, b, and alpha value
            settings.MinColor = new Color(64, 96, 128, 255);
            settings.MaxColor = new Color(255, 255, 255, 128);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 2;
            settings.MaxStartSize = 4;

            // End sizes exceed start sizes, so each puff grows from 2–4 at birth to 5–15 by the
            // end of its life.
            settings.MinEndSize = 5;
            settings.MaxEndSize = 15;
        }

        #endregion
    }
}
