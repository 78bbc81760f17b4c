// Stand-in for the file hosts (S3 buckets): files/… serves Data/files, zips its folders (corefiles.zip, <shortcode>/userimages.zip) and writes the guide update JSON.
using System.Collections.Concurrent;
using System.IO.Compression;

namespace ApiServer
{
    public static class FileHost
    {
        private static readonly ConcurrentDictionary<string, byte[]> Zips = new ConcurrentDictionary<string, byte[]>();

        /// <summary>Address of the update JSON for these packages; MaxEvents travel as query values (CF=12&amp;MF=40).</summary>
        public static string UpdateUrl(HttpRequest request, IEnumerable<int> packageIds, IDictionary<string, int> maxEvents)
        {
            var query = "packages=" + string.Join(",", packageIds)
                + string.Concat((maxEvents ?? new Dictionary<string, int>()).Select(m => $"&{Uri.EscapeDataString(m.Key)}={m.Value}"));
            return $"{ApiServerHost.BaseUrl(request)}files/updates.json?{query}";
        }

        public static void Map(WebApplication app, SampleData data)
        {
            var root = Path.Combine(data.DataDirectory, "files");
            // The zips are built once, at start, from the folders of the same name.
            ZipOf(root, "corefiles.zip");
            foreach (var org in data.Organisations)
            {
                ZipOf(root, $"{org.ShortCode}/userimages.zip");
            }

            // List<UpdateResponse>: one per requested package, events filtered by the MaxEvents query values.
            app.MapGet("files/updates.json", (HttpRequest request, string packages) =>
            {
                var maxEvents = request.Query.Where(q => q.Key != "packages" && int.TryParse(q.Value, out _))
                    .ToDictionary(q => q.Key, q => int.Parse(q.Value));
                var ids = (packages ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                var guides = ids.Select(id => data.Guides.FirstOrDefault(g => g.PackageId == id)).ToList();
                return guides.Any(g => g == null)
                    ? Results.NotFound()
                    : ApiServerHost.JsonWithServer(request, guides.Select(g => data.UpdateResponse(g, maxEvents)).ToList());
            });

            app.MapGet("files/{**path}", (HttpRequest request, string path) =>
            {
                var zip = ZipOf(root, path);
                if (zip != null)
                {
                    return Results.File(zip, "application/zip", Path.GetFileName(path));
                }
                var file = Path.GetFullPath(Path.Combine(root, path));
                if (!file.StartsWith(Path.GetFullPath(root) + Path.DirectorySeparatorChar))
                {
                    return Results.NotFound();
                }
                var contentType = GetContentType(file);
                if (File.Exists(file))
                {
                    return Results.File(File.ReadAllBytes(file), contentType);
                }
                // Binary samples are kept as base64 text (name.png.b64) and served decoded.
                return File.Exists(file + ".b64")
                    ? Results.File(Convert.FromBase64String(File.ReadAllText(file + ".b64")), contentType)
                    : Results.NotFound();
            });
        }

        private static string GetContentType(string file)
        {
            return new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider().TryGetContentType(file, out var type)
                ? type : "application/octet-stream";
        }

        /// <summary>The zip for "x/name.zip" built from the folder "x/name" (entries relative to it, *.b64 decoded), or null.</summary>
        private static byte[] ZipOf(string root, string path)
        {
            if (!path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var folder = Path.Combine(root, path[..^4]);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            return Zips.GetOrAdd(path, _ =>
            {
                using var memory = new MemoryStream();
                using (var archive = new ZipArchive(memory, ZipArchiveMode.Create))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var name = Path.GetRelativePath(folder, file).Replace('\\', '/');
                        var bytes = File.ReadAllBytes(file);
                        if (name.EndsWith(".b64"))
                        {
                            name = name[..^4];
                            bytes = Convert.FromBase64String(File.ReadAllText(file));
                        }
                        using var entry = archive.CreateEntry(name).Open();
                        entry.Write(bytes);
                    }
                }
                return memory.ToArray();
            });
        }
    }
}
