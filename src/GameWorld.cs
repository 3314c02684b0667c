using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.GameObject;
using SwarmData.Render;

namespace Swarm
{
    /// <summary>
    /// The level's scenery, as its WorldInLevel describes it: the world model, the sky model
    /// (which can follow the camera) and the cube map the weapons reflect.
    /// </summary>
    public class GameWorld : GameSceneNode
    {
        private readonly WorldInLevel info;
        private readonly GameModel worldModel;
        private readonly GameModel skyModel;
        private readonly Matrix skyTransform;
        private readonly TextureCube textureCubeMap;

        /// <summary>
        /// Loads the models and the cube map of info. Axes are rotations in degrees.
        /// </summary>
        public GameWorld(WorldInLevel info)
        {
            this.info = info;

            worldModel = new GameModel(info.WorldModelFile);
            worldModel.ActiveFog = info.FogEnable;
            worldModel.ActiveLighting = info.LightingEnable;
            worldModel.WorldTransform = Matrix.CreateScale(info.Scale) * Rotation(info.WorldModelAxis) *
                Matrix.CreateTranslation(info.WorldModelPosition);

            if (info.SkyModelFile.Length > 0)
            {
                skyModel = new GameModel(info.SkyModelFile);
                skyModel.ActiveLighting = false;
                skyTransform = Matrix.CreateScale(info.SkyModelScale) * Rotation(info.SkyModelAxis);
                skyModel.WorldTransform = skyTransform * Matrix.CreateTranslation(info.SkyModelPosition);
            }

            textureCubeMap = FrameworkCore.ContentManager.Load<TextureCube>(info.WorldCubemapFile);
        }

        /// <summary>The environment the weapon models reflect.</summary>
        public TextureCube TextureCubeMap
        {
            get { return textureCubeMap; }
        }

        /// <summary>
        /// Keeps a following sky centred on the camera.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            if (skyModel != null && info.SkyFollowOwner)
            {
                skyModel.WorldTransform = skyTransform *
                    Matrix.CreateTranslation(FrameworkCore.CurrentCamera.FirstCamera.Position + info.SkyModelPosition);
            }

            base.OnUpdate(gameTime);
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {
            if (skyModel != null)
            {
                skyModel.Draw(renderTracer);
            }
            worldModel.Draw(renderTracer);

            base.OnDraw(renderTracer);
        }

        /// <summary>
        /// The rotation of a model placed with angles in degrees (X pitch, Y yaw, Z roll), as the
        /// level and spec files give them.
        /// </summary>
        internal static Matrix Rotation(Vector3 degrees)
        {
            return Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(degrees.Y), MathHelper.ToRadians(degrees.X),
                                                 MathHelper.ToRadians(degrees.Z));
        }
    }
}
