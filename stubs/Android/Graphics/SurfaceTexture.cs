// Stand-in for Android.Graphics.SurfaceTexture: takes the camera's preview frames into an external GL texture, which then shows "camera preview".
using Android.Opengl;
using Android.Runtime;

namespace Android.Graphics
{
	public class SurfaceTexture : Java.Lang.Object
	{
		public interface IOnFrameAvailableListener : IJavaObject
		{
			void OnFrameAvailable(SurfaceTexture surfaceTexture);
		}

		readonly GlContext _gl;
		readonly int _texName;
		readonly object _gate = new object();
		IOnFrameAvailableListener _listener;
		string _pendingFrame;
		bool _notifying;
		bool _released;

		/// <summary>Made on the GL thread: the texture belongs to that thread's current context.</summary>
		public SurfaceTexture(int texName)
		{
			_gl = GlContext.Current;
			_texName = texName;
		}

		public void SetOnFrameAvailableListener(IOnFrameAvailableListener listener)
		{
			lock (_gate)
				_listener = listener;
		}

		/// <summary>Latches the newest frame into the texture; call on the GL thread.</summary>
		public void UpdateTexImage()
		{
			string frame;
			lock (_gate) {
				if (_released)
					throw new System.InvalidOperationException("updateTexImage on a released SurfaceTexture");
				frame = _pendingFrame;
			}
			GlImage texture;
			if (frame != null && _gl.Textures.TryGetValue(_texName, out texture)) {
				texture.Sources.Clear();
				texture.Sources.Add(frame);
			}
		}

		public void Release()
		{
			lock (_gate)
				_released = true;
		}

		/// <summary>A producer (the camera) queued a frame showing <paramref name="name"/>; the listener hears of it on the UI thread.</summary>
		internal void QueueFrame(string name)
		{
			lock (_gate) {
				if (_released)
					return;
				_pendingFrame = name;
				// Frames that arrive while the listener has not yet been told of the last one are merged into it.
				if (_listener == null || _notifying)
					return;
				_notifying = true;
			}
			AndroidStub.Device.PostRepeating(() => {
				IOnFrameAvailableListener listener;
				lock (_gate) {
					_notifying = false;
					listener = _released ? null : _listener;
				}
				if (listener != null)
					listener.OnFrameAvailable(this);
			});
		}
	}
}
