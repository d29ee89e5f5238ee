using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using MidaRo.Business.Data.Licensing;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Install;
using MidaRo.Business.Licensing;
using MidaRo.Business.ViewModel;
using MidaRo.FrontEnd.ViewModel;
using MidaRo.VehicleInterfaceWrappers;
using System.Linq;
using MidaRo.Business.Common;
using MidaRo.FrontEnd.Common;
using MidaRo.FrontEnd.View;
using MidaRo.Business.Data.Logging;
using MidaRo.Business.Data.LocalData;
using Microsoft.Extensions.DependencyInjection;
using Views;

/// <summary>
/// Opens every dialog, wizard and editor window for the business layer. One shared instance is
/// handed out by GetInstance.
/// </summary>
internal sealed class DialogService : IUIContext
{
    public enum WindowKind
    {
        Home,
        Flashing,
        Restore,
        DataLogs
    }

    static DialogService _instance;

    /// <summary>
    /// Creates the instance on the first call; later calls return the same object.
    /// </summary>
    public static DialogService GetInstance()
    {
        if (_instance == null) _instance = new DialogService();
        return _instance;
    }

    public void NotifyDataLogged(BaseDataLog currentLog)
    {
        // The data-logs section is requested first so that the log message is sent after the
        // navigation.
        Messenger.Default.Send(new ManageVehiclesRequestMessage(WindowKind.DataLogs));

        // ContextIdle runs after pending render and loaded work on this dispatcher, so the view
        // opened by the navigation has been built before the log message arrives.
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
        {
            Messenger.Default.Send(new BaseDataLogMessage(currentLog));
        }), DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// Steps can be cancelled by default. Passing false only clears CanCancel and never sets it
    /// back to true.
    /// </summary>
    private static MessageStep CreateMessageStep(string title, int progress, bool canCancel = true)
    {
        var step = new MessageStep();
        step.SetTitle(title);
        step.SetProgress(progress);
        if (!canCancel) step.CanCancel = false;
        return step;
    }

    private static ActionStep CreateActionStep(Action<IProgressContext> action, int progress, bool canCancel = true)
    {
        var step = new ActionStep();
        step.SetAction(action);
        step.SetProgress(progress);
        if (!canCancel) step.CanCancel = false;
        return step;
    }

    /// <summary>
    /// Flashes the selected tune as a step list. The progress values group the steps: 0 before the
    /// flash, 1 for the flash, 2 after it, 3 when done. The steps after the flash cannot be
    /// cancelled.
    /// </summary>
    public void ShowFlashWindow(XmlTune selectedTune)
    {
        // Set by the StepChanged handler and read only after ShowDialog returns.
        bool bricked = false;

        var window = new WizardWindow(new[]
        {
            "Flash MidaRo calibration",
            "You MUST complete this install with the warning lights off on the dash. Leaving the light on is an",
            "indication the ECM could not be flashed. Check wiring, connections, battery voltage and other related issues. An ECM left with the light indication will not work and may be locked by the stock immobilizer."
        })
        {
            Title = "Flashing",
            Owner = System.Windows.Application.Current.MainWindow
        };

        // The InstallManager is disposed once the wizard closes. A retry or navigation afterwards
        // runs without it, and ShowFlashAndClearWindow creates its own.
        using (var source = new InstallManager(this, InstallManager.FlashingAction.FlashTune, selectedTune))
        {
            var installActions = new ActionHolderBase[]
            {
                CreateMessageStep("Backup Stock Calibration", 0),
                CreateMessageStep("Backup tuned calibration", 0),
                CreateMessageStep("Clearing VIN/Serial number", 0),
                CreateMessageStep("Verifying flashed calibration", 0),
                CreateActionStep(source.FlashTune, 1),
                CreateMessageStep("Programming VIN/Serial number", 2, false),
                CreateMessageStep("Verifying flashed calibration", 2, false),
                CreateActionStep(source.ClearDTCs, 2, false),
                CreateMessageStep("Installation Completed!", 3)
            };

            window.SetSteps(installActions);
            window.AddStepChanged((s, e) =>
            {
                // Only a BrickedECUException marks the step as bricked and leads to the retry
                // question. Other errors leave the flag false.
                if (e.GetError() is BrickedECUException)
                {
                    bricked = true;
                    e.SetBricked(true);
                }
            });
            window.ShowDialog();
        }

        // If the unit was bricked and the user says Yes, a reflash of the backup starts. If the
        // user says No, or nothing was bricked, the wizard's final step decides where to navigate.
        if (bricked && AskForConfirmation("Once the failure condition resolved do you want to retry flashing?")) ShowFlashAndClearWindow(System.Windows.Application.Current.MainWindow);
        else ShowProgressWindow(window.GetCurrentStep());
    }

