/*
 * Shows a small popup of frame actions for a clip being edited, with delete, duplicate and reverse
 * buttons. The constructor inflates the layout, finds the three buttons and binds each one to the
 * matching selection command on the view model. It also adds a click handler to each button so the
 * popup closes after any action. The popup is 200 dp wide, its height follows its content, and it
 * takes focus and responds to touches outside it.
 */
using Android.Widget;
using Android.Views;
using Android.Content;
using ReactiveUI;
using System.Reactive.Linq;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.Helpers;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class FrameActionsPopupView : PopupWindow , IViewFor<ClipEditViewModel>
    {
        public Button DeleteButton {get;set;}
        public Button DuplicateButton {get;set;}
        public Button ReverseButton {get;set;}

        public ClipEditViewModel ViewModel { get; set; }

        /// <summary>
        /// The non-generic ViewModel that ReactiveUI uses maps onto the typed property, so
        /// assigning a different view-model type throws an InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ClipEditViewModel)value; }
        }

        public FrameActionsPopupView(Context context, ClipEditViewModel viewModel)  : base(context)
        {
            ViewModel = viewModel;

            // The layout is inflated with no parent, so it gets its size from the popup's Width
            // and Height set below rather than from a container.
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.PopupFrameActions, null);

            this.ContentView = view;

            this.DeleteButton = view.FindViewById<Button>(Resource.Id.ButtonFrameActionDelete);
            this.DuplicateButton = view.FindViewById<Button>(Resource.Id.ButtonFrameActionDuplicate);
            this.ReverseButton = view.FindViewById<Button>(Resource.Id.ButtonFrameActionReverse);

            // DpToPixels turns 200 density-independent units into device pixels, so the popup
            // takes up about the same physical width on any screen density.
            this.Width = context.DpToPixels(200);
            this.Height = ViewGroup.LayoutParams.WrapContent;

            OutsideTouchable = true;
            Focusable = true;

            // Each button is bound to its command, and the command binding is used to run the
            // action.
            this.BindCommand(ViewModel, vm => vm.DeleteSelection, v => v.DeleteButton);
            this.BindCommand(ViewModel, vm => vm.DuplicateSelection, v => v.DuplicateButton);
            this.BindCommand(ViewModel, vm => vm.ReverseSelection, v => v.ReverseButton);

            CloseWhenClicked(this.DeleteButton);
            CloseWhenClicked(this.DuplicateButton);
            CloseWhenClicked(this.ReverseButton);
        }



        /// <summary>
        /// Adds a second Click handler that only dismisses the popup, leaving the command binding
        /// to carry out the actual work.
        /// </summary>
        private void CloseWhenClicked(Button button){
            button.Click += (s, e) => {
                this.Dismiss();
            };
        }
    }
}
