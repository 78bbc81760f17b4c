/*
 * Downloads a URI into a local file by copying the HTTP response stream straight into a file
 * stream.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace CombinedApp.Services
{
    public static class HttpClientUtils
    {
        public static async Task DownloadFileTaskAsync(this HttpClient client, Uri uri, string FileName)
        {
            using (var s = await client.GetStreamAsync(uri))
            {
                // FileMode.Create overwrites any existing file at that path.
                using (var fs = new FileStream(FileName, FileMode.Create))
                {
                    await s.CopyToAsync(fs);
                }
            }
        }
    }
}
