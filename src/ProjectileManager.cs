/*
 * Keeps a reusable list of projectiles of several weapon types. Each frame it moves them, applies
 * their damage to the swarm, and draws them with one loaded model per type plus six shared
 * particle systems. AddProjectile first looks for an inactive projectile to reuse and only appends
 * a new one when none is free; it then sets the world matrix, energy, range and trail emitter by
 * type. Update moves each active projectile, runs its type's behaviour and deactivates it once it
 * is MaxDistanceTravel from StartPosition. Draw renders the particle systems and then every active
 * projectile with the model of its type. Both Update and Draw do nothing while SwarmGame.PauseGame
 * is true.
 */
using System;
using System.Collections.Generic;
using SwarmData;
using SwarmData.Collision;
using SwarmData.Render;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;


namespace Swarm
{
    /// <summary>
    /// ProjectileManager manages active projectiles in game.
    /// </summary>
    public class ProjectileManager : GameSceneNode
    {
        /// <summary>
        /// Emission rate shared by the missile trail emitter and the BugSpray flame emitter.
        /// </summary>
        const float trailParticlesPerSecond = 2000;
        const int numExplosionParticles = 30;
        /// <summary>
        /// Number of smoke particles added at the impact point each time a missile explodes.
        /// </summary>
        const int numExplosionSmokeParticles = 50;
        const float projectileLifespan = 1.5f;   // How long the projectiles should last.
        const float sidewaysVelocityRange = 60;  // Random sideways velocity range.
        const float verticalVelocityRange = 40;  // Random vertical velocity range.
        const float gravity = 15f;  // Downward gravity constant for the emitted trail particles.


        /// <summary>
        /// Holds the cue from the most recent missile explosion sound; each impact overwrites it.
        /// </summary>
        Cue soundProjectileImpact;

        // Array of model objects that represent the various weapon/enemy/target models in the game.
        List<ProjetileObject> objects = new List<ProjetileObject>();

        // People like to throw lots of different kinds of things at guys.
        List<Projectile> projectiles = new List<Projectile>();

        // Particle Systems that are used for projectile system.
        ParticleSystem explosionParticles;
        ParticleSystem explosionSmokeParticles;
        ParticleSystem projectileTrailParticles;
        ParticleSystem smokePlumeParticles;
        ParticleSystem fireParticles;
        ParticleSystem flameThrowerParticles;

        /// <summary>
        /// One emitter is reused for every 3D impact sound, so all four of its fields are set again
        /// before each play.
        /// </summary>
        AudioEmitter emitter = new AudioEmitter();

        /// <summary>
        /// Init is the only setup, so a constructed manager is ready for Update and Draw.
        /// </summary>
        public ProjectileManager()
            : base()

        {
            // Initialize the projectile manage object.
            Init();
            
        }

