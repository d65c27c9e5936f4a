/*
 * Drives the export and share flows. Both show a size-picker dialog, turn the chosen row into a
 * width and height using the project's aspect ratio, and launch ExportActivity with them. Export
 * starts that activity without waiting for it, after an upgrade check for sizes above the free
 * limit. Share first lets the user pick a target app from a system chooser. It then runs
 * ExportActivity in prepare mode for a result and, once that returns a video URI, attaches it to
 * the picked intent and starts it. The two request codes keep the awaited results apart.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.VideoEncoding;
using System;
using Android.Content.PM;
using AnimateItMobile.Droid.Billing;
using AnimateItMobile.Droid.UI.Activities;
using Android.Net;
using Android.Graphics.Drawables;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public static class ExportShareHelper
    {
        private const int ChooseShareActivityIntent = 7004;
        private const int ExportPrepareIntent = 7005;

        /// <summary>
        /// Export heights above this need the upgrade; the adapter shows a lock icon on those rows.
        /// </summary>
        private const int MaxExportHeightInFreeVersion = 1080;

        private static ExportSizeViewModel[] AvailableSizes(Activity activity)
        {
            // The list of sizes is capped by the encoder's maximum height, as reported by the
            // application.
            return ExportViewModel.AvailableSizes(((AnimationApp) activity.Application).VideoEncoderInfo.MaxHeight);
        }

        public static void Export(ReactiveAppCompatActivity activity, Guid projectId, ProjectAspectRatio aspect)
        {
            ShowSizePicker(activity, AvailableSizes(activity), aspect,
                (videoWidth, videoHeight) =>
                {
                    // Example: picking a 2160-high size without the upgrade opens the buy page and
                    // returns true, so no export starts. With the upgrade, ShowBuyPageIfNeeded
                    // returns false and the export goes ahead. Heights up to 1080 skip the check
                    // entirely.
                    if (videoHeight <= MaxExportHeightInFreeVersion ||
                        !InAppPurchaseHelpers.ShowBuyPageIfNeeded(activity, "BuyExport4k"))
                        ShowExportActivity(activity, projectId, videoWidth, videoHeight, false);
                });
        }

        public static async void Share(ReactiveAppCompatActivity activity, DataAccessLayer dataLayer, Guid projectId)
        {
            var projectName = dataLayer.GetProjectDetails(projectId).Name;

            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("video/*");
            sendIntent.AddFlags(ActivityFlags.ClearWhenTaskReset);
            sendIntent.PutExtra(Intent.ExtraSubject, projectName);
            sendIntent.PutExtra(Intent.ExtraTitle, projectName);

            // ActionPickActivity returns the user's chosen target as an intent instead of
            // launching it, so the video can be attached after it has been rendered.
            var chooserIntent = new Intent(Intent.ActionPickActivity);
            chooserIntent.PutExtra(Intent.ExtraTitle, "Share your video");
            chooserIntent.PutExtra(Intent.ExtraIntent, (IParcelable)sendIntent);

            var chooserResult = await activity.StartActivityForResultAsync(chooserIntent, ChooseShareActivityIntent);
            var chosenIntent = chooserResult.Item2;
            // A null intent means the chooser was dismissed, so nothing is exported.
            if (chosenIntent == null)
                return;

            var aspect = ProjectSettingsViewModel.AspectDataToView(dataLayer.GetProjectAspectRatio(projectId));

            ShowSizePicker(activity, AvailableSizes(activity), aspect,
                (videoWidth, videoHeight) =>
                {
                    ShowExportActivity(activity, projectId, videoWidth, videoHeight, true,
                        videoUri =>
                        {
                            // The share target is started only after the prepare-mode export
                            // reports success with a URI.
                            chosenIntent.PutExtra(Intent.ExtraStream, (IParcelable)videoUri);
                            activity.StartActivity(chosenIntent);
                        });
                });
        }

        private static async void ShowExportActivity(ReactiveAppCompatActivity activity, Guid projectId,
            int videoWidth, int videoHeight, bool prepareMode, Action<Android.Net.Uri> prepareCallback = null)
        {
            var intent = new Intent(activity, typeof(ExportActivity));
            // The project id is passed in its 16-byte array form.
            intent.PutExtra("projectId", projectId.ToByteArray());
            intent.PutExtra("videoWidth", videoWidth);
            intent.PutExtra("videoHeight", videoHeight);
            intent.PutExtra("prepareMode", prepareMode);
            // Without prepare mode the activity is started and not awaited, so no callback runs
            // and prepareCallback may be null.
            if (!prepareMode)
                activity.StartActivity(intent);
            else
            {
                var prepareResult = await activity.StartActivityForResultAsync(intent, ExportPrepareIntent);
                // Any result other than Ok, such as a cancelled export, ends the share with
                // nothing sent.
                if (prepareResult.Item1 == Result.Ok)
                {
                    var uri = Android.Net.Uri.Parse(prepareResult.Item2.GetStringExtra("uri"));
                    prepareCallback(uri);
                }
            }
        }

        private static void ShowSizePicker(ReactiveAppCompatActivity activity, ExportSizeViewModel[] availableSizes,
            ProjectAspectRatio aspect, Action<int, int> sizePicked)
        {
            var adapter = new ExportSizeAdapter(activity, availableSizes);
            new AlertDialog.Builder(activity)
                .SetTitle("Video size")
                .SetAdapter(adapter, (s, args) =>
                    {
                        // Which is the tapped row's index. It matches availableSizes because the
                        // adapter was built from the same array.
                        var currentSize = availableSizes[args.Which];

                        // Any aspect other than Standard uses the widescreen width; the height is
                        // the same for both.
                        var width = aspect == ProjectAspectRatio.Standard
                            ? currentSize.StandardWidth
                            : currentSize.WidescreenWidth;

                        sizePicked(width, currentSize.VideoHeight);
                    })
                .Show();
        }

        class ExportSizeAdapter : ArrayAdapter<ExportSizeViewModel>
        {
            private const float TextSizeDp = 16;
            private const float ItemHeightDp = 50;
            private const float IconSizeDp = 30;

            /// <summary>
            /// Read once when the dialog is built, so the lock icons reflect the upgrade state at
            /// that moment.
            /// </summary>
            private bool isFullVersion;

            public ExportSizeAdapter(Activity context, ExportSizeViewModel[] items)
                : base(context, Android.Resource.Layout.SelectDialogItem, Android.Resource.Id.Text1, items)
            {
                isFullVersion = InAppPurchaseHelpers.GetIsUpgraded(context);
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = base.GetView(position, convertView, parent);
                var textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
                textView.SetTextSize(Android.Util.ComplexUnitType.Dip, TextSizeDp);
                // Every row gets a fixed height of 50 dp, converted to pixels for the current
                // density.
                textView.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    UnitConversion.DpToPixels(Context, ItemHeightDp));

                var item = GetItem(position);
                if (!isFullVersion && item.VideoHeight > MaxExportHeightInFreeVersion)
                {
                    var lockIcon = Context.GetDrawable(Resource.Drawable.lock_locked);
                    var size = UnitConversion.DpToPixels(Context, IconSizeDp);
                    // Bounds must be set here because SetCompoundDrawablesRelative draws the
                    // drawable at its existing bounds, not its intrinsic size.
                    lockIcon.SetBounds(0, 0, size, size);

                    textView.SetCompoundDrawablesRelative(lockIcon, null, null, null);
                    textView.CompoundDrawablePadding = UnitConversion.DpToPixels(Context, 10f);

                    return view;
                }

                // Rows that are not locked clear their compound drawables, since base.GetView can
                // hand back a recycled view that showed the lock.
                textView.SetCompoundDrawables(null, null, null, null);
                return view;
            }
        }
    }
}
