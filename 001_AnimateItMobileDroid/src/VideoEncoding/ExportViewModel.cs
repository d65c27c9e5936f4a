using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Android.Views;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Audio;
using AnimateItMobile.Droid.FrameRenderer;
using ReactiveUI;

namespace AnimateItMobile.Droid.VideoEncoding
{
	/// <summary>
	/// Exports a project as an mp4 on a thread of its own: the watermark preamble, then every frame
	/// of every clip in order, each shown for one frame at the base frame rate, with the project's
	/// audio mix as its audio track. The properties change on the thread that started the export.
	/// </summary>
	public class ExportViewModel : ReactiveObject
	{
		static readonly ExportSizeViewModel[] AllSizes = {
			new ExportSizeViewModel (360, "360p"),
			new ExportSizeViewModel (480, "480p"),
			new ExportSizeViewModel (720, "720p HD"),
			new ExportSizeViewModel (1080, "1080p Full HD"),
			new ExportSizeViewModel (2160, "2160p 4K"),
		};

		readonly DataAccessLayer _dataLayer;
		readonly Guid _projectId;
		readonly Subject<string> _fileWritten = new Subject<string> ();
		volatile bool _cancelRequested;
		SynchronizationContext _context;

		int _progressPercent;
		string _headerText = "";
		string _detailsText = "";
		bool _isExporting;

		public ExportViewModel (DataAccessLayer dataLayer, Guid projectId)
		{
			_dataLayer = dataLayer;
			_projectId = projectId;
		}

		/// <summary>
		/// The export sizes up to the encoder's maximum height, smallest first.
		/// </summary>
		public static ExportSizeViewModel[] AvailableSizes (int maxHeight)
		{
			return AllSizes.Where (x => x.VideoHeight <= maxHeight).ToArray ();
		}

		public int ProgressPercent {
			get { return _progressPercent; }
			private set { this.RaiseAndSetIfChanged (ref _progressPercent, value); }
		}

		public string HeaderText {
			get { return _headerText; }
			private set { this.RaiseAndSetIfChanged (ref _headerText, value); }
		}

		public string DetailsText {
			get { return _detailsText; }
			private set { this.RaiseAndSetIfChanged (ref _detailsText, value); }
		}

		public bool IsExporting {
			get { return _isExporting; }
			private set { this.RaiseAndSetIfChanged (ref _isExporting, value); }
		}

		/// <summary>
		/// The path of the finished file; a cancelled or failed export leaves no file and sends nothing.
		/// </summary>
		public IObservable<string> FileWritten {
			get { return _fileWritten; }
		}

		public void CancelExport ()
		{
			_cancelRequested = true;
		}

		public void StartExport (SurfaceView surfaceView, bool prepareMode, int width, int height,
			SoundFilesMirror sfm, string watermarkPath, PreambleWatermarkProvider preamble)
		{
			if (IsExporting)
				return;
			_context = SynchronizationContext.Current;
			_cancelRequested = false;
			ProgressPercent = 0;
			HeaderText = prepareMode ? "Preparing video" : "Exporting video";
			DetailsText = "";
			IsExporting = true;

			// The renderer's EGL context belongs to the thread that makes it, so all encoding runs there.
			var thread = new Thread (() => Export (width, height, sfm, watermarkPath, preamble));
			thread.IsBackground = true;
			thread.Start ();
		}

