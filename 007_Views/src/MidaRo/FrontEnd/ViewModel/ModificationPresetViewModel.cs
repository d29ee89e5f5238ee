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

        /// <summary>
        /// An available preset with the profile's active one of the same description (null when
        /// it is not active); the active one is kept, so what the profile holds goes back into it.
        /// The flag marks the VVT-off preset; nothing here reads it.
        /// </summary>
        public ModificationPresetViewModel((ModificationPreset available, ModificationPreset active, bool isVvtOff) preset)
            : this(preset.active ?? preset.available, preset.active != null)
        {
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
