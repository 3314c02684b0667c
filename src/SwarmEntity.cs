/*
 * Holds the state of one swarm creature as public fields read and written by other code. Position,
 * world matrix, scale, animation state and frame, collision radius, strike and death flags are not
 * stored here: the properties forward them to the entity's own SwarmAI instance. Set Type before
 * calling Initialize, because Initialize hands it to the AI.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Render;
#endregion

namespace Swarm
{
	public class SwarmEntity
	{
		public UnitTypeId Type;
		/// <summary>
		/// Each entity builds its own AI object, and the forwarding properties below read and write
		/// through it.
		/// </summary>
		public SwarmAI entityAI = new SwarmAI();
		public int SwarmID;
		public int LastGroupX,
			LastGroupY,
			LastGroupZ;
		public bool drawnThisCycle;
		public float TimeInState;
		public float TimeInDirection = 0;
		/// <summary>
		/// Defaults start at 0 time in direction with a limit of 10000, a turning speed of 5 and a
		/// height of 30. Constructed entities begin visible, fully faded in, one hit from death and
		/// not dead.
		/// </summary>
		public float MaxTimeInDirection = 10000;
		public float MaxTurningSpeed = 5;
		public float MaxHeight = 30;
		public Vector3 WanderDirection;
		public Action CurrentAction;
		public bool CanClimb;
		public bool CanFly;
		public int MapPosX;
		public int MapPosZ;
		public float DistanceToObstacle;
		public bool SeePlayer;
		public float ObstacleHeight;
		public bool UpdatingPosition;
		public bool UpdatingVelocity;
		public bool UpdatingWorld;
		public bool HasScreamed;
		public float AnimationFactor = 1;
		public float RetreatRotation;
		public bool GoingAround;
		public bool MoundFormed;
		public float TimeSinceLastAttack;
		public float RotateToWall;
		public float climbingHeight;
		public bool IsUpdating;
		public bool WormSlidBack = false;
		public bool DebugEntity = false;
		public bool ClimbedOn = false;
		public Vector3 Rotation = Vector3.Zero;
		public float TimeDead = 0;
		public bool Dimembered = false;
		public bool Desintigrated = false;
		public bool IsClimbingUp;
		public bool IsClimbingDown;
		public float DismemberHeight1;
		public float DismemberHeight2;
		public float DismemberHeight3;
		public float DismemberHeight4;
		public float DismemberHeight5;
		public float DismemberHeight6;
		public float DismemberHeight7;
		public float DismemberHeight8;
		public float DismemberHeight9;
		public float DismemberHeight10;
		public float DismemberHeight11;
		public float DismemberHeight12;
		public float DismemberHeight13;
		public float DismemberHeight14;
		public float DismemberHeight15;
		public float DismemberHeight16;
		public float DismemberHeight17;
		public float DismemberHeight18;
		public float DismemberHeight19;
		public float DismemberHeight20;
		/// <summary>
		/// Each entity has its own emitter, so positional sounds from different creatures can be
		/// placed apart.
		/// </summary>
		public AudioEmitter Emitter = new AudioEmitter();
		public Vector3 ModelOffset = Vector3.Zero;
		public Vector3 StartPos = Vector3.Zero;
		public Vector3 SavedRotation = Vector3.Zero;
		public float DeadFade = 1;
		public bool Visible = true;
		//movement specific vars
		public float Mass;
		public float VelocityFactor;
		public Vector3 Acceleration = Vector3.Zero;
		public bool CollisionDetected;
		public float HitRadius;
		public bool CollidedWithAnothBug;
		public int TimesInRowStuck = 0;
		public int TurningDirection;
		public Vector3 ImpactLocation = Vector3.Zero;
		public Vector3 ImpactNormal = Vector3.Zero;
		public float AttackOffset;
		public int HitsToKill = 1;
		public Vector3 ModelRotation = Vector3.Zero;
		public SwarmData.Collision.CollideBox BoundingBox;
		public float HitsRecorded = 0;
		public float DismembermentPower;
		
		#region Properties

		/// <summary>
		/// Assigning here changes the AI's Animation field directly; no copy is kept on the entity.
		/// </summary>
		public SwarmEntityState AnimationState
		{
			get { return entityAI.Animation; }
			set { entityAI.Animation = value; }
		}

		public float CollisionRadius
		{
			get { return entityAI.CollisionRadius; }
			set { entityAI.CollisionRadius = value; }
		}

		public bool StrikeCompleted
		{
			get { return entityAI.strikeCompleted; }
			set { entityAI.strikeCompleted = value; }
		}

		public bool IsDead
		{
			get { return entityAI.isDead; }
			set { entityAI.isDead = value; }
		}

		/// <summary>
		/// Position lives in the AI object, so any code that moves entityAI moves this entity too.
		/// </summary>
		public Vector3 Position
		{
			get { return entityAI.position; }
			set { entityAI.position = value; }
		}

		/// <summary>
		/// Read-only here; the matrix is whatever the AI object holds.
		/// </summary>
		public Matrix World
		{
			get { return entityAI.World; }
		}

		public Vector3 Scale
		{
			get { return entityAI.Scale; }
			set { entityAI.Scale = value; }
		}

		public int AnimationFrame
		{
			get { return entityAI.framenumber; }
			set { entityAI.framenumber = value; }
		}

		public int DeathBy
		{
			get { return entityAI.deathBy; }
			set { entityAI.deathBy = value; }
		}

		/// <summary>
		/// Uses the current Type, so calling it before Type is assigned passes that field's default
		/// value.
		/// </summary>
		public void Initialize()
		{
			entityAI.Initialize( Type );
		}

		#endregion

	}
}
