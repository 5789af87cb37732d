/*
 * A RelativeLayout with a write-only boolean that maps true to Visible and false to Gone, so a
 * bound bool can hide the layout and give up its space.
 */
namespace Nortaren.Mobile.Droid.Controls
{
	using System;
	using Android.Content;
	using Android.Runtime;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	public class VisibilityRelativeLayout : RelativeLayout
	{
		public VisibilityRelativeLayout(Context context) : base(context)
		{
		}

		public VisibilityRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public VisibilityRelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public bool IsVisibility
		{
			set
			{
				if (value)
				{
					this.Visibility = ViewStates.Visible;
				}
				else
				{
					this.Visibility = ViewStates.Gone;
				}
			}
		}
	}
}
