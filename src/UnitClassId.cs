/*
 * Lists unit classes starting at Unknown (0), and Count takes the value 8.
 */
namespace Swarm
{
    public enum UnitClassId
    {
        Unknown,
        LightMech,
        HeavyMech,
        Tank,
        Boss,
        EnemySwarm,
        GameObjects,
        EnemyShip,
        Count
    }
}
