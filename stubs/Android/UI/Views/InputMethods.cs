// Stands in for Android.Views.InputMethods, which the app names in a using: the soft keyboard's manager.
namespace Android.Views.InputMethods
{
	public sealed class InputMethodManager : Java.Lang.Object
	{
		InputMethodManager()
		{
		}
	}
}
