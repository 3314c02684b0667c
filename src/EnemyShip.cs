/*
 * Simulates and draws one hovering enemy ship that either steers itself around a fixed point in
 * the XZ plane or, from level 16 on, tracks the player's X and Z while keeping its own height.
 * Callers invoke Update once per frame and then Draw. OnUpdate moves the orientation axes,
 * velocity and position inherited from the scene node, plays the looping engine cue and rebuilds
 * the world matrix. Wander, TurnToFace and WrapAngle turn random jitter plus a pull toward the
 * centre into one small yaw per frame. Draw reads the world matrix and spin angle that OnUpdate
 * leaves behind.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Render;
using SwarmData.Helper;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Swarm
{
	public class EnemyShip : GameSceneNode
	{
		const float MinimumAltitude = 350;
		/// <summary>
		/// The beam blends source alpha onto the blend factor times the destination.
		/// </summary>
		readonly BlendState beamBlend = new BlendState { ColorSourceBlend = Blend.SourceAlpha,
			AlphaSourceBlend = Blend.SourceAlpha, ColorDestinationBlend = Blend.BlendFactor, AlphaDestinationBlend = Blend.BlendFactor };
		const float RotationRate = 1.5f;
		/// <summary>
		/// With a mass of 1 the acceleration equals the thrust.
		/// </summary>
		const float Mass = 1f;
		const float ThrustForce = 24000f;
		/// <summary>
		/// Applied once per update, not per second, so the top speed depends on frame time.
		/// </summary>
		const float DragFactor = 0.97f;
		public bool LandShip = false;
		public bool BugsLanded = false;
		public Vector3 Velocity;
		Matrix world;
		public Matrix World
		{
			get { return world; }
		}
		Vector2 wanderDirection = Vector2.Zero;
		Vector3 updatePos = Vector3.Zero;
		AudioEmitter emitter = new AudioEmitter();
		Model model;
		/// <summary>
		/// Spin angle of the drawn hull only; it never changes the flight direction.
		/// </summary>
		float Rotation;
		/// <summary>
		/// Sized from the hull's bone count and reused for the beam model in Draw.
		/// </summary>
		Matrix[] transforms;
		Matrix rotationMatrix;
		Model energyBeam1;
		Model energyBeam2;
		Cue spaceshipSound;

		public EnemyShip()
		{
			model = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/UFO/spaceship");
			// Reset sets the starting pose before the first update can use it.
			Reset();
			transforms = new Matrix[model.Bones.Count];

			energyBeam1 = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/UFO/Beam");
			energyBeam2 = FrameworkCore.ContentManager.Load<Model>("Models/Enemies/UFO/Beam");
		}

		/// <summary>
		/// Puts the ship back at (0, 2000, 2000) with axis-aligned Direction, Up and Right and no
		/// velocity.
		/// </summary>
		public void Reset()
		{
			Direction = Vector3.Forward;
			Up = Vector3.Up;
			Right = Vector3.Right;
			Velocity = Vector3.Zero;
			Position = new Vector3(0f, 2000f, 2000f);
		}

		public void Update(GameTime gameTime)
		{
			OnUpdate(gameTime);
		}

		protected override void OnUpdate(GameTime gameTime)
		{
			// Adds 0.003 rad on every call whatever the frame time, and wraps after a full turn so
			// the float stays small.
			Rotation += 0.001f * 3;
			if (Rotation > MathHelper.TwoPi)
			{ Rotation -= MathHelper.TwoPi; }

			// The frame time in seconds, for example 16 ms becomes 0.016.
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// The sound source is placed at ground height under the ship.
			emitter.Position = new Vector3(Position.X, 0, Position.Z);
			// Restarts the engine cue whenever it has ended, so it loops without a separate loop
			// setting.
			if (spaceshipSound == null || !spaceshipSound.IsPlaying)
			{ spaceshipSound = GameSound.Play3D(SoundTrack.Spaceship, emitter); }

			Vector2 orientation = Vector2.Zero;
			// Works out to 0.008, so the thrust below is 0.008 × 24000 = 192.
			float thrustFactor = 0.0008f * 10;
			if (SwarmGame.CurrentLevel >= 16)
			{
				// On these levels the physics below is skipped, so Velocity is left unchanged.
				Position = new Vector3(SwarmGame.PlayerPosition.X, Position.Y, SwarmGame.PlayerPosition.Z);
			}
			else
			{
				// Calculate the new orientation: Wander turns the ship's heading, and the yaw
				// step of this frame is the change.
				float heading = -(float)Math.Atan2(Direction.Z, Direction.X);
				orientation.X = heading;
				Wander(Position, ref wanderDirection, ref orientation.X, .01f);
				orientation.X = WrapAngle(orientation.X - heading);

				// Flip orientation if upside down.
				if (Up.Y < 0)
				{
					// orientation.X holds only this frame's yaw step, and the sign is reversed so
					// an inverted ship turns the same way on screen.
					orientation.X = -orientation.X;
				}

				// Calculate the rotation matrix to orient the ship.
				rotationMatrix = Matrix.CreateFromAxisAngle(Right, orientation.Y) * Matrix.CreateRotationY(orientation.X);

				// Rotate direction and up.
				Direction = Vector3.TransformNormal(Direction, rotationMatrix);
				// orientation.Y is never set, so the rotation about Right has a zero angle and
				// only the yaw takes effect.
				Up = Vector3.TransformNormal(Up, rotationMatrix);

				Direction.Normalize();
				Up.Normalize();

				// Rebuilding Right and then Up from cross products keeps the three axes at right
				// angles after rounding error piles up.
				Right = Vector3.Cross(Direction, Up);
				Up = Vector3.Cross(Right, Direction);

				// Calculate acceleration from thrust: a = F / m
				Vector3 thrust = Direction * thrustFactor * ThrustForce;
				Vector3 acceleration = thrust / Mass;

				// Calculate velocity: v = v0 + at
				Velocity += acceleration * elapsed;
				// At 16 ms per frame velocity settles where v = 0.97(v + 3.072), about 99 units
				// per second.
				Velocity *= DragFactor;

				// Calculate position: s = s0 + vt
				Position = Position + (Velocity * elapsed);
			}

			// Holds only scale and position; Draw adds the spin.
			world = Matrix.CreateScale(200) * Matrix.CreateTranslation(Position);
		}

		public override void Draw(RenderTracer renderTracer)
		{
			// The ship is left out of the shadow pass and casts no shadow.
			if (FrameworkCore.IsShadowPass)
			{ return; }

			model.CopyAbsoluteBoneTransformsTo(transforms);
			foreach (ModelMesh mesh in model.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();
					effect.PreferPerPixelLighting = true;
					// Spin is applied in model space, before the 200× scale and the translation in
					// world.
					effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(Rotation) * world;
					effect.View = renderTracer.View;
					effect.Projection = renderTracer.Projection;
				}
				mesh.Draw();
			}

			/************************************************************************/
			//Energy Beam
			/************************************************************************/
			renderTracer.Device.BlendState = beamBlend;
			renderTracer.Device.DepthStencilState = DepthStencilState.Default;
			// Culling is off so both the inner and outer faces of the beam are drawn.
			renderTracer.Device.RasterizerState = RasterizerState.CullNone;

			energyBeam1.CopyAbsoluteBoneTransformsTo(transforms);
			foreach (ModelMesh mesh in energyBeam1.Meshes)
			{
				foreach (BasicEffect effect in mesh.Effects)
				{
					effect.EnableDefaultLighting();
					effect.PreferPerPixelLighting = true;
					effect.World = transforms[mesh.ParentBone.Index]
						* Matrix.CreateRotationY(Rotation)
						* Matrix.CreateScale(80 * 2, (float)(1500 * 0.1), 80 * 2) * Matrix.CreateTranslation(Position);
					effect.View = renderTracer.View;
					effect.Projection = renderTracer.Projection;
				}
				mesh.Draw();
			}

			// Returns the device to opaque drawing with back-face culling so later draws are not
			// blended.
			renderTracer.Device.BlendState = BlendState.Opaque;
			renderTracer.Device.DepthStencilState = DepthStencilState.Default;
			renderTracer.Device.RasterizerState = RasterizerState.CullCounterClockwise;
		}

		/// <summary>
		/// Jitters the persistent wanderDirection by up to ±0.25 on each axis, turns toward it by
		/// at most 0.15 × turnSpeed, then turns toward (1000, 1000) by an amount that grows with
		/// the square of the distance.
		/// </summary>
		private void Wander( Vector3 position2, ref Vector2 wanderDirection,
			ref float orientation, float turnSpeed )
		{
			Vector2 position = new Vector2(position2.X, position2.Z);
			//
			// Slightly change the wander direction for small amounts of motion.
			wanderDirection.X += MathHelper.Lerp( -.25f, .25f,
				(float)HelperMath.Random.NextDouble() );
			wanderDirection.Y += MathHelper.Lerp( -.25f, .25f,
				(float)HelperMath.Random.NextDouble() );
			// A zero vector cannot be normalized, so it is left at zero.
			if( wanderDirection != Vector2.Zero )
			{
				wanderDirection.Normalize();
			}

			//
			// Perform the momentum wander. 
			orientation = TurnToFace(
				position,
				position + wanderDirection,
				orientation,
				.15f * turnSpeed );

			var center = Vector2.Zero;
			center.X = 1000;
			center.Y = 1000;
			float distance = Vector2.Distance(center, position);
			float distanceFromScene = 3000;

			float scale = distance / distanceFromScene;
			// At 3000 units from the centre, with turnSpeed 0.01, this is 1 × 1 × 0.3 × 0.01 =
			// 0.003 rad; at 1500 units it is 0.00075 rad.
			float changeInAngularVelocity = scale * scale * .3F * turnSpeed;
			orientation = TurnToFace(
				position,
				center,
				orientation,
				changeInAngularVelocity );
		}

		private static float TurnToFace( Vector2 position,
			Vector2 faceThis, float currentAngle, float turnSpeed )
		{
			// Find the angle between your current position and the desired position.
			float x = faceThis.X - position.X;
			float z = faceThis.Y - position.Y;
			// Negated so the angle matches the turn direction of CreateRotationY, for example
			// facing +Y in 2D gives -π/2.
			float desiredAngle = -(float)Math.Atan2( z, x );

			// Decrement the angles by the current angle to find the amount of rotation that remains.
			float difference = WrapAngle( desiredAngle - currentAngle );

			// Clamp that between -turnSpeed and turnSpeed.
			difference = MathHelper.Clamp( difference, -turnSpeed, turnSpeed );

			// Add the new value, wrapping if necessary.
			return WrapAngle( currentAngle + difference );
		}

		/// <summary>
		/// Brings any angle into -π..π, for example 4 becomes 4 - 2π ≈ -2.28.
		/// </summary>
		private static float WrapAngle( float radians )
		{
			while( radians < -MathHelper.Pi )
			{ radians += MathHelper.TwoPi; }

			while( radians > MathHelper.Pi )
			{ radians -= MathHelper.TwoPi; }

			return radians;

		}
	}
}
