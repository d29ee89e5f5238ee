/*
 * Wraps a Task<TResult> so WPF bindings can follow it. The status and error properties read the
 * wrapped task directly, and PropertyChanged with a null name tells listeners that every property
 * may have changed. Attach stores a task. A running task is awaited by WatchTaskAsync, whose task
 * is kept in TaskCompletion, while a finished one is applied at once. On success, the result goes
 * into Result, or to the handler together with the current Result, which then stays unchanged.
 */
using System;
using System.ComponentModel;

public sealed class ObservableTask<TResult> : INotifyPropertyChanged
{
	private Action<TResult, TResult> resultHandler;

	private System.Threading.Tasks.Task taskCompletion;

	private System.Threading.Tasks.Task<TResult> task;

	private TResult result;

	public System.Threading.Tasks.Task TaskCompletion
	{
		get
		{
			return taskCompletion;
		}
		private set
		{
			taskCompletion = value;
		}
	}

	public System.Threading.Tasks.Task<TResult> Task
	{
		get
		{
			return task;
		}
		private set
		{
			task = value;
		}
	}

	public TResult Result
	{
		get
		{
			return result;
		}
		private set
		{
			result = value;
		}
	}

	public System.Threading.Tasks.TaskStatus Status
	{
		get
		{
			return Task.Status;
		}
	}

	public bool IsCompleted
	{
		get
		{
			return Task.IsCompleted;
		}
	}

	public bool IsNotCompleted
	{
		get
		{
			return !Task.IsCompleted;
		}
	}

	public bool IsSuccessfullyCompleted
	{
		get
		{
			return Task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion;
		}
	}

	public bool IsCanceled
	{
		get
		{
			return Task.IsCanceled;
		}
	}

	public bool IsFaulted
	{
		get
		{
			return Task.IsFaulted;
		}
	}

	public System.AggregateException Exception
	{
		get
		{
			return Task.Exception;
		}
	}

	public System.Exception InnerException
	{
		get
		{
			// Gives null until the task faults. For example, a task that threw
			// InvalidOperationException("x") yields that exception here and ErrorMessage "x".
			if (Exception == null)
			{
				return null;
			}
			return Exception.InnerException;
		}
	}

	public string ErrorMessage
	{
		get
		{
			if (InnerException == null)
			{
				return null;
			}
			return InnerException.Message;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	public ObservableTask(System.Threading.Tasks.Task<TResult> task)
	{
		Attach(task, null);
	}

	public void Attach(System.Threading.Tasks.Task<TResult> task, Action<TResult, TResult> handler)
	{
		Task = task;
		resultHandler = handler;
		if (!task.IsCompleted)
		{
			TaskCompletion = WatchTaskAsync(task);
			return;
		}
		ApplyResult();
		RaisePropertyChanged(null);
	}

	/// <summary>
	/// Raises a change before awaiting so bindings see the running state. The empty catch swallows
	/// a fault or cancellation, which stay readable through Status, Exception and IsCanceled.
	/// </summary>
	private async System.Threading.Tasks.Task WatchTaskAsync(System.Threading.Tasks.Task antecedent)
	{
		RaisePropertyChanged(null);
		try
		{
			await antecedent;
		}
		catch
		{
		}
		if (Task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
		{
			ApplyResult();
		}
		RaisePropertyChanged(null);
	}

	private void RaisePropertyChanged(string propertyName)
	{
		PropertyChangedEventHandler handler = PropertyChanged;
		if (handler != null)
		{
			handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	private void ApplyResult()
	{
		if (resultHandler != null)
		{
			resultHandler(Result, Task.Result);
			return;
		}
		Result = Task.Result;
	}
}
