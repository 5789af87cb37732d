// Stand-in of the device (Mono.Android): Android.Views.Window and the window manager; a window holds a decor view, its focus, and a token.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
	public class Window : Java.Lang.Object
	{
		sealed class WindowToken : Java.Lang.Object, IBinder { }

		View focused;

		public Window(Context context)
		{
			Context = context;
			Token = new WindowToken();
			// Android puts the content frame with the content id inside the decor view; here the
			// decor view itself carries that id.
			DecorView = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
			DecorView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		public Context Context { get; private set; }
		public IBinder Token { get; private set; }
		public ViewGroup DecorView { get; private set; }
		public View Focused { get { return focused; } }
		public View CurrentFocus { get { return focused; } }
		public Drawable BackgroundDrawable { get; private set; }
		int width = -1, height = -1;
		public bool IsAttached { get; private set; }
		internal bool LayoutRequested;

		public View FindViewById(int id) { return DecorView.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return DecorView.FindViewById<T>(id); }
		public void SetContentView(View view) { SetContentView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent)); }
		public void SetContentView(View view, ViewGroup.LayoutParams lp) { DecorView.RemoveAllViews(); if (view != null) DecorView.AddView(view, lp); }
		/// <summary>
		/// Always true in this stub, while Android returns whether the feature is supported and
		/// throws once content is set.
		/// </summary>
		public bool RequestFeature(WindowFeatures feature) { return true; }
		public void SetBackgroundDrawable(Drawable drawable) { BackgroundDrawable = drawable; }
		public void SetLayout(int width, int height) { this.width = width; this.height = height; }

		internal void Attach() { if (IsAttached) return; IsAttached = true; LayoutRequested = true; DecorView.DispatchAttached(this); }
		internal void Detach() { if (!IsAttached) return; IsAttached = false; DecorView.DispatchDetached(); }

		internal void SetFocus(View view)
		{
			if (focused == view) return;
			var old = focused;
			focused = view;
			if (old != null) { old.DispatchFocusChange(false); old.RefreshDrawableState(); }
			if (view != null) { view.DispatchFocusChange(true); view.RefreshDrawableState(); }
		}

		// Measures and lays out the decor view at the display's size (dialogs wrap their height) when something asked for it.
		internal void LayoutIfRequested(bool wrapHeight)
		{
			if (!IsAttached || !LayoutRequested) return;
			LayoutRequested = false;
			var m = Android.Content.Res.Resources.System.DisplayMetrics;
			int w = width > 0 ? width : m.WidthPixels, h = height > 0 ? height : m.HeightPixels;
			DecorView.Measure(View.MeasureSpec.MakeMeasureSpec(w, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(h, wrapHeight ? MeasureSpecMode.AtMost : MeasureSpecMode.Exactly));
			DecorView.Layout(0, 0, DecorView.MeasuredWidth, DecorView.MeasuredHeight);
		}
	}

	public interface IWindowManager { Display DefaultDisplay { get; } }

	public class Display : Java.Lang.Object
	{
		static DisplayMetrics M { get { return Android.Content.Res.Resources.System.DisplayMetrics; } }
		public int Width { get { return M.WidthPixels; } }
		public int Height { get { return M.HeightPixels; } }
	}

	internal class WindowManager : Java.Lang.Object, IWindowManager
	{
		public static readonly WindowManager Instance = new WindowManager();
		public Display DefaultDisplay { get; } = new Display();
	}

	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
		protected ContextThemeWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
		/// <summary>
		/// The theme id is ignored in this stub, both here and in the constructor, unlike Android,
		/// which applies it to the context.
		/// </summary>
		public virtual void SetTheme(int resid) { }
	}
}
