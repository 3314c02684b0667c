using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// A ray used as the source of hit tests.
    /// </summary>
    public class CollideRay : CollideElement
    {
        private Vector3 localPosition;
        private Vector3 localDirection;

        /// <summary>The ray in world space.</summary>
        public Ray Ray { get; set; }

        public CollideRay(Vector3 position, Vector3 direction)
        {
            localPosition = position;
            localDirection = direction;
            Ray = new Ray(position, direction);
        }

        /// <summary>
        /// Places the local ray in the world with the given matrix.
        /// </summary>
        public override void Transform(Matrix matrix)
        {
            Ray = new Ray(Vector3.Transform(localPosition, matrix), Vector3.TransformNormal(localDirection, matrix));
        }

        /// <summary>
        /// Moves the ray to a new world position and direction.
        /// </summary>
        public void Transform2(Vector3 position, Vector3 direction)
        {
            Ray = new Ray(position, direction);
        }

        /// <summary>
        /// A ray has no volume, so another ray never hits it.
        /// </summary>
        internal override bool Intersects(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.Zero;
            return false;
        }
    }
}