    /// <summary>
    /// This is the only variant that runs BackupFirmware as an action before FlashTune. A null
    /// owner falls back to the main window.
    /// </summary>
    public void ShowBackupAndFlashWindow(Window owner)
    {
        bool bricked = false;

        var window = new WizardWindow(new[]
        {
            "Flash the original stock calibration",
            "You MUST complete this install with the warning lights off on the dash. Leaving the light on is an",
            "indication the ECM could not be flashed. Check wiring, connections, battery voltage and other related issues. An ECM left with the light indication will not work and may be locked by the stock immobilizer."
        })
        {
            Title = "Flashing",
            Owner = owner ?? System.Windows.Application.Current.MainWindow
        };

        using (var source = new InstallManager(this, InstallManager.FlashingAction.FlashOriginalTune))
        {
            var installActions = new ActionHolderBase[]
            {
                CreateMessageStep("Making a Backup", 0),
                CreateMessageStep("Clearing VIN/Serial number", 0),
                CreateMessageStep("Verifying flashed calibration", 0),
                CreateActionStep(source.BackupFirmware, 1),
                CreateActionStep(source.FlashTune, 2),
                CreateMessageStep("Programming VIN/Serial number", 2, false),
                CreateMessageStep("Verifying flashed calibration", 2, false),
                CreateActionStep(source.ClearDTCs, 2, false),
                CreateMessageStep("Installation Completed!", 3)
            };

            window.SetSteps(installActions);
            window.AddStepChanged((s, e) =>
            {
                if (e.GetError() is BrickedECUException)
                {
                    bricked = true;
                    e.SetBricked(true);
                }
            });
            window.ShowDialog();
        }

        if (bricked && AskForConfirmation("Once the failure condition resolved do you want to retry flashing?")) ShowFlashAndClearWindow(owner);
        else ShowProgressWindow(window.GetCurrentStep());
    }

    /// <summary>
    /// The backup here is only a message step; FlashTune is the first action that runs.
    /// </summary>
    public void ShowFlashOnlyWindow(Window owner)
    {
        bool bricked = false;

        var window = new WizardWindow(new[]
        {
            "Flash the selected calibration",
            "You MUST complete this install with the warning lights off on the dash. Leaving the light on is an",
            "indication the ECM could not be flashed. Check wiring, connections, battery voltage and other related issues. An ECM left with the light indication will not work and may be locked by the stock immobilizer."
        })
        {
            Title = "Flashing",
            Owner = owner ?? System.Windows.Application.Current.MainWindow
        };

        using (var source = new InstallManager(this, InstallManager.FlashingAction.FlashOnly))
        {
            var installActions = new ActionHolderBase[]
            {
                CreateMessageStep("Backup current calibration", 0),
                CreateMessageStep("Clearing VIN/Serial number", 0),
                CreateMessageStep("Verifying flashed calibration", 0),
                CreateActionStep(source.FlashTune, 1),
                CreateMessageStep("Programming VIN/Serial number", 2, false),
                CreateMessageStep("Verifying flashed calibration", 2, false),
                CreateActionStep(source.ClearDTCs, 2, false),
                CreateMessageStep("Installation Completed!", 3)
            };

            window.SetSteps(installActions);
            window.AddStepChanged((s, e) =>
            {
                if (e.GetError() is BrickedECUException)
                {
                    bricked = true;
                    e.SetBricked(true);
                }
            });
            window.ShowDialog();
        }

        if (bricked && AskForConfirmation("Once the failure condition resolved do you want to retry flashing?")) ShowFlashAndClearWindow(owner);
        else ShowProgressWindow(window.GetCurrentStep());
    }

    /// <summary>
    /// This is the retry target. It has no StepChanged handler, so it never offers another retry
    /// and always ends by navigating on the wizard's final step.
    /// </summary>
    public void ShowFlashAndClearWindow(Window owner)
    {
        var window = new WizardWindow(new[]
        {
            "Flash the designated calibration",
            "You MUST complete this install with the warning lights off on the dash. Leaving the light on is an",
            "indication the ECM could not be flashed. Check wiring, connections, battery voltage and other related issues. An ECM left with the light indication will not work and may be locked by the stock immobilizer."
        })
        {
            Title = "Flashing",
            Owner = owner ?? System.Windows.Application.Current.MainWindow
        };
        using (var source = new InstallManager(this, InstallManager.FlashingAction.ReflashBackup))
        {
            var installActions = new ActionHolderBase[]
            {
                CreateMessageStep("Backup user calibration", 0),
                CreateMessageStep("Verifying flashed calibration", 0),
                CreateActionStep(source.FlashTune, 1),
                CreateMessageStep("Programming VIN/Serial number", 2, false),
                CreateMessageStep("Verifying flashed calibration", 2, false),
                CreateActionStep(source.ClearDTCs, 2, false),
                CreateMessageStep("Installation Completed!", 3)
            };

            window.SetSteps(installActions);
            window.ShowDialog();
        }

        ShowProgressWindow(window.GetCurrentStep());
    }

