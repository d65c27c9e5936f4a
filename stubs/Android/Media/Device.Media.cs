// Stand-in device's media side: where its speaker writes what it plays and where its media store lists scanned files.
using System.IO;

namespace AndroidStub
{
	public static partial class Device
	{
		/// <summary>WAV file (44100 Hz, 16-bit, stereo) to which the speaker appends everything every AudioTrack plays.</summary>
		public static string SpeakerWav {
			get { return Path.Combine(Folder, "speaker.wav"); }
		}

		/// <summary>Text file of the media store: one line per scanned file, "content uri TAB path TAB mime type".</summary>
		public static string MediaStoreList {
			get { return Path.Combine(Folder, "media-store.txt"); }
		}
	}
}
