// Stand-in of the device (Mono.Android): Android.Graphics.Drawables; drawables keep their settings and state, and draw nothing.
using System.Collections.Generic;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public interface ICallback { }

		int[] state = new int[0];

		public ColorFilter ColorFilter { get; private set; }
		public virtual int IntrinsicWidth { get { return -1; } }
		public virtual int IntrinsicHeight { get { return -1; } }
		public virtual Drawable Current { get { return this; } }

		public virtual void Draw(Canvas canvas) { }
		public virtual void SetAlpha(int alpha) { }
		public virtual void SetColorFilter(ColorFilter filter) { ColorFilter = filter; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { SetColorFilter(new PorterDuffColorFilter(color, mode)); }
		public void ClearColorFilter() { SetColorFilter(null); }
		public virtual Drawable Mutate() { return this; }
		/// <summary>
		/// The rectangle is dropped in this stub, while Android's Drawable stores it as its bounds.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom) { }
		public void SetCallback(ICallback callback) { }
		/// <summary>
		/// This stub returns whether the array changed, while Android returns what OnStateChange
		/// returns, so a StateListDrawable whose pick stays the same reports true here and false on
		/// the device.
		/// </summary>
		public bool SetState(int[] stateSet) { var changed = !System.Linq.Enumerable.SequenceEqual(state, stateSet ?? new int[0]); state = stateSet ?? new int[0]; if (changed) OnStateChange(state); return changed; }
		public int[] GetState() { return state; }
		protected virtual bool OnStateChange(int[] state) { return false; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; private set; }
		public override int IntrinsicWidth { get { return Bitmap != null ? Bitmap.Width : -1; } }
		public override int IntrinsicHeight { get { return Bitmap != null ? Bitmap.Height : -1; } }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; set; }
		public override string ToString() { return Color.ToString(); }
	}

	public class GradientDrawable : Drawable
	{
		public GradientDrawable() { }
		public int Color { get; private set; }
		public float CornerRadius { get; private set; }
		public void SetColor(int argb) { Color = argb; }
		public void SetCornerRadius(float radius) { CornerRadius = radius; }
	}

	public class LayerDrawable : Drawable
	{
		readonly Drawable[] layers;
		public LayerDrawable(Drawable[] layers) { this.layers = layers; }
	}

	public class DrawableContainer : Drawable
	{
		protected Drawable current;
		public override Drawable Current { get { return current ?? this; } }
		public override int IntrinsicWidth { get { return current != null ? current.IntrinsicWidth : -1; } }
		public override int IntrinsicHeight { get { return current != null ? current.IntrinsicHeight : -1; } }
	}

	// Picks the first entry whose state spec matches the drawable's state, as the device does.
	public class StateListDrawable : DrawableContainer
	{
		readonly List<KeyValuePair<int[], Drawable>> entries = new List<KeyValuePair<int[], Drawable>>();
		public void AddState(int[] stateSet, Drawable drawable) { entries.Add(new KeyValuePair<int[], Drawable>(stateSet, drawable)); if (current == null) Pick(GetState()); }
		protected override bool OnStateChange(int[] state) { return Pick(state); }
		bool Pick(int[] state)
		{
			foreach (var e in entries)
				if (Android.Content.Res.StateSet.Matches(e.Key, state)) { var changed = current != e.Value; current = e.Value; return changed; }
			return false;
		}
	}

}
