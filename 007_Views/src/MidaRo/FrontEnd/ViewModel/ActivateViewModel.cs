/*
 * Holds an activation key as a plain settable string, alongside the UI context given to the
 * constructor.
 */
using GalaSoft.MvvmLight;
using MidaRo.Business.Common;

namespace MidaRo.FrontEnd.ViewModel
{
    public class ActivateViewModel : ViewModelBase
    {
        private IUIContext uiContext;

        public ActivateViewModel(IUIContext uiContext)
        {
            this.uiContext = uiContext;
        }

        public string ActivationKey { get; set; }
    }
}
