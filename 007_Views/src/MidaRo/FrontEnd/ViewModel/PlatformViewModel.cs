/*
 * Copies a platform definition's code, legacy code and name into bindable properties whose setters
 * raise no change notification.
 */
using MidaRo.Business.Data.ECU;

namespace MidaRo.FrontEnd.ViewModel
{
    class PlatformViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public PlatformViewModel(PlatformDefinition platformDefinition)
        {
            this.Code = platformDefinition.Code;
            this.LegacyCode = platformDefinition.LegacyCode;
            this.Name = platformDefinition.Name;
        }

        public string Code
        {
            get;
            set;
        }

        public string LegacyCode
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Returns Name, so lists that show items through ToString display the platform name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
