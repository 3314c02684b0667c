namespace SwarmData
{
    /// <summary>
    /// The display settings a game asks for when it starts (see <see cref="FrameworkCore"/>).
    /// </summary>
    public class GraphicsInfo
    {
        /// <summary>Requested back buffer width in pixels.</summary>
        public int screenWidth;

        /// <summary>Requested back buffer height in pixels.</summary>
        public int screenHeight;

        /// <summary>
        /// The pixel shader profile of the XNA 3.1 build. MonoGame picks its shader model from the
        /// effect files, so this value is kept for the caller only and not used.
        /// </summary>
        public object pixelShaderProfile;

        /// <summary>
        /// The vertex shader profile of the XNA 3.1 build, kept like <see cref="pixelShaderProfile"/>.
        /// </summary>
        public object vertexShaderProfile;
    }
}
