/*
 * Writes a console report for the calling thread: the given task name, whether it is a background
 * or pool thread, and its managed id.
 */
using System;
using System.Threading;

namespace CombinedApp.Helpers
{
    public static class ThreadHelper
    {
        private static readonly object LockObj = new object();
        public static void ShowThreadInformation(String taskName)
        {
            String msg = null;
            var thread = Thread.CurrentThread;

            // Only building the message happens under the lock; the console write is outside it.
            lock (LockObj)
            {
                msg = "\n Thread information for: " + taskName + "\n" +
                      "   Background: " + thread.IsBackground + "\n" +
                      "   Thread Pool: " + thread.IsThreadPoolThread + "\n" +
                      "   Thread ID: " + thread.ManagedThreadId + "\n";
            }
            System.Console.WriteLine(msg);
        }
    }
}
