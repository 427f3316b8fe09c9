// Stand-in for TeltaZo.UtilityToolkit (outside utility library): finding media files.
using System;
using System.IO;

namespace TeltaZo.UtilityToolkit
{
    public static class Utility
    {
        /// <summary>
        /// The full path of a media file (shader, texture, ...) named relative to the program:
        /// looked up under the program's folder, its Media folder and the current folder, then
        /// by file name anywhere below the program's folder. Null when it is nowhere.
        /// </summary>
        public static string FindMediaFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            string relative = fileName.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(relative))
            {
                return File.Exists(relative) ? relative : null;
            }

            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string[] folders =
            {
                baseDirectory,
                Path.Combine(baseDirectory, "Media"),
                Environment.CurrentDirectory,
                Path.Combine(Environment.CurrentDirectory, "Media"),
            };
            foreach (string folder in folders)
            {
                string candidate = Path.Combine(folder, relative);
                if (File.Exists(candidate))
                {
                    return Path.GetFullPath(candidate);
                }
            }

            try
            {
                string[] found = Directory.GetFiles(baseDirectory, Path.GetFileName(relative), SearchOption.AllDirectories);
                if (found.Length > 0)
                {
                    Array.Sort(found, StringComparer.Ordinal);
                    return found[0];
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return null;
        }
    }
}
