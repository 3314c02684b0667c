/*
 * Holds a triangle as three public Vector3 corner fields, which the constructor fills in the order
 * given and callers may change freely.
 */
using Microsoft.Xna.Framework;

namespace SwarmData.Helper
{
    /// <summary>
    /// Three corners of a triangle.
    /// </summary>
    public struct Triangle
    {
        public Vector3 v1;
        public Vector3 v2;
        public Vector3 v3;

        public Triangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }
    }
}
