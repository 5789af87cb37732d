/*
 * A LinearLayout that inflates a layout resource and adds it as its single child, exposed as
 * RootSubview. The constructor calls the virtual InitControls, so overrides run before a derived
 * constructor's body.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Views.NewFolder1
{
	public class CustomViewBase : LinearLayout
	{
		public View RootSubview { get; protected set; }
		public CustomViewBase(Context context, LayoutInflater layoutInflater, int layoutResourceId) : base(context)
		{
			this.InitControls(layoutInflater, layoutResourceId);
		}

		protected virtual void InitControls(LayoutInflater layoutInflater, int layoutResourceId)
		{
			// A zero resource id skips inflation, leaving RootSubview null.
			if (layoutResourceId != 0)
			{
				this.RootSubview = layoutInflater.Inflate(layoutResourceId, null);
				this.AddView(this.RootSubview);
			}
		}
	}
}
