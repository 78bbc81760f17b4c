using System;
using Android.Content;
using AndroidX.Work;
using CombinedApp.Interfaces;
using NLog;
using Prism.Ioc;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// The periodic "Metrics" work: sends the stored metrics to the server. A failed or offline send is
    /// retried by WorkManager.
    /// </summary>
    public class MetricsWorker : Worker
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public MetricsWorker(Context context, WorkerParameters workerParams) : base(context, workerParams)
        {
        }

        public override Result DoWork()
        {
            try
            {
                var metricsService = ContainerLocator.Container.Resolve<IMetricsService>();
                var sent = metricsService.SendMetricsToServer().GetAwaiter().GetResult();
                return sent ? Result.Success() : Result.Retry();
            }
            catch (Exception e)
            {
                Logger.Error(e, "MetricsWorker");
                return Result.Retry();
            }
        }
    }
}
