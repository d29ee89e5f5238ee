/*
 * Runs an ordered list of steps and updates the category indicators and the Next and Cancel
 * buttons after each one taken. RunSteps calls Advance from CurrentStepIndex onward: callbacks and
 * background actions run and continue, while a MessageStep navigates to its page and pauses until
 * Next or a page action. OnPageAction records the page's ButtonAction and closes the window. A
 * failing step is first offered to StepFailed subscribers, then ends the wizard as canceled.
 * SetSteps must be called before the window loads.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.ComponentModel;

using System.Linq;


using System.Threading.Tasks;

using System.Windows;

using System.Windows.Navigation;

using System.Windows.Threading;

using MidaRo.Business;

using MidaRo.Business.Common;



namespace Views
{
    /// <summary>

    /// An application specific Window object for the wizard

    /// </summary>
    public sealed partial class WizardWindow 
    {
        /// <summary>
        /// Set when a step cancels, so OnClosing lets the window close even while Cancel is
        /// disabled mid-wizard.
        /// </summary>
        bool isCanceled = false;

        /// <summary>
        /// Indicators built from categoryNames in order; index i matches steps whose GetCategory()
        /// returns i.
        /// </summary>
        CategoryCollection CategoryCollection;

        /// <summary>
        /// Serializes StepFailed reporting, which comes from the UI thread for callbacks and from a
        /// worker thread for action steps.
        /// </summary>
        object syncLock = new object();



        IList<ActionHolderBase> steps;

        public IList<ActionHolderBase> GetSteps() => steps;



        public void SetSteps(IList<ActionHolderBase> value) => steps = value;



        ButtonAction chosenAction;



        public ButtonAction GetChosenAction() => chosenAction;



        void SetChosenAction(ButtonAction value) => chosenAction = value;



        /// <summary>
        /// Index of the last step taken; -1 means none yet, so RunSteps starts at step 0.
        /// </summary>
        int CurrentStepIndex = -1;



        public void AddStepFailed(EventHandler<FlashEventArgs> value) =>

            StepFailed += value;

        public void RemoveStepFailed(EventHandler<FlashEventArgs> value) =>

            StepFailed -= value;

        event EventHandler<FlashEventArgs> StepFailed;



        public WizardWindow(IEnumerable<string> categoryNames)

        {

            InitializeComponent();

            CategoryCollection = new CategoryCollection();

            foreach (var name in categoryNames)

                CategoryCollection.Add(new MidaRo.FrontEnd.Wizard.Category { Name = name });

            SetChosenAction(ButtonAction.None);

        }



        bool IsLastStep() => CurrentStepIndex == GetSteps().Count - 1;



        /// <summary>
        /// Returns true only when a StepFailed handler sets Bricked on the args; with no
        /// subscribers it returns false, so the caller shows the generic exception dialog.
        /// </summary>
        bool HandleException(Exception exception)

        {

            lock (syncLock)

            {

                if (StepFailed == null)

                    return false;



                var e = new FlashEventArgs();

                e.SetError(exception);

                e.SetBricked(false);

                // Invoke with Send priority runs the handlers synchronously on the UI thread, so
                // their Bricked answer is read only after they finish.
                Dispatcher.Invoke(new Action(() => StepFailed(this, e)),

                    DispatcherPriority.Send);

                return e.GetBricked();

            }

        }



        /// <summary>
        /// The return value says whether the step was taken, so RunSteps moves the index to it; the
        /// out value says whether the next step may follow without user input. A MessageStep or an
        /// unknown step type returns true with false out, pausing the wizard.
        /// </summary>
        bool Advance(ActionHolderBase step, out bool shouldContinue)

        {

            shouldContinue = false;



            // A current page that offers subscription but has no handlers attached blocks
            // advancing: false stops RunSteps without moving the index.
            if (ContentFrame.Content is ISubscribable &&

                !((ISubscribable)ContentFrame.Content).HasHandlers())

                return false;



            // Frame navigation completes later, so the page is wired up in OnLoadCompleted while
            // the wizard waits on it.
            if (step is MessageStep)

                ContentFrame.Navigate(new Uri(

                    ((MessageStep)step).GetPageUri(), UriKind.RelativeOrAbsolute), step);



            else if (step is CallbackHolder)
            {
                try
                {

                    ((CallbackHolder)step).Callback.Invoke();

                }

                catch (Exception e)

                {

                    if (!HandleException(e))

                        DialogService.GetInstance().ShowExceptionMessage(e);

                    // Whatever the report, the failure ends the wizard: RunSteps catches this and
                    // closes the window as canceled.
                    throw new OperationCanceledException();

                }

                shouldContinue = true;

            }



            else if (step is ActionStep)
            {

                // ShowDialog below blocks this method in a nested message loop while the step runs
                // on a worker thread, so the worker's dispatcher calls can still be served.
                var progressDialog = new ProgressWindow();

                progressDialog.Owner = this;

                Task.Run(() =>

                  {

                      var progressContext = new ProgressContext(progressDialog);

                      progressContext.TitleText = ((ActionStep)step).Name;

                      var operationResult = ((ActionStep)step).Run(progressContext);

                      // A failed action reports its error as a callback's does (so a bricked ECU
                      // leads to the retry), and the progress window closes as canceled.
                      if (operationResult == ActionStepResult.Failed)
                      {
                          var error = ((ActionStep)step).Error;
                          if (!HandleException(error))
                              DialogService.GetInstance().ShowExceptionMessage(error);
                          progressContext.Cancel();
                      }

                      progressContext.SetFinalMessage(

                          operationResult == ActionStepResult.Completed

                            ? StringTable.ale(-1919761701)

                            : StringTable.ale(-1919761708));

                      progressDialog.Stopper.Start();

                      progressContext.WaitForCloseAllowed();

                  });

                progressDialog.ShowDialog();

                // Only DialogResult true counts as success; false or null, as after a failed run's
                // cancel, ends the wizard as canceled.
                if (progressDialog.DialogResult != true)
                    throw new OperationCanceledException();

                else

                    shouldContinue = true;

            }



            return true;

        }



        /// <summary>
        /// Example with steps [callback, callback, message, action]: from -1 it runs 0 and 1,
        /// navigates for 2 and stops with the index at 2; a Next click then resumes at 3.
        /// </summary>
        void RunSteps()

        {

            bool shouldContinue = true;

            bool canContinue = true;

            // Stops when a step was not taken, when it needs the user, or once the last step is
            // the current one.
            while (shouldContinue & canContinue &&

                (CurrentStepIndex < (GetSteps().Count - 1)))

            {

                var nextStepIndex = CurrentStepIndex + 1;

                var step = GetSteps()[nextStepIndex];
                try
                {

                    shouldContinue = Advance(step, out canContinue);

                }

                catch (OperationCanceledException)

                {

                    isCanceled = true;

                    Close();

                    break;

                }

                if (shouldContinue)
                {

                    CurrentStepIndex = nextStepIndex;

                    //  update UI indicators & buttons
                    for (int i = 0; i < CategoryCollection.Count; ++i)
                    {

                        // Example: step categories [0,0,1] at index 2 make category 1 active and
                        // mark 0 completed, since no step from index 2 on has category 0; Skip
                        // keeps the current step, so its category stays uncompleted. Completed
                        // marks are never cleared.
                        CategoryCollection[i].IsActive = step.GetCategory() == i;

                        if (GetSteps().Any(s => s.GetCategory() == i) &&

                            !GetSteps().Skip(CurrentStepIndex)

                                .Any(s => s.GetCategory() == i))

                            CategoryCollection[i].IsCompleted = true;

                    }



                    if (IsLastStep())
                    {

                        // At the last step Next gets a new caption and OnNextClick closes instead
                        // of running steps.
                        CancelButton.IsEnabled = false;

                        NextButton.Content = StringTable.ale(-1919761661);

                    }

                    else

                    {

                        // Next stays enabled only while a step from the current one on has GetCategory()
                        // other than ButtonAction.None.
                        NextButton.IsEnabled =

                            GetSteps().Skip(CurrentStepIndex)

                                .Any(s => s.GetCategory() != (int)ButtonAction.None);

                        CancelButton.IsEnabled = step.CanCancel;

                    }

                }

            }

        }



        void OnNextClick(object sender, RoutedEventArgs e)

        {

            // Closing from the last step passes OnClosing, since IsLastStep is true there.
            if (IsLastStep())

            {

                Close();

                return;

            }



            RunSteps();

        }



        void OnLoaded(object sender, RoutedEventArgs e)

        {

            CategoryItems.ItemsSource = CategoryCollection;



            RunSteps();

        }



        void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)

        {

            // While Cancel is disabled mid-wizard, any close, including the one in OnPageAction,
            // is vetoed unless a step cancellation set isCanceled.
            if (!isCanceled &&

                !CancelButton.IsEnabled && !IsLastStep())

                e.Cancel = true;

        }



        void OnLoadCompleted(object sender, NavigationEventArgs e)

        {

            // Each loaded page that is ISubscribable gets OnPageAction, so its buttons end the
            // wizard with a chosen action.
            if (e.Content is ISubscribable)

                ((ISubscribable)e.Content).AddHandler(OnPageAction);

            // A message page shows its step's title: the step comes with the navigation.
            if (e.ExtraData is MessageStep)

                ((FrameworkElement)e.Content).DataContext = e.ExtraData;

        }



        void OnPageAction(object sender, ActionEventArgs e)

        {

            // The chosen action stays readable through GetChosenAction after the window closes.
            SetChosenAction(e.GetAction());

            Close();

        }



        void OnNavigating(object sender, NavigatingCancelEventArgs e)

        {



        }



        sealed partial class ProgressContext

        {

            IProgressContext innerContext;

            WizardWindow owner;

        }

    }

}
