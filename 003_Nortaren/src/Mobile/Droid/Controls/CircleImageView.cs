/*
 * An image view that draws its bitmap as a circle. The centre square of the bitmap is cut out,
 * scaled to the view's smaller side and painted through a shader as a disc in the top left square
 * of the view. Drawing is skipped when the drawable is not a bitmap or any size is 0.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Nortaren.Mobile.Droid.Controls
{
	public class CircleImageView : CachedImageView
	{
		#region Constructor

		public CircleImageView(Context context) : base(context)
		{
		}

		public CircleImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		#endregion

		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			// Non-bitmap drawables are not drawn at all, not even by the base class.
			if (this.Drawable == null || !(this.Drawable is BitmapDrawable) || ((this.Drawable as BitmapDrawable)).Bitmap == null) {
				return;
			}

			var bitmap = ((this.Drawable as BitmapDrawable)).Bitmap;

			if (this.Width == 0 || this.Height == 0 || bitmap.Width == 0 || bitmap.Height == 0) {
				return;
			}

			Bitmap squareBitmap = null;

			int squareSize = Math.Min(bitmap.Width, bitmap.Height);
			int displaySize = Math.Min(this.Width, this.Height);

			// Example: a 400 x 300 bitmap in a 200 x 250 view gives squareSize 300, displaySize
			// 200 and a scale of about 0.667.
			float scale = (float)displaySize / squareSize;
			Matrix matrix = new Matrix();
			matrix.PostScale(scale, scale);

			// For that wide bitmap the crop starts at x = 200 - 150 = 50 and takes a 300 x 300
			// square, which the matrix shrinks to 200 x 200.
			if (bitmap.Width >= bitmap.Height) {
				squareBitmap = Bitmap.CreateBitmap(bitmap, 
					bitmap.Width / 2 - bitmap.Height / 2,
					0, 
					bitmap.Height, 
					bitmap.Height, 
					matrix,
					true);
			} else {
				squareBitmap = Bitmap.CreateBitmap(bitmap, 
					0,
					bitmap.Height / 2 - bitmap.Width / 2, 
					bitmap.Width, 
					bitmap.Width, 
					matrix,
					true);
			}

			BitmapShader shader;
			shader = new BitmapShader(squareBitmap, Shader.TileMode.Clamp, Shader.TileMode.Clamp);

			Paint paint = new Paint();

			// Half the smaller view side, used as both centre coordinate and radius; it is 100 in
			// the example.
			int diameter = Math.Min(this.Width, this.Height) / 2; 

			paint.AntiAlias = true;
			paint.SetShader(shader);

			canvas.DrawCircle(diameter, diameter,
				diameter, paint);

			// The scaled copy is created on every draw and disposed once drawn.
			squareBitmap.Dispose();
			squareBitmap = null;
		}
	}
}
