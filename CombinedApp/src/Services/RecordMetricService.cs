/*
 * Records a usage metric locally. It builds a metric model from the event arguments, the current
 * location, the device platform and the user's profile fields, then adds and saves it through a
 * repository resolved from a new container scope. Any failure is reported to crash reporting and
 * swallowed, so callers never see an exception from RecordMetric.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.Helpers;
using Microsoft.AppCenter.Crashes;
using Prism.Ioc;
using Xamarin.Essentials;

namespace CombinedApp.Services
{
    public class RecordMetricService : IRecordMetric
    {
        /// <summary>
        /// ModelType falls back to the value mapped from the current guide's app name when none is
        /// passed; Lat and Lng stay null when no location is known.
        /// </summary>
        public async Task RecordMetric(MetricType mtype, string objectId = null, int? modelType = null, int? ref1 = null, int? ref2 = null, string ref3 = null)
        {
            try
            {
                using var sc = ContainerLocator.Container.CreateScope();

                var mdb = sc.Resolve<IMetricRepository>();
                var model = new MetricModel
                {
                    Lat = App.CurrentLocation?.Latitude,
                    Lng = App.CurrentLocation?.Longitude,
                    MetricTypeId = (int) mtype,
                    ModelType = modelType ?? (int) Constants.GetMetricModelTypeFromAppName(App.UserProfile.CurrentGuide.AppNameEnum),
                    Os = "mobile",
                    ObjectId = objectId,
                    Reference = ref1,
                    Reference2 = ref2,
                    Reference3 = ref3,
                    DeviceId = -99,
                    AttributeValues = GetAttributeValues()
                };
                // Both the add and the save run inside the scope, which is disposed once the save
                // completes or fails.
                await mdb.AddAsync(model);
                await mdb.SaveAsync();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception,
                    new Dictionary<string, string>() {{"Metrics ERROR", $"{mtype}"}});
            }

        }

        /// <summary>
        /// Profile ids are stored as strings, and each one is null when the profile or that id is
        /// missing. LocalTime holds the UTC clock formatted with the en-GB general pattern, with
        /// the day before the month.
        /// </summary>
        private static Dictionary<string, string> GetAttributeValues()

        {
            Dictionary<string, string> mdict = new Dictionary<string, string>();
            mdict.Add("PracticeId",App.UserProfile?.PracticeAreaId?.ToString());
            mdict.Add("GradeId", App.UserProfile?.GradeId?.ToString());
            mdict.Add("ProfessionId", App.UserProfile?.ProfessionId?.ToString());
            mdict.Add("OS", DeviceInfo.Platform.ToString());
            
            mdict.Add("VisitorId", App.UserProfile?.VisitorId?.ToString());
            mdict.Add("LocalTime", DateTime.UtcNow.ToString("G", CultureInfo.GetCultureInfo("en-GB")));
            return mdict;
        }
    }
}
