/*
 * Shows a fixed-width popup of camera capture options and keeps its check boxes in two-way sync
 * with a CameraSettingsViewModel. The exposure, autofocus and white-balance rows are shown or
 * hidden as the view model's matching Supports flags change. The 4K option also depends on the
 * upgrade state: a lock icon shows until the upgrade is reported, and a tick can be undone by the
 * purchase helper.
 */
using System;
using System.Linq.Expressions;
using Android.App;
using Android.Widget;
using Android.Views;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using AnimateItMobile.Droid.UI.Helpers;
using System.Reactive.Linq;


namespace AnimateItMobile.Droid.UI.Popups
{
	public class CaptureSourceSettingsPopup : PopupWindow, IViewFor<CameraSettingsViewModel>
	{
		#region IViewFor implementation

		/// <summary>
		/// Must be assigned before any Bind call in the constructor, because the bindings read it
		/// when they are set up.
		/// </summary>
		public CameraSettingsViewModel ViewModel { get; set;}

		/// <summary>
		/// Lets ReactiveUI, which sees views only through the untyped interface, get and set the
		/// typed view model; a value of any other type throws on the cast.
		/// </summary>
		object IViewFor.ViewModel {
			get{ return ViewModel; }
			set { ViewModel = (CameraSettingsViewModel)value; }
		}

		#endregion

		public TextView LockExposureText {
			get;
			set;
		}

		public CheckBox LockExposure {
			get;
			set;
		}

		public TextView LockAutofocusText {
			get;
			set;
		}

		public CheckBox LockAutofocus {
			get;
			set;
		}

		public TextView LockAutoWhiteBalanceText {
			get;
			set;
		}

		public CheckBox LockAutoWhiteBalance {
			get;
			set;
		}

		public TextView Enable4kText {
			get;
			set;
		}

		public CheckBox Enable4k {
			get;
			set;
		}

		public ImageView Enable4kUpgrade {
			get;
			set;
		}

		public CaptureSourceSettingsPopup (Activity context, CameraSettingsViewModel viewModel)
            : base(context)
		{
			// Set first so the later Bind calls, which take ViewModel, bind to this instance.
			ViewModel = viewModel;

			var contentView = LayoutInflater.From (context).Inflate (Resource.Layout.popup_settings_camerasettings, null);

			ContentView = contentView;
			contentView.MakeFullscreen ();

			// 300 dp becomes a screen-dependent pixel count, while the height grows with the rows
			// still visible.
			Width = context.DpToPixels(300);
			Height = ViewGroup.LayoutParams.WrapContent;
			OutsideTouchable = true;
			Focusable = true;

			LockExposureText = contentView.FindViewById<TextView>(Resource.Id.CaptureSource_LockExposureText);
			LockExposure = contentView.FindViewById<CheckBox>(Resource.Id.CaptureSource_LockExposureCheck);

			LockAutofocusText = contentView.FindViewById<TextView>(Resource.Id.CaptureSource_LockAutofocusText);
			LockAutofocus = contentView.FindViewById<CheckBox>(Resource.Id.CaptureSource_LockAutofocusCheck);

			LockAutoWhiteBalanceText = contentView.FindViewById<TextView>(Resource.Id.CaptureSource_LockAutoWhiteBalanceText);
			LockAutoWhiteBalance = contentView.FindViewById<CheckBox>(Resource.Id.CaptureSource_LockAutoWhiteBalanceCheck);

			Enable4kText = contentView.FindViewById<TextView>(Resource.Id.CaptureSource_Enable4kText);
			Enable4k = contentView.FindViewById<CheckBox>(Resource.Id.CaptureSource_Enable4kCheck);
			Enable4kUpgrade = contentView.FindViewById<ImageView>(Resource.Id.CaptureSource_Enable4kUpgrade);

			// Two-way: ticking a box writes the view model flag, and a flag change in the view
			// model updates the box.
			this.Bind(ViewModel, vm => vm.LockExposure, v => v.LockExposure.Checked);
			this.Bind(ViewModel, vm => vm.LockAutofocus, v => v.LockAutofocus.Checked);
			this.Bind(ViewModel, vm => vm.LockAutoWhiteBalance, v => v.LockAutoWhiteBalance.Checked);

            Enable4kUpgrade.SetImageResource(Resource.Drawable.lock_image);
		    // The lock icon stays visible until the helper reports an upgrade, then it is removed
		    // from the layout.
		    InAppPurchaseHelpers.OnIsUpgradedChanged(context, isUpgraded =>
		    {
		        Enable4kUpgrade.Visibility = isUpgraded ? ViewStates.Gone : ViewStates.Visible;
		    });


            // WhenAnyValue emits the current value when subscribed, so rows for unsupported
            // features are hidden from the start, not only after a change.
            viewModel.WhenAnyValue(x => x.SupportsLockExposure).Subscribe(x =>
            {
                LockExposureText.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
				LockExposure.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
            });

			viewModel.WhenAnyValue(x => x.SupportsLockAutofocus).Subscribe(x =>
			{
				LockAutofocusText.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
				LockAutofocus.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
			});

			viewModel.WhenAnyValue(x => x.SupportsLockAutoWhiteBalance).Subscribe(x =>
			{
				LockAutoWhiteBalanceText.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
				LockAutoWhiteBalance.Visibility = x ? ViewStates.Visible : ViewStates.Gone;
			});

			this.Bind(ViewModel, vm => vm.Enable4k, v => v.Enable4k.Checked);

			// Undoes the tick when the helper returns true; the bound Enable4k flag then returns
			// to false. Setting Checked to false raises this event again with IsChecked false, so
			// the purchase check does not run a second time.
			Enable4k.CheckedChange += (s, ev) =>
			{
				if (ev.IsChecked && InAppPurchaseHelpers.ShowBuyPageIfNeeded(context, "BuyCapture4k"))
				{
					Enable4k.Checked = false;
				}
			};
		}
	}
}
