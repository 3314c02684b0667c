using Microsoft.Xna.Framework;

namespace SwarmData.Render
{
    /// <summary>
    /// The scene's light for the current frame: an ambient colour and one directional light.
    /// </summary>
    public class RenderLighting
    {
        public Color ambientColor;
        public Color diffuseColor;

        /// <summary>The direction the light shines in (from the light toward the scene).</summary>
        public Vector3 direction;
    }
}
