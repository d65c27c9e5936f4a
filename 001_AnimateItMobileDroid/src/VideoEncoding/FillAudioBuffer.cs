/*
 * Delegates for filling a byte buffer with audio, returning an int, and for requesting a frame
 * render at a presentation time.
 */
using System;

namespace AnimateItMobile.Droid.VideoEncoding
{
	public delegate int FillAudioBuffer(byte[] buffer);
	public delegate bool FrameRenderRequest(TimeSpan presentationTime);
}
