// Stands in for the design support library: FloatingActionButton, CoordinatorLayout and Snackbar (a message with an optional action, shown over the activity for its duration).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }
		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public sealed class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2;
		public const int LengthShort = -1;
		public const int LengthLong = 0;

		readonly View _anchor;
		readonly int _duration;
		readonly LinearLayout _view;
		readonly TextView _text;
		Button _action;
		AndroidStub.ViewRoot _root;

		Snackbar(View anchor, string text, int duration)
		{
			_anchor = anchor;
			_duration = duration;
			_view = new LinearLayout(anchor.Context);
			_text = new TextView(anchor.Context) { Text = text };
			_view.AddView(_text);
		}

		public static Snackbar Make(View view, string text, int duration)
		{
			return new Snackbar(view, text, duration);
		}

		public View View {
			get { return _view; }
		}

		/// <summary>Adds the action button; tapping it runs the handler and closes the snackbar.</summary>
		public Snackbar SetAction(string text, Action<View> clickHandler)
		{
			if (_action == null) {
				_action = new Button(_anchor.Context);
				_view.AddView(_action);
			}
			_action.Text = text;
			_action.Click += (s, e) => {
				clickHandler(_action);
				Dismiss();
			};
			return this;
		}

		/// <summary>Shows it in place of the activity's current snackbar, for 1.5 s, 2.75 s or until dismissed.</summary>
		public void Show()
		{
			if (_root != null)
				return;
			var record = AndroidStub.ActivityManager.RecordOf(_anchor, _anchor.Context);
			foreach (var other in record.Overlays.ToArray())
				if (other.Kind == AndroidStub.WindowKind.Snackbar)
					((Snackbar)other.Owner).Dismiss();
			_root = new AndroidStub.ViewRoot(AndroidStub.WindowKind.Snackbar, record, this, _anchor.Context);
			_root.Decor.AddView(_view);
			record.ShowOverlay(_root);
			if (_duration != LengthIndefinite)
				AndroidStub.Host.PostDelayed(Dismiss, _duration == LengthShort ? 1500 : _duration == LengthLong ? 2750 : _duration);
		}

		public void Dismiss()
		{
			if (_root == null)
				return;
			var root = _root;
			_root = null;
			root.Record.RemoveOverlay(root);
			root.Decor.RemoveView(_view);
		}
	}
}
