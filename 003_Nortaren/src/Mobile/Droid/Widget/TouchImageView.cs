using System;
using Android.Content;
using Android.Util;
using Nortaren.Mobile.Droid.Controls;

namespace CompanyName.Mobile.Droid.Widget
{
	/// <summary>
	/// A gallery picture loaded from ImageUrl that is shown zoomed by 1x to 3x.
	/// </summary>
	public class TouchImageView : ExtendedMvxImageView
	{
		public const float MinZoom = 1f;
		public const float MaxZoom = 3f;

		public TouchImageView(Context context) : base(context)
		{
			CurrentZoom = MinZoom;
		}

		public TouchImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			CurrentZoom = MinZoom;
		}

		public float CurrentZoom { get; private set; }

		public void SetZoom(float scale)
		{
			CurrentZoom = Math.Max(MinZoom, Math.Min(MaxZoom, scale));
			Invalidate();
		}
	}
}
