/*
 * Defines the abstract base for frame layers, which carries an opacity, and a camera-backed layer
 * holding a texture id and size, a background bitmap, a display transform and chroma-key settings.
 */
using System;
using Android.Graphics;
using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Droid.FrameRenderer
{
	public abstract class FrameLayer : IDisposable
	{
		public float Opacity { get; set; }

		public FrameLayer()
		{
		}

		/// <summary>
		/// Virtual so subclasses can release their own resources when a FrameDescriptor disposes
		/// its layers.
		/// </summary>
		public virtual void Dispose()
		{
		}
	}

	/// <summary>
	/// Describes a frame where the bottom layer is the camera
	/// </summary>
	public class FrameCameraLayer : FrameLayer
	{
		public int TextureId { get; set; }
        public SizeInt TextureSize { get; set; }
		public Bitmap BackgroundImage { get; set; }
		public DisplayTransform DisplayTransform { get; set; }
		public ChromaKeyConfig ChromaConfig { get; set; }

		public FrameCameraLayer() : base()
		{ }
	}
}
