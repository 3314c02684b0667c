/*
 * Defines the per-vertex layout used to draw particles, matching fields to vertex shader inputs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Swarm
{
    #region ParticleVertex
    /// <summary>
    /// Custom vertex structure for drawing particles.
    /// </summary>
    struct ParticleVertex
    {
        /// <summary>
        /// 12 bytes for Position, 12 for Velocity, 4 for the packed Color and 4 for Time give 32.
        /// </summary>
        public const int SizeInBytes = 32;

        public Vector3 Position;
        public Vector3 Velocity;
        public Color Random;
        public float Time;

        /// <summary>
        /// Offsets follow field order. Velocity goes through the Normal slot and Time through
        /// texture coordinate 0, so the shader must read them under those usages.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementFormat.Vector3,
                                    VertexElementUsage.Position, 0),

            new VertexElement(12, VertexElementFormat.Vector3,
                                     VertexElementUsage.Normal, 0),

            new VertexElement(24, VertexElementFormat.Color,
                                     VertexElementUsage.Color, 0),

            new VertexElement(28, VertexElementFormat.Single,
                                     VertexElementUsage.TextureCoordinate, 0),
        };
    }
        #endregion
}
