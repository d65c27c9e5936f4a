namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using System;

    /// <summary>
    /// Integer aspect ratio arithmetic for placing images on a surface.
    /// </summary>
    public static class RatioMath
    {
        /// <summary>
        /// The largest rectangle of aspect aspectX:aspectY that fits in the surface, centred in
        /// it. For example, a 1920x1200 surface at 16:9 gives 1920x1080 at (0, 60).
        /// </summary>
        public static Rectangle CropToAspect(int width, int height, int aspectX, int aspectY)
        {
            int croppedWidth = width;
            int croppedHeight = height;

            if ((long)width * aspectY > (long)height * aspectX)
            {
                // The surface is wider than the aspect: full height, bars left and right.
                croppedWidth = (int)((long)height * aspectX / aspectY);
            }
            else
            {
                // The surface is taller than the aspect: full width, bars top and bottom.
                croppedHeight = (int)((long)width * aspectY / aspectX);
            }

            return new Rectangle((width - croppedWidth) / 2, (height - croppedHeight) / 2, croppedWidth, croppedHeight);
        }

        /// <summary>
        /// The image's size scaled, keeping its aspect, so that it covers the whole viewport: one
        /// side equals the viewport's and the other is at least as long. For example, a 400x300
        /// image on a 160x90 viewport gives 160x120.
        /// </summary>
        public static Tuple<int, int> ScaleToFill(int viewportWidth, int viewportHeight, int imageWidth, int imageHeight)
        {
            if ((long)imageWidth * viewportHeight > (long)imageHeight * viewportWidth)
            {
                // The image is wider than the viewport: match the heights.
                return Tuple.Create((int)((long)imageWidth * viewportHeight / imageHeight), viewportHeight);
            }

            // Match the widths.
            return Tuple.Create(viewportWidth, (int)((long)imageHeight * viewportWidth / imageWidth));
        }
    }
}
