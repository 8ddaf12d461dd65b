using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Utilities
{
    public static class FileOperations
    {
        /// <summary>
        /// Packs the files, each under its own name, into a new zip archive.
        /// </summary>
        public static void ZipFiles(string zipFileName, IList<string> files)
        {
            using (var archive = ZipFile.Open(zipFileName, ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// Extracts the archive into its own folder, overwriting files of the same names.
        /// </summary>
        public static void UnzipFile(string zipFileName)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(zipFileName));
            using (var archive = ZipFile.OpenRead(zipFileName))
            {
                foreach (var entry in archive.Entries)
                {
                    entry.ExtractToFile(Path.Combine(folder, entry.FullName), true);
                }
            }
        }

        public static void DeleteFiles(IList<string> files, Action<string> log)
        {
            foreach (var file in files)
            {
                File.Delete(file);
                log("Deleted " + file);
            }
        }
    }
}
