using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData;
using SwarmData.Collision;
using SwarmData.Helper;

namespace Swarm
{
    /// <summary>
    /// One level, built from its GameLevelInfo file: the world, the player, the bug swarms, the
    /// game objects, the items, and the level's effects (dirt mounds, boulders, the enemy ship,
    /// projectiles). It is built in two steps: Load makes everything (it may run on a loading
    /// thread), Start, once the level's camera exists, lets the swarms loose, sets the level's
    /// light and puts the level into FrameworkCore.Scene3DRoot. It also tells whether the mission
    /// is won (by the level's victory condition) or lost (the player has no life left).
    /// </summary>
    public class GameLevel : IDisposable
    {
        private readonly GameLevelInfo info;
        private readonly List<GameSceneNode> nodes = new List<GameSceneNode>();
        private readonly List<GamePlayer> players = new List<GamePlayer>();
        private readonly List<GameItemBox> items = new List<GameItemBox>();
        private readonly List<EnemySwarm> swarms = new List<EnemySwarm>();
        private readonly List<EnemySwarm> bossSwarms = new List<EnemySwarm>();
        private readonly CollisionLayer collisionLayerMoveWorld = new CollisionLayer();
        private readonly CollisionLayer collisionLayerHitWorld = new CollisionLayer();
        private readonly CollisionLayer collisionLayerTarget = new CollisionLayer();

        private GameWorld gameWorld;
        private SwarmManager swarmManager;
        private ProjectileManager projectileManager;
        private EnemyShip enemyShip;
        private DirtMounds dirtMounds;
        private Boulders boulders;
        private bool started;

        /// <summary>
        /// Reads the level file (a path under the Content folder, e.g. "Data/Stage/Demo.level").
        /// </summary>
        public GameLevel(string levelFile)
        {
            info = (GameLevelInfo)HelperFile.LoadData(levelFile, typeof(GameLevelInfo));
        }

        public GameLevelInfo Info
        {
            get { return info; }
        }

        /// <summary>The (first) player.</summary>
        public GamePlayer SinglePlayer
        {
            get { return players[0]; }
        }

        public int PlayerCountInLevel
        {
            get { return players.Count; }
        }

        public GamePlayer GetPlayerInLevel(int index)
        {
            return players[index];
        }

        public int ItemCountInLevel
        {
            get { return items.Count; }
        }

        public GameItemBox GetItemInLevel(int index)
        {
            return items[index];
        }

        /// <summary>What the units move against.</summary>
        public CollisionLayer CollisionLayerMoveWorld
        {
            get { return collisionLayerMoveWorld; }
        }

        /// <summary>What weapon fire hits of the world.</summary>
        public CollisionLayer CollisionLayerHitWorld
        {
            get { return collisionLayerHitWorld; }
        }

        /// <summary>The units weapon fire can hit.</summary>
        public CollisionLayer CollisionLayerTarget
        {
            get { return collisionLayerTarget; }
        }

        public GameWorld GameWorld
        {
            get { return gameWorld; }
        }

        public SwarmManager SwarmManager
        {
            get { return swarmManager; }
        }

        public ProjectileManager ProjectileManager
        {
            get { return projectileManager; }
        }

        public EnemyShip EnemyShip
        {
            get { return enemyShip; }
        }

        public DirtMounds DirtMounds
        {
            get { return dirtMounds; }
        }

        public Boulders Boulders
        {
            get { return boulders; }
        }

