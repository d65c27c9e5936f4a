// The stand-in's drawable resources (Context.GetDrawable) and how the screen names what an image shows.
using Android.Graphics;
using Android.Graphics.Drawables;

namespace AndroidStub
{
	static class ResourceDrawables
	{
		internal static Drawable Get(int id)
		{
			if (AppResources.IdOf("Drawable", AppResources.NameOf(id)) != id)
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return new ResourceDrawable(AppResources.NameOf(id));
		}

		internal static string Describe(Bitmap bitmap)
		{
			return bitmap.StandInName ?? bitmap.Width + "x" + bitmap.Height + " bitmap";
		}

		internal static string Describe(Drawable drawable)
		{
			return drawable.ToString();
		}

		/// <summary>A drawable from the app's resources, named for the screen.</summary>
		sealed class ResourceDrawable : Drawable
		{
			readonly string _name;

			internal ResourceDrawable(string name)
			{
				_name = name;
			}

			public override string ToString()
			{
				return _name;
			}
		}
	}
}
