// Stands in for the plain Android widgets: TextView, Button, EditText, the compound buttons and RadioGroup, ImageView, ProgressBar and SeekBar.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; private set; }
		public int Start { get; private set; }
		public int BeforeCount { get; private set; }
		public int AfterCount { get; private set; }
	}
}

namespace Android.Widget
{
	public class TextView : View
	{
		string _text = "";

		public TextView(Context context) : base(context)
		{
			TextSize = 14 * Android.Util.DisplayMetrics.Device.ScaledDensity;
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			TextSize = 14 * Android.Util.DisplayMetrics.Device.ScaledDensity;
			var a = attrs as AndroidStub.XmlAttributes;
			if (a == null)
				return;
			// Only text and textSize are read from the layout here, while Android's TextView also
			// reads attributes such as textColor and gravity.
			_text = a.GetText("text") ?? "";
			var size = a.Get("textSize");
			if (size != null)
				TextSize = AndroidStub.AppResources.Dimension(size);
		}

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

		public virtual string Text {
			get { return _text; }
			set {
				var old = _text;
				_text = value ?? "";
				TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text, 0, old.Length, _text.Length));
			}
		}

		/// <summary>The text size in pixels.</summary>
		internal float TextSize { get; private set; }

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			var metrics = Android.Util.DisplayMetrics.Device;
			TextSize = unit == ComplexUnitType.Px ? size : unit == ComplexUnitType.Sp ? size * metrics.ScaledDensity : size * metrics.Density;
		}

		/// <summary>
		/// The body is empty, so the colour is dropped, unlike Android, where the TextView draws
		/// its text in the given colour.
		/// </summary>
		public void SetTextColor(Color color)
		{
		}

		public int CompoundDrawablePadding { get; set; }

		/// <summary>The drawable shown before the text, if any (for the screen).</summary>
		internal Drawable StartDrawable { get; private set; }

		/// <summary>
		/// Only the start drawable is kept and the other three are dropped, whereas Android shows
		/// all four around the text.
		/// </summary>
		public void SetCompoundDrawablesRelative(Drawable start, Drawable top, Drawable end, Drawable bottom)
		{
			StartDrawable = start;
		}

		/// <summary>
		/// Only the left drawable is kept, and it becomes the start drawable; Android keeps and
		/// draws all four.
		/// </summary>
		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			StartDrawable = left;
		}

		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			var lines = _text.Split('\n');
			if (!horizontal)
				return (int)(lines.Length * TextSize * 1.4f) + 16;
			var longest = 0;
			foreach (var line in lines)
				longest = Math.Max(longest, line.Length);
			return (int)(longest * TextSize * 0.55f) + 16;
		}

		internal override void Describe(List<string> parts)
		{
			if (_text.Length > 0 || !(this is Button))
				parts.Add(AndroidStub.ScreenPrinter.Quote(_text));
			if (StartDrawable != null)
				parts.Add("icon=" + AndroidStub.ResourceDrawables.Describe(StartDrawable));
			base.Describe(parts);
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public abstract class CompoundButton : Button
	{
		bool _checked;

		protected CompoundButton(Context context) : base(context) { }

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			if (a != null)
				_checked = a.GetBool("checked", false);
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>The group's own listener, called before the app's.</summary>
		internal Action<CompoundButton, bool> GroupListener { get; set; }

		public virtual bool Checked {
			get { return _checked; }
			set {
				if (_checked == value)
					return;
				_checked = value;
				GroupListener?.Invoke(this, value);
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public virtual void Toggle()
		{
			Checked = !Checked;
		}

		/// <summary>A click toggles the button, then tells the click listeners.</summary>
		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			return true;
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; private set; }
		}

		internal override void Describe(List<string> parts)
		{
			parts.Add(Checked ? "checked" : "unchecked");
			base.Describe(parts);
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ToggleButton : CompoundButton
	{
		public ToggleButton(Context context) : base(context) { }
		public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>A checked radio button stays checked when tapped again.</summary>
		public override void Toggle()
		{
			if (!Checked)
				base.Toggle();
		}
	}

	public class RadioGroup : LinearLayout
	{
		int _checkedId = View.NoId;
		bool _protect;

		public RadioGroup(Context context) : base(context) { }
		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public int CheckedRadioButtonId {
			get { return _checkedId; }
		}

		public void Check(int id)
		{
			if (id != View.NoId && id == _checkedId)
				return;
			if (_checkedId != View.NoId)
				SetChildChecked(_checkedId, false);
			if (id != View.NoId)
				SetChildChecked(id, true);
			SetCheckedId(id);
		}

		void SetChildChecked(int id, bool value)
		{
			if (FindViewById(id) is RadioButton button) {
				_protect = true;
				try {
					button.Checked = value;
				} finally {
					_protect = false;
				}
			}
		}

		void SetCheckedId(int id)
		{
			_checkedId = id;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
		}

		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			if (child is RadioButton button) {
				if (button.Checked) {
					if (_checkedId != View.NoId)
						SetChildChecked(_checkedId, false);
					_checkedId = button.Id;
				}
				button.GroupListener = OnChildChecked;
			}
			base.AddView(child, index, @params);
		}

		void OnChildChecked(CompoundButton button, bool isChecked)
		{
			if (_protect)
				return;
			if (_checkedId != View.NoId)
				SetChildChecked(_checkedId, false);
			SetCheckedId(isChecked ? button.Id : View.NoId);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(int checkedId)
			{
				CheckedId = checkedId;
			}

			public int CheckedId { get; private set; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			var src = a == null ? null : a.Get("src");
			if (src != null && src.StartsWith("@drawable/"))
				_image = src.Substring(10);
		}

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>What the view shows, for the screen: a drawable resource's name, a Bitmap or a Drawable, or null.</summary>
		object _image;

		internal string Image {
			get {
				switch (_image) {
					case Bitmap bitmap: return AndroidStub.ResourceDrawables.Describe(bitmap);
					case Drawable drawable: return AndroidStub.ResourceDrawables.Describe(drawable);
					default: return (string)_image;
				}
			}
		}

		public void SetImageResource(int resId)
		{
			_image = AndroidStub.AppResources.NameOf(resId);
		}

		public void SetImageBitmap(Bitmap bm)
		{
			_image = bm;
		}

		public void SetImageDrawable(Drawable drawable)
		{
			_image = drawable;
		}

		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			return 96;
		}

		internal override void Describe(List<string> parts)
		{
			if (Image != null)
				parts.Add("image=" + Image);
			if (ScaleX != 1 || ScaleY != 1)
				parts.Add(string.Format(CultureInfo.InvariantCulture, "scale={0},{1}", ScaleX, ScaleY));
			base.Describe(parts);
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class ProgressBar : View
	{
		int _max = 100;
		int _progress;

		public ProgressBar(Context context) : base(context) { }

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AndroidStub.XmlAttributes;
			if (a == null)
				return;
			_max = a.GetInt("max", 100);
			_progress = Math.Max(0, Math.Min(_max, a.GetInt("progress", 0)));
		}

		public virtual int Max {
			get { return _max; }
			set {
				_max = Math.Max(0, value);
				if (_progress > _max)
					SetProgressInternal(_max, false);
			}
		}

		public virtual int Progress {
			get { return _progress; }
			set { SetProgressInternal(value, false); }
		}

		/// <summary>Moves the progress within 0..Max, telling listeners when it changes.</summary>
		internal void SetProgressInternal(int value, bool fromUser)
		{
			value = Math.Max(0, Math.Min(_max, value));
			if (value == _progress)
				return;
			_progress = value;
			OnProgressRefresh(value, fromUser);
		}

		internal virtual void OnProgressRefresh(int progress, bool fromUser)
		{
		}

		internal override int ContentSide(bool horizontal, int availableWidth, int availableHeight)
		{
			return horizontal ? availableWidth : 48;
		}

		internal override void Describe(List<string> parts)
		{
			parts.Add("progress=" + _progress + "/" + _max);
			base.Describe(parts);
		}
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class SeekBar : AbsSeekBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

		internal override void OnProgressRefresh(int progress, bool fromUser)
		{
			ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; private set; }
			public int Progress { get; private set; }
			public bool FromUser { get; private set; }
		}
	}
}
