// Stand-in of the device (Mono.Android): ImageView, progress and seek bars, NumberPicker, Scroller and Toast (shown toasts are recorded by Android.StandIn.Device).
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class ImageView : View
	{
		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string name;
			ScaleType(string name) { this.name = name; }
			public override string ToString() { return name; }
			public static readonly ScaleType Center = new ScaleType("Center"), CenterCrop = new ScaleType("CenterCrop"), CenterInside = new ScaleType("CenterInside"),
				FitCenter = new ScaleType("FitCenter"), FitEnd = new ScaleType("FitEnd"), FitStart = new ScaleType("FitStart"), FitXy = new ScaleType("FitXy"), Matrix = new ScaleType("Matrix");
		}

		Drawable drawable;

		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			var a = attrs as XmlAttributeSet;
			var src = a != null ? a.Android("src") : null;
			if (src != null && src != "@null") drawable = ResourceTable.DrawableFromValue(src);
		}
		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Drawable { get { return drawable; } }
		public ColorFilter ColorFilter { get; private set; }

		public virtual void SetImageDrawable(Drawable d) { drawable = d; if (d != null) { d.SetState(GetDrawableState()); if (ColorFilter != null) d.SetColorFilter(ColorFilter); } RequestLayout(); }
		public virtual void SetImageResource(int resId) { SetImageDrawable(resId == 0 ? null : Resources.GetDrawable(resId)); }
		/// <summary>
		/// A null bitmap leaves no drawable here; a device wraps it in a BitmapDrawable with no
		/// bitmap, so Drawable is not null.
		/// </summary>
		public virtual void SetImageBitmap(Bitmap bm) { SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm)); }
		public void SetColorFilter(ColorFilter cf) { ColorFilter = cf; if (drawable != null) drawable.SetColorFilter(cf); }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { SetColorFilter(new PorterDuffColorFilter(color, mode)); }
		public void SetColorFilter(Color color) { SetColorFilter(color, PorterDuff.Mode.SrcAtop); }
		public void ClearColorFilter() { SetColorFilter(null); }
		public ScaleType ScaleTypeValue { get; private set; } = ScaleType.FitCenter;
		public void SetScaleType(ScaleType type) { ScaleTypeValue = type; }

		protected override void DrawableStateChanged() { base.DrawableStateChanged(); if (drawable != null) drawable.SetState(GetDrawableState()); }
		protected override int SuggestedMinimumWidth { get { return Math.Max(base.SuggestedMinimumWidth, drawable != null ? drawable.IntrinsicWidth : 0); } }
		protected override int SuggestedMinimumHeight { get { return Math.Max(base.SuggestedMinimumHeight, drawable != null ? drawable.IntrinsicHeight : 0); } }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = Focusable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = Focusable = true; }
		public ImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Clickable = Focusable = true; }
		protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class ProgressBar : View
	{
		int progress, max = 100;
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			var a = attrs as XmlAttributeSet;
			if (a == null) return;
			if (a.Android("max") != null) max = int.Parse(a.Android("max"));
			if (a.Android("progress") != null) progress = int.Parse(a.Android("progress"));
		}
		protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
		public virtual int Progress { get { return progress; } set { var v = Math.Max(0, Math.Min(max, value)); if (v == progress) return; progress = v; OnProgressRefresh(v); } }
		public int Max { get { return max; } set { max = Math.Max(0, value); if (progress > max) Progress = max; } }
		public int SecondaryProgress { get; set; }
		internal virtual void OnProgressRefresh(int progress) { }
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context context) : base(context) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsSeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected AbsSeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class SeekBar : AbsSeekBar
	{
		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
			public SeekBar SeekBar { get; private set; }
			public int Progress { get; private set; }
			public bool FromUser { get; private set; }
		}

		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public SeekBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		internal override void OnProgressRefresh(int progress) { if (ProgressChanged != null) ProgressChanged(this, new ProgressChangedEventArgs(this, progress, fromUser)); }

		// The host's drag of the thumb to a value.
		public void SlideTo(int value) { fromUser = true; try { Progress = value; } finally { fromUser = false; } }
		bool fromUser;
	}

	public class RatingBar : AbsSeekBar
	{
		public class RatingBarChangeEventArgs : EventArgs
		{
			public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser) { RatingBar = ratingBar; Rating = rating; FromUser = fromUser; }
			public RatingBar RatingBar { get; private set; }
			public float Rating { get; private set; }
			public bool FromUser { get; private set; }
		}

		/// <summary>
		/// The rating is kept apart from Progress and is not rounded to a step; on a device the
		/// rating is stored as the bar's progress, scaled by the star count and rounded to the step
		/// size, so setting one changes the other.
		/// </summary>
		float rating;
		public RatingBar(Context context) : base(context) { }
		public RatingBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RatingBar(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
		protected RatingBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int NumStars { get; set; } = 5;
		public float Rating { get { return rating; } set { SetRating(value, false); } }
		public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

		// fromUser is true when the host rates (a tap on a star).
		public void SetRating(float value, bool fromUser)
		{
			var v = Math.Max(0, Math.Min(NumStars, value));
			if (v == rating) return;
			rating = v;
			if (RatingBarChange != null) RatingBarChange(this, new RatingBarChangeEventArgs(this, v, fromUser));
		}
	}

	public class NumberPicker : LinearLayout
	{
		public class ValueChangeEventArgs : EventArgs
		{
			public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal) { Picker = picker; OldVal = oldVal; NewVal = newVal; }
			public NumberPicker Picker { get; private set; }
			public int OldVal { get; private set; }
			public int NewVal { get; private set; }
		}

		string[] displayed;
		int value;
		public NumberPicker(Context context) : base(context) { }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>
		/// Setting MinValue or MaxValue leaves Value where it is here; a device pulls the current
		/// value into the new range.
		/// </summary>
		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public int Value { get { return value; } set { this.value = Math.Max(MinValue, Math.Min(MaxValue, value)); } }
		public void SetDisplayedValues(string[] values) { displayed = values; }
		public string[] GetDisplayedValues() { return displayed; }
		public event EventHandler<ValueChangeEventArgs> ValueChanged;

		// The host's scroll of the wheel to a value.
		public void PickValue(int newValue)
		{
			var old = value;
			Value = newValue;
			if (old != value && ValueChanged != null) ValueChanged(this, new ValueChangeEventArgs(this, old, value));
		}
	}

	public class Scroller : Java.Lang.Object
	{
		/// <summary>
		/// The context is ignored and the class holds no scroll state or methods; a device Scroller
		/// computes animated scroll offsets over time.
		/// </summary>
		public Scroller(Context context) { }
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { Text = text, Duration = duration }; }
		/// <summary>
		/// Here the toast is handed to Device and nothing appears on screen; on a device Show
		/// queues the toast to be displayed for its duration.
		/// </summary>
		public void Show() { Device.ShowToast(this); }
	}
}
