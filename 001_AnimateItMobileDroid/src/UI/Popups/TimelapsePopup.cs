/*
 * Shows a popup with a slider for choosing the timelapse capture delay from a fixed list of stops,
 * with a text label that shows the current choice. The slider's position is the index into the
 * view model's TimelapseStops array. It is bound two-way to TimelapseDelayIndex, and TimelapseText
 * updates the label one-way. The popup is 400 dp wide, its height follows its content, and it
 * takes focus and responds to touches outside it.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;
using ReactiveUI;
using System.Reactive.Linq;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.Helpers;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class TimelapsePopup : PopupWindow, IViewFor<CameraSettingsViewModel>
    {
        public CameraSettingsViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (CameraSettingsViewModel)value; }
        }

        public TimelapsePopup(Context context, CameraSettingsViewModel viewModel):base(context)
        {
            ViewModel = viewModel;

            var view = LayoutInflater.From(context).Inflate(Resource.Layout.PopupCaptureTImelapse, null);
            ContentView = view;

            view.MakeFullscreen();

            Width = context.DpToPixels(400);
            Height = ViewGroup.LayoutParams.WrapContent;
            OutsideTouchable = true;
            Focusable = true;

            CaptureTimelapseText = view.FindViewById<TextView>(Resource.Id.CaptureTimelapseText);
            CaptureTimelapse = view.FindViewById<SeekBar>(Resource.Id.CaptureTimelapsePercentBar);
            // A SeekBar runs from 0 to Max, so setting Max to Length - 1 makes every position a
            // valid index into TimelapseStops. For example, 5 stops gives Max 4 and positions 0 to
            // 4. An empty array would make Max -1.
            CaptureTimelapse.Max = ViewModel.TimelapseStops.Length - 1;

            // bind the percent display
            this.OneWayBind(ViewModel, vm => vm.TimelapseText, v => v.CaptureTimelapseText.Text);

            // The observable attaches its handler to ProgressChanged on subscription and detaches
            // it on disposal, and the binding below uses it as the signal that the view has
            // changed.
            var progressChanged = Observable.FromEventPattern<SeekBar.ProgressChangedEventArgs>(
                    h => this.CaptureTimelapse.ProgressChanged += h,
                    h => this.CaptureTimelapse.ProgressChanged -= h
                );

            // bind the scalar
            this.Bind(ViewModel, vm => vm.TimelapseDelayIndex, v => v.CaptureTimelapse.Progress, progressChanged);
        }

        public TextView CaptureTimelapseText { get; set; }
        public SeekBar CaptureTimelapse { get; set; }
    }
}
