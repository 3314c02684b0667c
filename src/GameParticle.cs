using System;
using Microsoft.Xna.Framework;
using SwarmData;
using SwarmData.Render;

namespace Swarm
{
    /// <summary>
    /// Plays the short particle bursts of the game (muzzle flashes, hits, bug deaths,
    /// explosions) by ParticleType. Its particle systems live in one scene node that is put
    /// under FrameworkCore.Scene3DRoot whenever a burst plays, so the scene updates and draws
    /// them every frame.
    /// </summary>
    public static class GameParticle
    {
        private static ParticleNode node;

        /// <summary>
        /// Plays a burst placed by world after axis: the burst comes out of the origin of
        /// axis * world, along where that matrix turns the up axis (with the usual axis, a -90
        /// degree turn about X, that is world's forward).
        /// </summary>
        public static void PlayParticle(ParticleType type, Matrix world, Matrix axis)
        {
            Play(type, axis * world);
        }

        /// <summary>
        /// Plays a burst at position whose frame looks along normal, turned by axis as above
        /// (with the usual axis the burst comes out along normal).
        /// </summary>
        public static void PlayParticle(ParticleType type, Vector3 position, Vector3 normal, Matrix axis)
        {
            Vector3 up = Math.Abs(Vector3.Normalize(normal).Y) < 0.99f ? Vector3.Up : Vector3.Forward;
            Play(type, axis * Matrix.CreateWorld(position, normal, up));
        }

        private static void Play(ParticleType type, Matrix effectWorld)
        {
            if (node == null)
            {
                node = new ParticleNode();
            }

            ParticleSystem system;
            int count;
            float speed;
            if (node.FindBurst(type, out system, out count, out speed) == false)
            {
                return;
            }

            if (node.Parent != FrameworkCore.Scene3DRoot)
            {
                FrameworkCore.Scene3DRoot.AddChild(node);
            }

            Vector3 position = effectWorld.Translation;
            Vector3 velocity = Vector3.Normalize(Vector3.TransformNormal(Vector3.Up, effectWorld)) * speed;
            for (int i = 0; i < count; i++)
            {
                system.AddParticle(position, velocity);
            }
        }

        /// <summary>
        /// A particle system whose settings are given when it is made.
        /// </summary>
        private class BurstParticleSystem : ParticleSystem
        {
            private readonly Action<ParticleSettings> fillSettings;

            public BurstParticleSystem(Action<ParticleSettings> fillSettings)
            {
                this.fillSettings = fillSettings;
            }

            protected override void InitializeSettings(ParticleSettings settings)
            {
                fillSettings(settings);
            }
        }

        /// <summary>
        /// The scene node that owns, updates and draws the burst systems.
        /// </summary>
        private class ParticleNode : GameSceneNode
        {
            private readonly ParticleSystem flash;
            private readonly ParticleSystem sparks;
            private readonly ParticleSystem dust;
            private readonly ParticleSystem puff;
            private readonly ParticleSystem bugGore;
            private readonly ParticleSystem alienGore;
            private readonly ParticleSystem explosion;
            private readonly ParticleSystem[] systems;

            public ParticleNode()
            {
                Name = "GameParticle";

                // Muzzle flash: a few hot flames that are gone within a tenth of a second.
                flash = new BurstParticleSystem(s =>
                {
                    s.TextureName = "textures/fire";
                    s.MaxParticles = 200;
                    s.Duration = TimeSpan.FromSeconds(0.08);
                    s.DurationRandomness = 0.5f;
                    s.MaxHorizontalVelocity = 0.5f;
                    s.MinVerticalVelocity = -0.5f;
                    s.MaxVerticalVelocity = 0.5f;
                    s.EndVelocity = 0.2f;
                    s.MinColor = new Color(255, 200, 100, 255);
                    s.MaxColor = new Color(255, 255, 200, 255);
                    s.MinRotateSpeed = -4;
                    s.MaxRotateSpeed = 4;
                    s.MinStartSize = 0.8f;
                    s.MaxStartSize = 1.2f;
                    s.MinEndSize = 1.5f;
                    s.MaxEndSize = 2.5f;
                });

                // A unit is hit: small sparks thrown back that fall.
                sparks = new BurstParticleSystem(s =>
                {
                    s.TextureName = "textures/fire";
                    s.MaxParticles = 300;
                    s.Duration = TimeSpan.FromSeconds(0.3);
                    s.DurationRandomness = 0.5f;
                    s.MaxHorizontalVelocity = 5;
                    s.MaxVerticalVelocity = 5;
                    s.Gravity = new Vector3(0, -20, 0);
                    s.EndVelocity = 0.3f;
                    s.MinColor = new Color(255, 180, 80, 255);
                    s.MaxColor = new Color(255, 255, 200, 255);
                    s.MinStartSize = 1;
                    s.MaxStartSize = 2;
                    s.MinEndSize = 0.5f;
                    s.MaxEndSize = 1;
                });

                // The world is hit: a grey puff of dust off the surface.
                dust = new BurstParticleSystem(s =>
                {
                    s.TextureName = "textures/smoke";
                    s.MaxParticles = 400;
                    s.Duration = TimeSpan.FromSeconds(0.6);
                    s.DurationRandomness = 0.5f;
                    s.MaxHorizontalVelocity = 2;
                    s.MaxVerticalVelocity = 3;
                    s.EndVelocity = 0.1f;
                    s.MinColor = new Color(150, 150, 150, 200);
                    s.MaxColor = new Color(200, 200, 200, 255);
                    s.MinRotateSpeed = -2;
                    s.MaxRotateSpeed = 2;
                    s.MinStartSize = 2;
                    s.MaxStartSize = 4;
                    s.MinEndSize = 8;
                    s.MaxEndSize = 14;
                });

                // Reloading: a faint wisp at the muzzle.
                puff = new BurstParticleSystem(s =>
                {
                    s.TextureName = "textures/smoke";
                    s.MaxParticles = 100;
                    s.Duration = TimeSpan.FromSeconds(0.5);
                    s.MaxHorizontalVelocity = 0.3f;
                    s.MinVerticalVelocity = 0.2f;
                    s.MaxVerticalVelocity = 0.6f;
                    s.MinColor = new Color(180, 180, 180, 120);
                    s.MaxColor = new Color(220, 220, 220, 160);
                    s.MinRotateSpeed = -1;
                    s.MaxRotateSpeed = 1;
                    s.MinStartSize = 0.3f;
                    s.MaxStartSize = 0.6f;
                    s.MinEndSize = 1;
                    s.MaxEndSize = 2;
                });

                // A bug dies: guts splash out and fall, yellow-green for bugs...
                bugGore = new BurstParticleSystem(s => FillGore(s, new Color(110, 140, 20, 255), new Color(170, 200, 50, 255)));

                // ...and violet for the aliens.
                alienGore = new BurstParticleSystem(s => FillGore(s, new Color(100, 30, 130, 255), new Color(160, 70, 200, 255)));

                explosion = new ExplosionParticleSystem();

                systems = new ParticleSystem[] { flash, sparks, dust, puff, bugGore, alienGore, explosion };
                foreach (ParticleSystem system in systems)
                {
                    system.Initialize();
                    system.LoadContent();
                }
            }

