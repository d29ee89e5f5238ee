/*
 * Backs the help and support view with four commands, each created on first access and then cached
 * in its field. Reading the tuning guide is passed to the injected IUIContext, the two visit
 * commands open fixed web addresses through the shell, and closing sends a CloseAboutMessage to
 * whatever listens for it. None of the commands is given a can-execute check, so all of them are
 * always enabled.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System.Windows.Input;
using MidaRo.Business.Common;

namespace MidaRo.FrontEnd.ViewModel
{
    class HelpSupportViewModel : ViewModelBase
    {
        private IUIContext uiContext;
        private ICommand readTuningGuideCommand;
        private ICommand visitWebsiteCommand;
        private ICommand visitForumCommand;
        private ICommand closeCommand;

        public HelpSupportViewModel(IUIContext uiContext)
        {
            this.uiContext = uiContext;
        }

        public bool ShowTuningGuide
        {
            get
            {
                // Hard-coded to true, so the guide entry is shown no matter which license or
                // vehicle is in use.
                return true;
            }
        }

        public ICommand ReadTuningGuideCommand
        {
            get
            {
                if (readTuningGuideCommand == null)
                    readTuningGuideCommand = new RelayCommand(()=> ReadTuningGuide());

                return readTuningGuideCommand;
            }
        }

        private void ReadTuningGuide()
        {
            uiContext.ShowTuningGuide();
        }

        public ICommand VisitWebsiteCommand
        {
            get
            {
                if (visitWebsiteCommand == null)
                    visitWebsiteCommand = new RelayCommand(() => VisitWebsite());

                return visitWebsiteCommand;
            }
        }

        private void VisitWebsite()
        {
            // Process.Start with a web address hands it to the shell, which opens it in the
            // default browser.
            System.Diagnostics.Process.Start("https://vendor.example");
        }

        public ICommand VisitForumCommand
        {
            get
            {
                if (visitForumCommand == null)
                    visitForumCommand = new RelayCommand(() => VisitForum());

                return visitForumCommand;
            }
        }

        private void VisitForum()
        {
            System.Diagnostics.Process.Start("https://forum.vendor.example");
        }

        public ICommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                    closeCommand = new RelayCommand(() => Close());

                return closeCommand;
            }
        }

        private void Close()
        {
            // The view model closes nothing itself; it only publishes the message.
            MessengerInstance.Send(new CloseAboutMessage());
        }


    }
}
