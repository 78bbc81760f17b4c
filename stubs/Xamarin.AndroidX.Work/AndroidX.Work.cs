// Stand-in for AndroidX WorkManager (Xamarin.AndroidX.Work): WorkManager keeps the unique periodic work
// enqueued; RunAll() runs each due job once the way the phone would, creating its Worker with (Context,
// WorkerParameters) and calling DoWork.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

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
        static WorkManager _instance;
        readonly Context _context;
        readonly Dictionary<string, PeriodicWorkRequest> _uniqueWork = new Dictionary<string, PeriodicWorkRequest>();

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
                    return new Dictionary<string, PeriodicWorkRequest>(_uniqueWork);
            }
        }

        public void EnqueueUniquePeriodicWork(string uniqueWorkName, ExistingPeriodicWorkPolicy existingPeriodicWorkPolicy, PeriodicWorkRequest periodicWork)
        {
            lock (_uniqueWork)
            {
                if (existingPeriodicWorkPolicy == ExistingPeriodicWorkPolicy.Keep && _uniqueWork.ContainsKey(uniqueWorkName))
                    return;
                _uniqueWork[uniqueWorkName] = periodicWork;
            }
        }

        /// <summary>Runs every enqueued periodic work once (as when its period comes round) and gives each result.</summary>
        public IList<KeyValuePair<string, ListenableWorker.Result>> RunAll()
        {
            var results = new List<KeyValuePair<string, ListenableWorker.Result>>();
            foreach (var work in UniqueWork.ToList())
            {
                var worker = (Worker)Activator.CreateInstance(work.Value.WorkerClass, _context, new WorkerParameters(work.Value.Id));
                results.Add(new KeyValuePair<string, ListenableWorker.Result>(work.Key, worker.DoWork()));
            }
            return results;
        }
    }
}
