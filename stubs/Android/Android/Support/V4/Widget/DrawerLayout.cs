// Stand-in of the device (support library v4): DrawerLayout; drawers open and close at once (the slide is reported as 0 or 1) and keep their lock mode.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	public class DrawerLayout : ViewGroup
	{
		public const int LockModeUnlocked = 0, LockModeLockedClosed = 1, LockModeLockedOpen = 2;

		public class DrawerOpenedEventArgs : EventArgs { public DrawerOpenedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; private set; } }
		public class DrawerClosedEventArgs : EventArgs { public DrawerClosedEventArgs(View drawerView) { DrawerView = drawerView; } public View DrawerView { get; private set; } }
		public class DrawerSlideEventArgs : EventArgs { public DrawerSlideEventArgs(View drawerView, float slideOffset) { DrawerView = drawerView; SlideOffset = slideOffset; } public View DrawerView { get; private set; } public float SlideOffset { get; private set; } }
		public class DrawerStateChangedEventArgs : EventArgs { public DrawerStateChangedEventArgs(int newState) { NewState = newState; } public int NewState { get; private set; } }
		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(int width, int height, int gravity) : base(width, height) { Gravity = gravity; }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { var d = source as LayoutParams; if (d != null) Gravity = d.Gravity; }
			public LayoutParams(Context context, IAttributeSet attrs) : base(context, attrs)
			{
				var a = attrs as Android.StandIn.XmlAttributeSet;
				var g = a != null ? a.Android("layout_gravity") : null;
				// Here start and end become Left and Right without regard to layout direction,
				// while the library keeps the relative Start and End gravities.
				if (g != null) Gravity = g.Contains("right") || g.Contains("end") ? (int)GravityFlags.Right : g.Contains("left") || g.Contains("start") ? (int)GravityFlags.Left : 0;
			}
			public int Gravity { get; set; }
		}

		readonly HashSet<View> open = new HashSet<View>();
		readonly Dictionary<View, int> lockModes = new Dictionary<View, int>();
		int lockMode;

		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
		public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
		public event EventHandler<DrawerSlideEventArgs> DrawerSlide;
		public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

		public bool IsDrawerOpen(View drawer) { return open.Contains(drawer); }
		public bool IsDrawerVisible(View drawer) { return open.Contains(drawer); }
		public void OpenDrawer(View drawer)
		{
			if (drawer == null || !open.Add(drawer)) return;
			if (DrawerSlide != null) DrawerSlide(this, new DrawerSlideEventArgs(drawer, 1f));
			if (DrawerOpened != null) DrawerOpened(this, new DrawerOpenedEventArgs(drawer));
			// Only one DrawerStateChanged with state 0 (idle) is raised, where the library also
			// reports the dragging or settling states while the drawer moves.
			if (DrawerStateChanged != null) DrawerStateChanged(this, new DrawerStateChangedEventArgs(0));
		}
		public void CloseDrawer(View drawer)
		{
			if (drawer == null || !open.Remove(drawer)) return;
			if (DrawerSlide != null) DrawerSlide(this, new DrawerSlideEventArgs(drawer, 0f));
			if (DrawerClosed != null) DrawerClosed(this, new DrawerClosedEventArgs(drawer));
			if (DrawerStateChanged != null) DrawerStateChanged(this, new DrawerStateChangedEventArgs(0));
		}
		public void CloseDrawers() { foreach (var d in new List<View>(open)) CloseDrawer(d); }
		public void SetDrawerLockMode(int mode)
		{
			// LockModeLockedOpen opens no drawer here, unlike the support library, which opens the
			// drawers. Per-drawer modes set earlier are cleared.
			lockMode = mode; lockModes.Clear();
			if (mode == LockModeLockedClosed) CloseDrawers();
		}
		public void SetDrawerLockMode(int mode, View drawer) { lockModes[drawer] = mode; if (mode == LockModeLockedClosed) CloseDrawer(drawer); else if (mode == LockModeLockedOpen) OpenDrawer(drawer); }
		public int GetDrawerLockMode(View drawer) { int m; return lockModes.TryGetValue(drawer, out m) ? m : lockMode; }
		/// <summary>
		/// No shadow or scrim is drawn, so this call and SetScrimColor do nothing.
		/// </summary>
		public void SetDrawerShadow(int resId, int gravity) { }
		public void SetScrimColor(int color) { }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() { return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent); }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) { return new LayoutParams(Context, attrs); }
		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) { return new LayoutParams(p); }
		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) { return p is LayoutParams; }
	}
}