        /// <summary>
        /// Makes the level's parts, loading their content and the spec files the level names.
        /// SwarmGame.LoadingProgressPercent follows the work (0 to 1).
        /// </summary>
        public void Load()
        {
            const int steps = 6;
            ReportProgress(0, steps);

            gameWorld = new GameWorld(info.WorldInLevel);
            nodes.Add(gameWorld);
            WorldInLevel world = info.WorldInLevel;
            if (world.CollisionHitModelFile.Length > 0)
            {
                // Weapon fire hits the box around the hit model, placed as the world is scaled.
                CollideBox hitWorld = ModelBox(world.CollisionHitModelFile);
                hitWorld.Transform(Matrix.CreateScale(world.Scale) * GameWorld.Rotation(world.CollisionHitModelAxis) *
                    Matrix.CreateTranslation(world.CollisionHitModelPosition));
                collisionLayerHitWorld.AddCollide(hitWorld);
            }
            ReportProgress(1, steps);

            foreach (GameObjectsInLevel objectsInLevel in info.GameObjectsInLevelList)
            {
                nodes.Add(CreateGameObjects(objectsInLevel));
            }
            ReportProgress(2, steps);

            swarmManager = new SwarmManager();
            foreach (SwarmInLevel swarmInLevel in info.SwarmInLevelList)
            {
                CreateSwarm(swarmInLevel);
            }
            nodes.Add(swarmManager);
            ReportProgress(3, steps);

            foreach (ItemInLevel itemInLevel in info.ItemInLevelList)
            {
                ItemBoxSpec spec = (ItemBoxSpec)GameDataSpecManager.Load(itemInLevel.SpecFilePath, typeof(ItemBoxSpec));
                GameItemBox item = new GameItemBox(spec, itemInLevel.Position);
                item.LoadContent();
                items.Add(item);
                nodes.Add(item);
            }
            ReportProgress(4, steps);

            dirtMounds = new DirtMounds();
            boulders = new Boulders();
            enemyShip = new EnemyShip();
            projectileManager = new ProjectileManager();
            nodes.Add(dirtMounds);
            nodes.Add(boulders);
            nodes.Add(enemyShip);
            nodes.Add(projectileManager);
            ReportProgress(5, steps);

            PlayerInLevel playerInLevel = info.PlayerInLevel;
            GamePlayerSpec playerSpec = (GamePlayerSpec)GameDataSpecManager.Load(playerInLevel.SpecFilePath, typeof(GamePlayerSpec));
            GamePlayer player = new GamePlayer(playerSpec, this, playerInLevel.SpawnPoint, playerInLevel.SpawnAngle);
            players.Add(player);
            // First in the scene, so that the rest of the level sees this frame's camera.
            nodes.Insert(0, player);
            ReportProgress(6, steps);
        }

        /// <summary>
        /// Starts the level: the swarms spawn their bugs (their AI looks for the current camera,
        /// so the level's camera must be current), the bug threads run, the level's light is set
        /// and the level's nodes join the 3D scene.
        /// </summary>
        public void Start()
        {
            foreach (EnemySwarm swarm in swarms)
            {
                EnemySwarm added = swarm;
                swarmManager.AddSwarm(ref added);
            }
            swarmManager.initComplete = true;

            if (info.LightingEnable)
            {
                SwarmData.Render.RenderLighting lighting = FrameworkCore.RenderContext.renderTracer.Lighting;
                lighting.ambientColor = new Color(info.LightingAmbientColor);
                lighting.diffuseColor = new Color(info.LightingDiffuseColor);
                lighting.direction = Vector3.Normalize(info.LightingDirection);
            }

            foreach (GameSceneNode node in nodes)
            {
                FrameworkCore.Scene3DRoot.AddChild(node);
            }

            started = true;
        }

