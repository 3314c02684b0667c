/*
 * Sorts swarm entities and dirt mounds into a 60 by 60 grid of 100-unit cells on the X/Z plane, so
 * collision queries only look at nearby objects instead of every object. A position maps to cell
 * floor(coord/100)+30, clamped to 0..59, so anything beyond ±3000 falls into an edge cell. AddNode
 * files an entity and records its cell on it; UpdatePos uses that recorded cell to move the entity
 * to a new list when its position crosses a cell border. Mounds are only ever added. The
 * neighbourhood queries scan the 3x3 block of cells around a point while holding a lock on the
 * shared grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


namespace Swarm
{
    public class SwarmGroups
    {

        /// <summary>
        /// The middle dimension has size 1 and every access uses index 0, so the grid is
        /// effectively two-dimensional. The code locks on this array to guard all the per-cell
        /// lists.
        /// </summary>
        public SwarmGroup[,,] arrayGroups = new SwarmGroup[60, 1, 60];			

        public SwarmGroups()
        {
            for (int x = 0; x < 60; x++)
            {
                for (int z = 0; z < 60; z++)
                {

                        arrayGroups[x, 0, z] = new SwarmGroup();
                        // Cell (x, z) covers world X from x*100-3000 to x*100-2900, and the same
                        // for Z, with Y from 0 to 1000. For example, cell 32 spans X 200..300,
                        // which matches ConvertPoints mapping X=250 to 32.
                        arrayGroups[x, 0, z].boundingBox.Min = new Vector3((x * 100)-3000, 0, (z * 100)-3000);
                        arrayGroups[x, 0, z].boundingBox.Max = new Vector3((x * 100)- 2900, 1000, (z * 100) - 2900);
                    
                }
            }
        }

        public void AddNode(SwarmEntity node)
        {
            

            Vector3 group = ConvertPoints(node.Position);
            int groupx = (int)group.X;
            int groupy = 0;
            int groupz = (int)group.Z;

            // The recorded cell is what UpdatePos later removes the entity from, so it must be set
            // to the same cell the entity is added to.
            node.LastGroupX = groupx;
            node.LastGroupY = groupy;
            node.LastGroupZ = groupz;

            lock (arrayGroups)
            {
                arrayGroups[groupx, groupy, groupz].listSwarm.Add(node);
            }
        }

        public void AddNode(DirtMound node)
        {


            Vector3 group = ConvertPoints(node.Position);
            int groupx = (int)group.X;
            int groupy = 0;
            int groupz = (int)group.Z;

            // Mounds get no recorded cell, because nothing in this class ever moves them between
            // cells.
            lock (arrayGroups)
            {
                arrayGroups[groupx, groupy, groupz].listMounds.Add(node);
            }
        }

        public void UpdatePos(ref SwarmEntity node)
        {            

            // IsUpdating stays true while this method runs and is cleared at the end, so other
            // code can see that a cell move may be in progress.
            node.IsUpdating = true;
            // This is the same clamped mapping as ConvertPoints. Clamping keeps an entity that
            // leaves the ±3000 area inside an edge cell instead of indexing outside the array.
            int groupx = (int)Math.Floor(node.Position.X / 100) +30;
            if (groupx < 0)
            {
                groupx = 0;
            }
            else if (groupx > 59)
            {
                groupx = 59;
            }
            int groupy = 0;
            int groupz = (int)Math.Floor(node.Position.Z / 100) +30;
            if (groupz < 0)
            {
                groupz = 0;
            }
            else if (groupz > 59)
            {
                groupz = 59;
            }
            
            if(groupx!=node.LastGroupX || groupy!=node.LastGroupY || groupz!=node.LastGroupZ)
            {
                lock (arrayGroups)
                {
                    // Adding to the new list and removing from the old one happen under one lock,
                    // and the recorded cell is updated only after that. This keeps the recorded
                    // cell pointing at the list that actually holds the entity.
                    arrayGroups[groupx, groupy, groupz].listSwarm.Add(node);
                    arrayGroups[node.LastGroupX, node.LastGroupY, node.LastGroupZ].listSwarm.Remove(node);

                    node.LastGroupX = groupx;
                    node.LastGroupY = groupy;
                    node.LastGroupZ = groupz;
                }
            }

            node.IsUpdating = false;
        }

        /// <summary>
        /// Finds the nearest entity within the 3x3 block whose collision radius plus the given
        /// radius overlaps pos, and returns a push away from it. For example, with pos at the
        /// origin, a neighbour at (3,0,4) and a radius sum of 10, the distance is 5, the direction
        /// is (-0.6,0,-0.8) and the result is (-0.02,0,-0.0267).
        /// </summary>
        public Vector3 LookForCollisions(Vector3 pos, float radius)
        {

            Vector3 direction = Vector3.Zero;

            int groupx = (int)Math.Floor(pos.X / 100) +30;            
            int groupy = 0;
            int groupz = (int)Math.Floor(pos.Z / 100) +30;


            // The cell index itself is not clamped here; only the bounds of the scan range are
            // clamped to 0..59 below.
            int fromx = groupx - 1;
            int tox = groupx + 1;

            int fromz = groupz - 1;
            int toz = groupz +1;

            if(fromx<0)
            {
                fromx = 0;
            }
            if(tox>59)
            {
                tox = 59;
            }
            if(fromz<0)
            {
                fromz = 0;
            }
            if(toz>59)
            {
                toz = 59;
            }
            
            float closest = 9999f;
            float currentDist = 0;
            for (groupx = fromx; groupx <= tox; groupx++)
            {
                for (groupz = fromz; groupz <= toz; groupz++)
                {
                    int i;
                    Vector3 leadpos;
                    float radiusc;
                    lock (arrayGroups){
                        for (i = 0; i < arrayGroups[groupx, groupy, groupz].listSwarm.Count; i++)
                        {

                            leadpos = arrayGroups[groupx, groupy, groupz].listSwarm[i].Position;
                            radiusc = arrayGroups[groupx, groupy, groupz].listSwarm[i].CollisionRadius;

                            currentDist = Vector3.Distance(leadpos, pos);

                            // The distance > 0 test skips an entity sitting exactly at pos, such
                            // as the querying entity itself. Only overlapping entities closer than
                            // any found so far replace the direction.
                            if (currentDist > 0 && currentDist < radiusc + radius && currentDist < closest)
                            {
                                closest = currentDist;
                                direction = Vector3.Normalize(pos - leadpos);
                            }
                        }
                    }
                }
            }

            if (direction != Vector3.Zero)
            {
                // The push is a unit vector divided by 30, so its size is always 1/30 no matter
                // how deep the overlap is.
                return Vector3.Normalize(direction) / 30f;
            }


            return Vector3.Zero;
        }

        /// <summary>
        /// Returns true as soon as any mound in the 3x3 block is within 35 units of pos. The full
        /// 3D distance is used, so height counts as well.
        /// </summary>
        public bool CheckPlayerCollisions(Vector3 pos)
        {
            int groupx = (int)Math.Floor(pos.X / 100) + 30;
            if(groupx<0)
            {
                groupx = 0;
            }
            else if (groupx>59)
            {
                groupx = 59;
            }
            int groupy = 0;
            int groupz = (int)Math.Floor(pos.Z / 100) + 30;
            if(groupz<0)
            {
                groupz = 0;
            }
            else if (groupz>59)
            {
                groupz = 59;
            }
          
            int i;
            lock (arrayGroups)
            {
                for (int x = Math.Max(0, groupx - 1); x <= Math.Min(59, groupx + 1); x++)
                {
                    for (int z = Math.Max(0, groupz - 1); z <= Math.Min(59, groupz + 1); z++)
                    {
                        int max = arrayGroups[x, groupy, z].listMounds.Count;
                        for (i = 0; i < max; i++)
                        {
                            if (Vector3.Distance(arrayGroups[x, groupy, z].listMounds[i].Position, pos) < 35)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Returns true when the point lies within radius of the snout of a worm in the surrounding
        /// cells. It returns false at the first worm it meets if the point is judged to be inside a
        /// worm's body.
        /// </summary>
        public bool CollisionTestWorm(Vector3 position, float radius)
        {            
            Vector3 pos = ConvertPoints(position); 
            int xgroup = (int)pos.X;
            int zgroup = (int)pos.Z;
            
            for (int x = Math.Max(0, xgroup - 1); x <= Math.Min(59, xgroup + 1); x++)
            {
                for (int z = Math.Max(0, zgroup - 1); z <= Math.Min(59, zgroup + 1); z++)
                {
                    // This lock has no braces, so it covers only the following for loop over one
                    // cell's list.
                    lock (arrayGroups)
                    for (int i = 0; i < arrayGroups[x, 0, z].listSwarm.Count; i++)
                    {
                        try
                        {
                            if (arrayGroups[x, 0, z].listSwarm[i].Type == UnitTypeId.Worm)
                            {
                                // AmInsideWorm checks every worm in the point's own cell, not just
                                // the worm currently being examined.
                                if (AmInsideWorm(position, radius))
                                {
                                    return false;
                                }

                                Vector3 wormpos = arrayGroups[x, 0, z].listSwarm[i].Position;
                                // A worm at or above Y -100 is treated as being at ground level. A
                                // worm deeper than that keeps its Y, so its snout lies far below a
                                // ground-level point and the distance test fails.
                                if (wormpos.Y > -100f)
                                {
                                    wormpos.Y = 0;
                                }
                                // Vector3.Forward is (0,0,-1). Rotating it by the worm's yaw and
                                // scaling by 35 gives a snout point 35 units ahead of the worm.
                                Vector3 snoutpos = Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(arrayGroups[x, 0, z].listSwarm[i].Rotation.Y)) * 35;
                                if (Vector3.Distance(wormpos + snoutpos, position) < radius)
                                {
                                    return true;
                                }
                            }
                        }
                        catch
                        {
                        }




                    }
                }
            }
            
            return false;
        }


        /// <summary>
        /// Looks only in the point's own cell and reads the list without taking the lock.
        /// </summary>
        public bool AmInsideWorm(Vector3 position, float radius)
        {
            Vector3 pos = ConvertPoints(position);
            int xgroup = (int)pos.X;
            int zgroup = (int)pos.Z;
                        

            
            for (int i = 0; i < arrayGroups[xgroup, 0, zgroup].listSwarm.Count; i++)
            {
                try
                {
                    if (arrayGroups[xgroup, 0, zgroup].listSwarm[i].Type == UnitTypeId.Worm)
                    {
                        BoundingBox bb = arrayGroups[xgroup, 0, zgroup].listSwarm[i].BoundingBox.BoundingBox;
                        // The worm's box is flattened to a slab with Y from 0 to 10 and widened by
                        // 20 on each side in X and Z. The sphere must be fully contained, so a
                        // sphere with a radius above 5 can never count as inside.
                        bb.Min.Y = 0;
                        bb.Max.Y = 10;
                        bb.Min += new Vector3(-20,0,-20);
                        bb.Max += new Vector3(20, 0, 20);
                        ContainmentType c;
                        BoundingSphere sphere = new BoundingSphere(position, radius);
                        bb.Contains(ref sphere, out c);
                        if(c==ContainmentType.Contains)
                        {
                            return true;
                        }

                    }
                }
                catch
                {
                }


                
            }

            return false;
        }



        public Vector3 CollisionTestWorm(ref SwarmEntity node)
        {
            
            return Vector3.Zero;
        }


        /// <summary>
        /// Returns cell indices rather than a world position, stored as floats in X and Z with Y
        /// set to 0. For example, X=-3050 gives floor(-30.5)+30 = -1, which is clamped to 0.
        /// </summary>
        private Vector3 ConvertPoints(Vector3 pos)
        {
            
            Vector3 result = Vector3.Zero;

            result.X = (int)Math.Floor(pos.X / 100) + 30;
            if (result.X < 0)
            {
                result.X = 0;
            }
            else if (result.X > 59)
            {
                result.X = 59;
            }
            result.Y = 0;
            result.Z = (int)Math.Floor(pos.Z / 100) + 30;
            if (result.Z < 0)
            {
                result.Z = 0;
            }
            else if (result.Z > 59)
            {
                result.Z = 59;
            }
            return result;
        }
    }

    /// <summary>
    /// One grid cell, holding its world-space box along with the entities and mounds currently
    /// filed in it.
    /// </summary>
    public class SwarmGroup
    {
        public BoundingBox boundingBox = new BoundingBox();

        public List<SwarmEntity> listSwarm = new List<SwarmEntity>();
        public List<DirtMound> listMounds = new List<DirtMound>();

        public SwarmGroup()
        {

        }
    }
}
