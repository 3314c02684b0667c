using System;
using Microsoft.Xna.Framework;

namespace SwarmData.Helper
{
    /// <summary>
    /// 3D helpers: orientation matrices and ray tests against triangles.
    /// </summary>
    public static class Helper3D
    {
        /// <summary>
        /// A rotation matrix whose Forward is <paramref name="at"/> and whose Up leans toward
        /// <paramref name="up"/>. When the two are parallel (a decal on a floor faces straight up),
        /// the Right axis is taken from the world axis least aligned with <paramref name="at"/>.
        /// </summary>
        public static Matrix MakeMatrixWithAt(Vector3 at, Vector3 up)
        {
            Vector3 forward = Vector3.Normalize(at);
            Vector3 right = Vector3.Cross(forward, up);
            if (right.LengthSquared() < 1e-6f)
            {
                Vector3 axis = Math.Abs(forward.Z) < 0.9f ? Vector3.UnitZ : Vector3.UnitX;
                right = Vector3.Cross(forward, axis);
            }
            right.Normalize();

            Matrix matrix = Matrix.Identity;
            matrix.Right = right;
            matrix.Up = Vector3.Cross(right, forward);
            matrix.Forward = forward;
            return matrix;
        }

        /// <summary>
        /// Tests a ray against a triangle list (three entries a triangle) moved by
        /// <paramref name="transform"/>. Returns the distance to the nearest hit in front of the ray
        /// (in units of the ray's direction) and puts the hit triangle, transformed, in
        /// <paramref name="triangle"/>; returns null, leaving <paramref name="triangle"/> as it was,
        /// when no triangle is hit. Both faces of a triangle count.
        /// </summary>
        public static float? RayIntersectTriangle(Ray ray, Vector3[] vertices, Matrix transform, ref Triangle triangle)
        {
            float? nearest = null;

            for (int i = 0; i + 2 < vertices.Length; i += 3)
            {
                Vector3 a = Vector3.Transform(vertices[i], transform);
                Vector3 b = Vector3.Transform(vertices[i + 1], transform);
                Vector3 c = Vector3.Transform(vertices[i + 2], transform);

                Vector3 edge1 = b - a;
                Vector3 edge2 = c - a;
                Vector3 p = Vector3.Cross(ray.Direction, edge2);
                float determinant = Vector3.Dot(edge1, p);
                if (Math.Abs(determinant) < 1e-10f)
                {
                    continue;   // the ray runs along the triangle's plane
                }

                float inverse = 1f / determinant;
                Vector3 s = ray.Position - a;
                float u = Vector3.Dot(s, p) * inverse;
                if (u < 0f || u > 1f)
                {
                    continue;
                }

                Vector3 q = Vector3.Cross(s, edge1);
                float v = Vector3.Dot(ray.Direction, q) * inverse;
                if (v < 0f || u + v > 1f)
                {
                    continue;
                }

                float distance = Vector3.Dot(edge2, q) * inverse;
                if (distance >= 0f && (nearest == null || distance < nearest.Value))
                {
                    nearest = distance;
                    triangle = new Triangle(a, b, c);
                }
            }

            return nearest;
        }
    }
}
