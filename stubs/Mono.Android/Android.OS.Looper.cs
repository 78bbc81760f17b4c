// Stand-in for Mono.Android's Android.OS.Looper and Handler: the app's one main thread, which runs the work posted
// to it in order, one item at a time, with a SynchronizationContext that posts back to it. An exception escaping a
// posted item goes to AndroidEnvironment.UnhandledExceptionRaiser; unhandled, it ends the app, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper());
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        Looper()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        public static Looper MainLooper => Main.Value;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal void Enqueue(Action action) => _queue.Add(action);

        /// <summary>Runs the action on this thread and waits for it; its exception comes back to the caller.</summary>
        internal void Send(Action action)
        {
            if (IsCurrentThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e) when (Runtime.AndroidEnvironment.Raise(e))
                {
                }
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly Looper _looper;

            public MainContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _looper.Send(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => _looper.Enqueue(action), TaskScheduler.Default);
            return true;
        }
    }
}
