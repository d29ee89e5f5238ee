using System;
using System.Collections.ObjectModel;

namespace MidaRo.Business.Common
{
    /// <summary>
    /// One step of the wizard (WizardWindow): GetCategory() is the category it belongs to (the index of the
    /// category the wizard marks active while the step runs); CanCancel says whether the wizard's
    /// Cancel button is enabled on it.
    /// </summary>
    public abstract class ActionHolderBase
    {
        private int category;

        protected ActionHolderBase()
        {
            this.CanCancel = true;
        }

        public bool CanCancel { get; set; }

        public int GetCategory()
        {
            return this.category;
        }

        public void SetProgress(int value)
        {
            this.category = value;
        }
    }

    /// <summary>
    /// A page the wizard shows, waiting for Next: the message page (GetPageUri() gives its URI) with the
    /// step's title.
    /// </summary>
    public sealed class MessageStep : ActionHolderBase
    {
        /// <summary>
        /// The message page (NavigationPage) in the front end.
        /// </summary>
        public const string PageUri = "/MidaRo.FrontEnd;component/src/Views/NavigationPage.xaml";

        public string Title { get; private set; }

        public void SetTitle(string title)
        {
            this.Title = title;
        }

        public string GetPageUri()
        {
            return PageUri;
        }
    }

    /// <summary>
    /// Work the wizard runs on a worker thread behind a progress window.
    /// </summary>
    public sealed class ActionStep : ActionHolderBase
    {
        private Action<IProgressContext> action;

        /// <summary>
        /// The progress window's title: the action's method name.
        /// </summary>
        public string Name
        {
            get { return this.action?.Method.Name; }
        }

        /// <summary>
        /// What made the last run fail; null after a completed run.
        /// </summary>
        public Exception Error { get; private set; }

        public void SetAction(Action<IProgressContext> value)
        {
            this.action = value;
        }

        /// <summary>
        /// Runs the action; an exception is kept in Error rather than thrown, since the worker it runs
        /// on has nobody to catch it.
        /// </summary>
        public ActionStepResult Run(IProgressContext progressContext)
        {
            this.Error = null;
            try
            {
                this.action(progressContext);
                return progressContext.Canceled ? ActionStepResult.Canceled : ActionStepResult.Completed;
            }
            catch (OperationCanceledException)
            {
                return ActionStepResult.Canceled;
            }
            catch (Exception e)
            {
                this.Error = e;
                return ActionStepResult.Failed;
            }
        }
    }

    /// <summary>
    /// Work the wizard runs on the UI thread, moving on when it returns.
    /// </summary>
    public sealed class CallbackHolder : ActionHolderBase
    {
        public Action Callback { get; set; }
    }

    /// <summary>
    /// How an ActionStep's run ended.
    /// </summary>
    public enum ActionStepResult
    {
        Completed,
        Failed,
        Canceled
    }

    /// <summary>
    /// The wizard's category indicators.
    /// </summary>
    internal sealed class CategoryCollection : ObservableCollection<MidaRo.FrontEnd.Wizard.Category>
    {
    }
}
