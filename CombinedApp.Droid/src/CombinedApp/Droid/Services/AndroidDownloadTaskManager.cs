/*
 * Records reach the shared _pending queue through ScheduleDownloads, and StartPending chains a
 * drain run onto _running, so drains run strictly one after another. Each drain takes records from
 * the front of the queue and hands them to DownloadAsync, which tries each one up to MaxAttempts
 * times and then saves its final state. ClearTasks replaces the cancellation source, which stops
 * the drains already chained while later ones get a fresh token. Going back online restarts
 * draining. UpdateCheck is separate: it asks the server for guide updates and broadcasts
 * "guideUpdated" when the update service applies one.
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
using CombinedApp.Helpers;
using CombinedApp.Interfaces;
using CombinedApp.Services;
using Microsoft.AppCenter.Crashes;
using NLog;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Droid.Services
{
    /// <summary>
    /// Downloads the queued FileDownload records one after another in the background. A zip is saved
    /// under Temp and unpacked - the core files ("_") into the app data root, organisation images into
    /// UserImages/shortcode - and a single file is written to its unzip path (or, without one, into
    /// UserImages/shortcode). Each record ends complete, or complete and failed after MaxAttempts tries.
    /// </summary>
    public class AndroidDownloadTaskManager : IDownloadTaskManager
    {
        private static Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// AttemptCount is kept on the record, so a record scheduled again after earlier tries gets
        /// fewer tries here; one already at 3 is marked failed after a single try.
        /// </summary>
        private const int MaxAttempts = 3;
        /// <summary>
        /// The wait is not given the token, so ClearTasks during a pause stops the loop only after
        /// the second has passed.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Kept in first-in, first-out order; its lock also guards _cts and _running.
        /// </summary>
        private readonly List<FileDownload> _pending = new List<FileDownload>();
        /// <summary>
        /// Each drain captures the token that is current when StartPending runs.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Tail of the drain chain; it starts completed so the first drain begins at once.
        /// </summary>
        private Task _running = Task.CompletedTask;

        public AndroidDownloadTaskManager()
        {
            // Anything queued while offline starts downloading as soon as internet access returns.
            Connectivity.ConnectivityChanged += (sender, e) =>
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                    StartPending();
            };
        }

        /// <summary>
        /// Records not saved yet are added to the FileDownloads table first. Immediate downloads start
        /// now; the others start once the device is online, now or when it comes back online.
        /// </summary>
        public async Task ScheduleDownloads(IList<FileDownload> files, bool immediate = false)
        {
            // A null or empty list saves nothing and starts no drain.
            if (files == null || !files.Any()) return;

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var repository = sc.Resolve<IFileDownloadRepository>();
                foreach (var file in files.Where(f => f != null && f.Id == 0))
                {
                    await repository.AddAsync(file);
                }
            }

            lock (_pending)
            {
                // A record whose Id still waits in the queue is skipped; one already taken by a
                // running drain can be queued again.
                _pending.AddRange(files.Where(f => f != null && _pending.All(p => p.Id != f.Id)));
                // An immediate request starts a drain even offline, where each try fails and the
                // record ends failed.
                if (immediate || Connectivity.NetworkAccess == NetworkAccess.Internet)
                    StartPending();
            }
        }

        private void StartPending()
        {
            lock (_pending)
            {
                var token = _cts.Token;
                // The new drain waits for the previous one however it ended. Two quick calls chain
                // two drains, and the second finds the queue empty and returns.
                _running = _running.ContinueWith(_ => RunPendingAsync(token), TaskScheduler.Default).Unwrap();
            }
        }

        /// <summary>
        /// Completes when every download started so far has finished.
        /// </summary>
        public Task WhenIdle()
        {
            // A drain chained after this call is not part of the returned task.
            lock (_pending) return _running;
        }

        public async Task UpdateCheck(string shortCode, int currentGuideId, int currentPackageId)
        {
            try
            {
                using (var sc = ContainerLocator.Container.CreateScope())
                {
                    var http = sc.Resolve<IHttpService>();
                    var guideUpdateService = sc.Resolve<IGuideUpdateService>();

                    var updateResponses = await http.UpdateCheckWrapper(shortCode, currentGuideId, currentPackageId);
                    // A null or empty answer means there is no update.
                    if (updateResponses == null || !updateResponses.Any())
                    {
                        Logger.Info($"No update for guide {currentGuideId}");
                        return;
                    }

                    if (await guideUpdateService.ProcessGuideUpdateResponse(updateResponses))
                    {
                        // Sends the answer for the current guide, or the first one when none
                        // matches it.
                        var guide = updateResponses.FirstOrDefault(u => u.GuideId == currentGuideId) ?? updateResponses.First();
                        MessagingCenter.Send<PrismApplicationBase, UpdateResponse>(PrismApplicationBase.Current, "guideUpdated", guide);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, $"UpdateCheck {shortCode}, GuideId={currentGuideId}, PackageId={currentPackageId}");
                // Errors are logged and reported but not rethrown, so callers never see a failure.
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Drops the downloads still waiting; one already running finishes.
        /// </summary>
        public void ClearTasks()
        {
            lock (_pending)
            {
                // Cancel and replace under the lock, so no drain can take an item between the
                // cancel and the clear.
                _cts.Cancel();
                _cts = new CancellationTokenSource();
                _pending.Clear();
            }
        }

        private async Task RunPendingAsync(CancellationToken token)
        {
            // Cancellation is checked between records; a record already started runs its own loop.
            while (!token.IsCancellationRequested)
            {
                FileDownload next;
                lock (_pending)
                {
                    if (!_pending.Any()) return;
                    next = _pending[0];
                    // Only the removal is locked; the download runs outside the lock so scheduling
                    // is not blocked meanwhile.
                    _pending.RemoveAt(0);
                }

                await DownloadAsync(next, token);
            }
        }

        private async Task DownloadAsync(FileDownload file, CancellationToken token)
        {
            var appData = FileSystem.AppDataDirectory;
            var isZip = string.Equals(Path.GetExtension(file.TargetFile), ".zip", StringComparison.OrdinalIgnoreCase);
            var userImages = Path.Combine(appData, "UserImages", file.Shortcode ?? "_");
            // With Shortcode "abc", "guide.zip" goes to {appData}/Temp/abc/guide.zip. A non-zip
            // with UnzipPath "x/y.png" goes to {appData}/x/y.png, and without one to
            // {appData}/UserImages/abc/{TargetFile}. A null Shortcode uses "_".
            var target = isZip
                ? Path.Combine(appData, "Temp", file.Shortcode ?? "_", file.TargetFile)
                : !string.IsNullOrEmpty(file.UnzipPath) ? Path.Combine(appData, file.UnzipPath) : Path.Combine(userImages, file.TargetFile);

            using (var sc = ContainerLocator.Container.CreateScope())
            {
                var http = sc.Resolve<IHttpService>();
                var repository = sc.Resolve<IFileDownloadRepository>();
                var recorder = sc.Resolve<IRecordMetric>();

                // If the token is already cancelled, no try is made, but the record is still saved
                // unchanged below.
                while (!token.IsCancellationRequested)
                {
                    file.AttemptCount++;
                    try
                    {
                        Logger.Debug($"Downloading {file.Id}:{file.SourceUrl} to {target}, attempt {file.AttemptCount}");
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        await http.DownloadFileAsync(file.SourceUrl, target);

                        if (isZip)
                        {
                            await recorder.RecordMetric(MetricType.ZipFileDidFinish, file.Shortcode, ref1: file.Id, ref2: file.AttemptCount, ref3: file.SourceUrl);
                            // Checked before unzipping, so a missing file counts as a failed try.
                            if (!File.Exists(target))
                            {
                                await recorder.RecordMetric(MetricType.ZipFileMissing, file.Shortcode, ref1: file.Id, ref2: file.AttemptCount, ref3: file.SourceUrl);
                                throw new FileNotFoundException("Downloaded zip not found", target);
                            }

                            // Core files unpack at the app data root, organisation images into their folder.
                            var destination = !string.IsNullOrEmpty(file.UnzipPath) ? Path.Combine(appData, file.UnzipPath)
                                : file.Shortcode == "_" ? appData : userImages;
                            // Only a Shortcode of exactly "_" unpacks into the app data root. A
                            // null Shortcode goes to userImages, which is UserImages/_.
                            Directory.CreateDirectory(destination);
                            if (!await FileHelper.ExtractZipFile(target, destination, file.Id))
                                throw new IOException($"Could not unzip {file.TargetFile}");
                            await recorder.RecordMetric(MetricType.ZipFileComplete, file.Shortcode, ref1: file.Id, ref2: file.AttemptCount, ref3: file.SourceUrl);
                        }

                        // Success clears the error and failure flag left by earlier failed tries.
                        file.IsComplete = true;
                        file.IsFailed = false;
                        file.ErrorDetails = null;
                        break;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, $"Download {file.Id}:{file.SourceUrl} failed, attempt {file.AttemptCount}");
                        file.ErrorDetails = e.Message;
                        // Tries 1 and 2 are retried after the delay; a failure on try 3 marks the
                        // record complete and failed.
                        if (file.AttemptCount < MaxAttempts)
                        {
                            if (isZip)
                                await recorder.RecordMetric(MetricType.ZipFileRetry, file.Shortcode, ref1: file.Id, ref2: file.AttemptCount, ref3: file.SourceUrl);
                            await Task.Delay(RetryDelay);
                            continue;
                        }

                        file.IsComplete = true;
                        file.IsFailed = true;
                        await recorder.RecordMetric(isZip ? MetricType.ZipFileFailed : MetricType.FileFailedToDownload,
                            file.Shortcode, ref1: file.Id, ref2: file.AttemptCount, ref3: file.SourceUrl);
                        break;
                    }
                }

                // Saved once after the loop, whether it ended in success, failure or cancellation.
                await repository.UpdateAsync(file, file.Id);
            }
        }
    }
}
