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
		readonly IObservable<bool> _canExecute;
		IDisposable _canExecuteSubscription;
		bool _canExecuteLatest = true;
		EventHandler _canExecuteChanged;

		public ReactiveCommand(IObservable<bool> canExecute)
		{
			_canExecute = canExecute;
		}

		/// <summary>
		/// canExecute is first subscribed when someone asks about it, so a view model may build it
		/// from properties that its constructor sets later.
		/// </summary>
		void WatchCanExecute()
		{
			if (_canExecute == null || _canExecuteSubscription != null)
				return;
			_canExecuteSubscription = _canExecute.Subscribe(x => {
				if (x == _canExecuteLatest)
					return;
				_canExecuteLatest = x;
				_canExecuteChanged?.Invoke(this, EventArgs.Empty);
			});
		}

		public event EventHandler CanExecuteChanged {
			add { WatchCanExecute(); _canExecuteChanged += value; }
			remove { _canExecuteChanged -= value; }
		}

		public bool CanExecute(object parameter)
		{
			WatchCanExecute();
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
