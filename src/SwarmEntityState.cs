/*
 * Lists animation states from Still (0) to Caught (12); an unset value reads as Still.
 */
namespace Swarm
{
    public enum SwarmEntityState
    {
        Still,
		Walk,
		Run,
		LeftStep,
		RightStep,
        Attack,
        ClimbUp,
        ClimbDown,
        Backup,
        TurnLeft,
        TurnRight,
        Death,
        Caught
    }
}
