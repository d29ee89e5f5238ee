using System.Collections.Generic;
using System.IO;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.Business.Vehicles;

namespace MidaRo.Business.Dashboard
{
    /// <summary>
    /// The dashboard presets, one file each in the data folder's DashboardPresets folder.
    /// </summary>
    public class PresetManager
    {
        private const string FolderName = "DashboardPresets";
        private const string Extension = ".dbp";

        private static PresetManager instance;

        internal PresetManager()
        {
        }

        public static PresetManager Instance
        {
            get { return instance ?? (instance = new PresetManager()); }
        }

        private static string PresetsPath
        {
            get
            {
                string path = Path.Combine(StorageManager.BaseStoragePath, FolderName);
                StorageManager.EnsureDirectoryExists(path);
                return path;
            }
        }

        /// <summary>
        /// The presets of the current vehicle's platform and those of no platform, by name. Files
        /// that are not presets are skipped.
        /// </summary>
        public IEnumerable<DashboardPreset> GetAllDashboardPresets()
        {
            string platform = VehicleManager.Instance.CurrentVehicle?.Platform;
            var presets = new List<DashboardPreset>();
            foreach (string file in Directory.GetFiles(PresetsPath, "*" + Extension))
            {
                try
                {
                    presets.Add(DashboardPreset.LoadFromFile(file));
                }
                catch (System.Xml.XmlException)
                {
                }
                catch (MidaRorException)
                {
                }
            }
            return presets.Where(p => p.Platform == null || p.Platform == platform).OrderBy(p => p.Name).ToArray();
        }

        /// <summary>
        /// Stores the preset in a file of its own, named after it.
        /// </summary>
        public void AddDashboardPreset(DashboardPreset preset)
        {
            string fileName = StorageManager.MakeUnique(Path.Combine(PresetsPath, StorageManager.MakeValidFilename(preset.Name ?? string.Empty) + Extension));
            preset.SaveToFile(fileName);
            preset.FileName = fileName;
        }

        public void DeletePreset(DashboardPreset preset)
        {
            if (preset.FileName != null)
                StorageManager.TryDeleteFile(preset.FileName);
            preset.FileName = null;
        }

        /// <summary>
        /// Adds the preset a file holds (as a user's preset); throws MidaRorException when the file
        /// is no preset.
        /// </summary>
        public void ImportDashboardPreset(string fileName)
        {
            DashboardPreset preset = DashboardPreset.LoadFromFile(fileName);
            preset.IsSystem = false;
            this.AddDashboardPreset(preset);
        }
    }
}
