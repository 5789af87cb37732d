/*
 * Holds display metrics for dp-to-pixel conversion and walks a view tree to attach or remove an
 * empty touch handler. Init must run before Dp, which returns 0 without metrics; with density 2,
 * Dp(10) gives 20 pixels. A ScrollView gets no handler, but its children are still visited.
 */
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Views
{
	public static class UIHelpers
	{
		private static DisplayMetrics displayMetrics;

		public static void Init(DisplayMetrics dm)
		{
			displayMetrics = dm;
		}

		public static int Dp(int dp)
		{
			if (displayMetrics == null)
				return 0;

			return (int)TypedValue.ApplyDimension (ComplexUnitType.Dip, (float)dp, displayMetrics);
		}

		public static void SetUserInteractionEnabled(View view, bool readOnly)
		{
			if (readOnly)
			{
				if(!(view is ScrollView))
					view.Touch += OnTouchListener;
			}
			else
			{
				if(!(view is ScrollView))
					view.Touch -= OnTouchListener;
			}

			if (view is ViewGroup)
			{
				for (int i = 0; i < ((ViewGroup)view).ChildCount; i++)
				{
					View child = ((ViewGroup)view).GetChildAt(i);
					SetUserInteractionEnabled(child, readOnly);
				}
			}
		}

		static void OnTouchListener (object sender, View.TouchEventArgs e)
		{
		}
	}
}
