using System;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using MidaRo.FrontEnd;
using MidaRo.FrontEnd.LocalServiceReference;
using Telerik.Windows.Persistence.Services;
using Telerik.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The program: one instance runs. A second start hands its command line to the running one
    /// through the local service (a WCF named pipe) and exits.
    /// </summary>
    public sealed partial class ApplicationHost : Application
    {
        private static readonly Uri LocalServiceAddress = new Uri("net.pipe://localhost/MidaRo.FrontEnd/LocalService");

        /// <summary>The windows that are created through dependency injection.</summary>
        internal static IServiceProvider ServiceProvider { get; private set; }

        internal static ApplicationHost GetInstance()
        {
            return (ApplicationHost)Current;
        }

        internal static Application GetCurrent()
        {
            return Current;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            ServiceHost localService = new ServiceHost(typeof(LocalService));
            localService.AddServiceEndpoint(typeof(MidaRo.FrontEnd.ILocalService), new NetNamedPipeBinding(), LocalServiceAddress);
            // The host takes the synchronization context it is opened on, so its calls reach this
            // thread's dispatcher, which the application and its main window run on.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            try
            {
                localService.Open();
            }
            catch (AddressAlreadyInUseException)
            {
                // Another instance listens already: it gets the command line and comes to the front.
                localService.Abort();
                var client = new LocalServiceClient(new NetNamedPipeBinding(), new EndpointAddress(LocalServiceAddress));
                try
                {
                    client.Activate();
                    client.HandleCommandLine(args);
                    client.Close();
                }
                catch (CommunicationException)
                {
                    client.Abort();
                }
                return;
            }
            try
            {
                ServiceProvider = new ServiceCollection()
                    .AddTransient<TuneEditorWindow>()
                    .BuildServiceProvider();
                Telerik.Windows.Persistence.Services.ServiceProvider.RegisterPersistenceProvider<ICustomPropertyProvider>(typeof(RadGridView), new GridViewPersistenceProvider());
                var app = new ApplicationHost();
                app.InitializeComponent();
                app.HandleCommandLine(args);
                app.Run(new MainWindow2());
            }
            finally
            {
                if (localService.State == CommunicationState.Opened)
                    localService.Close();
            }
        }

        /// <summary>The command line of this start or of a later one handed on.</summary>
        internal string[] CommandLine { get; private set; }

        internal void HandleCommandLine(string[] arguments)
        {
            CommandLine = arguments;
        }
    }
}
