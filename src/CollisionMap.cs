/*
 * Builds a binary file of building footprints by casting vertical rays against the current level's
 * move-world collision layer. CreateCollisionMap samples a 50-unit grid from high above. For each
 * roof hit above height 15 it calls FindCorners, which steps outward one unit at a time until the
 * hit height changes, giving a rectangle, and tests that rectangle's corners to tell plain
 * footprints from non-rectangular ones, which go to CalcL. All methods share one ray, one result
 * object and the collision layer, and CreateCollisionMap must set that layer before the helpers
 * run. Each new rectangle is written once, as six ints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using SwarmData;
using CollideRay = SwarmData.Collision.CollideRay;
using CollisionLayer = SwarmData.Collision.CollisionLayer;
using CollisionResult = SwarmData.Collision.CollisionResult;
using ResultType = SwarmData.Collision.ResultType;
using static SwarmData.FrameworkCore;
namespace Swarm
{
      class CollisionMap
        {
            /// <summary>
            /// Copied from SwarmGame.CurrentGameLevel at the start of CreateCollisionMap;
            /// FindCorners and CalcL read it too, so they only work after that assignment.
            /// </summary>
            CollisionLayer collisionLayerMoveWorld;
            #region FindLevelBoundaries
            /// <summary>
            /// Reused by every hit test in the class; each caller clears it first so an intersect
            /// from an earlier ray is never read as the current one.
            /// </summary>
            CollisionResult result = new CollisionResult();
            /// <summary>
            /// Created on first use, then repositioned through Transform2 for every later test;
            /// CalcL uses it without a null check, so it relies on an earlier call having created
            /// it.
            /// </summary>
            CollideRay simulateRay;
            /// <summary>
            /// Rectangles already written; a building sampled at several grid points produces the
            /// same rectangle each time and is only written once.
            /// </summary>
            List<Rectangle> bldgs = new List<Rectangle>();
            /// <summary>
            /// Incremented by FindCorners for each footprint whose four corners all match the roof
            /// height.
            /// </summary>
            int normal;
            /// <summary>
            /// Incremented by FindCorners for each footprint that fails the corner test and goes to
            /// CalcL.
            /// </summary>
            int lShape;

            /// <summary>
            /// Overwrites fileName with 24-byte records, six Int32 values each, written
            /// little-endian by BinaryWriter.
            /// </summary>
            public void CreateCollisionMap(string fileName)
            {
                collisionLayerMoveWorld = SwarmGame.CurrentGameLevel.CollisionLayerMoveWorld;
                Vector3 posTest = Vector3.Zero;
                Vector3 direction = new Vector3(0, -1, 0);
                // FileMode.Create replaces any existing file of that name.
                FileStream outfile = new FileStream(fileName, FileMode.Create);
                BinaryWriter tileDataFile = new BinaryWriter(outfile);
                // Both loops run from -3000 to 2950 in steps of 50, so 120 by 120 = 14400 rays are
                // cast.
                for (int x = -3000; x < 3000; x +=50)
                {
                    for (int z = -3000; z < 3000; z +=50)
                    {
                        // return = rectangle array, 1e 2 elements, 
                        //normal bldg, rect[1] has default values
                        
                        result.Clear();
                        posTest.X = x;
                        // Rays start at Y 5000 and point straight down, so the first hit is the
                        // highest surface at that X,Z.
                        posTest.Y = 5000;
                        posTest.Z = z;
                        if (simulateRay == null)
                        {
                            simulateRay = new CollideRay(posTest, direction);
                        }
                        else
                        {
                            simulateRay.Transform2(posTest, direction);
                        }
                        CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                        // Misses and hits at or below Y 15 are skipped; only higher hits are
                        // traced into rectangles.
                        if (result.intersect != null && result.intersect.Value.Y > 15)
                        {
                            // The roof height is truncated to an int, e.g. 42.8 becomes 42, and
                            // becomes the Y of each record's second corner.
                            int iLevel = (int)result.intersect.Value.Y;
                            Rectangle[] rects = FindCorners(posTest);
                            // IndexOf compares Rectangle values by equality, so a negative result
                            // means this footprint has not been written yet.
                            int index1 = bldgs.IndexOf(rects[0]);
                            if (index1 < 0)
                            {
                                bool exists = false;
                                foreach (Rectangle r in bldgs)
                                {
                                    if (r == rects[0])
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    bldgs.Add(rects[0]);
                                    // Record layout: Left, 0, Bottom, then Right, roof height,
                                    // Top. Bottom is Y plus Height, so it holds the larger Z found
                                    // by FindCorners and Top the smaller.
                                    Vector3 upperLeft = new Vector3(rects[0].Left, 0, rects[0].Bottom);
                                    Vector3 lowerRight = new Vector3(rects[0].Right, iLevel, rects[0].Top);
                                    tileDataFile.Write((int)upperLeft.X);
                                    tileDataFile.Write((int)upperLeft.Y);
                                    tileDataFile.Write((int)upperLeft.Z);
                                    tileDataFile.Write((int)lowerRight.X);
                                    tileDataFile.Write((int)lowerRight.Y);
                                    tileDataFile.Write((int)lowerRight.Z);
                                }
                            }
                            // A non-default second rectangle is written the same way, with the
                            // same roof height, if it is not in bldgs yet.
                            if (rects[1] != default(Rectangle))   // it's an L-shape
                            {
                                bool exists = false;
                                foreach (Rectangle r in bldgs)
                                {
                                    if (r == rects[1])
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    bldgs.Add(rects[1]);
                                    Vector3 upperLeft = new Vector3(rects[1].Left, 0, rects[1].Bottom);
                                    Vector3 lowerRight = new Vector3(rects[1].Right, iLevel, rects[1].Top);
                                    tileDataFile.Write((int)upperLeft.X);
                                    tileDataFile.Write((int)upperLeft.Y);
                                    tileDataFile.Write((int)upperLeft.Z);
                                    tileDataFile.Write((int)lowerRight.X);
                                    tileDataFile.Write((int)lowerRight.Y);
                                    tileDataFile.Write((int)lowerRight.Z);
                                }
                            }
                        }
                    }
                }
                // The writer is closed before the stream it wraps.
                tileDataFile.Close();
                outfile.Close();
            }

            /// <summary>
            /// Returns two rectangles in the X,Z plane for the roof under posTest: the bounds plus
            /// a default second entry, or CalcL's pair when a corner fails.
            /// </summary>
            Rectangle[] FindCorners(Vector3 posTest)
            {
                Rectangle[] rect = new Rectangle[2];
                // This scan starts at Y 2000, lower than the grid rays, and keeps that height for
                // every ray.
                Vector3 posScan = posTest; posScan.Y = 2000;
                int iLevel = 0;
                Vector3 direction = new Vector3(0, -1, 0);
                result.Clear();
                if (simulateRay  == null)
                {
                    simulateRay = new CollideRay(posScan, direction);
                }
                else
                {
                    simulateRay.Transform2(posScan, direction);
                }
                CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                // Reads intersect without a null check, so a hit must exist at this X,Z; the grid
                // sweep only calls here after a hit from Y 5000.
                iLevel = (int)result.intersect.Value.Y;
                int iNorth = 0;
                posScan.X = posTest.X; posScan.Y = 2000; posScan.Z = posTest.Z;
                // Steps toward -Z until the ray misses or the height differs. E.g. with posTest.Z
                // 100 and a roof over Z 80 to 120, the loop stops at 79 and iNorth becomes 80.
                do
                { 
                    posScan.Z -= 1;
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                }
                while (result.intersect != null && (int)result.intersect.Value.Y == iLevel);
                iNorth = (int)posScan.Z+1;
                int iSouth = 0;
                posScan.X = posTest.X; posScan.Y = 2000; posScan.Z = posTest.Z;
                do
                {
                    posScan.Z += 1;
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                } 
                // Same walk toward +Z; in the example it stops at 121, so iSouth is 120.
                while (result.intersect != null
                    && (int)result.intersect.Value.Y == iLevel);
                iSouth = (int)posScan.Z-1;

                int iWest = 0;
                posScan.X = posTest.X; posScan.Y = 2000; posScan.Z = posTest.Z;
                do
                {
                    posScan.X -= 1;
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                } while (result.intersect != null && (int)result.intersect.Value.Y == iLevel);
                // Walks toward -X; the loop exits one step past the edge, and the +1 gives back
                // the last matching X.
                iWest = (int)posScan.X+1;
                int iEast = 0;
                posScan.X = posTest.X; posScan.Y = 2000; posScan.Z = posTest.Z;
                do 
                { 
                    posScan.X += 1;
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                } while (result.intersect != null && (int)result.intersect.Value.Y == iLevel);
                // Walks toward +X; the -1 gives back the last matching X, the east edge.
                iEast = (int)posScan.X-1;

                //Boolean is nonrectangular
                Vector3 posCheck = Vector3.Zero;
                bool isL = false;
                // Each bounding corner is tested; a miss or a different height means the footprint
                // does not fill its bounds.
                posScan.X = iWest; posScan.Y = 2000; posScan.Z = iSouth;
                simulateRay.Transform2(posScan, direction);
                result.Clear();
                CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                if (result.intersect == null || (int)result.intersect.Value.Y != iLevel)
                {
                    isL = true;
                    // Later failing corners overwrite this, so posCheck holds the last failing
                    // one, in the order SW, SE, NW, NE.
                    posCheck.X = iWest;  posCheck.Z = iSouth;
                }
                posScan.X = iEast; posScan.Y = 2000; posScan.Z = iSouth;
                simulateRay.Transform2(posScan, direction);
                result.Clear();
                CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                if (result.intersect == null || (int)result.intersect.Value.Y != iLevel)
                {
                    isL = true;
                    posCheck.X = iEast;  posCheck.Z = iSouth;
                }
                posScan.X = iWest; posScan.Y = 2000; posScan.Z = iNorth;
                simulateRay.Transform2(posScan, direction);
                result.Clear();
                CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                if (result.intersect == null || (int)result.intersect.Value.Y != iLevel)
                {
                    isL = true;
                    posCheck.X = iWest; posCheck.Z = iNorth;
                }
                posScan.X = iEast; posScan.Y = 2000; posScan.Z = iNorth;
                simulateRay.Transform2(posScan, direction);
                result.Clear();
                CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                if (result.intersect == null || (int)result.intersect.Value.Y != iLevel)
                {
                    isL = true;
                    posCheck.X = iEast;  posCheck.Z = iNorth;
                }
                if (!isL)
                {
                    normal++;
                    // Width and height are edge differences, so the 80 to 120 example gives a
                    // height of 40.
                    rect[0] = new Rectangle(iWest, iNorth, iEast - iWest, iSouth - iNorth);
                    rect[1] = default(Rectangle);
                    return rect;
                }

                lShape++;
                // The failing corner is passed along so CalcL can scan from outside the building.
                return CalcL(iWest, iEast, iSouth, iNorth, posCheck);
            }

            /// <summary>
            /// Starts at the failing corner and walks along X, then along Z, each time first until
            /// the ray hits something and then until it misses, recording where each walk ends.
            /// </summary>
            Rectangle[] CalcL(int left, int right, int top, int bottom, Vector3 pos)
            {
                Rectangle[] rect = new Rectangle[2];
                Vector3 Top;
                Vector3 Bottom;
                Vector3 direction = new Vector3(0, -1, 0);
                Vector3 posScan = Vector3.Zero;
                posScan.X = pos.X; posScan.Y = 2000; posScan.Z = pos.Z;
                do
                { 
                    // The X direction depends on which edge pos lies on, comparing pos.X with left
                    // and right; the same choice is repeated in the second X loop.
                    if (left == pos.X && right > pos.X)
                    {
                        posScan.X += 1;
                    }
                    else if (left == pos.X && right < pos.X)
                    {
                        posScan.X -= 1;
                    }
                    else if (right == pos.X && left > pos.X)
                    {
                        posScan.X += 1;
                    }
                    else
                    {
                        posScan.X -= 1;
                    }
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                }
                while (result.intersect == null);
                // End of the first X walk, where a ray first hits.
                Vector3 tempTop = new Vector3(posScan.X, 0, pos.Z);
                do
                {
                    if (left == pos.X && right > pos.X)
                    {
                        posScan.X += 1;
                    }
                    else if (left == pos.X && right < pos.X)
                    {
                        posScan.X -= 1;
                    }
                    else if (right == pos.X && left > pos.X)
                    {
                        posScan.X += 1;
                    }
                    else
                    {
                        posScan.X -= 1;
                    }
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                }
                while (result.intersect != null);
                // The second X walk keeps going until the ray misses, so Bottom holds the first X
                // past the far edge.
                Bottom = new Vector3(posScan.X, 0, pos.Z);
                posScan.X = pos.X; posScan.Y = 2000; posScan.Z = pos.Z;
                // Same pattern along Z, with the direction picked by comparing against top and
                // bottom.
                do
                {
                    if (top == pos.Z && bottom > pos.Z)
                    {
                        posScan.Z += 1;
                    }
                    else if (top == pos.X && bottom < pos.Z)
                    {
                        posScan.Z -= 1;
                    }
                    else if (bottom == pos.Z && top > pos.Z)
                    {
                        posScan.Z += 1;
                    }
                    else
                    {
                        posScan.Z -= 1;
                    }
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                }
                while (result.intersect == null);
                tempTop = new Vector3(pos.X, 0, posScan.Z);
                do
                {
                    if (top == pos.Z && bottom > pos.Z)
                    {
                        posScan.Z += 1;
                    }
                    else if (top == pos.X && bottom < pos.Z)
                    {
                        posScan.Z -= 1;
                    }
                    else if (bottom == pos.Z && top > pos.Z)
                    {
                        posScan.Z += 1;
                    }
                    else
                    {
                        posScan.Z -= 1;
                    }
                    simulateRay.Transform2(posScan, direction);
                    result.Clear();
                    CollisionContext.HitTest(simulateRay, ref collisionLayerMoveWorld, ResultType.Any, ref result);
                }
                while (result.intersect != null);
                // First Z past the far edge, paired with pos.X.
                Top = new Vector3(pos.X, 0, posScan.Z);

                // Takes X from Bottom and Z from Top.
                Vector3 iCenter = new Vector3(Bottom.X, 0, Top.Z);
                int iX1 = 0, iX2 = 0, iZ1 = 0, iZ2 = 0;

                iX1 = left;
                iX2 = right;
                iZ1 = top;
                iZ2 = bottom;



                // The array returned holds two zero-sized rectangles, so rects[1] equals default
                // and the caller's second branch is skipped.
                rect[0] = new Rectangle();
                rect[1] = new Rectangle();

                return rect;
            }
            // returns only L bldgs
            Rectangle[] CalcL2(int left, int right, int top, int bottom, float rot)
            {
                // Builds two rectangles from four fixed corner offsets, rotated about Y by rot
                // degrees and moved to the middle of the given bounds.
                Rectangle[] rect = new Rectangle[2];

                //hardcoded LBldg1 coords:
                Vector3 center = new Vector3((left + right) / 2, 0, (top + bottom) / 2);
                // Offsets are relative to the center, in the X,Z plane.
                Vector3 upperLeft = new Vector3(-16, 0, 156);
                Vector3 upperRight = new Vector3(149, 0, -11);
                Vector3 lowerLeft = new Vector3(-149, 0, -11);
                Vector3 lowerRight = new Vector3(149, 0, 156);

                // rot is in degrees and converted to radians for CreateRotationY.
                Vector3 UL = Vector3.Transform(upperLeft, Matrix.CreateRotationY(MathHelper.ToRadians(rot)));
                Vector3 UR = Vector3.Transform(upperRight, Matrix.CreateRotationY(MathHelper.ToRadians(rot)));
                Vector3 LL = Vector3.Transform(lowerLeft, Matrix.CreateRotationY(MathHelper.ToRadians(rot)));
                Vector3 LR = Vector3.Transform(lowerRight, Matrix.CreateRotationY(MathHelper.ToRadians(rot)));
                UL += center;
                UR += center;
                LL += center;
                LR += center;

                // With rot 0 and the center at the origin, rect[0] is X -16, Y 156, width 165,
                // height -167.
                rect[0] = new Rectangle((int)UL.X, (int)UL.Z, (int)(UR.X - UL.X), (int)(UR.Z - UL.Z));
                rect[1] = new Rectangle((int)LL.X, (int)LL.Z, (int)(LR.X - LL.X), (int)(LR.Z - LL.Z));
                return rect;
            }
            #endregion
        }
}
