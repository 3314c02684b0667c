namespace Swarm
{
    /// <summary>
    /// An enemy unit a level places through its EnemyInLevel list. The levels place none yet;
    /// the type gives the names of the behaviours such a unit starts with.
    /// </summary>
    public abstract class GameEnemy : GameUnit
    {
        /// <summary>
        /// The behaviour an enemy starts with (EnemyInLevel.StartAi, written by name in the
        /// level file), after EnemyInLevel.StartAiTime seconds.
        /// </summary>
        public enum AIType
        {
            /// <summary>Stands where it was placed.</summary>
            Idle,
            /// <summary>Walks around its spawn point.</summary>
            Wander,
            /// <summary>Goes for the player.</summary>
            Attack,
        }
    }
}
