using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Telerik.TestStudio.Shared
{
    /// <summary>
    /// A javascript-like synchronization construct to signal when the resource is busy.
    /// </summary>
    public class AsyncSemaphore
    {
        /// <summary>
        /// Counts free slots; it only drops to zero when all are taken, and waiters queue only
        /// while it is zero.
        /// </summary>
        private int _availableResources;
        private readonly Queue<TaskCompletionSource<bool>> _waitQueue = new Queue<TaskCompletionSource<bool>>();

        /// <summary>
        /// Initializes a new AsyncSemaphore with the number of total allowed users
        /// </summary>
        /// <param name="maxResources">The number of total allowed users (e.g. 1 = lock)</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if maxResources is less than 1</exception>
        public AsyncSemaphore(int maxResources = 1)
        {
            if (maxResources <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxResources));
            }

            _availableResources = maxResources;
        }

        /// <summary>
        /// Retrieves the number of tasks waiting to acquire the resource
        /// </summary>
        public int TasksWaitingForResource => _waitQueue.Count;

        /// <summary>
        /// Waits until the resource is available to have consumers
        /// </summary>
        /// <returns>A task compatible with async-await keywords</returns>
        public async Task WaitOne()
        {
            // Stays null when a slot was free, so the method finishes without awaiting.
            Task task = null;

            // Wait on a lock to ensure thread-safe access to the number of available resources
            lock (_waitQueue)
            {
                // If there are resources available, we simply reduce the available resources and return
                if (_availableResources > 0)
                {
                    _availableResources--;
                    return;
                }

                // Else, we are ready for a nice wait by creating a new task completion source
                var tcs = new TaskCompletionSource<bool>();

                // Enqueue it in the wait queue of tasks waiting to acquire the resource
                _waitQueue.Enqueue(tcs);

                // Provide the current task so we can wait later
                task = tcs.Task;
            }

            // Wait!
            if (task != null)
            {
                // Awaited outside the lock so a waiting caller never holds it; Release completes
                // this task in queue order.
                await task;
            }
        }

        /// <summary>
        /// Releases the resource, making it available to future users
        /// </summary>
        public void Release()
        {
            // A waiter is handed the slot directly, so the count is not raised for it and the slot
            // stays busy.
            TaskCompletionSource<bool> current = null;

            // The lock is necessary to ensure thread-safe access to the queue
            lock (_waitQueue)
            {
                // Check there is anyone waiting already
                if (_waitQueue.Count > 0)
                {
                    // Signal the first member to release the resource, and leave the resource busy
                    current = _waitQueue.Dequeue();
                }
                else
                {
                    // Increase the number of available resources
                    _availableResources++;
                }
            }

            // Call SetResult outside of the lock to continue execution in current task
            current?.SetResult(true);
        }
    }
}
