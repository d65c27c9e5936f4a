/*
 * Exposes what playback needs: the frames, the project's aspect size, and the index of the current
 * frame.
 */
using System.Collections.Generic;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Droid.UI.Helpers;

namespace AnimateItMobile.Droid.UI.GLViewControllers
{
    public interface IPlaybackViewModel
    {
        IReadOnlyList<FrameViewModel> Frames { get; }
        SizeInt ProjectAspect { get; }
        int CurrentFrameIndex { get; }
    }
}
