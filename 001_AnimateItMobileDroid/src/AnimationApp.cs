/*
 * Android application object that builds the app's shared services once in OnCreate and exposes
 * them through properties that throw ApplicationException if read before OnCreate has run. The
 * video encoder info is the exception: it is looked up lazily, on first read, for a "video/avc"
 * encoder. Project data lives under external storage, while the audio cache lives in the app's
 * internal files directory.
 */
using System;
using System.IO;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;

namespace AnimateItMobile.Droid 
{
    [Application(Label = "Animate It", Theme = "@style/MyTheme", Icon = "@drawable/ic_app_animate_it", Debuggable = false, LargeHeap=true)]
	public class AnimationApp : Application
	{
        /// <summary>
        /// Folder name under the app's internal files directory, used as the sound mirror's cache
        /// location.
        /// </summary>
        const string AudioCacheDir = "AudioCache";

		DataAccessLayer _dataLayer;
        SoundFilesMirror _sfm;
        UI.Helpers.ObfuscatedStorage _obfuscatedStorage;
        VideoEncoding.VideoEncoderInfo _encoderInfo;

        /// <summary>
        /// Constructor Xamarin.Android needs to wrap the Java-side application object; it does
        /// nothing else.
        /// </summary>
        public AnimationApp (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		/// <summary>
		/// Throws instead of returning null, so code reaching the data layer before OnCreate fails
		/// loudly; the next two properties follow the same rule.
		/// </summary>
		public DataAccessLayer DataLayer {
			get { 
				if (_dataLayer == null)
					throw new ApplicationException ("OnCreate has not been called.");
				return _dataLayer;
			}
		}

        public SoundFilesMirror SoundFilesMirror {
            get {
                if (_sfm == null)
                    throw new ApplicationException("OnCreate has not been called.");
                return _sfm;
            }
        }

        public UI.Helpers.ObfuscatedStorage ObfuscatedStorage {
            get {
                if (_obfuscatedStorage == null)
                    throw new ApplicationException("OnCreate has not been called.");
                return _obfuscatedStorage;
            }
        }

        public VideoEncoding.VideoEncoderInfo VideoEncoderInfo {
            get {
                // If the lookup returns null, the field stays null and every later read repeats
                // the query.
                if(_encoderInfo == null) {
                    _encoderInfo = VideoEncoding.CodecQuery.FindVideoEncoder("video/avc");
                }

                return _encoderInfo;
            }
        }

		public override void OnCreate ()
		{
			base.OnCreate ();

            global::AuditApp.Android.AndroidPlaystoreAudit.Instance.UsesUntilPrompt = 10;
            // Prompt thresholds: 10 uses, and a TimeSpan of 3 days (the arguments are days, hours,
            // minutes, seconds).
            global::AuditApp.Android.AndroidPlaystoreAudit.Instance.TimeUntilPrompt = new TimeSpan(3, 0, 0, 0);

            _dataLayer = new DataAccessLayer(GetProjectsDir(), true);
            _sfm = new SoundFilesMirror(GetAudioCachePath());
            _obfuscatedStorage = new UI.Helpers.ObfuscatedStorage(ApplicationContext);
            Console.WriteLine("APP INIT VERSION = " + PackageManager.GetPackageInfo(PackageName, 0));
		}

		public override void OnTerminate ()
		{
			// Releases the data layer created in OnCreate.
			_dataLayer.Dispose ();
			base.OnTerminate ();
		}

        string GetAudioCachePath()
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, AudioCacheDir);
        }

        public string GetProjectsDir() {
            // Concatenation relies on the Java File's string form being its path, e.g.
            // "/storage/emulated/0/Animate It Projects"; only this parent folder is logged, while
            // the returned path adds "projects".
            var pd = Android.OS.Environment.ExternalStorageDirectory + "/Animate It Projects";
            var projectsDir = Path.Combine(pd, "projects");
            Android.Util.Log.Info("DIR", "{0}", pd);
            return projectsDir;
        }
	}
}
