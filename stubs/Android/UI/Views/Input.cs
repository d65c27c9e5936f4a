// Stands in for Android's input types: MotionEvent and KeyEvent with their actions and key codes, and the gravity flags popups are placed with.
using System;

namespace Android.Views
{
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum Keycode { Back = 4, Space = 62, Enter = 66 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, Left = 3, Top = 48 }

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly float _x;
		readonly float _y;

		MotionEvent(MotionEventActions action, float x, float y)
		{
			Action = action;
			_x = x;
			_y = y;
		}

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			return new MotionEvent(action, x, y);
		}

		public MotionEventActions Action { get; private set; }

		public float GetX()
		{
			return _x;
		}

		public float GetY()
		{
			return _y;
		}
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; private set; }

		public Keycode KeyCode { get; private set; }

		/// <summary>The console presses and releases a key, so it never repeats.</summary>
		public int RepeatCount { get { return 0; } }
	}
}
