/*
 * Lists unit kinds starting at Unknown (0); bugs, props such as SignPost and Car, and BossShip
 * share one numbering that ends with Count at 26. An unset UnitTypeId therefore reads as Unknown.
 */
namespace Swarm
{
    public enum UnitTypeId
    {
        Unknown,
        Grund,
        Kiev,
        Mark,
        Yager,
        Cameleer,
        Maoming,
        Duskmas,
        Hammer,
        Tiger,
        PhantomBoss,
        Spider,
        Ant,
        ButterFly,
        Wasp,
        Roach,
        DragonFly,
        AlienFly,
        AlienGround,
        Worm,
        Beetle,
        SignPost,
        TrafficLight,
        StopSign,
        Car,
        BossShip,
        Count
    }
}
