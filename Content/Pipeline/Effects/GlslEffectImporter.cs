/*
 * Reads a .glfx file whole as unparsed text; GlslEffectProcessor, the default processor, parses
 * and compiles it, and GlslEffectModelProcessor also builds through this importer.
 */
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace SwarmPipeline.Effects
{
    /// <summary>
    /// Imports a *.glfx effect source (the format GlslEffectSource describes) as its text.
    /// </summary>
    [ContentImporter(".glfx", DisplayName = "GLSL Effect Importer - Swarm", DefaultProcessor = "GlslEffectProcessor")]
    public class GlslEffectImporter : ContentImporter<EffectContent>
    {
        public override EffectContent Import(string filename, ContentImporterContext context)
        {
            EffectContent effect = new EffectContent();
            // GlslEffectProcessor passes this identity to Parse for error messages and writes its
            // SourceFilename into each shader record.
            effect.Identity = new ContentIdentity(filename);
            effect.EffectCode = File.ReadAllText(filename);
            return effect;
        }
    }
}
