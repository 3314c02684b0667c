/*
 * Numbers this level's voice cues from None (0), so BugScream is 3 here and Music is 4.
 */
namespace Swarm
{
    internal enum VoicesLevel0 : int
    {
        None,
        DispatchLovely,
        JonnyOfCourse,
        BugScream,
        Music,
    }
}
