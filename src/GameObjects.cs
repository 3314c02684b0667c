/*
 * Builds and draws one group of identical objects with hardware instancing. Init loads one
 * InstancedModel per animation frame. It then fills the entity list either as a grid stepped by
 * RenderEveryX and RenderEveryY or as MaxCount random placements, giving each entity a precomputed
 * World matrix and AnimationFrame 0, and records the count for frame 0 in NumInFrame. OnDraw later
 * groups entity World matrices by animation frame and issues one instanced draw for each frame
 * that has a non-zero count. The constructor calls Init at once, so layout values set afterwards
 * shape entities only if Init runs again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Helper;
using SwarmData.Render;

namespace Swarm
{
    public class GameObjects : SwarmData.GameSceneNode
    {
        /// <summary>
        /// One loaded model per animation frame, indexed by frame number. OnDraw uses entry i for
        /// entities whose AnimationFrame is i.
        /// </summary>
        private List<InstancedModel> instancedModel = new List<InstancedModel>();
        /// <summary>
        /// Group-wide transform that Init builds from Scale, the spec's ModelRotation and Position.
        /// </summary>
        private Matrix world = Matrix.Identity;
        private float gridSpacingX;
        private float gridSpacingY;
        private float gridSpacingZ;
        private List<GameObject> entities = new List<GameObject>();
        private GameObjectsSpec gameObjectsSpec;
        /// <summary>
        /// Scratch array that OnDraw resizes to the count of the frame being drawn. Array.Resize
        /// keeps existing elements, so slots that are not overwritten keep their earlier matrices.
        /// </summary>
        private Matrix[] instanceTransforms;
        /// <summary>
        /// Reused holder whose list is cleared and refilled before each instanced draw call.
        /// </summary>
        private RefMatrix drawTransforms = new RefMatrix();
        private GameTime currentGameTime = new GameTime();
        /// <summary>
        /// Entity count per animation frame, with one slot added per frame in Init. Only slot 0
        /// receives a count, because every entity Init creates uses frame 0. A zero slot makes
        /// OnDraw skip that frame.
        /// </summary>
        private List<int> NumInFrame = new List<int>();
        /// <summary>
        /// Grid stepping for ArrangeType 0: a column or row is placed once every RenderEvery steps
        /// (traced in Init).
        /// </summary>
        private int renderEveryX;
        private int renderEveryY;
        /// <summary>
        /// Offset added as (X, 0, Y) to the gap-shifted entities, so the Y width is applied along
        /// world Z.
        /// </summary>
        private float columnWidthX;
        private float columnWidthY;
        private bool rotateOtherSide;
        private int startPosX;
        private int startPosY;
        private int endPosX;
        private int endPosY;
        private int arrangeType;
        private int maxCount;

        public int MaxCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }

        public int ArrangeType
        {
            get { return arrangeType; }
            set { arrangeType = value; }
        }

        public int StartPosX
        {
            get { return startPosX; }
            set { startPosX = value; }
        }

        public int StartPosY
        {
            get { return startPosY; }
            set { startPosY = value; }
        }

        public int EndPosX
        {
            get { return endPosX; }
            set { endPosX = value; }
        }

        public int EndPosY
        {
            get { return endPosY; }
            set { endPosY = value; }
        }

        public int RenderEveryX
        {
            get { return renderEveryX; }
            set { renderEveryX = value; }
        }

        public int RenderEveryY
        {
            get { return renderEveryY; }
            set { renderEveryY = value; }
        }

        public float ColumnWidthX
        {
            get { return columnWidthX; }
            set { columnWidthX = value; }
        }

        public float ColumnWidthY
        {
            get { return columnWidthY; }
            set { columnWidthY = value; }
        }

        public bool RotateOtherSide
        {
            get { return rotateOtherSide; }
            set { rotateOtherSide = value; }
        }

        /// <summary>
        /// Text inserted between the spec's ModelFilePath and the frame number when Init loads
        /// models. It is still empty when the constructor runs Init.
        /// </summary>
        public string ModelNumber
        {
            get { return modelNumber; }
            set { modelNumber = value; }
        }

        public float GridSpacingX
        {
            get { return gridSpacingX; }
            set { gridSpacingX = value; }
        }

        public float GridSpacingY
        {
            get { return gridSpacingY; }
            set { gridSpacingY = value; }
        }

        public float GridSpacingZ
        {
            get { return gridSpacingZ; }
            set { gridSpacingZ = value; }
        }

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector3 Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 ObjectsPosition
        {
            get { return objectsPosition; }
            set { objectsPosition = value; }
        }

        /// <summary>
        /// OnDraw draws NumInFrame[i] matrices for frame i, and replacing this list does not update
        /// those counts. The list should therefore hold that many entities per frame.
        /// </summary>
        public List<GameObject> Entities
        {
            get { return entities; }
            set { entities = value; }
        }

        private Vector3 scale = Vector3.Zero;
        private Vector3 rotation = Vector3.Zero;
        private Vector3 objectsPosition = Vector3.Zero;
        private string modelNumber = string.Empty;

        /// <summary>
        /// Stores the spec and runs Init immediately, while every layout field still has its
        /// default. With start and end positions of 0 and MaxCount of 0, neither arrangement adds
        /// entities in that call.
        /// </summary>
        public GameObjects(ref GameObjectsSpec spec)
        {
            gameObjectsSpec = spec;
            Init();
        }

        /// <summary>
        /// Loads the models and creates the entities. It needs gameObjectsSpec.NumAnimations to be
        /// at least 1, because NumInFrame[0] is assigned at the end. Each call appends to
        /// instancedModel, NumInFrame and entities rather than replacing them.
        /// </summary>
        public void Init()
        {
            // The asset name is ModelFilePath + ModelNumber + the frame number counted from 1.
            // With path P, number M and two animations, it loads P+M+"1" and P+M+"2".
            for (var i = 0; i < gameObjectsSpec.NumAnimations; i++)
            {
                NumInFrame.Add(0);
                instancedModel.Add(
                    FrameworkCore.ContentManager.Load<InstancedModel>(gameObjectsSpec.ModelFilePath + modelNumber +
                                                                      (i + 1).ToString()));
            }
            // Every model is switched to vertex-fetch instancing in a separate pass, after all
            // loading has finished.
            for (var i = 0; i < gameObjectsSpec.NumAnimations; i++)
            {
                instancedModel[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            var count = 0;
            // Matrix order is scale, then rotation from the spec's ModelRotation in degrees (Y as
            // yaw, X as pitch, Z as roll), then translation. Each entity matrix below uses the
            // same order with its own position.
            world = Matrix.CreateScale(Scale)*
                    Matrix.CreateFromQuaternion(
                        Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y),
                                                          MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                          MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                    Matrix.CreateTranslation(Position);

            // Grid layout. j and k start equal to RenderEveryX and RenderEveryY, so the first
            // column and row are placed. Each placement resets the counter to 0, and the increment
            // after it puts the next match RenderEvery steps later: with RenderEveryX 2 and
            // columns 0 to 5, columns 0, 2 and 4 are placed. A value of 0 places only the first
            // column or row, because the counter never returns to 0.
            if (ArrangeType == 0)
            {
                int j = renderEveryX;
                // k is not reset per column, so the row pattern continues from the previous placed
                // column. With RenderEveryY 2 and rows 0 to 2, the first column places rows 0 and
                // 2 and leaves k at 1, so the next placed column places only row 1.
                int k = renderEveryY;
                for (int i = startPosX; i < endPosX; i++)
                {
                    if (renderEveryX == j)
                    {
                        j = 0;
                        for (int n = startPosY; n < endPosY; n++)
                        {
                            if (renderEveryY == k)
                            {
                                k = 0;
                                var entity = new GameObject();

                                // Cell (i, n) maps to (i*GridSpacingX, 0, n*GridSpacingZ) and is
                                // then offset by Position. For i 3, n 2 and spacings 10 and 5,
                                // that gives (30, 0, 10) + Position.
                                entity.Position = new Vector3(i*gridSpacingX, 0f, n*gridSpacingZ) + Position;
                                entity.Scale = Scale;
                                // Every entity gets collision radius 2 and frame 0, which is why
                                // only NumInFrame[0] is set after the loops.
                                entity.CollisionRadius = 2f;
                                entity.AnimationFrame = 0;
                                entity.World = Matrix.CreateScale(Scale)*
                                                   Matrix.CreateFromQuaternion(
                                                       Quaternion.CreateFromYawPitchRoll(
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y),
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                                   Matrix.CreateTranslation(entity.Position);


                                entities.Add(entity);
                                count++;

                                // With RotateOtherSide, a second entity is added for the same
                                // cell, shifted by the column gap and turned pi in yaw. Each
                                // placed cell then adds 2 to count.
                                if (rotateOtherSide)
                                {
                                    var gap = new Vector3(columnWidthX, 0f, columnWidthY);
                                    entity = new GameObject();

                                    entity.Position = new Vector3(i*gridSpacingX, 0f, n*gridSpacingZ) + Position + gap;
                                    entity.Scale = Scale;
                                    entity.CollisionRadius = 2f;
                                    entity.AnimationFrame = 0;
                                    entity.World = Matrix.CreateScale(Scale)*
                                                   Matrix.CreateFromQuaternion(
                                                       Quaternion.CreateFromYawPitchRoll(
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y) +
                                                           (float) Math.PI,
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                           MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                                   Matrix.CreateTranslation(entity.Position);
                                    entities.Add(entity);
                                    count++;
                                }
                            }
                            k++;
                        }
                    }
                    j++;
                }
            }
            else if (ArrangeType == 1)
            {
                // Random layout: one entity per iteration, so count ends at MaxCount. Cells come
                // from HelperMath.Randomi within the start and end bounds, so two iterations can
                // land on the same cell.
                for (var i = 0; i < maxCount; i++)
                {
                    int posX = HelperMath.Randomi(startPosX, endPosX);
                    int posY = HelperMath.Randomi(startPosY, endPosY);
                    int side = HelperMath.Randomi(0, 2);
                    int orientation = HelperMath.Randomi(0, 2);
                    // side 0 uses the cell position and any other value adds the column gap. With
                    // orientation 0, the yaw offsets are 0 and pi for those two positions;
                    // otherwise they are -pi/2 and +pi/2.
                    if (orientation == 0)
                    {
                        if (side == 0)
                        {
                            var entity = new GameObject();

                            entity.Position = new Vector3(posX*gridSpacingX, 0f, posY*gridSpacingZ) + Position;
                            entity.Scale = Scale;
                            entity.CollisionRadius = 2f;
                            entity.AnimationFrame = 0;
                            entity.World = Matrix.CreateScale(Scale)*
                                           Matrix.CreateFromQuaternion(
                                               Quaternion.CreateFromYawPitchRoll(
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y),
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                           Matrix.CreateTranslation(entity.Position);


                            entities.Add(entity);
                        }
                        else
                        {
                            var gap = new Vector3(columnWidthX, 0f, columnWidthY);
                            var entity = new GameObject();

                            entity.Position = new Vector3(posX*gridSpacingX, 0f, posY*gridSpacingZ) + Position + gap;
                            entity.Scale = Scale;
                            entity.CollisionRadius = 2f;
                            entity.AnimationFrame = 0;
                            entity.World = Matrix.CreateScale(Scale)*
                                           Matrix.CreateFromQuaternion(
                                               Quaternion.CreateFromYawPitchRoll(
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y) + (float) Math.PI,
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                           Matrix.CreateTranslation(entity.Position);


                            entities.Add(entity);
                        }
                    }
                    else
                    {
                        if (side == 0)
                        {
                            var entity = new GameObject();

                            entity.Position = new Vector3(posX*gridSpacingX, 0f, posY*gridSpacingZ) + Position;
                            entity.Scale = Scale;
                            entity.CollisionRadius = 2f;
                            entity.AnimationFrame = 0;
                            entity.World = Matrix.CreateScale(Scale)*
                                           Matrix.CreateFromQuaternion(
                                               Quaternion.CreateFromYawPitchRoll(
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y) -
                                                   MathHelper.PiOver2,
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                           Matrix.CreateTranslation(entity.Position);

                            entities.Add(entity);
                        }
                        else
                        {
                            var gap = new Vector3(columnWidthX, 0f, columnWidthY);
                            var entity = new GameObject();

                            entity.Position = new Vector3(posX*gridSpacingX, 0f, posY*gridSpacingZ) + Position + gap;
                            entity.Scale = Scale;
                            entity.CollisionRadius = 2f;
                            entity.AnimationFrame = 0;
                            entity.World = Matrix.CreateScale(Scale)*
                                           Matrix.CreateFromQuaternion(
                                               Quaternion.CreateFromYawPitchRoll(
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Y) +
                                                   MathHelper.PiOver2,
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.X),
                                                   MathHelper.ToRadians(gameObjectsSpec.ModelRotation.Z)))*
                                           Matrix.CreateTranslation(entity.Position);


                            entities.Add(entity);
                        }
                    }
                    count++;
                }
            }

            // Stores the total as frame 0's count, and OnDraw draws exactly this many matrices for
            // frame 0.
            NumInFrame[0] = count;

            base.Initialize();
        }

        protected override void UnloadContent()
        {
            // Only the model list is cleared; entities and NumInFrame stay. OnDraw indexes this
            // list by frame, so drawing after this needs the list refilled.
            instancedModel.Clear();

            base.UnloadContent();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Only records this update's GameTime before passing on to the base node.
            currentGameTime = gameTime;

            base.OnUpdate(gameTime);
        }

        protected override void OnDraw(RenderTracer renderTracer)
        {
            // Hidden groups and shadow passes draw nothing here, so these objects add nothing to a
            // shadow pass through this method.
            if (!Visible)
            {
                return;
            }

            if (FrameworkCore.IsShadowPass)
            {
                return;
            }

            // One instanced draw for each animation frame with a non-zero count. For frame i, the
            // array is sized to NumInFrame[i] and filled from the first matching entities in list
            // order.
            for (var i = 0; i < gameObjectsSpec.NumAnimations; i++)
            {
                if (NumInFrame[i] != 0)
                {
                    Array.Resize(ref instanceTransforms, NumInFrame[i]);

                    int m = 0;

                    for (int j = 0; j < entities.Count; j++)
                    {
                        if (entities[j].AnimationFrame == i)
                        {
                            instanceTransforms[m] = entities[j].World;

                            m++;

                            // Stopping at the count keeps m inside the resized array. If fewer
                            // entities match, the remaining slots keep matrices from an earlier
                            // frame, or zeros where the array has just grown.
                            if (m == NumInFrame[i])
                            {
                                break;
                            }
                        }
                    }

                    // The holder is refilled from the array for each draw, so it carries only the
                    // current frame's matrices when passed by ref.
                    drawTransforms.instanceTransforms.Clear();
                    drawTransforms.instanceTransforms.AddRange(instanceTransforms);
                    instancedModel[i].DrawInstances(ref drawTransforms, renderTracer.View, renderTracer.Projection);
                }
            }

            base.OnDraw(renderTracer);
        }
    }
}
