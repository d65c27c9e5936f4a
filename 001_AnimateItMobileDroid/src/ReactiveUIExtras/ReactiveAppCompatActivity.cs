/*
 * Gives a ReactiveUI AppCompat activity a strongly typed ViewModel that is also reachable through
 * the untyped IViewFor interface.
 */
using Android.OS;
using ReactiveUI;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    public class ReactiveAppCompatActivity<TViewModel> : ReactiveAppCompatActivity, IViewFor<TViewModel>
        where TViewModel : class
    {
        protected ReactiveAppCompatActivity() : base()
        {
        }

        TViewModel _ViewModel;
        public TViewModel ViewModel {
            get { return _ViewModel; }
            // Raises a change notification only when the value actually differs.
            set { IReactiveObjectExtensions.RaiseAndSetIfChanged(this, ref _ViewModel, value, "ViewModel"); }
        }

        object IViewFor.ViewModel {
            get { return _ViewModel; }
            // Casts, so a wrong type throws InvalidCastException; the field is set directly and no
            // change notification is raised.
            set { _ViewModel = (TViewModel)value; }
        }
    }
}
