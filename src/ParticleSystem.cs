using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Helper;

namespace Swarm
{
    /// <summary>
    /// A pool of particles simulated on the CPU and drawn as camera-facing textured quads. A
    /// subclass fills in the settings. Each particle keeps only where and when it was born, its
    /// starting velocity and four random bytes; its place, size, spin and colour at any moment
    /// follow from those and the settings.
    /// </summary>
    public abstract class ParticleSystem
    {
        /// <summary>Particles drawn per draw call (keeps the 16-bit indices in range).</summary>
        private const int ParticlesPerBatch = 8000;

        private readonly ParticleSettings settings = new ParticleSettings();

        private ParticleVertex[] particles;
        private int firstParticle;
        private int particleCount;

        /// <summary>Seconds the system has been updated for; particles are born on this clock.</summary>
        private float currentTime;

        private Texture2D texture;
        private BasicEffect effect;
        private VertexPositionColorTexture[] vertices;
        private short[] indices;
        private Matrix view = Matrix.Identity;
        private Matrix projection = Matrix.Identity;

        protected ParticleSystem()
        {
        }

        /// <summary>
        /// Fills in the settings of this kind of particle system.
        /// </summary>
        protected abstract void InitializeSettings(ParticleSettings settings);

        /// <summary>
        /// Reads the settings and makes room for MaxParticles particles.
        /// </summary>
        public void Initialize()
        {
            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles];
            firstParticle = 0;
            particleCount = 0;
        }

        /// <summary>
        /// Loads the texture and makes the effect and the quad buffers.
        /// </summary>
        public void LoadContent()
        {
            texture = FrameworkCore.ContentManager.Load<Texture2D>(settings.TextureName);

            effect = new BasicEffect(FrameworkCore.Game.GraphicsDevice);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;
            effect.World = Matrix.Identity;
            effect.Texture = texture;

            vertices = new VertexPositionColorTexture[settings.MaxParticles * 4];
            int batch = Math.Min(settings.MaxParticles, ParticlesPerBatch);
            indices = new short[batch * 6];
            for (int i = 0; i < batch; i++)
            {
                indices[i * 6 + 0] = (short)(i * 4 + 0);
                indices[i * 6 + 1] = (short)(i * 4 + 1);
                indices[i * 6 + 2] = (short)(i * 4 + 2);
                indices[i * 6 + 3] = (short)(i * 4 + 0);
                indices[i * 6 + 4] = (short)(i * 4 + 2);
                indices[i * 6 + 5] = (short)(i * 4 + 3);
            }
        }

