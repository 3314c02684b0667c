#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Swarm
{
    /// <summary>
    /// Custom particle system for a burning fire: slow flames that rise, spread a little and
    /// fade from orange to a pale yellow.
    /// </summary>
    class FireParticleSystem : ParticleSystem
    {
        public FireParticleSystem()
        {
        }

        /// <summary>
        /// Flames live two to four seconds, drift up to 8 units a second sideways and rise at
        /// 5-15, pulled further up as they age, and grow from 4-8 to 12-24 units.
        /// </summary>
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/fire";

            settings.MaxParticles = 500;

            settings.Duration = TimeSpan.FromSeconds(2);
            settings.DurationRandomness = 1f;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 8;

            settings.MinVerticalVelocity = 5;
            settings.MaxVerticalVelocity = 15;

            settings.Gravity = new Vector3(0, 10, 0);

            settings.EndVelocity = 0.5f;

            settings.MinColor = new Color(255, 160, 60, 200);
            settings.MaxColor = new Color(255, 230, 160, 255);

            settings.MinRotateSpeed = -1;
            settings.MaxRotateSpeed = 1;

            settings.MinStartSize = 4;
            settings.MaxStartSize = 8;

            settings.MinEndSize = 12;
            settings.MaxEndSize = 24;
        }
    }
}
