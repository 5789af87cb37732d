// Stand-in of the device (Mono.Android): Android.Views.View, a plain object that keeps its properties, raises its events when the host acts on it, and draws nothing.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public interface IViewParent { void RequestLayout(); }

	public class View : Java.Lang.Object, Drawable.ICallback
	{
		public const int NoId = -1;

		public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) { return (size & 0x3FFFFFFF) | (int)mode; }
			public static int GetSize(int spec) { return spec & 0x3FFFFFFF; }
			public static MeasureSpecMode GetMode(int spec) { return (MeasureSpecMode)(spec & unchecked((int)0xC0000000)); }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}
		public class FocusChangeEventArgs : EventArgs { public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; } public bool HasFocus { get; private set; } }
		public class LayoutChangeEventArgs : EventArgs
		{
			public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
			{ Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom; }
			public int Left { get; private set; }
			public int Top { get; private set; }
			public int Right { get; private set; }
			public int Bottom { get; private set; }
			public int OldLeft { get; private set; }
			public int OldTop { get; private set; }
			public int OldRight { get; private set; }
			public int OldBottom { get; private set; }
		}

		ViewStates visibility = ViewStates.Visible;
		bool enabled = true, pressed, selected;
		ViewGroup.LayoutParams layoutParams;
		Drawable background;
		int paddingLeft, paddingTop, paddingRight, paddingBottom;
		int left, top, right, bottom, measuredWidth, measuredHeight;
		IOnTouchListener touchListener;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { ApplyViewAttributes(attrs as XmlAttributeSet); }
		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs, defStyleAttr) { }
		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		void ApplyViewAttributes(XmlAttributeSet a)
		{
			if (a == null) return;
			string v;
			if ((v = a.Android("id")) != null) Id = ResourceTable.Reference(v, NoId);
			if ((v = a.Android("visibility")) != null) visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			if ((v = a.Android("enabled")) != null) enabled = bool.Parse(v);
			if ((v = a.Android("tag")) != null) Tag = ResourceTable.ResolveString(v);
			if ((v = a.Android("contentDescription")) != null) ContentDescription = ResourceTable.ResolveString(v);
			if ((v = a.Android("background")) != null && v != "@null") background = ResourceTable.DrawableFromValue(v);
			if ((v = a.Android("focusable")) != null) Focusable = bool.Parse(v);
			if ((v = a.Android("focusableInTouchMode")) != null) FocusableInTouchMode = bool.Parse(v);
			if ((v = a.Android("clickable")) != null) Clickable = bool.Parse(v);
			// Android lets padding override the individual side paddings; here any
			// paddingLeft/Top/Right/Bottom read after it wins.
			if ((v = a.Android("padding")) != null) paddingLeft = paddingTop = paddingRight = paddingBottom = (int)ResourceTable.ParseDimension(v);
			if ((v = a.Android("paddingLeft")) != null) paddingLeft = (int)ResourceTable.ParseDimension(v);
			if ((v = a.Android("paddingTop")) != null) paddingTop = (int)ResourceTable.ParseDimension(v);
			if ((v = a.Android("paddingRight")) != null) paddingRight = (int)ResourceTable.ParseDimension(v);
			if ((v = a.Android("paddingBottom")) != null) paddingBottom = (int)ResourceTable.ParseDimension(v);
		}

		public Context Context { get; private set; }
		public Resources Resources { get { return Context != null ? Context.Resources : Resources.System; } }
		public int Id { get; set; } = NoId;
		public Java.Lang.Object Tag { get; set; }
		public string ContentDescription { get; set; }
		public IViewParent Parent { get; internal set; }
		internal Window Window;
		public IBinder WindowToken { get { return Window != null ? Window.Token : null; } }

		public virtual ViewStates Visibility
		{
			get { return visibility; }
			set { if (visibility == value) return; visibility = value; RequestLayout(); }
		}
		public virtual bool Enabled { get { return enabled; } set { enabled = value; RefreshDrawableState(); } }
		/// <summary>
		/// Android schedules a redraw here; this stub's empty body does nothing because nothing is
		/// drawn.
		/// </summary>
		public bool Pressed { get { return pressed; } set { pressed = value; RefreshDrawableState(); } }
		public virtual bool Selected { get { return selected; } set { selected = value; RefreshDrawableState(); } }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public bool Clickable { get; set; }
		public bool IsFocused { get { return Window != null && Window.Focused == this; } }
		/// <summary>
		/// Android's HasFocus is also true when a descendant holds focus; here it equals IsFocused,
		/// and ViewGroup does not override it.
		/// </summary>
		public bool HasFocus { get { return IsFocused; } }
		public bool HorizontalScrollBarEnabled { get; set; }
		public bool VerticalScrollBarEnabled { get; set; }
		public bool ScrollbarFadingEnabled { get; set; }
		public ScrollbarStyles ScrollBarStyle { get; set; }
		public OverScrollMode OverScrollMode { get; set; }
		internal int MinimumWidth, MinimumHeight;
		public bool WillNotDraw { get; private set; }
		public LayerType LayerType { get; private set; }

		public virtual ViewGroup.LayoutParams LayoutParameters { get { return layoutParams; } set { layoutParams = value; RequestLayout(); } }
		public Drawable Background { get { return background; } set { SetBackgroundDrawable(value); } }
		public virtual int PaddingLeft { get { return paddingLeft; } }
		public virtual int PaddingTop { get { return paddingTop; } }
		public virtual int PaddingRight { get { return paddingRight; } }
		public virtual int PaddingBottom { get { return paddingBottom; } }
		public void SetPadding(int l, int t, int r, int b) { paddingLeft = l; paddingTop = t; paddingRight = r; paddingBottom = b; RequestLayout(); }

		public int Left { get { return left; } }
		public int Top { get { return top; } }
		public int Right { get { return right; } }
		public int Bottom { get { return bottom; } }
		public int Width { get { return right - left; } }
		public int Height { get { return bottom - top; } }
		public int MeasuredWidth { get { return measuredWidth; } }
		public int MeasuredHeight { get { return measuredHeight; } }
		protected virtual int SuggestedMinimumWidth { get { return Math.Max(MinimumWidth, background != null ? Math.Max(0, background.IntrinsicWidth) : 0); } }
		protected virtual int SuggestedMinimumHeight { get { return Math.Max(MinimumHeight, background != null ? Math.Max(0, background.IntrinsicHeight) : 0); } }

		public View FindViewById(int id) { return id == NoId ? null : FindViewTraversal(id); }
		public T FindViewById<T>(int id) where T : View { return FindViewById(id) as T; }
		internal virtual View FindViewTraversal(int id) { return Id == id ? this : null; }

		public void SetBackgroundColor(Color color) { SetBackgroundDrawable(new ColorDrawable(color)); }
		public virtual void SetBackgroundResource(int resid) { SetBackgroundDrawable(resid == 0 ? null : Resources.GetDrawable(resid)); }
		public void SetBackgroundDrawable(Drawable d) { background = d; if (d != null) d.SetState(GetDrawableState()); }

		public void Invalidate() { }
		public virtual void RequestLayout() { if (Parent != null) Parent.RequestLayout(); else if (Window != null) Window.LayoutRequested = true; }
		/// <summary>
		/// Android refuses focus to views that are not focusable (or not focusable in touch mode)
		/// or are disabled; this stub checks only for a window and Visible.
		/// </summary>
		public bool RequestFocus() { if (Window == null || visibility != ViewStates.Visible) return false; Window.SetFocus(this); return true; }
		internal void DispatchFocusChange(bool hasFocus)
		{
			if (FocusChange != null) FocusChange(this, new FocusChangeEventArgs(hasFocus));
		}

		public bool Post(Action action) { Looper.MainLooper.Enqueue(action, 0, this); return true; }
		public bool PostDelayed(Action action, long delayMillis) { Looper.MainLooper.Enqueue(action, delayMillis, this); return true; }

		public void StartAnimation(Animation a) { if (a != null) a.Run(this); }
		public void SetLayerType(LayerType type, Paint paint) { LayerType = type; }
		public void SetWillNotDraw(bool willNotDraw) { WillNotDraw = willNotDraw; }

		public void RefreshDrawableState() { DrawableStateChanged(); }
		protected virtual void DrawableStateChanged() { if (background != null) background.SetState(GetDrawableState()); }
		public int[] GetDrawableState() { return OnCreateDrawableState(0); }
		internal virtual void AddStates(List<int> states) { }
		protected virtual int[] OnCreateDrawableState(int extraSpace)
		{
			var states = new List<int>();
			if (enabled) states.Add(Android.Resource.Attribute.StateEnabled);
			if (pressed) states.Add(Android.Resource.Attribute.StatePressed);
			if (selected) states.Add(Android.Resource.Attribute.StateSelected);
			if (IsFocused) states.Add(Android.Resource.Attribute.StateFocused);
			AddStates(states);
			var result = new int[states.Count + extraSpace];
			states.CopyTo(result);
			return result;
		}
		protected static int[] MergeDrawableStates(int[] baseState, int[] additionalState)
		{
			int i = baseState.Length - 1;
			while (i >= 0 && baseState[i] == 0) i--;
			Array.Copy(additionalState, 0, baseState, i + 1, additionalState.Length);
			return baseState;
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec), GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec));
		}
		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { this.measuredWidth = measuredWidth; this.measuredHeight = measuredHeight; }
		public static int GetDefaultSize(int size, int measureSpec) { return MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec); }
		public static int ResolveSize(int size, int measureSpec)
		{
			var mode = MeasureSpec.GetMode(measureSpec); var specSize = MeasureSpec.GetSize(measureSpec);
			return mode == MeasureSpecMode.Exactly ? specSize : mode == MeasureSpecMode.AtMost ? Math.Min(size, specSize) : size;
		}

		public void Layout(int l, int t, int r, int b)
		{
			int ol = left, ot = top, or = right, ob = bottom;
			bool changed = l != ol || t != ot || r != or || b != ob;
			left = l; top = t; right = r; bottom = b;
			if (r - l != or - ol || b - t != ob - ot) OnSizeChanged(r - l, b - t, or - ol, ob - ot);
			OnLayout(changed, l, t, r, b);
			if (changed && LayoutChange != null) LayoutChange(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
		}
		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
		protected virtual void OnDraw(Canvas canvas) { }
		protected virtual void OnFinishInflate() { }
		internal void FinishInflate() { OnFinishInflate(); }
		protected virtual void OnAttachedToWindow() { }
		protected virtual void OnDetachedFromWindow() { }
		internal virtual void DispatchAttached(Window window)
		{
			Window = window;
			OnAttachedToWindow();
		}
		internal virtual void DispatchDetached()
		{
			OnDetachedFromWindow();
			if (Window != null && Window.Focused == this) Window.SetFocus(null);
			Window = null;
		}

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<LayoutChangeEventArgs> LayoutChange;

		public void SetOnTouchListener(IOnTouchListener l) { touchListener = l; }

		// The host's tap (a touch goes through DispatchTouchEvent: listener, Touch handlers, then OnTouchEvent and a click).
		public virtual bool PerformClick()
		{
			// Android's performClick does not check Enabled and runs the listener on a disabled
			// view; this stub returns false instead.
			if (!enabled) return false;
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}
		public bool DispatchTouchEvent(MotionEvent e)
		{
			if (touchListener != null && enabled && touchListener.OnTouch(this, e)) return true;
			if (Touch != null) { var args = new TouchEventArgs(true, e); Touch(this, args); if (args.Handled) return true; }
			return OnTouchEvent(e);
		}
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			// Android handles press and click only for clickable views; here any enabled view is
			// pressed on Down and clicked on Up, and a Click handler counts as clickable because
			// subscribing does not set Clickable.
			if (!enabled) return Clickable;
			if (e.Action == MotionEventActions.Down) Pressed = true;
			else if (e.Action == MotionEventActions.Up) { Pressed = false; PerformClick(); }
			else if (e.Action == MotionEventActions.Cancel) Pressed = false;
			return Clickable || Click != null;
		}

		public override string ToString() { var n = ResourceTable.IdName(Id); return GetType().Name + (n != null ? "#" + n : ""); }
	}
}
