using System;
using Microsoft.Xna.Framework;
using SwarmData.Helper;

namespace SwarmData.Camera
{
    /// <summary>
    /// A camera that follows a target (the player): the eye sits at the target plus
    /// PositionOffset and looks at the target plus TargetOffset, both offsets turned with the
    /// target. On top of that come the weapon's recoil (SetKickback), a shake (SetTremble) and
    /// a walking sway (WalkOffset) that the held weapon follows.
    /// </summary>
    public class FollowCamera : CameraBase
    {
        /// <summary>Walking cycles (one step left and one right) a second.</summary>
        private const float WalkCyclesPerSecond = 1f;

        /// <summary>Largest sideways (X) and upward (Y) walking sway.</summary>
        private const float WalkSwayX = 0.02f;
        private const float WalkSwayY = 0.02f;

        /// <summary>How fast the sway fades in when walking starts and out when it stops (per second).</summary>
        private const float WalkBlendSpeed = 5f;

        /// <summary>Moves smaller than this between two targets do not count as walking.</summary>
        private const float WalkThreshold = 0.001f;

        private bool walking;
        private float walkPhase;
        private float walkBlend;
        private Vector2 walkOffset;
        private Vector3 lastTargetPosition;

        private float kickAngle;
        private float kickFrom;
        private float kickPeak;
        private float kickRiseTime;
        private float kickFallTime;
        private float kickElapsed;

        private float trembleAmount;
        private float trembleTime;
        private float trembleElapsed;

        public FollowCamera()
        {
        }

        /// <summary>The point looked at, relative to the target and turned with it.</summary>
        public Vector3 TargetOffset { get; set; }

        /// <summary>The eye position, relative to the target and turned with it.</summary>
        public Vector3 PositionOffset { get; set; }

        /// <summary>
        /// The walking sway: X swings side to side once a cycle, Y rises twice a cycle (at each
        /// step); both are zero while standing.
        /// </summary>
        public Vector2 WalkOffset
        {
            get { return walkOffset; }
        }

        /// <summary>
        /// Starts a recoil: the view pitches up by angle radians over riseTime seconds, from
        /// wherever an earlier kick has left it, then comes back to rest over fallTime seconds.
        /// </summary>
        public void SetKickback(float riseTime, float fallTime, float angle)
        {
            kickFrom = kickAngle;
            kickPeak = kickAngle + angle;
            kickRiseTime = riseTime;
            kickFallTime = fallTime;
            kickElapsed = 0f;
        }

        /// <summary>
        /// Shakes the eye and the look point by up to amount units, fading to still over time
        /// seconds. SetTremble(0, 0) stops the shake.
        /// </summary>
        public void SetTremble(float amount, float time)
        {
            trembleAmount = amount;
            trembleTime = time;
            trembleElapsed = 0f;
        }

        /// <summary>
        /// Whether the target is walking, which lets the walking sway run.
        /// </summary>
        public void Walk(bool walking)
        {
            this.walking = walking;
        }

        /// <summary>
        /// Places the camera for this frame. target is the followed object's world matrix: its
        /// translation and orientation, the look pitch included. A target that moved
        /// sideways since the last call counts as walking.
        /// </summary>
        public void SetFollowTarget(Matrix target)
        {
            float elapsed = (float)FrameworkCore.ElapsedDeltaTime.TotalSeconds;

            Vector3 targetPosition = target.Translation;
            Vector2 moved = new Vector2(targetPosition.X - lastTargetPosition.X, targetPosition.Z - lastTargetPosition.Z);
            lastTargetPosition = targetPosition;
            Walk(moved.Length() > WalkThreshold);

            UpdateWalk(elapsed);
            UpdateKickback(elapsed);

            Matrix orientation = target;
            orientation.Translation = Vector3.Zero;

            Vector3 eye = targetPosition + Vector3.Transform(PositionOffset, orientation);
            Vector3 look = targetPosition + Vector3.Transform(TargetOffset, orientation) - eye;
            Vector3 up = orientation.Up;

            Matrix pitch = Matrix.CreateFromAxisAngle(Vector3.Normalize(orientation.Right), PitchAdjust + kickAngle);
            look = Vector3.TransformNormal(look, pitch);
            up = Vector3.TransformNormal(up, pitch);

            Vector3 lookAt = eye + look;
            if (trembleElapsed < trembleTime)
            {
                trembleElapsed += elapsed;
                float strength = trembleAmount * (1f - MathHelper.Clamp(trembleElapsed / trembleTime, 0f, 1f));
                eye += HelperMath.RandomVector2() * strength;
                lookAt += HelperMath.RandomVector2() * strength;
            }

            position = eye;
            viewMatrix = Matrix.CreateLookAt(eye, lookAt, up);

            Vector3 forward = orientation.Forward;
            Yaw = (float)Math.Atan2(-forward.X, -forward.Z);
        }

        private void UpdateWalk(float elapsed)
        {
            if (walking)
            {
                walkBlend = Math.Min(1f, walkBlend + elapsed * WalkBlendSpeed);
                walkPhase = (walkPhase + elapsed * WalkCyclesPerSecond * MathHelper.TwoPi) % MathHelper.TwoPi;
            }
            else
            {
                walkBlend = Math.Max(0f, walkBlend - elapsed * WalkBlendSpeed);
            }

            walkOffset.X = (float)Math.Sin(walkPhase) * WalkSwayX * walkBlend;
            walkOffset.Y = (1f - (float)Math.Cos(2f * walkPhase)) * 0.5f * WalkSwayY * walkBlend;
        }

        private void UpdateKickback(float elapsed)
        {
            kickElapsed += elapsed;
            if (kickElapsed < kickRiseTime)
            {
                float rise = 1f - kickElapsed / kickRiseTime;
                kickAngle = MathHelper.Lerp(kickFrom, kickPeak, 1f - rise * rise);
            }
            else if (kickElapsed < kickRiseTime + kickFallTime)
            {
                float fall = (kickElapsed - kickRiseTime) / kickFallTime;
                kickAngle = MathHelper.Lerp(kickPeak, 0f, MathHelper.SmoothStep(0f, 1f, fall));
            }
            else
            {
                kickAngle = 0f;
            }
        }
    }
}
