// Stand-in of the device (Mono.Android): Android.Views enums, key and motion events, and the menu interfaces.
using System;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17,
		FillHorizontal = 7, FillVertical = 112, Fill = 119, Start = 8388611, End = 8388613
	}
	public enum LayerType { None = 0, Software = 1, Hardware = 2 }
	public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 16777216, OutsideOverlay = 33554432, OutsideInset = 50331648 }
	public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }
	public enum DescendantFocusability { BeforeDescendants = 131072, AfterDescendants = 262144, BlockDescendants = 393216 }
	public enum WindowFeatures { OptionsPanel = 0, NoTitle = 1, Progress = 2, ActionBar = 8, ActionBarOverlay = 9 }
	public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }
	[Flags] public enum StatusBarVisibility { Visible = 0, Hidden = 1, LowProfile = 1, HideNavigation = 2, Fullscreen = 4 }
	public enum Keycode { Unknown = 0, Home = 3, Back = 4, Call = 5, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23, VolumeUp = 24, VolumeDown = 25, Tab = 61, Enter = 66, Del = 67, Menu = 82, Search = 84 }
	public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }
	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255 }

	public class InputEvent : Java.Lang.Object { }

	public class KeyEvent : InputEvent
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }
		public int RepeatCount { get; set; }
		public bool IsCanceled { get; set; }
	}

	public class MotionEvent : InputEvent
	{
		readonly float x, y;
		public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) { return new MotionEvent(action, x, y); }
		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked { get { return Action; } }
		public float GetX() { return x; }
		public float GetY() { return y; }
		public float RawX { get { return x; } }
		public float RawY { get { return y; } }
		public int PointerCount { get { return 1; } }
		public void Recycle() { }
	}

	public class SystemUiVisibilityChangeEventArgs : EventArgs
	{
		public SystemUiVisibilityChangeEventArgs(StatusBarVisibility visibility) { Visibility = visibility; }
		public StatusBarVisibility Visibility { get; private set; }
	}

}
