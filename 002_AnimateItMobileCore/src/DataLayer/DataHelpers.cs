/*
 * Aspect ratio and frame rate presets, plus a tolerant test for 4:3.
 */
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Core.DataLayer
{
    public static class DataHelpers
    {
        private const float Epsilon = 0.01f;

        public static readonly SizeInt AspectStandard = new SizeInt(4, 3);
        public static readonly SizeInt AspectWide = new SizeInt(16, 9);

        public static bool IsAspectStandard(SizeInt ratio)
        {
            var standardAspectRatio = (float)AspectStandard.Width / AspectStandard.Height;
            var ratioAsRatio = (float)ratio.Width / ratio.Height;
            // Float comparison within ±0.01 of 4/3 (1.3333). For example, 640x480 gives 1.3333 and
            // passes, while 16x9 gives 1.7778 and fails. A zero height gives infinity or NaN,
            // which fails both bounds.
            return ratioAsRatio <= standardAspectRatio + Epsilon && ratioAsRatio >= standardAspectRatio - Epsilon;
        }

        public const float PalFrameRate = 25f;
        public const float NtscFrameRate = 30f;
    }
}
