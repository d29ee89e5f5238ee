using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace MidaRo.Business.Common
{
    /// <summary>
    /// The program's data folder and the file helpers around it. The folder is "MidaRo" in the
    /// user's local application data (under Mono that folder follows XDG_DATA_HOME).
    /// </summary>
    public static partial class StorageManager
    {
        // What Windows refuses in a file name, whatever the system the program runs on.
        private static readonly char[] invalidFileNameChars =
            Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").Concat(Enumerable.Range(0, 32).Select(i => (char)i)).Distinct().ToArray();

        // Where older versions kept, for all vehicles at once, what each vehicle now holds.
        internal const string OldDashboardLayoutFileName = "DashboardLayout.xml";
        internal const string OldTuneCustomizerProfileFileName = "TuneCustomizerProfile.xml";
        internal const string OldPIDCustomizationsFileName = "PIDCustomizations.xml";

        /// <summary>
        /// Created when missing.
        /// </summary>
        public static string BaseStoragePath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MidaRo");
                EnsureDirectoryExists(path);
                return path;
            }
        }

        public static void EnsureDirectoryExists(string directory)
        {
            Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// The path itself when nothing is there yet, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string MakeUnique(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            string candidate = path;
            for (int i = 1; File.Exists(candidate) || Directory.Exists(candidate); i++)
                candidate = Path.Combine(directory, string.Format("{0} ({1}){2}", name, i, extension));
            return candidate;
        }

        /// <summary>
        /// Replaces each character that a file name may not hold with '_'.
        /// </summary>
        public static string MakeValidFilename(string name)
        {
            return new string(name.Select(c => invalidFileNameChars.Contains(c) ? '_' : c).ToArray());
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static bool TryDeleteDirectory(string directory)
        {
            try
            {
                Directory.Delete(directory, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a ZIP file holding each file under its own name; an existing archive is replaced.
        /// </summary>
        public static void CreateArchive(IEnumerable<string> files, string archivePath)
        {
            File.Delete(archivePath);
            using (ZipArchive archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }

        /// <summary>
        /// The dashboard layout that older versions kept for all vehicles in the data folder, or
        /// null when there is none.
        /// </summary>
        public static XElement GetOldDashboardLayout()
        {
            string path = Path.Combine(BaseStoragePath, OldDashboardLayoutFileName);
            return File.Exists(path) ? XElement.Load(path) : null;
        }

        public static void RemoveOldDashboardLayout()
        {
            TryDeleteFile(Path.Combine(BaseStoragePath, OldDashboardLayoutFileName));
        }

        public static void RemoveOldTuneCustomizerProfile()
        {
            TryDeleteFile(Path.Combine(BaseStoragePath, OldTuneCustomizerProfileFileName));
        }

        public static void RemoveOldPIDCustomizations()
        {
            TryDeleteFile(Path.Combine(BaseStoragePath, OldPIDCustomizationsFileName));
        }
    }
}
