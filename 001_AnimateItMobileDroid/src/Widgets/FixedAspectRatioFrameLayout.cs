/*
 * Sizes the frame from the height it is offered, never from the width. That height is capped at
 * MaxHeightDP, converted to pixels, when the cap is positive, and it sets the width through the
 * aspect ratio. Both go to FrameLayout as exact specs.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AnimateItMobile.Droid.Widgets
{
    /// <summary>
    /// A FrameLayout whose width follows its height at AspectWidth:AspectHeight. The height is the
    /// one offered, capped at MaxHeightDP when that is above zero.
    /// </summary>
    public class FixedAspectRatioFrameLayout : FrameLayout
    {
        public int AspectWidth { get; set; } = 1;
        public int AspectHeight { get; set; } = 1;
        public int MaxHeightDP { get; set; }

        public FixedAspectRatioFrameLayout(Context context) : base(context)
        {
        }

        public FixedAspectRatioFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int height = MeasureSpec.GetSize(heightMeasureSpec);
            if (MaxHeightDP > 0)
            {
                // Rounds dp to the nearest pixel: 200 dp at density 2.75 gives 550.
                int maxHeight = (int)(MaxHeightDP * Resources.DisplayMetrics.Density + 0.5f);
                if (height > maxHeight)
                    height = maxHeight;
            }
            // Multiplies before dividing and truncates: 550 at 16:9 gives 977.
            int width = height * AspectWidth / AspectHeight;

            base.OnMeasure(
                MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
        }
    }
}
