/*
 * Builds a 60 by 60 grid of axis-aligned building boxes from a raw stage file and answers
 * collision, surface-normal and line-of-sight queries against it. The constructor reads box
 * records, flips each box's Z extent and adds the box to every 100-unit cell it spans. Each query
 * maps world positions to cells through ConvertPoints and scans only nearby cells. Sphere queries
 * test a shared BoundingSphere against the boxes found there, and ray queries intersect rays with
 * those boxes or with ten triangles built from a hit box. All queries reuse the same scratch
 * fields, so each call overwrites values left by the previous one.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SwarmData.Helper;
using SwarmData;


namespace Swarm
{
    /// <summary>
    /// Each instance loads the same stage file; the constructor's argument only decides which
    /// SwarmGame ready flag is raised once loading finishes.
    /// </summary>
    public class Collision3D
    {
        #region private variables
        
        // Bounding sphere used for collision detection.
        private BoundingSphere sphere = new BoundingSphere();

        // name of raw stage data file
        private string Level1 = "Content/Data/Stage/FirstStage.raw";

        // 8 corners of the box being testing for collision.
        //
        //          02----03
        //         /     / |
        //       00----01  |
        //        |  |  |  |
        //        | 06--|--07
        //        |/    | /
        //       04----05
        //
        // Top
        private Vector3[] top = new Vector3[4];

        /// <summary>
        /// Box currently under test; the query loops copy each candidate box here before calling
        /// Contains.
        /// </summary>
        private BoundingBox test;

        /// <summary>
        /// Overlap result written by BoundingBox.Contains for the shared sphere; callers only check
        /// Disjoint against anything else.
        /// </summary>
        private ContainmentType result;

        /// <summary>
        /// Copies of the hit box's corners, from which GetSurfaceNormal builds the top and bottom
        /// vertex rings.
        /// </summary>
        private Vector3 boxMin;
        private Vector3 boxMax;

        // Bottom
        private Vector3[] bottom = new Vector3[4];

        // triangles for each side of the building
        private Vector3[] boxTriangles = new Vector3[30];
        /// <summary>
        /// Triangle reported by the last TestRayintersectBldg call; its first and third vertices
        /// become the ul and br outputs.
        /// </summary>
        private Triangle triangle;
        /// <summary>
        /// Buffer filled by Helper3D.RayIntersectTriangle, copied into triangle only when that call
        /// reports a hit.
        /// </summary>
        private Triangle outTriangle = new Triangle(Vector3.Zero, Vector3.Zero, Vector3.Zero);

        /// <summary>
        /// Cell coordinates of the last GetSurfaceNormal query, as produced by ConvertPoints.
        /// </summary>
        private Vector3 pos;

        /// <summary>
        /// Running total of vertices handed to TestRayintersectBldg; each call with the building
        /// triangle array adds 30.
        /// </summary>
        private int totalCollidingCount = 0;
        /// <summary>
        /// Nullable hit distance from Ray.Intersects; null means the ray missed the box.
        /// </summary>
        private float? dist;

        /// <summary>
        /// Ray reused by GetSurfaceNormal, both CanISeePoint overloads, CanISeeGroud and
        /// CanISeeLowerBldg; each of them resets its position and direction before testing.
        /// </summary>
        private Ray ray = new Ray();

        /// <summary>
        /// Start point of the sight ray in both CanISeePoint overloads.
        /// </summary>
        private Vector3 entityPos = Vector3.Zero;

        /// <summary>
        /// Bound a hit must stay under to count as blocking: horizontal XZ distance in
        /// CanISeePoint, full 3D distance to a ground point in the two ground checks.
        /// </summary>
        private float distToPoint;

        /// <summary>
        /// XZ projections of the two sight endpoints, with world Z stored in the Y component, so
        /// Vector2.Distance ignores height.
        /// </summary>
        private Vector2 point1;
        private Vector2 point2;

        /// <summary>
        /// One hit distance per entry of arrayNormals, filled by RotateToWall.
        /// </summary>
        private float?[] dist2 = new float?[4];

        /// <summary>
        /// Horizontal probe ray used only by RotateToWall.
        /// </summary>
        private Ray ray2 = new Ray();

        /// <summary>
        /// Horizontal probe directions in the order +Z, +X, -Z, -X; RotateToWall indexes both dist2
        /// and this array with the same index.
        /// </summary>
        private Vector3[] arrayNormals = new Vector3[]
        {
            new Vector3(0f, 0f, 1f),
            new Vector3(1f, 0f, 0f),
            new Vector3(0f, 0f, -1f),
            new Vector3(-1f, 0f, 0f)
        };

        /// <summary>
        /// Y-axis angles picked by RotateToWall: a hit along arrayNormals[1] selects entry 0, [2]
        /// selects 1, [3] selects 2 and [0] selects 3, so the angle index is the direction index
        /// minus one, wrapping to 3.
        /// </summary>
        private float[] rotations = new float[]
        {
            MathHelper.PiOver2, MathHelper.Pi,
            MathHelper.PiOver2 * 3f, 0f
        };

        /// <summary>
        /// Ground point below or ahead of the entity, used to measure the distance down to Y = 0.
        /// </summary>
        private Vector3 downRay;
        #endregion

        // array of BoundingBoxes for collision
        public CollisionObject[,] arrayObjects = new CollisionObject[60,60];

        /// <summary>
        /// Reads the stage file as a run of 24-byte records, six little-endian Int32 values each
        /// (min X, Y, Z then max X, Y, Z), until the stream position reaches its length. Each
        /// record becomes a box registered in every cell its X and Z extents cover. The argument
        /// num only selects the flag raised at the end: 1, 2 or 3 set the player, physics or AI
        /// flag, and any other value sets none.
        /// </summary>
        public Collision3D(int num)
        {
            // collision grid 60x60, x and z are using local coordinates
            // version 1, player version
            // version 2, physics version, for entities and the player
            for (int x = 0; x < 60; x++)
            {
                for (int z = 0; z < 60; z++)
                {
                    // Every cell gets its own CollisionObject up front, so later code can index
                    // any cell's Objects list directly.
                    arrayObjects[x, z] = new CollisionObject();
                }
            }
            // problem with loading exactly the same way, fixed to read the file in
            FileStream fs = LoadGameContentFile(Level1);
            // The reader wraps the same stream, so fs.Position advances with each Int32 read and
            // the loop stops after the last full record.
            BinaryReader BReader = new BinaryReader(fs);
            Vector3 Min = Vector3.Zero;
            Vector3 Max = Vector3.Zero;
            int count = 0;
            while (fs.Position < fs.Length)
            {
                Min.X = BReader.ReadInt32();
                Min.Y = BReader.ReadInt32();
                Min.Z = BReader.ReadInt32();
                Max.X = BReader.ReadInt32();
                Max.Y = BReader.ReadInt32();
                Max.Z = BReader.ReadInt32();

                // in both cases min has something to due with negative space
                // flip the z's
                Min.Z = Min.Z - (2 * (Math.Abs(-Max.Z + Min.Z)));

                // After the flip Min.Z sits lower by twice the record's Z depth: Min.Z 100 and
                // Max.Z 300 give 100 - 2*200 = -300, so the box spans Z -300 to 300. Whatever
                // order the file uses, the new Min.Z is never greater than Max.Z.
                BoundingBox bb = new BoundingBox(Min, Max);

                // This has to be done to construct the corners from the min & max points.
                Vector3[] corners = bb.GetCorners();

                // Cell index is floor(coordinate / 100) + 30, so each cell covers 100 units and
                // cell 30 starts at 0; X = -250 gives floor(-2.5) = -3, cell 27. ConvertPoints
                // uses the same mapping.
                int xBegin = (int)(Math.Floor(Min.X / 100f)) + 30;
                int xEnd = (int)(Math.Floor(Max.X / 100f)) + 30;
                int zBegin = (int)(Math.Floor(Min.Z / 100f)) + 30;
                int zEnd = (int)(Math.Floor(Max.Z / 100f)) + 30;

                // Clamp to inside of the array
                if (xBegin < 0)
                    xBegin = 0;
                if (xEnd < 0)
                    xEnd = 0;
                if (zBegin < 0)
                    zBegin = 0;
                if (zEnd < 0)
                    zEnd = 0;

                // With both clamps, coordinates below -3000 or at 3000 and above land in the edge
                // cells 0 and 59 instead of being dropped.
                if (xBegin > 59)
                    xBegin = 59;
                if (xEnd > 59)
                    xEnd = 59;
                if (zBegin > 59)
                    zBegin = 59;
                if (zEnd > 59)
                    zEnd = 59;
                
                // now flipping the offsets
                // because you're constructing
                // from negative to positive
                // unflipped
                // assuming you're constructing
                // from positive to negative
                // fliped
                int temp = 0;
                // Swapping makes the loops below run from the lower to the higher index; a record
                // with Min.X above Max.X would otherwise be added to no cell.
                if (xBegin > xEnd)
                {
                    temp = xBegin;
                    xBegin = xEnd;
                    xEnd = temp;
                }
                if (zBegin > zEnd)
                {
                    temp = zBegin;
                    zBegin = zEnd;
                    zEnd = temp;
                }
                
                // get all the min and max points and put them in the grid
                // but check first to see if the grid already contains the point
                for (int x = xBegin; x <= xEnd; x++)
                {
                    for (int z = zBegin; z <= zEnd; z++)
                    {
                        bool bClip = false;
                        // A box already in this cell with identical Min and Max is skipped, so a
                        // record repeated in the file is stored once per cell.
                        foreach (BoundingBox clip in arrayObjects[x, z].Objects)
                        {
                            if (clip.Max == bb.Max && clip.Min == bb.Min)
                            {
                                bClip = true;
                                break;
                            }
                        }
                        if (bClip == false)
                        {
                            // Boxes with zero width in X or in Z are never stored.
                            if ((bb.Min.X != bb.Max.X) && (bb.Min.Z != bb.Max.Z))
                            {
                                arrayObjects[x, z].Objects.Add(bb);
                            }
                        }
                    }
                }
                count++;
            }
            // The reader is closed before the stream, and the ready flag below is raised only
            // after every record has been placed.
            BReader.Close();
            fs.Close();
            // sets bool as true or false so the system knows
            // that building collision has been done
            if (num == 1)
            {
                // player collision
                SwarmGame.BuildingsReady = true;
            }
            else if (num == 2)
            {
                // entity physics collision
                SwarmGame.BuildingsPhysicsReady = true;
            }
            else if (num == 3)
            {
                // entity ai collision
                SwarmGame.BuildingsAIReady = true;
            }
        }

        /// <summary>
        /// Finds the first stored box that overlaps a sphere of the given radius at position1 and
        /// ray-casts against that box's walls and roof. The ray from position2 along dir2 is tried
        /// first, and the ray from position1 along dir1 only if it misses. Returns true as soon as
        /// any box overlaps, even when both rays miss, in which case normal is zero and distance is
        /// float.MaxValue; returns false when no box overlaps.
        /// </summary>
        public bool GetSurfaceNormal(Vector3 position1, Vector3 dir1, Vector3 position2, Vector3 dir2, float radius,
                                     out Vector3 normal, out Vector3 ul, out Vector3 br, out float distance)
        {
            normal = Vector3.Zero;
            ul = Vector3.Zero;
            br = Vector3.Zero;
            distance = float.MaxValue;

            pos = ConvertPoints(position1);
            // Subtracting one before clamping makes the 2x2 block cover the current cell and its
            // lower neighbours: cell 10 scans 9 and 10, while cell 0 is clamped to scan 0 and 1.
            int x = (int)pos.X - 1;
            int z = (int)pos.Z - 1;
            if (x < 0)
                x = 0;
            else if (x > 59)
                x = 59;
            if (z < 0)
                z = 0;
            else if (z > 59)
                z = 59;

            // The sphere is a shared field, so every query sets Center and Radius before testing
            // against it.
            sphere.Center = position1;
            sphere.Radius = radius;
            for (int i = x; i < x + 2; i++)
            {
                for (int j = z; j < z + 2; j++)
                {
                    for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                    {
                        #region top, bottom, triangles
                        test = arrayObjects[i, j].Objects[k];

                        // Contains reports Disjoint only when box and sphere do not touch; both
                        // Intersects and Contains count as a hit here.
                        test.Contains(ref sphere, out result);

                        if (result != ContainmentType.Disjoint)
                        {
                            boxMin = test.Min;
                            boxMax = test.Max;

                            top[0] = boxMax;
                            top[1].X = boxMax.X;
                            top[1].Y = boxMax.Y;
                            top[1].Z = boxMin.Z;

                            top[2].X = boxMin.X;
                            top[2].Y = boxMax.Y;
                            top[2].Z = boxMin.Z;

                            top[3].X = boxMin.X;
                            top[3].Y = boxMax.Y;
                            top[3].Z = boxMax.Z;

                            bottom[0] = top[0];
                            bottom[1] = top[1];
                            bottom[2] = top[2];
                            bottom[3] = top[3];

                            // Bottom corners are put at Y = 0 rather than boxMin.Y, so every wall
                            // reaches down to ground level.
                            bottom[0].Y = 0f;
                            bottom[1].Y = 0f;
                            bottom[2].Y = 0f;
                            bottom[3].Y = 0f;

                            // Thirty vertices form ten triangles: two for the roof, then two each
                            // for the X = max, Z = min, X = min and Z = max faces; no floor
                            // triangles are built.
                            boxTriangles[0] = top[0];
                            boxTriangles[1] = top[1];
                            boxTriangles[2] = top[3];

                            boxTriangles[3] = top[2];
                            boxTriangles[4] = top[3];
                            boxTriangles[5] = top[1];

                            boxTriangles[6] = bottom[1];
                            boxTriangles[7] = top[1];
                            boxTriangles[8] = top[0];

                            boxTriangles[9] = top[0];
                            boxTriangles[10] = bottom[0];
                            boxTriangles[11] = bottom[1];

                            boxTriangles[12] = bottom[2];
                            boxTriangles[13] = top[2];
                            boxTriangles[14] = top[1];

                            boxTriangles[15] = top[1];
                            boxTriangles[16] = bottom[1];
                            boxTriangles[17] = bottom[2];

                            boxTriangles[18] = bottom[3];
                            boxTriangles[19] = top[3];
                            boxTriangles[20] = top[2];

                            boxTriangles[21] = top[2];
                            boxTriangles[22] = bottom[2];
                            boxTriangles[23] = bottom[3];

                            boxTriangles[24] = bottom[0];
                            boxTriangles[25] = top[0];
                            boxTriangles[26] = top[3];

                            boxTriangles[27] = top[3];
                            boxTriangles[28] = bottom[3];
                            boxTriangles[29] = bottom[0];
                        #endregion
                            
                            // position2 and dir2 form the primary probe; the hit triangle's first
                            // and third vertices are returned as the ul and br corners of the
                            // face.
                            ray.Position = position2;
                            ray.Direction = dir2;
                            TestRayintersectBldg(ray, boxTriangles, Matrix.Identity,
                                                      out normal, out distance, out triangle);
                            ul = triangle.v1;
                            br = triangle.v3;

                            // A zero normal is how TestRayintersectBldg signals a miss, so
                            // distance is forced to float.MaxValue to mark that no usable hit
                            // exists.
                            if (normal == Vector3.Zero)
                            {
                                distance = float.MaxValue;
                            }

                            // if no good intersection, this can happen with the head
                            if(normal == Vector3.Zero)
                            {
                                // Fallback probe from position1 along dir1; its outputs replace
                                // those of the first ray whether or not it hits.
                                ray.Position = position1;
                                ray.Direction = dir1;
                                TestRayintersectBldg(ray, boxTriangles, Matrix.Identity,
                                                          out normal, out distance, out triangle);
                                if (normal == Vector3.Zero)
                                {
                                    distance = float.MaxValue;
                                }
                                ul = triangle.v1;
                                br = triangle.v3;
                            }

                            // Returning here means any other overlapping box in later cells or
                            // later list positions is never examined.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        //This called 3 times
        //1. Swingbar.Update
        //2. Elevator.Update
        //3. Player.ComputeHeightCollisions
        public bool GetSurfaceNormal(bool climbing, ref Matrix orientation, Vector3 position, float radius,
                                     out Vector3 normal, out Vector3 ul, out Vector3 br, out float distance)
        {
            // Probes the first overlapping box with rays built from orientation, starting with one
            // along Forward; outputs start at their miss values, zero vectors and float.MaxValue,
            // and keep them if no box overlaps.
            normal = Vector3.Zero;
            ul = Vector3.Zero;
            br = Vector3.Zero;
            distance = float.MaxValue;

            pos = ConvertPoints(position);
            // Unlike the other overload, the block here is the current cell and its lower
            // neighbour on each axis via Math.Max, so i runs from max(0, x - 1) to x; at cell 0
            // only cell 0 is scanned on that axis.
            int x = (int)pos.X;
            int z = (int)pos.Z;
            if (x < 0)
                x = 0;
            else if (x > 59)
                x = 59;
            if (z < 0)
                z = 0;
            else if (z > 59)
                z = 59;

            sphere.Center = position;
            sphere.Radius = radius;
            for (int i = Math.Max(0, x - 1); i < x + 1; i++)
            {
                for (int j = Math.Max(0, z - 1); j < z + 1; j++)
                {
                    for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                    {
                        #region top, bottom, triangles
                        test = arrayObjects[i, j].Objects[k];

                        test.Contains(ref sphere, out result);

                        if (result != ContainmentType.Disjoint)
                        {
                            boxMin = test.Min;
                            boxMax = test.Max;

                            top[0] = boxMax;
                            top[1].X = boxMax.X;
                            top[1].Y = boxMax.Y;
                            top[1].Z = boxMin.Z;

                            top[2].X = boxMin.X;
                            top[2].Y = boxMax.Y;
                            top[2].Z = boxMin.Z;

                            top[3].X = boxMin.X;
                            top[3].Y = boxMax.Y;
                            top[3].Z = boxMax.Z;

                            bottom[0] = top[0];
                            bottom[1] = top[1];
                            bottom[2] = top[2];
                            bottom[3] = top[3];

                            bottom[0].Y = 0f;
                            bottom[1].Y = 0f;
                            bottom[2].Y = 0f;
                            bottom[3].Y = 0f;

                            boxTriangles[0] = top[0];
                            boxTriangles[1] = top[1];
                            boxTriangles[2] = top[3];

                            boxTriangles[3] = top[2];
                            boxTriangles[4] = top[3];
                            boxTriangles[5] = top[1];

                            boxTriangles[6] = bottom[1];
                            boxTriangles[7] = top[1];
                            boxTriangles[8] = top[0];

                            boxTriangles[9] = top[0];
                            boxTriangles[10] = bottom[0];
                            boxTriangles[11] = bottom[1];

                            boxTriangles[12] = bottom[2];
                            boxTriangles[13] = top[2];
                            boxTriangles[14] = top[1];

                            boxTriangles[15] = top[1];
                            boxTriangles[16] = bottom[1];
                            boxTriangles[17] = bottom[2];

                            boxTriangles[18] = bottom[3];
                            boxTriangles[19] = top[3];
                            boxTriangles[20] = top[2];

                            boxTriangles[21] = top[2];
                            boxTriangles[22] = bottom[2];
                            boxTriangles[23] = bottom[3];

                            boxTriangles[24] = bottom[0];
                            boxTriangles[25] = top[0];
                            boxTriangles[26] = top[3];

                            boxTriangles[27] = top[3];
                            boxTriangles[28] = bottom[3];
                            boxTriangles[29] = bottom[0];
                            #endregion
                            
                            // The forward probe starts one unit along the orientation's Up vector
                            // from position.
                            ray.Position = position + orientation.Up;
                            ray.Direction = orientation.Forward;
                            TestRayintersectBldg(ray, boxTriangles, Matrix.Identity,
                                                      out normal, out distance, out triangle);

                            ul = triangle.v1;
                            br = triangle.v3;

                            // When not climbing, a miss moves on to the next overlapping box
                            // instead of returning, so the method can still succeed on a later
                            // box.
                            if (!climbing && normal == Vector3.Zero)
                            {
                                distance = float.MaxValue;
                                continue;
                            }
                            else if (climbing && normal == Vector3.Zero)
                            {
                                // While climbing, a miss triggers a probe along orientation.Down
                                // whose start is raised to at least Y = 1, keeping the origin
                                // above the Y = 0 bottom edge of the wall triangles.
                                ray.Position = position;
                                ray.Direction = orientation.Down;
                                if (ray.Position.Y < 1.0f)
                                    ray.Position.Y = 1.0f;

                                TestRayintersectBldg(ray, boxTriangles, Matrix.Identity,
                                                      out normal, out distance, out triangle);
                                ul = triangle.v1;
                                br = triangle.v3;
                                if (normal == Vector3.Zero)
                                {
                                    // The last probe starts five units ahead along Forward and
                                    // points along the sum of Down and Backward, a diagonal back
                                    // toward the face; if it also misses, the method returns false
                                    // without trying further boxes.
                                    ray.Position = position + orientation.Forward * 5f;
                                    ray.Direction = orientation.Down + orientation.Backward;
                                    if (ray.Position.Y < 1.0f)
                                        ray.Position.Y = 1.0f;

                                    TestRayintersectBldg(ray, boxTriangles, Matrix.Identity,
                                                              out normal, out distance, out triangle);
                                    ul = triangle.v1;
                                    br = triangle.v3;
                                    if (normal == Vector3.Zero)
                                    {
                                        distance = float.MaxValue;
                                        return false;
                                    }
                                }
                            }
                            // Reached after a hit from the forward probe or from one of the
                            // climbing fallbacks.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Casts the ray against the triangle list through Helper3D.RayIntersectTriangle, which
        /// yields a nullable distance and the triangle hit. On a hit the normal is the normalized
        /// cross product of (v1 - v2) and (v1 - v3), so its sign follows the vertex winding; on a
        /// miss all outputs stay zero, which callers detect as normal == Vector3.Zero.
        /// </summary>
        private bool TestRayintersectBldg(Ray ray, Vector3[] vertices, Matrix transform, out Vector3 normal, out float distance
                                                , out Triangle triangle)
        {
            distance = 0f;
            normal = Vector3.Zero;
            triangle.v1 = Vector3.Zero;
            triangle.v2 = Vector3.Zero;
            triangle.v3 = Vector3.Zero;

            // Collision against all triangles
            totalCollidingCount += vertices.Length;

            float? intersectDist = Helper3D.RayIntersectTriangle(ray, vertices, transform, ref outTriangle);

            if (intersectDist != null)
            {
                Vector3 a = (outTriangle.v1 - outTriangle.v2);
                Vector3 b = (outTriangle.v1 - outTriangle.v3);

                // Calculate normal and normalize

                normal = Vector3.Cross(a, b);
                // For a triangle reported as (top[0], top[1], top[3]) the edges are (0, 0, dz) and
                // (dx, 0, 0), whose cross product is (0, dz*dx, 0), pointing up for a box with
                // positive width and depth.
                normal = Vector3.Normalize(normal);

                triangle = outTriangle;
                distance = intersectDist.Value;
                
                return true;
            }
            return false;
        }
        /// <summary>
        /// Cross product of the two normalized edges from corner1; its length is the sine of the
        /// angle between those edges, so it has unit length only when they are perpendicular.
        /// </summary>
        private void CalculateNormal(Vector3 corner1, Vector3 corner2, Vector3 corner3, out Vector3 normal)
        {
            Vector3 vec1 = Vector3.Normalize(corner1 - corner2);
            Vector3 vec2 = Vector3.Normalize(corner1 - corner3);
            normal = Vector3.Cross(vec1, vec2);
        }
        //This called in Player.Update 6 times(not counting terrain calls), pretty expensive
        public bool CollisionTest(Vector3 position, float radius)
        {
            // Returns true when the sphere touches no stored box in the 3x3 block of cells around
            // position and false at the first overlap, so true means the space is free.
            sphere.Center = position;
            sphere.Radius = radius;

            // fixed so the i and j loop uses the correct
            // x & z values for the grid
            Vector3 pos = ConvertPoints(position);
            // ConvertPoints already clamps to 0..59, so a and b are valid indices, but their
            // neighbours a - 1 and a + 1 may fall outside and are filtered by the bounds test
            // below.
            int a = (int)pos.X;
            int b = (int)pos.Z;

            for (int i = a - 1; i < a + 2; i++)
            {
                for (int j = b - 1; j < b + 2; j++)
                {
                    if(i >= 0 && i <= 59 &&
                       j >= 0 && j <= 59)
                    {
                        for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                        {
                            test = arrayObjects[i, j].Objects[k];

                            test.Contains(ref sphere, out result);

                            if (result != ContainmentType.Disjoint)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        //Called from Player.Update the (wall stick always, not climb), lots
        public bool CollisionTest(Vector3 position, float radius, out Vector3 repel)
        {
            // Same 3x3 scan and return meaning as the two-argument overload; on a collision repel
            // is the unit vector from the hit box's centre to position, e.g. a box from (0,0,0) to
            // (10,10,10) and position (15,5,5) give (1,0,0).
            sphere.Center = position;
            sphere.Radius = radius;

            // fixed so the i and j loop uses the correct
            // x & z values for the grid
            Vector3 pos = ConvertPoints(position);
            int a = (int)pos.X;
            int b = (int)pos.Z;

            for (int i = a - 1; i < a + 2; i++)
            {
                for (int j = b - 1; j < b + 2; j++)
                {
                    // make sure inside bounds
                    if(i >= 0 && i <= 59 &&
                       j >= 0 && j <= 59)
                    {
                        // Check all collision objects
                        for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                        {
                            test = arrayObjects[i, j].Objects[k];

                            test.Contains(ref sphere, out result);

                            if (result != ContainmentType.Disjoint)
                            {
                                repel = Vector3.Normalize(position - (test.Max + test.Min) / 2);
                                //because you'll just collide again upon
                                //recalculating your position
                                return false;
                            }
                        }
                    }
                }
            }
            // No overlap: repel is zero and true reports free space.
            repel = Vector3.Zero;
            return true;
        }
        //Called from Player.Update while climbing taking more area into computation
        public bool CollisionTestClimbing(Vector3 position, float radius, out Vector3 repel)
        {
            // Same scan and repel vector as CollisionTest, but the return value is inverted: true
            // means the sphere touches a box, false means it is clear.
            sphere.Center = position;
            sphere.Radius = radius;

            // fixed so the i and j loop uses the correct
            // x & z values for the grid
            Vector3 pos = ConvertPoints(position);
            int a = (int)pos.X;
            int b = (int)pos.Z;

            for (int i = a - 1; i < a + 2; i++)
            {
                for (int j = b - 1; j < b + 2; j++)
                {
                    // make sure inside bounds
                    if(i >= 0 && i <= 59 &&
                       j >= 0 && j <= 59)
                    {
                        // Check all collision objects
                        for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                        {
                            test = arrayObjects[i, j].Objects[k];

                            test.Contains(ref sphere, out result);

                            if (result != ContainmentType.Disjoint)
                            {
                                repel = Vector3.Normalize(position - (test.Max + test.Min) / 2);
                                //because you'll just collide again upon
                                //recalculating your position
                                return true;
                            }
                        }
                    }
                }
            }
            repel = Vector3.Zero;
            return false;
        }

        public BoundingBox GetBoundingBox(Vector3 position, float radius)
        {
            // Returns a copy of the first box in the 3x3 block that the sphere touches, in cell
            // and list order, or a default box whose Min and Max are both zero; RotateToWall
            // treats a zero Max as no box.
            sphere.Center = position;
            sphere.Radius = radius;

            // fixed so the i and j loop uses the correct
            // x & z values for the grid
            Vector3 pos = ConvertPoints(position);
            int a = (int)pos.X;
            int b = (int)pos.Z;

            for (int i = a - 1; i < a + 2; i++)
            {
                for (int j = b - 1; j < b + 2; j++)
                {
                    // make sure inside bounds
                    if(i >= 0 && i <= 59 &&
                       j >= 0 && j <= 59)
                    {
                        // Check all collision objects
                        for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                        {
                            test = arrayObjects[i, j].Objects[k];

                            test.Contains(ref sphere, out result);

                            if (result != ContainmentType.Disjoint)
                            {
                                return test;
                            }
                        }
                    }
                }
            }
            return new BoundingBox();
        }
        public void GetBoundingBox(Vector3 position, float radius, out BoundingBox box)
        {
            // Out-parameter form of the same search; box is overwritten for each candidate, so
            // after a hit it holds the overlapping box and otherwise both corners end up zero.
            sphere.Center = position;
            sphere.Radius = radius;

            Vector3 pos = ConvertPoints(position);
            int a = (int)pos.X;
            int b = (int)pos.Z;

            for (int i = a - 1; i < a + 2; i++)
            {
                for (int j = b - 1; j < b + 2; j++)
                {
                    // make sure inside bounds
                    if(i >= 0 && i <= 59 &&
                       j >= 0 && j <= 59)
                    {
                        // Check all collision objects
                        for (int k = 0; k < arrayObjects[i, j].Objects.Count; k++)
                        {
                            box = arrayObjects[i, j].Objects[k];

                            box.Contains(ref sphere, out result);

                            if (result != ContainmentType.Disjoint)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // Assigning both fields also completes the out parameter when no scanned cell had any
            // box to copy into it.
            box.Min = Vector3.Zero;
            box.Max = Vector3.Zero;
        }

        //This called 7 times in Enemy.Update
        public bool CanISeePoint(ref SwarmEntity entity, Vector3 pt)
        {
            #region determine grids to use when doing Ray calculation

            // this should be used to limit how many boxes the Ray needs to look at

            int totalCount = 0;

            // Casts a ray from the entity toward pt, reports whether a stored box blocks it before
            // pt, and writes SeePlayer, DistanceToObstacle and ObstacleHeight into the entity.
            // Candidate boxes come from every cell in the rectangle whose corners are the two
            // endpoint cells, so a long diagonal sight line scans more cells than the ray passes
            // through.
            Vector3 from = ConvertPoints(entity.Position);
            Vector3 to = ConvertPoints(pt);

            //Do this because higher values means
            //you go more towards the negative z, Think
            //about it in Blender, more Blender units is closer
            //to the negative Z
            int pieceX1 = (int)from.X;
            int pieceZ1 = (int)from.Z;
            int pieceX2 = (int)to.X;
            int pieceZ2 = (int)to.Z;

            int temp = 0;
            // Ordering each pair ascending lets the loops walk the rectangle whatever the
            // direction of sight: cells 35 and 28 become 28 to 35.
            if (pieceX1 > pieceX2)
            {
                temp = pieceX1;
                pieceX1 = pieceX2;
                pieceX2 = temp;
            }

            if (pieceZ1 > pieceZ2)
            {
                temp = pieceZ1;
                pieceZ1 = pieceZ2;
                pieceZ2 = temp;
            }
            #endregion

            entityPos = entity.Position;

            //Vector2 used just for getting distance to calc
            point1.X = entityPos.X;
            point1.Y = entityPos.Z;
            point2.X = pt.X;
            point2.Y = pt.Z;
            // Entity at the origin and pt at (300, 0, 400) give 500, so only a box entered within
            // 500 units along the ray blocks sight; raising pt to Y = 120 keeps the bound at 500
            // although the ray to pt is then about 514 long.
            distToPoint = Vector2.Distance(point1, point2);

            ray.Position = entityPos;
            ray.Direction = pt - entityPos;
            // Direction is a field of the Ray struct held in this field, so Normalize changes the
            // ray in place.
            ray.Direction.Normalize();
            for(int piecex = pieceX1; piecex <= pieceX2; piecex++)
            {
                for (int piecez = pieceZ1; piecez <= pieceZ2; piecez++)
                {
                    for (int i = 0; i < arrayObjects[piecex, piecez].Objects.Count; i++)
                    {
                        totalCount++;
                        BoundingBox box = arrayObjects[piecex, piecez].Objects[i];

                        // Test the ray. Because BoundingBox is a struct,
                        // a copy is made which is passed to the function.
                        // By passing it as a ref parameter, we avoid that copy.

                        dist = null;
                        ray.Intersects(ref box, out dist);
                        // Hits at zero or beyond distToPoint are ignored; the first qualifying box
                        // in scan order ends the search, and it need not be the nearest one.
                        if (dist != null && dist < distToPoint && dist > 0)
                        {
                            entity.SeePlayer = false;
                            entity.DistanceToObstacle = (float)dist;
                            // we want the maximum height not the minimum height
                            entity.ObstacleHeight = box.Max.Y;
                            return false;
                        }
                    }
                }
            }
            // With no blocker the recorded distance is the horizontal one and the obstacle height
            // is zero.
            entity.SeePlayer = true;
            entity.DistanceToObstacle = distToPoint;
            entity.ObstacleHeight = 0f;
            return true;
        }
        //This called quite often
        public bool CanISeePoint(Vector3 position, Vector3 pt, out float DistanceToObstacle, out float ObstacleHeight)
        {
            #region determine grids to use when doing Ray calculation

            // this should be used to limit how many boxes the Ray needs to look at

            int totalCount = 0;

            // Same sight test as the entity overload, but it takes raw positions and returns
            // obstacle distance and height through out parameters instead of writing an entity.
            Vector3 from = ConvertPoints(position);
            Vector3 to = ConvertPoints(pt);

            //Do this because higher values means
            //you go more towards the negative z, Think
            //about it in Blender, more Blender units is closer
            //to the negative Z
            int pieceX1 = (int)from.X;
            int pieceZ1 = (int)from.Z;
            int pieceX2 = (int)to.X;
            int pieceZ2 = (int)to.Z;

            int temp = 0;
            if (pieceX1 > pieceX2)
            {
                temp = pieceX1;
                pieceX1 = pieceX2;
                pieceX2 = temp;
            }

            if (pieceZ1 > pieceZ2)
            {
                temp = pieceZ1;
                pieceZ1 = pieceZ2;
                pieceZ2 = temp;
            }
            #endregion

            entityPos = position;

            //Vector2 used just for getting distance to calc
            point1.X = entityPos.X;
            point1.Y = entityPos.Z;
            point2.X = pt.X;
            point2.Y = pt.Z;
            distToPoint = Vector2.Distance(point1, point2);

            ray.Position = entityPos;
            ray.Direction = pt - entityPos;
            ray.Direction.Normalize();
            for(int piecex = pieceX1; piecex <= pieceX2; piecex++)
            {
                for (int piecez = pieceZ1; piecez <= pieceZ2; piecez++)
                {
                    for (int i = 0; i < arrayObjects[piecex, piecez].Objects.Count; i++)
                    {
                        totalCount++;
                        BoundingBox box = arrayObjects[piecex, piecez].Objects[i];

                        // Test the ray. Because BoundingBox is a struct,
                        // a copy is made which is passed to the function.
                        // By passing it as a ref parameter, we avoid that copy.

                        dist = null;
                        ray.Intersects(ref box, out dist);
                        if (dist != null && dist < distToPoint && dist > 0)
                        {
                            DistanceToObstacle = (float)dist;
                            // we want the maximum height not the minimum height
                            ObstacleHeight = box.Max.Y;
                            return false;
                        }
                    }
                }
            }
            // With a clear line DistanceToObstacle is the horizontal XZ distance to pt and
            // ObstacleHeight is 0.
            DistanceToObstacle = distToPoint;
            ObstacleHeight = 0f;
            return true;
        }

        //This called 2 times in Enemy.Update
        public void RotateToWall(ref SwarmEntity entity, bool ClimbingDown)
        {
            // Takes the box the entity's collision sphere touches, casts four horizontal rays from
            // the entity along arrayNormals against that box only, and turns the entity toward the
            // closest face hit by setting RotateToWall; when ClimbingDown is true it also moves
            // the entity onto that face.
            BoundingBox buildingBox = GetBoundingBox(entity.Position, entity.CollisionRadius);
            // A zero Max is GetBoundingBox's no-box result; the entity then keeps its current Y
            // rotation.
            if (buildingBox.Max == new Vector3(0f, 0f, 0f))
            {
                entity.RotateToWall = entity.Rotation.Y;
                return;
            }

            //Ray going 4 directions at the same time and
            //the intersect point with the lowest value is returned
            #region Box Points
            //   2------3
            //  /      /|
            // 0------1 |
            // | 6----|-7
            // |/     |/
            // 4------5
            #endregion
            #region 4 Directions
            //    2
            //    |
            // 0--3--1
            //    |
            //    4----------> X-Axis
            //    |            -Normals-
            //    5             0( 0, 0, 1)
            //              1( 1, 0, 0)
            //             2( 0,   0,-1)
            //             3(-1,   0, 0)
            #endregion

            int k;
            for (k = 0; k < arrayNormals.Length; k++)
            {
                // All four probes share one origin two units below the entity, raised to at least
                // Y = 1.
                ray2.Position = entity.Position;
                ray2.Position.Y = entity.Position.Y - 2;
                if (ray2.Position.Y < 1.0f)
                    ray2.Position.Y = 1.0f;
                ray2.Direction = arrayNormals[k];

                dist2[k] = null;
                ray2.Intersects(ref buildingBox, out dist2[k]);
            }

            //shortest direction and shortest distance will be found
            int indexToUse = -1;

            //shortest distance found, 1000 is an arbitrary number
            float shortest = 1000.0f;

            int i;
            for (i = 0; i < 4; i++)
            {
                // Only positive distances below 1000 qualify; on equal distances the lower index
                // wins because the comparison is strict.
                if (dist2[i] != null && dist2[i] < shortest && dist2[i] > 0)
                {
                    shortest = (float)dist2[i];
                    indexToUse = i;
                }
            }

            //the direction with the shortest distance sets
            //the rotation around the Y axis
            if (indexToUse != -1)
            {
                // The +X ray (index 1) hitting at 4 and the -Z ray (index 2) at 7 make index 1
                // win, so RotateToWall becomes rotations[0], PiOver2.
                switch (indexToUse)
                {
                    case 1: entity.RotateToWall = rotations[0]; break;
                    case 2: entity.RotateToWall = rotations[1]; break;
                    case 3: entity.RotateToWall = rotations[2]; break;
                    case 0: entity.RotateToWall = rotations[3]; break;
                }

                if (ClimbingDown)
                {
                    Vector3 Position = entity.Position;
                    // Moves the entity by the hit distance along the winning direction, e.g. 4
                    // units along +X, placing it on the face plane at its original height.
                    Position += arrayNormals[indexToUse] * (float)dist2[indexToUse];
                    entity.Position = Position;
                }
            }
            else
            {
                //assign previous rotation
                entity.RotateToWall = entity.Rotation.Y;
            }
        }


        //This is once per enemy(only when Enemy is a FatEnemy)
        public bool CanISeeGroud(ref SwarmEntity entity)
        {
            // Casts a ray along the entity's World.Down vector and returns false if a box in the
            // entity's own cell is hit closer than the entity's height above Y = 0, true
            // otherwise; boxes stored only in neighbouring cells are not searched.
            downRay = entity.Position;
            downRay.Y = 0f;

            // Distance to the point directly below at Y = 0 equals the entity's absolute Y; Y = 80
            // gives 80.
            distToPoint = Vector3.Distance(entity.Position, downRay);

            ray.Position = entity.Position;
            // The direction follows the entity's own down axis while the bound stays the vertical
            // height.
            ray.Direction = entity.World.Down;

            Vector3 from = ConvertPoints(entity.Position);
            int cell1 = (int)from.X;
            int cell2 = (int)from.Z;
            for (int i = 0; i < arrayObjects[cell1, cell2].Objects.Count; i++)
            {
                BoundingBox box = arrayObjects[cell1, cell2].Objects[i];

                // Test the ray. Because BoundingBox is a struct,
                // a copy is made which is passed to the function.
                // By passing it as a ref parameter, we avoid that copy.

                dist = null;
                ray.Intersects(ref box, out dist);
                if (dist != null && dist < distToPoint && dist > 0)
                {
                    return false;
                }
            }
            return true;
        }
        //This is once per enemy(only when enemy is a FatEnemy)
        public float CanISeeLowerBldg(ref SwarmEntity entity)
        {
            // check in front of enemy
            Vector3 dirToLook = Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(entity.RotateToWall)) * 10f;
            // Returns the distance straight down from a point ten units ahead of the entity to the
            // first box hit, or -1 when none is hit within the bound. The look direction is
            // Vector3.Forward rotated about Y by RotateToWall, so an angle of 0 puts the point 10
            // units along -Z.
            downRay = entity.Position + dirToLook;
            downRay.Y = 0f;

            // The bound is the slant distance from the entity to the ground point ahead, the
            // square root of 100 + Y*Y; Y = 24 gives 26.
            distToPoint = Vector3.Distance(entity.Position, downRay);

            ray.Position = entity.Position + dirToLook;
            ray.Direction = new Vector3(0, -1, 0);

            // Candidate boxes come from the entity's cell, not from the cell of the point ahead.
            Vector3 from = ConvertPoints(entity.Position);
            int cell1 = (int)from.X;
            int cell2 = (int)from.Z;
            for (int i = 0; i < arrayObjects[cell1, cell2].Objects.Count; i++)
            {
                BoundingBox box = arrayObjects[cell1, cell2].Objects[i];

                // Test the ray. Because BoundingBox is a struct,
                // a copy is made which is passed to the function.
                // By passing it as a ref parameter, we avoid that copy.

                dist = null;
                ray.Intersects(ref box, out dist);
                if (dist != null && dist < distToPoint && dist > 0)
                {
                    // The first qualifying box in list order decides the result, and because the
                    // ray points straight down with unit length the value is the vertical drop
                    // from the point ahead to that box.
                    return (float)dist;
                }
            }
            return -1f;
        }

        private FileStream LoadGameContentFile(string relativeFilename)
        {
            // Builds the full path from StorageContainer.TitleLocation and returns null when the
            // file is absent, otherwise a read-only stream that still lets other handles read and
            // write the file.
            string finalFilename = Path.Combine(StorageContainer.TitleLocation, relativeFilename);

            // Bail if the file doesn't exist in the  data folder!
            if (!File.Exists(finalFilename))
            {
                return null;
            }
            else
            {
                return File.Open(finalFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }

        private Vector3 ConvertPoints(Vector3 pos)
        {
            // Maps a world position to grid indices with the constructor's rule, floor(coordinate
            // / 100) + 30 clamped to 0..59, and zeroes Y; (-250, 40, 3120) gives (27, 0, 59),
            // since 3120 yields 61 before clamping. The results are whole numbers stored as
            // floats, so callers cast them back to int without loss.
            Vector3 vec = Vector3.Zero;
            // converts between the "local" coordinates and "world" coordinates, something like that
            // summary of it: converts the Min and Max into a number form compatable with the
            // collision grid that we have

            vec.X = (int)(Math.Floor(pos.X / 100f)) + 30;
            if (vec.X < 0)
                vec.X = 0;
            else if (vec.X > 59)
                vec.X = 59;

            vec.Y = 0;

            vec.Z = (int)(Math.Floor(pos.Z / 100f)) + 30;
            if (vec.Z < 0)
                vec.Z = 0;
            else if (vec.Z > 59)
                vec.Z = 59;

            return vec;
        }
    }
}
