/*
 * Shows a fixed-width popup whose seek bar sets the onion-skin transparency on a
 * CameraSettingsViewModel. The bar's position and the view model's CameraTransparency are bound
 * both ways. Changes from the view are pushed when the bar's ProgressChanged event fires.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using AnimateItMobile.Droid.UI.Helpers;

namespace AnimateItMobile.Droid.UI.Popups
{
	public class OnionSkinningPopup : PopupWindow, IViewFor<CameraSettingsViewModel>
	{
		#region IViewFor implementation

		public CameraSettingsViewModel ViewModel { get;set;}

		object IViewFor.ViewModel {
			get { return ViewModel; }
			set { ViewModel = (CameraSettingsViewModel)value; }
		}

		#endregion

		public SeekBar CaptureOnionSkin
		{
			get;
			set;
		}

        public OnionSkinningPopup(Android.Content.Context context, CameraSettingsViewModel viewModel)
            : base(context)
        {
			ViewModel = viewModel;

			var contentView = LayoutInflater.From(context).Inflate(Resource.Layout.popup_settings_onionskin, null);

			ContentView = contentView;
			contentView.MakeFullscreen();

			Width = context.DpToPixels(300);
			Height = ViewGroup.LayoutParams.WrapContent;
			OutsideTouchable = true;
			Focusable = true;

			CaptureOnionSkin = contentView.FindViewById<SeekBar>(Resource.Id.CaptureSource_OnionSkin);

			// The event is hooked only while the binding is subscribed and unhooked when it is
			// disposed, through the add and remove lambdas.
			var onionSkinning =
				Observable.FromEventPattern<SeekBar.ProgressChangedEventArgs>(
					h => CaptureOnionSkin.ProgressChanged += h,
					h => CaptureOnionSkin.ProgressChanged -= h);

			// The fourth argument tells the binding when to read Progress and write it to
			// CameraTransparency; without it, the binding would have no signal for changes to the
			// bar's position.
			this.Bind(ViewModel, vm => vm.CameraTransparency, v => v.CaptureOnionSkin.Progress, onionSkinning);
        }
    }
}
