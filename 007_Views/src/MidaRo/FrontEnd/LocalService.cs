/*
 * Single-instance WCF service through which callers can maximize and focus the main window or hand
 * command-line arguments to the application host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using MidaRo.Infrastructure;
using Views;


namespace MidaRo.FrontEnd
{
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single)]
    public class LocalService : ILocalService
    {
        #region ILocalService Members

        public void Activate() 
        {
            // Maximizing first brings a minimized window back before it takes focus.
            System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Maximized;
            System.Windows.Application.Current.MainWindow.Activate();
        }

        public void HandleCommandLine(string[] arguments) 
        {
            ApplicationHost.GetInstance().HandleCommandLine(arguments);
        }
        #endregion
    }
}
