using GalaSoft.MvvmLight;
using MidaRo.Business.Data.TuneCustomizer;

namespace MidaRo.FrontEnd.ViewModel
{
    /// <summary>
    /// Pairs a modification preset with a selection flag for a list.
    /// </summary>
    internal class ModificationPresetViewModel : ViewModelBase
    {
        #region Fields

        private ModificationPreset modificationPreset;
        private bool selected;

        #endregion

        #region Constructor

        public ModificationPresetViewModel(ModificationPreset modificationPreset, bool selected)
        {
            this.ModificationPreset = modificationPreset;
            this.IsSelected = selected;
        }

        #endregion

        public ModificationPreset ModificationPreset
        {
            get { return this.modificationPreset; }
            private set { this.modificationPreset = value; }
        }

        public bool IsSelected
        {
            get { return this.selected; }
            // Raises no PropertyChanged, so a bound view only shows changes it made itself.
            set { this.selected = value; }
        }

        public string Title
        {
            get { return this.ModificationPreset.Title; }
        }
    }
}
