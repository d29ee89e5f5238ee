using System.IO;
using MidaRo.Business.Data.Logging;

namespace MidaRo.Business.Common
{
    public static partial class StorageManager
    {
        /// <summary>
        /// The PID customizations that older versions kept for all vehicles in the data folder, or
        /// null when there are none.
        /// </summary>
        public static PIDCustomizationCollection GetOldPIDCustomizations()
        {
            string path = Path.Combine(BaseStoragePath, OldPIDCustomizationsFileName);
            if (!File.Exists(path))
                return null;
            using (Stream stream = File.OpenRead(path))
                return PIDCustomizationCollection.Load(stream);
        }
    }
}
