using Android.Views;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    public static class TouchEvents
    {
        /// <summary>
        /// Create an observable based on the touch events of an Android View
        /// </summary>
        /// <param name="view">View whose touch events should be used</param>
        public static IObservable<bool> IsPressed(this Android.Views.View view)
        {
            // Store the state that we're tracking
            bool state = false;

            // Create an observable by converting the Touch event into an observable, and then mapping
            // the value of the event into "true" or "false" depending on what the user did (lifted
            // finger/did touches get cancelled?)
            return Observable.FromEventPattern<View.TouchEventArgs>(
                h => view.Touch += h,
                h => view.Touch -= h
                ).Select(x =>
                {
                    // The flag is shared by every subscriber of the returned observable, and each
                    // call to IsPressed creates a fresh one.
                    if (x.EventArgs.Event.Action == MotionEventActions.Down)
                    {
                        state = true;
                    }
                    else if (x.EventArgs.Event.Action == MotionEventActions.Up || x.EventArgs.Event.Action == MotionEventActions.Cancel)
                    {
                        state = false;
                    }

                    // Move and any other action re-emit the last value, so consecutive duplicates
                    // are normal. Apply DistinctUntilChanged if only transitions matter.
                    return state;
                });
        }
    }
}