        /// <summary>
        /// Advances the system's clock and retires the oldest particles whose life is over.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            while (particleCount > 0 && currentTime - particles[firstParticle].Time >= LifeOf(ref particles[firstParticle]))
            {
                firstParticle = (firstParticle + 1) % particles.Length;
                particleCount--;
            }
        }

        /// <summary>
        /// Emits one particle at position. It keeps velocity scaled by
        /// EmitterVelocitySensitivity, plus a random sideways and upward speed. When the pool is
        /// full the particle is not emitted.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (particleCount == particles.Length)
            {
                return;
            }

            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, HelperMath.RandomNormal());
            float angle = HelperMath.RandomNormal() * MathHelper.TwoPi;
            velocity *= settings.EmitterVelocitySensitivity;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, HelperMath.RandomNormal());

            int index = (firstParticle + particleCount) % particles.Length;
            particles[index].Position = position;
            particles[index].Velocity = velocity;
            particles[index].Random.PackedValue = (uint)HelperMath.Random.NextInt64(1L << 32);
            particles[index].Time = currentTime;
            particleCount++;
        }

        /// <summary>
        /// Sets the view and projection the next Draw uses.
        /// </summary>
        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        /// <summary>
        /// Draws the living particles as they are at the system's clock (which Update advances),
        /// alpha blended, testing depth without writing it.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            Matrix camera = Matrix.Invert(view);
            Vector3 cameraRight = camera.Right;
            Vector3 cameraUp = camera.Up;

            int quadCount = 0;
            for (int i = 0; i < particleCount; i++)
            {
                int index = (firstParticle + i) % particles.Length;
                if (BuildQuad(ref particles[index], quadCount * 4, cameraRight, cameraUp))
                {
                    quadCount++;
                }
            }

            if (quadCount == 0)
            {
                return;
            }

            GraphicsDevice device = FrameworkCore.Game.GraphicsDevice;
            BlendState blendState = device.BlendState;
            DepthStencilState depthStencilState = device.DepthStencilState;
            RasterizerState rasterizerState = device.RasterizerState;

            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;

            effect.View = view;
            effect.Projection = projection;
            effect.CurrentTechnique.Passes[0].Apply();

            int batch = indices.Length / 6;
            for (int start = 0; start < quadCount; start += batch)
            {
                int count = Math.Min(batch, quadCount - start);
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, start * 4, count * 4, indices, 0, count * 2);
            }

            device.BlendState = blendState;
            device.DepthStencilState = depthStencilState;
            device.RasterizerState = rasterizerState;
        }

        /// <summary>
        /// A particle's life in seconds: Duration stretched by DurationRandomness times its first
        /// random byte.
        /// </summary>
        private float LifeOf(ref ParticleVertex particle)
        {
            return (float)settings.Duration.TotalSeconds * (1f + settings.DurationRandomness * particle.Random.R / 255f);
        }

        /// <summary>
        /// Writes the particle's quad at vertex offset, unless its life is over. The velocity
        /// slows (or speeds) linearly toward EndVelocity, the Gravity drift grows over the life,
        /// the size goes from the start size to the end size, and the colour fades in quickly
        /// and out slowly.
        /// </summary>
        private bool BuildQuad(ref ParticleVertex particle, int offset, Vector3 cameraRight, Vector3 cameraUp)
        {
            float age = currentTime - particle.Time;
            float life = LifeOf(ref particle);
            if (age >= life)
            {
                return false;
            }
            float t = age / life;

            float sizeRandom = particle.Random.G / 255f;
            float spinRandom = particle.Random.B / 255f;
            float colorRandom = particle.Random.A / 255f;

            Vector3 center = particle.Position
                + particle.Velocity * (age * (1f + (settings.EndVelocity - 1f) * t * 0.5f))
                + settings.Gravity * (age * t * 0.5f);

            float startSize = MathHelper.Lerp(settings.MinStartSize, settings.MaxStartSize, sizeRandom);
            float endSize = MathHelper.Lerp(settings.MinEndSize, settings.MaxEndSize, sizeRandom);
            float halfSize = MathHelper.Lerp(startSize, endSize, t) * 0.5f;

            float rotation = MathHelper.Lerp(settings.MinRotateSpeed, settings.MaxRotateSpeed, spinRandom) * age;
            float cos = (float)Math.Cos(rotation);
            float sin = (float)Math.Sin(rotation);
            Vector3 right = (cameraRight * cos + cameraUp * sin) * halfSize;
            Vector3 up = (cameraUp * cos - cameraRight * sin) * halfSize;

            Vector4 color = Vector4.Lerp(settings.MinColor.ToVector4(), settings.MaxColor.ToVector4(), colorRandom);
            color.W *= Math.Min(1f, t * 10f) * (1f - t);
            Color premultiplied = new Color(color.X * color.W, color.Y * color.W, color.Z * color.W, color.W);

            vertices[offset + 0] = new VertexPositionColorTexture(center - right + up, premultiplied, new Vector2(0, 0));
            vertices[offset + 1] = new VertexPositionColorTexture(center + right + up, premultiplied, new Vector2(1, 0));
            vertices[offset + 2] = new VertexPositionColorTexture(center + right - up, premultiplied, new Vector2(1, 1));
            vertices[offset + 3] = new VertexPositionColorTexture(center - right - up, premultiplied, new Vector2(0, 1));
            return true;
        }
    }
}
