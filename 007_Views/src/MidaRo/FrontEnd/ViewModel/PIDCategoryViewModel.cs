/*
 * Groups PID view models under a category name; ToString returns that name for display.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using MidaRo.Business.Data.Logging;

namespace MidaRo.FrontEnd.ViewModel
{
    internal class PIDCategoryViewModel : ViewModelBase
    {
        #region Fields

        private string categoryName;

        private ObservableCollection<PIDViewModel> pids;

        #endregion

        #region Constructor

        public PIDCategoryViewModel(string categoryName)
        {
            this.CategoryName = categoryName;
        }

        #endregion

        #region Properties

        public string CategoryName
        {
            get { return this.categoryName; }
            private set { this.categoryName = value; }
        }

        /// <summary>
        /// Null until AddPIDs is first called.
        /// </summary>
        public ObservableCollection<PIDViewModel> PIDs
        {
            get { return this.pids; }
            private set { this.pids = value; }
        }

        #endregion

        #region Methods

        public void AddPIDs(System.Collections.Generic.IEnumerable<BasePID> pids)
        {
            // Each call builds a new collection and replaces the old one, so PIDs from an earlier
            // call are dropped rather than appended to.
            this.PIDs = new ObservableCollection<PIDViewModel>();
            // One PIDViewModel per BasePID, in the input's order.
            foreach (BasePID pid in pids)
                this.PIDs.Add(new PIDViewModel(pid));
        }

        #endregion

        public override string ToString()
        {
            return this.CategoryName;
        }
    }
}
