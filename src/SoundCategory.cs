/*
 * Numbers the sound categories from 0, and Count takes the value 4, which equals how many
 * categories come before it.
 */
namespace Swarm
{
    internal enum SoundCategory : int
    {
        Default,
        Effect,
        Music,
        Voices,
        Count,
    }
}
