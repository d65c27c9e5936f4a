// Stand-in for Android.Hardware.Camera (the camera1 API): a back (id 0) and a front (id 1) camera that see CameraScene, with NV21 preview frames, pictures, parameters and autofocus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using AndroidStub;

namespace Android.Hardware
{
	public enum CameraFacing
	{
		Back = 0,
		Front = 1,
	}

	public class Camera : Java.Lang.Object
	{
		// Time between two preview frames.
		const int FrameMs = 100;
		// The picture TakePicture gives: the sensor's full size, at Android's default JPEG quality.
		const int PictureWidth = 3840, PictureHeight = 2160, PictureQuality = 90;

		// The open camera of each id; one that a device switched off since left open is free again.
		static readonly Camera[] Opened = new Camera[2];

		readonly int _id;
		readonly object _gate = new object();
		Parameters _parameters = new Parameters();
		SurfaceTexture _previewTexture;
		IPreviewCallback _previewCallback;
		bool _callbackPending;
		bool _previewing;
		bool _released;
		int _previewRun;
		string _focusedAt;

		readonly object _device = Host.Loop;

		Camera(int id) { _id = id; }

		public static int NumberOfCameras { get { return Opened.Length; } }

		public static void GetCameraInfo(int cameraId, CameraInfo cameraInfo)
		{
			if (cameraId < 0 || cameraId >= NumberOfCameras)
				throw new InvalidOperationException("Unknown camera ID");
			cameraInfo.Facing = cameraId == 0 ? CameraFacing.Back : CameraFacing.Front;
			// Mounted as on most phones: the device's display is turned 90 degrees (landscape), so frames come out upright.
			cameraInfo.Orientation = cameraId == 0 ? 90 : 270;
		}

		public static Camera Open(int cameraId)
		{
			Camera left, camera = new Camera(cameraId);
			lock (Opened) {
				if (cameraId < 0 || cameraId >= NumberOfCameras || (Opened[cameraId] != null && Opened[cameraId]._device == Host.Loop))
					throw new InvalidOperationException("Fail to connect to camera service");
				left = Opened[cameraId];
				Opened[cameraId] = camera;
			}
			if (left != null)
				left.Release();
			return camera;
		}

		public Parameters GetParameters()
		{
			lock (_gate) {
				ThrowIfReleased();
				return _parameters.Copy();
			}
		}

		public void SetParameters(Parameters parameters)
		{
			lock (_gate) {
				ThrowIfReleased();
				if (!parameters.IsValid)
					throw new InvalidOperationException("setParameters failed");
				_parameters = parameters.Copy();
			}
		}

		public void SetPreviewTexture(SurfaceTexture surfaceTexture)
		{
			lock (_gate) {
				ThrowIfReleased();
				_previewTexture = surfaceTexture;
			}
		}

		public void SetPreviewCallback(IPreviewCallback cb)
		{
			lock (_gate) {
				ThrowIfReleased();
				_previewCallback = cb;
			}
		}

		public void StartPreview()
		{
			lock (_gate) {
				ThrowIfReleased();
				if (_previewing)
					return;
				_previewing = true;
				int run = ++_previewRun;
				// Frames and preview callbacks start here even when no preview texture was set,
				// whereas Android does not start the preview until a surface is supplied.
				new Thread(() => PreviewLoop(run)) { IsBackground = true, Name = "Camera" + _id + " preview" }.Start();
			}
		}

		public void StopPreview()
		{
			// There is no release check here, so after Release this returns quietly, whereas
			// Android throws a RuntimeException.
			lock (_gate) {
				_previewing = false;
				Monitor.PulseAll(_gate);
			}
		}

		public void Release()
		{
			lock (_gate) {
				if (_released)
					return;
				_released = true;
				_previewing = false;
				Monitor.PulseAll(_gate);
			}
			lock (Opened)
				if (Opened[_id] == this)
					Opened[_id] = null;
		}

		/// <summary>Focuses at once on the first focus area (the centre when none is set) and reports success.</summary>
		public void AutoFocus(IAutoFocusCallback cb)
		{
			lock (_gate) {
				ThrowIfReleased();
				if (!_previewing)
					throw new InvalidOperationException("autoFocus failed");
				var area = _parameters.FocusAreas == null ? null : _parameters.FocusAreas.FirstOrDefault();
				_focusedAt = area == null ? "the centre" : (area.Rect.Left + area.Rect.Right) / 2 + "," + (area.Rect.Top + area.Rect.Bottom) / 2;
			}
			Post(() => cb.OnAutoFocus(true, this));
		}

		/// <summary>A JPEG of the scene at the picture size; the preview stops, as on Android.</summary>
		public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
		{
			lock (_gate) {
				ThrowIfReleased();
				if (!_previewing)
					throw new InvalidOperationException("takePicture failed");
				_previewing = false;
				Monitor.PulseAll(_gate);
			}
			Task.Run(() => {
				var data = CameraScene.Jpeg(PictureWidth, PictureHeight, PictureQuality);
				Post(() => {
					// The shutter callback runs only after the JPEG is encoded, in the same posted
					// action as the picture callbacks, whereas Android signals it at the moment of
					// capture, ahead of the image data.
					if (shutter != null)
						shutter.OnShutter();
					if (raw != null)
						raw.OnPictureTaken(null, this);
					if (jpeg != null)
						jpeg.OnPictureTaken(data, this);
				});
			});
		}

