// Stand-in for Android.Media.MediaScannerConnection: adds each scanned file to the device's media store list (AndroidStub.Device.MediaStoreList) and answers with its content uri, later, on the UI thread.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.Media
{
	public partial class MediaScannerConnection : Java.Lang.Object
	{
		static readonly object Gate = new object();

		public interface IOnScanCompletedListener : Android.Runtime.IJavaObject
		{
			void OnScanCompleted(string path, Android.Net.Uri uri);
		}

		public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
		{
			for (int i = 0; i < paths.Length; i++) {
				var path = paths[i];
				var mimeType = mimeTypes != null && i < mimeTypes.Length ? mimeTypes[i] : null;
				ThreadPool.QueueUserWorkItem(_ => {
					var uri = File.Exists(path) ? Android.Net.Uri.Parse(AddToMediaStore(path, mimeType)) : null;
					if (callback == null)
						return;
					var ui = AndroidStub.Device.UiContext;
					if (ui != null)
						ui.Post(__ => callback.OnScanCompleted(path, uri), null);
					else
						callback.OnScanCompleted(path, uri);
				});
			}
		}

		static string AddToMediaStore(string path, string mimeType)
		{
			lock (Gate) {
				var list = AndroidStub.Device.MediaStoreList;
				var lines = File.Exists(list) ? File.ReadAllLines(list) : new string[0];
				var known = lines.Select(line => line.Split('\t')).FirstOrDefault(parts => parts.Length > 1 && parts[1] == path);
				if (known != null)
					return known[0];
				// With no mime type the uri kind is always file in this stub; Android instead
				// guesses the type from the file's extension when no mime type is given.
				var kind = mimeType == null ? "file"
					: mimeType.StartsWith("video/") ? "video/media"
					: mimeType.StartsWith("audio/") ? "audio/media"
					: mimeType.StartsWith("image/") ? "images/media"
					: "file";
				var uri = "content://media/external/" + kind + "/" + (lines.Length + 1);
				File.AppendAllLines(list, new[] { uri + "\t" + path + "\t" + mimeType });
				return uri;
			}
		}
	}
}
