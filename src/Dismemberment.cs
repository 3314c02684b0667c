/*
 * Plays a dismemberment effect: when a unit dies, its body breaks into separate part models that
 * fly apart, tumble, fall and fade out. The constructor loads one instanced model per part for a
 * single unit type. Add only queues the dead entity, and the next Update turns each queued entity
 * into a BodyParts record and then moves every live part one frame. Draw reads those records and
 * issues one instanced draw per part model, batching that part from every exploding body.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Helper;
using SwarmData.Render;
using SwarmData;

namespace Swarm
{
    public class Dismemberment
    {
        /// <summary>
        /// Part count for the unit type; it also sets the length of every per-part list in each
        /// BodyParts and the index range of instancedModel. It stays 0 for a type the constructor's
        /// switch does not list.
        /// </summary>
        private int numParts;
        private List<InstancedModel> instancedModel = new List<InstancedModel>();
        private List<BodyParts> bodyPartsList = new List<BodyParts>();

        /// <summary>
        /// Scratch buffer reused by Draw for each part index; it is cleared before each batch, so
        /// it holds only the current part's matrices.
        /// </summary>
        private RefMatrix instanceTransforms = new RefMatrix();
        private List<float> listTransparency = new List<float>();
        private List<float> listHeights = new List<float>();
        /// <summary>
        /// Seconds a part stays alive; Update marks a part completed once its elapsed time reaches
        /// this.
        /// </summary>
        private float vanishTime = 6;

        public Texture2D NormalMap;
        /// <summary>
        /// Entities waiting for setup; Update drains it before moving parts, so a body added during
        /// a frame starts animating on the next Update.
        /// </summary>
        private Queue<SwarmEntity> newWork = new Queue<SwarmEntity>();


        /// <summary>
        /// Model files are numbered from 1, so the loop index i loads file i + 1; for example, with
        /// 14 fly parts it loads files 1 to 14 into indices 0 to 13.
        /// </summary>
        public Dismemberment(UnitTypeId type, string normalMapName)
        {
            NormalMap = FrameworkCore.ContentManager.Load<Texture2D>(normalMapName);
            switch (type)
            {
                case UnitTypeId.AlienFly:
                    numParts = 14;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/AlienFly/Destruct/AlienFlyDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.AlienGround:
                    numParts = 11;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/AlienGround/Destruct/AliengroundDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Ant:
                    numParts = 10;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/Ant/Destruct/AntDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Spider:
                    numParts = 10;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/BlackWidow/Destruct/SpiderDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.ButterFly:
                    numParts = 9;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/ButterFly/Destruct/ButterFlyDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.DragonFly:
                    numParts = 13;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/DragonFly/Destruct/DragonFlyDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Roach:
                    numParts = 8;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/Roach/Destruct/RoachDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Wasp:
                    numParts = 11;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/Wasp/Destruct/WaspDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Beetle:
                    numParts = 8;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/Beetle/Destruct/BeetleDestruct" + (i + 1).ToString()));
                    }
                    break;
                case UnitTypeId.Worm:
                    numParts = 7;
                    for (int i = 0; i < numParts; i++)
                    {
                        instancedModel.Add(FrameworkCore.ContentManager.Load<InstancedModel>("Models/Enemies/Worm/Destruct/WormDestruct" + (i + 1).ToString()));
                    }
                    break;
            }
            // Every part model is switched to vertex-fetch instancing so Draw can render all
            // copies of one part in a single call.
            for (int i = 0; i < numParts; i++)
            {
                instancedModel[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }
        }

        public void Add(ref SwarmEntity entity)
        {
            newWork.Enqueue(entity);
        }

        public void Update(GameTime gameTime)
        {

            while (newWork.Count > 0)
            {
                SwarmEntity entity = newWork.Dequeue();
                
                // Every part starts at the entity's world matrix with its own random launch
                // direction and spin axis.
                BodyParts aBody = new BodyParts();
                aBody.homeMatrix = entity.World;
                aBody.matrixList = new List<Matrix>();
                aBody.directions = new List<Vector3>();
                aBody.rotations = new List<Vector3>();
                aBody.elapsedTime = new List<float>();
                aBody.completed = new List<bool>();
                aBody.doneMoving = new List<bool>();
                // Power scales only the spin speed in Update, not the launch speed; for example,
                // DismembermentPower 30 gives power 10.
                aBody.power = entity.DismembermentPower / 3f;
                for (int i = 0; i < numParts; i++)
                {
                    aBody.matrixList.Add(aBody.homeMatrix);

                    Vector3 direct = HelperMath.RandomVector2();
                    // Lifting Y by 1.2 and then mirroring any negative result makes every part
                    // launch upward or level, never downward.
                    direct.Y += 1.2f;
                    if (direct.Y < 0) { direct.Y *= -1; }
                    aBody.directions.Add(direct);
                    aBody.rotations.Add(HelperMath.RandomVector2());
                    aBody.elapsedTime.Add(0f);
                    aBody.completed.Add(false);
                    aBody.doneMoving.Add(false);
                }
                bodyPartsList.Add(aBody);

                // The heights are filled only once, from the first entity this instance sets up,
                // each scaled by that entity's Y scale.
                if (listHeights.Count == 0)
                {
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight1);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight2);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight3);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight4);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight5);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight6);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight7);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight8);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight9);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight10);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight11);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight12);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight13);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight14);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight15);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight16);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight17);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight18);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight19);
                    listHeights.Add(entity.Scale.Y * entity.DismemberHeight20);


                }
            }

            // Milliseconds is the millisecond component of the frame time; at 16 ms this gives
            // 0.0016.
            float ellapsedTimeScale = gameTime.ElapsedGameTime.Milliseconds / 10000f;




            foreach (BodyParts aBody in bodyPartsList)
            {
                for (int i = 0; i < numParts; i++)
                {
                    // Spin per frame is frame time times power; for example, 0.0016 * 10 = 0.016
                    // radians times each rotation component.
                    float matrixMod = ellapsedTimeScale * aBody.power;
                    if (!aBody.completed[i])
                    {
                        if (!aBody.doneMoving[i])
                        {
                            Vector3 direct = aBody.directions[i];
                            // The translation is not scaled by frame time, so a part moves by its
                            // whole direction (with Y tripled) every frame. Because the step is
                            // post-multiplied, its translation and rotation act in world axes
                            // after the transform built up so far.
                            aBody.matrixList[i] = aBody.matrixList[i] * (Matrix.CreateTranslation(direct.X, direct.Y * 3, direct.Z) *
                                Matrix.CreateFromYawPitchRoll(aBody.rotations[i].X * matrixMod, aBody.rotations[i].Y * matrixMod, aBody.rotations[i].Z * matrixMod));



                            // While the part is above -100 in world Y, its vertical speed drops by
                            // ms / 800 each frame (0.02 at 16 ms), so it rises, slows, then falls;
                            // once below, it freezes in place.
                            if (aBody.matrixList[i].Translation.Y > -100)
                            {
                                direct.Y -= gameTime.ElapsedGameTime.Milliseconds / 800f;
                            }
                            else
                            {
                                aBody.doneMoving[i] = true;
                            }
                            // The direction is a copied Vector3, so it must be written back for
                            // the gravity change to carry into the next frame.
                            aBody.directions[i] = direct;

                        }
                        // Lifetime keeps counting after a part stops moving, so a frozen part
                        // still vanishes after vanishTime seconds.
                        aBody.elapsedTime[i] += gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                        if (aBody.elapsedTime[i] >= vanishTime)
                        {
                            aBody.completed[i] = true;
                        }
                    }
                }
            }



        }





        /// <summary>
        /// Loops over part indices rather than bodies, so each part model is drawn once with the
        /// matrices of that part from all bodies that still show it.
        /// </summary>
        public void Draw(RenderTracer renderTracer)
        {

            for (int j = 0; j < numParts; j++)
            {
                instanceTransforms.instanceTransforms.Clear();
                listTransparency.Clear();
                for (int i = 0; i < bodyPartsList.Count; i++)
                {
                    // Completed parts are skipped, so a body's finished parts drop out of the
                    // batch even while its other parts remain.
                    if (!bodyPartsList[i].completed[j])
                    {
                        float alpha = 1;
                        // A part stays fully opaque for the first 95 percent of its life, then
                        // fades linearly over the last 5 percent; with vanishTime 6 the fade runs
                        // from 5.7 to 6 seconds, and at 5.85 seconds alpha is 0.15 / 0.3 = 0.5.
                        if (bodyPartsList[i].elapsedTime[j] > vanishTime * .95f)
                        {
                            alpha = (vanishTime - bodyPartsList[i].elapsedTime[j]) / (vanishTime * .05f);

                        }
                        listTransparency.Add(alpha);

                        instanceTransforms.instanceTransforms.Add(bodyPartsList[i].matrixList[j]);
                    }
                }
                // The count matches the number of matrices gathered, so the draw call is skipped
                // when no body still shows part j.
                if (listTransparency.Count > 0)
                {
                    instancedModel[j].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
                }
            }
            
        }
    }

}
