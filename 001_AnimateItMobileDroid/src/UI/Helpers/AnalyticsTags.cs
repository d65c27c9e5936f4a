/*
 * Defines the analytics tag strings for each purchasable feature and for the home-screen upgrade.
 * Each constant's name maps to a "Buy…" tag value.
 */
namespace AnimateItMobile.Droid.UI.Helpers
{
	public static class AnalyticsTags
	{
		public const string ClipsFeature = "BuyClips";
		public const string AudioSetFeature = "BuyAudioSet";
		public const string AudioRecordFeature = "BuyAudioRecord";
		public const string HomeScreenUpgrade = "BuyHomeScreenUpgrade";
		public const string Export4kFeature = "BuyExport4k";
		public const string Capture4kFeature = "BuyCapture4k";
		public const string ChromaKeyFeature = "BuyChromaKey";
	}
}
