/*
 * Drives the enemy swarms of a level. The main update projects live bugs and visible pickups onto
 * the radar, rebuilds each bug's world-aligned bounding box and steps swarm effects, while two
 * background threads run AI passes and animation frames over the same swarm list. The threads
 * start from the constructor but spin until the public initComplete flag turns true. Each thread
 * gets its time step by dividing the milliseconds OnUpdate accumulated by the number of passes it
 * ran. Explosions and obstruction tests find bugs through the tile grid in swarmGroups, where a
 * world X or Z of p maps to tile round(p/100)+30 of a 60 by 60 grid.
 */
namespace Swarm
{
    #region Using Statements

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using SwarmData;
    using SwarmData.Render;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    #endregion

    /// <summary>
    /// Scene node that owns every EnemySwarm added through AddSwarm; the scene graph drives it
    /// through OnUpdate and OnDraw, and each override forwards to the swarms in list order.
    /// </summary>
    public class SwarmManager : GameSceneNode
    {

        /// <summary>
        /// Worker threads created in Init. As background threads they do not keep the process
        /// alive, and each exits once stopThreads or SwarmGame.GameHasEnded is seen at the end of a
        /// loop pass.
        /// </summary>
        private Thread threadAI;
        private Thread threadAnimation;

        /// <summary>
        /// Spatial grid of entities. AddSwarm inserts every entity and UpdateCollisionBoxes
        /// refreshes each visible entity's cell through UpdatePos. ProcessExplosion and
        /// AnyBugsInWay read the cells as arrayGroups[x, 0, z].listSwarm.
        /// </summary>
        public SwarmGroups swarmGroups = new SwarmGroups();

        /// <summary>
        /// Registered swarms; AddSwarm sets each swarm's SwarmID to its index here. The main thread
        /// and both worker threads iterate this list.
        /// </summary>
        private List<EnemySwarm> swarmList;
        /// <summary>
        /// Gate for both worker threads, which poll it every 10 ms before their first pass. This
        /// class only reads it, and until it is true neither thread does any work.
        /// </summary>
        public bool initComplete = false;
        /// <summary>
        /// Set by Dispose. Each worker loop tests it only at the end of a pass, so a thread may
        /// still finish its current pass or its 500 ms sleep first.
        /// </summary>
        private bool stopThreads = false;
        /// <summary>
        /// Milliseconds of unpaused game time added by OnUpdate. Once it exceeds 1000, the AI
        /// thread turns it into a per-pass time step and resets it to 0.
        /// </summary>
        private float elapsedMillisecondsAI;
        private float elapsedMillisecondsPhysics;
        /// <summary>
        /// Same role as the AI accumulator, but the animation thread consumes and resets it.
        /// </summary>
        private float elapsedMillisecondsAnimation;
        /// <summary>
        /// Cue of the most recent death sound started by ProcessExplosion; each new death sound
        /// stops this cue before replacing it.
        /// </summary>
        private Cue soundScream;
        /// <summary>
        /// Death sound chosen from the unit type just before each Play3D call. The switches have no
        /// default, so a type with no matching case keeps whatever track was chosen last.
        /// </summary>
        SoundTrack track = new SoundTrack();
        /// <summary>
        /// Live-bug count written by the AI thread as the sum of UpdateAI results, and forced to 0
        /// once Level14Complete is set. It reads 1000 until the first AI pass finishes.
        /// </summary>
        public int BugsAlive = 1000;
        /// <summary>
        /// Radar screen positions in pixels, rebuilt every update by AddEntitysToRadar. The first
        /// slots hold in-range bugs and every slot after them is Vector2.Zero. The array length of
        /// 1000 is also the cap on plotted bugs.
        /// </summary>
        public Vector2[] BugPositions = new Vector2[1000];
        /// <summary>
        /// One emitter reused for every death sound; its position is moved to the dying entity
        /// right before each Play3D.
        /// </summary>
        private AudioEmitter emitter = new AudioEmitter();

        /// <summary>
        /// Radar radius in world units, reset every update to 4000 when the map is zoomed and to
        /// 1000 otherwise.
        /// </summary>
        float RadarRange = 1000f;

        /// <summary>
        /// Square of RadarRange, compared against LengthSquared of each offset so no square root is
        /// needed per bug or item.
        /// </summary>
        float RadarRangeSquared = 1000f * 1000f;



        /// <summary>
        /// Radar centre as fractions of the viewport width and height. On a 1920 by 1080 viewport
        /// with a title-safe origin of (0, 0), the centre lands at about (157.4, 966.6) pixels.
        /// </summary>
        private Vector2 mapPos = new Vector2(0.082f, 0.895f);

        private Vector3 transCollisionBox = Vector3.Zero;
        private Microsoft.Xna.Framework.BoundingBox box = new Microsoft.Xna.Framework.BoundingBox();
        /// <summary>
        /// Scratch state for UpdateCollisionBoxes, overwritten for each entity. GetCorners fills
        /// this array in place, and the loop then transforms it slot by slot.
        /// </summary>
        private Vector3[] corners = new Vector3[8];
        /// <summary>
        /// Unit cube from -1 to 1 on each axis. Multiplying by Scale and the swarm's CollisionBox
        /// gives a box whose half-extents are CollisionBox times Scale.
        /// </summary>
        private Vector3 minPoint = new Vector3(-1f, -1f, -1f);
        private Vector3 maxPoint = new Vector3(1f, 1f, 1f);
        /// <summary>
        /// Running minimum and maximum of the transformed corners; UpdateCollisionBoxes seeds them
        /// with float.MaxValue and float.MinValue before each entity.
        /// </summary>
        private Vector3 minCorner = Vector3.Zero;
        private Vector3 maxCorner = Vector3.Zero;
        private Matrix transform = Matrix.Identity;
        /// <summary>
        /// Only its Y is written, with the entity's AI final height. It is subtracted in the
        /// translation, so the box is lowered by that height.
        /// </summary>
        private Vector3 offsetY = Vector3.Zero;



        /// <summary>
        /// The list is created before Init because Init starts threads that read swarmList; they
        /// still wait for initComplete before iterating it.
        /// </summary>
        public SwarmManager()
        {
            this.swarmList = new List<EnemySwarm>();
            this.Init();
        }



        /// <summary>
        /// The ID is the list count taken before the add, so it equals the swarm's index in
        /// swarmList. Initialize runs once the swarm is already in the list. Entities is read only
        /// after Initialize returns, so the grid receives the entity list as it stands at that
        /// point. The ref parameter is never reassigned.
        /// </summary>
        public void AddSwarm(ref EnemySwarm swarm)
        {

            swarm.SwarmID = this.swarmList.Count;

            this.swarmList.Add(swarm);

            swarm.Initialize();

            for (int i = 0; i < swarm.Entities.Count; i++)
            {
                this.swarmGroups.AddNode(swarm.Entities[i]);
            }
        }

