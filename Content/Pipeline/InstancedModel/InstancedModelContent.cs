using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmPipeline.InstancedModel
{
    /// <summary>
    /// An instanced model as the processor leaves it: its parts, each a triangle list.
    /// </summary>
    public class InstancedModelContent
    {
        /// <summary>
        /// One part: vertices already in model space and the indices of its triangles.
        /// </summary>
        public class Part
        {
            public List<VertexPositionNormalTexture> Vertices = new List<VertexPositionNormalTexture>();
            public List<int> Indices = new List<int>();
        }

        /// <summary>
        /// The parts in the order the game reads them.
        /// </summary>
        public List<Part> Parts = new List<Part>();
    }
}