            private static void FillGore(ParticleSettings s, Color minColor, Color maxColor)
            {
                s.TextureName = "textures/smoke";
                s.MaxParticles = 600;
                s.Duration = TimeSpan.FromSeconds(0.8);
                s.DurationRandomness = 0.5f;
                s.MaxHorizontalVelocity = 10;
                s.MinVerticalVelocity = 5;
                s.MaxVerticalVelocity = 20;
                s.Gravity = new Vector3(0, -40, 0);
                s.EndVelocity = 0.5f;
                s.MinColor = minColor;
                s.MaxColor = maxColor;
                s.MinRotateSpeed = -3;
                s.MaxRotateSpeed = 3;
                s.MinStartSize = 2;
                s.MaxStartSize = 4;
                s.MinEndSize = 4;
                s.MaxEndSize = 8;
            }

            /// <summary>
            /// Which system plays a type, with how many particles and how fast they leave along
            /// the burst's direction. False for types without a burst (None, Count...).
            /// </summary>
            public bool FindBurst(ParticleType type, out ParticleSystem system, out int count, out float speed)
            {
                switch (type)
                {
                    case ParticleType.PlayerMachineGunFire:
                    case ParticleType.PlayerShotgunFire:
                    case ParticleType.PlayerHandgunFire:
                    case ParticleType.EnemyGunFire:
                    case ParticleType.EnemyCannonFire:
                    case ParticleType.BugSpray:
                        system = flash; count = 4; speed = 10;
                        return true;
                    case ParticleType.PlayerMachineGunUnitHit:
                    case ParticleType.PlayerShotgunUnitHit:
                    case ParticleType.PlayerHandgunUnitHit:
                    case ParticleType.EnemyGunUnitHit:
                    case ParticleType.EnemyCannonUnitHit:
                    case ParticleType.EnemyMeleeUnitHit:
                        system = sparks; count = 8; speed = 30;
                        return true;
                    case ParticleType.PlayerMachineGunWorldHit:
                    case ParticleType.PlayerShotgunWorldHit:
                    case ParticleType.PlayerHandgunWorldHit:
                    case ParticleType.EnemyGunWorldHit:
                    case ParticleType.EnemyCannonWorldHit:
                        system = dust; count = 6; speed = 20;
                        return true;
                    case ParticleType.PlayerMachineGunReload:
                    case ParticleType.PlayerHandgunReload:
                        system = puff; count = 3; speed = 0.5f;
                        return true;
                    case ParticleType.DestroyHeavyMech1:
                        system = bugGore; count = 12; speed = 15;
                        return true;
                    case ParticleType.DestroyTank3:
                        system = bugGore; count = 30; speed = 30;
                        return true;
                    case ParticleType.DestroyHeavyMech1Alien:
                        system = alienGore; count = 12; speed = 15;
                        return true;
                    case ParticleType.DestroyTank3Alien:
                        system = alienGore; count = 30; speed = 30;
                        return true;
                    case ParticleType.DestroyTank2:
                        system = explosion; count = 30; speed = 0;
                        return true;
                    default:
                        system = null; count = 0; speed = 0;
                        return false;
                }
            }

            /// <summary>
            /// Ages the particles, except while the game is paused.
            /// </summary>
            protected override void OnUpdate(GameTime gameTime)
            {
                if (SwarmGame.PauseGame)
                {
                    return;
                }

                foreach (ParticleSystem system in systems)
                {
                    system.Update(gameTime);
                }
            }

            protected override void OnDraw(RenderTracer renderTracer)
            {
                foreach (ParticleSystem system in systems)
                {
                    system.SetCamera(renderTracer.View, renderTracer.Projection);
                    system.Draw(renderTracer.GameTime);
                }
            }
        }
    }
}
