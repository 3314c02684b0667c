/*
 * Keeps surface decals as textured quads of six vertices each, in one list per kind, and hands out
 * again any entry whose lifetime has run out. AddDecal and AddDecal2 pick or create a Decal,
 * optionally fit it to a rectangular face with ComputeCorners, and build its quad with
 * CreateDecal, which also files it in its list. VerifyCoverage then crops the quad to the face.
 * AddDecal2 also adds three drips through CreateDrip. Each frame, Update counts lifetimes down,
 * grows pools and slides drips, and Draw renders every list with one effect. Initialize must run
 * before Draw draws anything, and currentLevel chooses between two texture sets at draw time.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SwarmData;
using SwarmData.Helper;
using SwarmData.Render;

namespace Swarm
{
    /// <summary>
    /// Every method shares the lists, textures and scratch fields below. Nothing here locks, and
    /// points, newPos and time are overwritten by each call that uses them.
    /// </summary>
    public class DecalManager
    {
        /// <summary>
        /// Read only by Draw, which compares it with 16. Values below 16 select the first texture
        /// set for pools, drips and splat bodies, and 16 or more selects the Alien set. Bullet
        /// holes and damage ignore it.
        /// </summary>
        public int currentLevel;
        #region Fields
        public bool Initialized = false;
        VertexDeclaration vertexDeclaration;

        /// <summary>
        /// Stays null until Initialize loads it, and Draw draws nothing while it is null.
        /// </summary>
        Effect effect;

        /// <summary>
        /// Bullet holes are the only kind with their own normal map. They are drawn with this pair
        /// through the effect's Texture and N_Texture parameters.
        /// </summary>
        Texture2D textureBulletHole;
        Texture2D textureBulletHoleNormal;

        /// <summary>
        /// Pools, drips and splat bodies have no normal map of their own. Draw pairs each of them
        /// with textureDamageNormal.
        /// </summary>
        Texture2D textureBugSplat;
        Texture2D textureDamage;
        Texture2D textureDamageNormal;
        Texture2D texturePool;
        Texture2D textureDrip1;
        Texture2D textureDrip2;

        /// <summary>
        /// Second texture set, which Draw swaps in when currentLevel is 16 or more.
        /// </summary>
        Texture2D textureBugSplatAlien;
        Texture2D texturePoolAlien;
        Texture2D textureDrip1Alien;
        Texture2D textureDrip2Alien;

        /// <summary>
        /// CreateDecal adds each decal once to the list for its Type. Only Clear removes entries.
        /// An entry whose InUse is false can be handed out again by AddDecal or AddDecal2.
        /// </summary>
        List<Decal> decalsBulletHole = new List<Decal>();
        List<Decal> decalsBugSplat = new List<Decal>();
        List<Decal> decalsDamage = new List<Decal>();
        List<Decal> decalsPool = new List<Decal>();
        Matrix scalePool = Matrix.CreateScale(1.01f, 0, 1.01f);
        /// <summary>
        /// Scratch buffer for the six corners of a quad drawn as two triangles. CreateDecal,
        /// CreateDrip and the pool growth in Update each fill it before use, so it holds nothing
        /// between calls.
        /// </summary>
        Vector3[] points = new Vector3[6];
        /// <summary>
        /// Scratch sum used by VerifyCoverage to average the six cropped corner positions.
        /// </summary>
        Vector3 newPos;
        /// <summary>
        /// Seconds since the previous frame, set at the start of Update.
        /// </summary>
        float time;

        /// <summary>
        /// Camera position captured at the start of Draw. It sets how far each decal is pushed off
        /// its surface.
        /// </summary>
        Vector3 pos;
        #endregion

        #region Constructors
        /// <summary>
        /// Does no setup. Initialize must be called before Draw draws anything.
        /// </summary>
        public DecalManager()
        {

        }
        #endregion

        /// <summary>
        /// Loads the effect and all textures from FrameworkCore.ContentManager. ContentManager.Load
        /// throws on a missing asset, so a failure can leave later fields null.
        /// </summary>
        public void Initialize()
        {

            vertexDeclaration = VertexPositionNormalTexture.VertexDeclaration;

            // Level 1 content
            effect = FrameworkCore.ContentManager.Load<Effect>("effects/decals");

            textureBulletHole = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bullethole");
            textureBulletHoleNormal = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bullethole_norm");
            textureBugSplat = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bugsplat");
            texturePool = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bugpool");
            textureDrip1 = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/drip1");
            textureDrip2 = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/drip2");

            // Level 2 content
            textureBugSplatAlien = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bugsplatAlien");
            texturePoolAlien = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/bugpoolAlien");
            textureDrip1Alien = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/drip1Alien");
            textureDrip2Alien = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/drip2Alien");

            // Common content
            textureDamage = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/smokesplat");
            textureDamageNormal = FrameworkCore.ContentManager.Load<Texture2D>("textures/decals/smokesplat_norm");

        }

        /// <summary>
        /// Empties all four lists, so pooled Decal objects are dropped rather than marked free.
        /// Later Add calls build new ones.
        /// </summary>
        public void Clear()
        {
            decalsBulletHole.Clear();
            decalsBugSplat.Clear();
            decalsDamage.Clear();
            decalsPool.Clear();
        }

        /// <summary>
        /// Crops the quad to the rectangle UL..BR found by ComputeCorners, so it does not overhang
        /// its face. Each clamped corner's texture coordinate shifts by the same fraction of Size,
        /// so the image is cut off rather than squeezed. It reads Vertices positions built by
        /// CreateDecal and writes only VerticesPos, which Draw copies back each frame. It then
        /// recentres Pos on the cropped corners and rescales Size.
        /// </summary>
        private void VerifyCoverage(ref Decal decal)
        {
            // Faces whose normal points mostly up, with Y above 0.5, are left uncropped.
            if (decal.Normal.Y > 0.5f)
            {
                return;
            }

            // Holds the change from the last clamp made, in vertex and axis order. Only that one
            // value rescales Size at the end, and it stays 0 when nothing is clamped.
            float v = 0;

            for (int i = 0; i < 6; i++)
            {
                // X is cropped only when the face normal has no X part, so the face spans X.
                // Example with Size 20 and UL.X 10: a corner at X 6 gives change (6-10)/20 = -0.2,
                // so its U rises by 0.2 and its X becomes 10.
                if (decal.Normal.X == 0)
                {
                    if (decal.Vertices[i].Position.X < decal.UL.X)
                    {
                        float change = (decal.Vertices[i].Position.X - decal.UL.X) / decal.Size;
                        decal.Vertices[i].TextureCoordinate.X -= change;
                        decal.VerticesPos[i].X = decal.UL.X;
                        v = change;
                    }
                    else if (decal.Vertices[i].Position.X > decal.BR.X)
                    {
                        float change = (decal.BR.X - decal.Vertices[i].Position.X) / decal.Size;
                        decal.Vertices[i].TextureCoordinate.X += change;
                        decal.VerticesPos[i].X = decal.BR.X;
                        v = change;
                    }
                }

                // Y is checked on every face, but only against the top bound UL.Y, which
                // ComputeCorners makes the largest Y. Corners below BR.Y are not moved. change is
                // negative here, so V drops.
                if (decal.Vertices[i].Position.Y > decal.UL.Y)
                {
                    float change = (decal.UL.Y - decal.Vertices[i].Position.Y) / decal.Size;
                    decal.Vertices[i].TextureCoordinate.Y += change;
                    decal.VerticesPos[i].Y = decal.UL.Y;
                    v = change;
                }

                // Z cropping mirrors the X case and also adjusts U, the same texture coordinate
                // the X case changes.
                if (decal.Normal.Z == 0)
                {
                    if (decal.Vertices[i].Position.Z < decal.UL.Z)
                    {
                        float change = (decal.Vertices[i].Position.Z - decal.UL.Z) / decal.Size;
                        decal.Vertices[i].TextureCoordinate.X -= change;
                        decal.VerticesPos[i].Z = decal.UL.Z;
                        v = change;
                    }
                    else if (decal.Vertices[i].Position.Z > decal.BR.Z)
                    {
                        float change = (decal.BR.Z - decal.Vertices[i].Position.Z) / decal.Size;
                        decal.Vertices[i].TextureCoordinate.X += change;
                        decal.VerticesPos[i].Z = decal.BR.Z;
                        v = change;
                    }
                }
            }

            // Corners 0 and 4, and corners 1 and 3, are the shared triangle corners, so they count
            // twice in this mean.
            newPos = Vector3.Zero;
            for (int i = 0; i < 6; i++)
            {
                newPos += decal.VerticesPos[i];
            }

            decal.Pos = newPos / 6.0f;
            // Example: with Size 20 and a last change of -0.2, Size becomes 20 + 20 * -0.2 = 16.
            decal.Size += (decal.Size * v);
        }

        /// <summary>
        /// Turns three corners of an axis-aligned rectangular face into its bounds. On each axis,
        /// the fourth corner v4 takes the value of whichever of v1, v2, v3 differs from the other
        /// two. Example: v1 (0,0,0), v2 (0,0,2) and v3 (0,4,0) give v4 (0,4,2). Coordinates are
        /// compared with ==, so matching axes must hold exactly equal values.
        /// </summary>
        private void ComputeCorners(ref Decal decal, Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Vector3 v4 = Vector3.Zero;

            if (v1.X == v2.X)
            {
                v4.X = v3.X;
            }
            else if (v1.X == v3.X)
            {
                v4.X = v2.X;
            }
            else
            {
                v4.X = v1.X;
            }

            if (v1.Y == v2.Y)
            {
                v4.Y = v3.Y;
            }
            else if (v1.Y == v3.Y)
            {
                v4.Y = v2.Y;
            }
            else
            {
                v4.Y = v1.Y;
            }

            if (v1.Z == v2.Z)
            {
                v4.Z = v3.Z;
            }
            else if (v1.Z == v3.Z)
            {
                v4.Z = v2.Z;
            }
            else
            {
                v4.Z = v1.Z;
            }

            // UL ends with the smallest X and Z and the largest Y of the four corners, and BR with
            // the largest X and Z and the smallest Y. In the example above that gives UL (0,4,0)
            // and BR (0,0,2).
            decal.UL = v1;
            if (v2.X < decal.UL.X)
                decal.UL.X = v2.X;
            if (v3.X < decal.UL.X)
                decal.UL.X = v3.X;
            if (v4.X < decal.UL.X)
                decal.UL.X = v4.X;
            
            if (v2.Y > decal.UL.Y)
                decal.UL.Y = v2.Y;
            if (v3.Y > decal.UL.Y)
                decal.UL.Y = v3.Y;
            if (v4.Y > decal.UL.Y)
                decal.UL.Y = v4.Y;
            
            if (v2.Z < decal.UL.Z)
                decal.UL.Z = v2.Z;
            if (v3.Z < decal.UL.Z)
                decal.UL.Z = v3.Z;
            if (v4.Z < decal.UL.Z)
                decal.UL.Z = v4.Z;

            decal.BR = v1;
            if (v2.X > decal.BR.X)
                decal.BR.X = v2.X;
            if (v3.X > decal.BR.X)
                decal.BR.X = v3.X;
            if (v4.X > decal.BR.X)
                decal.BR.X = v4.X;
            
            if (v2.Y < decal.BR.Y)
                decal.BR.Y = v2.Y;
            if (v3.Y < decal.BR.Y)
                decal.BR.Y = v3.Y;
            if (v4.Y < decal.BR.Y)
                decal.BR.Y = v4.Y;

            if (v2.Z > decal.BR.Z)
                decal.BR.Z = v2.Z;
            if (v3.Z > decal.BR.Z)
                decal.BR.Z = v3.Z;
            if (v4.Z > decal.BR.Z)
                decal.BR.Z = v4.Z;
        }

        /// <summary>
        /// Places a decal of the given type at pos, facing normal. A free entry is reused only from
        /// the bullet-hole, damage or pool list, and any other type always gets a new Decal. v1, v2
        /// and v3 are corners of the face that was hit. Passing Vector3.Zero for v1 skips fitting
        /// to the face, and then v2 and v3 are not read.
        /// </summary>
        public void AddDecal(DecalType type, Vector3 pos, Vector3 normal, float size, float lifeTime, Vector3 v1, Vector3 v2, Vector3 v3)
        {

            Decal d = null;

            switch (type)
            {
                case DecalType.BulletHole:
                    // Takes the first entry with InUse false, so a list grows only when every
                    // entry is busy.
                    for (int i = 0; i < decalsBulletHole.Count; i++)
                    {
                        if (decalsBulletHole[i].InUse == false)
                        {
                            d = decalsBulletHole[i];
                            d.Clear();
                            break;
                        }
                    }
                    break;
                case DecalType.Damage:
                    for (int i = 0; i < decalsDamage.Count; i++)
                    {
                        if (decalsDamage[i].InUse == false)
                        {
                            d = decalsDamage[i];
                            d.Clear();
                            break;
                        }
                    }
                    break;
                case DecalType.Pool:
                    for (int i = 0; i < decalsPool.Count; i++)
                    {
                        if (decalsPool[i].InUse == false)
                        {
                            d = decalsPool[i];
                            d.Clear();
                            break;
                        }
                    }
                    break;
            }

            // Reached when no free entry was found or the type has no search above. CreateDecal
            // will add the new object to its list.
            if (d == null)
            {
                d = new Decal(type);
            }

            d.InUse = true;
            d.Type = type;
            d.Pos = pos;
            d.Normal = normal;
            d.Size = size;
            // Update subtracts frame seconds from this value, so lifeTime 10 gives 200 seconds.
            // Pools keep growing while it stays above 170, which is 30 seconds in that case.
            d.LifeTime = lifeTime * 20;
            
            // ComputeCorners must run before CreateDecal, and VerifyCoverage after it, because the
            // crop needs both the face bounds and the freshly built vertices.
            if (v1 != Vector3.Zero)
            {
                ComputeCorners(ref d, v1, v2, v3);
            }

            CreateDecal(ref d);

            if (v1 != Vector3.Zero)
            {
                VerifyCoverage(ref d);
            }
        }

        /// <summary>
        /// Splat variant with drips. It reuses only free entries of the bug-splat list, whatever
        /// type is passed, and CreateDecal then files the decal under d.Type. Unlike AddDecal, it
        /// always fits the decal to the face v1, v2, v3 and always adds three drips.
        /// </summary>
        public void AddDecal2(DecalType type, Vector3 pos, Vector3 normal, float size, float lifeTime, Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Decal d = null;

            for (int i = 0; i < decalsBugSplat.Count; i++)
            {
                if (decalsBugSplat[i].InUse == false)
                {
                    d = decalsBugSplat[i];
                    d.Clear();
                    break;
                }
            }

            if (d == null)
            {
                d = new Decal(type);
            }

            d.InUse = true;
            d.Type = type;
            d.Pos = pos;
            d.Normal = normal;
            d.Size = size;
            d.LifeTime = lifeTime * 20;
            // Update and Draw handle only drip indices 0, 1 and 2, through the a, b and c vertex
            // arrays.
            d.NumberOfDrips = 3;
            // Size is scaled by a random factor from HelperMath.RandomNormal and then held at no
            // less than 20.
            d.Size *= HelperMath.RandomNormal();

            if (d.Size < 20)
            {
                d.Size = 20;
            }

            ComputeCorners(ref d, v1, v2, v3);

            CreateDecal(ref d);
            VerifyCoverage(ref d);

            // Each drip is offset sideways along the face: along X when the normal has no X part,
            // otherwise along Z. The offset is RandomNormal2 times Size/5, so Size 20 gives 4
            // times the random value.
            for (int i = 0; i < d.NumberOfDrips; i++)
            {
                if (d.Normal.X == 0)
                {
                    d.DripPositions[i] = new Vector3(HelperMath.RandomNormal2(), 0, 0) * d.Size / 5;
                }
                else
                {
                    d.DripPositions[i] = new Vector3(0, 0, HelperMath.RandomNormal2()) * d.Size / 5;
                }
                d.DripTime[i] = 2 + (HelperMath.RandomNormal() * 3);
                d.ElapsedDripTime[i] = 0;

                CreateDrip(ref d, i);
            }
        }

        /// <summary>
        /// Builds the two small quads for one drip. dripIndex 0, 1 or 2 selects the a, b or c
        /// arrays, and any other value only refills points. Each quad has s = 0.2, is turned by the
        /// same MakeMatrixWithAt matrix as the decal, and sits one Normal length out from Pos plus
        /// the drip offset. Positions are mirrored into the VerticesPosDrip arrays, which Update
        /// moves and Draw copies back.
        /// </summary>
        private void CreateDrip(ref Decal decal, int dripIndex)
        {
            Matrix m = Helper3D.MakeMatrixWithAt(decal.Normal, Vector3.Up);

            float s = 0.2f;

            points[0] = new Vector3(-s, s, 0);
            points[1] = new Vector3(s, -s, 0);
            points[2] = new Vector3(-s, -s, 0);
            points[3] = new Vector3(s, -s, 0);
            points[4] = new Vector3(-s, s, 0);
            points[5] = new Vector3(s, s, 0);
            Vector3 v;

            for (int i = 0; i < 6; i++)
            {
                Vector3.Transform(ref points[i], ref m, out v);
                points[i] = v;

                if (dripIndex == 0)
                {
                    // DripRate is recomputed on each of the six passes of the loop, so the value
                    // from the last pass is kept. It is never below 0.1 units per second.
                    decal.DripRate[0] = HelperMath.RandomNormal() / 3;
                    if (decal.DripRate[0] < 0.1f)
                    {
                        decal.DripRate[0] = 0.1f;
                    }


                    decal.VerticesDrip1a[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex];
                    // The lower quad is placed 0.4, twice s, lower in world Y than the upper one.
                    decal.VerticesDrip2a[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex] +             new Vector3(0, -s * 2, 0);;
                    decal.VerticesPosDrip1a[i] = decal.VerticesDrip1a[i].Position;
                    decal.VerticesPosDrip2a[i] = decal.VerticesDrip2a[i].Position;
                }
                else if (dripIndex == 1)
                {
                    decal.DripRate[1] = HelperMath.RandomNormal() / 3;
                    if (decal.DripRate[1] < 0.1f)
                    {
                        decal.DripRate[1] = 0.1f;
                    }

                    decal.VerticesDrip1b[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex];
                    decal.VerticesDrip2b[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex] + new Vector3(0, -s * 2, 0); ;
                    decal.VerticesPosDrip1b[i] = decal.VerticesDrip1b[i].Position;
                    decal.VerticesPosDrip2b[i] = decal.VerticesDrip2b[i].Position;
                }
                else if (dripIndex == 2)
                {
                    decal.DripRate[2] = HelperMath.RandomNormal() / 3;
                    if (decal.DripRate[2] < 0.1f)
                    {
                        decal.DripRate[2] = 0.1f;
                    }

                    decal.VerticesDrip1c[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex];
                    decal.VerticesDrip2c[i].Position = points[i] + decal.Pos + decal.Normal + decal.DripPositions[dripIndex] + new Vector3(0, -s * 2, 0); ;
                    decal.VerticesPosDrip1c[i] = decal.VerticesDrip1c[i].Position;
                    decal.VerticesPosDrip2c[i] = decal.VerticesDrip2c[i].Position;
                }
            }
            // Same texture layout as CreateDecal: U grows with local X, and V grows toward local
            // -Y.
            if (dripIndex == 0)
            {
                // Vertex Format
                decal.VerticesDrip1a[0].TextureCoordinate.X = 0;
                decal.VerticesDrip1a[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip1a[1].TextureCoordinate.X = 1;
                decal.VerticesDrip1a[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip1a[2].TextureCoordinate.X = 0;
                decal.VerticesDrip1a[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip1a[3].TextureCoordinate.X = 1;
                decal.VerticesDrip1a[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip1a[4].TextureCoordinate.X = 0;
                decal.VerticesDrip1a[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip1a[5].TextureCoordinate.X = 1;
                decal.VerticesDrip1a[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip1a[0].Normal = decal.Normal;
                decal.VerticesDrip1a[1].Normal = decal.Normal;
                decal.VerticesDrip1a[2].Normal = decal.Normal;
                decal.VerticesDrip1a[3].Normal = decal.Normal;
                decal.VerticesDrip1a[4].Normal = decal.Normal;
                decal.VerticesDrip1a[5].Normal = decal.Normal;

                // Vertex Format
                decal.VerticesDrip2a[0].TextureCoordinate.X = 0;
                decal.VerticesDrip2a[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip2a[1].TextureCoordinate.X = 1;
                decal.VerticesDrip2a[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip2a[2].TextureCoordinate.X = 0;
                decal.VerticesDrip2a[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip2a[3].TextureCoordinate.X = 1;
                decal.VerticesDrip2a[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip2a[4].TextureCoordinate.X = 0;
                decal.VerticesDrip2a[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip2a[5].TextureCoordinate.X = 1;
                decal.VerticesDrip2a[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip2a[0].Normal = decal.Normal;
                decal.VerticesDrip2a[1].Normal = decal.Normal;
                decal.VerticesDrip2a[2].Normal = decal.Normal;
                decal.VerticesDrip2a[3].Normal = decal.Normal;
                decal.VerticesDrip2a[4].Normal = decal.Normal;
                decal.VerticesDrip2a[5].Normal = decal.Normal;
            }
            else if (dripIndex == 1)
            {
                
                decal.VerticesDrip1b[0].TextureCoordinate.X = 0;
                decal.VerticesDrip1b[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip1b[1].TextureCoordinate.X = 1;
                decal.VerticesDrip1b[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip1b[2].TextureCoordinate.X = 0;
                decal.VerticesDrip1b[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip1b[3].TextureCoordinate.X = 1;
                decal.VerticesDrip1b[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip1b[4].TextureCoordinate.X = 0;
                decal.VerticesDrip1b[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip1b[5].TextureCoordinate.X = 1;
                decal.VerticesDrip1b[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip1b[0].Normal = decal.Normal;
                decal.VerticesDrip1b[1].Normal = decal.Normal;
                decal.VerticesDrip1b[2].Normal = decal.Normal;
                decal.VerticesDrip1b[3].Normal = decal.Normal;
                decal.VerticesDrip1b[4].Normal = decal.Normal;
                decal.VerticesDrip1b[5].Normal = decal.Normal;

                decal.VerticesDrip2b[0].TextureCoordinate.X = 0;
                decal.VerticesDrip2b[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip2b[1].TextureCoordinate.X = 1;
                decal.VerticesDrip2b[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip2b[2].TextureCoordinate.X = 0;
                decal.VerticesDrip2b[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip2b[3].TextureCoordinate.X = 1;
                decal.VerticesDrip2b[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip2b[4].TextureCoordinate.X = 0;
                decal.VerticesDrip2b[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip2b[5].TextureCoordinate.X = 1;
                decal.VerticesDrip2b[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip2b[0].Normal = decal.Normal;
                decal.VerticesDrip2b[1].Normal = decal.Normal;
                decal.VerticesDrip2b[2].Normal = decal.Normal;
                decal.VerticesDrip2b[3].Normal = decal.Normal;
                decal.VerticesDrip2b[4].Normal = decal.Normal;
                decal.VerticesDrip2b[5].Normal = decal.Normal;
            }
            else if (dripIndex == 2)
            {
                decal.VerticesDrip1c[0].TextureCoordinate.X = 0;
                decal.VerticesDrip1c[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip1c[1].TextureCoordinate.X = 1;
                decal.VerticesDrip1c[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip1c[2].TextureCoordinate.X = 0;
                decal.VerticesDrip1c[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip1c[3].TextureCoordinate.X = 1;
                decal.VerticesDrip1c[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip1c[4].TextureCoordinate.X = 0;
                decal.VerticesDrip1c[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip1c[5].TextureCoordinate.X = 1;
                decal.VerticesDrip1c[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip1c[0].Normal = decal.Normal;
                decal.VerticesDrip1c[1].Normal = decal.Normal;
                decal.VerticesDrip1c[2].Normal = decal.Normal;
                decal.VerticesDrip1c[3].Normal = decal.Normal;
                decal.VerticesDrip1c[4].Normal = decal.Normal;
                decal.VerticesDrip1c[5].Normal = decal.Normal;

                decal.VerticesDrip2c[0].TextureCoordinate.X = 0;
                decal.VerticesDrip2c[0].TextureCoordinate.Y = 0;

                decal.VerticesDrip2c[1].TextureCoordinate.X = 1;
                decal.VerticesDrip2c[1].TextureCoordinate.Y = 1;

                decal.VerticesDrip2c[2].TextureCoordinate.X = 0;
                decal.VerticesDrip2c[2].TextureCoordinate.Y = 1;

                decal.VerticesDrip2c[3].TextureCoordinate.X = 1;
                decal.VerticesDrip2c[3].TextureCoordinate.Y = 1;

                decal.VerticesDrip2c[4].TextureCoordinate.X = 0;
                decal.VerticesDrip2c[4].TextureCoordinate.Y = 0;

                decal.VerticesDrip2c[5].TextureCoordinate.X = 1;
                decal.VerticesDrip2c[5].TextureCoordinate.Y = 0;

                decal.VerticesDrip2c[0].Normal = decal.Normal;
                decal.VerticesDrip2c[1].Normal = decal.Normal;
                decal.VerticesDrip2c[2].Normal = decal.Normal;
                decal.VerticesDrip2c[3].Normal = decal.Normal;
                decal.VerticesDrip2c[4].Normal = decal.Normal;
                decal.VerticesDrip2c[5].Normal = decal.Normal;
            }
        }
        /// <summary>
        /// Builds the six vertices of a square of side Size in local XY. The square is spun about
        /// its local Z by a random angle (damage decals are not spun), turned by decal.Transform,
        /// and placed at Pos plus 0.05 along Normal. Positions are kept in VerticesPos, the base
        /// that Draw offsets each frame. The decal is then added to the list for its Type unless it
        /// is already there, so reused decals are not listed twice.
        /// </summary>
        private void CreateDecal(ref Decal decal)
        {
            Matrix r = Matrix.Identity * Matrix.CreateRotationZ(SwarmData.Helper.HelperMath.RandomNormal() * MathHelper.TwoPi);
            // Stored on the decal because the pool growth in Update reuses it to rebuild the
            // square.
            decal.Transform = Helper3D.MakeMatrixWithAt(decal.Normal, Vector3.Up);

            if (decal.Type == DecalType.Damage)
            {
                r = Matrix.Identity;
            }

            // s is half of Size, so Size 20 puts the corners at ±10.
            float s = decal.Size / 2;
            points[0] = new Vector3(-s, s, 0);
            points[1] = new Vector3(s, -s, 0);
            points[2] = new Vector3(-s, -s, 0);
            points[3] = new Vector3(s, -s, 0);
            points[4] = new Vector3(-s, s, 0);
            points[5] = new Vector3(s, s, 0);
            Vector3 v;

            for (int i = 0; i < 6; i++)
            {
                // The square is spun in its local plane first and oriented second. Swapping the
                // two steps would spin it about the world Z axis instead.
                points[i] = Vector3.Transform(points[i], r);
                Vector3.Transform(ref points[i], ref decal.Transform, out v);
                points[i] = v;

                // Vertex Format
                decal.Vertices[i].Position = points[i] + decal.Pos + (decal.Normal * 0.05f);
                decal.VerticesPos[i] = decal.Vertices[i].Position;
            }

            // Vertex Format
            decal.Vertices[0].TextureCoordinate.X = 0;
            decal.Vertices[0].TextureCoordinate.Y = 0;

            decal.Vertices[1].TextureCoordinate.X = 1;
            decal.Vertices[1].TextureCoordinate.Y = 1;

            decal.Vertices[2].TextureCoordinate.X = 0;
            decal.Vertices[2].TextureCoordinate.Y = 1;

            decal.Vertices[3].TextureCoordinate.X = 1;
            decal.Vertices[3].TextureCoordinate.Y = 1;

            decal.Vertices[4].TextureCoordinate.X = 0;
            decal.Vertices[4].TextureCoordinate.Y = 0;

            decal.Vertices[5].TextureCoordinate.X = 1;
            decal.Vertices[5].TextureCoordinate.Y = 0;

            decal.Vertices[0].Normal = decal.Normal;
            decal.Vertices[1].Normal = decal.Normal;
            decal.Vertices[2].Normal = decal.Normal;
            decal.Vertices[3].Normal = decal.Normal;
            decal.Vertices[4].Normal = decal.Normal;
            decal.Vertices[5].Normal = decal.Normal;

            // A type outside these four goes into no list, so Update and Draw never see it.
            switch (decal.Type)
            {
                case DecalType.BugSplat:
                    if (!decalsBugSplat.Contains(decal))
                        decalsBugSplat.Add(decal);
                    break;
                case DecalType.BulletHole:
                    if (!decalsBulletHole.Contains(decal))
                        decalsBulletHole.Add(decal);
                    break;
                case DecalType.Damage:
                    if (!decalsDamage.Contains(decal))
                        decalsDamage.Add(decal);
                    break;
                case DecalType.Pool:
                    if (!decalsPool.Contains(decal))
                        decalsPool.Add(decal);
                    break;
            }
        }

        /// <summary>
        /// Advances every listed decal by one frame. Bug-splat drips slide down, pools grow early
        /// in their life, and all four kinds lose frame time from LifeTime. A decal is marked free
        /// once its LifeTime drops below zero, but it stays in its list and only its InUse flag
        /// changes.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            // TimeSpan.Milliseconds is the millisecond component of the elapsed time, so time
            // stays between 0 and 0.999 seconds.
            time = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            for (int i = 0; i < decalsBugSplat.Count; i++)
            {
                for (int j = 0; j < decalsBugSplat[i].NumberOfDrips; j++)
                {
                    // A drip moves only while its elapsed time, advanced at half speed, is under
                    // DripTime. A DripTime of 5 therefore keeps it moving for 10 seconds of game
                    // time.
                    if (decalsBugSplat[i].ElapsedDripTime[j] < decalsBugSplat[i].DripTime[j])
                    {
                        decalsBugSplat[i].ElapsedDripTime[j] += time / 2;

                        // Drip 0 slides only while the lower quad's first corner is above Y 3.1
                        // and the stored normal's Y is under 0.1, so drips on floors and
                        // upward-facing slopes stay put. Drips 1 and 2 use the limits 3.3 and 3.2.
                        // Each frame moves time * DripRate, so a 0.016 s frame at rate 0.3 moves
                        // 0.0048 units.
                        if (j == 0 && decalsBugSplat[i].VerticesPosDrip2a[0].Y > 3.1f && decalsBugSplat[i].VerticesDrip1a[0].Normal.Y < 0.1f)
                        {
                            // On the upper quad only corners 0, 4 and 5, built with local Y +s,
                            // move, so its shape changes. The lower quad moves all six corners and
                            // keeps its shape.
                            decalsBugSplat[i].VerticesPosDrip1a[0].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip1a[4].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip1a[5].Y -= time * decalsBugSplat[i].DripRate[0];

                            decalsBugSplat[i].VerticesPosDrip2a[0].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip2a[1].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip2a[2].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip2a[3].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip2a[4].Y -= time * decalsBugSplat[i].DripRate[0];
                            decalsBugSplat[i].VerticesPosDrip2a[5].Y -= time * decalsBugSplat[i].DripRate[0];
                        }
                        else if (j == 1 && decalsBugSplat[i].VerticesPosDrip2b[0].Y > 3.3f && decalsBugSplat[i].VerticesDrip1b[0].Normal.Y < 0.1f)
                        {
                            decalsBugSplat[i].VerticesPosDrip1b[0].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip1b[4].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip1b[5].Y -= time * decalsBugSplat[i].DripRate[1];

                            decalsBugSplat[i].VerticesPosDrip2b[0].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip2b[1].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip2b[2].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip2b[3].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip2b[4].Y -= time * decalsBugSplat[i].DripRate[1];
                            decalsBugSplat[i].VerticesPosDrip2b[5].Y -= time * decalsBugSplat[i].DripRate[1];
                        }
                        else if (j == 2 && decalsBugSplat[i].VerticesPosDrip2c[0].Y > 3.2f && decalsBugSplat[i].VerticesDrip1c[0].Normal.Y < 0.1f)
                        {
                            decalsBugSplat[i].VerticesPosDrip1c[0].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip1c[4].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip1c[5].Y -= time * decalsBugSplat[i].DripRate[2];

                            decalsBugSplat[i].VerticesPosDrip2c[0].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip2c[1].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip2c[2].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip2c[3].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip2c[4].Y -= time * decalsBugSplat[i].DripRate[2];
                            decalsBugSplat[i].VerticesPosDrip2c[5].Y -= time * decalsBugSplat[i].DripRate[2];
                        }
                    }
                }
                // LifeTime counts down for every splat, even while its drips are still moving.
                decalsBugSplat[i].LifeTime -= time;
                if (decalsBugSplat[i].LifeTime < 0)
                {
                    decalsBugSplat[i].InUse = false;
                }
            }

            for (int i = 0; i < decalsPool.Count; i++)
            {
                decalsPool[i].LifeTime -= time;
                // While LifeTime is above 170, the pool widens by 0.04 per Update call, whatever
                // the frame time. Over 30 seconds at 60 calls per second, that adds 72 units to
                // Size.
                if (decalsPool[i].LifeTime > 170)
                {
                    decalsPool[i].Size += 0.04f;
                    float s = decalsPool[i].Size / 2;

                    points[0] = new Vector3(-s, s, 0);
                    points[1] = new Vector3(s, -s, 0);
                    points[2] = new Vector3(-s, -s, 0);
                    points[3] = new Vector3(s, -s, 0);
                    points[4] = new Vector3(-s, s, 0);
                    points[5] = new Vector3(s, s, 0);
                    
                    Vector3 v;
                    for (int j = 0; j < 6; j++)
                    {
                        // The square is rebuilt from Transform alone, without the random spin
                        // CreateDecal applied, and offset by half the vertex normal instead of
                        // 0.05. This replaces VerticesPos, including any cropping made by
                        // VerifyCoverage.
                        Vector3.Transform(ref points[j], ref decalsPool[i].Transform, out v);
                        points[j] = v;

                        decalsPool[i].VerticesPos[j] = points[j] + decalsPool[i].Pos + (decalsPool[i].Vertices[j].Normal / 2);
                    }
                }

                if (decalsPool[i].LifeTime < 0)
                {
                    decalsPool[i].InUse = false;
                }
            }

            for (int i = 0; i < decalsBulletHole.Count; i++)
            {
                decalsBulletHole[i].LifeTime -= time;
                if (decalsBulletHole[i].LifeTime < 0)
                {
                    decalsBulletHole[i].InUse = false;
                }
            }


            for (int i = 0; i < decalsDamage.Count; i++)
            {
                decalsDamage[i].LifeTime -= time;
                if (decalsDamage[i].LifeTime < 0)
                {
                    decalsDamage[i].InUse = false;
                }
            }
        
        }

        /// <summary>
        /// Renders all decals with the effect's Bump technique in six batches. Each batch sets
        /// Texture and N_Texture, then draws every list entry as two triangles: bullet holes,
        /// damage, pools, upper drip quads, lower drip quads, then splat bodies. Depth is tested
        /// but not written, and blending is non-premultiplied, so overlapping decals layer in this
        /// order.
        /// </summary>
        public void Draw(RenderTracer renderTracer)
        {
            // Read before the effect check. It feeds the camera-distance offsets below.
            pos = FrameworkCore.CurrentCamera.FirstCamera.Position;

            // Until Initialize has loaded the effect, nothing is drawn and no device state
            // changes.
            if (effect == null)
            {
                return;
            }
            renderTracer.Device.BlendState = BlendState.NonPremultiplied;

            renderTracer.Device.DepthStencilState = DepthStencilState.DepthRead;

            // Parameters
            effect.Parameters["World"].SetValue(Matrix.Identity);
            effect.Parameters["View"].SetValue(renderTracer.View);
            effect.Parameters["Projection"].SetValue(renderTracer.Projection);

            effect.CurrentTechnique = effect.Techniques["Bump"];

            effect.Parameters["Texture"].SetValue(textureBulletHole);
            effect.Parameters["N_Texture"].SetValue(textureBulletHoleNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsBulletHole.Count; i++)
                {
                    // Vertices are rebuilt from VerticesPos each frame, so the offset never
                    // accumulates. The offset is 0.004 per unit of camera distance along Normal,
                    // so a decal 250 units away is lifted 1 unit. Far decals are lifted more,
                    // where depth precision is coarser.
                    Vector3 normal = Vector3.Distance(decalsBulletHole[i].Pos, pos) * 0.004f * decalsBulletHole[i].Normal;
                    for (int j = 0; j < 6; j++)
                    {
                        decalsBulletHole[i].Vertices[j].Position = decalsBulletHole[i].VerticesPos[j] + normal;
                    }

                    // Start vertex 0 and two triangles cover all six vertices.
                    renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBulletHole[i].Vertices, 0, 2);
                }
            }

            effect.Parameters["Texture"].SetValue(textureDamage);
            effect.Parameters["N_Texture"].SetValue(textureDamageNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsDamage.Count; i++)
                {
                    Vector3 normal = Vector3.Distance(decalsDamage[i].Pos, pos) * 0.004f * decalsDamage[i].Normal;
                    
                    for (int j = 0; j < 6; j++)
                    {
                        decalsDamage[i].Vertices[j].Position = decalsDamage[i].VerticesPos[j] + normal;
                    }

                    renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsDamage[i].Vertices, 0, 2);
                }
            }

            // Pools, drips and splat bodies switch texture by level.
            if (currentLevel < 16)
            {
                effect.Parameters["Texture"].SetValue(texturePool);
            }
            else
            {
                effect.Parameters["Texture"].SetValue(texturePoolAlien);
            }
            effect.Parameters["N_Texture"].SetValue(textureDamageNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsPool.Count; i++)
                {
                    Vector3 normal = Vector3.Distance(decalsPool[i].Pos, pos) * 0.004f * decalsPool[i].Normal;

                    
                    for (int j = 0; j < 6; j++)
                    {
                        decalsPool[i].Vertices[j].Position = decalsPool[i].VerticesPos[j] + normal;
                    }

                    renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsPool[i].Vertices, 0, 2);
                }
            }

            if (currentLevel < 16)
            {
                effect.Parameters["Texture"].SetValue(textureDrip1);
            }
            else
            {
                effect.Parameters["Texture"].SetValue(textureDrip1Alien);
            }
            effect.Parameters["N_Texture"].SetValue(textureDamageNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsBugSplat.Count; i++)
                {
                    for (int j = 0; j < decalsBugSplat[i].NumberOfDrips; j++)
                    {                        
                        
                        // Drips are drawn at their stored positions with no camera-distance
                        // offset. Their lift comes from the Normal offset set in CreateDrip.
                        if (j == 0)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip1a[k].Position = decalsBugSplat[i].VerticesPosDrip1a[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip1a, 0, 2);
                        }
                        else if (j == 1)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip1b[k].Position = decalsBugSplat[i].VerticesPosDrip1b[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip1b, 0, 2);
                        }
                        else if (j == 2)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip1c[k].Position = decalsBugSplat[i].VerticesPosDrip1c[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip1c, 0, 2);
                        }
                    }
                }
            }

            if (currentLevel < 16)
            {
                effect.Parameters["Texture"].SetValue(textureDrip2);
            }
            else
            {
                effect.Parameters["Texture"].SetValue(textureDrip2Alien);
            }
            
            effect.Parameters["N_Texture"].SetValue(textureDamageNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsBugSplat.Count; i++)
                {
                    for (int j = 0; j < decalsBugSplat[i].NumberOfDrips; j++)
                    {

                        if (j == 0)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip2a[k].Position = decalsBugSplat[i].VerticesPosDrip2a[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip2a, 0, 2);
                        }
                        else if (j == 1)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip2b[k].Position = decalsBugSplat[i].VerticesPosDrip2b[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip2b, 0, 2);
                        }
                        else if (j == 2)
                        {
                            for (int k = 0; k < 6; k++)
                            {
                                decalsBugSplat[i].VerticesDrip2c[k].Position = decalsBugSplat[i].VerticesPosDrip2c[k];
                            }
                            renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].VerticesDrip2c, 0, 2);
                        }
                    }
                }
            }

            // Splat bodies are drawn after both drip batches, so they layer over them.
            if (currentLevel < 16)
            {
                effect.Parameters["Texture"].SetValue(textureBugSplat);
            }
            else
            {
                effect.Parameters["Texture"].SetValue(textureBugSplatAlien);
            }
            effect.Parameters["N_Texture"].SetValue(textureDamageNormal);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                for (int i = 0; i < decalsBugSplat.Count; i++)
                {
                    Vector3 normal = Vector3.Distance(decalsBugSplat[i].Pos, pos) * 0.004f * decalsBugSplat[i].Normal;
                    for (int j = 0; j < 6; j++)
                    {
                        decalsBugSplat[i].Vertices[j].Position = decalsBugSplat[i].VerticesPos[j] + normal;
                    }

                    renderTracer.Device.DrawUserPrimitives(PrimitiveType.TriangleList, decalsBugSplat[i].Vertices, 0, 2);
                }
            }

            // Restores depth writes and opaque blending for whatever draws next.
            renderTracer.Device.DepthStencilState = DepthStencilState.Default;
            renderTracer.Device.BlendState = BlendState.Opaque;

        }
    }
}
