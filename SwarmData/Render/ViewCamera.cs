using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Camera;

namespace SwarmData.Render
{
    /// <summary>
    /// A view on the scene: one or more cameras, each with its own viewport.
    /// </summary>
    public class ViewCamera
    {
        private readonly List<CameraBase> cameras = new List<CameraBase>();

        /// <summary>
        /// Creates the view with its first camera, which gets the given viewport and the
        /// viewport's aspect ratio.
        /// </summary>
        public ViewCamera(CameraBase camera, Rectangle viewportRect)
        {
            cameras.Add(camera);
            camera.SetViewport(new Viewport(viewportRect));
        }

        /// <summary>The camera at index 0.</summary>
        public CameraBase FirstCamera
        {
            get { return cameras[0]; }
        }

        public CameraBase GetCamera(int index)
        {
            return cameras[index];
        }

        /// <summary>
        /// Gives the camera at index a new viewport, and its projection the new aspect ratio.
        /// </summary>
        public void Resize(int index, int x, int y, int width, int height)
        {
            cameras[index].SetViewport(new Viewport(x, y, width, height));
        }
    }
}
