/*
 * Runs the flashing wizards. Each public method builds a modal WizardWindow over a fixed list of
 * steps and pairs it with an InstallManager in one flashing mode. Once the dialog closes, the
 * method navigates on the button the wizard last recorded. The three wizards that handle
 * StepFailed may first offer a retry, and a confirmed retry opens ShowFlashAndClearWindow. Step
 * categories 0 to 3 mark which wizard indicator is active. Cancel is disabled on the category 2
 * steps that follow FlashTune.
 */
using System;
using System.Windows;
using MidaRo.Business.Common;
using MidaRo.Business.Data.Tunes;
using MidaRo.Business.Install;
using Views;

// The flashing wizards of DialogService.
internal sealed partial class DialogService
{
    /// <summary>
    /// Builds a page the wizard holds until Next. Progress is stored as the step's category index.
    /// Cancel stays enabled unless canCancel is false, because ActionHolderBase starts with
    /// CanCancel true.
    /// </summary>
    private static MessageStep CreateMessageStep(string title, int progress, bool canCancel = true)
    {
        var step = new MessageStep();
        step.SetTitle(title);
        step.SetProgress(progress);
        if (!canCancel) step.CanCancel = false;
        return step;
    }

    /// <summary>
    /// Wraps InstallManager work, such as source.FlashTune, as a step the wizard runs on a worker
    /// thread. Progress and canCancel behave as in CreateMessageStep.
    /// </summary>
    private static ActionStep CreateActionStep(Action<IProgressContext> action, int progress, bool canCancel = true)
    {
        var step = new ActionStep();
        step.SetAction(action);
        step.SetProgress(progress);
        if (!canCancel) step.CanCancel = false;
        return step;
    }

    public void ShowFlashWindow(XmlTune selectedTune)
    {
        // Set by the StepFailed handler and read only after ShowDialog returns.
        bool bricked = false;

        // The three strings are the wizard's header text; only the first differs between the four
        // flashing wizards.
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

        // The manager is disposed when the using block ends. That is after the modal dialog closes
        // and before a retry or navigation opens another wizard with its own manager.
        using (var source = new InstallManager(this, InstallManager.FlashingAction.FlashTune, selectedTune))
        {
            // Categories group the steps: 0 for the messages before flashing, 1 for the flash, 2
            // for the steps after it, and 3 for the final page. For example, the wizard marks
            // category 1 active while source.FlashTune runs.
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
            // Only a BrickedECUException matters here. The lambda captures the local flag so the
            // code after ShowDialog can see it, and e.SetBricked(true) marks the failure on the
            // event args. Any other failure leaves bricked false.
            window.AddStepFailed((s, e) =>
            {
                if (e.GetError() is BrickedECUException)
                {
                    bricked = true;
                    e.SetBricked(true);
                }
            });
            // ShowDialog blocks until the wizard closes.
            window.ShowDialog();
        }

        // The && means AskForConfirmation is shown only after a bricked failure. Declining falls
        // through to normal navigation. The retry is owned by the main window because this method
        // takes no owner.
        if (bricked && AskForConfirmation("Once the failure condition resolved do you want to retry flashing?")) ShowFlashAndClearWindow(System.Windows.Application.Current.MainWindow);
        else OpenRequestedWindow(window.GetChosenAction());
    }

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
            // Here the backup is its own category 1 action and FlashTune moves to category 2.
            // FlashTune can still be cancelled, while the steps after it cannot.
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
            window.AddStepFailed((s, e) =>
            {
                if (e.GetError() is BrickedECUException)
                {
                    bricked = true;
                    e.SetBricked(true);
                }
            });
            window.ShowDialog();
        }

        // A null owner is passed on unchanged, and ShowFlashAndClearWindow then falls back to the
        // main window.
        if (bricked && AskForConfirmation("Once the failure condition resolved do you want to retry flashing?")) ShowFlashAndClearWindow(owner);
        else OpenRequestedWindow(window.GetChosenAction());
    }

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

        // FlashOnly mode gets no tune argument, unlike ShowFlashWindow, which hands the selected
        // tune to the manager.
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
            window.AddStepFailed((s, e) =>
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
        else OpenRequestedWindow(window.GetChosenAction());
    }

    /// <summary>
    /// This is the retry target. It has no StepFailed handler, so it never offers another retry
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
        // ReflashBackup mode; this step list leaves out the VIN-clearing message the other wizards
        // show.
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

        OpenRequestedWindow(window.GetChosenAction());
    }

    /// <summary>
    /// Acts only on the three navigation buttons. Any other ButtonAction, including None, Cancel
    /// and Continue, opens nothing.
    /// </summary>
    private void OpenRequestedWindow(ButtonAction result)
    {
        switch (result)
        {
            case ButtonAction.FlashingWindow: ForwardToMainWindow(WindowKind.Flashing); break;
            case ButtonAction.RestoreWindow: ForwardToMainWindow(WindowKind.Restore); break;
            // Opens a new backup-and-flash wizard from inside the current call, owned by the main
            // window because null is passed.
            case ButtonAction.ReflashWindow: ShowBackupAndFlashWindow(null); break;
        }
    }
}
