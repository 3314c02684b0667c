/*
 * Steps a ray outward one unit at a time from Position along Direction. It stops at the first step
 * where the recorded height exceeds Height, or after ProjectionDistance steps. Fields act as
 * inputs and outputs: set Position, Direction, Height and ProjectionDistance, call Query, then
 * read CollisionDetected, CollisionDistance, CollisionPoint and ObstacleHeight.
 */
using Microsoft.Xna.Framework;
using SwarmData.Render;
using SwarmData;

namespace Swarm
{
    /// <summary>
    /// The RayQuery class defines a ray used for a line query on the height map.
    /// </summary>
    internal class RayQuery
    {
        /// <summary>
        /// The origin of the ray.
        /// </summary>
        public Vector3 Position = Vector3.Zero;

        /// <summary>
        /// The direction the ray is pointing.
        /// </summary>
        public Vector3 Direction = Vector3.Zero;

        #region Internal Fields

        /// <summary>
        /// The height to test the ray against.
        /// </summary>
        public float Height;

        /// <summary>
        /// The absolute distance the ray should be projected.
        /// </summary>
        public float ProjectionDistance;

        /// <summary>
        /// The output point of collision for the ray, if one was found.
        /// </summary>
        public Vector3 CollisionPoint = Vector3.Zero;

        /// <summary>
        /// The inspection point is the point checked for a collision during iteration.
        /// </summary>
        private Vector3 inspectionPoint = Vector3.Zero;

        /// <summary>
        /// Height map collision distance is recorded as an output.
        /// </summary>
        public float CollisionDistance;


        public float ObstacleHeight;

        public bool CollisionDetected;


        #endregion

        private int posX;
        private int posY;
        private int posZ;


        public void Query()
        {
            CollisionDetected = false;

            // Preset so a ray that hits nothing reports its full length. A ProjectionDistance of
            // zero or less runs no steps and reports no collision.
            CollisionDistance = ProjectionDistance;
            for (float distance = 0; distance < ProjectionDistance; distance++)
            {
                // Distance counts in multiples of Direction's length, so one step equals one world
                // unit only when Direction has unit length.
                inspectionPoint = Position + Direction * distance;

                // World X and Z from -3000 to 2999 map to indices 0–5999, for example X = -3500
                // gives -500, which clamps to 0, and X = 3200 gives 6200, which clamps to 5999.
                posX = (int)inspectionPoint.X+3000;
                posZ = (int)inspectionPoint.Z+3000;
                if (posX < 0) { posX = 0; }
                if (posZ < 0) { posZ = 0; }
                if (posX > 5999) { posX = 5999; }
                if (posZ > 5999) { posZ = 5999; }

                if (posY > Height)
                {
                    CollisionPoint = inspectionPoint;
                    CollisionDistance = distance;
                    ObstacleHeight = posY;
                    CollisionDetected = true;
                    // Only the first hit is recorded.
                    return;
                }
            }
        }
        public void Query(float angle)
        {
            // Rotates Forward (0, 0, -1) about Y, so angle 0 aims along -Z and π/2 aims along -X.
            Direction = Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(angle));
            Query();
        }

    }
}
