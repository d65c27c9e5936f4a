/*
 * Wires a popup of chroma key settings to a view model. It offers a row of background images, an
 * enable box, a choice between blue and green key colour, two tolerance sliders, an import button,
 * and an upgrade badge. Changes in the view model's config are pushed into the controls, including
 * the current value at subscription. Each control edit writes back a new config built from the old
 * one with a single field changed. Enabling the key can instead open a buy page, and then the box
 * is reverted.
 */
using System;
using System.Reactive;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.Helpers;
using ReactiveUI;
using Activity = Android.App.Activity;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class ChromaKeyPopupView : PopupWindow
    {
        public RecyclerView BackgroundImageList { get; set; }
        public Button ImportBackground { get; set; }
        public ImageView ChromaUpgrade { get; set; }

        public ChromaKeyPopupView(Activity context, ChromaKeyViewModelBase viewModel, BackgroundCache bgCache) 
            : base(context)
        {
            var contentView = LayoutInflater.From(context).Inflate(Resource.Layout.ChromaKeyPopup, null);
            ContentView = contentView;
            var imageList = contentView.FindViewById<RecyclerView>(Resource.Id.chromaBackgroundImageList);
            var enabled = contentView.FindViewById<CheckBox>(Resource.Id.chromaEnabledCheck);
            var colorTolerance = contentView.FindViewById<SeekBar>(Resource.Id.chromaColorToleranceBar);
            var greyTolerance = contentView.FindViewById<SeekBar>(Resource.Id.chromaGreyToleranceBar);
            ImportBackground = contentView.FindViewById<Button>(Resource.Id.chromaImportButton);
            var chromaMode = contentView.FindViewById<RadioGroup>(Resource.Id.chromaModeRadioGroup);
            ChromaUpgrade = contentView.FindViewById<ImageView>(Resource.Id.chromaUpgradeImageView);

            Width = UnitConversion.DpToPixels(context, 250);
            Height = ViewGroup.LayoutParams.WrapContent;
            // With both flags set, the popup takes focus and a tap outside it dismisses it.
            OutsideTouchable = true;
            Focusable = true;
            
            ChromaUpgrade.SetImageResource(Resource.Drawable.chroma_upgrade);
            // The upgrade badge is shown only while the app is not upgraded.
            InAppPurchaseHelpers.OnIsUpgradedChanged(context, isUpgraded => { ChromaUpgrade.Visibility = isUpgraded ? ViewStates.Gone : ViewStates.Visible; });

            imageList.SetAdapter(new BackgroundImagesAdapter(viewModel.BackgroundImages, bgCache));
            imageList.SetLayoutManager(new LinearLayoutManager(context, LinearLayoutManager.Horizontal, false));

            ImportBackground.Click += (s, args) => viewModel.RequestImportBackground.OnNext(Unit.Default);
            // The last argument, false, means the current ChromaConfig is emitted at once, so the
            // controls start in step with the model.
            viewModel.ObservableForProperty(vm => vm.ChromaConfig, false, false)
                .Subscribe(x => {
                    chromaMode.Check(IdForChromaColor(x.Value.KeyColor));
                    enabled.Checked = x.Value.Enabled;
                    // Tolerances run from 0 to 1 in the config and from 0 to 100 on the bar. For
                    // example, 0.35 becomes progress 35; the nearest whole number is taken.
                    colorTolerance.Progress = (int)Math.Round(x.Value.ColorTolerance * 100);
                    greyTolerance.Progress = (int)Math.Round(x.Value.GreyTolerance * 100);
                });

            chromaMode.CheckedChange += (s, args) =>
            {
                // Any checked-state change rebuilds the config with the colour for the radio that
                // is now selected.
                viewModel.ChromaConfig = viewModel.ChromaConfig.UpdateColor(ChromaColorForId(chromaMode.CheckedRadioButtonId));
            };
            enabled.CheckedChange += (s2, ev2) =>
            {
                // If the buy page opens, unchecking the box fires this handler again with
                // IsChecked false. That second pass skips the buy check and stores Enabled as
                // false.
                if (ev2.IsChecked && InAppPurchaseHelpers.ShowBuyPageIfNeeded(context, "BuyChromaKey"))
                {
                    enabled.Checked = false;
                    return;
                }
                viewModel.ChromaConfig = viewModel.ChromaConfig.UpdateEnabled(ev2.IsChecked);
            };
            colorTolerance.ProgressChanged += (s, args) =>
            {
                // This reverses the mapping above, so progress 35 is stored as 0.35.
                viewModel.ChromaConfig = viewModel.ChromaConfig.UpdateColorTolerance(args.Progress / 100.0);
            };
            greyTolerance.ProgressChanged += (s, args) =>
            {
                viewModel.ChromaConfig = viewModel.ChromaConfig.UpdateGreyTolerance(args.Progress / 100.0);
            };
        }

        private static int IdForChromaColor(Color3f color)
        {
            // The comparison is exact, so only pure blue (0, 0, 1) selects the blue radio. Any
            // other colour, even a near-blue, selects green.
            return color.B == 1.0f && color.R == 0 && color.G == 0 ? Resource.Id.chromaModeBlueRadio : Resource.Id.chromaModeGreenRadio;
        }
        private static Color3f ChromaColorForId(int id)
        {
            // Any id other than the blue radio gives green (0, 1, 0), including -1, which is
            // returned when no radio is checked.
            return id == Resource.Id.chromaModeBlueRadio ? new Color3f(0, 0, 1) : new Color3f(0, 1, 0);
        }
    }
}
