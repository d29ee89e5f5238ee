/*
 * Exposes a BasePID for binding. Name and Description are read from the wrapped PID on every get,
 * but no change notification is raised when they change.
 */
using MidaRo.Business.Data.Logging;

namespace MidaRo.FrontEnd.ViewModel
{
    class PIDViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public PIDViewModel(BasePID pid)
        {
            this.PID = pid;
        }

        public string Name
        {
            get
            {
                return this.PID.Name;
            }
        }

        public string Description
        {
            get
            {
                return this.PID.Description;
            }
        }

        public BasePID PID
        {
            get;
            private set;
        }
    }
}
