/*
 * Finds the images referenced by HTML content that are not yet stored on the device.
 * CheckImagesAsync parses the markup and reads each img element's data-src value. It then looks
 * for a file of the same name in the current user's image folder, whose path
 * GetUserImagesDirectory builds from the short code. The caller gets back the values whose files
 * are missing.
 */
using HtmlAgilityPack;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using CombinedApp.Interfaces;

namespace CombinedApp.Services
{
    public class MissingFileService : IMissingFileService
    {
        private IDownloadTaskManager _dl;
        private static readonly string TempFolderPath = System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Temp");
        private static Logger Logger = LogManager.GetCurrentClassLogger();

        public MissingFileService(IDownloadTaskManager dl) : base()
        {
            this._dl = dl;
        }

        public async Task<List<string>> CheckImagesAsync(string content)
        {
            List<string> list = new List<string>();
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(content);
            // SelectNodes returns null rather than an empty collection when no img has a data-src
            // attribute, so the count logged below can be blank and the loop is guarded.
            var nodes = htmlDoc.DocumentNode.SelectNodes("//img[@data-src]");
            Console.WriteLine($"Image files found: {nodes?.Count}");
            if (nodes != null)
            {
                foreach (HtmlNode node in nodes)
                {
                    // Only the file-name part of data-src is checked, so a/b/pic.png is looked up
                    // as UserImages/<short code>/pic.png. The full data-src value is what gets
                    // returned, and repeated references are added once per occurrence.
                    if (!File.Exists(System.IO.Path.Combine(GetUserImagesDirectory(App.UserProfile.CurrentShortCode), Path.GetFileName(node.Attributes["data-src"].Value))))
                    {
                        list.Add(node.Attributes["data-src"].Value);
                    }
                }
            }
            // An empty list means every referenced image was found, or the content had no matching
            // img elements.
            return list;
        }

        /// <summary>
        /// References the UserImages directory for the given short code
        /// </summary>
        public static string GetUserImagesDirectory(string shortCode)
        {
            return System.IO.Path.Combine(FileSystem.AppDataDirectory, "UserImages", shortCode);
        }
    }
}
