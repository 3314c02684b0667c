using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Render;

namespace Swarm
{
    /// <summary>
    /// Draws tracer streaks: glowing lines that fly from a muzzle to the point a shot hit.
    /// Each streak's head leaves the start at its speed and stops at the end; its tail follows
    /// a streak length behind and the streak is gone once the tail reaches the end too.
    /// </summary>
    public class TracerBulletManager : GameSceneNode
    {
        /// <summary>Streak colours, chosen by the index passed to Fire: 0 for the player's shots.</summary>
        private static readonly Color[] TracerColors =
        {
            new Color(255, 230, 150),
            new Color(255, 120, 80),
        };

        /// <summary>
        /// One streak in flight.
        /// </summary>
        private class Tracer
        {
            public bool Active;
            public Color Color;
            public Vector3 Start;
            public Vector3 Direction;
            public float PathLength;
            public float Speed;
            public float Length;
            public float Thickness;
            public bool Additive;
            public float Travelled;
        }

        private readonly List<Tracer> tracers = new List<Tracer>();
        private readonly VertexPositionColor[] quad = new VertexPositionColor[4];
        private readonly BasicEffect effect;

        public TracerBulletManager()
        {
            Name = "TracerBulletManager";
            effect = new BasicEffect(FrameworkCore.Game.GraphicsDevice);
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;
            effect.TextureEnabled = false;
            effect.World = Matrix.Identity;
        }

        /// <summary>
        /// Fires a streak of colour index from start to end at speed (units a second), length
        /// units long and thickness units wide; additive makes it glow (added to what is behind
        /// it) instead of being blended over it.
        /// </summary>
        public void Fire(int index, Vector3 start, Vector3 end, float speed, float length, float thickness, bool additive)
        {
            Tracer tracer = tracers.Find(t => t.Active == false);
            if (tracer == null)
            {
                tracer = new Tracer();
                tracers.Add(tracer);
            }

            Vector3 path = end - start;
            tracer.Active = true;
            tracer.Color = TracerColors[index];
            tracer.Start = start;
            tracer.PathLength = path.Length();
            tracer.Direction = path / tracer.PathLength;
            tracer.Speed = speed;
            tracer.Length = length;
            tracer.Thickness = thickness;
            tracer.Additive = additive;
            tracer.Travelled = 0f;
        }

        /// <summary>
        /// Moves the streaks on, except while the game is paused.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            if (SwarmGame.PauseGame)
            {
                return;
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Tracer tracer in tracers)
            {
                if (tracer.Active)
                {
                    tracer.Travelled += tracer.Speed * elapsed;
                    tracer.Active = tracer.Travelled - tracer.Length < tracer.PathLength;
                }
            }
        }

        /// <summary>
        /// Draws each streak as a quad along its path turned to face the camera, bright at the
        /// head and fading to nothing at the tail, testing depth without writing it.
        /// </summary>
        protected override void OnDraw(RenderTracer renderTracer)
        {
            GraphicsDevice device = renderTracer.Device;
            BlendState blendState = device.BlendState;
            DepthStencilState depthStencilState = device.DepthStencilState;
            RasterizerState rasterizerState = device.RasterizerState;

            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            effect.View = renderTracer.View;
            effect.Projection = renderTracer.Projection;
            Vector3 eye = Matrix.Invert(renderTracer.View).Translation;

            foreach (Tracer tracer in tracers)
            {
                if (tracer.Active == false)
                {
                    continue;
                }

                float head = Math.Min(tracer.Travelled, tracer.PathLength);
                float tail = MathHelper.Clamp(tracer.Travelled - tracer.Length, 0f, tracer.PathLength);
                if (head <= tail)
                {
                    continue;
                }

                Vector3 headPoint = tracer.Start + tracer.Direction * head;
                Vector3 tailPoint = tracer.Start + tracer.Direction * tail;
                Vector3 side = Vector3.Cross(tracer.Direction, eye - (headPoint + tailPoint) * 0.5f);
                side.Normalize();
                side *= tracer.Thickness * 0.5f;

                quad[0] = new VertexPositionColor(tailPoint - side, Color.Transparent);
                quad[1] = new VertexPositionColor(tailPoint + side, Color.Transparent);
                quad[2] = new VertexPositionColor(headPoint - side, tracer.Color);
                quad[3] = new VertexPositionColor(headPoint + side, tracer.Color);

                device.BlendState = tracer.Additive ? BlendState.Additive : BlendState.AlphaBlend;
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleStrip, quad, 0, 2);
            }

            device.BlendState = blendState;
            device.DepthStencilState = depthStencilState;
            device.RasterizerState = rasterizerState;
        }

        /// <summary>
        /// Releases the effect when the node is disposed.
        /// </summary>
        protected override void UnloadContent()
        {
            effect.Dispose();
        }
    }
}