        /// <summary>
        /// Raising the flag is the only signal the worker threads get. They are not joined, so they
        /// may still be running when the base disposal completes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.stopThreads = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts the AI and animation worker threads and then runs the base initialization. The
        /// constructor already calls this, and each call starts a new pair of threads.
        /// </summary>
        public void Init()
        {

            this.threadAI = new Thread(new ThreadStart(this.StartAIThread));
            this.threadAI.IsBackground = true;
            this.threadAI.Start();

            this.threadAnimation = new Thread(new ThreadStart(this.StartAnimationThread));
            this.threadAnimation.IsBackground = true;
            this.threadAnimation.Start();

            base.Initialize();
        }

        /// <summary>
        /// Marks every entity of every swarm dead directly. Unlike the kill paths in
        /// ProcessExplosion, it sets no score, kill count or DeathBy value and plays no sound.
        /// </summary>
        public void KillAllBugs()
        {
            for (int i = 0; i < this.swarmList.Count; i++)
            {
                for (int j = 0; j < this.swarmList[i].Entities.Count; j++)
                {
                    this.swarmList[i].Entities[j].IsDead = true;

                }
            }
        }

        /// <summary>
        /// Radar and item positions are refreshed before the pause test, so the map stays current
        /// while paused or during TickTock. Everything after the test is skipped in those states,
        /// including the time accumulators the worker threads divide, so paused time never enters
        /// their time step.
        /// </summary>
        protected override void OnUpdate(GameTime gameTime)
        {
            this.AddEntitysToRadar();
            this.UpdateItems();
            if (SwarmGame.PauseGame || SwarmGame.PauseGame2 || SwarmGame.TickTockActive)
            {
                return;
            }

            // Collision boxes and grid cells are brought up to date before the swarms update this
            // frame.
            this.UpdateCollisionBoxes();
            SwarmGame.DecalManager.Update(gameTime);

            // TimeSpan.Milliseconds is the millisecond component, 0 to 999, not the total; a 16 ms
            // frame adds 16 to each accumulator.
            this.elapsedMillisecondsAI += gameTime.ElapsedGameTime.Milliseconds;
            this.elapsedMillisecondsPhysics += gameTime.ElapsedGameTime.Milliseconds;
            this.elapsedMillisecondsAnimation += gameTime.ElapsedGameTime.Milliseconds;

            // Every swarm finishes its update before any disintegration or dismemberment effect is
            // stepped.
            for (int i = 0; i < this.swarmList.Count; i++)
            {
                this.swarmList[i].OnUpdate(gameTime);
            }
            for (int i = 0; i < this.swarmList.Count; i++)
            {
                this.swarmList[i].Desintigration.Update(gameTime);
                this.swarmList[i].Dismemberment.Update(gameTime);
            }
            base.OnUpdate(gameTime);
        }

        /// <summary>
        /// Decals are drawn first, then each swarm through OnDraw2, in list order.
        /// </summary>
        protected override void OnDraw(RenderTracer renderTracer)
        {
            SwarmGame.DecalManager.Draw(renderTracer);
            for (int i = 0; i < this.swarmList.Count; i++)
            {
                this.swarmList[i].OnDraw2(renderTracer);
            }
        }

        private void StartAIThread()
        {
            Thread.CurrentThread.Name = "AI Thread";
            // Polls every 10 ms until initComplete becomes true; this wait happens once, before
            // the main loop.
            while (this.initComplete == false)
            {
                Thread.Sleep(10);
            }
            // elapsed stays 0 until more than a second of game time has accumulated, so the first
            // AI passes receive a time step of 0.
            float elapsed = 0;
            float numAIUpdates = 0;
            do
            {
                // Any exception from a pass is swallowed by the empty catch, and the loop carries
                // on with the next pass.
                try
                {

                    int numEntitiesAlive = 0;


                    // AI runs only when TickTock is off, SwarmGame.BuildingsAIReady is set and
                    // neither pause flag is on; otherwise the thread sleeps 500 ms and checks
                    // again.
                    if (SwarmGame.TickTockActive == false && SwarmGame.BuildingsAIReady && SwarmGame.PauseGame == false && SwarmGame.PauseGame2 == false)
                    {

                        // The time step is the average milliseconds per pass over the last second
                        // or so. For example, if OnUpdate added 1020 ms while this loop made 51
                        // passes, elapsed becomes 20 and stays 20 until the accumulator next
                        // passes 1000. There is no sleep in this branch, so the pass rate depends
                        // on how long UpdateAI takes.
                        numAIUpdates++;
                        if (this.elapsedMillisecondsAI > 1000 && numAIUpdates > 0)
                        {
                            elapsed = this.elapsedMillisecondsAI / numAIUpdates;
                            this.elapsedMillisecondsAI = 0;
                            numAIUpdates = 0;
                        }
                        // Null slots are skipped, and each UpdateAI result is added to the live
                        // count.
                        for (int i = 0; i < this.swarmList.Count; i++)
                        {
                            EnemySwarm swarm = this.swarmList[i];
                            if (swarm != null)
                            {
                                numEntitiesAlive += swarm.UpdateAI(elapsed);
                            }
                        }

                        // Once Level14Complete is set, the published count is 0 regardless of the
                        // AI result.
                        if (SwarmGame.Level14Complete == false)
                        {
                            this.BugsAlive = numEntitiesAlive;
                        }
                        else
                        {
                            this.BugsAlive = 0;
                        }
                    }
                    else
                    {
                        // numAIUpdates is not incremented while sleeping, so idle passes do not
                        // lower the averaged time step.
                        Thread.Sleep(500);
                    }
                }
                catch
                {
                }
            }
            while (SwarmGame.GameHasEnded == false && this.stopThreads == false);

            return;
        }

