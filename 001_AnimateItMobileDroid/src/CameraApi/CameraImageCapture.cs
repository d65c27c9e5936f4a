using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Hardware;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Droid.CameraApi
{
	/// <summary>
	/// Grabs a JPEG image from an open camera, either from its preview feed or as a still
	/// picture.
	/// </summary>
	public static class CameraImageCapture
	{
		/// <summary>
		/// The preview formats YuvImage can encode to JPEG.
		/// </summary>
		public static readonly ImageFormatType[] DecodablePreviewFormats = { ImageFormatType.Nv21, ImageFormatType.Yuy2 };

		// Feed requests waiting for a preview frame, oldest first, and the camera they wait on. Each
		// frame goes to the oldest, so a request made before the last one had its frame still gets
		// a frame of its own. Frames are encoded one after another, so the requests end in the
		// order asked.
		static readonly Queue<Func<byte[], bool>> WaitingForFrame = new Queue<Func<byte[], bool>>();
		static Camera _waitingCamera;
		static Task _encoding = Task.CompletedTask;

		/// <summary>
		/// Lets framesToSkip preview frames pass, then encodes the next one to JPEG at the given
		/// quality. previewSize and format must be those the preview runs at, and format one of
		/// DecodablePreviewFormats. The preview keeps drawing into previewSurface meanwhile.
		/// </summary>
		public static Task<byte[]> CaptureFromFeed(Camera camera, int framesToSkip, SizeInt previewSize, ImageFormatType format, SurfaceTexture previewSurface, int quality)
		{
			var completion = new TaskCompletionSource<byte[]>();
			int framesSeen = 0;

			// Requests left waiting on a camera since closed get no frame.
			if (camera != _waitingCamera)
				WaitingForFrame.Clear();
			_waitingCamera = camera;
			WaitingForFrame.Enqueue(data =>
			{
				if (framesSeen++ < framesToSkip)
					return false;

				// Encoded off the camera's thread so the live view does not stall.
				_encoding = _encoding.ContinueWith(_ =>
				{
					try
					{
						var image = new YuvImage(data, format, previewSize.Width, previewSize.Height, null);
						using (var jpeg = new MemoryStream())
						{
							image.CompressToJpeg(new Rect(0, 0, previewSize.Width, previewSize.Height), quality, jpeg);
							completion.TrySetResult(jpeg.ToArray());
						}
					}
					catch (Exception e)
					{
						completion.TrySetException(e);
					}
				});
				return true;
			});

			camera.SetPreviewCallback(new PreviewCallback((data, cam) =>
			{
				if (WaitingForFrame.Peek()(data))
					WaitingForFrame.Dequeue();
				if (WaitingForFrame.Count == 0)
					cam.SetPreviewCallback(null);
			}));

			return completion.Task;
		}

		/// <summary>
		/// Takes a still picture at the camera's picture size and restarts the preview, which
		/// taking a picture stops.
		/// </summary>
		public static Task<byte[]> CaptureAsPicture(Camera camera)
		{
			var completion = new TaskCompletionSource<byte[]>();

			camera.TakePicture(null, null, new PictureCallback((data, cam) =>
			{
				cam.StartPreview();
				completion.TrySetResult(data);
			}));

			return completion.Task;
		}

		class PreviewCallback : Java.Lang.Object, Camera.IPreviewCallback
		{
			readonly Action<byte[], Camera> _onFrame;

			public PreviewCallback(Action<byte[], Camera> onFrame)
			{
				_onFrame = onFrame;
			}

			public void OnPreviewFrame(byte[] data, Camera camera)
			{
				_onFrame(data, camera);
			}
		}

		class PictureCallback : Java.Lang.Object, Camera.IPictureCallback
		{
			readonly Action<byte[], Camera> _onPicture;

			public PictureCallback(Action<byte[], Camera> onPicture)
			{
				_onPicture = onPicture;
			}

			public void OnPictureTaken(byte[] data, Camera camera)
			{
				_onPicture(data, camera);
			}
		}
	}
}
