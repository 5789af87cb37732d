/*
 * Reads theme colors from stored metadata and recolors bitmaps with them. Each color property
 * queries DataManager on every read, makes the value a '#' hex string and parses it. The dates,
 * titles and other-accent colors fall back to AccentColor, which in turn falls back to
 * ApplicationConstants.DefaultAccentColor. The Convert methods build a color matrix filter and
 * scale a drawable resource to the input's size. They then draw the input over that backdrop
 * through the filter and return the new bitmap.
 */
using System;
using Android.Content;
using Android.Graphics;
using Nortaren.Mobile.Core.DAL;
using System.Linq;

namespace Nortaren.Mobile.Droid.ColorsTransform
{
	//this is logic to get color transform bitmap
	public static class ColorsBitmapTransformator
	{
		#region Colors
		public static Color AccentColor
		{
			get
			{
				string color;
				// Takes the "Value" field of the first matching item. Nothing is cached, so every
				// read calls DataManager again.
				var accentColor = DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata");
				if (accentColor != null && accentColor.Count() != 0)
				{
					color = accentColor.FirstOrDefault().Fields["Value"].Value.ToString();
				}
				else
				{
					color = ApplicationConstants.DefaultAccentColor;
				}
				
				// A stored value may lack the leading '#' that Color.ParseColor needs; for
				// example, "FF8800" becomes "#FF8800".
				if (color[0] != '#')
				{
					color = "#" + color;
				}
				return Color.ParseColor(color);
			}
		}
		public static  Color DatesColor
		{
			get
			{
				string color;
				var dateColor = DataManager.GetItemsWhere("Parameter", "DatesColor", "Metadata");
				if (dateColor != null && dateColor.Count() != 0)
				{
					color = dateColor.FirstOrDefault().Fields["Value"].Value.ToString();
				}
				else
				{
					// With no stored dates color, the accent color is used instead, and it has its
					// own fallback to the default constant.
					return AccentColor;
				}

				if (color[0] != '#')
				{
					color = "#" + color;
				}
				return Color.ParseColor(color);
			}
		}
		public static Color TitlesColor
		{
			get
			{
				string color;
				var titleColor = DataManager.GetItemsWhere("Parameter", "TitlesColor", "Metadata");
				if (titleColor != null && titleColor.Count() != 0)
				{
					color = titleColor.FirstOrDefault().Fields["Value"].Value.ToString();
				}
				else
				{
					return AccentColor;
				}

				if (color[0] != '#')
				{
					color = "#" + color;
				}
				return Color.ParseColor(color);
			}
		}
		public static Color OtherAccentColor
		{
			get
			{
				string color;
				var otherAccentColor = DataManager.GetItemsWhere("Parameter", "OtherAccentColor", "Metadata");
				if (otherAccentColor != null && otherAccentColor.Count() != 0)
				{
					color = otherAccentColor.FirstOrDefault().Fields["Value"].Value.ToString();
				}
				else
				{
					// IsFavoriteImageViewBinding tints its star with this color, so without a
					// stored value the star gets the accent color.
					return AccentColor;
				}

				if (color[0] != '#')
				{
					color = "#" + color;
				}
				return Color.ParseColor(color);
			}
		}
        
		#endregion
        
		/// <summary>
		/// Tints with the current AccentColor, read from metadata at the time of the call.
		/// </summary>
		public static Bitmap Convert(Context context, Bitmap bitmap)
		{
			return Convert(context, bitmap, AccentColor);
		}

		public static Bitmap Convert(Context context, Bitmap bitmap, Color color)
		{
			// Each channel is scaled to 0..1 so it acts as a gain in the matrix: 255 keeps a
			// channel at full strength and 0 removes it.
			float redColor = ((float)color.R) / 255;
            float greenColor = ((float)color.G) / 255;

            float blueColor = ((float)color.B) / 255;

            // Each output channel is the plain average of the input's red, green and blue, times
            // that channel of color. With color (255, 128, 0), a white pixel becomes about (255,
            // 128, 0) and a mid-gray pixel about half of that. Alpha passes through unchanged.
            float[] matrix = new float[]
            { redColor / 3, redColor / 3, redColor / 3, 0, 0,
              greenColor / 3, greenColor / 3, greenColor / 3, 0, 0,
			  blueColor / 3, blueColor /3, blueColor/ 3, 0, 0,
			  0, 0, 0, 1.0f, 0 };

			ColorMatrix gray_matrix = new ColorMatrix();
            gray_matrix.SetSaturation(0);

			gray_matrix.Set(matrix);

			BitmapFactory.Options options = new BitmapFactory.Options();
			options.OutWidth = bitmap.Width;
			options.OutHeight = bitmap.Height;
			// The drawable is decoded and scaled to the input's exact size to serve as the
			// backdrop; where input pixels are transparent, the backdrop shows through.
			Bitmap srcBmp = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Evvitec_1_Bitmap, options);
			Bitmap destBmp = Bitmap.CreateScaledBitmap(srcBmp, bitmap.Width, bitmap.Height, false);

			Canvas canvas = new Canvas(destBmp);
			Paint paint = new Paint();

