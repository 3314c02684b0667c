/*
 * Declares a callback that returns nothing and receives the int id of a finished task.
 */
namespace Swarm
{
    public delegate void TaskFinishedDelegate(int taskId);
}
