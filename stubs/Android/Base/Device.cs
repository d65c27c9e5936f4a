// The stand-in device's shared state: its folder, its UI thread and what its console feeds the camera and microphone.
using System;
using System.IO;
using System.Threading;

namespace AndroidStub
{
	public static partial class Device
	{
		/// <summary>Folder that holds external storage, FilesDir, CacheDir, preferences, the speaker's WAV and the log. Set by ANIMATEIT_DEVICE_DIR.</summary>
		public static string Folder {
			get {
				var dir = System.Environment.GetEnvironmentVariable("ANIMATEIT_DEVICE_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".animateit-device");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The UI thread's context; set when the device starts.</summary>
		public static SynchronizationContext UiContext { get; set; }

		/// <summary>Image file the camera sees (`camera IMAGE`); null for a plain colour.</summary>
		public static string CameraImage { get; set; }

		/// <summary>WAV file the microphone hears (`mic WAV`); null for silence.</summary>
		public static string MicrophoneWav { get; set; }
	}
}
