/*
 * Maps a DisplayTransform to the X and Y scale factors that mirror an image: 1 keeps an axis and
 * -1 flips it. Any value other than Normal and the two flips gets -1 on both axes. That mirrors
 * the image both ways, which is the same as a half turn.
 */
using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.Activities;
using ReactiveUI;
using System.Reactive.Linq;

namespace AnimateItMobile.Droid.UI.Helpers
{
    public static class FlipRotateHelper
    {
        public static float GetImageScaleX(DisplayTransform displayTransform)
        {
            return displayTransform == DisplayTransform.Normal
                   || displayTransform == DisplayTransform.FlipVertical ? 1 : -1;
        }

        public static float GetImageScaleY(DisplayTransform displayTransform)
        {
            return displayTransform == DisplayTransform.Normal
                   || displayTransform == DisplayTransform.FlipHorizontal ? 1 : -1;
        }
    }
}
