/*
 * Builds and shows an About dialog as soon as it is constructed. It inflates the about layout,
 * wraps it in an AlertDialog whose OK button only closes it, and shows the dialog. It then widens
 * the window to 500 dp and fills the name and version text from the package manager. The two
 * TextView properties remain available to callers after construction.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Droid.UI.Helpers;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class AboutPopupView
    {
        public TextView AboutAppName { get; set; }
        public TextView AboutVersion { get; set; }

        public AboutPopupView(Context context)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            var view = inflater.Inflate(Resource.Layout.AboutView, null);

            AboutAppName = view.FindViewById<TextView>(Resource.Id.aboutAppName);
            AboutVersion = view.FindViewById<TextView>(Resource.Id.aboutVersion);

            var dlg = new AlertDialog.Builder(context)
                .SetTitle("About")
                .SetNegativeButton("OK", (s, args) => {})
                .SetView(view)
                .Create();
            dlg.Show();
            // The width is set after Show, once the dialog window exists and has been laid out.
            // The height then follows the content.
            dlg.Window.SetLayout(UnitConversion.DpToPixels(context, 500), ViewGroup.LayoutParams.WrapContent);

            AboutAppName.Text = GetAppName(context);
            AboutVersion.Text = "Version " + GetAppVersion(context) + "\nwith music by audionautix.com";
        }

        private static string GetAppName(Context context)
        {
            return context.ApplicationInfo.LoadLabel(context.PackageManager).ToString();
        }

        private static string GetAppVersion(Context context)
        {
            PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            // For example, VersionName "1.2" and VersionCode 5 give "1.2 (5)".
            return string.Format("{0} ({1})", packageInfo.VersionName, packageInfo.VersionCode);
        }
    }
}
