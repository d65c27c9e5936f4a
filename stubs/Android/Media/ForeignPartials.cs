// Stand-in additions to types other parts of the Android stand-in own: Java.Lang.Object's explicit int cast (as Xamarin.Android has it) for a Range's ends.
namespace Java.Lang
{
	public partial class Object
	{
		public static explicit operator int(Object value)
		{
			return ((Android.Util.Range.IntValue)value).Value;
		}
	}
}
