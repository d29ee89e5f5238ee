namespace Views
{
    internal sealed partial class ViewModelLocator
    {
        // The factories the locator registers: the IoC container is the service locator, and the
        // licence, the user settings and the UI context are the program's single instances.
        private sealed partial class DelegateCache
        {
            internal CommonServiceLocator.IServiceLocator GetServiceLocator()
            {
                return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default;
            }

            internal MidaRo.Business.Licensing.License cpc()
            {
                return MidaRo.Business.Licensing.License.Current;
            }

            internal MidaRo.Business.Common.UserSettings GetUserSettings()
            {
                return MidaRo.Business.Common.UserSettings.Current;
            }

            internal MidaRo.Business.Common.IUIContext GetUIContext()
            {
                return DialogService.GetInstance();
            }
        }
    }

    public sealed partial class MainWindow2
    {
        private sealed partial class ActionCache
        {
            /// <summary>
            /// Runs once the loaded main window is idle: the view model locator is touched, so its
            /// registrations stand before the first view asks for a view model.
            /// </summary>
            internal void TouchLocator()
            {
                ViewModelLocator.Touch();
            }
        }
    }
}
