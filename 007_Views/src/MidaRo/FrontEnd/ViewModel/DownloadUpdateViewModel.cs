/*
 * Downloads an update to a temporary file while reporting progress, then moves the file into the
 * user's Downloads folder under a unique name, starts it and sends an exit message. Progress
 * callbacks switch between indeterminate and definite display, and definite updates are throttled
 * to at most one every 50 ms.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Updates;
using MidaRo.Business.Data;
using MidaRo.FrontEnd.Common;
using MidaRo.Infrastructure;
using Syroot.Windows.IO;

namespace MidaRo.FrontEnd.ViewModel
{
    public class DownloadUpdateViewModel : ProgressViewModel
    {
        private readonly Update update;
        private DateTime lastUpdate = DateTime.MinValue;

        public DownloadUpdateViewModel(Update update)
        {
            this.update = update;
            Title = Strings.download_window_title;
            Status = string.Format(Strings.download_window_status, update.FileName, update.FileSize.ToMegabytes());
            CanCancel = true;
        }

        public override async Task DoWorkAsync(CancellationToken cancellationToken)
        {
            string tempFilePath = Path.GetTempFileName();
            this.ResetTime();

            try
            {
                await UpdateManager.DownloadAsync(this.ProgressHandler, tempFilePath, cancellationToken);
            }
            catch
            {
                // On any failure, including cancellation, the temporary file is removed and the
                // exception rethrown, so nothing is moved or run.
                StorageManager.TryDeleteFile(tempFilePath);
                throw;
            }

            string downloadsFolder = KnownFolders.Downloads.Path;
            // Path.GetFileName drops any directory part of the update's file name, so the file
            // lands directly in Downloads.
            string updateFilePath = Path.Combine(downloadsFolder, Path.GetFileName(this.update.FileName));
            updateFilePath = StorageManager.MakeUnique(updateFilePath);

            File.Move(tempFilePath, updateFilePath);

            UpdateManager.RunUpdate(updateFilePath);
            this.MessengerInstance.Send(new ExitMessage());
        }

        private void ProgressHandler(long? fileSize, long bytesDownloaded)
        {
            if (fileSize == null)
            {
                this.IndeterminateProgress = true;
                return;
            }

            // lastUpdate starts at DateTime.MinValue, so the first callback with a known size
            // always updates; with callbacks every 10 ms, about one in five reaches the UI.
            if (DateTime.Now - lastUpdate >= TimeSpan.FromMilliseconds(50))
            {
                this.IndeterminateProgress = false;
                this.CurStep = (int)bytesDownloaded;
                this.TotalSteps = (int)fileSize.Value;
                this.UpdateTimeRemaining();
                lastUpdate = DateTime.Now;
            }
        }
    }
}
