/*
 * One-way binding that turns a bound Color into a pressed-state background. The view is
 * transparent normally and filled with the color while it is pressed. A value that isn't a Color
 * leaves the background as it is.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Nortaren.Mobile.Droid.Bindings
{
	public class ColorSelectorRelativeLayoutBinding : MvxAndroidTargetBinding
	{
		public ColorSelectorRelativeLayoutBinding(View target) : base(target)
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
				Color newColor = (Color)value;
				ColorDrawable selectedColor = new ColorDrawable(newColor);
				ColorDrawable unselectedColor = new ColorDrawable(Color.Transparent);

				StateListDrawable colorStateList = new StateListDrawable();

				// A negative attribute matches when that state is absent. Entries are tested in
				// order and the first match wins, so between them the not-pressed and pressed
				// entries cover every case.
				colorStateList.AddState(new [] { -Android.Resource.Attribute.StatePressed }, unselectedColor);
				colorStateList.AddState(new [] { Android.Resource.Attribute.StatePressed }, selectedColor);

				control.SetBackgroundDrawable(colorStateList);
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
