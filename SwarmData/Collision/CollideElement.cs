using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// A shape that takes part in hit tests. It keeps its shape in local space and is moved
    /// into the world by Transform.
    /// </summary>
    public abstract class CollideElement
    {
        public string Name { get; set; }

        /// <summary>The scene node this shape belongs to (a unit, a weapon...).</summary>
        public NodeBase Owner { get; set; }

        /// <summary>The layer the element was added to, or null.</summary>
        internal CollisionLayer Layer { get; set; }

        /// <summary>
        /// Places the local shape in the world with the given matrix.
        /// </summary>
        public abstract void Transform(Matrix matrix);

        /// <summary>
        /// Tests a ray against the world shape. On a hit it gives the distance along the ray
        /// (in units of the ray direction's length) and the outward surface normal there.
        /// </summary>
        internal abstract bool Intersects(Ray ray, out float distance, out Vector3 normal);

        /// <summary>
        /// Takes the element out of the layer it was added to.
        /// </summary>
        public void RemoveInLayer()
        {
            if (Layer != null)
            {
                Layer.Elements.Remove(this);
                Layer = null;
            }
        }
    }
}
