/*
 * Tunes the base particle system for explosion smoke: up to 200 light-gray to white puffs, each
 * living four seconds, thrown sideways and mostly upward, pulled down by gravity and spinning
 * either way.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SwarmData.GameObject;
using SwarmData.Helper;

namespace Swarm
{
    class ExplosionSmokeParticleSystem : ParticleSystem
    {
        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "textures/smoke";

            settings.MaxParticles = 200;

            settings.Duration = TimeSpan.FromSeconds(4);

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 50;

            settings.MinVerticalVelocity = -10;
            settings.MaxVerticalVelocity = 50;
            
            settings.Gravity = new Vector3(0, -20, 0);
            settings.EndVelocity = 0;

            settings.MinColor = Color.LightGray;
            settings.MaxColor = Color.White;

            settings.MinRotateSpeed = -2f;
            settings.MaxRotateSpeed = 2f;

            // Every puff starts at size 10 and ends at 100 to 200, so it grows ten- to twentyfold
            // over its four seconds.
            settings.MinStartSize = 10;
            settings.MaxStartSize = 10;

            settings.MinEndSize = 100;
            settings.MaxEndSize = 200;
        }
    }
}
