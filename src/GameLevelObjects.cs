/*
 * Plain data holders that describe one level. GameLevelInfo gathers camera, fog, lighting and
 * bloom settings, a single world entry and a single player entry, plus lists of suns, object
 * groups, swarms, enemies, items, weapons and respawn points. Every type is marked [Serializable],
 * has no behaviour and exposes only public fields. Fields without an initialiser start at the
 * language default of zero, false or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace Swarm
{
    /// <summary>
    /// World geometry, sky and two collision models, each given as a file path with a position and
    /// an axis vector. The paths start empty rather than null.
    /// </summary>
    [Serializable]
    public class WorldInLevel
    {
        public bool FogEnable;
        public bool LightingEnable;
        public bool AlphaBlendEnable;
        public bool SkyFollowOwner;
        public string WorldModelFile = string.Empty;
        public string WorldCubemapFile = string.Empty;
        public Vector3 WorldModelPosition = Vector3.Zero;
        public Vector3 WorldModelAxis = Vector3.Zero;
        public string SkyModelFile = string.Empty;
        public Vector3 SkyModelPosition = Vector3.Zero;
        public Vector3 SkyModelAxis = Vector3.Zero;
        public Vector3 SkyModelScale = Vector3.Zero;
        public string CollisionMoveModelFile = string.Empty;
        public Vector3 CollisionMoveModelPosition = Vector3.Zero;
        public Vector3 CollisionMoveModelAxis = Vector3.Zero;
        public string CollisionHitModelFile = string.Empty;
        public Vector3 CollisionHitModelPosition = Vector3.Zero;
        public Vector3 CollisionHitModelAxis = Vector3.Zero;
        /// <summary>
        /// Like SkyModelScale, this defaults to Vector3.Zero rather than Vector3.One. Any scale
        /// matrix built from an unset value collapses every axis to zero.
        /// </summary>
        public Vector3 Scale = Vector3.Zero;
    }

    /// <summary>
    /// The single player start entry. Diffuse and specular colours default to white (Vector3.One),
    /// emissive defaults to black, and specular power defaults to 1.
    /// </summary>
    [Serializable]
    public class PlayerInLevel
    {
        public float SpawnAngle;
        public string SpecFilePath = string.Empty;
        public Vector3 SpawnPoint = Vector3.Zero;
        public Vector3 MaterialDiffuseColor = Vector3.One;
        public Vector3 MaterialSpecularColor = Vector3.One;
        public Vector3 MaterialEmissiveColor = Vector3.Zero;
        public float MaterialSpecularPower = 1f;
    }

    /// <summary>
    /// One enemy entry. StartAi holds a GameEnemy.AIType value, StartAiTime defaults to 1, and the
    /// material defaults match PlayerInLevel's.
    /// </summary>
    [Serializable]
    public class EnemyInLevel
    {
        public SpawnTypeId SpawnType;
        public float SpawnTime;
        public float SpawnRadius;
        public float SpawnAngle;
        public GameEnemy.AIType StartAi;
        public string SpecFilePath = string.Empty;
        public Vector3 SpawnPoint = Vector3.Zero;
        public float StartAiTime = 1f;
        public Vector3 MaterialDiffuseColor = Vector3.One;
        public Vector3 MaterialSpecularColor = Vector3.One;
        public Vector3 MaterialEmissiveColor = Vector3.Zero;
        public float MaterialSpecularPower = 1f;
    }

    /// <summary>
    /// One swarm entry. Visible defaults to true and HitsToKill and AnimationFactor default to 1.
    /// Every number without an initialiser, including NumSwarm, starts at zero.
    /// </summary>
    [Serializable]
    public class SwarmInLevel
    {
        public SpawnTypeId SpawnType;
        public float SpawnTime;
        public float SpawnRadius;
        public float SpawnAngle;
        public float SwarmRadius;
        public int NumSwarm;
        public float AttackRadius;
        public float InterestRadius;
        public float TurningSpeed;
        public float DistanceToActivate;
        public float HitRadius;
        public float VelocityFactor;
        public float Friction;
        public string SpecFilePath = string.Empty;
        public Vector3 SpawnPoint = Vector3.Zero;
        public bool Visible = true;
        public Vector3 Scale = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
        public int HitsToKill = 1;
        public float AnimationFactor = 1f;
    }

    [Serializable]
    public class SunInLevel
    {
        public SpawnTypeId SpawnType;
        public string SpecFilePath = string.Empty;
        public Vector3 SpawnPoint = Vector3.Zero;
    }

    /// <summary>
    /// Settings for one group of placed objects. Most of these fields have a same-named, same-typed
    /// property on GameObjects, whose Init uses the arrangement, start and end positions, spacing
    /// and column widths to create entities.
    /// </summary>
    [Serializable]
    public class GameObjectsInLevel
    {
        public SpawnTypeId SpawnType;
        public float SpawnTime;
        public float SpawnRadius;
        public float SpawnAngle;
        public float GridSpacingX;
        public float GridSpacingY;
        public float GridSpacingZ;
        public float ColumnWidthX;
        public float ColumnWidthY;
        public int RenderEveryX;
        public int RenderEveryY;
        public bool RotateOtherSide;
        public int StartPosX;
        public int StartPosY;
        public int EndPosX;
        public int EndPosY;
        /// <summary>
        /// In GameObjects.Init, 0 builds a regular grid, 1 makes MaxCount random placements, and
        /// any other value adds no entities.
        /// </summary>
        public int ArrangeType;
        public int MaxCount;
        public string SpecFilePath = string.Empty;
        public string ModelNumber = string.Empty;
        public Vector3 SpawnPoint = Vector3.Zero;
        public bool Visible = true;
        public Vector3 Scale = Vector3.Zero;
        public Vector3 Rotation = Vector3.Zero;
    }

    /// <summary>
    /// Items and weapons each carry only a spec file path and a world position.
    /// </summary>
    [Serializable]
    public class ItemInLevel
    {
        public string SpecFilePath = string.Empty;
        public Vector3 Position = Vector3.Zero;
    }

    [Serializable]
    public class WeaponInLevel
    {
        public string SpecFilePath = string.Empty;
        public Vector3 Position = Vector3.Zero;
    }

    [Serializable]
    public class RespawnInLevel
    {
        public float SpawnAngle;
        public Vector3 SpawnPoint = Vector3.Zero;
    }

    /// <summary>
    /// Top-level level description. FOV defaults to 36 and LightingDirection to Vector3.Down. The
    /// six Parameter fields hold bloom settings with non-zero defaults.
    /// </summary>
    [Serializable]
    public class GameLevelInfo
    {
        public GamePlayTypeId GamePlayType;
        public VictoryConditionTypeId VictoryConditionType;
        public float FOV = 36f; // default 
        public bool FogEnable;
        public Vector3 FogColor = Vector3.Zero;
        public float FogStart;
        public float FogEnd;
        public bool LightingEnable;
        public Vector3 LightingAmbientColor = Vector3.One;
        public Vector3 LightingDiffuseColor = Vector3.One;
        public Vector3 LightingSpecularColor = Vector3.One;
        public Vector3 LightingDirection = Vector3.Down;

        public float ParameterBloomThreshold = 0.25f;
        public float ParameterBlurAmount = 4;
        public float ParameterBloomIntensity = 1.25f;
        public float ParameterBaseIntensity = 1;
        public float ParameterBloomSaturation = 1;
        public float ParameterBaseSaturation = 1;
        public string ParticleListFile = string.Empty;
        /// <summary>
        /// WorldInLevel and PlayerInLevel have no initialiser and start null. Every list below
        /// starts as an empty List, so a fresh instance's lists can be iterated without a null
        /// check, but these two need one.
        /// </summary>
        public WorldInLevel WorldInLevel;
        public PlayerInLevel PlayerInLevel;
        public List<SunInLevel> SunInLevelList = new List<SunInLevel>();
        public List<GameObjectsInLevel> GameObjectsInLevelList = new List<GameObjectsInLevel>();
        public List<SwarmInLevel> SwarmInLevelList = new List<SwarmInLevel>();
        public List<EnemyInLevel> EnemyInLevelList = new List<EnemyInLevel>();
        public List<ItemInLevel> ItemInLevelList = new List<ItemInLevel>();
        public List<WeaponInLevel> WeaponInLevelList = new List<WeaponInLevel>();
        public List<RespawnInLevel> RespawnInLevelList = new List<RespawnInLevel>();
    }
}
