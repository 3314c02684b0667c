using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmData.Camera
{
    /// <summary>
    /// A camera: an eye position, a view matrix and a perspective projection. Subclasses decide
    /// where the eye is and where it looks.
    /// </summary>
    public abstract class CameraBase
    {
        private float fieldOfView = MathHelper.PiOver4;
        private float aspectRatio = 4f / 3f;
        private float nearPlane = 1f;
        private float farPlane = 1000f;

        protected Vector3 position;
        protected Matrix viewMatrix = Matrix.Identity;
        private Matrix projectionMatrix;

        protected CameraBase()
        {
            UpdateProjection();
        }

        /// <summary>The eye position in world space.</summary>
        public Vector3 Position
        {
            get { return position; }
        }

        public Matrix ViewMatrix
        {
            get { return viewMatrix; }
        }

        public Matrix ProjectionMatrix
        {
            get { return projectionMatrix; }
        }

        /// <summary>
        /// An angle in radians added to the camera's pitch (positive looks up).
        /// </summary>
        public float PitchAdjust { get; set; }

        /// <summary>
        /// The heading in radians: 0 looks along -Z, and it grows turning left (about +Y).
        /// </summary>
        public float Yaw { get; set; }

        /// <summary>The part of the screen this camera draws into.</summary>
        public Viewport Viewport { get; private set; }

        /// <summary>
        /// Sets the perspective projection (the name's spelling is the callers'): a vertical
        /// field of view in radians, the aspect ratio width / height, and the near and far planes.
        /// </summary>
        public void SetPespective(float fieldOfView, float width, float height, float near, float far)
        {
            this.fieldOfView = fieldOfView;
            aspectRatio = width / height;
            nearPlane = near;
            farPlane = far;
            UpdateProjection();
        }

        /// <summary>
        /// Gives the camera a viewport and takes its aspect ratio into the projection.
        /// </summary>
        internal void SetViewport(Viewport viewport)
        {
            Viewport = viewport;
            aspectRatio = (float)viewport.Width / viewport.Height;
            UpdateProjection();
        }

        private void UpdateProjection()
        {
            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
        }
    }
}
