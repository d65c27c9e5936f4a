/*
 * Opens a popup menu for choosing how the capture image is flipped or rotated. A table built once
 * links each DisplayTransform value to a menu item id. The table marks the current choice and
 * turns a clicked item back into a value for the view model.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.ReactiveUIExtras;

namespace AnimateItMobile.Droid.UI.Popups
{
    public static class FlipRotateMenu
	{
		private static ViewIdMapping<DisplayTransform> _mapping;

		/// <summary>
		/// Runs once before the first Show; each transform is paired with exactly one menu item id
		/// so the lookup works both ways.
		/// </summary>
		static FlipRotateMenu()
		{
            _mapping = new ViewIdMapping<DisplayTransform>();
            _mapping.Add(DisplayTransform.Normal, Resource.Id.FlipRotateMenu_None);
            _mapping.Add(DisplayTransform.FlipHorizontal, Resource.Id.FlipRotateMenu_FlipHorizontal);
            _mapping.Add(DisplayTransform.Rotate180, Resource.Id.FlipRotateMenu_Rotate180);
            _mapping.Add(DisplayTransform.FlipVertical, Resource.Id.FlipRotateMenu_FlipVertical);
        }

        /// <summary>
        /// Each call builds a new PopupMenu, so the checked item always reflects the view model's
        /// value at the time of opening.
        /// </summary>
        public static void Show(Context context, View anchor, MenuInflater menuInflater, CameraSettingsViewModel viewModel)
		{
			var popup = new PopupMenu(context, anchor);
			menuInflater.Inflate(Resource.Menu.rotateflipmenu, popup.Menu);
			popup.Menu.FindItem(_mapping.GetId(viewModel.CaptureOrientation)).SetChecked(true);
			popup.MenuItemClick += (sender, args) =>
			{
			    // Only the view model is updated; the menu closes on click and the next Show marks
			    // the new value.
			    viewModel.CaptureOrientation = _mapping.GetVMValue(args.Item.ItemId);
		    };
		    popup.Show();
		}
	}
}
