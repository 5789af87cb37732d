/*
 * A LinearLayout that caps its measured width and height at optional maximums. The width and
 * height bounds come from the BoundedView XML attributes, and the height bound can also be set in
 * code. When a bound is positive and smaller than the size in the incoming measure spec, OnMeasure
 * shrinks that size to the bound and keeps the spec's mode. LinearLayout then measures as usual.
 */
using Android.Content;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls
{
	public class BoundedLinearLayout : LinearLayout
	{
		/// <summary>
		/// Maximum width in pixels; 0 means no bound.
		/// </summary>
		private int mBoundedWidth;
		private int mBoundedHeight;

		public int BoundedHeight {
			set {
				this.mBoundedHeight = value;
			}
		}

		public BoundedLinearLayout (Context context) : base (context) 
		{
			this.mBoundedWidth = 0;
			this.mBoundedHeight = 0;
		}

		public BoundedLinearLayout (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			var ta = context.ObtainStyledAttributes (attrs, Resource.Styleable.BoundedView);

			mBoundedWidth = ta.GetDimensionPixelSize (Resource.Styleable.BoundedView_boundWidth, 0);
			mBoundedHeight = ta.GetDimensionPixelSize (Resource.Styleable.BoundedView_boundHeight, 0);
			// Returns the typed array to the system once both values have been read.
			ta.Recycle ();
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int width = View.MeasureSpec.GetSize(widthMeasureSpec);
			// Example: a 300 px bound with a 500 px AtMost spec gives a 300 px AtMost spec. A 200
			// px spec is left alone, and so is any spec when the bound is 0.
			if (mBoundedWidth > 0 && mBoundedWidth < width) {
				var mode = View.MeasureSpec.GetMode (widthMeasureSpec);
				widthMeasureSpec = View.MeasureSpec.MakeMeasureSpec(mBoundedWidth, mode);
			}

			int height = View.MeasureSpec.GetSize(heightMeasureSpec);
			if (mBoundedHeight > 0 && mBoundedHeight < height) {
				var mode = View.MeasureSpec.GetMode (heightMeasureSpec);
				heightMeasureSpec = View.MeasureSpec.MakeMeasureSpec(mBoundedHeight, mode);
			}
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}
	}
}
