// Stand-in of the device (Mono.Android): Android.Views enums, key and motion events.
using System;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags] public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, CenterHorizontal = 1, CenterVertical = 16 }
	public enum LayerType { None = 0, Software = 1 }
	public enum ScrollbarStyles { InsideOverlay = 0, OutsideOverlay = 33554432 }
	public enum OverScrollMode { Always = 0, Never = 2 }
	public enum DescendantFocusability { BeforeDescendants = 131072, BlockDescendants = 393216 }
	public enum WindowFeatures { NoTitle = 1 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	public enum StatusBarVisibility { Visible = 0, Hidden = 1 }
	public enum Keycode { Unknown = 0, Back = 4, Enter = 66 }
	public enum KeyEventActions { Down = 0, Up = 1 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

	public class InputEvent : Java.Lang.Object { }

	public class KeyEvent : InputEvent
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }
	}

	public class MotionEvent : InputEvent
	{
		readonly float x, y;
		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
		public MotionEventActions Action { get; private set; }
		public float GetX() { return x; }
		public float GetY() { return y; }
		/// <summary>
		/// RawX and RawY return the same coordinates as GetX and GetY, where the library gives
		/// screen coordinates rather than ones relative to the view.
		/// </summary>
		public float RawX { get { return x; } }
		public float RawY { get { return y; } }
	}

	public class SystemUiVisibilityChangeEventArgs : EventArgs
	{
		public SystemUiVisibilityChangeEventArgs(StatusBarVisibility visibility) { Visibility = visibility; }
		public StatusBarVisibility Visibility { get; private set; }
	}

}
