// Stands in for TwistedOak.Util's Lifetime and LifetimeSource: a lifetime that ends once and runs the actions registered for its end.
using System;
using System.Collections.Generic;

namespace TwistedOak.Util
{
	/// <summary>
	/// Tells whether something has ended and runs actions when it does. Ended only through its
	/// LifetimeSource.
	/// </summary>
	public sealed class Lifetime
	{
		readonly object _lock = new object();
		List<Action> _whenDead = new List<Action>();
		bool _isDead;

		internal Lifetime()
		{
		}

		public bool IsDead {
			get { lock (_lock) return _isDead; }
		}

		/// <summary>
		/// Runs the action once the lifetime ends; at once, on this thread, if it already has.
		/// </summary>
		public void WhenDead(Action action)
		{
			lock (_lock) {
				if (!_isDead) {
					_whenDead.Add(action);
					return;
				}
			}
			action();
		}

		internal void End()
		{
			List<Action> actions;
			lock (_lock) {
				if (_isDead)
					return;
				_isDead = true;
				actions = _whenDead;
				_whenDead = null;
			}
			foreach (var action in actions)
				action();
		}
	}

	/// <summary>
	/// Owns a Lifetime and ends it.
	/// </summary>
	public sealed class LifetimeSource
	{
		readonly Lifetime _lifetime = new Lifetime();

		public Lifetime Lifetime {
			get { return _lifetime; }
		}

		/// <summary>
		/// Ends the lifetime and runs its registered actions, in the order they were registered, on
		/// this thread. Later calls do nothing.
		/// </summary>
		public void EndLifetime()
		{
			_lifetime.End();
		}
	}
}
