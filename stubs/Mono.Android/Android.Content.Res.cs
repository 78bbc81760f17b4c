// Stand-in for Mono.Android's Android.Content.Res (Configuration, Resources, AssetManager): a configuration with its
// font scale, resource values the app's generated Resource class registers, and assets read from the app's
// Assets folder beside its binaries.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration o)
        {
            FontScale = o.FontScale;
        }

        public float FontScale { get; set; } = 1f;
    }

    public class Resources : Java.Lang.Object
    {
        static readonly Dictionary<int, int> Colors = new Dictionary<int, int>();

        public Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; }

        /// <summary>Called by the app's generated Resource code for each color it declares (id, ARGB value).</summary>
        public static void RegisterColor(int id, int argb)
        {
            lock (Colors)
                Colors[id] = argb;
        }

        public int GetColor(int id)
        {
            lock (Colors)
            {
                if (Colors.TryGetValue(id, out var argb))
                    return argb;
            }
            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        /// <summary>Assets are the files of the app's Assets folder, copied beside its binaries.</summary>
        public Stream Open(string fileName)
            => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}
