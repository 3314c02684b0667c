/*
 * A mutable per-entity record of transform, motion, collision and animation values, with a
 * prebuilt World matrix and its own AudioEmitter instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Swarm
{
    public class GameObject
    {
        public Vector3 Position = Vector3.Zero;
        public Vector3 Scale = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public Vector3 Velocity = Vector3.Zero;
        public float Mass;
        public float CollisionRadius;
        public Matrix World = Matrix.Identity;
        public float Radius;
        public int AnimationFrame;
        public float TimeInState;
        public AudioEmitter Emitter = new AudioEmitter();
    }
}
