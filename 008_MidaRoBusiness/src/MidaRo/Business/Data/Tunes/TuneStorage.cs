using System.IO;
using MidaRo.Business.Data.LocalData;

namespace MidaRo.Business.Data.Tunes
{
    /// <summary>
    /// Brings tune files into the local tunes.
    /// </summary>
    public static class TuneStorage
    {
        /// <summary>
        /// Adds the tune of a .tun file to the local database; throws InvalidDataException when
        /// the file holds no tune.
        /// </summary>
        public static void ImportTune(string fileName)
        {
            var tune = new LocalTune(File.ReadAllBytes(fileName));
            using (var context = new LocalDataContext())
            {
                context.LocalTunes.Add(tune);
                context.SaveChanges();
            }
        }
    }
}
