/*
 * Builds diagonal scale matrices whose signs mirror the axes. GetLayerFlip maps a display
 * transform to horizontal and vertical mirroring, toggles the vertical choice with an extra flip,
 * and passes the result with the scale factors to GetFlipMatrix.
 */
namespace AnimateItMobile.Droid.FrameRenderer.OpenGLRendering
{
    using AnimateItMobile.Core.DataLayer;
    using AnimateItMobile.Droid.FrameRenderer.Shaders;

    public static class TransformHelpers
    {
        /// <summary>
        /// When determining new coordinates, you multiply them with rendering matrix (combination of scales, rotates, translations).
        /// </summary>
        /// <param name="flipHorizontal">If true, flips horizontally.</param>
        /// <param name="flipVertical">If true, flips vertically.</param>
        /// <returns>A transform matrix.</returns>
        public static Matrix4 GetFlipMatrix(bool flipHorizontal, bool flipVertical, float sx, float sy)
        {
            // Only the diagonal carries data. A flipped axis gets a negative scale, so
            // flipHorizontal with sx 0.5 puts -0.5 in the first slot.
            return new Matrix4(new float[]
                {
                    flipHorizontal ? -sx : sx, 0f, 0f, 0f,
                    0f, flipVertical ? -sy : sy, 0f, 0f,
                    0f, 0f, 1f, 0f,
                    0f, 0f, 0f, 1f
                });
        }

        public static Matrix4 GetLayerFlip(DisplayTransform displayTransform, bool extraYflip, float sx, float sy)
        {
            bool horizontal;
            bool vertical;

            switch (displayTransform)
            {
                case DisplayTransform.Normal:
                // Any value not listed is treated as Normal.
                default:
                    horizontal = false;
                    vertical = false;
                    break;
                case DisplayTransform.FlipHorizontal:
                    horizontal = true;
                    vertical = false;
                    break;
                case DisplayTransform.FlipVertical:
                    horizontal = false;
                    vertical = true;
                    break;
                // Mirroring both axes equals a half turn about the center.
                case DisplayTransform.Rotate180:
                    horizontal = true;
                    vertical = true;
                    break;
            }

            // XOR lets the extra flip cancel a vertical one: FlipVertical with extraYflip gives
            // true ^ true = false.
            return GetFlipMatrix(horizontal, vertical ^ extraYflip, sx, sy);
        }
    }
}
