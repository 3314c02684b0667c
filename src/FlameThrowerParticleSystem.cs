/*
 * Configures a flickering fire particle effect by filling in the settings that the base particle
 * system reads. It holds no state of its own, and the constructor only calls the base constructor.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SwarmData.Render;
using SwarmData.Helper;
#endregion

namespace Swarm
{
    /// <summary>
    /// Custom particle system for creating a flickering flame effect.
    /// </summary>
    internal class FlameThrowerParticleSystem : ParticleSystem
    {
        #region Constructor


        public FlameThrowerParticleSystem()
            : base()
        {
            
        }


        #endregion

        #region Methods


        /// <summary>
        /// Particles live about one second, with a randomness factor of 1.5 on that lifetime. They
        /// ignore the emitter's motion and drift slowly, and the upward gravity of 0.1 makes them
        /// rise. They grow from 4–6 to 5–15 in size. The colour is chosen between two green-tinted
        /// values whose alpha ranges from 255 to 125.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/fire";

            settings.MaxParticles = 1000;
            settings.Duration = TimeSpan.FromSeconds(1d);
            settings.DurationRandomness = 1.5f;
            settings.EmitterVelocitySensitivity = 0.0f;
            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 0.1f;

            settings.MinVerticalVelocity = -0.05f;
            settings.MaxVerticalVelocity = 0.05f;

            settings.MinColor = new Color(50, 155, 0, 255); 
            settings.MaxColor = new Color(20, 155, 0, 125);

            settings.Gravity = new Vector3(0.0f, 0.1f, 0.0f);

            settings.MinRotateSpeed = -4;
            settings.MaxRotateSpeed = 4;

            settings.MinStartSize = 4f;
            settings.MaxStartSize = 6f;

            settings.MinEndSize = 5; 
            settings.MaxEndSize = 15;
        }


        #endregion
    }
}
