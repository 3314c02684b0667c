using System;
using Microsoft.Xna.Framework;

namespace SwarmData.Collision
{
    /// <summary>
    /// An axis-aligned box collision shape. Transform places the local box in the world as the
    /// axis-aligned box around its moved corners; MinValue and MaxValue set the world box
    /// directly.
    /// </summary>
    public class CollideBox : CollideElement
    {
        private readonly BoundingBox localBox;
        private BoundingBox worldBox;
        private readonly Vector3[] corners = new Vector3[BoundingBox.CornerCount];

        public CollideBox(Vector3 min, Vector3 max)
        {
            localBox = new BoundingBox(min, max);
            worldBox = localBox;
        }

        /// <summary>The box in world space.</summary>
        public BoundingBox BoundingBox
        {
            get { return worldBox; }
        }

        /// <summary>The smallest corner of the world box.</summary>
        public Vector3 MinValue
        {
            get { return worldBox.Min; }
            set { worldBox.Min = value; }
        }

        /// <summary>The largest corner of the world box.</summary>
        public Vector3 MaxValue
        {
            get { return worldBox.Max; }
            set { worldBox.Max = value; }
        }

        public override void Transform(Matrix matrix)
        {
            localBox.GetCorners(corners);
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Vector3.Transform(corners[i], matrix);
            }
            worldBox = BoundingBox.CreateFromPoints(corners);
        }

        /// <summary>
        /// The normal is that of the box face nearest to the hit point.
        /// </summary>
        internal override bool Intersects(Ray ray, out float distance, out Vector3 normal)
        {
            float? hit = ray.Intersects(worldBox);
            distance = hit ?? 0f;
            normal = Vector3.Zero;
            if (hit == null)
            {
                return false;
            }

            Vector3 point = ray.Position + ray.Direction * distance;
            float nearest = float.MaxValue;
            CheckFace(point.X - worldBox.Min.X, -Vector3.UnitX, ref nearest, ref normal);
            CheckFace(worldBox.Max.X - point.X, Vector3.UnitX, ref nearest, ref normal);
            CheckFace(point.Y - worldBox.Min.Y, -Vector3.UnitY, ref nearest, ref normal);
            CheckFace(worldBox.Max.Y - point.Y, Vector3.UnitY, ref nearest, ref normal);
            CheckFace(point.Z - worldBox.Min.Z, -Vector3.UnitZ, ref nearest, ref normal);
            CheckFace(worldBox.Max.Z - point.Z, Vector3.UnitZ, ref nearest, ref normal);
            return true;
        }

        private static void CheckFace(float gap, Vector3 faceNormal, ref float nearest, ref Vector3 normal)
        {
            gap = Math.Abs(gap);
            if (gap < nearest)
            {
                nearest = gap;
                normal = faceNormal;
            }
        }
    }
}