    /// <summary>
    /// Shown modeless, with no owner.
    /// </summary>
    public void ShowTuningGuide()
    {
        XpsViewerWindow viewer = new XpsViewerWindow();
        viewer.Show();
    }

    public void ShowTuneCustomizerWindow()
    {
        ShowTuneCustomizer(null);
    }
    /// <summary>
    /// A null owner falls back to the main window. The dialog blocks until it is closed.
    /// </summary>
    public void ShowTuneCustomizer(Window owner)
    {
        TuneCustomizerDialog win = new TuneCustomizerDialog(new TuneCustomizerViewModel(this));
        win.Owner = owner ?? System.Windows.Application.Current.MainWindow;
        win.ShowDialog();
    }

    /// <summary>
    /// The window comes from the dependency-injection container and is shown modeless. AutoMode is
    /// switched off before showing.
    /// </summary>
    public void ShowTuneEditor(LocalTune selectedLocalTune)
    {
        var wnd = ApplicationHost.ServiceProvider.GetRequiredService<LibraryWindow>();
        wnd.SelectedTune = selectedLocalTune;
        wnd.Owner = System.Windows.Application.Current.MainWindow;
        wnd.AutoMode = false;
        wnd.Show();
    }

    /// <summary>
    /// The two map strings are passed through unchanged. The window is titled as the custom editor.
    /// </summary>
    public void ShowNewTuneEditor(string normalMap, string aggressiveMap)
    {
        var wnd = ApplicationHost.ServiceProvider.GetRequiredService<LibraryWindow>();
        wnd.NormalMap = normalMap;
        wnd.AggressiveMap = aggressiveMap;
        wnd.Owner = System.Windows.Application.Current.MainWindow;
        wnd.AutoMode = false;
        wnd.Title = "Custom Tune Editor";
        wnd.Show();
    }

    /// <summary>
    /// The dialog runs through a synchronous Invoke on the application dispatcher, so this can be
    /// called from a worker thread. Returns null when the dialog is not confirmed.
    /// </summary>
    public IVehicleInterfaceDescription ShowChooseVehicleInterfaceWindow(IVehicleInterfaceEnumeratorFilter requestedFilter = null)
    {
        IVehicleInterfaceDescription result = null;
        ApplicationHost.GetCurrent().Dispatcher.Invoke(() =>
        {
            var wnd = new ChooseVehicleInterfaceWindow(requestedFilter);
            if (wnd.ShowDialog() == true) result = wnd.SelectedVehicleInterface;
        });
        return result;
    }

    /// <summary>
    /// Any ButtonAction other than these three does nothing. ReflashWindow starts a new
    /// backup-and-flash wizard owned by the main window.
    /// </summary>
    private void ShowProgressWindow(ButtonAction result)
    {
        switch (result)
        {
            case ButtonAction.FlashingWindow: ForwardToMainWindow(WindowKind.Flashing); break;
            case ButtonAction.RestoreWindow: ForwardToMainWindow(WindowKind.Restore); break;
            case ButtonAction.ReflashWindow: ShowBackupAndFlashWindow(null); break;
        }
    }

    /// <summary>
    /// Expects Application.Current.MainWindow to be a MainWindow2.
    /// </summary>
    public void ForwardToMainWindow(WindowKind type)
    {
        var window = System.Windows.Application.Current.MainWindow as MainWindow2;
        window.NavigateToSection(type);
    }

    /// <summary>
    /// Runs synchronously on the calling thread's dispatcher. Yes gives true; any other answer
    /// gives false.
    /// </summary>
    public bool AskForRetry(string question)
    {
        bool result = false;
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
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

    /// <summary>
    /// Yes gives true, No gives false, and Cancel or closing the box gives null.
    /// </summary>
    public bool? AskForConfirmationWithCancel(string question)
    {
        bool? result = null;
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new Action<object>(f =>
        {
            var answer = MessageBox.Show(owner: System.Windows.Application.Current.MainWindow, messageBoxText: question, caption: "Confirmation Required",
                button: MessageBoxButton.YesNoCancel, icon: MessageBoxImage.Question);
            result = answer == MessageBoxResult.Yes ? true : answer == MessageBoxResult.No ? (bool?)false : null;
        }), null);
        return result;
    }

    /// <summary>
    /// Shown with a warning icon; errors from exceptions use the error icon.
    /// </summary>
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