        /// <summary>
        /// Advances animation frames on its own thread. It uses the same averaging scheme as the AI
        /// thread, but with the animation accumulator and its own pass counter.
        /// </summary>
        private void StartAnimationThread()
        {
            while (this.initComplete == false)
            {
                Thread.Sleep(10);
            }
            TimeSpan timePast = FrameworkCore.RenderContext.renderTracer.GameTime.TotalGameTime;
            float elapsed = 0;
            float numAnimationUpdates = 0;
            // One extra second of delay after initComplete before the first animation pass.
            Thread.Sleep(1000);
            do
            {
                try
                {
                    // continue inside a do-while jumps to the loop condition, so a null list leads
                    // straight to the next pass with no sleep.
                    if (this.swarmList == null)
                    {
                        continue;
                    }
                    // Only the two pause flags stop this loop. During TickTock the pass counter
                    // still grows but no frames advance, and OnUpdate adds no time to the
                    // accumulator then.
                    if (SwarmGame.PauseGame == false && SwarmGame.PauseGame2 == false)
                    {
                        numAnimationUpdates++;
                        // elapsed is the accumulated milliseconds divided by the passes made since
                        // the last reset, recomputed only after more than 1000 ms have built up.
                        if (this.elapsedMillisecondsAnimation > 1000 && numAnimationUpdates > 0)
                        {
                            elapsed = this.elapsedMillisecondsAnimation / numAnimationUpdates;
                            this.elapsedMillisecondsAnimation = 0;
                            numAnimationUpdates = 0;
                        }
                        if (this.swarmList == null)
                        {
                            continue;
                        }
                        if (!SwarmGame.TickTockActive)
                        {
                            this.UpdateAnimations(elapsed);
                        }
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
                catch
                {
                }
            }
            while (!SwarmGame.GameHasEnded && !this.stopThreads);

        }

        /// <summary>
        /// Recomputes the radar range and fills BugPositions with screen pixels for every live bug
        /// in range of the first camera. Each bug's ground offset from the camera in X and Z is
        /// scaled to pixels, rotated by the camera yaw and moved to the radar centre. OnUpdate
        /// calls this before UpdateItems, which reuses the RadarRange set here.
        /// </summary>
        private void AddEntitysToRadar()
        {
            if (SwarmGame.MapZoomed == true)
            {
                this.RadarRange = 4000f;
            }
            else
            {
                this.RadarRange = 1000;
            }
            this.RadarRangeSquared = this.RadarRange * this.RadarRange;


            // Yaw and position come from the first camera, and its X and Z position is the radar
            // centre in world space.
            float cameraYaw = FrameworkCore.CurrentCamera.FirstCamera.Yaw;
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            Vector2 mapCenterPositionX_Z = new Vector2(FrameworkCore.CurrentCamera.FirstCamera.Position.X, FrameworkCore.CurrentCamera.FirstCamera.Position.Z);
            float widthRatio = (float)viewport.Width / 1920; ;
            float heightRatio = (float)viewport.Height / 1080;
            // The radar radius is 90 pixels at a height of 1080 and scales with viewport height;
            // at 720 it is 60 pixels.
            float radarRadiusInPixels = 90f * heightRatio;
            // Screen Y is kept in the Z slot of this Vector3. Half the title-safe offset is added
            // to X and subtracted from Y.
            Vector3 mapCenterPixelsInScreen = new Vector3(this.mapPos.X * viewport.Width + titleSafeArea.X / 2f, 0f, this.mapPos.Y * viewport.Height - titleSafeArea.Y / 2f);

            int numBugsAdded = 0;

            for (int i = 0; i < this.swarmList.Count; i++)
            {
                EnemySwarm swarm = this.swarmList[i];
                for (int j = 0; j < swarm.Entities.Count; j++)
                {
                    SwarmEntity entity = swarm.Entities[j];
                    if (!entity.IsDead)
                    {
                        Vector2 entityPosition = new Vector2(entity.Position.X, entity.Position.Z);
                        // Offset on the ground plane: world X and Z relative to the camera.
                        Vector2 pointerPos = new Vector2(entityPosition.X - mapCenterPositionX_Z.X, entityPosition.Y - mapCenterPositionX_Z.Y);
                        float rangeSquared = pointerPos.LengthSquared();
                        // Strict test, so a bug exactly RadarRange away is not plotted.
                        if (rangeSquared < this.RadarRangeSquared)
                        {
                            // Worked example: on a 720-pixel-high viewport the radius is 60. At
                            // the unzoomed range of 1000, a bug 500 units away in X becomes a
                            // 30-pixel offset before rotation; at the zoomed range of 4000 the
                            // same bug is 7.5 pixels out.
                            pointerPos *= radarRadiusInPixels / this.RadarRange;

                            // Rotates the pixel offset by the camera yaw around the Z axis, which
                            // lies in the screen plane here.
                            pointerPos = Vector2.Transform(pointerPos, Matrix.CreateRotationZ(cameraYaw));

                            // After 1000 bugs are stored, break leaves only the current swarm's
                            // loop. Later swarms still run, but each breaks at its first in-range
                            // bug, so nothing past slot 999 is written.
                            if (numBugsAdded >= 1000)
                            {
                                break;
                            }

                            // Adding the radar centre turns the offset into absolute screen
                            // pixels.
                            this.BugPositions[numBugsAdded].X = pointerPos.X + mapCenterPixelsInScreen.X;
                            this.BugPositions[numBugsAdded].Y = pointerPos.Y + mapCenterPixelsInScreen.Z;

                            numBugsAdded++;
                        }


                        
                    }
                }
            }

            // Clears slots left from earlier frames, so every slot from numBugsAdded onward is
            // Vector2.Zero.
            for (int i = numBugsAdded; i < 1000; i++)
            {
                this.BugPositions[i] = Vector2.Zero;
            }


        }

        float Vector3dToDegree(Vector3 vector)
        {

            return FrameworkCore.CurrentCamera.FirstCamera.Yaw;
        }

        /// <summary>
        /// For each entity of every visible swarm, refreshes its grid cell and sets its BoundingBox
        /// to the world-aligned box around its rotated collision box. The local box is the unit
        /// cube scaled by Scale and CollisionBox and shifted by Scale times CollisionBoxOffset. Its
        /// eight corners are rotated by the entity's yaw, pitch and roll, translated, and reduced
        /// to their per-axis minimum and maximum.
        /// </summary>
        private void UpdateCollisionBoxes()
        {
            for (int i = 0; i < this.swarmList.Count; i++)
            {
                EnemySwarm swarm = this.swarmList[i];
                if (swarm != null && swarm.Visible)
                {
                    for (int j = 0; j < swarm.Entities.Count; j++)
                    {
                        SwarmEntity entity = swarm.Entities[j];
                        // The grid cell is updated for every entity of a visible swarm, dead or
                        // alive; hidden swarms keep their old cells and boxes.
                        SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.UpdatePos(ref entity);
                        this.transCollisionBox = Vector3.Transform(swarm.CollisionBox, Matrix.CreateRotationY(entity.ModelRotation.Y));
                        this.offsetY.Y = entity.entityAI.finalPosition.Y;
                        // Rotation uses Rotation.Y as yaw, X as pitch and Z as roll. The
                        // translation is Scale times CollisionBoxOffset plus the entity position,
                        // lowered by the AI final height.
                        this.transform = Matrix.CreateFromQuaternion(Quaternion.CreateFromYawPitchRoll(entity.Rotation.Y, entity.Rotation.X, entity.Rotation.Z)) * Matrix.CreateTranslation(swarm.Scale * swarm.CollisionBoxOffset + entity.Position - this.offsetY);
                        // Worked example: CollisionBox (10, 5, 10), Scale 1, zero offset, no
                        // rotation, and an entity at (100, 0, 200) with final height 0 give Min
                        // (90, -5, 190) and Max (110, 5, 210).
                        this.box.Min = this.minPoint * swarm.Scale * swarm.CollisionBox + swarm.Scale * swarm.CollisionBoxOffset;
                        this.box.Max = this.maxPoint * swarm.Scale * swarm.CollisionBox + swarm.Scale * swarm.CollisionBoxOffset;
                        this.box.GetCorners(this.corners);
                        // Seeding with the extreme values lets the first transformed corner set
                        // both the minimum and the maximum on every axis.
                        this.minCorner.X = float.MaxValue;
                        this.minCorner.Y = float.MaxValue;
                        this.minCorner.Z = float.MaxValue;
                        this.maxCorner.X = float.MinValue;
                        this.maxCorner.Y = float.MinValue;
                        this.maxCorner.Z = float.MinValue;
                        // The world-aligned bounds come from the extremes of all eight rotated
                        // corners, so a tilted or turned bug gets a box that encloses its rotated
                        // shape.
                        for (int k = 0; k < 8; k++)
                        {
                            this.corners[k] = Vector3.Transform(this.corners[k], this.transform);
                            if (this.corners[k].X < this.minCorner.X)
                            {
                                this.minCorner.X = this.corners[k].X;
                            }
                            if (this.corners[k].Y < this.minCorner.Y)
                            {
                                this.minCorner.Y = this.corners[k].Y;
                            }
                            if (this.corners[k].Z < this.minCorner.Z)
                            {
                                this.minCorner.Z = this.corners[k].Z;
                            }
                            if (this.corners[k].X > this.maxCorner.X)
                            {
                                this.maxCorner.X = this.corners[k].X;
                            }
                            if (this.corners[k].Y > this.maxCorner.Y)
                            {
                                this.maxCorner.Y = this.corners[k].Y;
                            }
                            if (this.corners[k].Z > this.maxCorner.Z)
                            {
                                this.maxCorner.Z = this.corners[k].Z;
                            }
                        }
                        entity.BoundingBox.MinValue = this.minCorner;
                        entity.BoundingBox.MaxValue = this.maxCorner;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the five radar item lists in SwarmGame from every visible level item within
        /// RadarRange, using the same camera projection as the bug radar. RadarRange is the value
        /// AddEntitysToRadar set earlier in the same update. The lists have no cap. An item whose
        /// type matches none of the five cases is projected but added nowhere.
        /// </summary>
        public void UpdateItems()
        {

            // The lists are emptied first, so an item that left range or was hidden drops off the
            // radar this frame.
            SwarmGame.GreenCowPositions.Clear();

            SwarmGame.AmmoPositions.Clear();

            SwarmGame.HealthPositions.Clear();

            SwarmGame.ShieldPositions.Clear();

            SwarmGame.TickTockPositions.Clear();

            float cameraYaw = FrameworkCore.CurrentCamera.FirstCamera.Yaw;
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            Vector2 mapCenterPositionX_Z = new Vector2(FrameworkCore.CurrentCamera.FirstCamera.Position.X, FrameworkCore.CurrentCamera.FirstCamera.Position.Z);
            float widthRatio = (float)viewport.Width / 1920; ;
            float heightRatio = (float)viewport.Height / 1080;
            float radarRadiusInPixels = 90f * heightRatio;
            Vector3 mapCenterPixelsInScreen = new Vector3(this.mapPos.X * viewport.Width + titleSafeArea.X / 2f, 0f, this.mapPos.Y * viewport.Height - titleSafeArea.Y / 2f);
            Vector2 itemPosition;
            Vector2 pointerPos;
            float rangeSquared;

            // Items are fetched by index, from 0 up to ItemCountInLevel minus 1 on the current
            // level.
            int itemCount = SwarmGame.CurrentGameLevel.ItemCountInLevel;
            for (int c = 0; c < itemCount; c++)
            {
                GameItemBox item = SwarmGame.CurrentGameLevel.GetItemInLevel(c);
                if (item.Visible == true)
                {
                    // Items use the same ground-plane offset, strict range test, scaling and yaw
                    // rotation as bugs.
                    itemPosition = new Vector2(item.Position.X, item.Position.Z);
                    pointerPos = new Vector2(itemPosition.X - mapCenterPositionX_Z.X, itemPosition.Y - mapCenterPositionX_Z.Y);
                    rangeSquared = pointerPos.LengthSquared();
                    if (rangeSquared < this.RadarRangeSquared)
                    {
                        pointerPos *= radarRadiusInPixels / this.RadarRange;

                        pointerPos = Vector2.Transform(pointerPos, Matrix.CreateRotationZ(cameraYaw));

                        Vector2 screenPos = new Vector2(pointerPos.X + mapCenterPixelsInScreen.X, pointerPos.Y + mapCenterPixelsInScreen.Z);
                        // Energy items go to the green cow list; the other four handled types go
                        // to the ammo, health, shield and TickTock lists.
                        switch (item.SpecData.Type)
                        {
                            case ItemType.Energy:
                                {
                                    SwarmGame.GreenCowPositions.Add(screenPos);
                                }
                                break;
                            case ItemType.MagazineBox:
                                {
                                    SwarmGame.AmmoPositions.Add(screenPos);
                                }
                                break;
                            case ItemType.RemedyBox:
                                {
                                    SwarmGame.HealthPositions.Add(screenPos);
                                }
                                break;
                            case ItemType.Shield:
                                {
                                    SwarmGame.ShieldPositions.Add(screenPos);
                                }
                                break;
                            case ItemType.TickTock:
                                {
                                    SwarmGame.TickTockPositions.Add(screenPos);
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs three phases for each swarm. First it advances every entity's frame according to
        /// its AnimationState. Then it zeroes the swarm's per-frame counters. Finally it counts
        /// entities per frame for each state. The animation thread calls this with its averaged
        /// time step.
        /// </summary>
        public void UpdateAnimations(float elapsed)
        {
            for (int e = 0; e < this.swarmList.Count; e++)
            {
                if (this.swarmList[e] == null)
                {
                    continue;
                }
                // A swarm whose InitComplete is false ends the whole call. It and every swarm
                // after it skip this pass, while earlier swarms have already been processed.
                if (this.swarmList[e].InitComplete == false)
                {
                    return;
                }
                for (int i = 0; i < this.swarmList[e].Entities.Count; i++)
                {
                    SwarmEntity ent = this.swarmList[e].Entities[i];
                    switch (ent.AnimationState)
                    {
                        // Still, Walk, Attack and Death get their swarm's frame count and frame
                        // time; the other states get a count of 0 and no frame time.
                        case SwarmEntityState.Still:
                            this.ProcessStillState(ref ent, this.swarmList[e].NumStillAnimations, this.swarmList[e].TimePerStillFrame, elapsed);
                            break;
                        case SwarmEntityState.Walk:
                            this.ProcessWalkState(ref ent, this.swarmList[e].NumWalkingAnimations, this.swarmList[e].TimePerWalkingFrame, elapsed);
                            break;
                        // With a count of 0, ProcessClimbUpState finds frame plus 1 greater than
                        // -1 on every call and sets the frame to 0.
                        case SwarmEntityState.ClimbUp:
                            this.ProcessClimbUpState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.ClimbDown:
                            this.ProcessClimbDownState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.Attack:
                            this.ProcessAttackState(ref ent, this.swarmList[e].NumAttackAnimations, this.swarmList[e].TimePerAttackFrame, elapsed);
                            break;
                        case SwarmEntityState.Death:
                            this.ProcessDeathState(ref ent, this.swarmList[e].NumDeathAnimations, this.swarmList[e].TimePerDeathFrame, elapsed);
                            break;
                        case SwarmEntityState.Run:
                            this.ProcessRunState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.LeftStep:
                            this.ProcessLeftStepState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.RightStep:
                            this.ProcessRightStepState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.TurnLeft:
                            this.ProcessTurnLeftState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.TurnRight:
                            this.ProcessTurnRightState(ref ent, 0, elapsed);
                            break;
                        case SwarmEntityState.Backup:
                            this.ProcessBackupState(ref ent, 0, elapsed);
                            break;
                    }
                }

                // For each state, counters are zeroed for as many frames as the swarm reports,
                // before the recount below.
                for (int i = 0; i < this.swarmList[e].NumStillAnimations; i++)
                {
                    this.swarmList[e].NumStillInFrame[i] = 0;
                }
                for (int i = 0; i < this.swarmList[e].NumWalkingAnimations; i++)
                {
                    this.swarmList[e].NumWalkingInFrame[i] = 0;
                }
                for (int i = 0; i < this.swarmList[e].NumClimbUpAnimations; i++)
                {
                    this.swarmList[e].NumClimbingUpInFrame[i] = 0;
                }
                for (int i = 0; i < this.swarmList[e].NumClimbDownAnimations; i++)
                {
                    this.swarmList[e].NumClimbingDownInFrame[i] = 0;
                }
                for (int i = 0; i < this.swarmList[e].NumAttackAnimations; i++)
                {
                    this.swarmList[e].NumAttackingInFrame[i] = 0;
                }
                for (int i = 0; i < this.swarmList[e].NumDeathAnimations; i++)
                {
                    this.swarmList[e].NumDyingInFrame[i] = 0;
                }


                // Recount: each entity adds one to the counter at its AnimationFrame for its
                // state. An index outside a counter list throws, and the empty catch skips just
                // that entity.
                for (int i = 0; i < this.swarmList[e].Entities.Count; i++)
                {
                    try
                    {
                        switch (swarmList[e].Entities[i].AnimationState)
                        {
                            case SwarmEntityState.Still:
                                if (!this.swarmList[e].Entities[i].IsDead)
                                {
                                    List<int> stillInFrame = this.swarmList[e].NumStillInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    stillInFrame[frame] = stillInFrame[frame] + 1;
                                }
                                break;
                            case SwarmEntityState.Walk:
                                if (!this.swarmList[e].Entities[i].IsDead)
                                {
                                    List<int> walkingInFrame = this.swarmList[e].NumWalkingInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    walkingInFrame[frame] = walkingInFrame[frame] + 1;
                                }
                                break;
                            case SwarmEntityState.ClimbUp:
                                if (!this.swarmList[e].Entities[i].IsDead)
                                {
                                    List<int> climbingUpInFrame = this.swarmList[e].NumClimbingUpInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    climbingUpInFrame[frame] = climbingUpInFrame[frame] + 1;
                                }
                                break;
                            case SwarmEntityState.ClimbDown:
                                if (!this.swarmList[e].Entities[i].IsDead)
                                {
                                    List<int> climbingDownInFrame = this.swarmList[e].NumClimbingDownInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    climbingDownInFrame[frame] = climbingDownInFrame[frame] + 1;
                                }
                                break;
                            case SwarmEntityState.Attack:
                                if (!this.swarmList[e].Entities[i].IsDead)
                                {
                                    List<int> attackingInFrame = this.swarmList[e].NumAttackingInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    attackingInFrame[frame] = attackingInFrame[frame] + 1;
                                }
                                break;
                            // Death frames are counted whether or not the entity is flagged dead,
                            // unlike the other counted states.
                            case SwarmEntityState.Death:
                                {
                                    List<int> dyingInFrame = this.swarmList[e].NumDyingInFrame;
                                    int frame = this.swarmList[e].Entities[i].AnimationFrame;
                                    dyingInFrame[frame] = dyingInFrame[frame] + 1;
                                    break;
                                }
                            // Run and the two step states are not counted; the turning and backup
                            // states match no case here.
                            case SwarmEntityState.Run:
                                break;
                            case SwarmEntityState.LeftStep:
                                break;
                            case SwarmEntityState.RightStep:
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Applies an explosion of the given energy and type to bugs in the 4 by 4 tiles around
        /// pos. A bug that is alive, above Y -20 and within ten times the adjusted energy dies at
        /// once. Any other bug in those tiles gains hits of energy over distance and dies when they
        /// exceed HitsToKill. Kills update the combo, kill count and score and play a death sound
        /// from the bug's position.
        /// </summary>
        public void ProcessExplosion(Vector3 pos, float energy, int type)
        {
            float explosionEnergy = energy;

            // Tiles are 100 units wide, and 30 is added so negative coordinates index from 0. For
            // example, X = -1249 rounds -12.49 to -12, giving tile 18.
            int xtile = (int)(Math.Round(pos.X / 100f) + 30);

            int ztile = (int)(Math.Round(pos.Z / 100f) + 30);

            // The upper bounds are exclusive, so tile 18 scans tiles 16 to 19 on each axis.
            for (int i = xtile - 2; i < xtile + 2; i++)
            {
                for (int j = ztile - 2; j < ztile + 2; j++)
                {
                    // Cells outside 0 to 59 on either axis are skipped.
                    if (i < 0 || i > 59 || j < 0 || j > 59)
                    {
                        continue;
                    }

                    for (int k = 0; k < SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i,0,j].listSwarm.Count; k++)
                    {
                        bool wasDead;
                        SwarmEntity entity;
                        // The lock covers only reading the k-th entity; the count in the loop test
                        // is read outside it.
                        lock (SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups)
                        {
                            entity = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm[k];
                        }
                        wasDead = entity.IsDead;
                        // energy is restored from the original value for each entity, because the
                        // checks below overwrite it per bug.
                        energy = explosionEnergy;

                        // Bugs already dismembered or disintegrated are left untouched.
                        if (!entity.Dimembered && !entity.Desintigrated)
                        {
                            // Type 3 against a worm at or above Y -20 sets energy to 100000. That
                            // puts any worm in the scanned tiles inside the kill radius.
                            if (entity.Type == UnitTypeId.Worm && entity.Position.Y >= -20f && type == 3)
                            {
                                entity.DeathBy = 3;
                                energy = 100000;
                            }
                            //distance from bug 
                            float dist = Vector3.Distance(entity.Position, pos);
                            // Energy overrides by distance: a type 1 within 50 becomes 5, a kill
                            // radius of 50, and a type 2 within 200 becomes 1000. The worm checks
                            // run after these and win, so a type 1 hit on a worm within 200 uses
                            // 1000 and a type 2 hit uses 100000.
                            if (type == 1 && (dist < 50.0f && entity.Position.Y > -20f))
                            {
                                energy = 5;
                            }

                            if (type == 2 && (dist < 200.0f && entity.Position.Y > -20f))
                            {
                                energy = 1000;
                            }

                            if (type == 1 && (dist < 200.0f && entity.Position.Y > -20f && entity.Type == UnitTypeId.Worm))
                            {
                                energy = 1000;
                            }
                            if (type == 2 && (dist < 200.0f && entity.Position.Y > -20f && entity.Type == UnitTypeId.Worm))
                            {
                                energy = 100000;
                            }

                            //Bomb
                            if (dist < (energy * 10.0f) && !wasDead && entity.Position.Y > -20f)
                            {
                                // Reached when the bug is within ten times the energy, was alive
                                // when fetched and is above Y -20. Example: a type 1 at distance
                                // 40 uses energy 5 and radius 50, so 40 qualifies. The single
                                // point added here is all that a type 1 or type 2 kill in this
                                // branch scores.
                                if (!entity.IsDead)
                                {
                                    SwarmGame.currentComboScore++;
                                }

                                // Only type 3 resets the combo timer, raises the kill counters and
                                // adds from the per-type table for difficulty 0, 1 or anything
                                // higher.
                                if (type == 3)
                                {
                                    if (!entity.IsDead)
                                    {
                                        SwarmGame.currentElapsedCombo = 0;
                                        SwarmGame.currentComboKills++;
                                        SwarmGame.scores.TotalBugsKilled++;
                                        // Example: a Beetle at difficulty 1 adds 150. A Roach
                                        // always adds 15 first, so at difficulty 2 it adds 45 in
                                        // total.
                                        switch (entity.Type)
                                        {
                                            case UnitTypeId.AlienFly:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 40;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 40;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 80;
                                                }
                                                break;

                                            case UnitTypeId.AlienGround:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 12;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 25;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 50;
                                                }
                                                break;

                                            case UnitTypeId.Ant:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 2;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 5;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 10;
                                                }
                                                break;

                                            case UnitTypeId.Beetle:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 75;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 150;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 300;
                                                }
                                                break;

                                            case UnitTypeId.ButterFly:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 10;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 20;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 40;
                                                }
                                                break;

                                            case UnitTypeId.DragonFly:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 25;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 50;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 100;
                                                }
                                                break;

                                            case UnitTypeId.Roach:
                                                SwarmGame.currentComboScore += 15;
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 7;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 15;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 30;
                                                }
                                                break;

                                            case UnitTypeId.Spider:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 10;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 20;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 40;
                                                }
                                                break;

                                            case UnitTypeId.Wasp:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 5;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 10;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 20;
                                                }
                                                break;

                                            case UnitTypeId.Worm:
                                                if (SwarmGame.scores.Difficulty == 0)
                                                {
                                                    SwarmGame.currentComboScore += 125;
                                                }
                                                else if (SwarmGame.scores.Difficulty == 1)
                                                {
                                                    SwarmGame.currentComboScore += 250;
                                                }
                                                else
                                                {
                                                    SwarmGame.currentComboScore += 500;
                                                }
                                                break;
                                        }
                                        // The previous death cue is stopped before the new one
                                        // starts from the bug's position.
                                        GameSound.Stop(soundScream);
                                        switch (entity.Type)
                                        {
                                            case UnitTypeId.AlienFly:
                                            case UnitTypeId.AlienGround:
                                                track = SoundTrack.AlienDie;
                                                break;
                                            case UnitTypeId.Ant:
                                                track = SoundTrack.AlienDie;
                                                break;
                                            case UnitTypeId.Beetle:
                                                track = SoundTrack.BeetleScream;
                                                break;
                                            case UnitTypeId.ButterFly:
                                                track = SoundTrack.ButterFlyDie;
                                                break;
                                            case UnitTypeId.DragonFly:
                                                track = SoundTrack.DragonFlyDie;
                                                break;
                                            case UnitTypeId.Roach:
                                                track = SoundTrack.RoachDie;
                                                break;
                                            case UnitTypeId.Spider:
                                                track = SoundTrack.SpiderDie;
                                                break;
                                            case UnitTypeId.Wasp:
                                                track = SoundTrack.WaspDie;
                                                break;
                                            case UnitTypeId.Worm:
                                                track = SoundTrack.WormScream;
                                                break;
                                        }
                                        this.emitter.Position = entity.Position;
                                        soundScream = GameSound.Play3D(track, emitter);
                                    }
                                    // Every kill in this branch records DeathBy 3, whatever the
                                    // explosion type. The current cue is stopped and a death sound
                                    // for the unit type is started from the bug's position.
                                    entity.DeathBy = 3;
                                    entity.IsDead = true;
                                    GameSound.Stop(soundScream);
                                    switch (entity.Type)
                                    {
                                        case UnitTypeId.AlienFly:
                                        case UnitTypeId.AlienGround:
                                            track = SoundTrack.AlienDie;
                                            break;
                                        case UnitTypeId.Ant:
                                            track = SoundTrack.AlienDie;
                                            break;
                                        case UnitTypeId.Beetle:
                                            track = SoundTrack.BeetleScream;
                                            break;
                                        case UnitTypeId.ButterFly:
                                            track = SoundTrack.ButterFlyDie;
                                            break;
                                        case UnitTypeId.DragonFly:
                                            track = SoundTrack.DragonFlyDie;
                                            break;
                                        case UnitTypeId.Roach:
                                            track = SoundTrack.RoachDie;
                                            break;
                                        case UnitTypeId.Spider:
                                            track = SoundTrack.SpiderDie;
                                            break;
                                        case UnitTypeId.Wasp:
                                            track = SoundTrack.WaspDie;
                                            break;
                                        case UnitTypeId.Worm:
                                            track = SoundTrack.WormScream;
                                            break;
                                    }
                                    this.emitter.Position = entity.Position;
                                    soundScream = GameSound.Play3D(track, emitter);
                                }
                                else
                                {
                                    // Reached for bugs outside the kill radius, already dead when
                                    // fetched, or at or below Y -20. ImpactLocation points from
                                    // the bug toward the explosion, scaled by energy minus
                                    // distance, so it reverses direction when the bug is farther
                                    // away than the energy value.
                                    if (energy > 1.0f)
                                    {
                                        entity.ImpactLocation = Vector3.Normalize(pos - entity.Position) * (energy - dist);
                                    }

                                

                                    // An energy of exactly 1 within 3 units counts as one hit;
                                    // otherwise the hit is energy over distance, so energy 20 at
                                    // distance 40 adds 0.5. At distance 0 with positive energy,
                                    // the float division gives infinity, which exceeds any finite
                                    // HitsToKill.
                                    if (energy == 1.0f && dist < 3.0f)
                                    {
                                        
                                        entity.HitsRecorded++;
                                    }
                                    else
                                    {
                                        
                                        entity.HitsRecorded += energy / dist;
                                    }
                                    // When HitsToKill is exceeded, a bug whose current action is
                                    // climbing gets IsClimbingUp or IsClimbingDown set before the
                                    // kill is applied.
                                    if (entity.HitsRecorded > entity.HitsToKill)
                                    {
                                        if (entity.CurrentAction == Action.ClimbingUp)
                                        {
                                            entity.IsClimbingUp = true;
                                        }
                                        else if (entity.CurrentAction == Action.ClimbingDown)
                                        {
                                            entity.IsClimbingDown = true;
                                        }
                                        // Scoring uses the same table as the type 3 path above. It
                                        // runs only for bugs not yet dead, so hits on a dead bug
                                        // change HitsRecorded and ImpactLocation only.
                                        if (!entity.IsDead)
                                        {
                                            SwarmGame.currentElapsedCombo = 0;
                                            SwarmGame.currentComboKills++;
                                            SwarmGame.scores.TotalBugsKilled++;
                                            switch (entity.Type)
                                            {
                                                case UnitTypeId.AlienFly:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 40;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 40;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 80;
                                                    }
                                                    break;

                                                case UnitTypeId.AlienGround:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 12;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 25;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 50;
                                                    }
                                                    break;

                                                case UnitTypeId.Ant:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 2;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 5;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 10;
                                                    }
                                                    break;

                                                case UnitTypeId.Beetle:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 75;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 150;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 300;
                                                    }
                                                    break;

                                                case UnitTypeId.ButterFly:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 10;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 20;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 40;
                                                    }
                                                    break;

                                                case UnitTypeId.DragonFly:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 25;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 50;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 100;
                                                    }
                                                    break;

                                                case UnitTypeId.Roach:
                                                    SwarmGame.currentComboScore += 15;
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 7;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 15;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 30;
                                                    }
                                                    break;

                                                case UnitTypeId.Spider:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 10;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 20;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 40;
                                                    }
                                                    break;

                                                case UnitTypeId.Wasp:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 5;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 10;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 20;
                                                    }
                                                    break;

                                                case UnitTypeId.Worm:
                                                    if (SwarmGame.scores.Difficulty == 0)
                                                    {
                                                        SwarmGame.currentComboScore += 125;
                                                    }
                                                    else if (SwarmGame.scores.Difficulty == 1)
                                                    {
                                                        SwarmGame.currentComboScore += 250;
                                                    }
                                                    else
                                                    {
                                                        SwarmGame.currentComboScore += 500;
                                                    }
                                                    break;
                                            }
                                        }

                                        if (!entity.IsDead)
                                        {

                                            // Here DeathBy takes the explosion type, type 1 also
                                            // sets the bug-spray flag on the AI, and
                                            // DismembermentPower is set to 10.
                                            entity.IsDead = true;
                                            entity.DeathBy = type;
                                            if (type == 1)
                                            {
                                                entity.entityAI.deathByBugSpray = true;
                                            }
                                            entity.DismembermentPower = 10;
                                            GameSound.Stop(soundScream);
                                            switch (entity.Type)
                                            {
                                                case UnitTypeId.AlienFly:
                                                case UnitTypeId.AlienGround:
                                                    track = SoundTrack.AlienDie;
                                                    break;
                                                case UnitTypeId.Ant:
                                                    track = SoundTrack.AlienDie;
                                                    break;
                                                case UnitTypeId.Beetle:
                                                    track = SoundTrack.BeetleScream;
                                                    break;
                                                case UnitTypeId.ButterFly:
                                                    track = SoundTrack.ButterFlyDie;
                                                    break;
                                                case UnitTypeId.DragonFly:
                                                    track = SoundTrack.DragonFlyDie;
                                                    break;
                                                case UnitTypeId.Roach:
                                                    track = SoundTrack.RoachDie;
                                                    break;
                                                case UnitTypeId.Spider:
                                                    track = SoundTrack.SpiderDie;
                                                    break;
                                                case UnitTypeId.Wasp:
                                                    track = SoundTrack.WaspDie;
                                                    break;
                                                case UnitTypeId.Worm:
                                                    track = SoundTrack.WormScream;
                                                    break;
                                            }
                                            this.emitter.Position = entity.Position;
                                            soundScream = GameSound.Play3D(track, emitter);
                                        }
                                    }

                                }
                            }

                        }

                    };
                }

            }
        }

        /// <summary>
        /// Returns true as soon as any entity in the 2 by 2 tiles around pos is closer than its
        /// HitRadius plus 10. Tile 18 scans tiles 17 and 18 on each axis. IsDead is not checked, so
        /// dead bugs still in the grid count.
        /// </summary>
        public bool AnyBugsInWay(Vector3 pos)
        {
            int xtile = (int)(Math.Round(pos.X / 100f) + 30);

            int ztile = (int)(Math.Round(pos.Z / 100f) + 30);

            for (int i = xtile - 1; i < xtile + 1; i++)
            {
                for (int j = ztile - 1; j < ztile + 1; j++)
                {
                    // Same 0 to 59 bounds as ProcessExplosion.
                    if (i < 0 || i > 59 || j < 0 || j > 59)
                    {
                        continue;
                    }

                    for (int k = 0; k < SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm.Count; k++)
                    {
                        SwarmEntity entity;
                        lock (SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups)
                        {
                            entity = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.arrayGroups[i, 0, j].listSwarm[k];
                        }

                        //distance from bug 
                        float dist = Vector3.Distance(entity.Position, pos);
                        if (dist < entity.HitRadius + 10.0f)
                        {
                            return true;
                        }

                    };
                }
            }
            return false;
        }

        /// <summary>
        /// Advances a dying entity by at most one frame per call and stops at the last frame,
        /// tipping it over on Z while frames remain.
        /// </summary>
        private void ProcessDeathState(ref SwarmEntity entity, int numAnimations, float timePerFrame, float elapsedTime)
        {
            entity.TimeInState += elapsedTime;

            // A frame lasts timePerFrame divided by AnimationFactor, so 100 with a factor of 2
            // gives 50 ms. TimeInState is reset to 0 after a step, so time beyond one frame is
            // dropped.
            int numFramesPassed = (int)(entity.TimeInState / (timePerFrame / entity.AnimationFactor));
            if (numFramesPassed > 0)
            {
                if (entity.AnimationFrame < numAnimations - 1)
                {
                    entity.AnimationFrame++;
                }
                entity.TimeInState = 0;
            }
            // The tilt grows with the frame. For an Ant with 10 frames at frame 3 it is -(0.2 +
            // 5/10 * pi/2), about -0.99 radians. Wasps use a full pi scale, Beetles have no 0.2
            // offset, and other types keep their rotation. Once the last frame is reached, the
            // tilt keeps its last value.
            if (entity.AnimationFrame < numAnimations - 1)
            {
                switch (entity.Type)
                {
                    case UnitTypeId.Ant:
                        entity.Rotation.Z = -(0.2f + (float)(entity.AnimationFrame + 2) / numAnimations * (MathHelper.Pi / 2));
                        break;

                    case UnitTypeId.AlienFly:
                        entity.Rotation.Z = -(0.2f + (float)(entity.AnimationFrame + 2) / numAnimations * (MathHelper.Pi / 2));
                        break;

                    case UnitTypeId.Beetle:
                        entity.Rotation.Z = ((float)(entity.AnimationFrame + 2) / numAnimations * (MathHelper.Pi / 2));
                        break;

                    case UnitTypeId.ButterFly:
                        entity.Rotation.Z = (0.2f + (float)(entity.AnimationFrame + 2) / numAnimations * (MathHelper.Pi / 2));
                        break;

                    case UnitTypeId.Wasp:
                        entity.Rotation.Z = ((entity.AnimationFrame + 2) / (float)numAnimations * MathHelper.Pi);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Loops attack frames one step per elapsed frame time. Stepping past the last frame sets
        /// StrikeCompleted and returns to frame 0, so with 4 frames the sequence is 0, 1, 2, 3,
        /// then 0. This method only ever sets StrikeCompleted to true.
        /// </summary>
        private void ProcessAttackState(ref SwarmEntity entity, int numAnimations, float timePerFrame, float elapsedTime)
        {
            if (entity.Type == UnitTypeId.Spider)
            {
                entity.Type = UnitTypeId.Spider;
            }
            entity.TimeInState += elapsedTime;

            int numFramesPassed = (int)(entity.TimeInState / (timePerFrame / entity.AnimationFactor));
            if (numFramesPassed > 0)
            {
                if (entity.AnimationFrame + 1 > numAnimations - 1)
                {
                    entity.StrikeCompleted = true;
                    entity.AnimationFrame = 0;
                }
                else
                {
                    entity.AnimationFrame++;
                }
                entity.TimeInState = 0;
                if ((entity.AnimationFrame - 1) > numAnimations)
                {
                    entity.AnimationFrame--;
                }
            }
        }

        private void ProcessBackupState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        private void ProcessClimbDownState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        /// <summary>
        /// Steps one frame on every call with no timing, wrapping to 0 after frame numAnimations
        /// minus 1.
        /// </summary>
        private void ProcessClimbUpState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {
            if (entity.AnimationFrame + 1 > numAnimations - 1)
            {
                entity.AnimationFrame = 0;
                return;
            }
            entity.AnimationFrame++;
        }

        private void ProcessLeftStepState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        private void ProcessRightStepState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        private void ProcessRunState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        /// <summary>
        /// Waits until at least one frame time has built up, then steps one frame, wrapping to 0
        /// after the last, and drops any leftover time.
        /// </summary>
        private void ProcessStillState(ref SwarmEntity entity, int numAnimations, float timePerFrame, float elapsedTime)
        {
            entity.TimeInState += elapsedTime;
            if ((int)(entity.TimeInState / (timePerFrame / entity.AnimationFactor)) == 0)
            {
                return;
            }
            entity.TimeInState = 0;
            if (entity.AnimationFrame + 1 > numAnimations - 1)
            {
                entity.AnimationFrame = 0;
            }
            else
            {
                entity.AnimationFrame++;
            }
        }

        private void ProcessTurnLeftState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        private void ProcessTurnRightState(ref SwarmEntity entity, int numAnimations, float elapsedTime)
        {

        }

        /// <summary>
        /// Unlike the other states, walking advances by every whole frame that has elapsed,
        /// wrapping each time. With timePerFrame 40, factor 1 and 130 ms built up, three frames
        /// pass: from frame 6 of 8 it goes to 7, 0 and then 1, and the leftover 10 ms is dropped.
        /// </summary>
        private void ProcessWalkState(ref SwarmEntity entity, int numAnimations, float timePerFrame, float elapsedTime)
        {
            if (entity.Type == UnitTypeId.Spider)
            {
                entity.Type = UnitTypeId.Spider;
            }
            entity.TimeInState += elapsedTime;

            int numFramesPassed = (int)(entity.TimeInState / (timePerFrame / entity.AnimationFactor));
            if (numFramesPassed > 0)
            {
                for (int i = 0; i < numFramesPassed; i++)
                {

                    if (entity.AnimationFrame + 1 > numAnimations - 1)
                    {
                        entity.AnimationFrame = 0;
                    }
                    else
                    {
                        entity.AnimationFrame++;
                    }
                }
                entity.TimeInState = 0;
            }
        }
    }
}
