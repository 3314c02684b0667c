using System;
using Microsoft.Xna.Framework;

namespace SwarmData.Helper
{
    /// <summary>
    /// Random numbers for the game, all drawn from one shared generator that the game's AI and
    /// animation threads may use at the same time.
    /// </summary>
    public static class HelperMath
    {
        /// <summary>
        /// The shared generator (thread-safe).
        /// </summary>
        public static Random Random
        {
            get { return Random.Shared; }
        }

        /// <summary>
        /// A random value in [0, 1].
        /// </summary>
        public static float RandomNormal()
        {
            return (float)Random.NextDouble();
        }

        /// <summary>
        /// A random value in [-1, 1].
        /// </summary>
        public static float RandomNormal2()
        {
            return RandomNormal() * 2f - 1f;
        }

        /// <summary>
        /// A random direction of length 1.
        /// </summary>
        public static Vector3 RandomVector()
        {
            Vector3 vector;
            do
            {
                vector = RandomVector2();
            }
            while (vector.LengthSquared() < 0.0001f);

            return Vector3.Normalize(vector);
        }

        /// <summary>
        /// A random vector whose components each lie in [-1, 1].
        /// </summary>
        public static Vector3 RandomVector2()
        {
            return new Vector3(RandomNormal2(), RandomNormal2(), RandomNormal2());
        }

        /// <summary>
        /// A random integer from <paramref name="min"/> to <paramref name="max"/>, both included.
        /// </summary>
        public static int Randomi(int min, int max)
        {
            return Random.Next(min, max + 1);
        }
    }
}
