// Stand-in for the roots of Android's Context and View classes; the stand-in's other files add to these partial classes.
using System.Collections.Generic;

namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
	}
}

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		/// <summary>Extra lines the console's `screen` shows for this view (a GL view names the bitmaps its last frame drew).</summary>
		public virtual IEnumerable<string> ScreenDetails() { yield break; }
	}
}
