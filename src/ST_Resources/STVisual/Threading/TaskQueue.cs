/*
 * Shares a queue of actions between the caller and the worker threads, all guarded by locking the
 * queue object, with Monitor waits and pulses. Work is the loop each worker thread runs: it sleeps
 * until a task or Kill arrives, counts a task as running while it executes, and pulses after it
 * ends so that Flush can check again. Kill lets the workers finish what is still queued before
 * their Work returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace STVisual.Threading
{
    /// <summary>
    /// Queue of the actions that ThreadWorkers run
    /// </summary>
    public class TaskQueue
    {
        private Queue<Action> queue = new Queue<Action>();
        private int running;
        private bool killed;

        public void Add(Action task)
        {
            lock (queue)
            {
                queue.Enqueue(task);
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>
        /// Waits until every task added was taken by a worker, and with wait_for_running until they have finished
        /// </summary>
        public void Flush(bool wait_for_running)
        {
            lock (queue)
            {
                while (queue.Count > 0 || (wait_for_running && running > 0))
                {
                    Monitor.Wait(queue);
                }
            }
        }

        internal void Kill()
        {
            lock (queue)
            {
                killed = true;
                Monitor.PulseAll(queue);
            }
        }

        internal void Work()
        {
            while (true)
            {
                Action task;
                lock (queue)
                {
                    while (queue.Count == 0 && !killed)
                    {
                        Monitor.Wait(queue);
                    }

                    // The queue is empty here only after Kill, and returning ends this worker.
                    // While tasks remain, they are run first.
                    if (queue.Count == 0) return;

                    task = queue.Dequeue();
                    // Counted before the lock is released, so Flush(true) never sees an empty
                    // queue with zero running while a task is about to start.
                    running++;
                }

                try
                {
                    task();
                }
                finally
                {
                    // Runs even when the task throws, so running goes down and waiters wake. The
                    // exception then leaves Work.
                    lock (queue)
                    {
                        running--;
                        Monitor.PulseAll(queue);
                    }
                }
            }
        }
    }
}
