#region File Description
//-----------------------------------------------------------------------------
// Projectile.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
#endregion

namespace Swarm
{
    /// <summary>
    /// A plain mutable record with public fields and no methods; any code that moves, collides or
    /// retires a projectile reads and writes these fields directly.
    /// </summary>
    class Projectile
    {
        /// <summary>
        /// A new instance starts with type None and Active false, and World starts as identity
        /// while Scale starts at zero.
        /// </summary>
        public ProjectileTypes Type = ProjectileTypes.None;
        public Vector3 Position = Vector3.Zero;
        public Vector3 Direction = Vector3.Zero;
        public Vector3 Scale = Vector3.Zero;
        public Matrix World = Matrix.Identity;
        public bool Active;
        public Vector3 StartPosition = Vector3.Zero;
        public float Velocity;
        public float MaxDistanceTravel;
        public float Energy = 200;
        /// <summary>
        /// The default collision extent is 20 by 5, and Energy defaults to 200.
        /// </summary>
        public Vector2 CollisionSize = new Vector2(20, 5);
        public bool Transparent = true;
        public Vector3 ImpactPos = Vector3.Zero;
        public Vector3 ImpactNormal = Vector3.Zero;
        public Vector3 V1 = Vector3.Zero;
        public Vector3 V2 = Vector3.Zero;
        public Vector3 V3 = Vector3.Zero;
        public ParticleEmitter TrailEmitter;
    }
}
