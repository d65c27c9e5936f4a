using System;

namespace AnimateItMobile.Droid.VideoEncoding
{
	/// <summary>
	/// One export size: the video height with the widths for a 4:3 and a 16:9 project, both
	/// rounded to an even number as the encoder needs. ToString is the size picker's text.
	/// </summary>
	public class ExportSizeViewModel
	{
		readonly string _name;

		public ExportSizeViewModel(int videoHeight, string name)
		{
			VideoHeight = videoHeight;
			StandardWidth = EvenWidth(videoHeight * 4.0 / 3.0);
			WidescreenWidth = EvenWidth(videoHeight * 16.0 / 9.0);
			_name = name;
		}

		public int VideoHeight { get; private set; }

		public int StandardWidth { get; private set; }

		public int WidescreenWidth { get; private set; }

		static int EvenWidth(double width)
		{
			return (int)Math.Round(width / 2) * 2;
		}

		public override string ToString()
		{
			return _name;
		}
	}
}
