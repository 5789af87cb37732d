/*
 * Binds a view's background one way. A Color value sets a plain background colour; any other value
 * is applied as a Drawable, and a value that is not a Drawable arrives as null.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Nortaren.Mobile.Droid.Bindings
{
	public class BackgroundColorBinding : MvxAndroidTargetBinding
	{
		public BackgroundColorBinding(View target) : base(target)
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
			var control = (View)target;
			if (value is Color)
				control.SetBackgroundColor((Color)value);
			else
				control.SetBackgroundDrawable(value as Drawable);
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
