using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace SwarmPipeline.Textures
{
    /// <summary>
    /// Makes a cube map of one square image by putting that image on all six faces.
    /// </summary>
    [ContentProcessor(DisplayName = "Cube Map of One Image - Swarm")]
    public class CubeMapProcessor : ContentProcessor<TextureContent, TextureCubeContent>
    {
        public override TextureCubeContent Process(TextureContent input, ContentProcessorContext context)
        {
            TextureCubeContent cube = new TextureCubeContent();
            cube.Identity = input.Identity;
            foreach (MipmapChain face in cube.Faces)
            {
                face.Add(input.Faces[0][0]);
            }
            return cube;
        }
    }
}
