// Stand-in for AndroidX WorkManager (Xamarin.AndroidX.Work): WorkManager runs each unique periodic work when its
// period comes round and its network constraint holds, creating its Worker with (Context, WorkerParameters) and
// calling DoWork on a background thread; Retry runs it again after WorkManager's backoff.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Essentials;

namespace AndroidX.Work
{
    public enum NetworkType
    {
        NotRequired,
        Connected,
        Unmetered
    }

    public enum ExistingPeriodicWorkPolicy
    {
        Replace,
        Keep
    }

    public sealed class Constraints
    {
        Constraints(NetworkType requiredNetworkType)
        {
            RequiredNetworkType = requiredNetworkType;
        }

        public NetworkType RequiredNetworkType { get; }

        public sealed class Builder
        {
            NetworkType _networkType = NetworkType.NotRequired;

            public Builder SetRequiredNetworkType(NetworkType networkType)
            {
                _networkType = networkType;
                return this;
            }

            public Constraints Build() => new Constraints(_networkType);
        }
    }

    public sealed class PeriodicWorkRequest
    {
        /// <summary>WorkManager's shortest period; shorter ones are raised to it.</summary>
        public static readonly TimeSpan MinPeriodicInterval = TimeSpan.FromMinutes(15);

        PeriodicWorkRequest(Type workerClass, TimeSpan repeatInterval, Constraints constraints)
        {
            WorkerClass = workerClass;
            RepeatInterval = repeatInterval;
            Constraints = constraints;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public Type WorkerClass { get; }
        public TimeSpan RepeatInterval { get; }
        public Constraints Constraints { get; }

        public sealed class Builder
        {
            readonly Type _workerClass;
            readonly TimeSpan _repeatInterval;
            Constraints _constraints = new Constraints.Builder().Build();

            Builder(Type workerClass, TimeSpan repeatInterval)
            {
                _workerClass = workerClass;
                _repeatInterval = repeatInterval < MinPeriodicInterval ? MinPeriodicInterval : repeatInterval;
            }

            public static Builder From<TWorker>(TimeSpan repeatInterval) where TWorker : ListenableWorker
                => new Builder(typeof(TWorker), repeatInterval);

            public Builder SetConstraints(Constraints constraints)
            {
                _constraints = constraints;
                return this;
            }

            public PeriodicWorkRequest Build() => new PeriodicWorkRequest(_workerClass, _repeatInterval, _constraints);
        }
    }

    public sealed class WorkerParameters
    {
        public WorkerParameters(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }

    public abstract class ListenableWorker
    {
        protected ListenableWorker(Context appContext, WorkerParameters workerParams)
        {
            ApplicationContext = appContext;
            Id = workerParams.Id;
        }

        public Context ApplicationContext { get; }
        public Guid Id { get; }

        public abstract class Result
        {
            public static Result Success() => new Outcome("Success");
            public static Result Retry() => new Outcome("Retry");
            public static Result Failure() => new Outcome("Failure");

            sealed class Outcome : Result
            {
                readonly string _name;

                public Outcome(string name)
                {
                    _name = name;
                }

                public override string ToString() => _name;
            }
        }
    }

    public abstract class Worker : ListenableWorker
    {
        protected Worker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public abstract Result DoWork();
    }

    public sealed class WorkManager
    {
        /// <summary>WorkManager's default backoff: exponential from 30 s, at most 5 hours.</summary>
        static readonly TimeSpan BackoffDelay = TimeSpan.FromSeconds(30);
        static readonly TimeSpan MaxBackoff = TimeSpan.FromHours(5);
        static WorkManager _instance;
        readonly Context _context;
        /// <summary>
        /// Schedules live only in this process's memory in this stub, whereas real WorkManager
        /// stores enqueued work and keeps it across app restarts.
        /// </summary>
        readonly Dictionary<string, Schedule> _uniqueWork = new Dictionary<string, Schedule>();

        WorkManager(Context context)
        {
            _context = context;
        }

        public static WorkManager GetInstance(Context context)
        {
            lock (typeof(WorkManager))
                return _instance ??= new WorkManager(context.ApplicationContext ?? context);
        }

        /// <summary>The unique periodic work enqueued so far, by name.</summary>
        public IReadOnlyDictionary<string, PeriodicWorkRequest> UniqueWork
        {
            get
            {
                lock (_uniqueWork)
                    return _uniqueWork.ToDictionary(w => w.Key, w => w.Value.Request);
            }
        }

        /// <summary>Schedules the work: it runs each time its period comes round, once its constraints hold.</summary>
        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest periodicWork)
        {
            lock (_uniqueWork)
            {
                if (_uniqueWork.TryGetValue(uniqueWorkName, out var existing))
                {
                    if (existingPeriodicWorkPolicy == ExistingPeriodicWorkPolicy.Keep)
                        return;
                    existing.Cancel();
                }
                _uniqueWork[uniqueWorkName] = new Schedule(_context, periodicWork);
            }
        }

        /// <summary>As WorkManager's test driver: the work's period has come round now.</summary>
        public void SetPeriodDelayMet(Guid workId)
        {
            lock (_uniqueWork)
                _uniqueWork.Values.FirstOrDefault(w => w.Request.Id == workId)?.PeriodMet();
        }

        sealed class Schedule
        {
            readonly CancellationTokenSource _cancel = new CancellationTokenSource();
            TaskCompletionSource _periodMet = new TaskCompletionSource();

            public Schedule(Context context, PeriodicWorkRequest request)
            {
                Request = request;
                _ = RunAsync(context, _cancel.Token);
            }

            public PeriodicWorkRequest Request { get; }

            public void Cancel() => _cancel.Cancel();

            public void PeriodMet() => _periodMet.TrySetResult();

            /// <summary>
            /// In this stub, Unmetered asks only for internet access, as Connected does, whereas
            /// real WorkManager waits for an unmetered network.
            /// </summary>
            bool ConstraintsMet => Request.Constraints.RequiredNetworkType == NetworkType.NotRequired
                || Connectivity.NetworkAccess == NetworkAccess.Internet;

            /// <summary>Runs the worker on a background thread after each period; a retry comes after the backoff instead.</summary>
            async Task RunAsync(Context context, CancellationToken token)
            {
                // The first run waits a full period (or SetPeriodDelayMet) in this stub, whereas
                // real WorkManager runs a periodic request as soon as its constraints hold and
                // then once per period.
                var delay = Request.RepeatInterval;
                var retries = 0;
                while (true)
                {
                    await Task.WhenAny(Task.Delay(delay, token), _periodMet.Task);
                    _periodMet = new TaskCompletionSource();
                    while (!token.IsCancellationRequested && !ConstraintsMet)
                        await Task.WhenAny(Task.Delay(500, token));
                    if (token.IsCancellationRequested)
                        return;
                    var result = await Task.Run(() =>
                    {
                        try
                        {
                            var worker = (Worker)Activator.CreateInstance(Request.WorkerClass, context, new WorkerParameters(Request.Id));
                            return worker.DoWork();
                        }
                        catch (Exception)
                        {
                            return ListenableWorker.Result.Failure();
                        }
                    });
                    retries = result.ToString() == "Retry" ? retries + 1 : 0;
                    delay = retries == 0 ? Request.RepeatInterval
                        : TimeSpan.FromTicks(Math.Min(BackoffDelay.Ticks << Math.Min(retries - 1, 20), MaxBackoff.Ticks));
                }
            }
        }
    }
}
