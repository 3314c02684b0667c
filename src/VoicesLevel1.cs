/*
 * Numbering restarts per level: here BugScream is 6 and Music is 7.
 */
namespace Swarm
{
    internal enum VoicesLevel1 : int
    {
        None,
        DispatchIntro1,
        DispatchIntro2,
        JonnyIntro1,
        JonnyIntro2,
        JonnyIntro3,
        BugScream,
        Music,
    }
}