        /// <summary>
        /// True once the level has started and its victory condition is met: every bug dead
        /// (DestroyAllEnemies), every bug of the boss swarms dead, a boss swarm being one whose
        /// spec has UnitClass Boss (DestroyOnlyBoss), or the level's script has ended the level
        /// (Survive, SwarmGame.Level14Complete).
        /// </summary>
        public bool IsMissionClear()
        {
            if (!started)
            {
                return false;
            }

            switch (info.VictoryConditionType)
            {
                case VictoryConditionTypeId.DestroyAllEnemies:
                    return swarmManager.BugsAlive == 0;
                case VictoryConditionTypeId.DestroyOnlyBoss:
                    foreach (EnemySwarm swarm in bossSwarms)
                    {
                        foreach (SwarmEntity entity in swarm.Entities)
                        {
                            if (!entity.IsDead)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                case VictoryConditionTypeId.Survive:
                    return SwarmGame.Level14Complete;
                default:
                    return false;
            }
        }

        /// <summary>
        /// True when a player has no life left.
        /// </summary>
        public bool IsMissionFailed()
        {
            foreach (GamePlayer player in players)
            {
                if (player.Life <= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the level out of the scene and releases it; the bug threads stop.
        /// </summary>
        public void Dispose()
        {
            foreach (EnemySwarm swarm in swarms)
            {
                swarm.UnloadContent();
            }

            foreach (GameSceneNode node in nodes)
            {
                node.RemoveFromParent();
                ((IDisposable)node).Dispose();
            }
            nodes.Clear();
        }

        /// <summary>
        /// A swarm as its SwarmInLevel places it, of the bugs its spec file describes.
        /// </summary>
        private void CreateSwarm(SwarmInLevel swarmInLevel)
        {
            GameSwarmSpec spec = (GameSwarmSpec)GameDataSpecManager.Load(swarmInLevel.SpecFilePath, typeof(GameSwarmSpec));
            EnemySwarm swarm = new EnemySwarm(ref spec);

            swarm.Position = swarmInLevel.SpawnPoint;
            swarm.SpawnRadius = swarmInLevel.SpawnRadius;
            swarm.SwarmRadius = swarmInLevel.SwarmRadius;
            swarm.NumSwarm = swarmInLevel.NumSwarm;
            swarm.AttackRadius = swarmInLevel.AttackRadius;
            swarm.InterestRadius = swarmInLevel.InterestRadius;
            swarm.MaxTurningSpeed = swarmInLevel.TurningSpeed;
            swarm.DistanceToActivate = swarmInLevel.DistanceToActivate;
            swarm.HitRadius = swarmInLevel.HitRadius;
            swarm.VelocityFactor = swarmInLevel.VelocityFactor;
            swarm.Friction = swarmInLevel.Friction;
            swarm.Visible = swarmInLevel.Visible;
            swarm.Scale = swarmInLevel.Scale;
            swarm.ModelRotation = swarmInLevel.Rotation;
            swarm.HitsToKill = swarmInLevel.HitsToKill;
            swarm.AnimationFactor = swarmInLevel.AnimationFactor;

            swarms.Add(swarm);
            if (spec.UnitClass == UnitClassId.Boss)
            {
                bossSwarms.Add(swarm);
            }
        }

        /// <summary>
        /// A group of game objects as its GameObjectsInLevel arranges them.
        /// </summary>
        private static GameObjects CreateGameObjects(GameObjectsInLevel objectsInLevel)
        {
            GameObjectsSpec spec = (GameObjectsSpec)GameDataSpecManager.Load(objectsInLevel.SpecFilePath, typeof(GameObjectsSpec));
            GameObjects objects = new GameObjects(ref spec);

            objects.GridSpacingX = objectsInLevel.GridSpacingX;
            objects.GridSpacingY = objectsInLevel.GridSpacingY;
            objects.GridSpacingZ = objectsInLevel.GridSpacingZ;
            objects.ColumnWidthX = objectsInLevel.ColumnWidthX;
            objects.ColumnWidthY = objectsInLevel.ColumnWidthY;
            objects.RenderEveryX = objectsInLevel.RenderEveryX;
            objects.RenderEveryY = objectsInLevel.RenderEveryY;
            objects.RotateOtherSide = objectsInLevel.RotateOtherSide;
            objects.StartPosX = objectsInLevel.StartPosX;
            objects.StartPosY = objectsInLevel.StartPosY;
            objects.EndPosX = objectsInLevel.EndPosX;
            objects.EndPosY = objectsInLevel.EndPosY;
            objects.ArrangeType = objectsInLevel.ArrangeType;
            objects.MaxCount = objectsInLevel.MaxCount;
            objects.ModelNumber = objectsInLevel.ModelNumber;
            objects.Scale = objectsInLevel.Scale;
            objects.Rotation = objectsInLevel.Rotation;
            objects.Visible = objectsInLevel.Visible;
            objects.Position = objectsInLevel.SpawnPoint;

            // The constructor laid the objects out before the settings above were known.
            objects.Init();
            return objects;
        }

        /// <summary>The box around the vertices of a model.</summary>
        private static CollideBox ModelBox(string modelFile)
        {
            List<Vector3> points = new List<Vector3>();
            foreach (ModelMesh mesh in FrameworkCore.ContentManager.Load<Model>(modelFile).Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    Vector3[] positions = new Vector3[part.NumVertices];
                    part.VertexBuffer.GetData(part.VertexOffset * stride, positions, 0, part.NumVertices, stride);
                    points.AddRange(positions);
                }
            }
            BoundingBox box = BoundingBox.CreateFromPoints(points);
            return new CollideBox(box.Min, box.Max);
        }

        private static void ReportProgress(int done, int steps)
        {
            SwarmGame.LoadingProgressPercent = (float)done / steps;
            SwarmGame.LoadingProgressNextPercent = (float)Math.Min(done + 1, steps) / steps;
        }
    }
}
