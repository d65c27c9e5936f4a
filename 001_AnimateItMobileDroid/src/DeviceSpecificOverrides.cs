/*
 * Camera workarounds chosen by the device's Build.Model string, compared exactly and
 * case-sensitively.
 */
using Android.OS;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Droid
{
    public static class DeviceSpecificOverrides
    {
        /// <summary>
        /// The result depends only on the model name, true for the three listed models.
        /// </summary>
        public static bool PreviewCallbackFlipHorizontal(int cameraId)
        {
            if (global::Android.OS.Build.Model.Equals("LPQ-397W"))
                return true;
            if (global::Android.OS.Build.Model.Equals("LPQ397WUK"))
                return true;
            if (global::Android.OS.Build.Model.Equals("LearnPad"))
                return true;
            return false;               
        }


        /// <summary>
        /// Returns a fixed preview size only for the listed model and camera pairs; null means no
        /// override.
        /// </summary>
        public static SizeInt? ForcePreviewSizeFor4kMode(int cameraId)
        {
            if (global::Android.OS.Build.Model.Equals("LPW1101B") && cameraId == 0)
                return new SizeInt(640, 480);
            if (global::Android.OS.Build.Model.Equals("LPO478WUK") && cameraId == 1)
                return new SizeInt(800, 600);
            return null;               
        }
    }
}
