/*
 * Groups the layers that make up one frame with its watermark text; disposing the descriptor
 * disposes each layer in array order.
 */
using System;
using AnimateItMobile.Droid;

namespace AnimateItMobile.Droid.FrameRenderer
{
	/// <summary>
	/// Describes a frame to be rendered.
	/// </summary>
	public class FrameDescriptor : IDisposable
	{
		public FrameLayer[] Layers { get; set; }
		public string WatermarkText { get; set; }

		/// <summary>
		/// Called with no layers, Layers is an empty array, so Dispose does nothing.
		/// </summary>
		public FrameDescriptor(params FrameLayer[] layers)
		{
			Layers = layers;
			WatermarkText = "";
		}

		public void Dispose()
		{
			foreach (var layer in Layers) 
			{
				layer.Dispose ();
			}
		}
	}
}
