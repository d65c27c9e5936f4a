/*
 * Base for item views in reactive RecyclerViews: pairs an Android view with a typed view model and
 * runs its own activator, started when the row is attached to the window and stopped when it is
 * detached.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using ReactiveUI;
using System;
using TwistedOak.Util;

namespace ReactiveUI.Android.Support
{
	public abstract class RecyclerViewView<TViewModel> : IViewFor<TViewModel>, IActivatable, ILayoutViewHost, ISupportsActivation
		where TViewModel : class, IReactiveObject
	{
        public abstract View View { get; }
		public TViewModel ViewModel { get; set; }
		public RecyclerView.ViewHolder Holder { get; set; }

		object IViewFor.ViewModel
		{
		    get { return ViewModel; }
		    // A value that is not a TViewModel throws InvalidCastException; null is accepted.
		    set { ViewModel = (TViewModel)value; }
		}

        private readonly ViewModelActivator _activator = new ViewModelActivator();
		public ViewModelActivator Activator { get { return _activator; } }

		public void OnAttached()
		{
		    _activator.Activate();
		}

		public void OnDetached()
		{
		    _activator.Deactivate(false);
		}

	}
}
