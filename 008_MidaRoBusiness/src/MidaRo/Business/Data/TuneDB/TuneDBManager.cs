using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MidaRo.Business.Data.TuneDB
{
    /// <summary>
    /// The online tune database: search by platform and keywords, download a tune file.
    /// </summary>
    public static class TuneDBManager
    {
        public const string SearchFailedMessage = "The online tune database could not be reached.";

        public const string DownloadFailedMessage = "The tune could not be downloaded from the online tune database.";

        /// <summary>
        /// The tunes for the platform whose name or description holds every keyword (no keywords:
        /// all of the platform's tunes).
        /// </summary>
        public static async Task<IEnumerable<Tune>> FindTunesAsync(string platform, string keywords)
        {
            string query = "tunes?platform=" + Uri.EscapeDataString(platform ?? "") + "&keywords=" + Uri.EscapeDataString(keywords ?? "");
            XElement tunes = await OnlineService.GetXmlAsync(query, SearchFailedMessage).ConfigureAwait(false);
            return tunes.Elements("Tune").Select(element => new Tune(element)).ToArray();
        }

        /// <summary>
        /// The tune file's bytes.
        /// </summary>
        public static Task<byte[]> DownloadTuneAsync(int id)
        {
            return OnlineService.GetBytesAsync("tunes/" + id, DownloadFailedMessage);
        }
    }
}
