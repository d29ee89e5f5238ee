/*
 * Wraps a PID parametrization preset for display, or stands in for a user-defined "Custom" choice
 * that has no preset behind it. The values are copied once and never change afterwards, so no
 * change notification is raised.
 */
using MidaRo.Business.Commands.Logging;
using MidaRo.Business.Data.Logging;

namespace MidaRo.FrontEnd.ViewModel
{
    class PIDParametrizationPresetViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public PIDParametrizationPresetViewModel(PIDParametrizationPreset preset)
        {
            this.Preset = preset;
            this.ID = preset.ID;
            this.Name = preset.Name;
            this.IsDefault = preset.IsDefault;
        }

        /// <summary>
        /// The custom entry leaves Preset and ID null and IsDefault false, which is what IsCustom
        /// relies on.
        /// </summary>
        public PIDParametrizationPresetViewModel()
        {
            this.Name = "Custom";
        }

        public PIDParametrizationPreset Preset
        {
            get;
            private set;
        }

        public string ID
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public bool IsDefault
        {
            get;
            private set;
        }

        public bool IsCustom
        {
            get
            {
                return this.Preset == null;
            }
        }
    }
}
