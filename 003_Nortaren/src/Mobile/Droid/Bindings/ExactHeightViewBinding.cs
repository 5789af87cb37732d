/*
 * One-way binding that sets a view's height from a bound float in dp. ScreenHelper converts the
 * value to pixels, and the result is truncated to int. Zero, negative or non-float values are
 * ignored.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid.Bindings
{
	public class ExactHeightViewBinding : MvxAndroidTargetBinding
	{
		public ExactHeightViewBinding(View target) : base(target)
		{
		}
		public override Type TargetType
		{
			get
			{
				return typeof(float);
			}
		}

		protected override void SetValueImpl(object target, object value)
		{
			var control = target as View;
			if (value is float && (float)value > 0 && control != null)
			{
				// Keeps the current width, or -2 (WRAP_CONTENT) when the view has no layout
				// params; any other settings in the old params are dropped.
				LinearLayout.LayoutParams lp =
					new LinearLayout.LayoutParams(control.LayoutParameters != null ? control.LayoutParameters.Width : -2,
						(int)ScreenHelper.ConvertDPIToPixels((float)value));
				control.LayoutParameters = lp;
			}
		}
		public override MvxBindingMode DefaultMode
		{
			get
			{
				return MvxBindingMode.OneWay;
			}
		}
	}
}
