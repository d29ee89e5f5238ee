/*
 * Runs an asynchronous operation as a WPF command that allows one run at a time, and exposes a
 * second command that cancels it. ExecuteAsync arms the nested cancellation command and starts the
 * delegate with its token. It publishes the running task through Execution and PropertyChanged,
 * then disarms the cancel command once the task finishes. Both commands report state changes
 * through the CommandManager, so bound controls requery CanExecute after each step.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

public sealed class AsyncLoader<TResult> : AsyncCommandBase, INotifyPropertyChanged
{
    private readonly Func<CancellationToken, Task<TResult>> _command;
    private readonly CancellationCommand _cancelCommand;
    private readonly Func<bool> _canExecute;

    private ObservableTask<TResult> _execution;


    public AsyncLoader(Func<CancellationToken, Task<TResult>> command, Func<bool> canExecute)
    {
        _command = command;
        _canExecute = canExecute;
        _cancelCommand = new CancellationCommand();
    }


    public override bool CanExecute(object parameter)
    {
        // A null predicate counts as true, and a new run is refused until the current Execution
        // has completed.
        return (_canExecute == null || _canExecute()) &&
               (Execution == null || Execution.IsCompleted);
    }

    public override async Task ExecuteAsync(object parameter)
    {
        // Begin has to run before the delegate is called so the delegate gets a fresh token if the
        // last run was cancelled.
        _cancelCommand.Begin();
        Execution = new ObservableTask<TResult>(_command(_cancelCommand.GetToken()));
        RaiseCanExecuteChanged();

        // End runs only after the wrapped task completes, so Cancel stays enabled for the whole
        // run.
        await Execution.TaskCompletion;
        _cancelCommand.End();
        RaiseCanExecuteChanged();
    }

    public ObservableTask<TResult> Execution
    {
        get { return _execution; }
        private set
        {
            _execution = value;
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Execution)));
        }
    }
    public ICommand CancelCommand
    {
        get { return _cancelCommand; }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private sealed class CancellationCommand : ICommand
    {
        private bool _commandExecuting;
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public CancellationToken GetToken()
        {
            return _cts.Token;
        }

        /// <summary>
        /// The token source is replaced only when it was cancelled; an uncancelled source is reused
        /// for the next run.
        /// </summary>
        public void Begin()
        {
            _commandExecuting = true;
            if (!_cts.IsCancellationRequested)
            {
                return;
            }
            _cts = new CancellationTokenSource();
            RaiseCanExecuteChanged();
        }

        public void End()
        {
            _commandExecuting = false;
            RaiseCanExecuteChanged();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return _commandExecuting && !_cts.IsCancellationRequested;
        }

        void ICommand.Execute(object parameter)
        {
            _cts.Cancel();
            RaiseCanExecuteChanged();
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        private void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
