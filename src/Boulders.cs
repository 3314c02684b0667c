/*
 * Throws clusters of instanced rocks outward from a point and draws them all in one instanced
 * call. AddMound fills the shared rock list, OnUpdate moves every rock that is still above the
 * ground, and OnDraw copies each rock's World matrix into a reused buffer for the draw. A rock
 * travels along its direction while a downward pull grows every update, until its height reaches
 * zero. After that it stops updating and keeps its last pose. Init must run before any draw,
 * because OnDraw uses the first loaded model.
 */
namespace Swarm
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using SwarmData;
    using SwarmData.Render;
    using SwarmData.Helper;

    public class Boulders : GameSceneNode
    {
        #region Fields

        List<InstancedModel> instancedModel = new List<InstancedModel>();

        /// <summary>
        /// Holds every rock ever added; landed rocks stay in it, so they keep being drawn.
        /// </summary>
        List<Boulder> instancedMounds = new List<Boulder>();

        GameTime currentGameTime = new GameTime();

        int maxCount;

        RefMatrix instanceTransforms = new RefMatrix();

        Texture2D NormalMap;

        #endregion

        #region Properties

        /// <summary>
        /// The Maximum number of Mounds to add in the field
        /// </summary>
        public int MaxCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }

        public List<Boulder> Boulder
        {
            get { return instancedMounds; }
            set { instancedMounds = value; }
        }

        #endregion

        #region Ctor

        public Boulders()
        {
            Init();
        }

        #endregion

        #region Methods

        public void Init()
        {
            instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/rocks/rocks/rocks/rock"));
            instancedModel[0].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            NormalMap = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/smokesplat_norm");
        }

        public void AddMound(Vector3 pos, float size)
        {

            // The cast truncates toward zero, so a product below 1 adds no rocks at all.
            int num = (int)(HelperMath.RandomNormal() * 10);

            for (int i = 0; i < num; i++)
            {
                Boulder rock = new Boulder();
                rock.Position = pos;
                // Height is forced just above zero whatever pos.Y is, so the new rock passes the
                // above-ground check in OnUpdate on its first update.
                rock.Position.Y = 0.1f;
                rock.Scale = new Vector3(size);
                rock.Direction = HelperMath.RandomVector2();

                // Flipping a negative Y makes every rock start moving upward or level.
                if (rock.Direction.Y < 0)
                    rock.Direction.Y *= -1;
                instancedMounds.Add(rock);
            }

        }

        #endregion

        #region GameSceneNode Members

        protected override void UnloadContent()
        {
            instancedModel.Clear();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            if (SwarmGame.PauseGame)
            {
                return;
            }
            currentGameTime = gameTime;
            for (int i = 0; i < instancedMounds.Count; i++)
            {


                if (instancedMounds[i].Position.Y > 0)
                {
                    // Rotation is re-randomized on each update rather than accumulated, so a rock
                    // jumps to a new random orientation every frame.
                    instancedMounds[i].Rotation = HelperMath.RandomVector() * MathHelper.TwoPi;
                    // The step per update is a fixed 20 times Direction, minus the accumulated
                    // pull on Y.
                    instancedMounds[i].PositionOffset = instancedMounds[i].Direction * 20;
                    instancedMounds[i].PositionOffset.Y -= instancedMounds[i].gravity;
                    instancedMounds[i].World = Matrix.CreateScale(instancedMounds[i].Scale) *
                                               Matrix.CreateFromQuaternion(
                                                   Quaternion.CreateFromYawPitchRoll(instancedMounds[i].Rotation.X,
                                                                                     instancedMounds[i].Rotation.Y,
                                                                                     instancedMounds[i].Rotation.Z)) *
                                               Matrix.CreateRotationY(instancedMounds[i].Rotation.Y) *
                                               Matrix.CreateTranslation(instancedMounds[i].Position +
                                                                        instancedMounds[i].PositionOffset);
                    // Scale and rotation add no translation, so this equals Position plus
                    // PositionOffset.
                    instancedMounds[i].Position = instancedMounds[i].World.Translation;
                    // The pull grows by the elapsed milliseconds divided by 150. At 16 ms per
                    // frame that is about 0.107, so a rock with Direction.Y of 0.5 rises about 10
                    // units per update at first and starts falling after roughly 94 updates.
                    instancedMounds[i].gravity += gameTime.ElapsedGameTime.Milliseconds / 150f;
                }
                else
                    instancedMounds[i].Position.Y = 0;

            }
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {
            // The buffer is rebuilt from scratch on every draw, so it matches the current rock
            // list.
            instanceTransforms.instanceTransforms.Clear();
            for (int i = 0; i < instancedMounds.Count; i++)
            {
                instanceTransforms.instanceTransforms.Add(instancedMounds[i].World);
            }
            if (instancedMounds.Count > 0)
                instancedModel[0].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
        }

        #endregion
    }



    /// <summary>
    /// Plain data for one rock. Being a class lets OnUpdate change fields such as Position.Y
    /// through the list indexer.
    /// </summary>
    public class Boulder
    {
        public long Elapsed;
        public Vector3 Position = Vector3.Zero;
        public Vector3 PositionOffset = Vector3.Zero;
        public Vector3 Scale = new Vector3();
        public Vector3 Rotation = Vector3.Zero;
        public Matrix World = Matrix.Identity;
        public Vector3 Direction = Vector3.Zero;
        public float gravity;

    }
}
