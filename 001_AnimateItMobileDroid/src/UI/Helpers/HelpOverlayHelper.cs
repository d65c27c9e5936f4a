/*
 * Places help-overlay labels next to an anchor view by measuring the label and writing its
 * position, in window coordinates, into its layout margins. Because the positions are in window
 * coordinates, they land correctly only when the label's parent starts at the window's origin. The
 * label's layout params must also be margin params.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public static class HelpOverlayHelper
    {
        private const int Margin = 4;

        public static void AlignTextToRight(View anchor, View text)
        {
            var region = GetWindowRegion(anchor);
            // Measure(0, 0) passes unspecified specs, so the label reports its natural size even
            // before it is laid out.
            text.Measure(0, 0);

            // Vertical centring: with an anchor 60 px high and a label 20 px high, center is 30 -
            // 10 = 20, so the label's top sits 20 px below the anchor's top.
            var center = region.Height() / 2 - text.MeasuredHeight / 2;
            SetMargins(text, region.Right + Margin, region.Top + center, 0, 0);
        }

        public static void AlignTextToLeft(View anchor, View text)
        {
            var region = GetWindowRegion(anchor);
            text.Measure(0, 0);

            var center = region.Height() / 2 - text.MeasuredHeight / 2;
            var left = region.Left - text.MeasuredWidth - Margin;
            var top = region.Top + center;
            SetMargins(text, left, top, 0, 0);
        }

        public static void AlignTextAbove(View anchor, View text)
        {
            var region = GetWindowRegion(anchor);
            text.Measure(0, 0);

            var center = region.Width() / 2 - text.MeasuredWidth / 2;
            var left = region.Left + center;
            var top = region.Top - text.MeasuredHeight - Margin;
            SetMargins(text, left, top, 0, 0);
        }

        public static void AlignTextBelowRightAlign(View anchor, View text)
        {
            var region = GetWindowRegion(anchor);
            text.Measure(0, 0);

            // The label's right edge lines up with the anchor's right edge, and the label sits
            // Margin pixels below the anchor.
            var left = region.Right - text.MeasuredWidth;
            var top = region.Bottom + Margin;
            SetMargins(text, left, top, 0, 0);
        }

        private static void SetMargins(View view, int left, int top, int right, int bottom)
        {
            var layoutParams = (ViewGroup.MarginLayoutParams)view.LayoutParameters;
            layoutParams.SetMargins(left, top, right, bottom);
            view.LayoutParameters = layoutParams;
        }

        private static Rect GetWindowRegion(View view)
        {
            var location = new int[2];
            // The anchor must already be laid out; before that, Width and Height are 0 and the
            // region collapses to a point.
            view.GetLocationInWindow(location);
            return new Rect(location[0], location[1], location[0] + view.Width, location[1] + view.Height);
        }
    }
}
