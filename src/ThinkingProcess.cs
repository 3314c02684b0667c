/*
 * Lists AI states from Wandering (0) to CanSeePlayer (9), with no trailing Count member.
 */
namespace Swarm
{
    public enum ThinkingProcess
    {
        Wandering,
        WatchingPlayer,
        AttackingPlayer,
        BitePlayer,
        Retreating,
        Stuck,
        PostStuck,
        ClimbingUp,
        ClimbingDown,
        CanSeePlayer,
    }
}
