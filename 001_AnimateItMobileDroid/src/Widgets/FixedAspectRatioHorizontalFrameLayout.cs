/*
 * Sizes the frame from the width it is offered, never from the height: the height is width times
 * AspectHeight over AspectWidth, and both go to FrameLayout as exact specs.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AnimateItMobile.Droid.Widgets
{
    /// <summary>
    /// A FrameLayout whose height follows its width at AspectWidth:AspectHeight.
    /// </summary>
    public class FixedAspectRatioHorizontalFrameLayout : FrameLayout
    {
        public int AspectWidth { get; set; } = 1;
        public int AspectHeight { get; set; } = 1;

        public FixedAspectRatioHorizontalFrameLayout(Context context) : base(context)
        {
        }

        public FixedAspectRatioHorizontalFrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int width = MeasureSpec.GetSize(widthMeasureSpec);
            // Integer math truncates: 1080 wide at 16:9 gives 607; an AspectWidth of 0 throws
            // DivideByZeroException.
            int height = width * AspectHeight / AspectWidth;

            base.OnMeasure(
                MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
        }
    }
}
