// Stands in for the Android.Provider names the app uses: Settings.Secure.AndroidId and the display name column.
namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";
		}
	}

	public static class MediaStore
	{
		public static class Audio
		{
			public static class AudioColumns
			{
				public const string DisplayName = "_display_name";
			}
		}
	}
}
