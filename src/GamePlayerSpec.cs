using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Swarm
{
    /// <summary>
    /// Data of the player, read from the spec file a level's PlayerInLevel names: the camera
    /// offsets, how the player moves, how long a shield or a tick-tock lasts and the weapons
    /// carried.
    /// </summary>
    [Serializable]
    public class GamePlayerSpec : GameDataSpec
    {
        /// <summary>
        /// The camera looks at this point and sits at CameraPositionOffset, both relative to the
        /// player's eyes and turned with the player's heading and look pitch.
        /// </summary>
        public Vector3 CameraTargetOffset;
        public Vector3 CameraPositionOffset;

        /// <summary>Height of the eyes above the feet: the point the look turns about.</summary>
        public float EyeHeight;

        /// <summary>The unit type, which picks the weapon reload sound.</summary>
        public UnitTypeId UnitType;

        /// <summary>Lives at the start of the level; the mission fails when none is left.</summary>
        public int Life = 1;

        /// <summary>Radius of the player against buildings.</summary>
        public float CollisionRadius;

        /// <summary>Walking speed in units per second, and its factor while the booster is on.</summary>
        public float MoveSpeed;
        public float BoosterFactor = 1f;

        /// <summary>Turning and looking speeds in radians per second (at full stick).</summary>
        public float TurnSpeed;
        public float LookSpeed;

        /// <summary>Upward speed of a jump and the fall acceleration, in units per second (squared).</summary>
        public float JumpSpeed;
        public float Gravity;

        /// <summary>How far a shot reaches.</summary>
        public float FireDistance;

        /// <summary>Milliseconds a used shield or tick-tock lasts.</summary>
        public float ShieldTime;
        public float TickTockTime;

        /// <summary>
        /// The weapon spec files, in the order of the weapon selector: BugSpray, M4, Shotgun, SMG,
        /// Sniper, Rocket Launcher, Minigun, Hammerhead.
        /// </summary>
        public List<string> WeaponSpecFilePathList = new List<string>();
    }
}
