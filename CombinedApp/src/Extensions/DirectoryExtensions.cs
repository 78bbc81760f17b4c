/*
 * Deletes every file directly inside a directory, leaving subdirectories and the directory itself
 * in place; a null DirectoryInfo does nothing.
 */
using System.IO;

namespace CombinedApp.Extensions
{
    public static class  DirectoryExtensions
    {
        public static void Empty(this DirectoryInfo inDirectory)
        {
            if (inDirectory == null)
                return;
            
            foreach (string file in Directory.EnumerateFiles(inDirectory.FullName))
                File.Delete(file);
        }
    }
}
