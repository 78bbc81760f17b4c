using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Interfaces;
using Microsoft.AppCenter.Crashes;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CombinedApp.Helpers
{
    /// <summary>
    /// Uploads every locally queued metric in one request and deletes the sent ones only when the
    /// server answers 200.
    /// </summary>
    public class MetricsHelper : IMetricsService
    {
        private MetricsClient _metricClient;
        private RenreliaHttpClientFactory _clientFactory;

        private ILogger Logger = LogManager.GetLogger("MetricsHelper");

        public MetricsHelper(RenreliaHttpClientFactory clientFactory)
        {
            this._clientFactory = clientFactory;
            Logger.Info("MetricsHelper has been constructed");
        }

        public async Task<bool> SendMetricsToServer()
        {
            Logger.Info("SendMetricsToServer called");

            var complete = true;
            // Offline returns false, the same as a failed upload, so callers cannot tell the two
            // apart.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            using (var context = new DataContext(App.DatabasePath))
            {
                // Applies pending migrations so the Metrics table exists before the raw SELECT.
                context.Database.Migrate();

                //get all metrics
                var metrics = context.Metrics.FromSqlRaw("SELECT * FROM Metrics").ToList();

                // An empty table counts as success and makes no network call.
                if (metrics.Count == 0)
                    return true;

                try
                {
                    _metricClient = _clientFactory.CreateRenreliaMetricsClient();

                    // Without a current guide the organisation is sent as the literal text "NULL".
                    var result = await  _metricClient.RecordMetricsAsync(App.UserProfile?.CurrentGuide?.OrganisationShortCode ?? "NULL", metrics);

                    if (result.StatusCode == 200)
                    {
                        // Deletes only the rows that were sent (ids grow, so those up to the last
                        // sent); metrics written during the upload stay for the next one.
                        await context.Database.ExecuteSqlRawAsync("DELETE FROM Metrics WHERE Id <= {0}", metrics.Max(m => m.Id));
                    }
                    else
                    {
                        complete = false;
                    }

                    result.Dispose();
                }
                catch (ApiException e)
                {
                    // Exceptions are reported and return false, as nothing was deleted.
                    Crashes.TrackError(e, new Dictionary<string, string> { { "API EXCEPTION", "Connection: " + Connectivity.NetworkAccess.ToString() } });
                    complete = false;
                }
                catch (System.Exception e)
                {
                    Crashes.TrackError(e,new Dictionary<string, string> { { "NONAPI EXCEPTION", "Connection: " + Connectivity.NetworkAccess.ToString() } });
                    complete = false;
                }
            }
            return complete;
        }
    }
}
