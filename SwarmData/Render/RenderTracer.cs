using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmData.Render
{
    /// <summary>
    /// What a scene node needs to draw itself in the current frame: the device, the frame's
    /// time, the current camera's view and projection, and the scene's light.
    /// </summary>
    public class RenderTracer
    {
        public GraphicsDevice Device;
        public GameTime GameTime;
        public Matrix View;
        public Matrix Projection;
        public RenderLighting Lighting;
    }
}
