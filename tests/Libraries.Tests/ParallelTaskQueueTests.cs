/*
 * Checks that ParallelTaskQueue runs enqueued actions against one shared data object and, when an
 * action throws, reports completion with that data and the caught exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Obnenex.OM.Utility;
using Xunit;

namespace Libraries.Tests
{
    public class ParallelTaskQueueTests
    {
        [Fact]
        public void OneWorkerRunsItemsInOrderAndStopsAtAFault()
        {
            var queue = new ParallelTaskQueue<List<int>>(new List<int>());
            queue.Enqueue(data => data.Add(1));
            queue.Enqueue(data => data.Add(2));
            queue.Enqueue(data => { throw new InvalidOperationException("item 3"); });
            queue.Enqueue(data => data.Add(4));
            ParallelTaskQueueEventArgs<List<int>> completed = null;
            var done = new ManualResetEventSlim();
            queue.AllTasksCompleted += (sender, e) => { completed = e; done.Set(); };

            // Completion is awaited through the event with a timeout, since the handler may run on
            // another thread.
            queue.Process();

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            // Item 4 never ran; the list holds only the additions made before the fault.
            Assert.Equal(new[] { 1, 2 }, completed.Result);
            Assert.Equal("item 3", Assert.Single(completed.Exceptions).InnerException.Message);
        }
    }
}