		void Export (int width, int height, SoundFilesMirror sfm, string watermarkPath, PreambleWatermarkProvider preamble)
		{
			string path = null;
			try {
				var baseRate = _dataLayer.GetProjectBaseFrameRate (_projectId);
				var frameIds = _dataLayer.GetClipIds (_projectId)
					.SelectMany (clipId => _dataLayer.GetFrameIds (_projectId, clipId))
					.ToArray ();
				var preambleDuration = FrameTime (preamble.Count, preamble.Fps);
				var frameTimes = Enumerable.Range (0, preamble.Count)
					.Select (i => FrameTime (i, preamble.Fps))
					.Concat (Enumerable.Range (0, frameIds.Length).Select (i => preambleDuration + FrameTime (i, baseRate)))
					.ToArray ();
				var duration = preambleDuration + FrameTime (frameIds.Length, baseRate);

				path = NewFilePath ();
				bool completed;
				var clips = AssembleAudioClips.AudioForProject (_dataLayer, _projectId, TimeSpan.Zero);
				using (var mix = new AudioMix (clips, sfm, _dataLayer, _projectId))
				using (var encoder = new Mp4Encoder (path, width, height, Math.Max (1, (int)Math.Round (baseRate))))
				using (var renderer = new VideoEncoding.FrameRenderer (encoder.InputSurface, _dataLayer, _projectId, width, height, watermarkPath)) {
					int framesDone = 0;
					FrameRenderRequest renderFrame = time => {
						if (_cancelRequested)
							return false;
						if (framesDone < preamble.Count) {
							using (var descriptor = preamble.GetDescriptor (framesDone, renderer.GetBitmapCache ()))
								renderer.Render (descriptor);
						} else {
							renderer.Render (frameIds[framesDone - preamble.Count]);
						}
						renderer.SetPresentationTime (time);
						renderer.SwapBuffers ();
						framesDone++;
						var progress = framesDone * 100 / frameTimes.Length;
						var details = string.Format ("Frame {0} of {1}", framesDone, frameTimes.Length);
						OnContext (() => {
							ProgressPercent = progress;
							DetailsText = details;
						});
						return true;
					};
					completed = encoder.Encode (frameTimes, duration, renderFrame, FillAfterSilence (mix, preambleDuration));
				}

				if (!completed) {
					File.Delete (path);
					OnContext (() => {
						HeaderText = "Export cancelled";
						DetailsText = "";
						IsExporting = false;
					});
					return;
				}
				OnContext (() => {
					ProgressPercent = 100;
					HeaderText = "Export complete";
					DetailsText = path;
					IsExporting = false;
					_fileWritten.OnNext (path);
				});
			} catch (Exception e) {
				if (path != null)
					File.Delete (path);
				OnContext (() => {
					HeaderText = "Export failed";
					DetailsText = e.Message;
					IsExporting = false;
				});
			}
		}

		/// <summary>
		/// When the frame with this index starts, rounded to the nearest tick.
		/// </summary>
		static TimeSpan FrameTime (int index, double fps)
		{
			return TimeSpan.FromTicks ((long)Math.Round (index * TimeSpan.TicksPerSecond / fps));
		}

		/// <summary>
		/// The audio track: silence while the preamble shows, then the mix, then silence, 16-bit
		/// stereo at the encoder's rate; each call fills the whole buffer.
		/// </summary>
		static FillAudioBuffer FillAfterSilence (AudioMix mix, TimeSpan silence)
		{
			long silenceBytes = (long)(silence.TotalSeconds * Mp4Encoder.AudioSampleRate) * 2 * Mp4Encoder.AudioChannels;
			bool mixEnded = false;
			return buffer => {
				int filled = (int)Math.Min (buffer.Length, silenceBytes);
				Array.Clear (buffer, 0, filled);
				silenceBytes -= filled;
				while (!mixEnded && filled < buffer.Length) {
					int read = mix.Read (buffer, filled, buffer.Length - filled, AudioRenderOutput.Signed16);
					mixEnded = read == 0;
					filled += read;
				}
				Array.Clear (buffer, filled, buffer.Length - filled);
				return buffer.Length;
			};
		}

		string NewFilePath ()
		{
			var dir = Android.OS.Environment.GetExternalStoragePublicDirectory (Android.OS.Environment.DirectoryMovies).AbsolutePath;
			Directory.CreateDirectory (dir);
			var name = _dataLayer.GetProjectDetails (_projectId).Name;
			if (string.IsNullOrWhiteSpace (name))
				name = "Animation";
			foreach (var c in Path.GetInvalidFileNameChars ())
				name = name.Replace (c, '_');
			var stem = Path.Combine (dir, name + " " + DateTime.Now.ToString ("yyyy-MM-dd HH-mm-ss"));
			// A second export within the same second gets a number rather than the first one's file.
			var path = stem + ".mp4";
			for (int i = 2; File.Exists (path); i++)
				path = stem + " (" + i + ").mp4";
			return path;
		}

		void OnContext (Action action)
		{
			if (_context != null)
				_context.Post (_ => action (), null);
			else
				action ();
		}
	}
}
