/*
 * Lists win conditions, with Unknown at 0 as the value of an unset field.
 */
namespace Swarm
{
    public enum VictoryConditionTypeId
    {
        Unknown,
        Survive,
        DestroyAllEnemies,
        DestroyOnlyBoss,
    }
}
