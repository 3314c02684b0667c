using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Render;

namespace SwarmData.GameObject
{
    /// <summary>
    /// A scene node that draws a model. Its world matrix is its own WorldTransform (the callers
    /// set full world matrices there), turned first by the root axis. BasicEffect parts are set
    /// up here (camera, the scene light, fog); for any other effect the RenderingCustomEffect
    /// event lets the owner set the effect's parameters before the part is drawn.
    /// </summary>
    public class GameModel : GameSceneNode
    {
        /// <summary>Distance where the fog starts and where it hides everything.</summary>
        private const float FogStart = 1000f;
        private const float FogEnd = 6000f;

        /// <summary>
        /// What a handler of RenderingCustomEffect needs: the frame's tracer, the effect about to
        /// draw, and the world matrix of the mesh it draws.
        /// </summary>
        public class RenderingCustomEffectEventArgs : EventArgs
        {
            public RenderTracer RenderTracer;
            public Effect Effect;
            public Matrix World;
        }

        private readonly GameResourceModel modelData;
        private readonly Matrix[] boneTransforms;
        private readonly RenderingCustomEffectEventArgs customEffectArgs = new RenderingCustomEffectEventArgs();
        private readonly BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);
        private Matrix rootAxis = Matrix.Identity;

        /// <summary>
        /// Loads the model at path through FrameworkCore.ContentManager.
        /// </summary>
        public GameModel(string path)
        {
            modelData = new GameResourceModel(FrameworkCore.ContentManager.Load<Model>(path));
            boneTransforms = new Matrix[modelData.model.Bones.Count];
            ActiveLighting = true;
        }

        /// <summary>
        /// Raised for each mesh effect that is not a BasicEffect, just before it draws.
        /// </summary>
        public event EventHandler<RenderingCustomEffectEventArgs> RenderingCustomEffect;

        public GameResourceModel ModelData
        {
            get { return modelData; }
        }

        /// <summary>
        /// Each bone's world matrix: its absolute transform in the model, turned by the root axis
        /// and placed by WorldTransform. Worked out afresh on every read, so it follows the
        /// latest WorldTransform.
        /// </summary>
        public Matrix[] BoneTransforms
        {
            get
            {
                UpdateBoneTransforms();
                return boneTransforms;
            }
        }

        /// <summary>Whether meshes whose bounding sphere is outside the view are skipped.</summary>
        public bool EnableCulling { get; set; }

        /// <summary>Whether BasicEffect parts fade into the clear colour with distance.</summary>
        public bool ActiveFog { get; set; }

        /// <summary>Whether BasicEffect parts are lit by the tracer's scene light (on by default).</summary>
        public bool ActiveLighting { get; set; }

        /// <summary>
        /// Sets a rotation applied to the model before its world matrix (to lay a model down,
        /// for example).
        /// </summary>
        public void SetRootAxis(Matrix rootAxis)
        {
            this.rootAxis = rootAxis;
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {
            UpdateBoneTransforms();
            frustum.Matrix = renderTracer.View * renderTracer.Projection;

            foreach (ModelMesh mesh in modelData.model.Meshes)
            {
                Matrix world = boneTransforms[mesh.ParentBone.Index];
                if (EnableCulling && frustum.Intersects(mesh.BoundingSphere.Transform(world)) == false)
                {
                    continue;
                }

                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    if (basicEffect != null)
                    {
                        SetBasicEffect(basicEffect, renderTracer, world);
                    }
                    else if (RenderingCustomEffect != null)
                    {
                        customEffectArgs.RenderTracer = renderTracer;
                        customEffectArgs.Effect = effect;
                        customEffectArgs.World = world;
                        RenderingCustomEffect(this, customEffectArgs);
                    }
                }
                mesh.Draw();
            }
        }

        private void SetBasicEffect(BasicEffect effect, RenderTracer renderTracer, Matrix world)
        {
            effect.World = world;
            effect.View = renderTracer.View;
            effect.Projection = renderTracer.Projection;

            effect.LightingEnabled = ActiveLighting;
            if (ActiveLighting)
            {
                RenderLighting lighting = renderTracer.Lighting;
                effect.AmbientLightColor = lighting.ambientColor.ToVector3();
                effect.DirectionalLight0.Enabled = true;
                effect.DirectionalLight0.DiffuseColor = lighting.diffuseColor.ToVector3();
                effect.DirectionalLight0.Direction = lighting.direction;
                effect.DirectionalLight1.Enabled = false;
                effect.DirectionalLight2.Enabled = false;
            }

            effect.FogEnabled = ActiveFog;
            if (ActiveFog)
            {
                effect.FogColor = FrameworkCore.RenderContext.ClearColor.ToVector3();
                effect.FogStart = FogStart;
                effect.FogEnd = FogEnd;
            }
        }

        private void UpdateBoneTransforms()
        {
            Matrix world = rootAxis * WorldTransform;
            for (int i = 0; i < boneTransforms.Length; i++)
            {
                boneTransforms[i] = modelData.absoluteBoneTransforms[i] * world;
            }
        }
    }
}
