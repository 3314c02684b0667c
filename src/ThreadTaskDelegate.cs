/*
 * Declares a parameterless void callback, so any method that takes no arguments and returns
 * nothing fits it.
 */
namespace Swarm
{
    public delegate void ThreadTaskDelegate();
}
