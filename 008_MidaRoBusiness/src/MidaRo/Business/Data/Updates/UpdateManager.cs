using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MidaRo.Business.Common;

namespace MidaRo.Business.Data.Updates
{
    /// <summary>
    /// Asks the update server for the latest release, downloads the one found and starts its
    /// installer. The running version is this assembly's (the program's parts share one version).
    /// </summary>
    public static class UpdateManager
    {
        public const string CheckFailedMessage = "The update server could not be reached.";

        public const string DownloadFailedMessage = "The update could not be downloaded.";

        private static Update latestUpdate;

        public static Version RunningVersion
        {
            get { return typeof(UpdateManager).Assembly.GetName().Version; }
        }

        /// <summary>
        /// The latest release when it is newer than the running version, else null. The release
        /// found is the one DownloadAsync downloads.
        /// </summary>
        public static async Task<Update> CheckAsync()
        {
            XElement manifest = await OnlineService.GetXmlAsync("update", CheckFailedMessage).ConfigureAwait(false);
            Update update;
            Version version;
            try
            {
                update = new Update(manifest);
                version = new Version(update.Version);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new MidaRorException(CheckFailedMessage);
            }
            if (version <= RunningVersion)
                return null;
            latestUpdate = update;
            return update;
        }

        /// <summary>
        /// Downloads the release the last check found into the file at path, telling progress
        /// (file size when known, bytes so far) after each piece. A failed or cancelled download
        /// leaves no file behind.
        /// </summary>
        public static async Task DownloadAsync(Action<long?, long> progress, string path, CancellationToken cancellationToken)
        {
            Update update = latestUpdate;
            if (update == null)
                throw new InvalidOperationException("No update was found to download.");
            var request = new HttpRequestMessage(HttpMethod.Get, OnlineService.GetUri("update/" + Uri.EscapeDataString(update.FileName)));
            try
            {
                await OnlineService.SendAsync(request, async response =>
                {
                    long? fileSize = response.Content.Headers.ContentLength;
                    using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long bytesDownloaded = 0;
                        progress(fileSize, bytesDownloaded);
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await target.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                            bytesDownloaded += read;
                            progress(fileSize, bytesDownloaded);
                        }
                        if (fileSize != null && bytesDownloaded != fileSize)
                            throw new IOException("The download ended early.");
                    }
                    return true;
                }, DownloadFailedMessage, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                StorageManager.TryDeleteFile(path);
                throw;
            }
        }

        /// <summary>
        /// Starts the downloaded installer; the caller then ends the program.
        /// </summary>
        public static void RunUpdate(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
