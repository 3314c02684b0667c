using Microsoft.Xna.Framework;
using SwarmData.Render;

namespace SwarmData
{
    /// <summary>
    /// What a frame draws: the 3D scene root, the 2D layers above it, the colour the back buffer
    /// is cleared with, and the tracer handed to the 3D nodes.
    /// </summary>
    public class RenderContext
    {
        /// <summary>
        /// The tracer of the current frame's 3D draw. It exists from the start (with a zero game
        /// time and a default light), because the game's threads read its game time.
        /// </summary>
        public RenderTracer renderTracer;

        private GameSceneNode[] scene2DLayers = new GameSceneNode[0];

        public RenderContext()
        {
            ClearColor = Color.Black;
            Scene3DRoot = new GameSceneNode();
            Scene2DTopLayer = new GameSceneNode();

            renderTracer = new RenderTracer();
            renderTracer.GameTime = new GameTime();
            renderTracer.View = Matrix.Identity;
            renderTracer.Projection = Matrix.Identity;
            renderTracer.Lighting = new RenderLighting();
            renderTracer.Lighting.ambientColor = new Color(96, 96, 96);
            renderTracer.Lighting.diffuseColor = Color.White;
            renderTracer.Lighting.direction = Vector3.Normalize(new Vector3(-1f, -1f, -1f));
        }

        /// <summary>The colour the back buffer is cleared with at the start of a frame.</summary>
        public Color ClearColor { get; set; }

        /// <summary>Root of the 3D scene.</summary>
        internal GameSceneNode Scene3DRoot { get; }

        /// <summary>The 2D layers, drawn in order above the 3D scene.</summary>
        internal GameSceneNode[] Scene2DLayers
        {
            get { return scene2DLayers; }
        }

        /// <summary>The 2D layer drawn above all other layers; it lasts for the whole game.</summary>
        internal GameSceneNode Scene2DTopLayer { get; }

        /// <summary>Replaces the 2D layers with <paramref name="count"/> new empty ones.</summary>
        public void CreateScene2DLayer(int count)
        {
            GameSceneNode[] layers = new GameSceneNode[count];
            for (int i = 0; i < count; i++)
            {
                layers[i] = new GameSceneNode();
            }
            scene2DLayers = layers;
        }

        /// <summary>Takes every node off the 3D scene root.</summary>
        public void ClearScene3DRoot(bool disposeChild)
        {
            Scene3DRoot.RemoveAllChild(disposeChild);
        }

        /// <summary>Takes every node off the 2D layers (the top layer is kept).</summary>
        public void ClearScene2DLayer(bool disposeChild)
        {
            for (int i = 0; i < scene2DLayers.Length; i++)
            {
                scene2DLayers[i].RemoveAllChild(disposeChild);
            }
        }
    }
}
