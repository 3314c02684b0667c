/*
 * Exercises parts of the engine against one running game: ray hit tests on a collision layer, the
 * follow camera's placement, sound cues and category volumes, content loading, and the level files
 * with the specs they name. The fixture builds a single GameDriver that every test in the class
 * shares, so anything a test changes in the game's static state (such as sound volumes) carries
 * into the next test. Work that needs the running game goes through the driver's Do, Get and
 * Until; the collision, camera and level tests call the engine directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Camera;
using SwarmData.Collision;
using Xunit;

namespace Swarm.Tests
{
    /// <summary>
    /// Class fixture: xUnit builds one instance for all tests in EngineTests and disposes it after
    /// the last one, so the game driver is created and torn down once.
    /// </summary>
    public sealed class RunningGame : IDisposable
    {
        public RunningGame()
        {
            Driver = new GameDriver();
        }

        public GameDriver Driver { get; private set; }

        public void Dispose()
        {
            Driver.Dispose();
        }
    }

    /// <summary>
    /// Tests in the "Game" collection never run alongside each other, which the shared driver and
    /// static game state need.
    /// </summary>
    [Collection("Game")]
    public class EngineTests : IClassFixture<RunningGame>
    {
        /// <summary>
        /// Level file names under Data/Stage, each loaded as Data/Stage/&lt;name&gt;.level by
        /// EveryLevelAndTheSpecsItNamesLoad.
        /// </summary>
        private static readonly string[] Levels =
        {
            "Demo", "Stage1", "Stage2", "Stage3", "Stage4", "Stage5", "Stage6", "Stage7", "Stage8",
            "Stage9", "Stage10", "Stage11", "Stage12", "Stage13", "Stage14", "Stage15", "GrandFinale",
        };

        private readonly GameDriver d;

        public EngineTests(RunningGame game)
        {
            d = game.Driver;
        }

        /// <summary>
        /// The ray runs from the origin along -Z. The sphere at z=-10 (radius 1) is hit at distance
        /// 9, the box spanning z=-21..-19 at 19, and the sphere at x=5 is missed. Layer order is
        /// aside, box, sphere.
        /// </summary>
        [Fact]
        public void HitTestFindsTheNearestTheFirstOrEveryElementOnTheRay()
        {
            CollisionContext context = new CollisionContext();
            CollideBox box = new CollideBox(new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f));
            box.Transform(Matrix.CreateTranslation(0f, 0f, -20f));
            CollideSphere sphere = new CollideSphere(Vector3.Zero, 1f);
            sphere.Transform(Matrix.CreateTranslation(0f, 0f, -10f));
            CollideSphere aside = new CollideSphere(new Vector3(5f, 0f, -5f), 1f);
            CollisionLayer layer = new CollisionLayer();
            layer.AddCollide(aside);
            layer.AddCollide(box);
            layer.AddCollide(sphere);
            CollideRay ray = new CollideRay(Vector3.Zero, Vector3.Forward);
            CollisionResult result = new CollisionResult();

            // Min keeps the nearest hit only: the sphere's near surface at (0,0,-9), facing back
            // toward the ray with a count of 1.
            context.HitTest(ray, ref layer, ResultType.Min, ref result);
            Assert.Same(sphere, result.detectedCollide);
            Assert.Equal(9f, result.distance, 3);
            Assert.Equal(new Vector3(0f, 0f, -9f), result.intersect.Value);
            Assert.Equal(Vector3.Backward, result.normal.Value);
            Assert.Equal(1, result.collideCount);

            result.Clear();
            // Ordered keeps every hit, nearest first, so both the sphere and the box are counted.
            context.HitTest(ray, ref layer, ResultType.Ordered, ref result);
            Assert.Same(sphere, result.detectedCollide);
            Assert.Equal(2, result.collideCount);

            result.Clear();
            // Any stops at the first element that hits in layer order, which is the box even
            // though the sphere is nearer.
            context.HitTest(ray, ref layer, ResultType.Any, ref result);
            Assert.Same(box, result.detectedCollide);
            Assert.Equal(19f, result.distance, 3);
            Assert.Equal(Vector3.Backward, result.normal.Value);

            result.Clear();
            // Pointing the ray up (+Y) misses all three, leaving the result empty.
            ray.Transform2(Vector3.Zero, Vector3.Up);
            context.HitTest(ray, ref layer, ResultType.Min, ref result);
            Assert.Null(result.detectedCollide);
            Assert.Equal(0, result.collideCount);

            // Once the sphere leaves the layer, the box is the nearest hit along -Z.
            sphere.RemoveInLayer();
            result.Clear();
            ray.Transform2(Vector3.Zero, Vector3.Forward);
            context.HitTest(ray, ref layer, ResultType.Min, ref result);
            Assert.Same(box, result.detectedCollide);
        }

        [Fact]
        public void FollowCameraSitsAtItsOffsetsTurnedAndPitchedWithTheTarget()
        {
            FollowCamera camera = new FollowCamera();
            camera.PositionOffset = new Vector3(1f, 2f, 0f);
            camera.TargetOffset = new Vector3(1f, 2f, -10f);
            // The target is turned 90° about Y and moved to (10,0,5). The position offset (1,2,0)
            // turns to (0,2,-1), which gives (10,2,4). The target offset (1,2,-10) turns to
            // (-10,2,-1), which gives (0,2,4). The camera therefore looks along -X (Left) with a
            // yaw of π/2.
            Matrix target = Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(10f, 0f, 5f);

            camera.SetFollowTarget(target);
            AssertNear(new Vector3(10f, 2f, 4f), camera.Position);
            AssertNear(Vector3.Left, Matrix.Invert(camera.ViewMatrix).Forward);
            Assert.Equal(MathHelper.PiOver2, camera.Yaw, 3);

            // Pitching the target by 0.5 rad about its own X axis tilts the view up by the same
            // angle, so it faces (-cos 0.5, sin 0.5, 0).
            camera.SetFollowTarget(Matrix.CreateRotationX(0.5f) * target);
            AssertNear(new Vector3(-(float)Math.Cos(0.5), (float)Math.Sin(0.5), 0f), Matrix.Invert(camera.ViewMatrix).Forward);

            // A PitchAdjust of -0.5 cancels that pitch and brings the view back to level along -X.
            camera.PitchAdjust = -0.5f;
            camera.SetFollowTarget(Matrix.CreateRotationX(0.5f) * target);
            AssertNear(Vector3.Left, Matrix.Invert(camera.ViewMatrix).Forward);
        }

        [Fact]
        public void CuesPlayStopAndEndAndCategoriesSetTheirVolume()
        {
            d.Do(() =>
            {
                // Every SoundTrack value except the Count marker must name a cue of the same name.
                foreach (SoundTrack track in Enum.GetValues<SoundTrack>().Where(t => t != SoundTrack.Count))
                {
                    Assert.Equal(track.ToString(), FrameworkCore.SoundManager.GetCue(track.ToString()).Name);
                }

                Cue cue = GameSound.Play(SoundTrack.BugDie);
                Assert.True(GameSound.IsPlaying(cue));
                GameSound.Stop(cue);
                Assert.False(GameSound.IsPlaying(cue));
            });

            Cue ending = d.Get(() => GameSound.Play(SoundTrack.BugDie));
            // A cue left to itself must stop playing before the driver's Until gives up after 10.
            Assert.True(d.Until(() => !GameSound.IsPlaying(ending), 10));

            d.Do(() =>
            {
                Cue music = GameSound.Play(SoundTrack.MainMenuSong);
                Cue voice = GameSound.Play(SoundTrack.DispatchLovely);
                Cue effect = GameSound.Play(SoundTrack.BugDie);
                // All categories start at full volume so that each cue's own level can be taken as
                // the baseline.
                foreach (string category in new[] { "Default", "Effect", "Music", "Voices" })
                {
                    FrameworkCore.SoundManager.SetVolume(category, 1f);
                }
                float musicFull = Volume(music);
                float voiceFull = Volume(voice);
                float effectFull = Volume(effect);

                FrameworkCore.SoundManager.SetVolume("Music", 0.5f);
                FrameworkCore.SoundManager.SetVolume("Voices", 0.25f);
                FrameworkCore.SoundManager.SetVolume("Effect", 0f);
                // A category volume scales the cue's volume by that factor. For example, with
                // Music at 0.5, a cue at full volume 0.8 plays at 0.4.
                Assert.Equal(musicFull * 0.5f, Volume(music), 3);
                Assert.Equal(voiceFull * 0.25f, Volume(voice), 3);
                Assert.Equal(0f, Volume(effect), 3);
                Assert.True(effectFull > 0f);

                GameSound.StopAll();
                Assert.False(music.IsPlaying || voice.IsPlaying || effect.IsPlaying);
                // The categories are left at 0.5 because the game's state carries over to later
                // tests.
                FrameworkCore.SoundManager.SetVolume("Effect", 0.5f);
                FrameworkCore.SoundManager.SetVolume("Music", 0.5f);
                FrameworkCore.SoundManager.SetVolume("Voices", 0.5f);
            });
        }

        [Fact]
        public void ContentLoadsEachKindInEitherCaseWithTheEffectParametersTheCodeSets()
        {
            d.Do(() =>
            {
                Microsoft.Xna.Framework.Content.ContentManager content = FrameworkCore.ContentManager;

                // Loading the same asset in another letter case must return the very same cached
                // texture.
                Assert.Same(content.Load<Texture2D>("Textures/PressStart"), content.Load<Texture2D>("textures/pressstart"));
                Assert.NotNull(content.Load<TextureCube>("textures/world/cubemap"));

                foreach (string font in new[] { "Font/GameFont", "Font/SwarmGame_font" })
                {
                    SpriteFont spriteFont = content.Load<SpriteFont>(font);
                    Assert.Contains('A', spriteFont.Characters);
                    Assert.True(spriteFont.MeasureString("SWARM 0123").X > 0f);
                }

                Effect decals = content.Load<Effect>("effects/decals");
                AssertParameters(decals, "World", "View", "Projection", "Texture", "N_Texture");
                Assert.NotNull(decals.Techniques["Bump"]);

                Effect instanced = content.Load<Effect>("effects/instancedmodel");
                AssertParameters(instanced, "World", "View", "Projection", "Texture", "NormalMap");
                InstancedModel crate = content.Load<InstancedModel>("Models/Objects/Crate1");
                // The crate is drawn once as a single instance 10 units in front of an identity
                // view, so the VFetch path actually runs.
                Assert.Equal(InstancingTechnique.VFetchInstancing, crate.InstancingTechnique);
                RefMatrix transforms = new RefMatrix();
                transforms.instanceTransforms.Add(Matrix.CreateTranslation(0f, 0f, -10f));
                Texture2D normalMap = content.Load<Texture2D>("textures/decals/smokesplat_norm");
                crate.DrawInstances(ref transforms, ref normalMap, Matrix.Identity, Matrix.CreatePerspectiveFieldOfView(1f, 1f, 1f, 100f));
                GameObjectsSpec spec = (GameObjectsSpec)GameDataSpecManager.Load("Data/Objects/Crate.xml", typeof(GameObjectsSpec));
                GameObjects crates = new GameObjects(ref spec) { EndPosX = 1, EndPosY = 1 };
                crates.Init();
                GraphicsDevice device = FrameworkCore.Game.GraphicsDevice;
                long draws = device.Metrics.DrawCount;
                // The GameObjects draw must raise the device's draw-call count, proving that at
                // least one draw was issued.
                crates.Draw(new SwarmData.Render.RenderTracer { Device = device, Projection = Matrix.CreatePerspectiveFieldOfView(1f, 1f, 1f, 100f) });
                Assert.True(device.Metrics.DrawCount > draws);

                Model weapon = content.Load<Model>("models/weapons/m4");
                foreach (Effect effect in weapon.Meshes.SelectMany(mesh => mesh.Effects))
                {
                    AssertParameters(effect, "LightColor", "AmbientLightColor", "Shininess", "SpecularPower",
                        "EnvironmentMap", "World", "View", "Projection", "LightPosition");
                }

                Model desintegrate = content.Load<Model>("Models/Enemies/Ant/Desintigrate/AntDesintigrate1");
                foreach (Effect effect in desintegrate.Meshes.SelectMany(mesh => mesh.Effects))
                {
                    AssertParameters(effect, "TranslationAmount", "RotationAmount", "time", "WorldViewProjection", "World",
                        "eyePosition", "lightPosition", "ambientColor", "diffuseColor", "specularColor", "specularPower");
                }
            });
        }

        [Fact]
        public void EveryLevelAndTheSpecsItNamesLoad()
        {
            foreach (string name in Levels)
            {
                // The level files are read without the driver, since parsing them needs no running
                // game.
                GameLevelInfo info = (GameLevelInfo)SwarmData.Helper.HelperFile.LoadData("Data/Stage/" + name + ".level", typeof(GameLevelInfo));
                Assert.NotEqual(VictoryConditionTypeId.Unknown, info.VictoryConditionType);
                GamePlayerSpec player = (GamePlayerSpec)GameDataSpecManager.Load(info.PlayerInLevel.SpecFilePath, typeof(GamePlayerSpec));
                foreach (string weapon in player.WeaponSpecFilePathList)
                {
                    GameDataSpecManager.Load(weapon, typeof(GameWeaponSpec));
                }
                foreach (ItemInLevel item in info.ItemInLevelList)
                {
                    GameDataSpecManager.Load(item.SpecFilePath, typeof(ItemBoxSpec));
                }
                foreach (GameObjectsInLevel objects in info.GameObjectsInLevelList)
                {
                    GameDataSpecManager.Load(objects.SpecFilePath, typeof(GameObjectsSpec));
                }
                List<GameSwarmSpec> swarms = info.SwarmInLevelList
                    .Select(swarm => (GameSwarmSpec)GameDataSpecManager.Load(swarm.SpecFilePath, typeof(GameSwarmSpec))).ToList();
                Assert.NotEmpty(swarms);
                // A level won by destroying only the boss must place at least one swarm whose unit
                // class is Boss.
                if (info.VictoryConditionType == VictoryConditionTypeId.DestroyOnlyBoss)
                {
                    Assert.Contains(swarms, swarm => swarm.UnitClass == UnitClassId.Boss);
                }
            }
        }

        /// <summary>
        /// Reads the volume actually applied to a cue's playing sound through the private fields
        /// _curSound and _wave of the Cue implementation. If either field is missing or unset,
        /// GetField or GetValue yields null and the next dereference throws.
        /// </summary>
        private static float Volume(Cue cue)
        {
            object sound = typeof(Cue).GetField("_curSound", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cue);
            SoundEffectInstance wave = (SoundEffectInstance)sound.GetType()
                .GetField("_wave", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
            return wave.Volume;
        }

        /// <summary>
        /// Checks each name with the effect's parameter indexer and reports the effect's name in
        /// the message if a parameter is absent.
        /// </summary>
        private static void AssertParameters(Effect effect, params string[] names)
        {
            foreach (string name in names)
            {
                Assert.True(effect.Parameters[name] != null, effect.Name + " lacks " + name);
            }
        }

        /// <summary>
        /// Compares vectors by distance within 1e-3, which absorbs the float error from rotations
        /// and matrix inversion.
        /// </summary>
        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
        }
    }
}
