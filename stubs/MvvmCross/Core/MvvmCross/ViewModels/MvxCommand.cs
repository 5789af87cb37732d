// Stand-in for MvvmCross 3: ICommands over delegates. Execute runs only when CanExecute is true;
// CanExecuteChanged is raised on the UI thread. MvxCommand<T> turns the command parameter into T (null -> default).
using System;
using System.Globalization;
using System.Windows.Input;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.ViewModels
{
	public abstract class MvxCommandBase : MvxMainThreadDispatchingObject
	{
		/// <summary>
		/// A plain event that holds each handler strongly; MvvmCross commands by default keep
		/// CanExecuteChanged subscribers weakly through their command helper.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public void RaiseCanExecuteChanged()
		{
			InvokeOnMainThread(() =>
			{
				var handler = CanExecuteChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			});
		}
	}

	public class MvxCommand : MvxCommandBase, ICommand
	{
		private readonly Action execute;
		private readonly Func<bool> canExecute;

		public MvxCommand(Action execute, Func<bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute();
		}

		public bool CanExecute()
		{
			return CanExecute(null);
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				execute();
		}

		public void Execute()
		{
			Execute(null);
		}
	}

	public class MvxCommand<T> : MvxCommandBase, ICommand
	{
		private readonly Action<T> execute;
		private readonly Func<T, bool> canExecute;

		public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return canExecute == null || canExecute(ToT(parameter));
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				execute(ToT(parameter));
		}

		private static T ToT(object parameter)
		{
			if (parameter == null)
				return default(T);
			if (parameter is T)
				return (T)parameter;
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Convert.ChangeType(parameter, type, CultureInfo.InvariantCulture);
		}
	}
}
