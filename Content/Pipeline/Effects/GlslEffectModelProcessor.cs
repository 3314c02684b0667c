using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace SwarmPipeline.Effects
{
    /// <summary>
    /// Builds a model as ModelProcessor does, but every mesh part gets the *.glfx effect named
    /// by EffectFile instead of its imported material: the effect is built once as its own asset
    /// "effects/&lt;file name&gt;" and each part's material refers to it, so the loaded Model's
    /// ModelMeshPart.Effect is that effect (an EffectMaterial).
    /// </summary>
    [ContentProcessor(DisplayName = "Model with GLSL Effect - Swarm")]
    public class GlslEffectModelProcessor : ModelProcessor
    {
        ContentIdentity identity;

        /// <summary>
        /// The effect source, relative to the model's source file.
        /// </summary>
        public string EffectFile { get; set; }

        public override ModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            identity = input.Identity;
            return base.Process(input, context);
        }

        protected override MaterialContent ConvertMaterial(MaterialContent material, ContentProcessorContext context)
        {
            EffectMaterialContent effectMaterial = new EffectMaterialContent();
            effectMaterial.CompiledEffect = context.BuildAsset<EffectContent, CompiledEffectContent>(
                new ExternalReference<EffectContent>(EffectFile, identity),
                new GlslEffectImporter(),
                new GlslEffectProcessor(),
                "effects/" + Path.GetFileNameWithoutExtension(EffectFile).ToLowerInvariant());
            return effectMaterial;
        }
    }
}
