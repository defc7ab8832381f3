using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Evtetro.WMS.Native
{
	/// <summary>
	/// Bindable wrapper around a task: Result is the default value until the task completes
	/// successfully, then the task's result. PropertyChanged is raised for Result when the task
	/// finishes.
	/// </summary>
	public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
	{
		private readonly TResult _defaultResult;

		public NotifyTaskCompletion(Task<TResult> task, TResult defaultResult)
		{
			Task = task;
			_defaultResult = defaultResult;
			if (!task.IsCompleted)
			{
				task.ContinueWith(t => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Result")), TaskScheduler.Default);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Task<TResult> Task { get; private set; }

		public TResult Result
		{
			get { return Task.Status == TaskStatus.RanToCompletion ? Task.Result : _defaultResult; }
		}
	}
}
