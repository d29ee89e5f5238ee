/*
 * Presents one available update for display: its release date, relative age, version, size in
 * megabytes, notes and critical flag. It also offers commands to show the release notes or start
 * the download.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Updates;
using TimeAgo;
using MidaRo.Infrastructure;
using MidaRo.Localization;

namespace MidaRo.FrontEnd.ViewModel
{
    class UpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// All display properties and the download command read from this update.
        /// </summary>
        public Update update;
        private readonly IUIContext uiContext;

        private RelayCommand showReleaseNotesCommand;
        private RelayCommand downloadCommand;

        public UpdateViewModel(Update update, IUIContext uiContext)
        {
            this.update = update;
            this.uiContext = uiContext;
        }

        public DateTime ReleaseDate => update.ReleaseDate;
        public string ReleasedTimeAgo => update.ReleaseDate.TimeAgo();
        public string Version => update.Version;
        public float FileSizeMB => update.FileSize.ToMegabytes();
        public string ReleaseNotes => update.ReleaseNotes;
        public bool IsCritical => update.IsCritical;

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public RelayCommand ShowReleaseNotesCommand => showReleaseNotesCommand ?? (showReleaseNotesCommand = new RelayCommand(() =>
        {
            this.uiContext.ShowReleaseNotes(this.ReleaseNotes);
        }, false));


        public RelayCommand DownloadCommand => downloadCommand ?? (downloadCommand = new RelayCommand(ExecuteDownloadCommand, false));

        private void ExecuteDownloadCommand()
        {
            // The download runs in a progress window that is driven by a DownloadUpdateViewModel
            // for this update.
            this.uiContext.ShowProgressWindow(new DownloadUpdateViewModel(this.update));
        }

    }
}
