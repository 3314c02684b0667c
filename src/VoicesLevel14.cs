/*
 * Numbers this level's cues from None (0), and Music takes the value 4.
 */
namespace Swarm
{
    internal enum VoicesLevel14 : int
    {
        None,
        Crush_14a,
        Dispatch_14b,
        Crush_14c,
        Music,
    }
}
