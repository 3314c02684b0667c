using System;

namespace Swarm
{
    /// <summary>Lists the high-level actions an enemies can do</summary>
    public enum Action
    {
        /// <summary>Not doing anything.</summary>
        None = 0,

        /// <summary>Looking around for the player.</summary>
        LookingForPlayer = 1,

        /// <summary>Firing at the player.</summary>
        AttackingPlayer = 2,

        /// <summary>Up close, going to try to attack the player.</summary>
        BitingPlayer = 3,

        /// <summary>Got too close to the player, running away a bit.</summary>
        Retreating = 4,

        /// <summary>Traveling between areas.</summary>
        ClimbingUp = 5,

        /// <summary>Traveling between areas.</summary>
        ClimbingDown = 6,

        /// <summary>Traveling between areas.</summary>
        ClimbingAcross = 7,

        /// <summary>Traveling between areas.</summary>
        ClimbingSideways = 8,

        /// <summary>Dying</summary>
        Dying = 9,

        /// <summary>Dead</summary>
        Dead = 10
    }
}
