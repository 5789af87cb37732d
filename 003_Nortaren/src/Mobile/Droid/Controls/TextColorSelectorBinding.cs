/*
 * Two MvvmCross target bindings that set a TextView's text color, flowing one way from source to
 * view. The first expects a ColorStateList. The second accepts either a plain Color or a
 * ColorStateList and chooses the SetTextColor overload from the value's runtime type. Each keeps
 * the TextView in a field and overrides SetValue to write to it directly, while SetValueImpl
 * writes through the target it is passed.
 */
using System;
using Android.Content.Res;
using Android.Widget;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Binding.Droid.Target;

namespace Nortaren.Mobile.Droid.Controls
{
    public class TextColorSelectorBinding : MvxAndroidTargetBinding
    {
        private readonly TextView textView;

        public TextColorSelectorBinding(TextView textView)
            : base(textView)
        {
            this.textView = textView;
        }

        public override Type TargetType
        {
            get { return typeof(ColorStateList); }
        }

        public override MvxBindingMode DefaultMode
        {
            // OneWay: values flow only from the bound source into the text view, never back.
            get { return MvxBindingMode.OneWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            // Any value that is not a ColorStateList fails this cast.
            var color = (ColorStateList)value;
            ((TextView)target).SetTextColor(color);
        }

        public override void SetValue(object value)
        {
            var color = (ColorStateList)value;
            textView.SetTextColor(color);
        }
    }

    public class TextColorBinding : MvxAndroidTargetBinding
    {
        private readonly TextView textView;

        public TextColorBinding(TextView textView)
            : base(textView)
        {
            this.textView = textView;
        }

        public override Type TargetType
        {
            get { return typeof(Android.Graphics.Color); }
        }

        public override MvxBindingMode DefaultMode
        {
            get { return MvxBindingMode.OneWay; }
        }

        protected override void SetValueImpl(object target, object value)
        {
            // Exact type comparison: a boxed Color takes the first branch and a ColorStateList the
            // second, while any other type leaves the text color unchanged.
            var valueType = value.GetType();

            if (valueType == typeof(Android.Graphics.Color))
            {
                var color = (Android.Graphics.Color)value;
                ((TextView)target).SetTextColor(color);
                return;
            }

            if (valueType == typeof(ColorStateList))
            {
                var color = (ColorStateList)value;
                ((TextView)target).SetTextColor(color);
            }
        }

        public override void SetValue(object value)
        {
            // Same dispatch as SetValueImpl, but applied to the TextView stored at construction.
            var valueType = value.GetType();

            if (valueType == typeof(Android.Graphics.Color))
            {
                var color = (Android.Graphics.Color)value;
                textView.SetTextColor(color);
                return;
            }

            if (valueType == typeof(ColorStateList))
            {
                var color = (ColorStateList)value;
                textView.SetTextColor(color);
            }
        }
    }
}
