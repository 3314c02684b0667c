/*
 * Builds and runs one group of identical enemy units. The constructor copies a GameSwarmSpec.
 * Initialize then loads one instanced model per animation frame for each of six animation kinds
 * and scatters NumSwarm SwarmEntity objects around Position. UpdateAI advances each entity's AI
 * and hands entities with DeathBy 2 or 3 to the Dismemberment and Desintigration effects, OnUpdate
 * turns flags raised by the AI into positional sounds, camera tremble and pad vibration, and
 * OnDraw2 batches entities by animation state and frame into instanced draws. Before Initialize
 * the caller must set the placement and per-unit fields the spec does not supply, and Initialize
 * must run before any update or draw, because those index the lists it fills.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SwarmData;
using SwarmData.Render;
using SwarmData.Camera;
using SwarmData.Input;
using SwarmData.Collision;
using SwarmData.Helper;

namespace Swarm
{
    /// <summary>
    /// Holds the spec values, the per-frame model lists and the shared audio cues for one swarm;
    /// Initialize gives each SwarmEntity its own copies of the tuning values.
    /// </summary>
    public class EnemySwarm
    {
        /// <summary>
        /// Copied into every entity's SwarmID by Initialize, so set it before that call.
        /// </summary>
        public int SwarmID;

        /// <summary>
        /// Centre of the spawn area: Initialize offsets sampled X and Z from it and raises low
        /// fliers by its Y. The spec does not set it, so the caller must do so before Initialize.
        /// </summary>
        public Vector3 Position = Vector3.Zero;
        public float DistanceToActivate;

        /// <summary>
        /// Scales the random X and Z spawn offsets; with 0, every candidate takes exactly
        /// Position.X and Position.Z.
        /// </summary>
        public float SpawnRadius = 0;
        public float SwarmRadius;

        /// <summary>
        /// Number of entities Initialize creates; not supplied by the spec.
        /// </summary>
        public int NumSwarm;

        public float AttackRadius = 0;
        public float InterestRadius = 0;

        public float MaxTurningSpeed = 0;
        public float HitRadius = 0;

        /// <summary>
        /// Loaded into NormalMap at the end of Initialize when not empty, and also handed to the
        /// Dismemberment constructor.
        /// </summary>
        public string NormalMapName;
        public Texture2D NormalMap;

        UnitTypeId UnitType;
        UnitClassId UnitClass;

        public Vector3 ModelRotation = Vector3.Zero;
        /// <summary>
        /// Per-axis scale given to every entity. It also multiplies the collision box and its
        /// offset, and its Y part multiplies the collision radius, so at the default of zero the
        /// box collapses to a point and the radius becomes 0.
        /// </summary>
        public Vector3 Scale = Vector3.Zero;

        /// <summary>
        /// Base content names: Initialize appends the 1-based frame number, so a base of "Walk"
        /// with three walking animations loads Walk1, Walk2 and Walk3.
        /// </summary>
        string ModelFilePathStill = string.Empty;
        string ModelFilePathWalking = string.Empty;
        string ModelFilePathClimbUp = string.Empty;
        string ModelFilePathClimbDown = string.Empty;
        string ModelFilePathAttack = string.Empty;
        string ModelFilePathDeath = string.Empty;

        /// <summary>
        /// Frame counts per animation kind, copied from the spec; each sets how many models
        /// Initialize loads and how many counters it adds to the matching NumXInFrame list.
        /// </summary>
        public int NumStillAnimations = 0;
        public int NumWalkingAnimations = 0;
        public int NumClimbUpAnimations = 0;
        public int NumClimbDownAnimations = 0;
        public int NumAttackAnimations = 0;
        public int NumDeathAnimations = 0;

        // Spacial awareness.
        public float NoInterestMaxSpeed = 0;
        public float InterestMaxSpeed = 0;
        public float AttackMaxSpeed = 0;
        public bool AttacksOtherSwarms = false;

        /// <summary>
        /// Unscaled radius; Initialize multiplies it by Scale.Y both for the spawn collision test
        /// and for the radius stored on each entity.
        /// </summary>
        public float CollisionRadius = 0;
        public float VelocityFactor;
        public float MaxHeight = 0;

        /// <summary>
        /// Per-axis half extents and offset of each entity's box before scaling; see the box
        /// transform in Initialize.
        /// </summary>
        public Vector3 CollisionBox = Vector3.Zero;
        public Vector3 CollisionBoxOffset = Vector3.Zero;
        public Vector3 ModelOffset = Vector3.Zero;

        /// <summary>
        /// Swarm-level flag; the draw paths here check each entity's own Visible instead.
        /// </summary>
        public bool Visible = false;
        public float Friction;

        /// <summary>
        /// Copied to every entity together with AnimationFactor and VelocityFactor; none of the
        /// three comes from the spec.
        /// </summary>
        public int HitsToKill = 1;
        public float AnimationFactor = 1f;

        /// <summary>
        /// Filled once by Initialize; nothing here removes an entity, so dead ones stay in the list
        /// and are handled through their flags.
        /// </summary>
        public List<SwarmEntity> Entities = new List<SwarmEntity>();
        /// <summary>
        /// One instanced model per animation frame, indexed by an entity's AnimationFrame; the draw
        /// paths here read only the still, walking, attack and death lists.
        /// </summary>
        List<InstancedModel> instancedModelStill = new List<InstancedModel>();
        List<InstancedModel> instancedModelWalking = new List<InstancedModel>();
        List<InstancedModel> instancedModelClimbUp = new List<InstancedModel>();
        List<InstancedModel> instancedModelClimbDown = new List<InstancedModel>();
        List<InstancedModel> instancedModelAttack = new List<InstancedModel>();
        List<InstancedModel> instancedModelDeath = new List<InstancedModel>();

        /// <summary>
        /// Scratch list of world matrices shared by OnDraw and CycleThroughAnimations; each batch
        /// clears it before filling, so its contents hold only until the next batch.
        /// </summary>
        RefMatrix instanceTransforms = new RefMatrix();

        /// <summary>
        /// One counter per animation frame, each started at 0 by Initialize alongside the model it
        /// matches.
        /// </summary>
        public List<int> NumStillInFrame = new List<int>();
        public List<int> NumWalkingInFrame = new List<int>();
        public List<int> NumClimbingUpInFrame = new List<int>();
        public List<int> NumClimbingDownInFrame = new List<int>();
        public List<int> NumAttackingInFrame = new List<int>();
        public List<int> NumDyingInFrame = new List<int>();

        /// <summary>
        /// The constructor replaces the walking, attack and death values from the spec, while
        /// still, climb-up and climb-down keep these defaults.
        /// </summary>
        public float TimePerStillFrame = 0.1f;
        public float TimePerWalkingFrame = 0.002f;
        public float TimePerClimbUpFrame = 0.1f;
        public float TimePerClimbDownFrame = 0.1f;
        public float TimePerAttackFrame = 0.1f;
        public float TimePerDeathFrame = 0.1f;

        public bool CanClimb = true;
        /// <summary>
        /// Set by Initialize once every entity exists, just before the normal map is loaded.
        /// </summary>
        public bool InitComplete = false;
        public bool CanFly = false;

        /// <summary>
        /// Built in the constructor from the values Position and SwarmRadius hold at that moment.
        /// </summary>
        CollideSphere collide;

        /// <summary>
        /// Used only for the worm bounding-box wireframes in OnDraw.
        /// </summary>
        BasicEffect basicEffect;

        /// <summary>
        /// The swarm has one cue per sound kind: emitter with soundWalk carries the walk sound, and
        /// emitterRumble is shared by the rumble, fall and death sounds, so it ends at the last
        /// entity that triggered one of them.
        /// </summary>
        AudioEmitter emitter = new AudioEmitter();
        Cue soundWalk;
        AudioEmitter emitterWormAttack = new AudioEmitter();
        Cue wormAttack;
        AudioEmitter emitterRumble = new AudioEmitter();
        Cue wormRumble;
        AudioEmitter emitterEmerge = new AudioEmitter();
        Cue wormFall;
        Cue wormDie;

        string WalkSound = string.Empty;
        string AttackSound = string.Empty;
        string WoundedSound = string.Empty;
        string DeathSound = string.Empty;

        /// <summary>
        /// Receive entities with DeathBy 2 and 3 from UpdateAI and are drawn after the swarm in
        /// OnDraw2.
        /// </summary>
        public Dismemberment Dismemberment;
        public Desintigration Desintigration;

        /// <summary>
        /// Twenty heights copied from the spec and then onto each entity in Initialize.
        /// </summary>
        float DismemberHeight1 = 0;
        float DismemberHeight2 = 0;
        float DismemberHeight3 = 0;
        float DismemberHeight4 = 0;
        float DismemberHeight5 = 0;
        float DismemberHeight6 = 0;
        float DismemberHeight7 = 0;
        float DismemberHeight8 = 0;
        float DismemberHeight9 = 0;
        float DismemberHeight10 = 0;
        float DismemberHeight11 = 0;
        float DismemberHeight12 = 0;
        float DismemberHeight13 = 0;
        float DismemberHeight14 = 0;
        float DismemberHeight15 = 0;
        float DismemberHeight16 = 0;
        float DismemberHeight17 = 0;
        float DismemberHeight18 = 0;
        float DismemberHeight19 = 0;
        float DismemberHeight20 = 0;

        /// <summary>
        /// Copies model names, frame counts, sounds, speeds, collision shape, animation speeds,
        /// movement flags and dismember heights from the spec. Position, NumSwarm, SpawnRadius,
        /// Scale, HitRadius, ModelRotation, SwarmID and the per-unit factors are not in the spec
        /// and keep their defaults until the caller sets them.
        /// </summary>
        public EnemySwarm(ref GameSwarmSpec spec)
        {
            UnitType = spec.UnitType;
            UnitClass = spec.UnitClass;

            NumStillAnimations = spec.StillAnimations;
            NumWalkingAnimations = spec.WalkingAnimations;
            NumClimbUpAnimations = spec.ClimbUpAnimations;
            NumClimbDownAnimations = spec.ClimbDownAnimations;
            NumAttackAnimations = spec.AttackAnimations;
            NumDeathAnimations = spec.DeathAnimations;

            ModelFilePathStill = spec.ModelFilePathStill;
            ModelFilePathWalking = spec.ModelFilePathWalking;
            ModelFilePathClimbUp = spec.ModelFilePathClimbUp;
            ModelFilePathClimbDown = spec.ModelFilePathClimbDown;
            ModelFilePathAttack = spec.ModelFilePathAttack;
            ModelFilePathDeath = spec.ModelFilePathDeath;

            WalkSound = spec.WalkSound;
            AttackSound = spec.AttackSound;
            WoundedSound = spec.WoundedSound;
            DeathSound = spec.DeathSound;

            NoInterestMaxSpeed = spec.NoInterestMaxSpeed;
            InterestMaxSpeed = spec.InterestMaxSpeed;
            AttackMaxSpeed = spec.AttackMaxSpeed;
            AttacksOtherSwarms = spec.AttacksOtherSwarms;
            CollisionRadius = spec.CollisionRadius;
            CollisionBox = spec.CollisionBox;
            CollisionBoxOffset = spec.CollisionBoxOffset;
            ModelOffset = spec.ModelOffset;

            TimePerWalkingFrame = spec.AnimationSpeedWalk;
            TimePerAttackFrame = spec.AnimationSpeedAttack;
            TimePerDeathFrame = spec.AnimationSpeedDeath;

            CanFly = spec.CanFly;
            CanClimb = spec.CanClimb;
            MaxHeight = spec.MaxHeight;

            DismemberHeight1 = spec.DismemberHeight1;
            DismemberHeight2 = spec.DismemberHeight2;
            DismemberHeight3 = spec.DismemberHeight3;
            DismemberHeight4 = spec.DismemberHeight4;
            DismemberHeight5 = spec.DismemberHeight5;
            DismemberHeight6 = spec.DismemberHeight6;
            DismemberHeight7 = spec.DismemberHeight7;
            DismemberHeight8 = spec.DismemberHeight8;
            DismemberHeight9 = spec.DismemberHeight9;
            DismemberHeight10 = spec.DismemberHeight10;
            DismemberHeight11 = spec.DismemberHeight11;
            DismemberHeight12 = spec.DismemberHeight12;
            DismemberHeight13 = spec.DismemberHeight13;
            DismemberHeight14 = spec.DismemberHeight14;
            DismemberHeight15 = spec.DismemberHeight15;
            DismemberHeight16 = spec.DismemberHeight16;
            DismemberHeight17 = spec.DismemberHeight17;
            DismemberHeight18 = spec.DismemberHeight18;
            DismemberHeight19 = spec.DismemberHeight19;
            DismemberHeight20 = spec.DismemberHeight20;

            NormalMapName = spec.NormalMap;

            // Both effects are keyed by unit type, and the dismemberment effect also gets the
            // normal map name.
            Dismemberment = new Dismemberment(spec.UnitType, NormalMapName);
            Desintigration = new Desintigration(spec.UnitType);

            collide = new CollideSphere(Position, SwarmRadius);
        }

        /// <summary>
        /// Loads all models, builds NumSwarm entities and then loads the normal map; a second call
        /// appends another full set of models, counters and entities to the existing lists.
        /// </summary>
        public void Initialize()
        {
            GraphicsDevice device = SwarmData.FrameworkCore.Game.GraphicsDevice;

            basicEffect = new BasicEffect(device);
            
            // Each counter list and model list grow together, so index i in both refers to frame i
            // + 1 of the content name.
            for (int i = 0; i < NumStillAnimations; i++)
            {
                NumStillInFrame.Add(0);
                instancedModelStill.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathStill + (i + 1).ToString()));
            }

            for (int i = 0; i < NumWalkingAnimations; i++)
            {
                NumWalkingInFrame.Add(0);
                instancedModelWalking.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathWalking + (i + 1).ToString()));
            }

            for (int i = 0; i < NumClimbUpAnimations; i++)
            {
                NumClimbingUpInFrame.Add(0);
                instancedModelClimbUp.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathClimbUp + (i + 1).ToString()));
            }

            for (int i = 0; i < NumClimbDownAnimations; i++)
            {
                NumClimbingDownInFrame.Add(0);
                instancedModelClimbDown.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathClimbDown + (i + 1).ToString()));
            }

            for (int i = 0; i < NumAttackAnimations; i++)
            {
                NumAttackingInFrame.Add(0);
                instancedModelAttack.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathAttack + (i + 1).ToString()));
            }

            for (int i = 0; i < NumDeathAnimations; i++)
            {
                NumDyingInFrame.Add(0);
                instancedModelDeath.Add(SwarmData.FrameworkCore.ContentManager.Load<InstancedModel>(ModelFilePathDeath + (i + 1).ToString()));
            }

            // Switches every loaded model to the VFetchInstancing technique before any draw uses
            // it.
            for (int i = 0; i < NumAttackAnimations; i++)
            {
                instancedModelAttack[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            for (int i = 0; i < NumClimbDownAnimations; i++)
            {
                instancedModelClimbDown[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            for (int i = 0; i < NumClimbUpAnimations; i++)
            {
                instancedModelClimbUp[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            for (int i = 0; i < NumDeathAnimations; i++)
            {
                instancedModelDeath[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            for (int i = 0; i < NumStillAnimations; i++)
            {
                instancedModelStill[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            for (int i = 0; i < NumWalkingAnimations; i++)
            {
                instancedModelWalking[i].SetInstancingTechnique(InstancingTechnique.VFetchInstancing);
            }

            // Staggers starting frames across entities; see the wrap at the end of the loop.
            int frame = 0;

            // Each entity is placed by rejection: a candidate is drawn, and the loop repeats until
            // the building test accepts it and it lies at least 150 units from the world origin.
            for (int i = 0; i < NumSwarm; i++)
            {
                Vector3 spawnPosition = Vector3.Zero;
                SwarmEntity entity = new SwarmEntity();

                bool goodSpawnPosition = false;

                while (goodSpawnPosition == false)
                {
                    spawnPosition.X = HelperMath.RandomNormal2() * SpawnRadius + Position.X;
                    // Height uses a fixed spread of 100 around Position.Y rather than SpawnRadius,
                    // and a negative result is mirrored to positive before the per-type rules
                    // below.
                    spawnPosition.Y = HelperMath.RandomNormal2() * 100f + Position.Y;
                    spawnPosition.Z = HelperMath.RandomNormal2() * SpawnRadius + Position.Z;
                    if (spawnPosition.Y < 0)
                    {
                        spawnPosition.Y = -spawnPosition.Y;
                    }

                    // Ground units are pinned to Y = 0 on levels below 16 and keep the sampled
                    // height from level 16 on. A flier sampled below Position.Y is raised by
                    // Position.Y, so with Position.Y = 50 a sample of 20 becomes 70.
                    if (!CanFly && SwarmGame.CurrentLevel < 16)
                    {
                        spawnPosition.Y = 0;
                    }
                    else if (CanFly)
                    {
                        if (spawnPosition.Y < Position.Y)
                        {
                            spawnPosition.Y += Position.Y;
                        }
                    }

                    // Overrides every earlier height rule, so worms always start at -300, below
                    // the Y = 0 plane that ground units use.
                    if (UnitType == UnitTypeId.Worm)
                    {
                        spawnPosition.Y = -300;
                    }

                    // The test uses the scaled collision radius, the same value later stored on
                    // the entity.
                    goodSpawnPosition = SwarmGame.Buildings.CollisionTest(spawnPosition, CollisionRadius * Scale.Y);
                    if (Vector3.Distance(spawnPosition, Vector3.Zero) < 150)
                    {
                        goodSpawnPosition = false;
                    }
                }

                // Every entity starts in the Still state.
                entity.AnimationState = SwarmEntityState.Still;
                entity.Position = spawnPosition;
                entity.Scale = Scale;
                entity.HitRadius = HitRadius;
                entity.CollisionRadius = CollisionRadius;

                // The box starts as the cube from -1 to 1. It is scaled per axis by Scale *
                // CollisionBox, then moved to Scale * CollisionBoxOffset + spawnPosition. With
                // Scale (2,2,2), CollisionBox (1,0.5,1) and a zero offset, it spans 4 by 2 by 4
                // around the spawn point.
                Vector3 boundMin = new Vector3(-1, -1, -1);
                Vector3 boundMax = new Vector3(1, 1, 1);
                entity.CollisionRadius = CollisionRadius;
                entity.BoundingBox = new CollideBox(boundMin, boundMax);
                entity.BoundingBox.Transform(Matrix.CreateScale(Scale * CollisionBox) * Matrix.CreateTranslation(Scale * CollisionBoxOffset + spawnPosition));
                entity.SwarmID = SwarmID;
                entity.Type = UnitType;
                entity.WanderDirection = HelperMath.RandomVector2();
                entity.TimeInDirection = 0f;

                entity.entityAI.InitialRotation = ModelRotation;
                entity.HitsToKill = HitsToKill;
                entity.AnimationFactor = AnimationFactor;
                entity.VelocityFactor = VelocityFactor;
                // Runs after both earlier assignments of CollisionRadius, so the entity ends with
                // the scaled value.
                entity.CollisionRadius *= Scale.Y;
                entity.ModelOffset = ModelOffset;
                entity.CanFly = CanFly;
                entity.CanClimb = CanClimb;
                entity.MaxHeight = MaxHeight;

                entity.DismemberHeight1 = DismemberHeight1;
                entity.DismemberHeight2 = DismemberHeight2;
                entity.DismemberHeight3 = DismemberHeight3;
                entity.DismemberHeight4 = DismemberHeight4;
                entity.DismemberHeight5 = DismemberHeight5;
                entity.DismemberHeight6 = DismemberHeight6;
                entity.DismemberHeight7 = DismemberHeight7;
                entity.DismemberHeight8 = DismemberHeight8;
                entity.DismemberHeight9 = DismemberHeight9;
                entity.DismemberHeight10 = DismemberHeight10;
                entity.DismemberHeight11 = DismemberHeight11;
                entity.DismemberHeight12 = DismemberHeight12;
                entity.DismemberHeight13 = DismemberHeight13;
                entity.DismemberHeight14 = DismemberHeight14;
                entity.DismemberHeight15 = DismemberHeight15;
                entity.DismemberHeight16 = DismemberHeight16;
                entity.DismemberHeight17 = DismemberHeight17;
                entity.DismemberHeight18 = DismemberHeight18;
                entity.DismemberHeight19 = DismemberHeight19;
                entity.DismemberHeight20 = DismemberHeight20;

                // Runs after every field above is set, so whatever SwarmEntity.Initialize reads is
                // already final.
                entity.Initialize();

                Entities.Add(entity);

                // The counter rises before it is stored. With three walking animations the
                // entities get frames 1, 2, 0, 1, 2, 0 in order; with one, every entity gets 0.
                // The wrap follows the walking frame count.
                frame++;
                if (frame == NumWalkingAnimations)
                {
                    frame = 0;
                }
                entity.AnimationFrame = frame;
            }

            InitComplete = true;

            // An empty name leaves NormalMap null, which selects the plain draw overload in
            // CycleThroughAnimations.
            if (NormalMapName != string.Empty)
            {
                NormalMap = SwarmData.FrameworkCore.ContentManager.Load<Texture2D>(NormalMapName);
            }
        }

        /// <summary>
        /// Empties only the six model lists; the counts, per-frame counters, entities and normal
        /// map remain. CycleThroughAnimations loops by list size, so it draws nothing afterwards
        /// until another Initialize refills the lists.
        /// </summary>
        public void UnloadContent()
        {
            instancedModelWalking.Clear();
            instancedModelClimbUp.Clear();
            instancedModelClimbDown.Clear();
            instancedModelAttack.Clear();
            instancedModelDeath.Clear();
            instancedModelStill.Clear();
        }

        /// <summary>
        /// Handles death hand-off and AI for every non-null entity and returns how many are not
        /// dead; entities skipped by pause are still counted.
        /// </summary>
        public int UpdateAI(float elapsedTime)
        {
            int numAlive = 0;

            // Player state is read once, so every entity in this call sees the same values.
            Vector3 playerPosition = SwarmGame.PlayerPosition;
            Vector3 playerVelocity = SwarmGame.PlayerVelocity;
            float playerRotation = SwarmGame.PlayerRotation;

            for (int i = 0; i < Entities.Count; i++)
            {
                SwarmEntity swarm = Entities[i];
                if (swarm != null)
                {
                    if (swarm.IsDead == true)
                    {
                        // DeathBy 2 sends the entity once to the dismemberment effect and DeathBy
                        // 3 once to the disintegration effect. The Dimembered and Desintigrated
                        // flags stop a second hand-off on later calls, and any other DeathBy value
                        // gets no hand-off here.
                        if (swarm.Dimembered == false && swarm.DeathBy == 2)
                        {
                            // A dying worm clears both its own attack flag and the game-wide one.
                            if (swarm.Type == UnitTypeId.Worm)
                            {
                                swarm.entityAI.wormAttacking = false;
                                SwarmGame.WormAttacking = false;
                            }
                            swarm.AnimationFrame = 0;
                            swarm.AnimationState = SwarmEntityState.Death;
                            // Hiding it skips the AI block below for this entity and keeps its
                            // model out of the Death batch in CycleThroughAnimations, so only the
                            // effect draws it.
                            swarm.Visible = false;
                            swarm.Dimembered = true;
                            Dismemberment.Add(ref swarm);
                        }
                        else if (swarm.Desintigrated == false && swarm.DeathBy == 3)
                        {
                            if (swarm.Type == UnitTypeId.Worm)
                            {
                                swarm.entityAI.wormAttacking = false;
                                SwarmGame.WormAttacking = false;
                            }
                            swarm.AnimationFrame = 0;
                            swarm.AnimationState = SwarmEntityState.Death;
                            swarm.Visible = false;
                            swarm.Desintigrated = true;
                            Desintigration.Add(ref swarm);
                        }
                    }
                    // AI runs only for visible entities while neither pause flag is set; the
                    // entity's state then follows the AI's choice, which decides its draw batch.
                    if (swarm.Visible == true && SwarmGame.PauseGame == false && SwarmGame.PauseGame2 == false)
                    {
                        swarm.entityAI.Update(elapsedTime, playerPosition, playerVelocity, playerRotation);
                        swarm.AnimationState = swarm.entityAI.Animation;
                    }
                    if (swarm.IsDead == false)
                    {
                        numAlive += 1;
                    }
                }
            }
            return numAlive;
        }

        /// <summary>
        /// Turns AI flags into sounds and feedback. Each flag is cleared as it is handled, so a
        /// raised event plays at most once.
        /// </summary>
        public void OnUpdate(GameTime gameTime)
        {
            Vector3 cameraPosition = SwarmData.FrameworkCore.CurrentCamera.FirstCamera.Position;
            ViewCamera viewCamera = SwarmData.FrameworkCore.CurrentCamera;
            FollowCamera followCamera = null;
            // Exact type comparison, so a camera type derived from FollowCamera is not picked up.
            // Tremble is reset to zero on every call and raised only in a call that starts a new
            // worm attack cue.
            if (viewCamera.FirstCamera.GetType() == typeof(FollowCamera))
            {
                followCamera = viewCamera.GetCamera(0) as FollowCamera;
                followCamera.SetTremble(0, 0);
            }
            
            // The input component for the pad in SwarmGame.GamePadUsed is fetched once per call.
            InputComponent inputManager = SwarmData.FrameworkCore.InputManager.GetInputComponent(SwarmGame.GamePadUsed);
            for (int i = 0; i < Entities.Count; i++)
            {
                SwarmEntity s = Entities[i];

                // Death-scream and ground-hit flags are handled before the IsDead check, so they
                // still play for dead entities.
                if (s.entityAI.MakeBugDeathScream)
                {
                    emitterRumble.Position = s.Position;
                    wormDie = GameSound.Play3D(SoundTrack.RoachDie, emitterRumble);
                    s.entityAI.MakeBugDeathScream = false;
                }

                if (s.entityAI.MakeBugHitGround)
                {
                    emitterRumble.Position = s.Position;
                    wormFall = GameSound.Play3D(SoundTrack.WormFall, emitterRumble);
                    s.entityAI.MakeBugHitGround = false;
                }
               
                if (s.IsDead == false)
                {
                    // An approaching worm closer than 200 to an obstacle starts a rumble only when
                    // no rumble cue exists or the last one has stopped, so all worms in the swarm
                    // share one rumble.
                    if (s.Type == UnitTypeId.Worm && s.entityAI.thinking == SwarmAI.Thinking.Approaching)
                    {
                        if (s.DistanceToObstacle < 200)
                        {
                            if (wormRumble == null || wormRumble.IsStopped)
                            {
                                emitterRumble.Position = s.Position;
                                wormRumble = GameSound.Play3D(SoundTrack.WormRumble, emitterRumble);
                            }
                        }
                    }

                   
                    // The flag is cleared for every unit type, but only worms make a sound; while
                    // the worm attack cue is still playing, a new scream is dropped and not
                    // queued.
                    if (s.entityAI.MakeBugScream)
                    {
                        s.entityAI.MakeBugScream = false;
                        switch (s.Type)
                        {
                            case UnitTypeId.Worm:
                                if (wormAttack == null || wormAttack.IsStopped)
                                {
                                    emitterWormAttack.Position = s.Position;
                                    wormAttack = GameSound.Play3D(SoundTrack.WormAttack, emitterWormAttack);
                                    s.HasScreamed = false;
                                    if (followCamera != null)
                                    {
                                        followCamera.SetTremble(.5f, .5f);
                                    }
                                    inputManager.SetGamePadVibration(.5f, .8f, .8f);
                                }

                                break;
                        }
                    }

                    // Each living entity within 150 of the first camera moves the walk emitter to
                    // itself, so with several in range the emitter ends on the last one in list
                    // order. A new walk cue starts only when none is playing, and the swarm's unit
                    // type picks the track.
                    if (Vector3.Distance(cameraPosition, s.Position) < 150)
                    {
                        emitter.Position = s.Position;

                        if (soundWalk == null || soundWalk.IsPlaying == false)
                        {
                            if (UnitType == UnitTypeId.Ant || UnitType == UnitTypeId.Roach || UnitType == UnitTypeId.Spider)
                            {
                                soundWalk = GameSound.Play3D(SoundTrack.BugWalk, emitter);
                            }
                            else if (UnitType == UnitTypeId.Wasp)
                            {
                                soundWalk = GameSound.Play3D(SoundTrack.WaspFly, emitter);
                            }
                            else if (UnitType == UnitTypeId.Worm)
                            {
                                soundWalk = GameSound.Play3D(SoundTrack.WormRumble, emitter);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one prepared batch: the World matrix of each of the first NumUsed slots with
        /// Transparency above 0 goes into a single instanced draw of the model picked by State and
        /// FrameNumber. Climb states match no case and draw nothing.
        /// </summary>
        public void OnDraw(ref SwarmDraw swarmDraw, RenderTracer renderTracer)
        {
            instanceTransforms.instanceTransforms.Clear();
            for (int i = 0; i < swarmDraw.NumUsed; i++)
            {
                if (swarmDraw.Transparency[i] > 0)
                {
                    instanceTransforms.instanceTransforms.Add(swarmDraw.World[i]);
                }
            }

            switch (swarmDraw.State)
            {
                case SwarmEntityState.Still:
                    instancedModelStill[swarmDraw.FrameNumber].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    break;
                case SwarmEntityState.Walk:
                    instancedModelWalking[swarmDraw.FrameNumber].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    break;
                case SwarmEntityState.Attack:
                    instancedModelAttack[swarmDraw.FrameNumber].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    break;
                case SwarmEntityState.Death:
                    instancedModelDeath[swarmDraw.FrameNumber].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    break;
            }

            // Worm swarms also get a red wireframe of every entity's bounding box, visible or not,
            // drawn with basicEffect.
            if (UnitType == UnitTypeId.Worm)
            {
                VertexPositionColor[] WVertices = new VertexPositionColor[8];
                DynamicIndexBuffer ib = new DynamicIndexBuffer(renderTracer.Device, IndexElementSize.SixteenBits, 24, BufferUsage.WriteOnly);

                // A vertex index encodes its corner: bit 0 set means max X, bit 1 max Y and bit 2
                // min Z. The first eight indices ring the max-Z face, the next eight the min-Z
                // face, and the last eight join matching corners, which gives 12 lines.
                short[] ibData = new short[24] { 
                0, 2, 
                    2, 3, 
                    3, 1, 
                    1, 0,  
                    4, 6, 
                    6, 7, 
                    7, 5, 
                    5, 4,   
                    0, 4, 
                    1, 5,  
                    2, 6,  
                    3, 7  };

                WVertices[0].Color = Color.Red;
                WVertices[1].Color = Color.Red;
                WVertices[2].Color = Color.Red;
                WVertices[3].Color = Color.Red;
                WVertices[4].Color = Color.Red;
                WVertices[5].Color = Color.Red;
                WVertices[6].Color = Color.Red;
                WVertices[7].Color = Color.Red;

                basicEffect.View = renderTracer.View;
                basicEffect.Projection = renderTracer.Projection;
                basicEffect.LightingEnabled = false;

                foreach (SwarmEntity s in Entities)
                {
                    Vector3 min = s.BoundingBox.BoundingBox.Min;
                    Vector3 max = s.BoundingBox.BoundingBox.Max;

                    WVertices[0].Position = new Vector3(min.X, min.Y, max.Z);
                    WVertices[1].Position = new Vector3(max.X, min.Y, max.Z);
                    WVertices[2].Position = new Vector3(min.X, max.Y, max.Z);
                    WVertices[3].Position = new Vector3(max.X, max.Y, max.Z);
                    WVertices[4].Position = new Vector3(min.X, min.Y, min.Z);
                    WVertices[5].Position = new Vector3(max.X, min.Y, min.Z);
                    WVertices[6].Position = new Vector3(min.X, max.Y, min.Z);
                    WVertices[7].Position = new Vector3(max.X, max.Y, min.Z);

                    // Identity world because the box corners are used as world positions as they
                    // stand.
                    basicEffect.World = Matrix.Identity;

                    for (int j = 0; j < basicEffect.CurrentTechnique.Passes.Count; j++)
                    {
                        EffectPass pass = basicEffect.CurrentTechnique.Passes[j];
                        pass.Apply();

                        // 12 is the line count, half of the 24 indices.
                        renderTracer.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, WVertices, 0, WVertices.Length, ibData, 0, 12);
                    }
                }
            }
        }

        /// <summary>
        /// Main draw path: clears every entity's drawn mark, then runs CycleThroughAnimations until
        /// a pass marks nothing, every entity is counted or a pause flag is set. While paused,
        /// exactly one pass runs, because the condition is checked only after the first pass. The
        /// two death effects draw last.
        /// </summary>
        public void OnDraw2(RenderTracer renderTracer)
        {
           
            int numDrawn = 0;
            int drawnInCycle;
            for (int i = 0; i < Entities.Count; i++)
            {
                Entities[i].drawnThisCycle = false;
            }

            do
            {
                drawnInCycle = CycleThroughAnimations(renderTracer);
                numDrawn += drawnInCycle;
            } while (drawnInCycle > 0 && numDrawn < Entities.Count && SwarmGame.PauseGame == false && SwarmGame.PauseGame2 == false);

            Dismemberment.Draw(renderTracer);
            Desintigration.Draw(renderTracer);
        }

        /// <summary>
        /// One pass over the still, walking, attack and death lists. For each frame index i it
        /// gathers every unmarked entity whose state and AnimationFrame match, marks and counts it,
        /// and draws the gathered matrices as one instanced call. Returns how many entities it
        /// marked, including hidden ones that added no matrix. Entities in climb states, or with a
        /// frame beyond a list's end, are never marked.
        /// </summary>
        private int CycleThroughAnimations(RenderTracer renderTracer)
        {
            int numDrawn = 0;
            for (int i = 0; i < instancedModelStill.Count; i++)
            {
                
                instanceTransforms.instanceTransforms.Clear();

                for (int j = 0; j < Entities.Count; j++)
                {
                    // Hidden still entities are marked and counted but add no matrix.
                    if (Entities[j].drawnThisCycle == false && Entities[j].AnimationState == SwarmEntityState.Still && Entities[j].AnimationFrame == i)
                    {
                        if (Entities[j].Visible)
                        {
                            instanceTransforms.instanceTransforms.Add(Entities[j].World);
                        }
                        Entities[j].drawnThisCycle = true;
                        numDrawn++;
                    }
                }

                // Frames with no gathered matrices issue no draw call.
                if (instanceTransforms.instanceTransforms.Count > 0)
                {
                    if (NormalMap != null)
                    {
                        instancedModelStill[i].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
                    }
                    else
                    {
                        instancedModelStill[i].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    }
                }
            }

            // Walking and attacking entities are added whatever their Visible flag.
            for (int i = 0; i < instancedModelWalking.Count; i++)
            {
                instanceTransforms.instanceTransforms.Clear();

                for (int j = 0; j < Entities.Count; j++)
                {
                    if (Entities[j].drawnThisCycle == false && Entities[j].AnimationState == SwarmEntityState.Walk && Entities[j].AnimationFrame == i)
                    {
                        instanceTransforms.instanceTransforms.Add(Entities[j].World);
                        Entities[j].drawnThisCycle = true;
                        numDrawn++;
                    }
                }

                if (instanceTransforms.instanceTransforms.Count > 0)
                {
                    if (NormalMap != null)
                    {
                        instancedModelWalking[i].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
                    }
                    else
                    {
                        instancedModelWalking[i].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    }
                }
            }

            for (int i = 0; i < instancedModelAttack.Count; i++)
            {
                instanceTransforms.instanceTransforms.Clear();

                for (int j = 0; j < Entities.Count; j++)
                {
                    if (Entities[j].drawnThisCycle == false && Entities[j].AnimationState == SwarmEntityState.Attack && Entities[j].AnimationFrame == i)
                    {
                        instanceTransforms.instanceTransforms.Add(Entities[j].World);
                        Entities[j].drawnThisCycle = true;
                        numDrawn++;
                    }
                }

                if (instanceTransforms.instanceTransforms.Count > 0)
                {
                    if (NormalMap != null)
                    {
                        instancedModelAttack[i].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
                    }
                    else
                    {
                        instancedModelAttack[i].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    }
                }
            }

            for (int i = 0; i < instancedModelDeath.Count; i++)
            {
                instanceTransforms.instanceTransforms.Clear();

                for (int j = 0; j < Entities.Count; j++)
                {
                    // Only visible dying entities add a matrix; those hidden by UpdateAI after
                    // hand-off are marked without one, leaving their effect to draw them.
                    if (Entities[j].drawnThisCycle == false && Entities[j].AnimationState == SwarmEntityState.Death && Entities[j].AnimationFrame == i)
                    {
                        if (Entities[j].Visible)
                        {
                            instanceTransforms.instanceTransforms.Add(Entities[j].World);
                            Entities[j].drawnThisCycle = true;
                        }
                        else
                        {
                            Entities[j].drawnThisCycle = true;
                        }
                        numDrawn++;
                    }
                }

                if (instanceTransforms.instanceTransforms.Count > 0)
                {
                    if (NormalMap != null)
                    {
                        instancedModelDeath[i].DrawInstances(ref instanceTransforms, ref NormalMap, renderTracer.View, renderTracer.Projection);
                    }
                    else
                    {
                        instancedModelDeath[i].DrawInstances(ref instanceTransforms, renderTracer.View, renderTracer.Projection);
                    }
                }
            }

            return numDrawn;
        }
    }
}
