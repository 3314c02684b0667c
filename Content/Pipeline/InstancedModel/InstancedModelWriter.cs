using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmPipeline.InstancedModel
{
    /// <summary>
    /// Writes an instanced model for the game's InstancedModelReader: the part count, then per
    /// part the vertex count, each vertex (position, normal, texture coordinate), the index count
    /// and each index as a 16-bit value.
    /// </summary>
    [ContentTypeWriter]
    public class InstancedModelWriter : ContentTypeWriter<InstancedModelContent>
    {
        protected override void Write(ContentWriter output, InstancedModelContent value)
        {
            output.Write(value.Parts.Count);
            foreach (InstancedModelContent.Part part in value.Parts)
            {
                output.Write(part.Vertices.Count);
                foreach (VertexPositionNormalTexture vertex in part.Vertices)
                {
                    output.Write(vertex.Position);
                    output.Write(vertex.Normal);
                    output.Write(vertex.TextureCoordinate);
                }

                output.Write(part.Indices.Count);
                foreach (int index in part.Indices)
                {
                    output.Write((short)index);
                }
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Swarm.InstancedModelReader, Swarm";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "Swarm.InstancedModel, Swarm";
        }
    }
}
