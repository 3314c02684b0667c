/*
 * Read-only value type pairing a work delegate with an optional completion delegate and an integer
 * id; the shorter constructors leave the callback null and the id at -1.
 */
namespace Swarm
{
    public struct ThreadTask
    {

        private ThreadTaskDelegate task;
        public ThreadTaskDelegate Task { get { return this.task; } }

        private TaskFinishedDelegate taskFinished;
        public TaskFinishedDelegate TaskFinished { get { return this.taskFinished; } }

        private int taskId;
        public int TaskId { get { return this.taskId; } }

        public ThreadTask(ThreadTaskDelegate task, TaskFinishedDelegate taskFinished, int taskId)
        {
            this.task = task;
            this.taskFinished = taskFinished;
            this.taskId = taskId;
        }

        /// <summary>
        /// An id of -1 marks a task that was created without one.
        /// </summary>
        public ThreadTask(ThreadTaskDelegate task, TaskFinishedDelegate taskFinished)
            : this(task, taskFinished, -1)
        { }

        public ThreadTask(ThreadTaskDelegate task)
            : this(task, null, -1)
        { }
    }
}
