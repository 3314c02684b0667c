/*
 * Runs one swarm creature as a per-frame state machine. Initialize picks the movement abilities
 * and top speed from the unit type, caches the follow camera and input component, and builds the
 * first world matrix; InitialRotation and Scale must be set before it, since both matrices read
 * them there. Update runs each frame with the player's state and the elapsed time in milliseconds.
 * It dispatches to the behaviour method chosen by thinking, which mostly sets velocity, rotation,
 * animation and the next state. Update alone then moves the creature, mixing in bug-to-bug and
 * building pushes, clamping it to the level bounds and rebuilding the world matrix.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Swarm
{
    /// <summary>
    /// AI class for handling swarm animation/thinking
    /// </summary>
    public class SwarmAI
    {
        /// <summary>
        /// Enumeration of the possible "thinking state"
        /// </summary>
        public enum Thinking { Wandering, Looking, Approaching, Attacking, Retreating, Biting, Dying, Dead, Fleeing,
                            /// <summary>
                            /// Update's switch has no branch for Looking, and the handlers for
                            /// Biting, ClimbingAcross and ClimbingDown have empty bodies, so in
                            /// those states only the shared movement, collision and orientation
                            /// steps of Update act on the creature.
                            /// </summary>
                            ClimbingUp, ClimbingAcross, ClimbingDown, Jumping };

        /// <summary>
        /// Enumeration of all worm attacking "states"
        /// </summary>
        public enum WormStrike { Emerging, MovingToWatch, Watching, Striking, Retreating };

        // initial orientation
        Vector3 initialRotation = Vector3.Zero;

        // position, velocity, etc of the swarm
        public Vector3 position = Vector3.Zero;
        /// <summary>
        /// Heading set by the behaviour methods, usually the unit forward vector times speedFactor.
        /// For living non-diggers Update normalizes it together with the pushes, so only its
        /// direction and its weight against the pushes count; jumping and dead creatures and
        /// diggers move by its raw size times maxVelocity and elapsed time.
        /// </summary>
        Vector3 velocity = Vector3.Zero;
        /// <summary>
        /// Euler angles in radians. Y is the heading, which TurnToFace keeps in -Pi..Pi and
        /// RotateToWall wraps into 0..2Pi; X and Z are the tilts used on walls and in death poses.
        /// Every orientation rebuild adds PiOver2 to Y, or Pi for a dying roach.
        /// </summary>
        Vector3 rotation = Vector3.Zero;
        /// <summary>
        /// Copies of Update's arguments, stored so the parameterless behaviour methods can read
        /// this frame's player state.
        /// </summary>
        Vector3 playerPosition = Vector3.Zero;
        Vector3 playerVelocity = Vector3.Zero;
        /// <summary>
        /// Holds the building-surface result of the last CollisionForces pass; Retreating gives up
        /// and wanders when it is true.
        /// </summary>
        bool bCollide;

        // worm bug-hit
        public bool bugHit;

        // death-by-spray
        public bool deathByBugSpray = false;

        // matrix to set rotation sync between modeling and motion capture suits
        Matrix initMatrix = Matrix.Identity;

        // orientation of the swarm
        Matrix orientation = Matrix.Identity;
        /// <summary>
        /// Composite of scale, initMatrix, orientation and translation, rebuilt at the end of
        /// Initialize and of each full Update; a frame that returns early keeps the previous
        /// matrix.
        /// </summary>
        Matrix world = Matrix.Identity;

        // scale of the model
        Vector3 scale = Vector3.Zero;

        // wobble amount
        Vector3 wobble = Vector3.Zero;

        // flags
        bool canClimb;
        /// <summary>
        /// Set only to true, only in Initialize, and each listed type sets at most one of the
        /// three; a Beetle sets none, so Update strips its vertical push and force and it stays a
        /// pure ground walker.
        /// </summary>
        bool canFly;
        bool canDig;
        /// <summary>
        /// Scales every movement step in Update. For a living non-digger the step length is
        /// maxVelocity × elapsed / 2.5; for example 0.1 at 16 ms gives 0.64 units per frame, and a
        /// dragonfly at 0.3 covers 1.92.
        /// </summary>
        float maxVelocity;
        /// <summary>
        /// Refreshed each Update by the building line-of-sight test from the creature to the
        /// player; Wandering and Approaching switch on it.
        /// </summary>
        bool seePlayer;
        bool underAttack;
        float playerRotation;

        // collision
        float collisionRadius = 10.0f;

        // speed factor
        float speedFactor = 0.04f;

        // the elapsed time
        float elapsedTime;

        // the type of creepy crawly
        UnitTypeId type;

        // random attack direction
        float randomDirection;

        // attack rate
        float attackTime;

        // wobble direction flag
        bool wobbleDir;

        // distance to obscurity
        float DistanceToObstacle;
        /// <summary>
        /// Out values of CanISeePoint. Retreating drops back to Wandering when the obstacle is
        /// closer than collisionRadius.
        /// </summary>
        float ObstacleHeight;

        // attack percentage
        float attackPercent;

        /// <summary>
        /// The logic frame number
        /// </summary>
        public int framenumber;

        /// <summary>
        /// Animation
        /// </summary>
        SwarmEntityState animation;
        /// <summary>
        /// Most switches made in this class zero framenumber first, so a newly chosen clip starts
        /// at its first frame; the worm strike is the exception and starts the Attack clip at frame
        /// 5.
        /// </summary>
        public SwarmEntityState Animation
        {
            set { animation = value; }
            get { return animation; }
        }

        /// <summary>
        /// The death-by ID
        /// </summary>
        public int deathBy;

        // the thinking
        public Thinking thinking;

        // strike and death state flags
        public bool strikeCompleted;
        /// <summary>
        /// Can be set from outside or by Update's periodic position check. The first Update that
        /// sees it moves the creature into Dying with the Death clip, once only, guarded by
        /// deathProcessed.
        /// </summary>
        public bool isDead;

        /// <summary>
        /// Gets the world for this AI (i.e. swarm member)
        /// </summary>
        public Matrix World
        {
            get { return world; }
        }

        /// <summary>
        /// Sets the initial rotation
        /// </summary>
        public Vector3 InitialRotation
        {
            // Takes degrees and stores radians; for example (0, 90, 0) stores Y as Pi/2. Only
            // Initialize's initMatrix and the flying branch of Wandering read the result, so a
            // change made after Initialize reaches only that branch.
            set 
            {
                initialRotation.X = MathHelper.ToRadians(value.X);
                initialRotation.Y = MathHelper.ToRadians(value.Y);
                initialRotation.Z = MathHelper.ToRadians(value.Z);
            }
        }

        /// <summary>
        /// Sets the scale
        /// </summary>
        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>
        /// Sets the collision radius
        /// </summary>
        public float CollisionRadius
        {
            // Used at full size for building tests of non-climbers, at half size for climbers,
            // times scale.X for bug-to-bug lookups, and as the wall distance at which climbers
            // attach.
            get { return collisionRadius; }
            set { collisionRadius = value; }
        }

        // attached flag
        bool isAttached = false;

        // normal to climb
        Vector2 climbing = Vector2.Zero;

        // rotation resulting from the climbable surface
        Vector3 finalRotation = Vector3.Zero;

        // final position
        public Vector3 finalPosition = Vector3.Zero;

        // steping factor
        float step;
        /// <summary>
        /// Cut-off used by RotateToWall to snap each climbing-normal component to -1, 0 or 1; for
        /// example an X of 0.25 becomes 0 and 0.4 becomes 1.
        /// </summary>
        float tolerance = 0.3f;

        // climbable attach points
        Vector3 testClimbingNormal = Vector3.Zero;
        /// <summary>
        /// Raw results of GetSurfaceNormal, rewritten on every CollisionForces pass; they become
        /// the climbing surface only when a climber is nearer than collisionRadius and inside the
        /// attach limit.
        /// </summary>
        Vector3 testClimbingUL = Vector3.Zero;
        Vector3 testClimbingBR = Vector3.Zero;

        // climbable attach points
        Vector3 climbingNormal = Vector3.Zero;
        /// <summary>
        /// The accepted climbing surface: its normal and the two corner points UL and BR.
        /// AlignToWall, RotateToWall, the corner test in ClimbingUp and isWithinBounds read them,
        /// and RotateToWall overwrites the normal with its snapped form.
        /// </summary>
        Vector3 climbingUL = Vector3.Zero;
        Vector3 climbingBR = Vector3.Zero;

        // distance to the climbable surface
        float testIntersect = float.MaxValue;

        // climb mode stepping factor
        float stepFactor = 0.0025f;
        /// <summary>
        /// step is elapsed × stepFactor, so at 16 ms the coarse trial rotation in RotateToWall is
        /// 0.04 rad and the fine one 0.004; distFactor is the gap below which an axis is no longer
        /// adjusted.
        /// </summary>
        float distFactor = 0.001f;

        // reference variables
        SwarmData.Camera.FollowCamera camera;
       
        /// <summary>
        /// Cached for combat feedback. camera stays null when the current view's first camera is
        /// not a FollowCamera, so every use checks for null.
        /// </summary>
        SwarmData.Input.InputComponent input;

        /// <summary>
        /// Initializes the AI 
        /// </summary>
        public void Initialize( UnitTypeId type )
        {
            // Only on level 14. While set, TurnToFace aims with atan2(z, x) instead of atan2(z,
            // -x), which gives Pi minus the usual target angle, modulo 2Pi.
            if ( SwarmGame.CurrentLevel == 14 )
                Escaping = true;
            else
                Escaping = false;

            // set type
            this.type = type;
            
            // Only the movement flag and maxVelocity are chosen here. Flags are never cleared, so
            // a second Initialize with another type keeps the earlier flags; a type not listed
            // keeps maxVelocity at 0, which makes the normal walking step in Update zero length.
            switch( type )
            {
                case UnitTypeId.AlienFly:
                    {
                        canFly = true;
                        maxVelocity = 0.15f;
                    }
                    break;
                case UnitTypeId.AlienGround:
                    {
                        canClimb = true;
                        maxVelocity = 0.1f;
                    }
                    break;
                case UnitTypeId.Ant:
                    {
                        canClimb = true;
                        maxVelocity = 0.1f;
                    }
                    break;
                case UnitTypeId.Beetle:
                    {
                        maxVelocity = 0.1f;
                    }
                    break;
                case UnitTypeId.ButterFly:
                    {
                        canFly = true;
                        maxVelocity = 0.25f;
                    }
                    break;
                case UnitTypeId.DragonFly:
                    {
                        canFly = true;
                        maxVelocity = 0.3f;
                    }
                    break;
                case UnitTypeId.Roach:
                    {
                        canClimb = true;
                        maxVelocity = 0.11f;
                    }
                    break;
                case UnitTypeId.Spider:
                    {
                        canClimb = true;
                        maxVelocity = 0.1f;
                    }
                    break;
                case UnitTypeId.Wasp:
                    {
                        canFly = true;
                        maxVelocity = 0.14f;
                    }
                    break;
                case UnitTypeId.Worm:
                    {
                        canDig = true;
                        maxVelocity = 0.3f;
                    }
                    break;
            }

            // Gives each member its own starting bob offset; AddWobble then moves it between
            // type-specific limits, and Update zeroes it for climbers, beetles and worms.
            wobble.Y = SwarmData.Helper.HelperMath.RandomNormal2();

            SwarmData.Render.ViewCamera currentCamera = SwarmData.FrameworkCore.CurrentCamera;

            // try to find the follow camera
            this.camera = null;
            // GetType is compared exactly, so a subclass of FollowCamera would not match. When the
            // test fails, camera stays null and Update repeats this lookup each frame until it
            // succeeds.
            if ( currentCamera.FirstCamera.GetType() == typeof( SwarmData.Camera.FollowCamera ) )
            {
                this.camera = currentCamera.GetCamera(0) as SwarmData.Camera.FollowCamera;
            }

            // keep a pointer to the player's input component
            this.input = SwarmData.FrameworkCore.InputManager.GetInputComponent( SwarmGame.GamePadUsed );

            // calculate matrix transform
            initMatrix = Matrix.CreateFromYawPitchRoll(initialRotation.Y, initialRotation.X, initialRotation.Z);

            // calculate matrix rotation
            orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2 ) *
                            Matrix.CreateRotationX(rotation.X) *
                            Matrix.CreateRotationZ(rotation.Z);

            // calculate world
            world = Matrix.CreateScale(scale) * initMatrix * orientation *
                Matrix.CreateTranslation(position);
        }

        /// <summary>
        /// 3D distance to the player, set near the start of each Update; WormAttack replaces it
        /// with a ground-plane distance for the rest of that frame.
        /// </summary>
        float playerDistance;
        float elapsedTimeNan;

        Vector3 rayDir = Vector3.Zero;

        /// <summary>
        /// Candidate position built by Update before it is accepted. CollisionForces runs earlier
        /// in the frame, so its attach limit reads the candidate left over from a previous frame.
        /// </summary>
        Vector3 testPos;
        /// <summary>
        /// Consecutive collision passes in which a ClimbingUp creature found no surface; reset by
        /// any hit and by any pass outside ClimbingUp.
        /// </summary>
        int numNoNormal;
        /// <summary>
        /// Milliseconds since bugHit was seen set; Update clears bugHit once this reaches 100.
        /// </summary>
        float elapsedTimeAfterHit;

        /// <summary>
        /// Update the AI (i.e. thinking)
        /// </summary>
        public void Update(float elapsedTime, Vector3 playerPosition, Vector3 playerVelocity, float playerRotation)
        {
            if ( type == UnitTypeId.Worm && thinking == Thinking.Wandering && wormAttacking == true )
            {
                wormAttacking = true;
            }

            // While a living creature has bugHit set, this timer grows until it reaches 100, and
            // the next frame clears bugHit. At 16 ms per frame the timer reads 112 after seven
            // frames and is cleared on the eighth, so the velocity reversal further down applies
            // for seven frames.
            if ( isDead == false && bugHit && elapsedTimeAfterHit < 100.0f )
            {
                elapsedTimeAfterHit += elapsedTime;
            }
            else if ( elapsedTimeAfterHit >= 100.0f )
            {
                elapsedTimeAfterHit = 0;
                bugHit = false;
            }

            // Every 10 seconds of accumulated frame time, a NaN coordinate or one beyond |X| 2330,
            // |Y| 10000 or |Z| 1900 marks the creature dead; these limits are wider than the
            // movement clamp further down (2240, 10000, 1810).
            elapsedTimeNan += elapsedTime;
            if ( elapsedTimeNan > 10000.0f )
            {
                elapsedTimeNan = 0.0f;

                if ( float.IsNaN( position.X ) || 
                     float.IsNaN( position.Y ) ||
                     float.IsNaN( position.Z ) ||
                    (System.Math.Abs(position.X) > 2330 ||
                     System.Math.Abs(position.Y) > 10000 ||
                     System.Math.Abs(position.Z) > 1900))
                isDead = true;
            }

            // While this global flag is set, Update stops after the hit timer and the sanity
            // check, so the creature neither thinks nor moves and gets no new world matrix.
            if ( SwarmGame.TickTockActive == true )
                return;

            // quick check... if too high
            if (position.Y > 500f)
            { 
                // Only a starting value: the behaviour method run later in this frame may
                // overwrite velocity.
                velocity.Y = -0.2f; // yikes! sumthin's wrong!
            }

            playerDistance = Vector3.Distance( position, playerPosition );

            // store parameters
            this.elapsedTime = elapsedTime;

            // DistanceToObstacle and ObstacleHeight come back from the same test and are kept for
            // Retreating.
            seePlayer = SwarmGame.BuildingsAI.CanISeePoint(position, playerPosition, out DistanceToObstacle, out ObstacleHeight);

            // After the very first frame, a creature that cannot see the player, is over 300 away
            // and is in a level whose SwarmManager reports more than 300 live bugs skips the rest
            // of Update, which freezes its state and world matrix. The first frame always runs in
            // full.
            if (!firstTimeThrough)
            {
                if (!seePlayer && playerDistance > 300.0f && SwarmGame.CurrentGameLevel.SwarmManager.BugsAlive > 300)
                {
                    return;
                }
            }

            firstTimeThrough = false;

            // Throttle for CollisionForces, which runs only once more than 5 ms have accumulated;
            // between runs, forces and the surface data from the last run are reused.
            elapsedMoveTimer += elapsedTime;

            // Reset at the start of every WormAttack call.
            timeSinceLastWormAttack += elapsedTime;

            // Non-worms that dip below -1 snap back to ground level 0; worms may stay underground.
            if ( position.Y < -1.0f && type != UnitTypeId.Worm )
                position.Y = 0;

            SwarmData.Render.ViewCamera currentCamera;
            // Repeats Initialize's camera lookup until a follow camera is found.
            if ( this.camera == null )
            {
                // only do this a few times at the start
                currentCamera = SwarmData.FrameworkCore.CurrentCamera;
                if ( currentCamera.FirstCamera.GetType() == typeof( SwarmData.Camera.FollowCamera ) )
                {
                    this.camera = currentCamera.GetCamera(  0 ) as SwarmData.Camera.FollowCamera;
                }
            }

            // store parameters
            this.elapsedTime = elapsedTime;
            // Stored after the early exits, so a skipped frame leaves the previous player state in
            // place.
            this.playerPosition = playerPosition;
            this.playerVelocity = playerVelocity;
            this.playerRotation = playerRotation;

            // compute collision forces to apply for next update cycle
            if ( isDead == false && elapsedMoveTimer > 5.0f )
            {
                elapsedMoveTimer = 0.0f;
                // CollisionForces refreshes forces and the climbing surface and returns whether a
                // building surface was hit. Only misses while ClimbingUp count. The eleventh
                // consecutive miss switches to Jumping with X and Z tilt cleared, and the climber
                // gravity further down brings the creature to the ground, where Jumping ends.
                if ( !CollisionForces(out forces) && thinking == Thinking.ClimbingUp)
                {
                    numNoNormal++;

                    if (numNoNormal > 10)
                    {
                        thinking = Thinking.Jumping;
                        rotation.X = 0.0f;
                        rotation.Z = 0.0f;
                        numNoNormal = 0;
                    }
                }
                else
                    numNoNormal = 0;
            }
            else if (isDead == true)
                forces = Vector3.Zero;

            // Runs once per death: it detaches the creature, starts the Death clip from frame 0
            // and enters Dying, and deathProcessed stops later frames from restarting that clip.
            if (isDead == true && deathProcessed == false)
            {
                isAttached = false;
                thinking = Thinking.Dying;

                // override walking animation
                framenumber = 0;
                animation = SwarmEntityState.Death;

                deathProcessed = true;
            }

            // wobble bug motion
            if (isDead == false)
                AddWobble();

            // Each handler sees this frame's player state and playerDistance and changes velocity,
            // rotation, animation or thinking; a change of thinking takes effect at the next
            // frame's dispatch.
            switch (thinking)
            {
                case Thinking.Wandering:
                    Wandering();
                    break;

                case Thinking.Approaching:
                    Approaching();
                    break;

                case Thinking.Attacking:
                    Attacking();
                    break;

                case Thinking.Retreating:
                    Retreating();
                    break;

                case Thinking.Biting:
                    Biting();
                    break;

                case Thinking.Dying:
                    Dying();
                    break;

                case Thinking.Dead:
                    Dead();
                    break;

                case Thinking.Fleeing:
                    Fleeing();
                    break;

                case Thinking.ClimbingUp:
                    ClimbingUp();
                    break;

                case Thinking.ClimbingAcross:
                    ClimbingAcross();
                    break;

                case Thinking.ClimbingDown:
                    ClimbingDown();
                    break;

                case Thinking.Jumping:
                    Jumping();
                    break;
            }

            if (type == UnitTypeId.Worm && thinking == Thinking.Wandering && wormAttacking == true)
            {
                wormAttacking = true;
            }

            // Non-worm creatures that were hit reverse whatever direction their behaviour chose
            // this frame, so they back away for as long as the hit lasts.
            if ( this.bugHit && isDead == false && type != UnitTypeId.Worm ) // now walk in opposite direction
                velocity *= -1.0f;

            // Attached climbers apply the heading first and then X and Z about world axes, the
            // same order in which RotateToWall tunes X and Z against the wall normal. All other
            // creatures apply the X and Z tilt first and the heading last.
            if ( isAttached == true )
            {
                orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                            Matrix.CreateRotationX(rotation.X) *
                            Matrix.CreateRotationZ(rotation.Z);
            }
            else if ( type == UnitTypeId.Roach && animation == SwarmEntityState.Death )
            {
                // calculate matrix rotation
                orientation = Matrix.CreateRotationX(rotation.X) *
                              Matrix.CreateRotationZ(rotation.Z) *
                              Matrix.CreateRotationY(rotation.Y + MathHelper.Pi);
            }
            else
            {
                // calculate matrix rotation
                orientation = Matrix.CreateRotationX(rotation.X) *
                              Matrix.CreateRotationZ(rotation.Z) *
                              Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2);
            }

            // put the ground-walkers on 
            if ( isAttached == false && canClimb == true && isDead == false && thinking != Thinking.ClimbingUp )
            {
                // Unattached climbers off the wall lose vertical force and sink. With the next
                // block they drop 0.4 × elapsed per frame while above 0, for example 6.4 units at
                // 16 ms, and the clamp near the end of Update stops them at 0. Creatures still
                // marked attached drop only 0.2 × elapsed.
                forces.Y = 0.0f;
                if ( position.Y > 0 )
                    position.Y -= elapsedTime * 0.2f;
            }

            if (isDead == false && canClimb == true && thinking != Thinking.ClimbingUp )
            {
                if ( position.Y > 0 )
                    position.Y -= elapsedTime * 0.2f;
            }

            Vector3 normalComponent = Vector3.Zero;
            if ( canClimb == true && thinking != Thinking.ClimbingUp )
            {
                // Climbers not in ClimbingUp probe buildings with half their radius and keep only
                // 1% of the push; ClimbingUp creatures skip the probe and get no push;
                // non-climbers use the full radius and the full push.
                SwarmGame.BuildingsAI.CollisionTest(position, collisionRadius * 0.5f, out normalComponent);
                normalComponent *= 0.01f;
            }
            else if (canClimb == false)
                SwarmGame.BuildingsAI.CollisionTest(position, collisionRadius, out normalComponent);

            // Diggers and worms get no building push at all.
            if ( canDig == true )
                normalComponent = Vector3.Zero;

            if ( type == UnitTypeId.Worm )
                normalComponent = Vector3.Zero;

            // if crashed into a building, get angry...
            if (!canClimb && normalComponent != Vector3.Zero && animation != SwarmEntityState.Death)
                thinking = Thinking.Wandering;

            // turn normal into a direction
            normalComponent.Y = 0.0f;

            // The vertical part of the push was just cleared, so the only upward push left is this
            // lift for living fliers lower than half their radius above the player's height; after
            // the ×10 below it becomes 1.0.
            if (isDead == false && canFly == true && position.Y < collisionRadius / 2 + playerPosition.Y)
                normalComponent.Y = 0.1f;

            // Diggers above -100 are held in place horizontally, so a surfacing or surfaced worm
            // moves only vertically.
            if ( canDig == true && position.Y > -100 )
            {
                normalComponent = Vector3.Zero;
                velocity.X = 0.0f;
                velocity.Z = 0.0f;
            }

            // Climbers thus end with 0.1 × the probe normal and non-climbers with 10 × it.
            normalComponent *= 10.0f;

            // Creatures with none of the three abilities get no vertical force or push, so they
            // stay on the ground plane.
            if ( canDig == false && canFly == false && canClimb == false )
            {
                forces.Y = 0.0f;
                normalComponent.Y = 0.0f;
            }

            // Living non-diggers outside a jump move a fixed-length step along the combined
            // direction of forces / 2, the push and velocity. Their speed is therefore maxVelocity
            // × elapsed / 2.5 however strong the push is.
            if (canDig == false && thinking != Thinking.Jumping && isDead == false)
            {
                if ((forces / 2.0f + 10.0f * normalComponent + velocity) != Vector3.Zero)
                {
                    testPos = position;
                    testPos += Vector3.Normalize(forces / 2.0f + normalComponent + velocity) * maxVelocity * elapsedTime / 2.5f;

                    // A candidate outside |X| < 2240, |Y| < 10000, |Z| < 1810 is dropped, and the
                    // creature is nudged 0.1 back toward the centre on each offending horizontal
                    // axis; for example a candidate X of 2241 moves X back by 0.1 and leaves Z as
                    // it was.
                    if (System.Math.Abs(testPos.X) < 2240 &&
                        System.Math.Abs(testPos.Y) < 10000 &&
                        System.Math.Abs(testPos.Z) < 1810)
                    {
                        position = testPos;
                    }
                    else
                    {
                        if (testPos.X >= 2240.0f)
                            position.X -= 0.1f;
                        else if (testPos.X <= -2240.0f)
                            position.X += 0.1f;

                        if (testPos.Z >= 1810.0f)
                            position.Z -= 0.1f;
                        else if (testPos.Z <= -1810.0f)
                            position.Z += 0.1f;
                    }
                }
            }
            else if (isDead == true || thinking == Thinking.Jumping)
            {
                // Dead and jumping creatures move by their raw velocity: a spider's jump velocity
                // of length 5, at maxVelocity 0.1 and 16 ms, covers 3.2 units per frame.
                // Out-of-range candidates are simply dropped here, with no nudge.
                testPos = position;
                testPos += (normalComponent + velocity * maxVelocity * elapsedTime) / 2.5f;

                if (System.Math.Abs(testPos.X) < 2240 &&
                    System.Math.Abs(testPos.Y) < 10000 &&
                    System.Math.Abs(testPos.Z) < 1810)
                {
                    position = testPos;
                }
            }
            else
            {
                // Living diggers add the push and velocity scaled like the other branches, plus
                // forces × 10 × elapsed without any normalizing.
                testPos = position;
                testPos += (normalComponent / 2.0f + velocity) * maxVelocity * elapsedTime / 2.5f + 10.0f * forces * elapsedTime;
                if (System.Math.Abs(testPos.X) < 2240 &&
                    System.Math.Abs(testPos.Y) < 10000 &&
                    System.Math.Abs(testPos.Z) < 1810)
                {
                    position = testPos;
                }
            }

            // Dead creatures above the resting height chosen in Dying sink a further 0.16 ×
            // elapsed per frame.
            if ( position.Y > finalPosition.Y && isDead == true )
                position.Y -= elapsedTime * 0.16f;

            // Worms never rise above ground level 0.
            if (type == UnitTypeId.Worm && position.Y > 0.0f)
                position.Y = 0.0f;

            // level 16 climb to top of orbital tower
            if ( SwarmGame.CurrentLevel == 16 && level16HeightReached == false )
            {
                // Level 16 only. Alien fliers above 100 descend 0.01 × elapsed per frame until
                // they reach 100, which sets level16HeightReached and turns this block off for
                // that creature from then on. Ground aliens above 0 sink 0.003 × elapsed. For
                // every type other than AlienFly the flag stays false, so the block runs each
                // frame.
                if (type == UnitTypeId.AlienFly && position.Y > 100.0f)
                {
                    position.Y -= elapsedTime * 0.01f;

                    if (position.Y <= 100.0f)
                        level16HeightReached = true;
                }
                if (type == UnitTypeId.AlienGround && position.Y > 0.0f)
                    position.Y -= elapsedTime * 0.003f;

                // When the three-argument CollisionTest returns false here, climbers switch to
                // ClimbingUp.
                if ( SwarmGame.BuildingsAI.CollisionTest( position, collisionRadius * 0.8f, out normalComponent) == false )
                {
                    if (canClimb == true)
                        thinking = Thinking.ClimbingUp;
                    normalComponent *= 2.0f;
                }
            }
           
            // Living non-diggers are clamped to ground level 0 or above.
            if ( isDead == false && position.Y < 0 && canDig == false )
                position.Y = 0;

            // These creatures render at their exact position; only the remaining fliers keep their
            // bob.
            if (canClimb == true || type == UnitTypeId.Beetle || type == UnitTypeId.Worm)
                wobble = Vector3.Zero;

            // calculate world
            world = Matrix.CreateScale(scale) * initMatrix * orientation *
                Matrix.CreateTranslation(position + wobble);
        }

        /// <summary>
        /// Forces are applied as a "bug to bug" push away from other bugs and 
        /// area avoidance
        /// </summary>
        Vector3 forces = Vector3.Zero;

        /// <summary>
        /// The fly flutter (0.1f)
        /// </summary>
        private void AddWobble()
        {
            // Bobs fliers. wobble.Y moves by elapsed / divisor each frame in the current direction
            // and turns round once past the limit: wasp 300 and ±0.3, butterfly 600 and ±0.15,
            // dragonfly 100 and ±0.2, alien fly 300 and ±0.5. A wasp at 16 ms moves about 0.053
            // per frame, roughly twelve frames from one limit to the other. The offset reaches
            // only the world matrix, never position.
            if (type == UnitTypeId.Wasp)
            {
                if (wobbleDir == true)
                    wobble.Y += elapsedTime / 300.0f;
                else
                    wobble.Y -= elapsedTime / 300.0f;

                if (wobble.Y > 0.3f)
                {
                    wobbleDir = false;
                }
                else if (wobble.Y < -0.3f)
                {
                    wobbleDir = true;
                }
            }
            else if (type == UnitTypeId.ButterFly)
            {
                if (wobbleDir == true)
                    wobble.Y += elapsedTime / 600.0f;
                else
                    wobble.Y -= elapsedTime / 600.0f;

                if (wobble.Y > 0.15f)
                {
                    wobbleDir = false;
                }
                else if (wobble.Y < -0.15f)
                {
                    wobbleDir = true;
                }
            }
            else if (type == UnitTypeId.DragonFly)
            {
                if (wobbleDir == true)
                    wobble.Y += elapsedTime / 100.0f;
                else
                    wobble.Y -= elapsedTime / 100.0f;

                if (wobble.Y > 0.2f)
                {
                    wobbleDir = false;
                }
                else if (wobble.Y < -0.2f)
                {
                    wobbleDir = true;
                }
            }
            else if (type == UnitTypeId.AlienFly)
            {
                if (wobbleDir == true)
                    wobble.Y += elapsedTime / 300.0f;
                else
                    wobble.Y -= elapsedTime / 300.0f;

                if (wobble.Y > 0.5f)
                {
                    wobbleDir = false;
                }
                else if (wobble.Y < -0.5f)
                {
                    wobbleDir = true;
                }
            }
        }

        /// <summary>
        /// Find something to do thinking
        /// </summary>
        private void Wandering()
        {
            // no longer attached to wall
            isAttached = false;

            // Worms keep their current clip; others switch to Walk only when not already walking,
            // so an ongoing walk cycle is not restarted.
            if ( animation != SwarmEntityState.Walk && type != UnitTypeId.Worm )
            {
                // override walking animation
                framenumber = 0;
                animation = SwarmEntityState.Walk;
            }

            // check if player is near 
            if ( seePlayer == true )
            {
                // Seeing the player starts Approaching with a fresh attackPercent. Non-worms also
                // turn by at most 0.003 × elapsed × a random factor and rebuild the orientation at
                // once, so this frame's velocity follows the new heading.
                if ( type == UnitTypeId.Worm )
                {
                    strikeCompleted = false;

                    thinking = Thinking.Approaching;
                    attackPercent = SwarmData.Helper.HelperMath.RandomNormal();
                }
                else if ( type != UnitTypeId.Worm )
                {
                    strikeCompleted = false;
                    
                    thinking = Thinking.Approaching;
                    attackPercent = SwarmData.Helper.HelperMath.RandomNormal();

                    // point towards player
                    rotation.Y = TurnToFace(position, playerPosition, rotation.Y, 0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal() );

                    // calculate matrix rotation
                    orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                                    Matrix.CreateRotationX(rotation.X) *
                                    Matrix.CreateRotationZ(rotation.Z);

                    //affect our velocity by adding a change in the direction we are facing
                    Vector3 direction =  Vector3.Normalize(orientation.Forward);
                    velocity = direction * speedFactor;                
                }
            }
            else
            {
                // Without sight, fliers keep going along their facing, turned by
                // -initialRotation.Y, with a fixed climb of 0.05. Climbers whose last surface
                // probe found a wall nearer than collisionRadius start ClimbingUp, lifted 1 unit.
                // Everyone else keeps turning toward the player and walking.
                if (canFly == true)
                {
                    // copy current direction/velocity flying fwd
                    Vector3 direction = Vector3.Normalize(orientation.Forward);
                    direction = Vector3.Transform(direction, Matrix.CreateRotationY(-initialRotation.Y));
                    velocity = direction * speedFactor;
                    velocity.Y = 0.05f;

                    // override walking animation
                    if (animation != SwarmEntityState.Walk)
                    {
                        framenumber = 0;
                        animation = SwarmEntityState.Walk;
                    }
                }
                else if (canClimb == true && testIntersect < collisionRadius)
                {
                    thinking = Thinking.ClimbingUp;
                    position.Y += 1.0f;
                }
                else
                {
                    // point towards player
                    rotation.Y = TurnToFace(position, playerPosition, rotation.Y, 0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());

                    // calculate matrix rotation
                    orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                                    Matrix.CreateRotationX(rotation.X) *
                                    Matrix.CreateRotationZ(rotation.Z);

                    //affect our velocity by adding a change in the direction we are facing
                    Vector3 direction = Vector3.Normalize(orientation.Forward);
                    velocity = direction * speedFactor;
                }
            }
        }

        /// <summary>
        /// Worm strike bookkeeping: the strikes left, the wait in milliseconds between strikes, a
        /// timer shared by watching worms and attacking non-worms, and the public sub-state of
        /// WormAttack.
        /// </summary>
        int strikes;
        float timeBetweenStrikes;
        float elapsedStrikeTime;
        public WormStrike wormStrike;

        /// <summary>
        /// Decide whether to attack, looking for success
        /// </summary>
        private void Approaching()
        {
            // Sets the global FirstBugSeesMe on every Approaching frame. Ants break off to Fleeing
            // whenever IsPlayerAttacking reports the player closing in while firing, and losing
            // sight sends any creature back to Wandering.
            SwarmGame.FirstBugSeesMe = true;

            if (type == UnitTypeId.Ant && IsPlayerAttacking() == true)
            {
                thinking = Thinking.Fleeing;
                return;
            }

            if (seePlayer == false)
            {
                thinking = Thinking.Wandering;
                return;
            }
            else
            {
                rotation.Y = TurnToFace( position, playerPosition, rotation.Y, 
                    0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal() );

                if ( canFly == true )
                {
                    // Fliers pitch by the height gap over the distance, used directly as an angle
                    // and clamped only at -Pi/4. A flier 30 above a player 60 away gets -0.5, and
                    // one 60 straight above gets -1, clamped to about -0.785.
                    rotation.X = -(position.Y - playerPosition.Y) / playerDistance;
                    if (rotation.X < -MathHelper.PiOver4/*-45 degrees*/)
                        rotation.X = -MathHelper.PiOver4;
                }

                // Forward comes from the orientation Update built last frame, so the heading
                // turned just above shows up in velocity one frame later.
                Vector3 direction = Vector3.Normalize(orientation.Forward);

                // Worms keep a unit-length velocity, which Update's digger step scales by
                // maxVelocity 0.3.
                if (type == UnitTypeId.Worm)
                {
                    velocity = direction;
                }
                else
                {
                    velocity = direction * speedFactor;
                }
            }


            // A creature above 30 that is heading upward is turned downward.
            if (velocity.Y > 0.0f && position.Y > 30.0f)
                velocity.Y *= -1.0f;


            // Diggers measure from the point above them at ground level, so a worm buried at -200
            // straight under a player standing at height 10 gets an attack distance of 10.
            float attackDist;
            
            if ( canDig == false )
                attackDist = playerDistance;
            else
                attackDist = Vector3.Distance( new Vector3( position.X, 0, position.Z ), playerPosition );


            // Non-fliers never move downward here, and fliers below the player's height get a
            // small climb.
            if ( canFly == false && velocity.Y < 0.0f )
                velocity.Y = 0.0f;

            if ( canFly == true && position.Y < playerPosition.Y )
                velocity.Y = 0.01f;

            // The cutoff sets where each type switches to its Attack clip. Non-worms commit to
            // Attacking within half of it, and the worm emerges only between 70% and 100% of its
            // 180.
            float attackCutoffDist = 0.0f;
            switch (type)
            {
                case UnitTypeId.Ant:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.Roach:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.Spider:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.AlienFly:
                    attackCutoffDist = 60.0f;
                    break;
                case UnitTypeId.AlienGround:
                    attackCutoffDist = 60.0f;
                    break;
                case UnitTypeId.Beetle:
                    attackCutoffDist = 50.0f;
                    break;
                case UnitTypeId.ButterFly:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.DragonFly:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.Wasp:
                    attackCutoffDist = 30.0f;
                    break;
                case UnitTypeId.Worm:
                    attackCutoffDist = 180.0f;
                    break;
            }

            // climbing.X drops by elapsed / 1000 per frame while a non-digger is within the cutoff
            // and stops once it is no longer above -Pi/8; after a completed strike it returns at
            // elapsed / 100, clamped at 0. At 16 ms it takes 25 frames to go from 0 to -0.4, one
            // step past -Pi/8 (about -0.393).
            if (attackDist < attackCutoffDist && climbing.X > -MathHelper.PiOver4 / 2.0f && !canDig)
            {
                climbing.X -= elapsedTime / 1000.0f;
            }
            else if (strikeCompleted == true && climbing.X != 0.0f)
            {
                climbing.X += elapsedTime / 100.0f;

                if (climbing.X > 0.0f)
                    climbing.X = 0.0f;
            }

            // Fliers within the cutoff almost stop their vertical motion.
            if (canFly == true && attackDist < attackCutoffDist && type != UnitTypeId.Worm)
                velocity.Y = 0.0001f;

            // At exactly the cutoff neither switch fires, so the current clip stays.
            if (attackDist < attackCutoffDist && animation != SwarmEntityState.Attack && type != UnitTypeId.Worm)
            {
                // attack animation
                framenumber = 0;
                animation = SwarmEntityState.Attack;
            }
            else if ( attackDist > attackCutoffDist && animation == SwarmEntityState.Attack && type != UnitTypeId.Worm )
            {
                // walk animation
                framenumber = 0;
                animation = SwarmEntityState.Walk;
            }
            else if (attackDist < attackCutoffDist && attackDist >= attackCutoffDist * 0.7f && type == UnitTypeId.Worm)
            {
                // A worm starts an attack only while the shared SwarmGame.WormAttacking flag is
                // clear or it already owns it, and only when the two-argument CollisionTest at
                // height 10 returns true; otherwise it sidesteps along its right vector.
                if ( SwarmGame.WormAttacking == false || wormAttacking == true )
                {
                    if ( SwarmGame.BuildingsAI.CollisionTest( 
                        new Vector3( position.X, 10.0f, position.Z ), 
                        this.collisionRadius ) == true )
                    {
                        // Claims the shared flag and draws the strike count from Randomi(1, 5) and
                        // a wait of RandomNormal × 3000 ms. Dirt and boulder mounds are raised
                        // where the worm comes up.
                        SwarmGame.WormAttacking = true;
                        wormAttacking = true;

                        thinking = Thinking.Attacking;
                        attackTime = 0;
                        strikeCompleted = false;
                        strikes = SwarmData.Helper.HelperMath.Randomi( 1, 5 );
                        timeBetweenStrikes = SwarmData.Helper.HelperMath.RandomNormal() * 3000.0f;
                        wormStrike = WormStrike.Emerging;
                        SwarmGame.CurrentGameLevel.DirtMounds.AddMound(position, 5.5f);
                        SwarmGame.CurrentGameLevel.Boulders.AddMound(position, 2.0f);
                    }
                    else
                    {
                        velocity = orientation.Right;
                    }
                }
                else
                {
                    velocity = orientation.Right;
                }
            }
            else if (attackDist < attackCutoffDist * 0.7f && type == UnitTypeId.Worm)
            {
                // back up
                velocity *= -1.0f;
            }
            else if (attackDist < attackCutoffDist / 2.0f && type != UnitTypeId.Worm)
            {
                // Non-worms commit within half the cutoff, for example under 15 for an ant or 25
                // for a beetle; a fresh randomDirection is drawn for the drift in a later retreat.
                thinking = Thinking.Attacking;

                // walk animation
                framenumber = 0;
                animation = SwarmEntityState.Walk;
                attackTime = 0;
                strikeCompleted = false;
                randomDirection = SwarmData.Helper.HelperMath.RandomNormal2();
                elapsedStrikeTime = 0.0f;
            }
        }

        /// <summary>
        /// Run like a wimp
        /// </summary>
        private void Fleeing()
        {
            // Fleeing lasts only while the player keeps approaching and firing. The creature aims
            // at the player's position mirrored through itself (2 × position − player), which
            // points straight away; a creature at the origin with the player at (10, 0, 0) aims at
            // (-10, 0, 0).
            if ( IsPlayerAttacking() == false )
            {
                thinking = Thinking.Wandering;
                return;
            }

            // point away from player
            rotation.Y = TurnToFace(position, 2 * position - playerPosition, rotation.Y, 0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());

            //affect our velocity by adding a change in the direction we are facing
            Vector3 direction = Vector3.Normalize(orientation.Forward);
            // As in Approaching, velocity follows last frame's orientation.
            velocity = direction * speedFactor;
        }

        /// <summary>
        /// Attack for a while to see if we get somewhere, otherwise flee
        /// </summary>
        private void Attacking()
        {
            // Worms run their own strike sequence. Every other type turns toward the player and
            // then either times out or lands a single hit, and both outcomes end in Retreating.
            if (type == UnitTypeId.Worm)
            {
                WormAttack();
            }
            else
            {
                // point towards player
                rotation.Y = TurnToFace(position, playerPosition, rotation.Y, 0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());

                // time out
                attackTime += elapsedTime / 1000.0f; // seconds
                // elapsedTime is in milliseconds, so attackTime counts seconds and an attack gives
                // up after 15 s without a hit.
                if (attackTime > 15.0f)
                {
                    retreatTime = 0.0f;
                    thinking = Thinking.Retreating;

                    // walk animation
                    framenumber = 0;
                    animation = SwarmEntityState.Walk;
                }

                // time to inflict damage?
                float distance = playerDistance;
                // A type not listed keeps 0 here and can never land a hit, since a distance is
                // never negative.
                float distToStart = 0.0f;

                switch (type)
                {
                    case UnitTypeId.Ant:
                        distToStart = 17.0f;
                        break;
                    case UnitTypeId.Wasp:
                        distToStart = 10.0f;
                        break;
                    case UnitTypeId.Roach:
                        distToStart = 15.0f;
                        break;
                    case UnitTypeId.Spider:
                        distToStart = 20.0f;
                        break;
                    case UnitTypeId.Beetle:
                        distToStart = 35.0f;
                        break;
                    case UnitTypeId.DragonFly:
                        distToStart = 25.0f;
                        break;
                    case UnitTypeId.Worm:
                        distToStart = 25.0f;
                        break;
                    case UnitTypeId.ButterFly:
                        distToStart = 25.0f;
                        break;
                    case UnitTypeId.AlienFly:
                        distToStart = 25.0f;
                        break;
                    case UnitTypeId.AlienGround:
                        distToStart = 20.0f;
                        break;
                }

                // The shield blocks this damage completely. One hit ends the attack run: the
                // creature retreats with a new drift direction and shakes the camera and
                // controller.
                if (distance < distToStart && SwarmGame.ShieldActive == false)
                {
                    switch (type)
                    {
                        case UnitTypeId.Ant:
                            SwarmGame.Health.AdjustHealth(-1.0f, true, 0);
                            break;
                        case UnitTypeId.AlienFly:
                            SwarmGame.Health.AdjustHealth(-3.0f, true, 0);
                            break;
                        case UnitTypeId.AlienGround:
                            SwarmGame.Health.AdjustHealth(-2.0f, true, 0);
                            break;
                        case UnitTypeId.Beetle:
                            SwarmGame.Health.AdjustHealth(-4.0f, true, 0);
                            break;
                        case UnitTypeId.ButterFly:
                            SwarmGame.Health.AdjustHealth(-1.5f, true, 0);
                            break;
                        case UnitTypeId.DragonFly:
                            SwarmGame.Health.AdjustHealth(-2.5f, true, 0);
                            break;
                        case UnitTypeId.Roach:
                            SwarmGame.Health.AdjustHealth(-1.5f, true, 0);
                            break;
                        case UnitTypeId.Spider:
                            SwarmGame.Health.AdjustHealth(-2.5f, true, 0);
                            break;
                        case UnitTypeId.Wasp:
                            SwarmGame.Health.AdjustHealth(-1.5f, true, 1);
                            break;
                        case UnitTypeId.Worm:
                            SwarmGame.Health.AdjustHealth(-5.0f, true, 0);
                            break;
                    }

                    randomDirection = SwarmData.Helper.HelperMath.RandomNormal2();

                    retreatTime = 0.0f;
                    thinking = Thinking.Retreating;

                    // walk animation
                    framenumber = 0;
                    animation = SwarmEntityState.Walk;

                    // trembling control while in combat
                    if (camera != null)
                        camera.SetTremble(0.01f, 0.002f);
                    if ( input != null )
                        input.SetGamePadVibration( 0.1f, 0.5f, 0.5f );
                }
            }
        }

        /// <summary>
        /// strikeComplete records that the Attack clip has wrapped to frame 0 during the current
        /// strike; wormAttacking marks that this worm holds the shared SwarmGame.WormAttacking
        /// flag.
        /// </summary>
        bool strikeComplete = false;
        public bool wormAttacking = false;

        /// <summary>
        /// Raised at each worm strike; this class never clears it.
        /// </summary>
        public bool MakeBugScream = false;

        /// <summary>
        /// Observer worm speacial case
        /// </summary>
        private void WormAttack()
        {
            // Worm sub-states. Emerging accelerates upward until Y reaches 0 and starts the Attack
            // clip. MovingToWatch waits until framenumber reaches 6. Watching waits
            // timeBetweenStrikes, then strikes. Striking loops back while strikes remain, or ends
            // once the clip returns to frame 0. Retreating accelerates down to -300 and hands back
            // the shared flag. Horizontal velocity is held at zero throughout.
            timeSinceLastWormAttack = 0.0f;

            // point towards player
            rotation.Y = TurnToFace(position, playerPosition, rotation.Y, 0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());

            velocity.X = 0;
            velocity.Z = 0;

            // Ground-plane distance replaces playerDistance for this frame. A player nearer than
            // 100 or farther than 250 aborts the sequence into Retreating with no strikes left;
            // for example walking to 90 sends the worm back down.
            playerDistance = Vector3.Distance(new Vector3(position.X, 0.0f, position.Z), playerPosition);

            // retreat
            if ((playerDistance < 100.0f || playerDistance > 250.0f) && wormStrike != WormStrike.Retreating )
            {
                strikes = 0;
                framenumber = 0;
                animation = SwarmEntityState.Still;
                wormStrike = WormStrike.Retreating;
            }

            switch (wormStrike)
            {
                case WormStrike.Emerging:
                    if (position.Y < 0.0f)
                    {
                        // velocity.Y grows by 0.003 × elapsed each frame, and Update's digger step
                        // turns it into movement at maxVelocity 0.3. After one 16 ms frame from
                        // rest, velocity.Y is 0.048 and the worm rises about 0.092.
                        velocity.Y += elapsedTime * 0.003f;
                    }
                    else
                    {
                        velocity.Y = 0.0f;
                        position.Y = 0.0f;

                        framenumber = 0;
                        animation = SwarmEntityState.Attack;

                        wormStrike = WormStrike.MovingToWatch;
                    }
                    break;
                case WormStrike.MovingToWatch:
                    // The wait ends once the public framenumber reaches 6; the Walk clip then
                    // starts from 0 and the watch timer restarts.
                    if (framenumber >= 6)
                    {
                        framenumber = 0;
                        animation = SwarmEntityState.Walk;

                        wormStrike = WormStrike.Watching;

                        elapsedStrikeTime = 0.0f;
                    }
                    break;
                case WormStrike.Watching:
                    elapsedStrikeTime += elapsedTime;
                    if (elapsedStrikeTime > timeBetweenStrikes)
                    {
                        // The strike clip starts at frame 5, so Striking must first see it wrap to
                        // 0 (strikeComplete) before a later frame 6 counts as the end of the
                        // strike.
                        framenumber = 5;
                        animation = SwarmEntityState.Attack;

                        wormStrike = WormStrike.Striking;
                        strikes--;
                        strikeComplete = false;

                        MakeBugScream = true;

                        // Damage is dealt when the strike starts, and only if the shield is off
                        // and the player stands 120 to 220 away on the ground plane; outside that
                        // band the strike plays harmlessly.
                        if ( SwarmGame.ShieldActive == false && playerDistance > 120.0f && playerDistance < 220.0f )
                            SwarmGame.Health.AdjustHealth( -2.0f, true, 0 );
                    }
                    break;
                case WormStrike.Striking:
                    if (framenumber == 0)
                        strikeComplete = true;

                    // With strikes left, MovingToWatch is entered with framenumber at 6 or more
                    // and so passes straight on to Watching with a reset timer. With none left,
                    // the worm stops at the clip's frame 0 and retreats.
                    if (strikeComplete == true && framenumber >= 6 && strikes > 0)
                    {
                        elapsedStrikeTime = 0.0f;
                        wormStrike = WormStrike.MovingToWatch;
                    }
                    else if (framenumber == 0 && strikes <= 0)
                    {
                        framenumber = 0;
                        animation = SwarmEntityState.Still;

                        wormStrike = WormStrike.Retreating;
                    }
                    break;
                case WormStrike.Retreating:
                    // velocity.Y falls by 0.003 × elapsed per frame until the worm is at or below
                    // -300. wormStrike stays Retreating until Approaching sets Emerging for the
                    // next attack.
                    if (position.Y > -300.0f)
                    {
                        velocity.Y -= elapsedTime * 0.003f;
                    }
                    else
                    {
                        SwarmGame.WormAttacking = false;
                        wormAttacking = false;
                        thinking = Thinking.Wandering;
                    }
                    break;
            }
        }

        /// <summary>
        /// Take two steps backward and re-attack (or do something else)
        /// </summary>
        private void Retreating()
        {
            // Ants break off to Fleeing whenever the player closes in while firing.
            if (type == UnitTypeId.Ant && IsPlayerAttacking() == true)
            {
                thinking = Thinking.Fleeing;
                return;
            }

            // After 5 s the state becomes Wandering, but the rest of this method still runs and
            // may pick another state or change the heading.
            retreatTime += elapsedTime / 1000.0f; // seconds
            if (retreatTime > 5.0f)
            {
                thinking = Thinking.Wandering;
            }

            // Climbers whose last probe found a wall nearer than collisionRadius switch to
            // climbing, and an obstacle on the line to the player nearer than collisionRadius ends
            // the retreat.
            if ( canClimb == true && testIntersect < collisionRadius )
            {
                thinking = Thinking.ClimbingUp;
                return;
            }
            else if (DistanceToObstacle < collisionRadius)
            {
                thinking = Thinking.Wandering;
                return;
            }

            // point away from player
            rotation.Y += randomDirection * elapsedTime / 5000.0f;

            //affect our velocity by adding a change in the direction we are facing
            Vector3 direction = Vector3.Normalize(orientation.Forward);
            // The heading drifts by randomDirection × elapsed / 5000 rad per frame, for example
            // 0.0016 rad for a randomDirection of 0.5 at 16 ms, and velocity follows last frame's
            // orientation. Fliers below 100 then get a randomized climb, and everyone else stays
            // level.
            velocity = direction * speedFactor ;

            // account for some fliers
            if ( canFly == true && position.Y < 100 )
                velocity.Y = 0.2f + SwarmData.Helper.HelperMath.RandomNormal();
            else
                velocity.Y = 0.0f;

            // check for distance condition or obstacle condition
            float distance = playerDistance;
            // The re-engage distance is drawn afresh every frame, so the threshold jitters; an
            // ant's is 100 plus 50 × a random factor. Moving beyond it, or a building contact in
            // the last probe, ends the retreat in Wandering.
            float distToAttackAgain = 0.0f;

            switch (type)
            {
                case UnitTypeId.Ant:
                    distToAttackAgain = 100.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.Roach:
                    distToAttackAgain = 200.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.Spider:
                    distToAttackAgain = 300.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.Beetle:
                    distToAttackAgain = 400.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.Wasp:
                    distToAttackAgain = 250.0f + 75.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.ButterFly:
                    distToAttackAgain = 500.0f + 75.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.DragonFly:
                    distToAttackAgain = 350.0f + 75.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.Worm:
                    distToAttackAgain = 200.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.AlienFly:
                    distToAttackAgain = 600.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
                case UnitTypeId.AlienGround:
                    distToAttackAgain = 100.0f + 50.0f * SwarmData.Helper.HelperMath.RandomNormal();
                    break;
            }

            if (distance > distToAttackAgain || bCollide == true)
                thinking = Thinking.Wandering;
        }

        /// <summary>
        /// Stop everything
        /// </summary>
        private void Biting()
        {
        }

        /// <summary>
        /// fly upwards or flipover and fall down
        /// </summary>
        private void Dying()
        {
            // Worms slide backward by 0.13 × elapsed and sink 0.3 × elapsed per frame until they
            // are below -145. They then become Dead with a strong camera tremble and controller
            // vibration.
            if (type == UnitTypeId.Worm)
            {
                velocity = Vector3.Zero;

                if (position.Y < -145.0f)
                {
                    thinking = Thinking.Dead;

                    // controler sucks, trembling effect upon death
                    // trembling control while in combat
                    if (camera != null)
                        camera.SetTremble(0.5f, 0.5f);
                    if ( input != null )
                            input.SetGamePadVibration( 0.5f, 0.8f, 0.8f );
                }
                else
                {
                    position += orientation.Backward * elapsedTime * 0.065f * 2.0f;
                    position.Y -= elapsedTime * 0.15f * 2.0f;
                }
            }
            else if (canFly == true && position.Y > (collisionRadius + 5.0f))
            {
                // fly away
                velocity.Y = -1.0f;
                // Fliers still higher than collisionRadius + 5 drop at velocity.Y -1 with a random
                // tumble and record, once, the height where the fall began; they reach the next
                // branch when they are low enough.
                rotation = SwarmData.Helper.HelperMath.RandomVector2();
                if ( deathFall == false )
                {
                    deathHeight = position.Y;
                }
                deathFall = true;
            }
            else
            {
                // Grounded or landed creatures flip onto their backs and pop upward, at 10 or at
                // deathHeight / 500 × 0.1 for a flier that fell (0.05 from height 250). They then
                // enter Dead with the Death clip and pick the type's resting pose at the current X
                // and Z.
                rotation.X = MathHelper.Pi;

                if ( deathFall == false )
                {
                    velocity.Y = 10.0f;
                }
                else
                {
                    velocity.Y = (deathHeight / 500.0f) * 0.1f;
                }
               
                thinking = Thinking.Dead;

                // override walking animation
                framenumber = 0;
                animation = SwarmEntityState.Death;

                // Every type gets a random resting heading of RandomNormal2 × Pi and a
                // type-specific Z roll; finalPosition.Y is the height Dead snaps to, and the
                // spider's is twice its Y scale.
                switch (type)
                {
                    case UnitTypeId.Ant:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi + SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.PiOver4;
                        finalPosition.Y = 8.5f;
                        break;
                    case UnitTypeId.Wasp:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.PiOver2;
                        finalPosition.Y = 2.0f;
                        break;
                    case UnitTypeId.Spider:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi;
                        finalPosition.Y = scale.Y * 2.0f;
                        break;
                    case UnitTypeId.Roach:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi + SwarmData.Helper.HelperMath.RandomNormal2() * 0.1f;
                        finalPosition.Y = 8.0f;
                        break;
                    case UnitTypeId.ButterFly:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = 1.2707963f;
                        finalPosition.Y = 1.7f;
                        break;
                    case UnitTypeId.DragonFly:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi;
                        finalPosition.Y = 5.0f;
                        break;
                    case UnitTypeId.AlienFly:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi;
                        finalPosition.Y = 20.0f;
                        break;
                    case UnitTypeId.AlienGround:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi + SwarmData.Helper.HelperMath.RandomNormal2() * 0.1f;
                        finalPosition.Y = 5.0f;
                        break;
                    case UnitTypeId.Beetle:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = MathHelper.Pi + SwarmData.Helper.HelperMath.RandomNormal2() * 0.1f;
                        finalPosition.Y = 15.0f;
                        break;
                    case UnitTypeId.Worm:
                        finalRotation.Y = SwarmData.Helper.HelperMath.RandomNormal2() * MathHelper.Pi;
                        finalRotation.Z = 1.2707963f;
                        finalPosition.Y = 1.7f;
                        break;
                }
                finalPosition.X = position.X;
                finalPosition.Z = position.Z;
            }
        }

        bool deathFall = false;
        float deathHeight = 0.0f;

        /// <summary>
        /// Not thinking, just consuming creation
        /// </summary>
        private void Dead()
        {
            // Forces the Death clip every frame in case something else changed it.
            if (animation != SwarmEntityState.Death)
            {
                // override animation, look dead
                framenumber = 0;
                animation = SwarmEntityState.Death;
            }

            if (type == UnitTypeId.Worm)
            {
                // Worms are pinned at -145. The first pass releases the shared attack flag and
                // raises MakeBugHitGround, and clearing wormAttacking keeps that from repeating.
                position.Y = -145.0f;

                if (wormAttacking == true)
                {
                    SwarmGame.WormAttacking = false;
                    wormAttacking = false; // gets rid of the problem with this routine getting called

                    // sound 
                    MakeBugHitGround = true;
                }
            }
            else
            {
                // Adds one pool decal at height 0.1 under the creature unless it was killed by
                // spray; deathPool is set either way, so this check passes only once.
                if (deathPool == false && deathByBugSpray == false )
                {
                    // add death decal
                    SwarmGame.DecalManager.AddDecal(DecalType.Pool, new Vector3(position.X, 0.1f, position.Z),
                        new Vector3(0, 1, 0), 5.0f, 10.0f, Vector3.Zero, Vector3.Zero, Vector3.Zero);


                    deathPool = true;
                }
                else
                {
                    deathPool = true;
                }

                // drop from the sky
                if (deathComplete == false && velocity.Y > -0.6f)
                {
                    // During the fall, velocity.Y drops by 0.1 × elapsed per frame until it is
                    // -0.6 or lower, while the creature spins about Z (roaches) or X toward 0.9 ×
                    // Pi. At 16 ms, from the pop of 10, velocity.Y is 0.4 after six frames and
                    // -1.2 after seven, which ends this phase.
                    velocity.Y -= elapsedTime * 0.1f;

                    if ( type == UnitTypeId.Roach )
                    {
                        // spin on the back like a roach
                        if (rotation.Z < MathHelper.Pi * 0.9f)
                            rotation.Z += elapsedTime * 0.03f;
                    }
                    else
                    {
                        // spin on the back 
                        if (rotation.X < MathHelper.Pi * 0.9f)
                            rotation.X += elapsedTime * 0.03f;
                    }
                }
                // the end
                else if ( position.Y < finalPosition.Y )
                {
                    // Once below the resting height the creature snaps to finalRotation and
                    // finalPosition, and deathComplete keeps the fall from resuming.
                    velocity = Vector3.Zero;

                    rotation = finalRotation;
                    position = finalPosition;
                    deathComplete = true;
                }
            }
        }

        bool deathComplete = false;

        /// <summary>
        /// Seconds spent in Retreating, zeroed whenever Attacking hands over.
        /// </summary>
        float retreatTime;

        bool deathPool = false;
        bool deathProcessed = false;

        /// <summary>
        /// Milliseconds since the last CollisionForces pass.
        /// </summary>
        float elapsedMoveTimer = 0.0f;
        bool Escaping = false;
        bool level16HeightReached = false;
        float timeSinceLastWormAttack = 0.0f;

        public bool MakeBugDeathScream = false;
        /// <summary>
        /// Raised by Dead for worms; this class never clears it.
        /// </summary>
        public bool MakeBugHitGround = false;

        /// <summary>
        /// Look for a flying path, turn this way and that too.
        /// </summary>
        private void ClimbingUp()
        {
            // step scales RotateToWall's trial rotations with frame time.
            step = elapsedTime * stepFactor;

            // Velocity set by this method is forward × 0.04, whose |X| + |Z| is at most about
            // 0.057, so after a frame of climbing this test passes and the corner check decides.
            // Within 1 unit of either surface corner in X and Z, the creature spins at 0.0008 ×
            // elapsed rad per frame instead of turning toward the player.
            if (System.Math.Abs(velocity.X) + System.Math.Abs(velocity.Z) < 0.1f)
            {
                if ((System.Math.Abs(position.X - climbingUL.X) < 1.0f &&
                    System.Math.Abs(position.Z - climbingUL.Z) < 1.0f) ||
                    (System.Math.Abs(position.X - climbingBR.X) < 1.0f &&
                    System.Math.Abs(position.Z - climbingBR.Z) < 1.0f))
                {
                    rotation.Y += elapsedTime * 0.0008f;
                }
                else
                {
                    rotation.Y = TurnToFace(position, playerPosition, rotation.Y,
                        0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());
                }
            }
            else
            {
                rotation.Y = TurnToFace(position, playerPosition, rotation.Y,
                        0.003f * elapsedTime * SwarmData.Helper.HelperMath.RandomNormal());
            }

            // A descending attached climber below 6 steps off the wall. It returns to Wandering on
            // the ground with its tilt cleared and a forward velocity of length 10; Update
            // normalizes that, so the 10 only gives the heading more weight against the pushes.
            if ( velocity.Y < 0.0f && position.Y < 6.0f && isAttached == true )
            {
                // back into the real world
                thinking = Thinking.Wandering;

                // reset rotation
                rotation.X = 0.0f;
                rotation.Z = 0.0f;

                orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                          Matrix.CreateRotationX(rotation.X) *
                          Matrix.CreateRotationZ(rotation.Z);

                // below ground collision
                position.Y = 0.0f;

                velocity = orientation.Forward * 10.0f;

                isAttached = false;
            }
            else if ( type == UnitTypeId.Spider && climbingNormal != Vector3.Up && seePlayer == true && 
                playerDistance < 100.0f )
            {
                // A spider on a surface other than an upward-facing one, seeing the player within
                // 100, leaps. Its velocity points at the player with length 5, the normal is reset
                // to up, and Update's jump branch moves it by that raw velocity.
                thinking = Thinking.Jumping;

                // reset rotation
                rotation.X = 0.0f;
                rotation.Z = 0.0f;

                climbingNormal = Vector3.Up;
                velocity = Vector3.Normalize(playerPosition - position) * 5.0f;

                isAttached = false;

                framenumber = 0;
                animation = SwarmEntityState.Attack;
            }
            else
            {
                // drive upward
                AlignToWall();
                // AlignToWall has just snapped the position onto the surface plane; RotateToWall
                // then tilts X and Z toward the normal, and velocity follows the new forward.
                RotateToWall();

                // set velocity towards player
                Vector3 direction = Vector3.Normalize(orientation.Forward);
                velocity = direction * speedFactor;
                    
                // A climber pushed below ground gives up climbing and stands at 0.
                if (position.Y < 0.0f)
                {
                    thinking = Thinking.Wandering;

                    // reset rotation
                    rotation.X = 0.0f;
                    rotation.Z = 0.0f;

                    position.Y = 0.0f;
                    velocity.Y = 0.0f;
                    isAttached = false;
                }
            }
        }

        /// <summary>
        /// Spin climbing rotation Y until alignment is lost
        /// </summary>
        private void RotateToWall()
        {
            // Hill-climbs the tilt. Each pass measures how far the up vector's X (then Z) is from
            // the snapped normal and keeps a small X or Z rotation only if a trial shows it
            // shrinks that gap. The normal is snapped in place, so later reads see the -1/0/1
            // form.
            orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                          Matrix.CreateRotationX(rotation.X) *
                          Matrix.CreateRotationZ(rotation.Z);

            // further refine X and Z based on the normal
            if (orientation.Up != Vector3.Zero && climbingNormal != Vector3.Zero)
            {
                float dot;

                // tolerance
                if (climbingNormal.X > tolerance)
                    climbingNormal.X = 1;
                else if (climbingNormal.X < -tolerance)
                    climbingNormal.X = -1;
                else
                    climbingNormal.X = 0;
                if (climbingNormal.Z > tolerance)
                    climbingNormal.Z = 1;
                else if (climbingNormal.Z < -tolerance)
                    climbingNormal.Z = -1;
                else
                    climbingNormal.Z = 0;
                // Y becomes 1 only when both horizontal parts snapped to 0: (0.8, 0.1, -0.2) gives
                // (1, 0, 0), and (0.1, 0.9, 0.2) gives (0, 1, 0).
                if (climbingNormal.X == 0 && climbingNormal.Z == 0)
                    climbingNormal.Y = 1;
                else
                    climbingNormal.Y = 0;

                // dot is the absolute gap |Up.X − normal.X|, the error this pass tries to shrink.
                dot = System.Math.Abs(orientation.Up.X - climbingNormal.X);

                // check dot product too fine, non-linear
                if (dot > distFactor)
                {
                    // Trials are post-multiplied, so they turn the current orientation about world
                    // axes. Only the first sign that improves the gap is kept, and if neither sign
                    // helps the angle stays. This pass nudges X by step/10 and Z by step, for
                    // example 0.004 and 0.04 at 16 ms.
                    Matrix testOrientation;

                    // X 
                    testOrientation = orientation;
                    testOrientation *= Matrix.CreateRotationX(step / 10.0f);
                    float testDot = System.Math.Abs(testOrientation.Up.X - climbingNormal.X);
                    if (testDot < dot)
                        rotation.X += step / 10.0f;
                    else
                    {
                        testOrientation = orientation;
                        testOrientation *= Matrix.CreateRotationX(-step / 10.0f);
                        testDot = System.Math.Abs(testOrientation.Up.X - climbingNormal.X);
                        if (testDot < dot)
                            rotation.X -= step / 10.0f;
                    }

                    // X wrap
                    if (rotation.X < (0.0f))
                        rotation.X += MathHelper.TwoPi;
                    else if (rotation.X >= (MathHelper.TwoPi))
                        rotation.X -= MathHelper.TwoPi;

                    // Z 
                    testOrientation = orientation;
                    testOrientation *= Matrix.CreateRotationZ(step);
                    testDot = System.Math.Abs(testOrientation.Up.X - climbingNormal.X);
                    if (testDot < dot)
                        rotation.Z += step;
                    else
                    {
                        testOrientation = orientation;
                        testOrientation *= Matrix.CreateRotationZ(-step);
                        testDot = System.Math.Abs(testOrientation.Up.X - climbingNormal.X);
                        if (testDot < dot)
                            rotation.Z -= step;
                    }

                    // Z wrap
                    if (rotation.Z < (0.0f))
                        rotation.Z += MathHelper.TwoPi;
                    else if (rotation.Z >= (MathHelper.TwoPi))
                        rotation.Z -= MathHelper.TwoPi;
                }

                // Rebuilt so the Z pass measures with the X-pass changes in place.
                orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                           Matrix.CreateRotationX(rotation.X) *
                           Matrix.CreateRotationZ(rotation.Z);

                // The second pass works on Up.Z with the sizes swapped: X moves by step and Z by
                // step/10.
                dot = System.Math.Abs(orientation.Up.Z - climbingNormal.Z);

                // check dot product too fine, non-linear
                if (dot > distFactor)
                {
                    Matrix testOrientation;

                    // X 
                    testOrientation = orientation;
                    testOrientation *= Matrix.CreateRotationX(step);
                    float testDot = System.Math.Abs(testOrientation.Up.Z - climbingNormal.Z);
                    if (testDot < dot)
                        rotation.X += step;
                    else
                    {
                        testOrientation = orientation;
                        testOrientation *= Matrix.CreateRotationX(-step);
                        testDot = System.Math.Abs(testOrientation.Up.Z - climbingNormal.Z);
                        if (testDot < dot)
                            rotation.X -= step;
                    }
                    // X wrap
                    if (rotation.X < (0.0f))
                        rotation.X += MathHelper.TwoPi;
                    else if (rotation.X >= (MathHelper.TwoPi))
                        rotation.X -= MathHelper.TwoPi;

                    // Z 
                    testOrientation = orientation;
                    testOrientation *= Matrix.CreateRotationZ(step / 10.0f);
                    testDot = System.Math.Abs(testOrientation.Up.Z - climbingNormal.Z);
                    if (testDot < dot)
                        rotation.Z += step / 10.0f;
                    else
                    {
                        testOrientation = orientation;
                        testOrientation *= Matrix.CreateRotationZ(-step / 10.0f);
                        testDot = System.Math.Abs(testOrientation.Up.Z - climbingNormal.Z);
                        if (testDot < dot)
                            rotation.Z -= step / 10.0f;
                    }
                    // Z wrap
                    if (rotation.Z < (0.0f))
                        rotation.Z += MathHelper.TwoPi;
                    else if (rotation.Z >= (MathHelper.TwoPi))
                        rotation.Z -= MathHelper.TwoPi;
                }
            }
            
			// Final rebuild, so ClimbingUp's velocity uses the tuned tilt.
			orientation = Matrix.CreateRotationY(rotation.Y + MathHelper.PiOver2) *
                           Matrix.CreateRotationX(rotation.X) *
                           Matrix.CreateRotationZ(rotation.Z);

            // y rotation wrap
            if (rotation.Y >= (MathHelper.TwoPi))
                rotation.Y -= MathHelper.TwoPi;
            else if (rotation.Y < (0.0f))
                rotation.Y += MathHelper.TwoPi;
        }

        /// <summary>
        /// Jumping routine for spiders
        /// </summary>
        private void Jumping()
        {
            // Horizontal speed decays by 0.01% per frame. For climbers, descent comes from the
            // gravity step in Update. On reaching Y ≤ 0 the creature stops and resumes Approaching
            // with the Walk clip.
            velocity.X *= 0.9999f;
            velocity.Z *= 0.9999f;

            if (position.Y <= 0.0f)
            {
                position.Y = 0.0f;
                thinking = Thinking.Approaching;

                // walk animation
                framenumber = 0;
                animation = SwarmEntityState.Walk;

                velocity = Vector3.Zero;
            }
        }

        /// <summary>
        /// Lets the very first Update run in full even for a distant, unseen creature.
        /// </summary>
        bool firstTimeThrough = true;

        private void ClimbingAcross()
        {
        }

        private void ClimbingDown()
        {
        }

        /// <summary>
        /// Positions creature on the wall in z axis - or - x axis
        /// </summary>
        private void AlignToWall()
        {
            // The first matching test wins, X before Y before Z, so a snapped corner normal with
            // both X and Z set aligns on X; the chosen coordinate is copied from the UL corner.
            // CollisionForces runs before ClimbingUp, so after each pass this sees the raw probe
            // normal rather than the snapped one.
            if (System.Math.Abs(climbingNormal.X) >= 0.5f)
            {
                // positions verticle plane for x-axis climbing
                position.X = climbingUL.X;
            }
            else if (System.Math.Abs(climbingNormal.Y) > 0.5f)
            {
                // positions horizontal plane for y-axis climbing
                position.Y = climbingUL.Y;
            }
            else if (System.Math.Abs(climbingNormal.Z) > 0.5f)
            {
                // positions verticle plane for z-axis climbing
                position.Z = climbingUL.Z;
            }
        }

        /// <summary>
        /// Is it safe to attach to the wall
        /// </summary>
        private bool isWithinBounds()
        {
            // A zero UL corner means no surface is stored, so the answer is false. Otherwise the
            // position must lie inside the UL–BR rectangle on the plane's two axes, with Y between
            // BR.Y below and UL.Y above. An X-facing normal checks Z and Y, a Y-facing one only X,
            // and a Z-facing one X and Y.
            if (climbingUL == Vector3.Zero || climbingUL == Vector3.Zero)
                return false;

            //z-plane
            if (climbingNormal.X != 0.0f)
            {
                if (position.Z < climbingUL.Z ||
                    position.Z > climbingBR.Z)
                    return false;

                if (position.Y > climbingUL.Y ||
                    position.Y < climbingBR.Y)
                    return false;

                if (position.Z < climbingUL.Z ||
                    position.Z > climbingBR.Z)
                    return false;
            }
            //x-plane
            else if (climbingNormal.Y != 0.0f)
            {
                if (position.X < climbingUL.X ||
                    position.X > climbingBR.X)
                    return false;
            }
            //y-plane
            else if (climbingNormal.Z != 0.0f)
            {
                if (position.X < climbingUL.X ||
                    position.X > climbingBR.X)
                    return false;

                if (position.Y > climbingUL.Y ||
                    position.Y < climbingBR.Y)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Turn towards a point
        /// </summary>
        /// <param name="position"></param>
        /// <param name="faceThis"></param>
        /// <param name="currentAngle"></param>
        /// <param name="turnSpeed"></param>
        /// <returns></returns>
        private float TurnToFace(Vector3 position, Vector3 faceThis, float currentAngle, float turnSpeed)
        {
            // Angles use atan2(z, -x): a target straight along +Z gives Pi/2 and one along -X
            // gives 0. The wrapped difference is clamped to ±turnSpeed, so with a current angle of
            // 0, a desired 3.0 and turnSpeed 0.05 the result is 0.05. Callers pass 0.003 × elapsed
            // × RandomNormal, that is 0.048 × RandomNormal at 16 ms.
            float x = faceThis.X - position.X;
            float z = faceThis.Z - position.Z;

            // Find the absolute angle to the target ...
            float desiredAngle = (float)Math.Atan2(z, -x);
            if ( Escaping == true )
                desiredAngle = (float)Math.Atan2(z, x);

            // Find the difference between your current angle and the desired angle
            //  Wrap the difference - our turn should not be greater than 180 degrees...
            float difference = WrapAngle(desiredAngle - currentAngle);

            // Clamp the difference between -turnSpeed and turnSpeed so we don't turn too fast or slow
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            // Return a new angle turned towards the target
            return WrapAngle(currentAngle + difference);
        }

        /// <summary>
        /// Keeps an angle between negative PI and positive PI
        /// </summary>
        /// <param name="radians"></param>
        private static float WrapAngle(float radians)
        {
            // Adds or subtracts whole turns until the value lies in -Pi..Pi; 4.0 becomes about
            // -2.28. A NaN fails both comparisons and comes back unchanged.
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }

        /// <summary>
        /// Check for collision forces for app of physics
        /// </summary>
        private bool CollisionForces(out Vector3 forces)
        {
            // look for other swarms
            if ( canDig == false )
                forces = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.LookForCollisions( position, collisionRadius * scale.X );
            else
            {
                // Non-diggers look for neighbours within collisionRadius × scale.X. Diggers get no
                // push while attacking; otherwise they look within 100, with the vertical part
                // cleared.
                if ( thinking == Thinking.Attacking )
                    forces = Vector3.Zero;
                else
                forces = SwarmGame.CurrentGameLevel.SwarmManager.swarmGroups.LookForCollisions( position, 100.0f );

                forces.Y = 0.0f;
            }

            // Every push is scaled by 1.25 before Update uses it.
            forces = forces * 1.25f;

            rayDir = Vector3.Normalize( orientation.Down + orientation.Backward );

            // This local flag is separate from the climbing field and tells GetSurfaceNormal
            // whether the creature is already climbing; orientation goes in by ref, so the call
            // can change it.
            bool climbing = false;
            if ( thinking == Thinking.ClimbingUp )
                climbing = true;

            // look for AI
            bool collide = SwarmGame.BuildingsAI.GetSurfaceNormal( climbing, ref orientation, position, collisionRadius, 
                out testClimbingNormal, 
                out testClimbingUL, 
                out testClimbingBR, 
                out testIntersect);

            // check if this bugger
            if (canClimb == true && testClimbingNormal != Vector3.Zero &&
                testIntersect < collisionRadius )
            {
                // check level limit
                if ( System.Math.Abs( testPos.X ) < 2230.0f &&
                     System.Math.Abs( testPos.Z ) < 1800.0f )
                {    
                    // A climber within collisionRadius of a surface attaches and enters ClimbingUp
                    // only if the candidate position left by Update is inside |X| < 2230 and |Z| <
                    // 1800. These limits are tighter than the movement clamp of 2240 and 1810.
                    // Outside them the stored surface is cleared and any climb ends in Wandering.
                    climbingNormal = testClimbingNormal;
                    climbingUL = testClimbingUL;
                    climbingBR = testClimbingBR;
                    thinking = Thinking.ClimbingUp;
                    isAttached = true;
                }
                else
                {
                    climbingNormal = Vector3.Zero;
                    climbingUL = Vector3.Zero;
                    climbingBR = Vector3.Zero;
                    isAttached = false;

                    if (thinking == Thinking.ClimbingUp)
                        thinking = Thinking.Wandering;
                }
            }
            else if ( climbing == true && collide == false )
                this.bCollide = collide;

            // bCollide always ends as this pass's surface result, whatever the branch above did.
            bCollide = collide;

            // Diggers end with no push, which keeps the forces term of Update's digger step at
            // zero.
            if ( canDig == true )
                forces = Vector3.Zero;

            // The return value says only whether a building surface was hit; the bug-to-bug push
            // comes back through forces.
            return collide;
        }

        /// <summary>
        /// Convert Cartesian coords to spatial hash table
        /// </summary>
        /// <param name="pos">cartesian coords</param>
        /// <returns>hash coords</returns>
        Vector3 ConvertPoints(Vector3 pos)
        {

             // Maps a position to a cell of a 60 × 60 grid of 100-unit cells centred on the
             // origin, clamping to 0..59 and always using 0 for Y. X = -150 gives floor(-1.5) + 30
             // = 28, Z = 250 gives 32, and X = 5000 clamps to 59.
             Vector3 testGroup = Vector3.Zero;
             testGroup.X = (int)Math.Floor(pos.X / 100) + 30;

             if (testGroup.X < 0)
                 testGroup.X = 0;
             else if (testGroup.X > 59)
                 testGroup.X = 59;

             testGroup.Y = 0;
             testGroup.Z = (int)Math.Floor(pos.Z / 100) + 30;

             if (testGroup.Z < 0)
                 testGroup.Z = 0;
             else if (testGroup.Z > 59)
                 testGroup.Z = 59;

             return testGroup;
        }

        /// <summary>
        /// Check to see if the player is attacking
        /// </summary>
        bool IsPlayerAttacking()
        {
            // The player counts as attacking when one step along WalkingDirection would bring them
            // closer and FiringDirection is non-zero. A creature at the origin with the player at
            // (10, 0, 0) walking (-1, 0, 0) sees the distance shrink from 10 to 9.
            float distance = playerDistance;
            float futureDistance = Vector3.Distance(position, playerPosition + SwarmGame.WalkingDirection);

            if (distance > futureDistance && SwarmGame.FiringDirection != Vector3.Zero)
                underAttack = true;
            else
                underAttack = false;

            return underAttack;
        }
    }
}
