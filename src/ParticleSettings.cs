using System;
using Microsoft.Xna.Framework;

namespace Swarm
{
    /// <summary>
    /// How a particle system's particles look and move. Each particle picks its own values
    /// between each Min and Max.
    /// </summary>
    public class ParticleSettings
    {
        /// <summary>The texture drawn on each particle.</summary>
        public string TextureName;

        /// <summary>How many particles can be alive at once; more are not emitted.</summary>
        public int MaxParticles = 100;

        /// <summary>How long a particle lives.</summary>
        public TimeSpan Duration = TimeSpan.FromSeconds(1);

        /// <summary>Stretches each particle's life by up to this fraction of Duration.</summary>
        public float DurationRandomness;

        /// <summary>How much of the velocity passed to AddParticle the particle keeps.</summary>
        public float EmitterVelocitySensitivity = 1f;

        /// <summary>Range of the random sideways (X/Z plane) starting speed.</summary>
        public float MinHorizontalVelocity, MaxHorizontalVelocity;

        /// <summary>Range of the random upward (Y) starting speed.</summary>
        public float MinVerticalVelocity, MaxVerticalVelocity;

        /// <summary>
        /// A drift that grows from nothing at birth to this velocity (units per second) at the end
        /// of the particle's life.
        /// </summary>
        public Vector3 Gravity;

        /// <summary>The particle's speed at the end of its life, as a fraction of its starting speed.</summary>
        public float EndVelocity = 1f;

        /// <summary>Range of the particle colour (alpha included).</summary>
        public Color MinColor = Color.White, MaxColor = Color.White;

        /// <summary>Range of the spin in radians per second.</summary>
        public float MinRotateSpeed, MaxRotateSpeed;

        /// <summary>Range of the size when the particle is born.</summary>
        public float MinStartSize = 1f, MaxStartSize = 1f;

        /// <summary>Range of the size when the particle dies.</summary>
        public float MinEndSize = 1f, MaxEndSize = 1f;
    }
}