    /// <summary>
    /// Cancellations are dropped without a message. ChoosePlatform signals a cancelled choice this
    /// way.
    /// </summary>
    public void ShowExceptionMessage(Exception exception)
    {
        if (exception is OperationCanceledException) return;

        // Send priority runs ahead of queued dispatcher work. Without an application dispatcher
        // the box is shown directly on the current thread.
        if (System.Windows.Application.Current.Dispatcher != null)
        {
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
            MessageBox.Show(System.Windows.Application.Current.MainWindow, exception.Message, "MidaRo", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Walks the InnerException chain. Each entry is its message followed by its stack trace, and a
    /// newline separates entries. An exception with one inner exception gives two entries.
    /// </summary>
    private void DisplayException(Exception exception)
    {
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

    /// <summary>
    /// Throws the given exception from within a synchronous Send-priority call on the application
    /// dispatcher.
    /// </summary>
    public void RaiseExceptionOnUIThread(Exception exception)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(() => { throw exception; }, DispatcherPriority.Send);
    }

    /// <summary>
    /// The selected filter index is discarded.
    /// </summary>
    public string AskToSaveFile(string filter, string defaultFileName, string initialDirectory)
    {
        return AskToSaveFile(filter, defaultFileName, initialDirectory, out _);
    }

    /// <summary>
    /// OverwritePrompt asks before an existing file is replaced. AddExtension appends the extension
    /// of the chosen filter. FilterIndex is 1-based; a cancelled dialog gives -1 and a null path.
    /// </summary>
    public string AskToSaveFile(string filter, string defaultFileName, string initialDirectory, out int filterIndex)
    {
        var sfd = new SaveFileDialog();
        sfd.Filter = filter;
        sfd.FileName = defaultFileName;
        sfd.InitialDirectory = initialDirectory;
        sfd.OverwritePrompt = true;
        sfd.AddExtension = true;
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            filterIndex = sfd.FilterIndex;
            return sfd.FileName;
        }
        else
        {
            filterIndex = -1;
            return null;
        }
    }

    /// <summary>
    /// Returns null when the dialog is cancelled.
    /// </summary>
    public string AskToOpenFile(string filter)
    {
        var sfd = new OpenFileDialog();
        sfd.Filter = filter;
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            return sfd.FileName;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Returns null, not an empty array, when the dialog is cancelled.
    /// </summary>
    public string[] AskToOpenMultipleFiles(string filter)
    {
        var sfd = new OpenFileDialog();
        sfd.Filter = filter;
        sfd.Multiselect = true;
        if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
            return sfd.FileNames;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// With more than one allowed platform the user must pick one, and cancelling or picking
    /// nothing throws OperationCanceledException. With one platform its code is returned without a
    /// dialog; with none the result is null.
    /// </summary>
    public string ChoosePlatform(string displayText = null)
    {
        if (License.Current.AllowedInstalledPlatforms.Count() > 1)
        {
            var wnd = new PlaceholderWindow() {Owner = System.Windows.Application.Current.MainWindow};
            // The window is expected to carry a ChoosePlatformViewModel as its DataContext.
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

    /// <summary>
    /// Returns false, with both codes null, unless the dialog is confirmed with a calibration
    /// selected.
    /// </summary>
    public bool ChoosePlatformAndModel(out string platformCode, out string modelCode)
    {
        var wnd = new SectionsWindow() { Owner = System.Windows.Application.Current.MainWindow };
        var vm = (ChooseCalibrationViewModel)wnd.DataContext;
        wnd.ShowDialog();
        if (wnd.DialogResult == true && vm.SelectedCalibration != null)
        {
            platformCode = vm.SelectedCalibration.PlatformCode;
            modelCode = vm.SelectedCalibration.ModelCode;
            return true;
        }
        platformCode = null;
        modelCode = null;
        return false;
    }

    public void ShowReleaseNotes(string xmlReleaseNotes)
    {
        new TextPromptWindow(xmlReleaseNotes) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// Only a ProgressViewModel is accepted; anything else throws ArgumentException. The dialog is
    /// modal.
    /// </summary>
    public void ShowProgressWindow(object viewModel)
    {
        var progressViewModel = viewModel as ProgressViewModel;
        if (progressViewModel == null) throw new ArgumentException("viewModel must be derived from ProgressViewModel");
        new ProgressDialog(progressViewModel) { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
    }

    /// <summary>
    /// Blocks until the progress dialog for the firmware update is closed.
    /// </summary>
    public void StartOBDLinkSXFirmwareUpdate(IVehicleInterfaceDescription target)
    {
        ShowProgressWindow(new UpdateOBDLinkSXFirmwareViewModel(target, this));
    }

}
