/*
 * Draws one textured ground square, 6000 units on a side at height 5, as two triangles from a
 * fixed vertex buffer. LoadContent must run first, because it stores the graphics device, loads
 * the effect and texture and builds the buffer. Draw sets the first camera's view-projection and
 * the texture on the effect's Simplest technique, then issues the two triangles once per pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Screen;

namespace Swarm
{
    class TerrainPlane
    {
        private GraphicsDevice device;
        private Effect effect;
        private VertexBuffer vertexBuffer;
        private VertexDeclaration vertexDeclaration;
        private Texture2D streetTexture;
   
        /// <summary>
        /// A 20-byte vertex layout: a position at byte 0 followed by a texture coordinate at byte
        /// 12, matching the field order.
        /// </summary>
        struct MyOwnVertexFormat
        {

            private Vector3 position;
            private Vector2 texCoord;

            public MyOwnVertexFormat(Vector3 position, Vector2 texCoord)
            {
                this.position = position;
                this.texCoord = texCoord;
            }

            public static VertexElement[] VertexElements = new VertexElement[]
		    {
			    new VertexElement( 0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0 ),
			    new VertexElement( 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0 ),
		    };

            /// <summary>
            /// Three position floats plus two texture floats, 4 bytes each, gives 20.
            /// </summary>
            public static int SizeInBytes = (3 + 2) * sizeof(float);
        }

        public void LoadContent()
        {
            device = FrameworkCore.Game.GraphicsDevice;

            effect = FrameworkCore.ContentManager.Load<Effect>("effects/simplest");

            streetTexture = FrameworkCore.ContentManager.Load<Texture2D>("textures/firststage");

            SetUpVertices();
        }

        private void SetUpVertices()
        {

            MyOwnVertexFormat[] vertices = new MyOwnVertexFormat[6];


            // Triangles 0-1-2 and 3-4-5 share the diagonal from (3000, -3000) to (-3000, 3000).
            // Texture coordinates run from 0 to 1 across the whole square, so the street texture
            // is stretched once over it.
            vertices[0] = new MyOwnVertexFormat(
                new Vector3(-3000f, 5, -3000f),               
                new Vector2(0, 0));
            vertices[1] = new MyOwnVertexFormat(
                new Vector3(-3000f, 5, 3000f),
                new Vector2(0, 1));
            vertices[2] = new MyOwnVertexFormat(
                new Vector3(3000f, 5, -3000f),
                new Vector2(1, 0));
            vertices[3] = new MyOwnVertexFormat(
                new Vector3(3000f, 5, -3000f),
                new Vector2(1, 0));
            vertices[4] = new MyOwnVertexFormat(
                new Vector3(-3000f, 5, 3000f),
                new Vector2(0, 1));
            vertices[5] = new MyOwnVertexFormat(
                new Vector3(3000f, 5, 3000f),
                new Vector2(1, 1));

            vertexBuffer = new VertexBuffer(device, new VertexDeclaration(MyOwnVertexFormat.VertexElements), vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData<MyOwnVertexFormat>(vertices);

            vertexDeclaration = vertexBuffer.VertexDeclaration;
        }

        public void Draw(GameTime gameTime)
        {

            // With culling off, the plane shows from either side whatever the winding of its
            // triangles.
            device.RasterizerState = RasterizerState.CullNone;
            
            effect.CurrentTechnique = effect.Techniques["Simplest"];
            effect.Parameters["xViewProjection"].SetValue(FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix * FrameworkCore.CurrentCamera.FirstCamera.ProjectionMatrix);
            effect.Parameters["xTexture"].SetValue(streetTexture);

                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    device.SetVertexBuffer(vertexBuffer);
                    // Two triangles starting at vertex 0 use all six vertices in the buffer.
                    device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
                }

        }
    }
}
