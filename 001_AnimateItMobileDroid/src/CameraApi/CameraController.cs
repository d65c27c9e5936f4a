using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Hardware;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using Microsoft.Azure.Mobile.Analytics;

namespace AnimateItMobile.Droid.CameraApi
{
	// Manages a camera preview surface using the camera1 api
	public class CameraController : IDisposable
	{
		bool isDisposed = false;
		Camera _camera = null;
		int _curCameraId = -1;
		SurfaceTexture _surface = null;
		bool _previewFormatIsDecodable = true;
		ImageFormatType _previewFormat;
		readonly CameraSettingsViewModel _cameraSettings;
		Camera.IAutoFocusCallback _afCallback = new NullAutoFocusCallback();
		readonly Action<string> _showMessage;

		public SizeInt PreviewSize { get; private set; } = new SizeInt(1, 1);

		public CameraController(CameraSettingsViewModel cameraSettingsViewModel, Action<string> showMessage)
		{
			_cameraSettings = cameraSettingsViewModel;
			_showMessage = showMessage;

			// WhenAnyValue emits the current value on subscribe, so Skip(1) keeps construction
			// from reopening the camera or rewriting parameters.
			_cameraSettings
				.WhenAnyValue(x => x.ActiveCamera)
				.Skip(1) //due to: http://stackoverflow.com/questions/35660364/rxui-whenanyvalue-does-not-return-last-value
				.Subscribe(OnActiveCameraChanged);

			_cameraSettings
				.WhenAnyValue(x => x.Enable4k)
				.Skip(1)
				.Subscribe(OnEnable4kChanged);

			_cameraSettings
				.WhenAnyValue(x => x.LockExposure)
				.Skip(1)
				.Subscribe(OnLockExposureChanged);

			_cameraSettings
				.WhenAnyValue(x => x.LockAutofocus)
				.Skip(1)
				.Subscribe(OnLockAutofocusChanged);

			_cameraSettings
				.WhenAnyValue(x => x.LockAutoWhiteBalance)
				.Skip(1)
				.Subscribe(OnLockAutoWhiteBalanceChanged);
		}

		/// <summary>
		/// Safe to call more than once. Clearing the surface first makes ResetCamera release the
		/// camera without reopening it.
		/// </summary>
		public void Dispose()
		{
			if (!isDisposed)
			{
				isDisposed = true;
				_surface = null;
				ResetCamera();
			}
		}

		public void SetSurfaceTexture(SurfaceTexture surface)
		{
			if (isDisposed)
				throw new InvalidOperationException("CameraController object has been disposed");

			// Every new surface reopens the camera so the preview is bound to it; a null surface
			// just closes the camera.
			_surface = surface;
			ResetCamera();
		}

		public Task<byte[]> CaptureFrame()
		{
			// With no open camera, capture yields a null image rather than throwing.
			if (_camera == null)
			{
				return Task.FromResult<byte[]>(null);
			}
			// Grabbing from the preview feed is used only when the feed format can be decoded and
			// 4k is off; otherwise a full still picture is taken.
			if (! _cameraSettings.Enable4k && _previewFormatIsDecodable)
			{
				return CameraImageCapture.CaptureFromFeed(_camera, 0, PreviewSize, _previewFormat, _surface, 95);
			}
			else
			{
				return CameraImageCapture.CaptureAsPicture(_camera);
			}
		}

		void SetCameraParameters(Action<Camera.Parameters> changeParams)
		{
			// (Re-)LockExposure(), LockFocus() etc 
			var c = _camera;
			if (c != null)
			{
				var parameters = c.GetParameters();
				changeParams(parameters);
				c.SetParameters(parameters);
			}
		}