        /// <summary>
        /// A second call would append another set of model entries, and Draw would then draw each
        /// projectile once per matching entry. BugSpray gets no entry here, so it shows only as its
        /// flame trail.
        /// </summary>
        public void Init()
        {

            // Create the projectile object for all the projectile models.
            ProjetileObject po = new ProjetileObject();
            po.Type = ProjectileTypes.Missle;
            po.Model = FrameworkCore.ContentManager.Load<Model>("Models/Weapons/Missile");
            // Sized to one matrix per bone of the loaded model.
            po.Transforms = new Matrix[po.Model.Bones.Count];
            objects.Add(po);

           
            // Create the projectile object for the hammerhead projectile.
            po = new ProjetileObject();
            po.Type = ProjectileTypes.Hammerhead;
            po.Model = FrameworkCore.ContentManager.Load<Model>("Models/Weapons/Laserbeam");
            po.Transforms = new Matrix[po.Model.Bones.Count];
            objects.Add(po);

            // Create the projectile object for the raptor projectile.
            po = new ProjetileObject();
            po.Type = ProjectileTypes.Raptor;
            po.Model = FrameworkCore.ContentManager.Load<Model>("Models/Weapons/energyball");
            po.Transforms = new Matrix[po.Model.Bones.Count];
            objects.Add(po);



            explosionParticles = new ExplosionParticleSystem();
            explosionSmokeParticles = new ExplosionSmokeParticleSystem();
            projectileTrailParticles = new ProjectileTrailParticleSystem();
            smokePlumeParticles = new SmokePlumeParticleSystem();
            fireParticles = new FireParticleSystem();
            flameThrowerParticles = new FlameThrowerParticleSystem();

            // Each particle system is initialized before any of them loads its content.
            explosionParticles.Initialize();
            explosionSmokeParticles.Initialize();
            projectileTrailParticles.Initialize();
            smokePlumeParticles.Initialize();
            fireParticles.Initialize();
            flameThrowerParticles.Initialize();

            explosionParticles.LoadContent();
            explosionSmokeParticles.LoadContent();
            projectileTrailParticles.LoadContent();
            smokePlumeParticles.LoadContent();
            fireParticles.LoadContent();
            flameThrowerParticles.LoadContent();


            // Base class.
            base.Initialize();
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // The early return freezes projectiles and all particle effects together while paused.
            if (SwarmGame.PauseGame == true)
                return;

            // Loop through and update the projectiles
            for (int i = 0; i < projectiles.Count; i++)
            {
                // The loop runs by index and never adds or removes entries; inactive projectiles
                // stay in the list so AddProjectile can reuse them.
                Projectile p = projectiles[i];

                if (p.Active == true)
                {
                    // Update the projectile.

                    p.Position += p.Direction * p.Velocity * gameTime.ElapsedGameTime.Milliseconds / 100.0f;

                    // Do anything based on type of weapon.
                    switch (p.Type) {
                        case ProjectileTypes.Missle:
                          
                            // Check if any bugs in way, cut mission short if so
                            if (SwarmGame.CurrentGameLevel.SwarmManager.AnyBugsInWay(p.Position)) {
                                // Setting the range to the distance already covered makes the
                                // impact check below succeed in this same frame, so the missile
                                // bursts in front of the bugs.
                                p.MaxDistanceTravel = Vector3.Distance(p.Position, p.StartPosition);
                            }

                            // Update trail particles
                            p.TrailEmitter.Update(gameTime, p.Position);

                            // Check for impact.
                            if ((p.Active == true) && (Vector3.Distance(p.Position, p.StartPosition) >= p.MaxDistanceTravel))
                            {
                                // The impact sound is placed at the burst point with a fixed
                                // orientation and no velocity.
                                emitter.Position = p.Position;
                                emitter.Up = Vector3.Up;
                                emitter.Forward = Vector3.Forward;
                                emitter.Velocity = Vector3.Zero;
                                soundProjectileImpact = GameSound.Play3D(SoundTrack.MissleExplode, emitter);

                                // Play explosion.
                                GameParticle.PlayParticle(ParticleType.DestroyTank2, p.Position, p.World.Backward, Matrix.CreateRotationX(MathHelper.ToRadians(-90)));

                                // This adds numExplosionSmokeParticles smoke particles at the
                                // impact point, aimed along the model's forward axis.
                                for (int j = 0; j < numExplosionSmokeParticles; j++)
                                {
                                    explosionSmokeParticles.AddParticle(p.Position, p.World.Forward);
                                }

                                // Process explosion on swarm.
                                SwarmGame.CurrentGameLevel.SwarmManager.ProcessExplosion(p.Position, p.Energy, 2);

                                // Levels.
                                if (SwarmGame.ShieldActive == false)
                                {
                                    // Player damage is chosen from the missile's range, which is
                                    // the real distance travelled if bugs cut it short. A range of
                                    // 8 costs 3, 12 costs 2, 18 costs 1, and 20 or more costs
                                    // nothing. No damage is taken while the shield is active.
                                    if (p.MaxDistanceTravel < 10)
                                    {
                                        SwarmGame.Health.AdjustHealth(-3, false);
                                    }
                                    else if (p.MaxDistanceTravel < 15)
                                    {
                                        SwarmGame.Health.AdjustHealth(-2, false);
                                    }
                                    else if (p.MaxDistanceTravel < 20)
                                    {
                                        SwarmGame.Health.AdjustHealth(-1, false);
                                    }
                                }

                                // Inactive.
                                p.Active = false;


                                // A decal is added only when a non-zero V1 was supplied, using the
                                // impact data stored by AddProjectile.
                                if (p.V1 != Vector3.Zero)
                                    SwarmGame.DecalManager.AddDecal(DecalType.Damage, p.ImpactPos, p.ImpactNormal, 100, 10, p.V1, p.V2, p.V3);
                            }

                            break;

                        // ProcessExplosion runs on every frame of flight at the current position,
                        // so damage builds up along the whole path, not only at its end.
                        case ProjectileTypes.Hammerhead:


                            // Process explosion on swarm.
                            SwarmGame.CurrentGameLevel.SwarmManager.ProcessExplosion(p.Position, p.Energy, 3);

                            // Expired?
                            if ((p.Active == true) && (Vector3.Distance(p.Position, p.StartPosition) >= p.MaxDistanceTravel))
                            {
                                p.Active = false;
                            }
                            break;

                        // Like Hammerhead, but the projectile also drags its flame emitter along
                        // its position.
                        case ProjectileTypes.BugSpray:

                            // Update trail particles
                            p.TrailEmitter.Update(gameTime, p.Position);

                            // Process explosion on swarm.
                            SwarmGame.CurrentGameLevel.SwarmManager.ProcessExplosion(p.Position, p.Energy, 1);

                            // Expired?
                            if ((p.Active == true) && (Vector3.Distance(p.Position, p.StartPosition) >= p.MaxDistanceTravel))
                            {
                                p.Active = false;
                            }
                            break;

                        // Raptor damages along its path like Hammerhead, and its direction can
                        // also change in flight.
                        case ProjectileTypes.Raptor:
                            
                            // Process explosion on swarm.
                            SwarmGame.CurrentGameLevel.SwarmManager.ProcessExplosion(p.Position, p.Energy, 3);

                            // Expired?
                            if ((p.Active == true) && (Vector3.Distance(p.Position, p.StartPosition) >= p.MaxDistanceTravel))
                            {
                                p.Active = false;
                            }
                            // This bounces off the ground: once below Y = 1 while heading down,
                            // the vertical part flips, e.g. (0.5,-0.5,0) becomes (0.5,0.5,0).
                            // World is not rebuilt, so the model keeps its launch orientation.
                            if (p.Position.Y < 1 && p.Direction.Y < 0)
                                p.Direction *= new Vector3(1, -1, 1);
                            // When the building collision test returns false, the whole direction
                            // is reversed.
                            if (SwarmGame.Buildings.CollisionTest(p.Position, 2) == false)
                                p.Direction *= -1;
                            break;

                    }

                }
            }

            // Update the particle systems
            explosionParticles.Update(gameTime);
            // The particle systems advance every unpaused frame, even with no active projectiles,
            // so explosions keep animating after a projectile goes inactive.
            explosionSmokeParticles.Update(gameTime);
            projectileTrailParticles.Update(gameTime);
            smokePlumeParticles.Update(gameTime);
            fireParticles.Update(gameTime);
            flameThrowerParticles.Update(gameTime);

            // Base class.
            base.Update(gameTime);
        }

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="renderTracer"></param>
        public override void Draw(RenderTracer renderTracer)
        {
            // While paused nothing from this manager is drawn, not even lingering particles.
            if (SwarmGame.PauseGame == true) return;

            // Set the particle system camera.
            explosionParticles.SetCamera(renderTracer.View, renderTracer.Projection);
            // Each system gets the current view and projection before its Draw call below.
            explosionSmokeParticles.SetCamera(renderTracer.View, renderTracer.Projection);
            projectileTrailParticles.SetCamera(renderTracer.View, renderTracer.Projection);
            smokePlumeParticles.SetCamera(renderTracer.View, renderTracer.Projection);
            fireParticles.SetCamera(renderTracer.View, renderTracer.Projection);
            flameThrowerParticles.SetCamera(renderTracer.View, renderTracer.Projection);

            // Draw our explosion and other systems
            explosionParticles.Draw(renderTracer.GameTime);
            explosionSmokeParticles.Draw(renderTracer.GameTime);
            projectileTrailParticles.Draw(renderTracer.GameTime);
            smokePlumeParticles.Draw(renderTracer.GameTime);
            fireParticles.Draw(renderTracer.GameTime);
            flameThrowerParticles.Draw(renderTracer.GameTime);

            //  Loop through the objects and draw them.
            for (int i = 0; i < objects.Count; i++)
            {
                // For each model type, every projectile is scanned and those of that type are
                // drawn, so the work grows with types times projectiles.
                ProjetileObject projo = objects[i];


                for (int k = 0; k < projectiles.Count; k++)
                {
                    Projectile projectile = projectiles[k];

                    // Draw active projectiles of the correct type
                    if ((projectile.Active == true) && (projo.Type == projectile.Type))
                    {
                        // Draw the model
                        foreach (ModelMesh mesh in projo.Model.Meshes)
                        {
                            // The foreach casts each effect to BasicEffect, which throws if a mesh
                            // uses any other effect type.
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                effect.PreferPerPixelLighting = true;
                                // World holds scale and orientation fixed at launch; the current
                                // Position is added as a translation on every draw.
                                effect.World = projectile.World * Matrix.CreateTranslation(projectile.Position);
                                effect.View = renderTracer.View;
                                effect.Projection = renderTracer.Projection;
                            }

                            mesh.Draw();
                        }
                    }
                }
            }

