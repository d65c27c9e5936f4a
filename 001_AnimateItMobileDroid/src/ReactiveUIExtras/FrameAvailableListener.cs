/*
 * Adapts a C# delegate to Android's SurfaceTexture frame-available listener, so a lambda can be
 * registered where a Java listener object is required.
 */
using System;
using Android.Graphics;

namespace AnimateItMobile.Droid.ReactiveUIExtras {
    public class FrameAvailableListener : Java.Lang.Object, SurfaceTexture.IOnFrameAvailableListener
    {
        Action<SurfaceTexture> onFrameAvailable;
        public FrameAvailableListener(Action<SurfaceTexture> onFrameAvailable)
        {
            this.onFrameAvailable = onFrameAvailable;
        }

        public void OnFrameAvailable(SurfaceTexture surfaceTexture)
        {
            // A null delegate makes each frame notification a no-op.
            onFrameAvailable?.Invoke(surfaceTexture);
        }
    }
}
