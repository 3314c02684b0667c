#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Swarm
{
    /// <summary>
    /// Custom particle system for the fireball of an explosion: bright orange flames thrown out
    /// fast in every direction, slowing down and swelling as they burn out.
    /// </summary>
    class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem()
        {
        }

        /// <summary>
        /// Flames live one to one and a half seconds and keep the emitter's velocity. They fly
        /// out sideways and upward, lose nine tenths of their speed and grow from 8-12 to
        /// 40-80 units.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/fire";

            settings.MaxParticles = 300;

            settings.Duration = TimeSpan.FromSeconds(1);
            settings.DurationRandomness = 0.5f;

            settings.EmitterVelocitySensitivity = 1f;

            settings.MinHorizontalVelocity = 10;
            settings.MaxHorizontalVelocity = 40;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 40;

            settings.Gravity = new Vector3(0, -10, 0);

            settings.EndVelocity = 0.1f;

            settings.MinColor = new Color(255, 140, 40, 255);
            settings.MaxColor = new Color(255, 230, 150, 255);

            settings.MinRotateSpeed = -1.5f;
            settings.MaxRotateSpeed = 1.5f;

            settings.MinStartSize = 8;
            settings.MaxStartSize = 12;

            settings.MinEndSize = 40;
            settings.MaxEndSize = 80;
        }
    }
}