		void ThrowIfReleased()
		{
			if (_released)
				throw new InvalidOperationException("Camera is being used after Camera.release() was called");
		}

		/// <summary>Callbacks reach the UI thread (the looper Android would use); none once the camera is released.</summary>
		void Post(Action action)
		{
			Gfx.PostToUi(() => {
				lock (_gate) {
					if (_released)
						return;
				}
				action();
			});
		}

		void PreviewLoop(int run)
		{
			while (true) {
				lock (_gate) {
					if (!_previewing || _released || run != _previewRun)
						return;
				}
				DeliverFrame();
				lock (_gate) {
					if (_previewing && run == _previewRun)
						Monitor.Wait(_gate, FrameMs);
				}
			}
		}

		void DeliverFrame()
		{
			SurfaceTexture texture;
			IPreviewCallback callback;
			Size size;
			string state;
			lock (_gate) {
				texture = _previewTexture;
				callback = _callbackPending ? null : _previewCallback;
				size = _parameters.PreviewSize;
				state = State();
			}
			if (texture != null)
				texture.QueueFrame(CameraScene.Name + " (" + state + ")");
			if (callback == null)
				return;

			var frame = (byte[])CameraScene.PreviewNv21(size.Width, size.Height).Clone();
			lock (_gate)
				_callbackPending = true;
			Post(() => {
				// As on Android, the frame goes to whichever callback is set when it arrives.
				IPreviewCallback current;
				lock (_gate) {
					_callbackPending = false;
					current = _previewCallback;
				}
				if (current != null)
					current.OnPreviewFrame(frame, this);
			});
		}

		/// <summary>How the frames it sends show on the console: which camera, its locks and where it last focused.</summary>
		string State()
		{
			var state = new List<string> { _id == 0 ? "back camera" : "front camera" };
			if (_parameters.AutoExposureLock)
				state.Add("exposure locked");
			if (_parameters.FocusMode == Parameters.FocusModeFixed)
				state.Add("focus locked");
			if (_parameters.AutoWhiteBalanceLock)
				state.Add("white balance locked");
			if (_focusedAt != null)
				state.Add("focused at " + _focusedAt);
			return string.Join(", ", state);
		}

		public interface IPreviewCallback : IJavaObject
		{
			void OnPreviewFrame(byte[] data, Camera camera);
		}

		public interface IPictureCallback : IJavaObject
		{
			void OnPictureTaken(byte[] data, Camera camera);
		}

		public interface IShutterCallback : IJavaObject
		{
			void OnShutter();
		}

		public interface IAutoFocusCallback : IJavaObject
		{
			void OnAutoFocus(bool success, Camera camera);
		}

		public class CameraInfo : Java.Lang.Object
		{
			public CameraFacing Facing { get; set; }

			public int Orientation { get; set; }
		}

		public class Size : Java.Lang.Object
		{
			internal Size(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}

		public class Area : Java.Lang.Object
		{
			public Area(Rect rect, int weight)
			{
				Rect = rect;
				Weight = weight;
			}

			public Rect Rect { get; set; }

			public int Weight { get; set; }
		}

		/// <summary>A copy of the camera's settings: what GetParameters reads and SetParameters applies.</summary>
		public class Parameters : Java.Lang.Object
		{
			public const string FocusModeAuto = "auto";
			public const string FocusModeFixed = "fixed";
			public const string FocusModeMacro = "macro";

			static readonly int[][] PreviewSizes = { new[] { 640, 480 }, new[] { 1280, 720 }, new[] { 1920, 1080 } };
			static readonly string[] FocusModes = { FocusModeAuto, FocusModeFixed, FocusModeMacro };

			int _previewWidth = 1280, _previewHeight = 720;

			internal Parameters() { }

			public IList<Size> SupportedPreviewSizes { get { return PreviewSizes.Select(s => new Size(s[0], s[1])).ToList(); } }

			public Size PreviewSize { get { return new Size(_previewWidth, _previewHeight); } }

			public void SetPreviewSize(int width, int height)
			{
				_previewWidth = width;
				_previewHeight = height;
			}

			public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;

			public IList<int> SupportedPreviewFormats { get { return new List<int> { (int)ImageFormatType.Nv21 }; } }

			public bool IsAutoExposureLockSupported { get { return true; } }

			public bool AutoExposureLock { get; set; }

			public bool IsAutoWhiteBalanceLockSupported { get { return true; } }

			public bool AutoWhiteBalanceLock { get; set; }

			public IList<string> SupportedFocusModes { get { return FocusModes.ToList(); } }

			public string FocusMode { get; set; } = FocusModeAuto;

			public int MaxNumFocusAreas { get { return 1; } }

			public IList<Area> FocusAreas { get; set; }

			internal bool IsValid {
				get {
					return PreviewSizes.Any(s => s[0] == _previewWidth && s[1] == _previewHeight)
						&& SupportedPreviewFormats.Contains((int)PreviewFormat)
						&& FocusModes.Contains(FocusMode)
						&& (FocusAreas == null || FocusAreas.Count <= MaxNumFocusAreas);
				}
			}

			internal Parameters Copy()
			{
				var copy = (Parameters)MemberwiseClone();
				copy.FocusAreas = FocusAreas == null ? null : new List<Area>(FocusAreas);
				return copy;
			}
		}
	}
}
