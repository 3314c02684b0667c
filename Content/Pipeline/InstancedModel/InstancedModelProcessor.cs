using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmPipeline.InstancedModel
{
    /// <summary>
    /// Turns an imported scene into an instanced model: every geometry batch of every mesh
    /// becomes one part, its positions and normals moved into model space by the mesh's
    /// absolute transform.
    /// </summary>
    [ContentProcessor(DisplayName = "Instanced Model - Swarm")]
    public class InstancedModelProcessor : ContentProcessor<NodeContent, InstancedModelContent>
    {
        public override InstancedModelContent Process(NodeContent input, ContentProcessorContext context)
        {
            InstancedModelContent model = new InstancedModelContent();
            AddParts(input, model);
            return model;
        }

        /// <summary>
        /// Adds the parts of a node's mesh, then those of its children, depth first.
        /// </summary>
        static void AddParts(NodeContent node, InstancedModelContent model)
        {
            MeshContent mesh = node as MeshContent;
            if (mesh != null)
            {
                Matrix transform = mesh.AbsoluteTransform;
                foreach (GeometryContent geometry in mesh.Geometry)
                {
                    VertexChannel<Vector3> normals =
                        geometry.Vertices.Channels.Get<Vector3>(VertexChannelNames.Normal());
                    VertexChannel<Vector2> textureCoordinates =
                        geometry.Vertices.Channels.Get<Vector2>(VertexChannelNames.TextureCoordinate(0));

                    InstancedModelContent.Part part = new InstancedModelContent.Part();
                    for (int i = 0; i < geometry.Vertices.VertexCount; i++)
                    {
                        part.Vertices.Add(new VertexPositionNormalTexture(
                            Vector3.Transform(geometry.Vertices.Positions[i], transform),
                            Vector3.Normalize(Vector3.TransformNormal(normals[i], transform)),
                            textureCoordinates[i]));
                    }
                    part.Indices.AddRange(geometry.Indices);
                    model.Parts.Add(part);
                }
            }

            foreach (NodeContent child in node.Children)
            {
                AddParts(child, model);
            }
        }
    }
}
