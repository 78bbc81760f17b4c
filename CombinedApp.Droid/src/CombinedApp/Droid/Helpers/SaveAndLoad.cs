/*
 * Reads a bundled asset file as text through MainActivity's asset manager.
 */
using Android.Content;
using CombinedApp.Interfaces;
using System;
using System.IO;

namespace CombinedApp.Droid.Helpers
{
    public class SaveAndLoad : ISaveAndLoad
    {
        public string LoadHtml(string filename)
        {
            // Only the last path segment is kept: "docs/help.html" opens the asset "help.html", so
            // files in asset subfolders cannot be reached.
            if (filename.Contains("/"))
            {
                var p = filename.Split('/');
                filename = p[p.Length - 1];
            }
            string text;
            var activity = MainActivity.Instance;
            var stream = activity.Assets.Open(filename);
            // Disposing the reader also closes the asset stream.
            using (StreamReader sr = new StreamReader(stream))
            {
                text = sr.ReadToEnd();
            }
            return text;
        }
    }
}
