using System;
using System.Threading;
using System.Threading.Tasks;

namespace CombinedApp.Extensions
{
    public static class ActionExtensions
    {
        /// <summary>
        /// Each call restarts the wait, and only the last call within the interval runs action,
        /// with its argument. Example: with calls at 0 and 100 ms, action runs once, near 400 ms.
        /// </summary>
        public static Action<T> Debounce<T>(this Action<T> action, int milliseconds = 300)
        {
            var last = 0;
            return arg =>
            {
                var current = Interlocked.Increment(ref last);
                Task.Delay(milliseconds).ContinueWith(task =>
                {
                    if (current == last) action.Invoke(arg);
                    task.Dispose();
                });
            };
        }
    }
}
