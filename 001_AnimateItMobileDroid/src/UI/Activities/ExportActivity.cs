/*
 * Exports a project to an mp4 file through ExportViewModel and shows its progress, header and
 * details text. Encoding starts only once a hidden SurfaceView's surface is available. The
 * "prepareMode" extra selects between two flows. In normal mode the finished file is added to the
 * media library and the user leaves with the OK button. In prepare mode OK is hidden: finishing
 * scans the file and returns its content URI as the "uri" extra with an Ok result, and cancelling
 * returns Canceled.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.FrameRenderer;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.VideoEncoding;
using Android.Media;
using AnimateItMobile.Droid.ReactiveUIExtras;
using Android.Widget;
using ReactiveUI;

namespace AnimateItMobile.Droid.UI.Activities
{
	[Activity(Label="ExportActivity")]
	public class ExportActivity : ReactiveAppCompatActivity<AnimateItMobile.Droid.VideoEncoding.ExportViewModel>
	{
		bool _prepareMode;

		public Android.Widget.Button ExportCancelButton { get; set; }
		public Android.Widget.Button ExportOkButton { get; set; }
		public ProgressBar ExportProgress { get; set; }
		public TextView ExportText { get; set; }
		public TextView ExportDetails { get; set; }
		public SurfaceView DummySurfaceView { get; set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			ActivityHelpers.MakeFullscreen (Window);
			ActivityHelpers.MakeLandscape (this);
			var dataLayer = ((AnimationApp)Application).DataLayer;
			var projectId = new Guid(Intent.GetByteArrayExtra ("projectId"));
			// Both sizes default to -1 when absent and are passed to StartExport unchanged.
			int videoWidth = Intent.GetIntExtra ("videoWidth", -1);
			int videoHeight = Intent.GetIntExtra ("videoHeight", -1);
			_prepareMode = Intent.GetBooleanExtra ("prepareMode", false);
			ViewModel = new AnimateItMobile.Droid.VideoEncoding.ExportViewModel (dataLayer, projectId);

			SetContentView (Resource.Layout.Export);
			this.WireUpControls ();

			// The maximum of 100 matches the percentage bound below.
			ExportProgress.Max = 100;

			this.OneWayBind (ViewModel, x => x.ProgressPercent, x => x.ExportProgress.Progress);
			this.OneWayBind (ViewModel, x => x.HeaderText, x => x.ExportText.Text);
			this.OneWayBind (ViewModel, x => x.DetailsText, x => x.ExportDetails.Text);
			// The button state is applied through RunOnUiThread, so it runs on the UI thread
			// whichever thread raises the change. While exporting, Cancel is enabled and OK is
			// disabled; the two swap when exporting stops.
			ViewModel.WhenAnyValue(x => x.IsExporting).Subscribe(isExporting => {
				RunOnUiThread(delegate {
					ExportCancelButton.Enabled = isExporting;
					ExportOkButton.Enabled = !isExporting;
				});
			});

			ExportCancelButton.Click += (s, e) => 
			{
				// In normal mode the screen stays open after cancelling, and the user leaves with
				// OK.
				ViewModel.CancelExport ();
				if (_prepareMode) {
					SetResult(Result.Canceled);
					Finish();
				}
			};

			ExportOkButton.Click += (s, e) => 
			{
				Finish();
			};

			ViewModel.FileWritten.Subscribe(OnFileWritten);

			if (_prepareMode) {
				ExportOkButton.Visibility = ViewStates.Invisible;
			}

			// This flag is captured by the surface callback below and guards against starting a
			// second export.
			bool hasStarted = false;
			DummySurfaceView.Holder.AddCallback(new SurfaceHolderCallback(holder => {
				// Since we're resuming &c, it's possible for this to be called multiple times
				// on Android, we need to make sure we only start the export once
				if (hasStarted) {
					return;
				} else {
					hasStarted = true;
				}

				string watermarkPath = null;
				
				PreambleWatermarkProvider watermark = new NullPreambleWatermarkProvider();
				// A project that is not upgraded gets an image watermark provider; otherwise the
				// null provider set just above is kept.
				if (!InAppPurchaseHelpers.GetIsUpgraded(this))
				{
					watermark = new ImagePreambleWatermarkProvider(50, "AnimateItMobile.Droid.AssetsDotNet.ai_watermark.ai_watermark {0:00}.jpg", Assets);
				}

				ViewModel.StartExport(DummySurfaceView, _prepareMode, 
					videoWidth, videoHeight,
					((AnimationApp)this.Application).SoundFilesMirror,
					watermarkPath, watermark);
			}));
		}

		/// <summary>
		/// In normal mode the file is scanned and the screen stays open. In prepare mode the scan
		/// callback supplies the content URI, and the activity returns it and closes.
		/// </summary>
		private void OnFileWritten(string filePath)
		{
			if (!_prepareMode)
			{
				MediaScannerConnection.ScanFile(this, new[] { filePath }, new[] { "video/mp4" }, null);
				return;
			}

			AnimateItMobile.Droid.ReactiveUIExtras.MediaScannerHelper.ScanFile(this, new[] { filePath }, new[] { "video/mp4" }, (path, uri) => {
				Intent resultIntent = new Intent();
				resultIntent.PutExtra("uri", uri.ToString());
				SetResult(Result.Ok, resultIntent);
				Finish();
			});
		}
	}
}
