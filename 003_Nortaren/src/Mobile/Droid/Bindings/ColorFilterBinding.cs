/*
 * One-way MvvmCross binding that tints a view's background by multiplying it with a bound Color; a
 * value that isn't a Color is ignored.
 */
using System;
using Android.Graphics;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Nortaren.Mobile.Droid.Bindings
{
	public class ColorFilterBinding : MvxAndroidTargetBinding
	{
		public ColorFilterBinding(View target) : base(target)
		{
		}
		public override Type TargetType
		{
			get
			{
				return typeof(Color);
			}
		}

		protected override void SetValueImpl(object target, object value)
		{
			var control = target as View;
			if (value is Color && control != null)
			{
				control.Background.SetColorFilter((Color)value, PorterDuff.Mode.Multiply);
				// Forces a redraw so that the new filter shows at once.
				control.Invalidate();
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
