/*
 * Starts an Android media scan of the given paths and sends each completion back to a C# delegate
 * by wrapping that delegate in a private Java listener object.
 */
using System;
using Android.Content;
using Android.Media;
using Android.Net;
using Uri = Android.Net.Uri;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    public static class MediaScannerHelper
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, Action<string, Uri> scanCompleted)
        {
            MediaScannerConnection.ScanFile(context, paths, mimeTypes, new ScanCompletedListener(scanCompleted));
        }

        class ScanCompletedListener : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener
        {
            Action<string, Uri> _scanCompleted;
            public ScanCompletedListener(Action<string, Uri> scanCompleted)
            {
                _scanCompleted = scanCompleted;
            }

            public void OnScanCompleted(string path, Uri uri)
            {
                // Android calls this when a scan finishes; with no null check here, a null
                // delegate given to ScanFile throws a NullReferenceException at this point.
                _scanCompleted.Invoke(path, uri);
            }
        }
    }
}
