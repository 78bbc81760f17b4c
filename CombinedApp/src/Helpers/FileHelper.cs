/*
 * Unpacks downloaded zip archives into app storage and deletes single downloaded files. Failures
 * are logged with NLog and reported to App Center instead of being rethrown. ExtractZipFile writes
 * every non-directory entry with full paths and overwrite, and deletes the archive once all
 * entries are processed. For archives whose path contains "corefiles" it records the outcome in
 * App.CoreFilesComplete and the "coreFiles" preference. The delete methods map a slash-separated
 * relative Filename onto FileSystem.AppDataDirectory, under UserImages/{shortcode} for org files,
 * and remove the file if it exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SharpCompress.Archives;
using SharpCompress.Common;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

using CombinedApp.Resources;
using CombinedApp.ApiClient;
using Xamarin.Essentials;
using NLog;

namespace CombinedApp.Helpers
{
#pragma warning disable CS0618 // Type or member is obsolete
    public static class FileHelper
    {
        /// <summary>
        /// One logger shared by every method of this static class.
        /// </summary>
        public static Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns true only when the archive exists and no exception escapes entry extraction. A
        /// missing archive, an archive that cannot be opened or any other exception gives false.
        /// </summary>
        public static async Task<bool> ExtractZipFile(string sourceZipFilename, string destinationPath, int? fileDownloadId = null)
        {
            Logger.Debug("***** ExtractZipFile event");
            try
            {
                await Task.Delay(1000);
                var zipFileExists = File.Exists(sourceZipFilename);
                Logger.Debug($"Does zip file exist: {zipFileExists}");
                if (zipFileExists)
                {
                    var unzipped = false;
                    // remember to wrap archive creation in a using statement so it is disposed
                    try
                    {
                        using var archive = ArchiveFactory.Open(sourceZipFilename);
                        {
                            // Directory entries are skipped because ExtractFullPath recreates each
                            // file's folders from its own entry path.
                            foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                            {
                                var extractionOptions = new ExtractionOptions()
                                {
                                    Overwrite = true,
                                    ExtractFullPath = true
                                };
                                // A FileNotFoundException for one entry is logged and the loop
                                // continues with the remaining entries; any other exception aborts
                                // the whole archive through the catch below.
                                try
                                {
                                    entry.WriteToDirectory(destinationPath, extractionOptions);
                                }
                                catch (System.IO.FileNotFoundException ex)
                                {
                                    Logger.Error(ex, $"{ex.FileName} not found");
                                }
                            }
                            // The archive is deleted only after the loop finishes, so after a
                            // failure it is left on disk.
                            File.Delete(sourceZipFilename);
                            unzipped = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // For core files, a failure sets both the in-memory flag and the persisted
                        // preference to false, and the report includes the user GUID and
                        // environment.
                        if (sourceZipFilename.Contains("corefiles"))
                        {
                            App.CoreFilesComplete = false;
                            Preferences.Set("coreFiles", false);
                            Crashes.TrackError(e, new Dictionary<string, string>{
                             {"CORE FILES UNZIP ERROR", $"GUID:{App.UserProfile.UserGuid}, ENV:{Constants.CurrentEnvironment}, DATE:{DateTime.Now}"}
                            });
                        }
                        else
                        {
                            Logger.Error(e, "ExtractZipFile exception");
                            Crashes.TrackError(e);
                        }
                        // Returning here still runs the finally block first; unzipped is still
                        // false there, so the core-files flag is not set back to true.
                        return false;
                    }

                    finally
                    {
                        // Runs after both success and failure. If destinationPath does not exist,
                        // GetFileSystemEntries throws DirectoryNotFoundException, which is an
                        // IOException, so the method ends in the outer IOException catch and
                        // returns false.
                        var fileEntries = Directory.GetFileSystemEntries(destinationPath);
                        Logger.Debug($"{destinationPath} : {JsonConvert.SerializeObject(fileEntries, Formatting.Indented)}");

                        // Only a completed extraction of a core-files archive marks core files as
                        // complete, both in memory and in preferences.
                        if (unzipped && sourceZipFilename.Contains("corefiles"))
                        {
                            App.CoreFilesComplete = true;
                            Preferences.Set("coreFiles", true);
                        }
                    }

                    return true;
                }
                return false;
            }
            catch (System.IO.IOException ex)
            {
                // The out-of-storage case is detected from the exception message text. The toast
                // is raised on the main thread because it touches the UI.
                if (ex.Message.Contains("Disk full"))
                {
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        ToastHelper.SendError("Not enough storage available, please free up some space");
                    });
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception is tagged as an unzip error for App Center and yields false.
                Crashes.TrackError(ex, new Dictionary<string, string>{
                             {"FileException", "UnZipError"}
                            });
                Console.WriteLine("File Unzip Exception " + ex);
                return false;
            }
        }

        public static async void ProcessCoreFiles(List<AppFile> files)
        {
        }

        /// <summary>
        /// Maps Filename onto the app data folder; for example, "global/a.css" becomes
        /// {AppDataDirectory}/global/a.css. After deleting, it logs entry counts for the global,
        /// calc and images folders. If any of those folders is missing, the exception is caught and
        /// reported after the file is already gone.
        /// </summary>
        public static async Task DeleteCoreFile(AppFile coreFile)
        {
            try
            {
                var pathSegment = coreFile.Filename.Split('/').ToList();
                var itemToRemove = pathSegment.Last();
                pathSegment.Insert(0, FileSystem.AppDataDirectory);

                string path;
                var coreFileExists = File.Exists(path = Path.Combine(pathSegment.ToArray()));
                if (coreFileExists)
                {
                    File.Delete(path);
                    Logger.Debug("Core File - ActionComplete");
                    var fileEntries = Directory.GetFileSystemEntries(Path.Combine(FileSystem.AppDataDirectory, "global"));
                    Logger.Debug("**********" + Path.Combine(FileSystem.AppDataDirectory, "global") + " : " + fileEntries.Length);
                    fileEntries = Directory.GetFileSystemEntries(Path.Combine(FileSystem.AppDataDirectory, "calc"));
                    Logger.Debug("**********" + Path.Combine(FileSystem.AppDataDirectory, "calc") + " : " + fileEntries.Length);
                    fileEntries = Directory.GetFileSystemEntries(Path.Combine(FileSystem.AppDataDirectory, "images"));
                    Logger.Debug("**********" + Path.Combine(FileSystem.AppDataDirectory, "images") + " : " + fileEntries.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR:" + e.Message);
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Maps Filename under UserImages/{shortcode}; for example, "img/x.png" with shortcode
        /// "abc" becomes {AppDataDirectory}/UserImages/abc/img/x.png. The count logged afterwards
        /// lists the folder for App.UserProfile.CurrentShortCode, not the shortcode argument.
        /// </summary>
        public static async Task DeleteOrgFile(AppFile orgFile, string shortcode)
        {
            try
            {
                var pathSegment = orgFile.Filename.Split('/').ToList();
                var itemToRemove = pathSegment.Last();
                pathSegment.InsertRange(0, new List<string>() { FileSystem.AppDataDirectory, "UserImages", shortcode });

                string path;
                if (File.Exists(path = Path.Combine(pathSegment.ToArray())))
                {
                    File.Delete(path);
                    var fileEntries = Directory.GetFileSystemEntries(Path.Combine(FileSystem.AppDataDirectory, "UserImages", App.UserProfile.CurrentShortCode));
                    Logger.Debug("**********" + App.UserProfile.CurrentShortCode + " : " + fileEntries.Length);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR:" + e.Message);
                Crashes.TrackError(e);
            }
        }
    }
}
