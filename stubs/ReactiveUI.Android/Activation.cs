// Stands in for ReactiveUI 6's view contracts and activation: IViewFor, IActivatable, ISupportsActivation, ViewModelActivator, WhenActivated and ILayoutViewHost.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;

namespace ReactiveUI
{
	/// <summary>Marks a view whose activation can be observed.</summary>
	public interface IActivatable
	{
	}

	public interface IViewFor : IActivatable
	{
		object ViewModel { get; set; }
	}

	public interface IViewFor<T> : IViewFor where T : class
	{
		new T ViewModel { get; set; }
	}

	public interface ISupportsActivation
	{
		ViewModelActivator Activator { get; }
	}

	/// <summary>A view that hosts an Android view.</summary>
	public interface ILayoutViewHost
	{
		global::Android.Views.View View { get; }
	}

	/// <summary>
	/// Runs the WhenActivated blocks when activated and disposes what they registered when
	/// deactivated. Activations nest: only the first Activate runs the blocks and only the
	/// matching last Deactivate (or one that ignores the count) ends them.
	/// </summary>
	public sealed class ViewModelActivator
	{
		readonly List<Func<IEnumerable<IDisposable>>> _blocks = new List<Func<IEnumerable<IDisposable>>>();
		readonly Subject<Unit> _activated = new Subject<Unit>();
		readonly Subject<Unit> _deactivated = new Subject<Unit>();
		IDisposable _activationHandle = Disposable.Empty;
		int _refCount;

		public IObservable<Unit> Activated {
			get { return _activated; }
		}

		public IObservable<Unit> Deactivated {
			get { return _deactivated; }
		}

		internal void AddActivationBlock(Func<IEnumerable<IDisposable>> block)
		{
			_blocks.Add(block);
		}

		public IDisposable Activate()
		{
			if (Interlocked.Increment(ref _refCount) == 1) {
				var disposables = new CompositeDisposable(_blocks.SelectMany(x => x()));
				Interlocked.Exchange(ref _activationHandle, disposables).Dispose();
				_activated.OnNext(Unit.Default);
			}
			return Disposable.Create(() => Deactivate());
		}

		public void Deactivate(bool ignoreRefCount = false)
		{
			if (Interlocked.Decrement(ref _refCount) == 0 || ignoreRefCount) {
				Interlocked.Exchange(ref _activationHandle, Disposable.Empty).Dispose();
				_deactivated.OnNext(Unit.Default);
			}
		}
	}

	public static class ViewForMixins
	{
		/// <summary>
		/// Adds a block that runs on each activation; what it hands to its callback while it runs
		/// is disposed on deactivation.
		/// </summary>
		public static void WhenActivated(this ISupportsActivation This, Action<Action<IDisposable>> block)
		{
			This.Activator.AddActivationBlock(() => {
				var ret = new List<IDisposable>();
				block(ret.Add);
				return ret;
			});
		}
	}
}
