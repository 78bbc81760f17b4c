/*
 * Turns a guide's update response into scheduled downloads: organisation (MF) files per shortcode,
 * and shared core (CF) files under the "_" key. For each kind, the highest event Id in the batch
 * is kept in App.MaxEvents and saved as the "maxEvents" preference. Then one of three things
 * happens: the whole zip record is created or reset, or, when a zip record already exists and the
 * batch has 1 to 14 events, each event's file is added, removed or ignored on its own.
 * FileDownload records are found and stored through an IFileDownloadRepository resolved from a
 * fresh container scope. The resulting lists go to IDownloadTaskManager.ScheduleDownloads.
 * Relative paths taken from event content are checked against their base folder before use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CombinedApp.ApiClient;
using CombinedApp.DAL;
using CombinedApp.DAL.Entities;
using CombinedApp.Extensions;
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using ImTools;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using NLog;
using Prism.Ioc;
using Xamarin.Essentials;

namespace CombinedApp.Services
{
    public class FileDownloadService
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        private IDownloadTaskManager _dl;
        /// <summary>
        /// Static, so the path is computed once per process from the app data folder; the
        /// constructor makes sure the folder exists.
        /// </summary>
        private static readonly string TempFolderPath = Path.Combine(FileSystem.AppDataDirectory, "Temp");
        /// <summary>
        /// Lets one caller at a time into the repository section of ProcessOrgFileEvents within
        /// this service instance; no other method here takes it.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public FileDownloadService(IDownloadTaskManager dl)
        {
            _dl = dl;
            Directory.CreateDirectory(TempFolderPath);
        }

        /// <summary>
        /// A null guide returns without touching directories, preferences or the scheduler.
        /// </summary>
        public async Task ProcessGuideFiles(UpdateResponse guide)
        {
            if (guide == null) return;
            CreateMoDirectories(guide.ShortCode);

            // Core work runs first and may schedule the core zip itself through
            // ScheduleCoreZipDownload (with false); only the per-file core downloads it returns
            // are scheduled here, ahead of the organisation files.
            await _dl.ScheduleDownloads(await ProcessCoreFileEvents(guide), true);

            var guideFilesForDownload = await ProcessOrgFileEvents(guide);
            foreach (var download in guideFilesForDownload)
            {
                Logger.Debug($"Creating download task for {download.Id}:{download.Shortcode}:{download.SourceUrl}");
            }

            // Saves App.MaxEvents again after both helpers have updated it, so the preference
            // holds both the CF and MF maxima before the organisation downloads are handed over.
            Preferences.Set("maxEvents", JsonConvert.SerializeObject(App.MaxEvents));
            await _dl.ScheduleDownloads(guideFilesForDownload, true);
        }

        /// <summary>
        /// Creates UserImages/&lt;shortCode&gt; under app data, the folder AddOrgFile checks
        /// organisation file names against.
        /// </summary>
        private void CreateMoDirectories(string shortCode)
        {
            Directory.CreateDirectory(GetUserImagesDirectory(shortCode));
        }

        private string GetUserImagesDirectory(string shortCode)
        {
            return Path.Combine(FileSystem.AppDataDirectory, "UserImages", shortCode);
        }

        /// <summary>
        /// Picks one action for the shortcode's user images zip: create its record, queue
        /// single-file work for a small batch, reset a finished record, or do nothing. It returns
        /// the created or updated records for scheduling.
        /// </summary>
        private async Task<List<FileDownload>> ProcessOrgFileEvents(UpdateResponse guide)
        {
            var createdTasks = new List<FileDownload>();

            if (!App.MaxEvents.ContainsKey(guide.ShortCode))
            {
                App.MaxEvents.Add(guide.ShortCode, new Dictionary<string, int>());
            }
            if (!App.MaxEvents[guide.ShortCode].ContainsKey("MF"))
            {
                App.MaxEvents[guide.ShortCode].Add("MF", 0);
            }

            // Always the stored value, since the two checks above guarantee both keys exist; for a
            // new shortcode it is 0.
            var storedMoMaxId = App.MaxEvents.ContainsKey(guide.ShortCode) ? App.MaxEvents[guide.ShortCode]["MF"] : 0;

            var moFileEvents = guide.NewEvents.Where(e => e.MessageType == "MF").ToList();
            // Example: MF events with Ids 41, 57 and 50 set the entry to 57; with no MF events the
            // stored value is kept. The new value comes from this batch alone and is not compared
            // with the stored one.
            App.MaxEvents[guide.ShortCode]["MF"] = moFileEvents.Any() ? moFileEvents.Max(a => a.Id) : storedMoMaxId;
            var moMaxEventId = App.MaxEvents[guide.ShortCode]["MF"];

            Preferences.Set("maxEvents", JsonConvert.SerializeObject(App.MaxEvents));


            try
            {
                // Serialises the find-then-add-or-update sequence; the MaxEvents update above runs
                // outside it.
                await _semaphore.WaitAsync();
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var repository = sc.Resolve<IFileDownloadRepository>();

                    // The zip record is keyed by shortcode and the zip URL from the response, so a
                    // changed UserImagesZipFile URL finds no record and a new one is created.
                    var moFileDownload = repository.Find(d => d.Shortcode == guide.ShortCode
                    && d.SourceUrl == guide.UserImagesZipFile);
                    // 1. If we don't have a zip file then create one
                    if (moFileDownload == null)
                    {
                        Logger.Debug("Create FileDownload for " + guide.ShortCode);
                        // The new record carries the current MF maximum and an empty unzip path;
                        // it is returned for ProcessGuideFiles to schedule.
                        createdTasks.Add(await repository.AddAsync(new FileDownload(
                            shortcode: guide.ShortCode,
                            sourceUrl: guide.UserImagesZipFile,
                            unzipPath: "",
                            maxEventId: moMaxEventId)
                        {
                            UnzipPath = ""
                        }));
                    }
                    // 2. Else if we have some file events
                    else if (moFileEvents.Any() && moFileEvents.Count < 15)
                    {
                        // Reached only with an existing record and 1 to 14 MF events; the zip
                        // record itself is left untouched.
                        Logger.Debug("Process organisation file events list");
                        createdTasks.AddRange(await ProcessOrganisationFileEvents(moFileEvents, guide.ShortCode));
                    }
                    // 3. Else if the zip file is complete
                    //      i.e It was downloaded, ok or failed
                    else if (moFileDownload.IsComplete)
                    {
                        // A failed zip is downloaded again, as is one left behind by a bump of at
                        // least 15 events. Incomplete zips fall to the branch below.
                        if (moFileDownload.IsFailed || (moFileDownload.MaxEventId < moMaxEventId
                            && moFileEvents.Count >= 15))
                        {
                            Logger.Debug($"Resetting FileDownload {moFileDownload.Id} : {moFileDownload.SourceUrl}");
                            // Example: a completed zip stored at MaxEventId 100, with a batch of
                            // 20 events reaching 130, is reset to 130 and queued again.
                            ResetFileDownload(moFileDownload, moMaxEventId);
                            createdTasks.Add(await repository.UpdateAsync(moFileDownload, moFileDownload.Id));
                        }
                    }

                    // 4. else there is nothing to do
                    else
                    {
                        // Reached when the record is not complete and the batch is either empty or
                        // has 15 or more events; the record is not queued again.
                        Logger.Debug($"UserImages FileDownload {moFileDownload.Id} is still outstanding");
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _semaphore.Release();
            }

            return createdTasks;
        }

        /// <summary>
        /// Mutates and returns the same instance so the downloader sees a fresh job: not complete,
        /// not failed, no attempts, and stamped with the event Id it now covers. Callers still
        /// persist it through the repository.
        /// </summary>
        private FileDownload ResetFileDownload(FileDownload source, int maxEventId)
        {
            source.IsComplete = false;
            source.IsFailed = false;
            source.AttemptCount = 0;
            source.MaxEventId = maxEventId;
            return source;
        }

        /// <summary>
        /// The returned core patches are scheduled by ProcessGuideFiles; the downloader saves them.
        /// </summary>
        private async Task<List<FileDownload>> ProcessCoreFileEvents(UpdateResponse guide)
        {
            // Core counterpart of ProcessOrgFileEvents, using the "_" key and "CF" events. It
            // returns per-file downloads only, while zip downloads are scheduled inside
            // ScheduleCoreZipDownload.
            var createdTasks = new List<FileDownload>();
            if (guide == null) return createdTasks;


            if (!App.MaxEvents.ContainsKey("_"))
            {
                App.MaxEvents.Add("_", new Dictionary<string, int>());
            }
            if (!App.MaxEvents["_"].ContainsKey("CF"))
            {
                App.MaxEvents["_"].Add("CF", 0);
            }

            var storedCoMaxId = App.MaxEvents.ContainsKey("_") ? App.MaxEvents["_"]["CF"] : 0;

            var coFileEvents = guide.NewEvents.Where(e => e.MessageType == "CF").ToList();
            // Must run before ScheduleCoreZipDownload below, which reads this entry to stamp or
            // compare the core zip record.
            App.MaxEvents["_"]["CF"] = coFileEvents.Any() ? coFileEvents.Max(a => a.Id) : storedCoMaxId;

            Preferences.Set("maxEvents", JsonConvert.SerializeObject(App.MaxEvents));


            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var repository = sc.Resolve<IFileDownloadRepository>();
                // Looked up by URL alone, whereas ScheduleCoreZipDownload also matches the "_"
                // shortcode.
                var coreFileDownload = repository.Find(d => d.SourceUrl == Constants.EnvirontmentCoreFilesZipUrl);
                if (coreFileDownload == null)
                {
                    // With no record yet, the zip is fetched whatever the batch size, including
                    // when there are no CF events.
                    await ScheduleCoreZipDownload();
                }
                else if (guide.NewEvents.Any(e => e.MessageType == "CF"))
                {
                    // Batches of 15 or more go to the zip instead; with a record and no CF events
                    // nothing happens.
                    if (guide.NewEvents.Count(e => e.MessageType == "CF") < 15)
                    {
                        Logger.Debug("Process core file events list");
                        createdTasks.AddRange(await ProcessCoreFileEvents(guide.NewEvents.Where(e => e.MessageType == "CF").ToList()));
                    }
                    else
                    {
                        Logger.Debug("Process core file zip");
                        await ScheduleCoreZipDownload();
                    }
                }
            }

            return createdTasks;
        }

        /// <summary>
        /// Makes sure the core zip record exists and is current, saves, and schedules it with false
        /// only when it was created or reset.
        /// </summary>
        public async Task ScheduleCoreZipDownload()
        {
            var downloadRequired = true;

            if (!App.MaxEvents.ContainsKey("_"))
            {
                App.MaxEvents.Add("_", new Dictionary<string, int>());
            }
            if (!App.MaxEvents["_"].ContainsKey("CF"))
            {
                App.MaxEvents["_"].Add("CF", 0);
            }
            // Example: with a stored CF maximum of 80 and a completed record at 60, the record is
            // reset to 80 and scheduled; a record at 80 or higher is left alone.
            int coMaxEventId = App.MaxEvents["_"]["CF"];

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var repository = sc.Resolve<IFileDownloadRepository>();
                var coreZipDownload = await repository.FindAsync(f => f.Shortcode == "_"
                    && f.SourceUrl == Constants.EnvirontmentCoreFilesZipUrl);

                if (coreZipDownload == null)
                {
                    coreZipDownload = await repository.AddAsync(new FileDownload(
                        shortcode: "_",
                        sourceUrl: Constants.EnvirontmentCoreFilesZipUrl,
                        maxEventId: coMaxEventId));
                }
                else if (coreZipDownload.IsComplete && (coreZipDownload.IsFailed || coreZipDownload.MaxEventId < coMaxEventId))
                {
                    ResetFileDownload(coreZipDownload, coMaxEventId);
                    await repository.UpdateAsync(coreZipDownload, coreZipDownload.Id);
                }
                else
                {
                    // An incomplete record is already pending, and a complete, unfailed record
                    // whose MaxEventId is at or above the stored maximum is current.
                    downloadRequired = false;
                }
                // Saved on every path, before anything is scheduled.
                await repository.SaveAsync();

                if (downloadRequired)
                {
                    await _dl.ScheduleDownloads(new List<FileDownload>() { coreZipDownload }, false);
                }

            }
        }

        /// <summary>
        /// Parses each event's JSON content into an AppFile and dispatches it on MessageAction.
        /// Events that fail to parse, and actions that yield no record, are left out of the result.
        /// </summary>
        public async Task<List<FileDownload>> ProcessOrganisationFileEvents(List<EventMessage> orgFileEvents, string shortcode)
        {
            var createdDownloadTasks = new List<FileDownload>();
            if (orgFileEvents == null || !orgFileEvents.Any()) return createdDownloadTasks;

            var storedOrgEvents = App.MaxEvents.GetShortcodeMaxEvents(shortcode);
            // Uses the stored MF maximum when present (ProcessOrgFileEvents sets it first) and
            // falls back to the batch maximum otherwise; every record in the batch gets the same
            // value.
            int moMaxEventId = storedOrgEvents.ContainsKey("MF") ? storedOrgEvents["MF"] : orgFileEvents.Max(o => o.Id);

            foreach (var eventMessage in orgFileEvents)
            {
                if (eventMessage.Content.TryParseJsonToType(out AppFile orgFile))
                {
                    var orgFileResult = await ProcessOrgFileWork(orgFile, eventMessage.MessageAction, shortcode, moMaxEventId);
                    if (orgFileResult != null) createdDownloadTasks.Add(orgFileResult);
                }
            }

            return createdDownloadTasks;
        }

        /// <summary>
        /// Queues every core file in the list directly, first creating the folders their relative
        /// names need under app data; null or empty input returns without scheduling.
        /// </summary>
        public async Task ProcessCoreAppFiles(List<AppFile> coreFiles)
        {
            if (coreFiles == null || !coreFiles.Any()) return;

            var coreDownloadList = new List<FileDownload>();
            // Reads the entry without the existence checks used elsewhere, so the "_"/"CF" entry
            // must already be set.
            var cfMaxEventId = App.MaxEvents["_"]["CF"];
            // Each folder is the file name with its last '/' segment removed, e.g.
            // "css/fonts/a.woff" gives "css/fonts". A bare name such as "a.png" gives an empty
            // path, which resolves to app data itself. Distinct avoids creating the same folder
            // twice.
            var folders = coreFiles.Select(f => Path.Combine(f.Filename.Split('/').RemoveAt(f.Filename.Split('/').Length - 1))).Distinct().ToList();
            Logger.Debug(JsonConvert.SerializeObject(folders, Newtonsoft.Json.Formatting.Indented));
            foreach (var folder in folders)
            {
                // A folder that is rooted, or whose .. segments climb out of app data, is skipped.
                if (!IsWithinDirectory(FileSystem.AppDataDirectory, folder))
                {
                    Logger.Warn($"Skipping core folder outside app data: {folder}");
                    continue;
                }
                Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, folder));
            }

            foreach (var file in coreFiles)
            {
                try
                {
                    var split = file.Filename.Split('/').ToList();
                    var filename = split.Last();
                    var unzipPath = Path.Combine(split.ToArray());
                    // Each file is checked on its full relative path; one that fails is logged and
                    // left out of the batch.
                    if (!IsWithinDirectory(FileSystem.AppDataDirectory, unzipPath))
                    {
                        Logger.Warn($"Skipping core file outside app data: {file.Filename}");
                        continue;
                    }
                    var unzipCoreFile = new FileDownload(
                        shortcode: "_",
                        sourceUrl: file.Url,
                        unzipPath: unzipPath,
                        maxEventId: cfMaxEventId);

                    coreDownloadList.Add(unzipCoreFile);
                }
                catch (Exception e)
                {
                    // A failure on one file is reported and the loop moves on, so the rest of the
                    // list is still scheduled.
                    Console.WriteLine("ERROR:" + e.Message);
                    Crashes.TrackError(e);
                }
            }

            await _dl.ScheduleDownloads(coreDownloadList, true);
        }

        public async Task<List<FileDownload>> ProcessCoreFileEvents(List<EventMessage> coreFileEvents)
        {
            // Read before the null check, so the "_"/"CF" entry must exist even for an empty list;
            // ProcessCoreFileEvents(UpdateResponse) sets it before calling here.
            int cfMaxEventId = App.MaxEvents["_"]["CF"];
            var createdDownloadTasks = new List<FileDownload>();

            if (coreFileEvents == null || !coreFileEvents.Any()) return createdDownloadTasks;

            foreach (var eventMessage in coreFileEvents)
            {
                if (eventMessage.Content.TryParseJsonToType(out AppFile coreFile))
                {
                    var coreFileResult = await ProcessCoreFileWork(coreFile, eventMessage.MessageAction, cfMaxEventId);
                    if (coreFileResult != null) createdDownloadTasks.Add(coreFileResult);
                }
            }

            return createdDownloadTasks;
        }

        /// <summary>
        /// AD and UP both yield a new core download; RM deletes the local file and yields nothing;
        /// PB and any other action are ignored.
        /// </summary>
        private async Task<FileDownload> ProcessCoreFileWork(AppFile fileEntity, string action, int maxEventId)
        {
            switch (action)
            {
                case "PB":
                default:
                    return null;
                case "AD":
                    return await AddCoreFile(fileEntity, maxEventId);
                case "RM":
                    await FileHelper.DeleteCoreFile(fileEntity);
                    return null;
                case "UP":
                    return await AddCoreFile(fileEntity, maxEventId);
            }
        }

        /// <summary>
        /// Same mapping as ProcessCoreFileWork, with deletes and adds scoped to the shortcode.
        /// </summary>
        private async Task<FileDownload> ProcessOrgFileWork(AppFile fileEntity, string action, string shortcode, int maxEventId)
        {
            switch (action)
            {
                case "PB":
                default:
                    return null;
                case "AD":
                    return await AddOrgFile(fileEntity, shortcode, maxEventId);
                case "RM":
                    await FileHelper.DeleteOrgFile(fileEntity, shortcode);
                    return null;
                case "UP":
                    return await AddOrgFile(fileEntity, shortcode, maxEventId);
            }
        }

        /// <summary>
        /// Stores a single organisation file download through the repository and returns it. A file
        /// name that escapes the shortcode's UserImages folder, or any exception, yields null.
        /// </summary>
        public async Task<FileDownload> AddOrgFile(AppFile orgFile, string shortcode, int maxEventId)
        {
            try
            {
                // Relative to app data, matching the folder GetUserImagesDirectory builds.
                var unzipPath = Path.Combine("UserImages", shortcode, orgFile.Filename);
                if (!IsWithinDirectory(GetUserImagesDirectory(shortcode), orgFile.Filename))
                {
                    Logger.Warn($"Skipping org file outside user images folder: {orgFile.Filename}");
                    return null;
                }
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var repository = sc.Resolve<IFileDownloadRepository>();
                    // Path.Combine with a single argument returns it unchanged, so the source URL
                    // is Url followed directly by Filename, with no separator added.
                    return await repository.AddAsync(new FileDownload(
                        shortcode: shortcode,
                        sourceUrl: Path.Combine(orgFile.Url + orgFile.Filename),
                        unzipPath: unzipPath,
                        maxEventId: maxEventId));
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "AddOrgFile");
                Crashes.TrackError(e, new Dictionary<string, string> {
                                { "Org File Single Download",  "Error downloading individual MF from a publish update" }
                            });
            }
            return null;
        }

        /// <summary>
        /// Unlike AddOrgFile, builds the record without touching the repository; the caller
        /// schedules it.
        /// </summary>
        public static async Task<FileDownload> AddCoreFile(AppFile coreFile, int maxEventId)
        {
            try
            {
                var split = coreFile.Filename.Split('/').ToList();
                var filename = split.Last();
                var unzipPath = Path.Combine(split.ToArray());
                if (!IsWithinDirectory(FileSystem.AppDataDirectory, unzipPath))
                {
                    Logger.Warn($"Skipping core file outside app data: {coreFile.Filename}");
                    return null;
                }

                return new FileDownload(
                    shortcode: "_",
                    sourceUrl: coreFile.Url,
                    unzipPath: unzipPath,
                    maxEventId: maxEventId);
            }
            catch (Exception e)
            {
                Logger.Error(e, "AddCoreFile");
                Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Resolves the combined path, which collapses .. segments and lets a rooted relativePath
        /// replace the base. It then requires the result to be the base or to lie below it.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string relativePath)
        {
            // Trailing separators are trimmed from both sides so "/data/app/" and "/data/app"
            // compare equal.
            var basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, relativePath ?? string.Empty)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The separator in the prefix stops a sibling such as "/data/app2" matching base
            // "/data/app". The comparison is ordinal and case-sensitive, and a null or empty
            // relativePath returns true.
            return fullPath == basePath
                || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}
