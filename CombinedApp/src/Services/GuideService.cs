/*
 * Scans the app data folder tree for info.json files and collects, as CmsMigrationRequestModel
 * entries, the trust short name and guide code each one names. Any entries found are reported to
 * App Center before the list is returned.
 */
using CombinedApp.ApiClient;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Prism.DryIoc;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CombinedApp.Services
{
    public class GuideService : IGuideService
    {
        /// <summary>
        /// Recursive search: matching files in path, plus those of every subfolder. A subfolder
        /// that denies access contributes nothing, though an access error on path itself is not
        /// caught. Union also drops duplicate paths.
        /// </summary>
        private IEnumerable<string> GetAllFiles(string path, string searchPattern)
        {
            return Directory.EnumerateFiles(path, searchPattern).Union(Directory.EnumerateDirectories(path).SelectMany(d =>
            {
                try
                {
                    return GetAllFiles(d, searchPattern);
                }
                catch (UnauthorizedAccessException)
                {
                    return Enumerable.Empty<string>();
                }
            }));
        }
        public async Task<List<CmsMigrationRequestModel>> PopulaeteOldGuidesList()
        {
            var guideinfo = new List<CmsMigrationRequestModel>();
            foreach (string infoFile in GetAllFiles(FileSystem.AppDataDirectory, "info.json").ToArray())
            {
                if (infoFile.Contains("info.json") && File.Exists(infoFile))
                {
                    try
                    {
                        // A file that is not valid JSON, or that lacks a "trust" or "guide" object,
                        // is skipped and the scan goes on.
                        var info = JObject.Parse(File.ReadAllText(infoFile));
                        // An entry is added only when both values are non-null strings.
                        if ((string)info["trust"]["shortname"] != null && (string)info["guide"]["code"] != null)
                        {

                            guideinfo.Add(new CmsMigrationRequestModel()
                            {
                                TrustShortCode = (string)info["trust"]["shortname"],
                                GuideCode = (string)info["guide"]["code"]
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Found entries are sent as a tracked error whose properties hold the indented JSON of
            // the list, using a new message-less Exception; the list is returned either way.
            if (guideinfo.Count > 0 )
            {
                Crashes.TrackError(new Exception(), new Dictionary<string, string> {
                        { "FOUND GUIDE INFO",  JsonConvert.SerializeObject(guideinfo, Newtonsoft.Json.Formatting.Indented) }
                    });
            }
            return guideinfo;
        }
    }
}
