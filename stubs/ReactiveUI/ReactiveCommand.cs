// Stands in for ReactiveUI 6's ReactiveCommand<object> and ReactiveCommand.Create.
using System;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace ReactiveUI
{
	public static class ReactiveCommand
	{
		/// <summary>
		/// A command whose observable yields each Execute parameter. Without canExecute it can
		/// always execute.
		/// </summary>
		public static ReactiveCommand<object> Create(IObservable<bool> canExecute = null)
		{
			return new ReactiveCommand<object>(canExecute);
		}
	}

	public class ReactiveCommand<T> : IObservable<T>, ICommand
	{
		readonly Subject<T> _executed = new Subject<T>();
		bool _canExecuteLatest = true;
		EventHandler _canExecuteChanged;

		/// <summary>
		/// canExecute is subscribed at once, so its current value is read while the command is built.
		/// </summary>
		public ReactiveCommand(IObservable<bool> canExecute)
		{
			if (canExecute == null)
				return;
			canExecute.Subscribe(x => {
				if (x == _canExecuteLatest)
					return;
				_canExecuteLatest = x;
				_canExecuteChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		public event EventHandler CanExecuteChanged {
			add { _canExecuteChanged += value; }
			remove { _canExecuteChanged -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _canExecuteLatest;
		}

		/// <summary>
		/// Hands the parameter to every subscriber, whatever CanExecute says.
		/// </summary>
		public void Execute(object parameter)
		{
			_executed.OnNext((T)parameter);
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			return _executed.Subscribe(observer);
		}
	}
}
