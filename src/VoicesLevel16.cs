/*
 * Numbers this level's cues from None (0), and Music takes the value 4.
 */
namespace Swarm
{
    internal enum VoicesLevel16 : int
    {
        None,
        PreCrush_16a,
        Crush_16a,
        Dispatch_16b,
        Music,
    }
}
