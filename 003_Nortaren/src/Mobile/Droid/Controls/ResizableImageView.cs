/*
 * An image view that sizes itself from the drawable's aspect ratio. It uses a fixed height when
 * one is set, and the full available width when none is set or when the fixed-height width would
 * not fit.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls
{

	public class ResizableImageView : ExtendedMvxImageView
	{

		#region conctructors
		public ResizableImageView(Context context) : base(context)
		{
		}

		public ResizableImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
		#endregion

		#region vars
		/// <summary>
		/// установка фиксированной высоты
		/// </summary>
		public int? FixedHeight { get { return fixedHeight; } set { fixedHeight = value == null ? (int?)null : (int)Views.ScreenHelper.ConvertDPIToPixels((int)value); } }
		int? fixedHeight;
		#endregion

		#region methods
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{

			if (Drawable != null)
			{
				int viewWidth = MeasureSpec.GetSize(widthMeasureSpec);
				if (FixedHeight != null)
				{
					// Width that keeps the aspect ratio at the fixed height: a 200×100 drawable at
					// a height of 100 px gives 200 px; with only 150 px available, FillWidth
					// yields 150×75 instead.
					var fixedWidth = (int)Math.Ceiling((float)FixedHeight * Drawable.IntrinsicWidth / Drawable.IntrinsicHeight);
					if (viewWidth < fixedWidth)
					{
						FillWidth(viewWidth);
						return;
					}
					SetMeasuredDimension(fixedWidth, (int)FixedHeight);

				}
				else
				{
					FillWidth(viewWidth);
				}
			}
			else
			{
				// Without a drawable there is no ratio, so the default ImageView measuring
				// applies.
				base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			}
		}

		void FillWidth(int viewWidth)
		{
			var fixedHeight = (int)Math.Ceiling((float)viewWidth * Drawable.IntrinsicHeight / Drawable.IntrinsicWidth);
			SetMeasuredDimension(viewWidth, fixedHeight);
		}
		#endregion
	}

}
