/*
 * Holds the request code used when importing a background image.
 */
namespace AnimateItMobile.Droid
{
	public static class IntentId
	{
		public const int ImportBackground = 3;
	}
}
