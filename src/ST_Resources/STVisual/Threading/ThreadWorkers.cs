using System;
using System.Threading;

namespace STVisual.Threading
{
    /// <summary>
    /// Worker threads that run the actions added to tasks
    /// </summary>
    public class ThreadWorkers
    {
        public readonly TaskQueue tasks = new TaskQueue();

        private Thread[] threads;

        /// <param name="count">Thread count, -1 for one per processor</param>
        public ThreadWorkers(int count)
        {
            // Only -1 is replaced; with 0 threads, added tasks never run and Flush waits for ever.
            if (count == -1) count = Environment.ProcessorCount;

            threads = new Thread[count];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(tasks.Work);
                // Background threads do not keep the process alive if Kill is never called.
                threads[i].IsBackground = true;
                threads[i].Start();
            }
        }

        /// <summary>
        /// Ends the threads once the tasks that were added have run
        /// </summary>
        public void Kill()
        {
            tasks.Kill();
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i].Join();
            }
        }
    }
}
