using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obnenex.OM.Utility
{
    /// <summary>
    /// Allows processing of <typeparamref name="TData"/> instance using multiple threads with events for exceptions/completion
    /// </summary>
    public class ParallelTaskQueue<TData>
    {
        /// <summary>
        /// The underlying queue
        /// </summary>
        private readonly ConcurrentQueue<Action<TData>> m_queue = new ConcurrentQueue<Action<TData>>();

        /// <summary>
        /// Optional callback called on completion of queue
        /// </summary>
        public event EventHandler<ParallelTaskQueueEventArgs<TData>> AllTasksCompleted;

        /// <summary>
        /// Creates a new ParallelTaskQueue instance for queueing
        /// </summary>
        public ParallelTaskQueue(TData dataObject, TaskScheduler continuationTaskScheduler = null, int numberOfThreads = 1)
        {
            // A single instance is handed to every work item, so items running on different
            // workers touch it at the same time and must synchronize access themselves.
            m_data = dataObject;
            m_continuationTaskScheduler = continuationTaskScheduler ?? TaskScheduler.Default;
            // Must be at least one; with none, no task is started and ContinueWhenAll rejects the
            // empty task array.
            m_numThreads = numberOfThreads;
        }

        /// <summary>
        /// Enqueues a <see cref="Action{T}"/> work item that accepts <typeparamref name="TData"/> instance parameter
        /// </summary>
        public void Enqueue(Action<TData> workItem)
        {
            m_queue.Enqueue(workItem);
        }

        /// <summary>
        /// Processes the underlying queue by invoking each <see cref="Action{T}"/>
        /// </summary>
        public void Process()
        {
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < m_numThreads; i++)
            {
                // Each worker drains the shared queue until it is empty, so items are not tied to
                // a worker, and only the dequeue order is fixed, not the completion order.
                tasks.Add(Task.Factory.StartNew(() =>
                    {
                        Action<TData> workItem;
                        while (m_queue.TryDequeue(out workItem)) // Sequential queueing
                        {
                            // An exception here ends only this worker; items still queued are
                            // taken by the others, or stay queued if every worker has faulted.
                            workItem(m_data);
                        }
                    }));
            }
            // Process returns without waiting; completion is reported only through the event, run
            // on the scheduler given to the constructor.
            Task.Factory.ContinueWhenAll(tasks.ToArray(), ContinuationTask, new CancellationToken(), TaskContinuationOptions.None, m_continuationTaskScheduler);
        }

        /// <summary>
        /// Performs the <see cref="AllTasksCompleted"/> callback
        /// </summary>
        private void ContinuationTask(Task[] tasks)
        {
            if (AllTasksCompleted != null)
            {
                // Each faulted task contributes its AggregateException, so the list holds one
                // entry per failed worker, not per failed item.
                var exceptions = tasks.Where(t => t.IsFaulted && t.Exception != null).Select(t => t.Exception).Cast<Exception>().ToList();
                AllTasksCompleted(this, new ParallelTaskQueueEventArgs<TData> { Result = m_data, Exceptions = exceptions });
            }
        }
        private TData m_data;
        private int m_numThreads;
        private readonly TaskScheduler m_continuationTaskScheduler;
    }

    /// <summary>
    /// Result arguments of <see cref="ParallelTaskQueue{TResult}.AllTasksCompleted"/> callback event
    /// </summary>
    public class ParallelTaskQueueEventArgs<TResult> : EventArgs
    {
        /// <summary>
        /// Gets or sets the TResult
        /// </summary>
        public TResult Result { get; set; }
        /// <summary>
        /// Gets or SetS the encountered exceptions
        /// </summary>
        public List<Exception> Exceptions { get; set; }
    }
}
