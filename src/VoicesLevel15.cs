/*
 * This is the smallest level list besides VoicesLevelD: None is 0, Crush_15 is 1 and Music is 2.
 */
namespace Swarm
{
    internal enum VoicesLevel15 : int
    {
        None,
        Crush_15,
        Music,
    }
}
