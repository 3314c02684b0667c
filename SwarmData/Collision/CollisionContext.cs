using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// Runs hit tests of a ray against the elements of a collision layer.
    /// </summary>
    public class CollisionContext
    {
        /// <summary>
        /// Tests the source ray against every element of the layer and writes the answer into
        /// result (which the caller clears first): Any takes the first element crossed, Min and
        /// Ordered the nearest one, and Ordered also counts every crossing in collideCount. A hit
        /// is only kept when it is nearer than what result already holds.
        /// </summary>
        public void HitTest(CollideElement source, ref CollisionLayer targetLayer, ResultType resultType, ref CollisionResult result)
        {
            Ray ray = ((CollideRay)source).Ray;
            bool found = false;

            foreach (CollideElement element in targetLayer.Elements)
            {
                float distance;
                Vector3 normal;
                if (element.Intersects(ray, out distance, out normal) == false)
                {
                    continue;
                }

                if (resultType == ResultType.Ordered || found == false)
                {
                    result.collideCount++;
                }
                found = true;

                if (distance < result.distance)
                {
                    result.distance = distance;
                    result.detectedCollide = element;
                    result.intersect = ray.Position + ray.Direction * distance;
                    result.normal = normal;
                }

                if (resultType == ResultType.Any)
                {
                    return;
                }
            }
        }
    }
}
