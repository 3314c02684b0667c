using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Swarm
{
    /// <summary>
    /// The model ProjectileManager draws for one kind of projectile, with room for its bone
    /// transforms.
    /// </summary>
    public class ProjetileObject
    {
        public Model Model;
        public Matrix[] Transforms;
        public ProjectileTypes Type;
    }
}
