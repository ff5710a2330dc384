/*
 * Wraps an asynchronous delegate as an ICommand that will not start a second run while one is
 * still pending. ExecuteAsync checks CanExecute, sets the busy flag and raises CanExecuteChanged
 * before awaiting the delegate. It then clears the flag and raises the event again in the finally
 * block, so bound controls are disabled and re-enabled even when the delegate throws.
 * ICommand.Execute starts ExecuteAsync without awaiting it through FireAndForgetAsync. The generic
 * form works the same way with a typed parameter, and ignores object parameters that cannot be
 * cast to T.
 */
using System;
using System.Threading.Tasks;

namespace CalneZa.Model
{
	/// <summary>
	/// A command running an asynchronous action. It cannot be executed again while a run is in
	/// progress, so a double tap starts the action only once.
	/// </summary>
	public class DSAsyncCommand : IDSAsyncCommand
	{
		private readonly Func<Task> execute;
		private readonly Func<bool> canExecute;
		private bool isExecuting;

		public event EventHandler CanExecuteChanged;

		public DSAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
			this.canExecute = canExecute;
		}

		public bool CanExecute()
		{
			return !isExecuting && (canExecute?.Invoke() ?? true);
		}

		public async Task ExecuteAsync()
		{
			if (!CanExecute())
				return;
			try
			{
				// The flag is set before the first await, so a second call made while the delegate
				// is pending stops at the CanExecute check.
				isExecuting = true;
				RaiseCanExecuteChanged();
				await execute();
			}
			finally
			{
				isExecuting = false;
				RaiseCanExecuteChanged();
			}
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		bool System.Windows.Input.ICommand.CanExecute(object parameter) => CanExecute();

		void System.Windows.Input.ICommand.Execute(object parameter) => ExecuteAsync().FireAndForgetAsync();
	}

	public class DSAsyncCommand<T> : IDSAsyncCommand<T>
	{
		private readonly Func<T, Task> execute;
		private readonly Func<T, bool> canExecute;
		private bool isExecuting;

		public event EventHandler CanExecuteChanged;

		public DSAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
			this.canExecute = canExecute;
		}

		public bool CanExecute(T parameter)
		{
			return !isExecuting && (canExecute?.Invoke(parameter) ?? true);
		}

		public async Task ExecuteAsync(T parameter)
		{
			if (!CanExecute(parameter))
				return;
			try
			{
				isExecuting = true;
				RaiseCanExecuteChanged();
				await execute(parameter);
			}
			finally
			{
				isExecuting = false;
				RaiseCanExecuteChanged();
			}
		}

		public void RaiseCanExecuteChanged()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// A parameter of another type (such as a null from an unbound CommandParameter of a value
		/// type) cannot execute.
		/// </summary>
		bool System.Windows.Input.ICommand.CanExecute(object parameter)
		{
			// With T as int, a null parameter fails both tests and cannot execute, so the cast
			// never throws; with T as string, null passes on to CanExecute(null).
			return (parameter is T || (parameter == null && default(T) == null)) && CanExecute((T)parameter);
		}

		void System.Windows.Input.ICommand.Execute(object parameter)
		{
			if (parameter is T || (parameter == null && default(T) == null))
				ExecuteAsync((T)parameter).FireAndForgetAsync();
		}
	}
}
