/*
 * One-way binding that shows the Fill_Star drawable for true and the star drawable for false on an
 * ImageView, then tints the image with OtherAccentColor.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Bindings
{
	public class IsFavoriteImageViewBinding : MvxAndroidTargetBinding
	{
		public IsFavoriteImageViewBinding(ImageView target) : base(target)
		{
		}
		public override Type TargetType
		{
			get
			{
				return typeof(bool);
			}
		}

		protected override void SetValueImpl(object target, object value)
		{
			var control = target as ImageView;
			if (value is bool && control != null)
			{
				if (((bool)value))
				{
					control.SetImageResource(Resource.Drawable.Fill_Star);
				}
				else
				{
					control.SetImageResource(Resource.Drawable.star);
				}
				// The tint is applied again on every value and reads OtherAccentColor anew, so a
				// changed metadata color takes effect at the next update.
				control.SetColorFilter(ColorsBitmapTransformator.OtherAccentColor, PorterDuff.Mode.Multiply);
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
