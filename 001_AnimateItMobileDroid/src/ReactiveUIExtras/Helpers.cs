/*
 * Glue between Android views and Rx/ReactiveUI code. It exposes view click and long-click events
 * as observables, keeps a two-way lookup between view-model values and Android view ids, and
 * provides a surface-holder callback that forwards only the surface-created notification to a
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using ReactiveUI;

namespace AnimateItMobile.Droid.ReactiveUIExtras {
    public static class ViewExtensions {

        /// <summary>
        /// Each subscription attaches its own Click handler, and disposing that subscription
        /// detaches it, so nothing is hooked onto the view until someone subscribes.
        /// </summary>
        public static IObservable<EventPattern<object>> ClickObservable(this View view) {
            return Observable.FromEventPattern(h => view.Click += h, h => view.Click -= h);
        }

        public static IObservable<EventPattern<View.LongClickEventArgs>> LongClickObservable(this View view) {
            return Observable.FromEventPattern<View.LongClickEventArgs>(h => view.LongClick += h, h => view.LongClick -= h);
        }
    }

    /// <summary>
    /// Both dictionaries are filled together in Add, so each id maps to one value and that value
    /// maps back to the same id.
    /// </summary>
    public class ViewIdMapping<ViewModelType> {

        Dictionary<int, ViewModelType> _viewToVM = new Dictionary<int, ViewModelType>();
        Dictionary<ViewModelType, int> _VMToView = new Dictionary<ViewModelType, int>();

        /// <summary>
        /// Throws ArgumentException on a duplicate id or value, as Dictionary.Add does. It returns
        /// this so mappings chain, e.g. new ViewIdMapping&lt;T&gt;().Add(a, 1).Add(b, 2).
        /// </summary>
        public ViewIdMapping<ViewModelType> Add(ViewModelType vmValue, int id) {
            this._viewToVM.Add(id, vmValue);
            this._VMToView.Add(vmValue, id);
            return this;
        }

        /// <summary>
        /// Lookups throw KeyNotFoundException for an unmapped value or id rather than returning a
        /// default.
        /// </summary>
        public int GetId(ViewModelType vmValue) {
            return this._VMToView[vmValue];
        }

        public ViewModelType GetVMValue(int id) {
            return this._viewToVM[id];
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so Android can hold it as a Java-side callback; SurfaceChanged
    /// and SurfaceDestroyed do nothing.
    /// </summary>
    public class SurfaceHolderCallback : Java.Lang.Object, Android.Views.ISurfaceHolderCallback {

        Action<Android.Views.ISurfaceHolder> surfaceCreated;

        public SurfaceHolderCallback(Action<Android.Views.ISurfaceHolder> surfaceCreated) {
            this.surfaceCreated = surfaceCreated;
        }

        #region ISurfaceHolderCallback impl

        public void SurfaceChanged(Android.Views.ISurfaceHolder holder, [GeneratedEnum] Android.Graphics.Format format, int width, int height) {
        }

        public void SurfaceCreated(Android.Views.ISurfaceHolder holder) {
            this.surfaceCreated?.Invoke(holder);
        }

        public void SurfaceDestroyed(Android.Views.ISurfaceHolder holder) {
            ;
        }
        #endregion
    }

}
