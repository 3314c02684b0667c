/*
 * Holds a list of per-instance world matrices that InstancedModel draw calls take by reference.
 */
#region Using statements
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Swarm
{
    public class RefMatrix 
    {
        public List<Matrix> instanceTransforms = new List<Matrix>();
    }
}
