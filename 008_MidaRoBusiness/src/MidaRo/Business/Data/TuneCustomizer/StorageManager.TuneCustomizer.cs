using System.IO;
using MidaRo.Business.Data.TuneCustomizer;

namespace MidaRo.Business.Common
{
    public static partial class StorageManager
    {
        /// <summary>
        /// The tune-customizer profile that older versions kept for all vehicles in the data
        /// folder, or null when there is none.
        /// </summary>
        public static TuneCustomizerProfile GetOldTuneCustomizerProfile()
        {
            string path = Path.Combine(BaseStoragePath, OldTuneCustomizerProfileFileName);
            if (!File.Exists(path))
                return null;
            using (Stream stream = File.OpenRead(path))
                return TuneCustomizerProfile.Load(stream, null);
        }
    }
}
