/*
 * Extension helpers for an activity's screen setup: forcing landscape, hiding the system bars, and
 * naming the device's screen-size bucket. The Window overload of MakeFullscreen sets window flags
 * and then applies the View overload to the decor view, so a caller that starts from a window
 * needs only that one call.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public static class ActivityHelpers
    {
        public static void MakeLandscape(this Activity activity)
        {
            activity.RequestedOrientation = ScreenOrientation.Landscape;
        }

        public static void MakeFullscreen(Window window)
        {
            // Fullscreen hides the status bar and TranslucentNavigation lets content draw behind
            // the navigation bar. Each call passes the flag as both value and mask, so only that
            // bit changes.
            window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            window.SetFlags(WindowManagerFlags.TranslucentNavigation, WindowManagerFlags.TranslucentNavigation);
            MakeFullscreen(window.DecorView);
        }

        public static void MakeFullscreen(this View view)
        {
            // API 19 is KitKat, which brought sticky immersive mode: the system bars stay hidden
            // until swiped in, and hide again after a while.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                // OR-ing into the current value keeps any visibility flags already set on the view
                // rather than replacing them.
                var visibility = (int)view.SystemUiVisibility
                    | (int)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
                view.SystemUiVisibility = (StatusBarVisibility)visibility;
            }
        }

        public static string GetSizeName(this Context context)
        {
            var screenLayout = context.Resources.Configuration.ScreenLayout;
            // Masking keeps only the size bits of ScreenLayout, so a value that also carries
            // long-screen or layout-direction bits alongside SizeLarge still maps to "large".
            switch (screenLayout & ScreenLayout.SizeMask)
            {
                case ScreenLayout.SizeSmall:
                    return "small";
                case ScreenLayout.SizeNormal:
                    return "normal";
                case ScreenLayout.SizeLarge:
                    return "large";
                case ScreenLayout.SizeXlarge:
                    return "xlarge";
                default:
                    return "undefined";
            }
        }
    }
}
