/*
 * Lists the spawn kinds; Time is 0, so an unset SpawnTypeId reads as Time.
 */
namespace Swarm
{
    public enum SpawnTypeId
    {
        Time,
        Area
    }
}
