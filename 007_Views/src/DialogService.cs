/*
 * Acts as the application's UI context: other code calls it to open WPF windows, message boxes and
 * file dialogs, or to switch the main window's section. Most dialogs are owned by the
 * application's main window and shown with ShowDialog. The user's answer comes back as a bool, a
 * nullable bool, a string or out values, or, for the platform choosers, as an
 * OperationCanceledException when the user cancels. Message boxes run through a dispatcher's
 * synchronous Invoke, so the captured result is set before the method returns. Tune editors are
 * resolved from ApplicationHost.ServiceProvider, and data-log notifications go through the
 * MvvmLight Messenger.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using MidaRo.Business.Licensing;
using MidaRo.FrontEnd.ViewModel;
using MidaRo.VehicleInterfaceWrappers;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.FrontEnd.Common;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.LocalData;
using Microsoft.Extensions.DependencyInjection;
using Views;

internal sealed partial class DialogService : IUIContext
{
    /// <summary>
    /// The sections and windows of the main window (MainWindow2.NavigateToSection).
    /// </summary>
    public enum WindowKind
    {
        Home,
        Flashing,
        Restore,
        DataLogs,
        Dashboard,
        FlashTuneFile,
        TuneCustomizer,
        Logging,
        DiagnoseASRendDR,
        GlobalSettings,
        ModuleSettings,
        ManageVehicles,
        Settings,
        HelpSupport
    }

    /// <summary>
    /// Shared instance that GetInstance creates on its first call and returns on every call after
    /// that.
    /// </summary>
    static DialogService _instance;

    public static DialogService GetInstance()
    {
        if (_instance == null) _instance = new DialogService();
        return _instance;
    }

    public void NotifyDataLogged(BaseDataLog currentLog)
    {
        // Asks for the DataLogs section first, so the log message below is sent after the
        // navigation request.
        Messenger.Default.Send(new ManageVehiclesRequestMessage(WindowKind.DataLogs));

        // Queued at ContextIdle on the calling thread's dispatcher, so the log message is
        // delivered only after pending higher-priority work, such as layout from the navigation,
        // has run.
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
            Messenger.Default.Send(new BaseDataLogMessage(currentLog));
        }), DispatcherPriority.ContextIdle);
    }


    public void ShowTuningGuide()
    {
        // Modeless and without an owner, so the caller continues at once and the viewer can stay
        // open next to the main window.
        XpsViewerWindow viewer = new XpsViewerWindow();
        viewer.Show();
    }

    public void ShowTuneCustomizerWindow()
    {
        // Passing null makes ShowTuneCustomizer fall back to the main window as owner.
        ShowTuneCustomizer(null);
    }
    public void ShowTuneCustomizer(Window owner)
    {
        TuneCustomizerDialog win = new TuneCustomizerDialog(new TuneCustomizerViewModel(this));
        win.Owner = owner ?? System.Windows.Application.Current.MainWindow;
        win.ShowDialog();
    }

    public bool ShowCustomizePIDWindow(PIDCustomization customization)
    {
        CustomizePidView win = new CustomizePidView(new CustomizePIDViewModel(customization));
        win.Owner = System.Windows.Application.Current.MainWindow;
        // ShowDialog returns a nullable bool; both null and false count as not accepted.
        return win.ShowDialog() == true;
    }

    public void ShowTuneEditor(LocalTune selectedLocalTune)
    {
        // The window comes from the dependency-injection container, so its lifetime follows its
        // registration there; its properties are set before Show because the window is modeless.
        var wnd = ApplicationHost.ServiceProvider.GetRequiredService<TuneEditorWindow>();
        wnd.SelectedTune = selectedLocalTune;
        wnd.Owner = System.Windows.Application.Current.MainWindow;
        wnd.AutoMode = false;
        wnd.Show();
    }

    /// <summary>
    /// The platform and model codes are passed through unchanged. The window is titled as the custom editor.
    /// </summary>
    public void ShowNewTuneEditor(string platformCode, string modelCode)
    {
        var wnd = ApplicationHost.ServiceProvider.GetRequiredService<TuneEditorWindow>();
        wnd.PlatformCode = platformCode;
        wnd.ModelCode = modelCode;
        wnd.Owner = System.Windows.Application.Current.MainWindow;
        wnd.AutoMode = false;
        wnd.Title = "Custom Tune Editor";
        wnd.Show();
    }

    public IVehicleInterfaceDescription ShowChooseVehicleInterfaceWindow(IVehicleInterfaceEnumeratorFilter requestedFilter = null)
    {
        IVehicleInterfaceDescription result = null;
        // The synchronous Invoke on the host dispatcher blocks until the modal window closes, so a
        // background thread can call this and still get the selection; the result stays null if
        // the user does not confirm.
        ApplicationHost.GetCurrent().Dispatcher.Invoke(() =>
        {
            var wnd = new AutoRefreshWindow(requestedFilter);
            if (wnd.ShowDialog() == true) result = wnd.SelectedVehicleInterface;
        });
        return result;
    }


    public void ForwardToMainWindow(WindowKind type)
    {
        // If the main window is not a MainWindow2, the as-cast yields null and the next line
        // throws NullReferenceException.
        var window = System.Windows.Application.Current.MainWindow as MainWindow2;
        window.NavigateToSection(type);
    }

    public bool AskForRetry(string question)
    {
        bool result = false;
        // Invoke runs on the calling thread's dispatcher and returns only after the delegate
        // finishes, so result is set before it is returned; the object parameter is unused and
        // null is passed.
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            // Only a Yes answer gives true.
            result = MessageBox.Show(owner: System.Windows.Application.Current.MainWindow, messageBoxText: question, caption: "Operation Failed",
                button: MessageBoxButton.YesNo, icon: MessageBoxImage.Question) == MessageBoxResult.Yes;
        }), null);
        return result;
    }

    public bool AskForConfirmation(string question)
    {
        bool result = false;
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            result = MessageBox.Show(owner: System.Windows.Application.Current.MainWindow, messageBoxText: question, caption: "Confirmation Required",
                button: MessageBoxButton.YesNo, icon: MessageBoxImage.Question) == MessageBoxResult.Yes;
        }), null);
        return result;
    }

    public bool? AskForConfirmationWithCancel(string question)
    {
        bool? result = null;
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            var answer = MessageBox.Show(owner: System.Windows.Application.Current.MainWindow, messageBoxText: question, caption: "Confirmation Required",
                button: MessageBoxButton.YesNoCancel, icon: MessageBoxImage.Question);
            // Yes maps to true, No to false, and Cancel or any other answer to null, so callers
            // can tell a refusal apart from an abort.
            result = answer == MessageBoxResult.Yes ? true : answer == MessageBoxResult.No ? (bool?)false : null;
        }), null);
        return result;
    }

    public void ShowErrorMessage(string message)
    {
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            MessageBox.Show(System.Windows.Application.Current.MainWindow, message, "MidaRo", MessageBoxButton.OK, MessageBoxImage.Warning);
        }), null);
    }

    public void ShowInformationMessage(string message)
    {
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            MessageBox.Show(System.Windows.Application.Current.MainWindow, message, "MidaRo", MessageBoxButton.OK, MessageBoxImage.Information);
        }), null);
    }

    public void ShowExceptionMessage(Exception exception)
    {
        // Cancellations are not shown, so a user who cancels a chooser that throws
        // OperationCanceledException sees no error box.
        if (exception is OperationCanceledException) return;

        if (System.Windows.Application.Current.Dispatcher != null)
        {
            // Marshals to the application's dispatcher at Send, the highest priority, so the error
            // box shows on the UI thread even when the caller is a worker thread.
            System.Windows.Application.Current.Dispatcher.Invoke(
                () => MessageBox.Show(
                    System.Windows.Application.Current.MainWindow,
                    exception.Message, "MidaRo",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                    ), DispatcherPriority.Send);
        }
        else
        {
            // With no application dispatcher, the box is shown directly on the current thread.
            MessageBox.Show(System.Windows.Application.Current.MainWindow, exception.Message, "MidaRo", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void DisplayException(Exception exception)
    {
        // Walks the InnerException chain, appending each message followed directly by its stack
        // trace, with a new line between exceptions; for example, outer "A" with trace T1 around
        // inner "B" with trace T2 gives "A"+T1, a new line, then "B"+T2. A null stack trace adds
        // nothing.
        string errorCompositionMessage = string.Empty;
        Exception currentException = exception;
        while (currentException != null)
        {
            if (!string.IsNullOrEmpty(errorCompositionMessage))
                errorCompositionMessage += Environment.NewLine;
            errorCompositionMessage += currentException.Message;
            errorCompositionMessage += currentException.StackTrace;
            currentException = currentException.InnerException;
        }

        if (System.Windows.Application.Current.Dispatcher != null)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(
                () => MessageBox.Show(
                    System.Windows.Application.Current.MainWindow,
                    errorCompositionMessage,
                    "MidaRo",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error),
                    DispatcherPriority.Send
                    );
        }
        else
        {
            MessageBox.Show(
                System.Windows.Application.Current.MainWindow,
                errorCompositionMessage,
                "MidaRo",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    public void RaiseExceptionOnUIThread(Exception exception)
    {
        // The exception is thrown inside the delegate, so it is raised on the UI thread's
        // dispatcher rather than on the calling thread.
        System.Windows.Application.Current.Dispatcher.Invoke(() => { throw exception; }, DispatcherPriority.Send);
    }

    public string AskToSaveFile(string filter, string defaultFileName, string initialDirectory)
    {
        // The filter index is discarded.
        return AskToSaveFile(filter, defaultFileName, initialDirectory, out _);
    }

    public string AskToSaveFile(string filter, string defaultFileName, string initialDirectory, out int filterIndex)
    {
        var sfd = new SaveFileDialog();
        sfd.Filter = filter;
        sfd.FileName = defaultFileName;
        sfd.InitialDirectory = initialDirectory;
        // Asks before replacing an existing file, and appends the selected filter's extension when
        // the typed name has none.
        sfd.OverwritePrompt = true;
        sfd.AddExtension = true;
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            // FilterIndex is 1-based, so the first filter gives 1; a cancelled dialog gives -1 and
            // a null path instead.
            filterIndex = sfd.FilterIndex;
            return sfd.FileName;
        }
        else
        {
            filterIndex = -1;
            return null;
        }
    }

    public string AskToOpenFile(string filter)
    {
        var sfd = new OpenFileDialog();
        sfd.Filter = filter;
        // Returns null when the user cancels.
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            return sfd.FileName;
        }
        else
        {
            return null;
        }
    }
    public string[] AskToOpenMultipleFiles(string filter)
    {
        var sfd = new OpenFileDialog();
        sfd.Filter = filter;
        sfd.Multiselect = true;
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            // FileNames holds every selected path; a cancelled dialog gives null rather than an
            // empty array.
            return sfd.FileNames;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Lets the user pick one of the given platforms in the platform chooser; cancelling throws
    /// OperationCanceledException.
    /// </summary>
    public string ChoosePlatform(System.Collections.Generic.IEnumerable<MidaRo.Business.Data.ECU.PlatformDefinition> platforms)
    {
        var wnd = new PlaceholderWindow() { Owner = System.Windows.Application.Current.MainWindow };
        // The window's DataContext must be a ChoosePlatformViewModel, or this cast throws
        // InvalidCastException.
        var vm = (ChoosePlatformViewModel)wnd.DataContext;
        vm.SetPlatforms(platforms);
        wnd.ShowDialog();
        // The dialog must be accepted and a platform selected; any other outcome throws.
        if (wnd.DialogResult == true && vm.SelectedPlatform != null) return vm.SelectedPlatform.Code;
        throw new OperationCanceledException();
    }

    public string ChoosePlatform(string displayText = null)
    {
        // The chooser is shown only when more than one allowed platform is installed; with one,
        // its code is returned without a window, and with none, null is returned.
        if (License.Current.AllowedInstalledPlatforms.Count() > 1)
        {
            var wnd = new PlaceholderWindow() {Owner = System.Windows.Application.Current.MainWindow};
            var vm = (ChoosePlatformViewModel)wnd.DataContext;
            vm.DisplayText = displayText;
            wnd.ShowDialog();
            if (wnd.DialogResult == true && vm.SelectedPlatform != null) return vm.SelectedPlatform.Code;
            else throw new OperationCanceledException();
        }
        else
        {
            return License.Current.AllowedInstalledPlatforms.FirstOrDefault()?.Code;
        }
    }

    public bool ChoosePlatformAndModel(out string platformCode, out string modelCode)
    {
        // The DataContext must be a ChooseCalibrationViewModel; platform and model are both taken
        // from the same selected calibration.
        var wnd = new SectionsWindow() { Owner = System.Windows.Application.Current.MainWindow };
        var vm = (ChooseCalibrationViewModel)wnd.DataContext;
        wnd.ShowDialog();
        if (wnd.DialogResult == true && vm.SelectedCalibration != null)
        {
            platformCode = vm.SelectedCalibration.PlatformCode;
            modelCode = vm.SelectedCalibration.ModelCode;
            return true;
        }
        // Both out values are null whenever the method returns false.
        platformCode = null;
        modelCode = null;
        return false;
    }

    public void ShowReleaseNotes(string xmlReleaseNotes)
    {
        new TextPromptWindow(xmlReleaseNotes) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
    }

    public void ShowProgressWindow(object viewModel)
    {
        var progressViewModel = viewModel as ProgressViewModel;
        // Any other type is rejected before a window is created, because ProgressDialog takes a
        // ProgressViewModel.
        if (progressViewModel == null) throw new ArgumentException("viewModel must be derived from ProgressViewModel");
        new ProgressDialog(progressViewModel) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
    }

    public void StartOBDLinkSXFirmwareUpdate(IVehicleInterfaceDescription target)
    {
        // The update view model receives this service as its UI context, and the modal progress
        // window blocks until the update dialog closes.
        ShowProgressWindow(new UpdateOBDLinkSXFirmwareViewModel(target, this));
    }

}
