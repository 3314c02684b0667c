using System.Collections.Generic;

namespace SwarmData.Collision
{
    /// <summary>
    /// A group of collision elements that hit tests run against (for example the world, or the
    /// units that can be shot).
    /// </summary>
    public class CollisionLayer
    {
        private readonly List<CollideElement> elements = new List<CollideElement>();

        /// <summary>The elements of the layer, in the order they were added.</summary>
        internal List<CollideElement> Elements
        {
            get { return elements; }
        }

        /// <summary>
        /// Adds an element to the layer; the element remembers the layer so that
        /// CollideElement.RemoveInLayer can take it out again.
        /// </summary>
        public void AddCollide(CollideElement collide)
        {
            elements.Add(collide);
            collide.Layer = this;
        }
    }
}
