/*
 * Builds a colored triangle mesh from a height map image and draws it centered on the world
 * origin. LoadContent must call LoadHeightData first, because that call sets the grid size and
 * heights that SetUpVertices and SetUpIndices read. Vertices are stored row by row at x + y *
 * width, and the indices point into that layout.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SwarmData;
#endregion

namespace Swarm
{
    internal class TerrainHeightMap
    {
        private Effect effect;
        private VertexPositionColor[] vertices;
        private VertexDeclaration myVertexDeclaration;
        private int[] indices;
        private int terrainWidth;
        private int terrainHeight;
        private float[,] heightData;
        private Texture2D heightMap;

        public void LoadContent()
        {
            effect = SwarmData.FrameworkCore.ContentManager.Load<Effect>("effects/effects");
            heightMap = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>("data/Stage/firststage");
            LoadHeightData(heightMap);
            SetUpVertices();
            SetUpIndices();
        }

        private void SetUpVertices()
        {
            float minHeight = float.MaxValue;
            float maxHeight = float.MinValue;
            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainHeight; y++)
                {
                    if (heightData[x, y] < minHeight)
                        minHeight = heightData[x, y];
                    if (heightData[x, y] > maxHeight)
                        maxHeight = heightData[x, y];
                }
            }

            vertices = new VertexPositionColor[terrainWidth * terrainHeight];
            for (int x = 0; x < terrainWidth; x++)
            {
                for (int y = 0; y < terrainHeight; y++)
                {
                    // Grid x maps to X and height to Y, while rows run along negative Z.
                    vertices[x + y * terrainWidth].Position = new Vector3(x,
                                                heightData[x, y], -y);

                    // Four equal height bands set the color: with min 0 and max 40, below 10 is
                    // blue, below 20 green, below 30 brown, the rest white. A flat map has max
                    // equal to min, so every vertex is white.
                    if (heightData[x, y] < minHeight + (maxHeight - minHeight) / 4)
                        vertices[x + y * terrainWidth].Color = Color.Blue;
                    else if (heightData[x, y] < minHeight + (maxHeight - minHeight) * 2 / 4)
                        vertices[x + y * terrainWidth].Color = Color.Green;
                    else if (heightData[x, y] < minHeight + (maxHeight - minHeight) * 3 / 4)
                        vertices[x + y * terrainWidth].Color = Color.Brown;
                    else
                        vertices[x + y * terrainWidth].Color = Color.White;
                }
            }

            myVertexDeclaration = VertexPositionColor.VertexDeclaration;
        }

        private void SetUpIndices()
        {
            // Two triangles per grid cell, three indices each; a map one pixel wide or high gives
            // no triangles.
            indices = new int[(terrainWidth - 1) * (terrainHeight - 1) * 6];
            int counter = 0;
            for (int y = 0; y < terrainHeight - 1; y++)
            {
                for (int x = 0; x < terrainWidth - 1; x++)
                {
                    int lowerLeft = x + y * terrainWidth;
                    int lowerRight = (x + 1) + y * terrainWidth;
                    int topLeft = x + (y + 1) * terrainWidth;
                    int topRight = (x + 1) + (y + 1) * terrainWidth;

                    // Both triangles share the topLeft–lowerRight diagonal and use the same
                    // winding, which decides which side gets culled.
                    indices[counter++] = topLeft;
                    indices[counter++] = lowerRight;
                    indices[counter++] = lowerLeft;

                    indices[counter++] = topLeft;
                    indices[counter++] = topRight;
                    indices[counter++] = lowerRight;
                }
            }
        }

        private void LoadHeightData(Texture2D heightMap)
        {
            terrainWidth = heightMap.Width;
            terrainHeight = heightMap.Height;

            Color[] heightMapColors = new Color[terrainWidth * terrainHeight];
            heightMap.GetData(heightMapColors);

            heightData = new float[terrainWidth, terrainHeight];
            for (int x = 0; x < terrainWidth; x++)
                for (int y = 0; y < terrainHeight; y++)
                    heightData[x, y] = heightMapColors[x + y * terrainWidth].R / 5.0f;
        }

        public void Draw(GameTime gameTime)
        {
            // Scaling by 10 stretches both the grid and the heights. The shift centers the grid on
            // the origin, moving Z forward because rows were laid along negative Z. A
            // 256-pixel-wide map spans X from -1280 to 1270.
            Matrix world = Matrix.CreateScale(10.0f) *
                 Matrix.CreateTranslation(-terrainWidth*10 / 2f, 10.0f, terrainHeight*10 / 2f);

            effect.CurrentTechnique = effect.Techniques["Colored"];
            effect.Parameters["xView"].SetValue(SwarmData.FrameworkCore.CurrentCamera.FirstCamera.ViewMatrix);
            effect.Parameters["xProjection"].SetValue(SwarmData.FrameworkCore.CurrentCamera.FirstCamera.ProjectionMatrix);
            effect.Parameters["xWorld"].SetValue(world);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // The primitive count is the index count divided by three, one per triangle.
                SwarmData.FrameworkCore.Game.GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList,
                                                               vertices, 0, vertices.Length,
                                                               indices, 0, indices.Length / 3);
            }
        }
    }
}
