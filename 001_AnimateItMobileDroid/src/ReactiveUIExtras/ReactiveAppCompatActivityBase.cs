using System;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using ReactiveUI;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    /// <summary>
    /// An AppCompatActivity that reports its resume, pause and activity results as observables
    /// and raises property change notifications for its subclasses.
    /// </summary>
    public class ReactiveAppCompatActivity : AppCompatActivity, IReactiveObject
    {
        readonly Subject<Unit> activated = new Subject<Unit>();
        readonly Subject<Unit> deactivated = new Subject<Unit>();
        readonly Subject<Tuple<int, Result, Intent>> activityResult = new Subject<Tuple<int, Result, Intent>>();

        protected ReactiveAppCompatActivity() : base()
        {
        }

        public event ReactiveUI.PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        void IReactiveObject.RaisePropertyChanging(ReactiveUI.PropertyChangingEventArgs args)
        {
            PropertyChanging?.Invoke(this, args);
        }

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Fires after each OnResume.
        /// </summary>
        public IObservable<Unit> Activated { get { return activated.AsObservable(); } }

        /// <summary>
        /// Fires after each OnPause.
        /// </summary>
        public IObservable<Unit> Deactivated { get { return deactivated.AsObservable(); } }

        /// <summary>
        /// Request code, result code and data of every result delivered to this activity.
        /// </summary>
        public IObservable<Tuple<int, Result, Intent>> ActivityResult { get { return activityResult.AsObservable(); } }

        protected override void OnResume()
        {
            base.OnResume();
            activated.OnNext(Unit.Default);
        }

        protected override void OnPause()
        {
            base.OnPause();
            deactivated.OnNext(Unit.Default);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            activityResult.OnNext(Tuple.Create(requestCode, resultCode, data));
        }

        /// <summary>
        /// Starts the activity and completes with the first result that comes back under the
        /// request code.
        /// </summary>
        public Task<Tuple<Result, Intent>> StartActivityForResultAsync(Intent intent, int requestCode)
        {
            // Subscribed before the activity starts, so a result that comes back at once is not
            // missed.
            var result = ActivityResult
                .Where(x => x.Item1 == requestCode)
                .Select(x => Tuple.Create(x.Item2, x.Item3))
                .FirstAsync()
                .ToTask();

            StartActivityForResult(intent, requestCode);
            return result;
        }
    }
}