			ColorMatrixColorFilter filter = new ColorMatrixColorFilter(gray_matrix);
			paint.SetColorFilter(filter);

			// Drawing at 0,0 onto a same-size destination covers it completely; the filter applies
			// only to the input, not to the backdrop.
			canvas.DrawBitmap(bitmap, 0, 0, paint);
			srcBmp.Dispose();
			srcBmp = null;

			return destBmp;
		}

		public static Bitmap ConvertToBright(Context context, Bitmap bitmap, Color color)
		{
			float redColor = ((float)color.R) / 255;
			float greenColor = ((float)color.G) / 255;

			float blueColor = ((float)color.B) / 255;

			// Each output channel keeps most of its own input channel (0.9) and a little of the
			// other two (0.09 each), then is scaled by color. Sums above 1 clamp: a white pixel
			// with white color gives 255 × 1.08, which shows as 255.
			float[] matrix = new float[]
			{ redColor * 0.9f, redColor*0.09f, redColor*0.09f, 0, 0,
			  greenColor*0.09f, greenColor*0.9f, greenColor*0.09f, 0, 0,
			  blueColor*0.09f, blueColor*0.09f, blueColor*0.9f, 0, 0,
			  0, 0, 0, 1.0f, 0 };

			ColorMatrix gray_matrix = new ColorMatrix();
			gray_matrix.SetSaturation(0);

			gray_matrix.Set(matrix);

			BitmapFactory.Options options = new BitmapFactory.Options();
			options.OutWidth = bitmap.Width;
			options.OutHeight = bitmap.Height;

			Bitmap srcBmp = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Evvitec_1_Bitmap, options);
			Bitmap destBmp = Bitmap.CreateScaledBitmap(srcBmp, bitmap.Width, bitmap.Height, false);

			Canvas canvas = new Canvas(destBmp);
			Paint paint = new Paint();

			ColorMatrixColorFilter filter = new ColorMatrixColorFilter(gray_matrix);
			paint.SetColorFilter(filter);

			canvas.DrawBitmap(bitmap, 0, 0, paint);

			// CreateScaledBitmap can return the very same bitmap when no scaling is needed, so the
			// source is freed only when it is a different object.
			if (!ReferenceEquals(srcBmp, destBmp))
				srcBmp.Dispose();

			return destBmp;
		}

		public static Bitmap ConvertToDark(Context context, Bitmap bitmap)
		{
			// AccentColor is read three times here, so DataManager is queried once for each
			// channel.
			float redColor = ((float)AccentColor.R) / 255;
			float greenColor = ((float)AccentColor.G) / 255;

			float blueColor = ((float)AccentColor.B) / 255;

			// Each channel keeps 70% of itself times the accent channel, with no mixing between
			// channels. With accent (200, 100, 0), a white pixel becomes about (140, 70, 0).
			float[] matrix = new float[]
			{ redColor * 0.7f, 0f, 0f, 0, 0,
			  0f, greenColor* 0.7f, 0f, 0, 0,
			  0f, 0f, blueColor* 0.7f, 0, 0,
			  0, 0, 0, 1.0f, 0 };

			ColorMatrix gray_matrix = new ColorMatrix();
			gray_matrix.SetSaturation(0);

			gray_matrix.Set(matrix);

			BitmapFactory.Options options = new BitmapFactory.Options();
			options.OutWidth = bitmap.Width;
			options.OutHeight = bitmap.Height;

			Bitmap srcBmp = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Evvitec_1_Bitmap, options);
			Bitmap destBmp = Bitmap.CreateScaledBitmap(srcBmp, bitmap.Width, bitmap.Height, false);

			Canvas canvas = new Canvas(destBmp);
			Paint paint = new Paint();

			ColorMatrixColorFilter filter = new ColorMatrixColorFilter(gray_matrix);
			paint.SetColorFilter(filter);

			canvas.DrawBitmap(bitmap, 0, 0, paint);

			if (!ReferenceEquals(srcBmp, destBmp))
				srcBmp.Dispose();

			return destBmp;
		}

		public static Bitmap ConvertToTransparent(Context context, Bitmap bitmap)
		{
			// Only desaturates: the input is drawn in grayscale over the scaled drawable, and its
			// alpha is unchanged.
			ColorMatrix gray_matrix = new ColorMatrix();
			gray_matrix.SetSaturation(0);

			BitmapFactory.Options options = new BitmapFactory.Options();
			options.OutWidth = bitmap.Width;
			options.OutHeight = bitmap.Height;

			Bitmap srcBmp = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Evvitec_1_Bitmap, options);
			Bitmap destBmp = Bitmap.CreateScaledBitmap(srcBmp, bitmap.Width, bitmap.Height, false);

			Canvas canvas = new Canvas(destBmp);
			Paint paint = new Paint();

			ColorMatrixColorFilter filter = new ColorMatrixColorFilter(gray_matrix);
			paint.SetColorFilter(filter);

			canvas.DrawBitmap(bitmap, 0, 0, paint);

			if (!ReferenceEquals(srcBmp, destBmp))
				srcBmp.Dispose();

			return destBmp;
		}
	}

}
