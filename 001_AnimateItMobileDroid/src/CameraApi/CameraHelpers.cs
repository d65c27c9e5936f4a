/*
 * Static helpers for the camera1 API. They turn display rotation into degrees and a preview
 * rotation. They read capability flags from camera parameters and find the first back and front
 * camera to build the settings view model. They also map a touch point in preview pixels to a
 * single focus area in the camera's -1000..1000 coordinate space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Hardware;
using Android.Graphics;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using Android.Views;

namespace AnimateItMobile.Droid.CameraApi
{
    public static class CameraHelpers
	{
		const int FocusAreaSize = 300;
		const int MeteringWeight = 800;

		public static int OrientationToDeg(SurfaceOrientation orientation)
		{
			switch (orientation)
			{
			case SurfaceOrientation.Rotation0:
				return 0;
			case SurfaceOrientation.Rotation90:
				return 90;
			case SurfaceOrientation.Rotation180:
				return 180;
			case SurfaceOrientation.Rotation270:
				return 270;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Front cameras negate the summed angle modulo 360, while back cameras subtract the device
		/// angle. For example, front with cameraDeg 270 at Rotation0 gives 270, then 90; back with
		/// cameraDeg 90 at Rotation270 gives (90-270+360)%360 = 180.
		/// </summary>
		public static int RotationForCamera(bool isFrontFacing, int cameraDeg, SurfaceOrientation deviceOrientation)
		{
			int deviceDeg = OrientationToDeg(deviceOrientation);
			if (isFrontFacing)
			{
				int displayRot = (cameraDeg + deviceDeg) % 360;
				return (360 - displayRot) % 360;
			}
			else
			{
				return (cameraDeg - deviceDeg + 360) % 360;
			}
		}

		public static CameraCapabilities GetCaps(Camera camera)
		{
			var ps = camera.GetParameters();
			// Fixed focus counts as supported only when both fixed and auto modes are listed,
			// because locking autofocus switches between those two modes.
			var supportsFixedFocus = 
				ps.SupportedFocusModes != null 
				&& ps.SupportedFocusModes.Contains(Camera.Parameters.FocusModeFixed) 
				&& ps.SupportedFocusModes.Contains(Camera.Parameters.FocusModeAuto);
			
			return new CameraCapabilities(
				ps.IsAutoExposureLockSupported, 
				supportsFixedFocus, 
				ps.IsAutoWhiteBalanceLockSupported
			);
		}

		public static CameraSettingsViewModel BuildSettingsViewModel()
		{
			var backCamera = GetFirstCamera(CameraFacing.Back);
			var frontCamera = GetFirstCamera(CameraFacing.Front);

			if (backCamera == null && frontCamera == null)
			{
				throw new ApplicationException("No cameras found. Could be caused by GetCameraInfo failing");
			}

			return new CameraSettingsViewModel(frontCamera, backCamera);
		}

		static CameraViewModel GetFirstCamera(CameraFacing facing)
		{
			// The loop returns the first index whose facing matches and stores that index in Tag
			// as the camera id; an index whose GetCameraInfo throws is skipped.
			for (int i = 0; i < Camera.NumberOfCameras; i++)
			{
				var ci = new Camera.CameraInfo();
				try
				{
					Camera.GetCameraInfo(i, ci);

					if (ci.Facing == facing)
					{
						var cam = new CameraViewModel(facing == CameraFacing.Back);
						// used as an id later on
						cam.Tag = i;
						return cam;
					}
				}
				catch
				{
				}
			}
			return null;
		}

		public static void SetAutofocusParameters(Camera.Parameters parameters, float focusX, float focusY, float previewWidth, float previewHeight)
		{
			var focusArea = CalculateFocusArea(focusX, focusY, previewWidth, previewHeight);
			var l = new List<Camera.Area>();
			l.Add(new Camera.Area(focusArea, MeteringWeight));
			parameters.FocusAreas = l;
		}

		static Rect CalculateFocusArea(float x, float y, float previewWidth, float previewHeight)
		{
			// This scales preview pixels to -1000..1000: x=540 on width 1080 gives 0, which Clamp
			// turns into -150, giving a 300-wide rect from -150 to 150.
			var centerX = Clamp((int) (x / previewWidth * 2000 - 1000), FocusAreaSize);
			var centerY = Clamp((int) (y / previewHeight * 2000 - 1000), FocusAreaSize);
					
			return new Rect(centerX, centerY, centerX + FocusAreaSize, centerY + FocusAreaSize);
		}

		/// <summary>
		/// Returns the top-left coordinate of an area of the given size centred on coord, pulled
		/// inward to lie against the edge when the centre lies within size/2 of it.
		/// </summary>
		static int Clamp(int coord, int size)
		{
			// A centre at 950 gives 950+150 > 1000, so it returns 700 and the area ends at 1000; a
			// centre at -950 returns -1000.
			if (Math.Abs(coord) + size/2 > 1000)
			{
				if (coord > 0)
				{
					return 1000 - size;
				}
				else
				{
					return -1000;
				}
			}
			return coord - size/2; 
		}
	}
}
