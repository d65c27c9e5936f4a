// Stand-in for Android.Media's audio enums (Xamarin.Android names and values) used by AudioTrack, AudioRecord and MediaActionSound.
namespace Android.Media
{
	public enum Encoding { Invalid = 0, Default = 1, Pcm16bit = 2, Pcm8bit = 3, PcmFloat = 4 }

	public enum ChannelOut { Mono = 4, Stereo = 12 }

	public enum ChannelIn { Mono = 16, Stereo = 12 }

	public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

	public enum AudioTrackMode { Static = 0, Stream = 1 }

	public enum AudioSource { Default = 0, Mic = 1 }

	public enum MediaActionSoundType { ShutterClick = 0, FocusComplete = 1, StartVideoRecording = 2, StopVideoRecording = 3 }
}