		void ResetCamera()
		{
			if (_camera != null)
			{
				// Preview must stop before Release. PreviewSize goes back to 1x1 so code dividing
				// by it never divides by zero while no camera is open.
				_camera.StopPreview();
				_camera.Release();
				_camera = null;
				_curCameraId = -1;
				PreviewSize = new SizeInt(1, 1);
			}

			var activeCamera = _cameraSettings.ActiveCamera;
			if (_surface != null && activeCamera != null)
			{
				var id = (int)activeCamera.Tag;

				// Somewhat paranoid error handling in case the device has no camera/camera fails to init 
				var facing = activeCamera.IsBackFacing ? CameraFacing.Back : CameraFacing.Front;
				try
				{
					// Camera.Open throws if the camera is busy or missing; the user is told and
					// the controller stays without a camera.
					_camera = Camera.Open(id);
					if (_camera == null)
						throw new ApplicationException("Camera.Open returned null");
				}
				catch
				{
					// track the camera issue to determine the extent of the problem
					var properties = new Dictionary<string, string>
					{
						{"cameraId", id.ToString()},
						{"facing", facing.ToString()}
					};
					Analytics.TrackEvent("ErrorCameraOpen", properties);
					_showMessage("Error connecting to camera. It may be in use by another app.");
					return;
				}

				_curCameraId = id;

				// Capabilities are published before the Supports* flags below are read, so they
				// reflect this camera.
				_cameraSettings.SetCurrentCaps(CameraHelpers.GetCaps(_camera));

				var parameters = _camera.GetParameters();

				var forcedRes = DeviceSpecificOverrides.ForcePreviewSizeFor4kMode(id);
				// The device override only applies in 4k mode; otherwise the widest preview size
				// wins, the first listed on a tie in width.
				if (_cameraSettings.Enable4k && forcedRes.HasValue)
				{
					//specific devices need a different resolution for 4k modes
					parameters.SetPreviewSize(forcedRes.Value.Width, forcedRes.Value.Height);
				}
				else if (parameters.SupportedPreviewSizes.Any())
				{
					// choose the max width preview size
					var maxPreviewWidth = parameters.SupportedPreviewSizes.Max(x => x.Width);
					var targetSize = parameters.SupportedPreviewSizes.First(x => x.Width == maxPreviewWidth);
					parameters.SetPreviewSize(targetSize.Width, targetSize.Height);
				}

				// Locks are set only when the camera reports support, since setting an unsupported
				// lock can make SetParameters throw.
				if (_cameraSettings.SupportsLockExposure)
				{
					parameters.AutoExposureLock = _cameraSettings.LockExposure;
				}
				if (_cameraSettings.SupportsLockAutoWhiteBalance)
				{
					parameters.AutoWhiteBalanceLock = _cameraSettings.LockAutoWhiteBalance;
				}
				if (_cameraSettings.SupportsLockAutofocus)
				{
					parameters.FocusMode = GetFocusMode(parameters, _cameraSettings.LockAutofocus);
				}

				// If the default preview format cannot be decoded, the first supported one that
				// can is used. If none fits, feed capture is disabled and CaptureFrame falls back
				// to taking pictures.
				if (! CameraImageCapture.DecodablePreviewFormats.Contains(parameters.PreviewFormat))
				{
					_previewFormatIsDecodable = false;
					foreach (var modeInt in parameters.SupportedPreviewFormats)
					{
						if (Enum.IsDefined(typeof(ImageFormatType), (int)modeInt)
							&& CameraImageCapture.DecodablePreviewFormats.Contains((ImageFormatType)(int)modeInt)
						)
						{
							_previewFormatIsDecodable = true;
							parameters.PreviewFormat = (ImageFormatType)(int)modeInt;
							break;
						}
					}
				}
				_previewFormat = parameters.PreviewFormat;

				// Size, locks and the preview format are applied together, before the preview
				// starts.
				_camera.SetParameters(parameters);

				// Read back from parameters because the camera may not honour the requested size
				// exactly.
				PreviewSize = new SizeInt(parameters.PreviewSize.Width, parameters.PreviewSize.Height);
				_camera.SetPreviewTexture(_surface);
				_camera.StartPreview();
			}
		}

		/// <summary>
		/// x and y are in preview pixel coordinates. Tap focus runs only in auto or macro mode;
		/// fixed or continuous modes ignore it.
		/// </summary>
		public void FocusAt(float x, float y)
		{
			var c = _camera;
			if (c != null)
			{
				var p = c.GetParameters();
				var fm = p.FocusMode;
				if (fm == Camera.Parameters.FocusModeAuto || fm == Camera.Parameters.FocusModeMacro) 
				{
					if (p.MaxNumFocusAreas > 0)
					{
						CameraHelpers.SetAutofocusParameters(p, x, y, PreviewSize.Width, PreviewSize.Height);
						c.SetParameters(p);
					}
					//throws if called multiple times in quick succession
					try { c.AutoFocus(_afCallback); } catch { }
				}
			}
		}


		/// <summary>
		/// Unlocked uses auto mode and locked uses fixed mode, each falling back to the first
		/// supported mode. Null is returned when the camera lists no focus modes.
		/// </summary>
		static string GetFocusMode(Camera.Parameters p, bool autoFocusLocked)
		{
			if (p.SupportedFocusModes.Count == 0)
			{
				return null;
			}

			// Default to first supported mode if we can't find one that fits the conditions below
			var defaultMode = p.SupportedFocusModes.First();

			// Try to find fixed focus first - if supported by camera
			var fixedMode = p.SupportedFocusModes.FirstOrDefault(x => x == Camera.Parameters.FocusModeFixed) ?? defaultMode;

			var autoMode = p.SupportedFocusModes.FirstOrDefault(x => x == Camera.Parameters.FocusModeAuto) ?? defaultMode;

			if (! autoFocusLocked)
				return autoMode;
			return fixedMode;
		}

		void OnActiveCameraChanged(CameraViewModel x) { ResetCamera(); }

		void OnEnable4kChanged(bool d) {
			// Just reopen the camera in normal size res since not all the preview sizes work in 4k. User will
			// only notice a slight stutter.
			if (_camera != null)
			{
				//will re-open the camera with a different preview size if there's a device override for it's id
				var forcedRes = DeviceSpecificOverrides.ForcePreviewSizeFor4kMode(_curCameraId);
				// Only cameras with a device override need a reopen; others keep running at the
				// current preview size.
				if (forcedRes.HasValue)
					ResetCamera();
			}
		}

		void OnLockExposureChanged(bool x) { SetCameraParameters(p => { p.AutoExposureLock = _cameraSettings.LockExposure; }); }

		void OnLockAutofocusChanged(bool x) { SetCameraParameters(p => { p.FocusMode = GetFocusMode(p, _cameraSettings.LockAutofocus); }); }

		void OnLockAutoWhiteBalanceChanged(bool x) { SetCameraParameters(p => { p.AutoWhiteBalanceLock = _cameraSettings.LockAutoWhiteBalance; }); }

		// some devices like Moto G don't work with a callback==null
		class NullAutoFocusCallback : Java.Lang.Object, Camera.IAutoFocusCallback
		{
			/// <summary>
			/// Intentionally empty: it exists only so AutoFocus always gets a non-null callback.
			/// </summary>
			public void OnAutoFocus(bool success, Camera camera)
			{
				// NOTE: The moto g (at least the original model) will crash if this callback isn't present
				// https://groups.google.com/forum/#!msg/android-developers/jsv-HJ3DfAI/nbKXY0l2tCYJ
			}
		}
	}
}
