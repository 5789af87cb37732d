// Stand-in of the device (Mono.Android): Android.Views.InputMethods; the soft keyboard is a flag the host can read.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
	[Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
	[Flags] public enum ShowSoftInputFlags { None = 0, Implicit = 1, Forced = 2 }
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7, ImeMaskAction = 255 }

	public class InputMethodManager : Java.Lang.Object
	{
		public static readonly InputMethodManager Instance = new InputMethodManager();
		public bool IsKeyboardShown { get; private set; }
		/// <summary>
		/// This stub ignores the window token, view and flags that Android acts on; showing, hiding
		/// and toggling only change one flag.
		/// </summary>
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { var was = IsKeyboardShown; IsKeyboardShown = false; return was; }
		public bool ShowSoftInput(View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { IsKeyboardShown = !IsKeyboardShown; }
		public bool IsActive { get { return IsKeyboardShown; } }
	}
}
