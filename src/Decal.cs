/*
 * Holds the state of one decal so a single object can be reused: InUse marks whether it is taken,
 * and Clear returns it to an unused, zeroed state without reallocating any array. A BugSplat decal
 * also gets drip data at construction: three entries each of drip position, rate, time and elapsed
 * time, plus six extra six-entry vertex and position arrays. Clear resets the drip entries only
 * for BugSplat, so Type must keep the value given to the constructor, because other types leave
 * those arrays null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Swarm
{
	internal class Decal
	{
		public bool InUse;
		public DecalType Type;
		public Vector3 Pos = Vector3.Zero;
		public Vector3 Normal = Vector3.Zero;
		public float Size;
		public float LifeTime;
		/// <summary>
		/// Six positions per decal, matched one to one by the six entries of Vertices below.
		/// </summary>
		public Vector3[] VerticesPos = new Vector3[6];
		public VertexPositionNormalTexture[] Vertices = new VertexPositionNormalTexture[6];
		public Vector3 Direction = Vector3.Zero;
		public Vector3 UL = Vector3.Zero;
		public Vector3 BR = Vector3.Zero;
		public Matrix Transform = Matrix.Identity;


		public float DistanceTraveled;
		public float DistanceToTravel;
		/// <summary>
		/// Reset to 0 by Clear; the drip arrays it counts into hold three entries each.
		/// </summary>
		public int NumberOfDrips;
		public Vector3[] DripPositions;
		public float[] DripRate;
		public float[] DripTime;
		public float[] ElapsedDripTime;

		public VertexPositionNormalTexture[] VerticesDrip1a;
		public VertexPositionNormalTexture[] VerticesDrip1b;
		public VertexPositionNormalTexture[] VerticesDrip1c;
		public VertexPositionNormalTexture[] VerticesDrip2a;
		public VertexPositionNormalTexture[] VerticesDrip2b;
		public VertexPositionNormalTexture[] VerticesDrip2c;

		public Vector3[] VerticesPosDrip1a;
		public Vector3[] VerticesPosDrip1b;
		public Vector3[] VerticesPosDrip1c;
		public Vector3[] VerticesPosDrip2a;
		public Vector3[] VerticesPosDrip2b;
		public Vector3[] VerticesPosDrip2c;

		/// <summary>
		/// Only BugSplat allocates drip arrays; for every other type they stay null, so code
		/// reading them must check Type first.
		/// </summary>
		public Decal(DecalType type)
		{
			this.Type = type;
			if (type == DecalType.BugSplat)
			{
				this.DripPositions = new Vector3[3];
				this.DripRate = new float[3];
				this.DripTime = new float[3];
				this.ElapsedDripTime = new float[3];

				this.VerticesDrip1a = new VertexPositionNormalTexture[6];
				this.VerticesDrip1b = new VertexPositionNormalTexture[6];
				this.VerticesDrip1c = new VertexPositionNormalTexture[6];

				this.VerticesDrip2a = new VertexPositionNormalTexture[6];
				this.VerticesDrip2b = new VertexPositionNormalTexture[6];
				this.VerticesDrip2c = new VertexPositionNormalTexture[6];

				this.VerticesPosDrip1a = new Vector3[6];
				this.VerticesPosDrip1b = new Vector3[6];
				this.VerticesPosDrip1c = new Vector3[6];

				this.VerticesPosDrip2a = new Vector3[6];
				this.VerticesPosDrip2b = new Vector3[6];
				this.VerticesPosDrip2c = new Vector3[6];
			}
		}

		/// <summary>
		/// Resets the values but keeps Type and every allocated array, and leaves the vertex arrays
		/// as they were, so a reused decal must have its vertices rebuilt.
		/// </summary>
		public void Clear()
		{
			this.InUse = false;
			this.Pos = Vector3.Zero;
			this.Normal = Vector3.Zero;
			this.Size = 0f;
			this.LifeTime = 0f;
			this.Direction = Vector3.Zero;
			this.DistanceTraveled = 0f;
			this.DistanceToTravel = 0f;
			this.NumberOfDrips = 0;

			// Guarded by type because the drip arrays exist only for BugSplat decals.
			if (Type == DecalType.BugSplat)
			{
				this.DripPositions[0] = Vector3.Zero;
				this.DripPositions[1] = Vector3.Zero;
				this.DripPositions[2] = Vector3.Zero;

				this.DripRate[0] = 0f;
				this.DripRate[1] = 0f;
				this.DripRate[2] = 0f;

				this.DripTime[0] = 0f;
				this.DripTime[1] = 0f;
				this.DripTime[2] = 0f;

				this.ElapsedDripTime[0] = 0f;
				this.ElapsedDripTime[1] = 0f;
				this.ElapsedDripTime[2] = 0f;
			}
			this.UL = Vector3.Zero;
			this.BR = Vector3.Zero;
			this.Transform = Matrix.Identity;
		}
	}
}
