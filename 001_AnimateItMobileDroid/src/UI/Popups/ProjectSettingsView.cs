/*
 * Shows a modal dialog for editing project settings: the name, the frame rate and the aspect
 * ratio, along with read-only frame-rate and duration text. The class is not a view itself. Its
 * constructor builds and shows an AlertDialog and then binds the dialog's widgets to the view
 * model. Edits go into the view model as they happen, and CommitChanges runs once, when the dialog
 * is dismissed.
 */
using System;
using ReactiveUI;
using System.Reactive.Linq;
using AnimateItMobile.Core.ViewModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.ReactiveUIExtras;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class ProjectSettingsView : IViewFor<ProjectSettingsViewModel>
    {
        public ProjectSettingsViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (ProjectSettingsViewModel)value; }
        }

        public ProjectSettingsView(Context context, ProjectSettingsViewModel viewModel)
        {
            ViewModel = viewModel;

            // The layout is inflated with no parent, and it becomes the dialog's content through
            // SetView.
            var view = ((Android.Views.LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.DialogueProjectSettings, null);

            // The "OK" button has an empty handler because clicking an AlertDialog button already
            // closes the dialog, and closing it triggers the DismissEvent commit below.
            var dialogue =
                new Android.App.AlertDialog.Builder(context)
                .SetTitle("Project Settings")
                .SetNegativeButton("OK", (s, args) => { })
                .SetView(view)
                .Create();

            // Show must run before the FindViewById calls and SetLayout, because an AlertDialog's
            // content view is only installed once the dialog is shown. Before that, the lookups
            // would return null.
            dialogue.Show();

            dialogue.Window.SetLayout(context.DpToPixels(500), ViewGroup.LayoutParams.WrapContent);

            // bind the edit box
            NameEditBox = dialogue.FindViewById<EditText>(Resource.Id.NameEditText);
            // This is a two-way binding, so typing in the box updates ProjectName, and changes to
            // ProjectName update the box.
            this.Bind(ViewModel, vm => vm.ProjectName, v => v.NameEditBox.Text);

            FrameRateSlider = dialogue.FindViewById<SeekBar>(Resource.Id.FrameRateSlider);
            FrameRateDisplay = dialogue.FindViewById<TextView>(Resource.Id.FrameRateDisplay);
            ProjectDurationInfo = dialogue.FindViewById<TextView>(Resource.Id.ProjectDurationInfo);         
            SettingsAspectRadioGroup = dialogue.FindViewById<RadioGroup>(Resource.Id.SettingsAspect);

            // bind the percent display
            this.OneWayBind(ViewModel, vm => vm.FpsText, v => v.FrameRateDisplay.Text);
            this.OneWayBind(ViewModel, vm => vm.DurationText, v => v.ProjectDurationInfo.Text);

            // Turns the slider's ProgressChanged event into an observable. The two lambdas attach
            // and detach the handler when the observable is subscribed to and disposed.
            var progressChanged = Observable.FromEventPattern<SeekBar.ProgressChangedEventArgs>(
                    h => this.FrameRateSlider.ProgressChanged += h,
                    h => this.FrameRateSlider.ProgressChanged -= h
                );

            // bind the scalar
            this.Bind(ViewModel, vm => vm.FpsPercent, v => v.FrameRateSlider.Progress, progressChanged);

            // Maps each aspect-ratio value to its radio button id in both directions: Standard to
            // the 4:3 button and Wide to the 16:9 button.
            var aspectMapping = new ViewIdMapping<ProjectAspectRatio>()
                    .Add(ProjectAspectRatio.Standard, Resource.Id.RadioAspectSettings4by3)
                    .Add(ProjectAspectRatio.Wide, Resource.Id.RadioAspectSettings16by9)
                ;

            // The initial selection is set before the CheckedChange handler is attached, so it
            // does not write back to the view model during setup.
            SettingsAspectRadioGroup.Check(aspectMapping.GetId(ViewModel.ProjectAspect));        

            SettingsAspectRadioGroup.CheckedChange += (s, args) =>
    		{
                ViewModel.ProjectAspect = aspectMapping.GetVMValue(SettingsAspectRadioGroup.CheckedRadioButtonId);
    		};

            dialogue.DismissEvent += (s, e) => 
            {
                 // This commits through the constructor's viewModel parameter, not through the
                 // ViewModel property.
                 viewModel.CommitChanges();
            };

        }


        public EditText NameEditBox { get; set; }

        public SeekBar FrameRateSlider { get; set; }
        public TextView FrameRateDisplay { get; set; }
        public TextView ProjectDurationInfo { get; set; }

        public RadioGroup SettingsAspectRadioGroup { get; set; }
    }
}
