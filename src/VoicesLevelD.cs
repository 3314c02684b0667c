/*
 * Holds only None (0) and Music (1), with no spoken cues.
 */
namespace Swarm
{
    internal enum VoicesLevelD : int
    {
        None,
        Music,
    }
}