            // Base class.
            base.Draw(renderTracer);
        }

        /// <summary>
        /// add projectile to the scene.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pos"></param>
        /// <param name="dir"></param>
        /// <param name="velocity"></param>
        public void AddProjectile(ProjectileTypes type, Vector3 pos, Vector3 dir, float distance, float velocity, ref CollisionLayer targetCollisionLayer, ref CollisionLayer worldCollisionLayer, Matrix? fireBone1, Matrix? fireBone2, Vector3 impactPos, Vector3 impactNormal, Vector3 v1, Vector3 v2, Vector3 v3)
        {
            // Get an unused projectile ( or a new projectile ) and add to the list.
            bool reused = false;
            // The first inactive projectile is reused, so the list only grows when every slot is
            // in flight.
            Projectile p = null;
            for (int i = 0; i < projectiles.Count; i++)
            {
                if (projectiles[i].Active == false)
                {
                    p = projectiles[i];
                    // The old emitter is cleared so a type without a trail does not carry over the
                    // previous user's emitter.
                    p.TrailEmitter = null;
                    reused = true;
                    break;

                }
            }
            // No free slot was found, so a new projectile is created and appended at the end of
            // the method.
            if (p == null)
            {
                p = new Projectile();
            }

            // Common fields.
            p.Type = type;
            p.Position = pos;
            p.ImpactPos = impactPos;
            p.ImpactNormal = impactNormal;
            p.V1 = v1;
            p.V2 = v2;
            p.V3 = v3;
            p.Direction = dir;
            p.Velocity = velocity;
            // It becomes active at once and is moved on the next unpaused Update.
            p.Active = true;

            // Scale.
            if (type == ProjectileTypes.Missle)
            {
                // Missiles keep unit scale; every other type starts at 3.
                p.Scale = new Vector3(1);
            }
            else
            {
                p.Scale = new Vector3(3);
            }

            // Common.
            p.StartPosition = pos;

            // The default range is 20 short of the requested distance, e.g. 100 gives 80.
            // Hammerhead and Raptor override it further down. For a missile, a distance under 20
            // gives a negative range, so it explodes on its first update with the 3-point health
            // penalty when unshielded.
            p.MaxDistanceTravel = distance - 20;

            // Build world matrix.
            if (type == ProjectileTypes.Missle)
            {
                // The inverse of a look-at from dir*10 toward the origin is a matrix that turns
                // the model to match dir with Up as reference. It also carries a translation of
                // dir*10, so the model is drawn that far from Position along dir.
                p.World =
                    Matrix.CreateScale(p.Scale) *
                    Matrix.CreateRotationY(MathHelper.ToRadians(90f)) *
                    Matrix.Invert(Matrix.CreateLookAt(dir * 10f, Vector3.Zero, Vector3.Up));
            }
            else if (type == ProjectileTypes.Hammerhead)
            {
                // This stretches only the beam's X axis, turning (3,3,3) into (24,3,3).
                p.Scale.X *= 8;
                p.World =
                    Matrix.CreateScale(p.Scale) *
                    Matrix.CreateRotationX(MathHelper.ToRadians(90f)) *
                    Matrix.Invert(Matrix.CreateLookAt(dir * 10f, Vector3.Zero, Vector3.Up));

               // The local point (-1,0,0.5) is transformed by the finished World, and the result
               // is added as a further translation.
               p.World *= Matrix.CreateTranslation(Vector3.Transform(new Vector3(-1, 0, .5f), p.World));
            }
            else if (type == ProjectileTypes.BugSpray)
            {
                // Only orientation is used here, so the Scale of 3 set above has no effect on the
                // drawn size.
                p.World =
                    Matrix.Invert(Matrix.CreateLookAt(dir * 10f, Vector3.Zero, Vector3.Up));
            }

            if (type == ProjectileTypes.Raptor)
            {
                // Multiplying by 1 leaves the Raptor scale at (3,3,3).
                p.Scale *= 1f;
                p.World =
                    Matrix.CreateScale(p.Scale) *
                    Matrix.CreateRotationY(MathHelper.ToRadians(90f)) *
                    Matrix.Invert(Matrix.CreateLookAt(dir * 10f, Vector3.Zero, Vector3.Up));
            }

           

            // Velocity and Trail/Explosion effects.
            if (type == ProjectileTypes.Missle)
            {
                // The trail starts at the launch point; Update moves it along with the missile
                // each frame.
                p.TrailEmitter = new ParticleEmitter(projectileTrailParticles,
                    trailParticlesPerSecond, pos);
                // Energy is the value passed to ProcessExplosion: 700 for a missile's single
                // burst, and smaller per-frame amounts (7.5, 2, 100) for the types that damage
                // along their path.
                p.Energy = 700;
            }
            else if (type == ProjectileTypes.Hammerhead)
            {
                p.Energy = 7.5f;
                // Hammerhead uses a fixed range of 600 instead of the requested distance.
                p.MaxDistanceTravel = 600;
            }
            else if (type == ProjectileTypes.BugSpray)
            {
                p.Energy = 2;
                // BugSpray's trail uses the flame-thrower system instead of the missile trail
                // system.
                p.TrailEmitter = new ParticleEmitter(flameThrowerParticles,
                    trailParticlesPerSecond, p.Position);
            }
            else if (type == ProjectileTypes.Raptor)
            {
                // Raptor ignores the velocity and distance arguments and always uses speed 100 and
                // range 1000.
                p.Velocity = 100;
                p.Energy = 100;
                p.MaxDistanceTravel = 1000;
            }

            // Reused projectiles are already in the list, so only new ones are appended.
            if (reused == false)
                projectiles.Add(p);
        }

        /// <summary>
        /// This builds a rotation from O−P and the up vector U. Right = U × (O−P), Down = Right ×
        /// U, and Direction = Down × Right, placed as the first three rows. If U is parallel to
        /// O−P, the cross product is zero and the basis is degenerate.
        /// </summary>
        private Matrix RotateToFace(Vector3 O, Vector3 P, Vector3 U) {
            Vector3 OP = O - P;

            // Calculate new yaw vector ("U" is already yaw vector)
            Vector3 Right = Vector3.Cross(U, OP);
            // The ref/out overload normalizes Right in place.
            Vector3.Normalize(ref Right, out Right);

            // Calculate new roll vector
            Vector3 Down = Vector3.Cross(Right, U);
            Vector3.Normalize(ref Down, out Down);

            // Calculate new pitch vector
            Vector3 Direction = Vector3.Cross(Down, Right);

            // Right and Down are unit length and perpendicular, so Direction is also unit length
            // and the rows are orthonormal.
            return new Matrix(Right.X, Right.Y, Right.Z, 0,
                                                              Direction.X, Direction.Y, Direction.Z, 0,
                                                              Down.X, Down.Y, Down.Z, 0,
                                                              0, 0, 0, 1);

        }

    }
}
