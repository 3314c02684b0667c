using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// The answer of a hit test: which element was hit, how far along the ray, where and with
    /// which surface normal. A cleared result has no hit and an infinite distance.
    /// </summary>
    public class CollisionResult
    {
        /// <summary>Distance along the ray to the hit (float.MaxValue when nothing was hit).</summary>
        public float distance;

        /// <summary>The element that was hit, or null.</summary>
        public CollideElement detectedCollide;

        /// <summary>The point where the ray meets the element.</summary>
        public Vector3? intersect;

        /// <summary>The outward surface normal of the element at the hit point.</summary>
        public Vector3? normal;

        /// <summary>
        /// The three corners of the hit triangle. Spheres and boxes have no triangles, so they
        /// stay zero, which the decal code reads as "no triangle".
        /// </summary>
        public Vector3[] triangles = new Vector3[3];

        /// <summary>How many elements the ray crossed (ResultType.Ordered counts all of them).</summary>
        public int collideCount;

        public CollisionResult()
        {
            Clear();
        }

        /// <summary>
        /// Forgets the last hit, so the result can be reused for the next test.
        /// </summary>
        public void Clear()
        {
            distance = float.MaxValue;
            detectedCollide = null;
            intersect = null;
            normal = null;
            triangles[0] = Vector3.Zero;
            triangles[1] = Vector3.Zero;
            triangles[2] = Vector3.Zero;
            collideCount = 0;
        }
    }
}
