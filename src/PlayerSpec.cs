/*
 * Defines the records that describe swarm creatures, placed objects and enemies as plain
 * serializable field sets, plus a static cache that reads each description file at most once.
 * Callers ask GameDataSpecManager.Load for a file name and a record type. On the first request the
 * file is read through HelperFile.LoadData, tagged with its path and stored. Every later request
 * with the same name returns that same object. The cache is process-wide state shared by all
 * callers until Clear empties it.
 */
namespace Swarm
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using SwarmData.Helper;

    /// <summary>
    /// Full description of one swarm creature: its stats, movement speeds, animation counts and
    /// model files for each animation state, flight and climbing limits, collision shape,
    /// dismemberment heights and sounds. Fields missing from a data file keep their initializers,
    /// so numbers default to zero and paths and sound names to empty strings.
    /// </summary>
    [Serializable]
    public class GameSwarmSpec : GameDataSpec
    {
        public UnitTypeId UnitType;
        public UnitClassId UnitClass;
        public int Life = 0;

        public float MechRadius = 0f;//比較用
        public float MoveSpeed = 0f;
        public float TurnAngle = 0f;
        public float NoInterestMaxSpeed = 0f;
        public float InterestMaxSpeed = 0f;
        public float AttackMaxSpeed = 0f;

        public bool AttacksOtherSwarms;

        public int StillAnimations;
        public int WalkingAnimations;
        public int ClimbUpAnimations;
        public int ClimbDownAnimations;
        public int AttackAnimations;
        public int DeathAnimations;
        public float CollisionRadius = 0f;

        public string NormalMap = String.Empty;

        public string ModelFilePathStill = String.Empty;
        public string ModelFilePathWalking = String.Empty;
        public string ModelFilePathClimbUp = String.Empty;
        public string ModelFilePathClimbDown = String.Empty;
        public string ModelFilePathAttack = String.Empty;
        public string ModelFilePathDeath = String.Empty;
        public Vector3 ModelRotation = Vector3.Zero;
        public float AnimationSpeedAttack = 0f;
        public float AnimationSpeedWalk = 0f;
        public float AnimationSpeedDeath = 0f;

        public bool CanFly;
        public bool CanClimb;
        public float MaxHeight;

        public Vector3 CollisionBox = Vector3.Zero;
        public Vector3 CollisionBoxOffset = Vector3.Zero;
        public Vector3 ModelOffset = Vector3.Zero;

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

        public string WalkSound = String.Empty;
        public string AttackSound = String.Empty;
        public string WoundedSound = String.Empty;
        public string DeathSound = String.Empty;
    }

    [Serializable]
    public class GameObjectsSpec : GameDataSpec
    {
        public UnitTypeId UnitType;
        public UnitClassId UnitClass;
        public int NumAnimations;

        public string ModelFilePath = String.Empty;
        public Vector3 ModelRotation = Vector3.Zero;
        public string Sound = String.Empty;

        public string HitSound=String.Empty;
    }

    [Serializable]
    public class GameEnemySpec : GameDataSpec
    {
        public UnitTypeId UnitType;

        public UnitClassId UnitClass;

        public int Life = 0;

        public float MechRadius = 0f;
        public float MoveSpeed = 0f;
        public float TurnAngle = 0f;

        public string ModelFilePath = String.Empty;
        public string AnimationFolderPath = String.Empty;
        public string DefaultWeaponFilePath = String.Empty;
    }

    /// <summary>
    /// Static cache from file name to loaded record. Keys use the dictionary's default
    /// case-sensitive string comparison, so "Data/Ant.xml" and "data/ant.xml" are read and stored
    /// as two separate records.
    /// </summary>
    public static class GameDataSpecManager
    {
        static Dictionary<string, GameDataSpec> specList = new Dictionary<string, GameDataSpec>();

        /// <summary>
        /// The type argument only matters on a cache miss: a later call with the same file name but
        /// another type still returns the first cached object. If LoadData returns an object that
        /// is not a GameDataSpec, the cast throws; if it returns null, the next line throws. In
        /// both cases nothing is cached for that name.
        /// </summary>
        public static GameDataSpec Load(string fileName, Type type)
        {
            GameDataSpec spec = FindSpec(fileName);

            if(spec == null)
            {
                spec = (GameDataSpec)HelperFile.LoadData(fileName, type);
                spec.sourceFilePath = fileName;
                // Add cannot hit a duplicate key here, because FindSpec has just shown that the
                // name is absent.
                specList.Add(fileName, spec);
            }


            return spec;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing; a null name makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public static GameDataSpec FindSpec(string fileName)
        {
            if (specList.ContainsKey(fileName) == true)
            {
                return specList[fileName];
            }

            return null;
        }

        /// <summary>
        /// Only drops the cache: records already returned stay valid for whoever holds them, and
        /// the next Load of any name reads its file again.
        /// </summary>
        public static void Clear()
        {
            specList.Clear();
        }
    }
}
