// Stands in for Android.App.Dialog and AlertDialog with its Builder: a window over the activity with a title, message, list or custom view and buttons.
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
		void Dismiss();
	}
}

namespace Android.App
{
	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which)
		{
			Which = which;
		}

		public int Which { get; private set; }
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		readonly Context _context;
		Window _window;

		public Dialog(Context context)
		{
			_context = context;
			Root = new AndroidStub.ViewRoot(AndroidStub.WindowKind.Dialog, AndroidStub.ActivityManager.RecordOf(null, context), this, context);
		}

		internal AndroidStub.ViewRoot Root { get; private set; }

		public Context Context {
			get { return _context; }
		}

		public Window Window {
			get { return _window ?? (_window = new Window(Root)); }
		}

		internal bool IsShowing { get; private set; }

		public event EventHandler DismissEvent;

		public virtual void Show()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			OnShowing();
			Root.Record.ShowOverlay(Root);
		}

		internal virtual void OnShowing()
		{
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			Root.Record.RemoveOverlay(Root);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Back on a dialog: cancel, which dismisses it.</summary>
		public void Cancel()
		{
			// Cancel here only dismisses. Android's Cancel also notifies cancel listeners before
			// it dismisses.
			Dismiss();
		}

		public View FindViewById(int id)
		{
			return Root.Decor.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}
	}

	public class AlertDialog : Dialog
	{
		string _title;
		string _message;
		View _view;
		IListAdapter _adapter;
		EventHandler<DialogClickEventArgs> _itemHandler;
		readonly Tuple<string, EventHandler<DialogClickEventArgs>>[] _buttons = new Tuple<string, EventHandler<DialogClickEventArgs>>[3];
		bool _built;

		protected AlertDialog(Context context) : base(context)
		{
		}

		/// <summary>Builds the window's views the first time the dialog shows: title, message, list or view, buttons.</summary>
		internal override void OnShowing()
		{
			if (_built)
				return;
			_built = true;
			var panel = new LinearLayout(Context) { Orientation = Orientation.Vertical };
			if (_title != null)
				panel.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = _title });
			if (_message != null)
				panel.AddView(new TextView(Context) { Id = Android.Resource.Id.Message, Text = _message });
			if (_adapter != null) {
				var list = new ListView(Context) { Id = Android.Resource.Id.List };
				list.Adapter = _adapter;
				list.ItemClick += (s, e) => {
					_itemHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
					Dismiss();
				};
				panel.AddView(list);
			}
			if (_view != null) {
				if (_view.Parent is ViewGroup parent)
					parent.RemoveView(_view);
				panel.AddView(_view);
			}
			var ids = new[] { Android.Resource.Id.Button1, Android.Resource.Id.Button2, Android.Resource.Id.Button3 };
			for (int i = 0; i < 3; i++) {
				var button = _buttons[i];
				if (button == null)
					continue;
				var which = -1 - i;
				var view = new Button(Context) { Id = ids[i], Text = button.Item1 };
				view.Click += (s, e) => {
					button.Item2?.Invoke(this, new DialogClickEventArgs(which));
					Dismiss();
				};
				panel.AddView(view);
			}
			Root.Decor.AddView(panel);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _dialog;

			public Builder(Context context)
			{
				_dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				_dialog._title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_dialog._message = message;
				return this;
			}

			public Builder SetView(View view)
			{
				_dialog._view = view;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog._buttons[0] = Tuple.Create(text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog._buttons[1] = Tuple.Create(text, handler);
				return this;
			}

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
			{
				return SetAdapter(new ArrayAdapter<string>(_dialog.Context, Android.Resource.Layout.SelectDialogItem, Android.Resource.Id.Text1, items), handler);
			}

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog._adapter = adapter;
				_dialog._itemHandler = handler;
				return this;
			}

			public AlertDialog Create()
			{
				// Create and Show return the same AlertDialog every time, and later builder calls
				// change that dialog. Android's Builder makes a new dialog on each Create. The
				// dialog's views are built only on its first show, so builder changes made after
				// that are not seen.
				return _dialog;
			}

			public AlertDialog Show()
			{
				_dialog.Show();
				return _dialog;
			}
		}
	}
}
