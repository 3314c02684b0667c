#region Using Statements
using System.Collections.Generic;

using SwarmData;
using SwarmData.Render;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;    
#endregion

namespace Swarm
{
    public class DirtMounds : GameSceneNode
    {
        List<InstancedModel> instancedModel = new List<InstancedModel>();

        int maxCount = 0;
        public int MaxCount { get { return maxCount; } set { maxCount = value; } }

        List<DirtMound> instancedMounds = new List<DirtMound>();

        GameTime currentGameTime = new GameTime();
        public List<DirtMound> DirtMound { get { return instancedMounds; } set { instancedMounds = value; } }

        RefMatrix instanceTransforms = new RefMatrix();
        Texture2D NormalMap;

        public DirtMounds()
        {
            Init();
        }
      
        /// <summary>
        /// Init instancing material information and add instanced asset entry
        /// </summary>
        public void Init()
        {
            instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Mounds/Mounds/Mounds/Mound"));
            instancedModel[0].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);

            NormalMap = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/smokesplat_norm");
        }
        
        /// <summary>
        /// Adds a new mound instance below the ground so that it rises into place.
        /// </summary>
        public void AddMound(Vector3 pos, float size)
        {
            DirtMound mound = new DirtMound();
            mound.Position = pos;
            mound.Position.Y = -10.0f;
            mound.Scale = new Vector3(size);
            instancedMounds.Add(mound);

            SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.AddNode(mound);
        }
        
        /// <summary>
        /// UnLoadContent should be the place where all of the cleanup takes place.
        /// </summary>
        protected override void UnloadContent()
        {           
            instancedModel.Clear();
        }
        
        /// <summary>
        /// Raise the mounds into place and update the world matrix
        /// of every instance each frame
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            if (SwarmGame.PauseGame) return;

            currentGameTime = gameTime;

            for (int j = 0; j < instancedMounds.Count; j++)
            {
                // set position, rotation, and scale for current instance
                if (instancedMounds[j].Position.Y < 0.0f)
                {
                    instancedMounds[j].Position.Y += (gameTime.ElapsedGameTime.Milliseconds / 100.0f);
                }
                else instancedMounds[j].Position.Y = 0.0f;

                instancedMounds[j].World = Matrix.CreateScale(instancedMounds[j].Scale) * Matrix.CreateRotationY(instancedMounds[j].Rotation) * Matrix.CreateTranslation(instancedMounds[j].Position);
            }
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {   
            instanceTransforms.instanceTransforms.Clear();

            // Collect the world matrix of every instance and draw them all in one call.
            for (int i = 0; i < instancedMounds.Count; i++)
            {
                instanceTransforms.instanceTransforms.Add(instancedMounds[i].World);
            }

            if (instancedMounds.Count > 0)
            {
                instancedModel[0].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
            } 
        }
    }

    public class DirtMound
    {
        public float Rotation = 0.0f;
        public long Elapsed = 0;

        public Vector3 Position = Vector3.Zero;
        public Vector3 Scale = Vector3.Zero;

        public Matrix World = Matrix.Identity;
    } 
}
