using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// A sphere collision shape.
    /// </summary>
    public class CollideSphere : CollideElement
    {
        private readonly BoundingSphere localSphere;
        private BoundingSphere worldSphere;

        public CollideSphere(Vector3 center, float radius)
        {
            localSphere = new BoundingSphere(center, radius);
            worldSphere = localSphere;
        }

        /// <summary>The sphere in world space.</summary>
        public BoundingSphere BoundingSphere
        {
            get { return worldSphere; }
        }

        /// <summary>The radius of the sphere in world space.</summary>
        public float Radius
        {
            get { return worldSphere.Radius; }
        }

        /// <summary>
        /// Places the local sphere in the world with the given matrix (scaling the radius by
        /// the matrix's largest scale).
        /// </summary>
        public override void Transform(Matrix matrix)
        {
            worldSphere = localSphere.Transform(matrix);
        }

        internal override bool Intersects(Ray ray, out float distance, out Vector3 normal)
        {
            float? hit = ray.Intersects(worldSphere);
            distance = hit ?? 0f;
            normal = Vector3.Zero;
            if (hit == null)
            {
                return false;
            }

            Vector3 point = ray.Position + ray.Direction * distance;
            normal = Vector3.Normalize(point - worldSphere.Center);
            return true;
        }
    }
}
