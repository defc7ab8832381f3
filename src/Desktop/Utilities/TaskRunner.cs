/*
 * Runs queued tasks one at a time, in the order they were added, on a single background thread.
 * Add enqueues a task and signals the event. The thread wakes, runs every queued task
 * synchronously, then waits again.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Evtetro.WMS.Desktop.Utilities
{
    public class TaskRunner
    {
        Thread _storageReadWriteThread;
        bool _isDoing;

        ConcurrentQueue<Task> _taskQueue;
        AutoResetEvent _newTaskAvailableWaitHandle;

        public TaskRunner()
        {
            _taskQueue = new ConcurrentQueue<Task>();
            _newTaskAvailableWaitHandle = new AutoResetEvent(false);

            _isDoing = true;
            _storageReadWriteThread = new Thread(Procc);
            _storageReadWriteThread.Name = "Storage read write thread";
            _storageReadWriteThread.IsBackground = true;
            _storageReadWriteThread.Start();
        }

        /// <summary>
        /// The task must not be started already, because the worker calls RunSynchronously on it.
        /// </summary>
        public void Add(Task task)
        {

            _taskQueue.Enqueue(task);
            _newTaskAvailableWaitHandle.Set();
        }

        public void Procc()
        {
            while (_isDoing)
            {
                // Several Adds between waits wake the loop only once, so the inner loop drains the
                // whole queue.
                _newTaskAvailableWaitHandle.WaitOne();
                while (_taskQueue.Count != 0)
                {
                    Task task = null;
                    _taskQueue.TryDequeue(out task);
                    task.RunSynchronously();
                }
            }
        }
    }
}
