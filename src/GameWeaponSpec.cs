using System;
using Microsoft.Xna.Framework;

namespace Swarm
{
    /// <summary>
    /// Data of one weapon, read from its XML spec file (GameDataSpecManager.Load with this type):
    /// its models and bones, how it fires and reloads, where it sits in front of the camera and
    /// its tracer streaks. GameWeapon reads every field.
    /// </summary>
    [Serializable]
    public class GameWeaponSpec : GameDataSpec
    {
        /// <summary>The weapon's kind; it picks the fire sound, particles, damage and kick.</summary>
        public WeaponType Type;

        /// <summary>True when the weapon has its own models (all the player's weapons do).</summary>
        public bool ModelAlone;

        /// <summary>How many copies are held (2 draws a second, mirrored copy).</summary>
        public int ModelCount;

        /// <summary>The weapon model; models 2 to 4 are shown in turn while firing.</summary>
        public string ModelFilePath = string.Empty;
        public string ModelFilePath2 = string.Empty;
        public string ModelFilePath3 = string.Empty;
        public string ModelFilePath4 = string.Empty;

        /// <summary>A model for the projectile, or empty for none.</summary>
        public string ModelProjectilePath = string.Empty;

        /// <summary>Names of the bones at the muzzle and at the grip.</summary>
        public string MuzzleBone = string.Empty;
        public string AttachBone = string.Empty;

        /// <summary>Shots in one pull of the trigger, and the seconds between them.</summary>
        public int FireCount;
        public float FireIntervalTime;

        /// <summary>Seconds a reload takes.</summary>
        public float ReloadIntervalTime;

        /// <summary>Rounds in one clip.</summary>
        public int ReloadBulletCount;

        /// <summary>Rounds in reserve at the start, or -1 for an endless supply.</summary>
        public int TotalBulletCount;

        /// <summary>How far a shot pushes the weapon back.</summary>
        public float RecoilFactor;

        /// <summary>Place of the weapon in camera space.</summary>
        public Vector3 PostOffset;

        /// <summary>Tilt of the weapon in radians (only X is used).</summary>
        public Vector3 Rotation;

        /// <summary>Uniform scale of the weapon model.</summary>
        public float Scale;

        /// <summary>Whether shots draw tracer streaks, and their speed, length and thickness.</summary>
        public bool TracerBulletFire;
        public float TracerBulletSpeed;
        public float TracerBulletLength;
        public float TracerBulletThickness;
    }
}
