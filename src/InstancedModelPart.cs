/*
 * One part of an InstancedModel, read from the content written by the content pipeline's
 * InstancedModelWriter: the vertex count, each vertex (position, normal, texture coordinate), the
 * index count and each index as a 16-bit value. The part draws its triangles once for every
 * instance transform with the shared effect "effects/instancedmodel".
 */
#region Using statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Swarm
{
    /// <summary>
    /// A mesh part of an instanced model, drawn for a whole set of instance transforms.
    /// </summary>
    public class InstancedModelPart
    {
        GraphicsDevice graphicsDevice;
        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        int primitiveCount;

        /// <summary>
        /// The instanced model effect, loaded once by the content manager and shared by every part.
        /// </summary>
        Effect effect;

        /// <summary>
        /// The technique chosen by Initialize.
        /// </summary>
        EffectTechnique effectTechnique;

        /// <summary>
        /// A 1x1 white texture: the placeholder models carry no texture of their own.
        /// </summary>
        Texture2D texture;


        /// <summary>
        /// Reads the part's vertices and indices and loads the shared effect.
        /// </summary>
        internal InstancedModelPart(ContentReader input, GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[input.ReadInt32()];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new VertexPositionNormalTexture(input.ReadVector3(), input.ReadVector3(),
                                                              input.ReadVector2());
            }

            short[] indices = new short[input.ReadInt32()];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = input.ReadInt16();
            }

            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture),
                                            vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices);
            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indices.Length,
                                          BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);
            primitiveCount = indices.Length / 3;

            effect = input.ContentManager.Load<Effect>("effects/instancedmodel");

            texture = new Texture2D(graphicsDevice, 1, 1);
            texture.SetData(new Color[] { Color.White });
        }


        /// <summary>
        /// Selects the effect technique named like the instancing technique.
        /// </summary>
        public void Initialize(InstancingTechnique technique)
        {
            effectTechnique = effect.Techniques[technique.ToString()];
        }


        /// <summary>
        /// Draws the part once for each instance transform.
        /// </summary>
        public void Draw(InstancingTechnique technique, ref RefMatrix instanceTransforms, Matrix view, Matrix projection)
        {
            effect.CurrentTechnique = effectTechnique;
            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["Texture"].SetValue(texture);

            graphicsDevice.SetVertexBuffer(vertexBuffer);
            graphicsDevice.Indices = indexBuffer;

            foreach (Matrix world in instanceTransforms.instanceTransforms)
            {
                effect.Parameters["World"].SetValue(world);
                foreach (EffectPass pass in effectTechnique.Passes)
                {
                    pass.Apply();
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, primitiveCount);
                }
            }
        }


        /// <summary>
        /// Draws the part once for each instance transform with the given normal map.
        /// </summary>
        public void Draw(InstancingTechnique technique, ref Texture2D normalMap, ref RefMatrix instanceTransforms, Matrix view, Matrix projection)
        {
            effect.Parameters["NormalMap"].SetValue(normalMap);
            Draw(technique, ref instanceTransforms, view, projection);
        }
    }
}
