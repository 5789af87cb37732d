/*
 * A RelativeLayout whose background shows a chosen colour while enabled and a fixed light grey
 * while disabled. The colour can come from the Color property, from a parsed string via
 * ColorString, or from the first styled attribute when the view is inflated from XML. Each of
 * these stores the enabled colour and repaints at once. IsEnabled sets the Android Enabled flag
 * and switches the background between the two colours; until it is first assigned, the control
 * counts as enabled.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls
{
    public class ButtonRelativeLayout : RelativeLayout
    {
        /// <summary>
        /// Kept so that switching IsEnabled back to true can restore the chosen colour.
        /// </summary>
        private Color enabledColor;
        private Color disabledColor = Color.ParseColor("#e3e1e1");
        /// <summary>
        /// Null means IsEnabled has never been assigned, and every check treats null as enabled.
        /// </summary>
        private bool? isEnabled = null;

        public ButtonRelativeLayout(Context context):base(context)
        {}

        public ButtonRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Index 0 reads the first attribute of the ButtonRelativeLayout styleable, and
            // Transparent is used when the XML leaves it out.
            var a = Context.ObtainStyledAttributes(attrs, Resource.Styleable.ButtonRelativeLayout);
            Color = a.GetColor(0, Color.Transparent);
            // Recycle hands the typed array back to the framework, so it must come after the value
            // has been read.
            a.Recycle();
        }

        public ButtonRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        { }

        public Color Color
        {
            set
            {
                this.enabledColor = value;
                // Only the stored colour changes while the control is disabled; the grey stays
                // visible until IsEnabled becomes true.
                this.SetBackgroundColor(!isEnabled.HasValue || isEnabled.Value ? this.enabledColor : this.disabledColor);
            }
        }

        public string ColorString
        {
            set
            {
                // ParseColor accepts forms such as "#RRGGBB" or "#AARRGGBB". An unparseable string
                // throws before any field changes.
                this.enabledColor = Color.ParseColor(value);
                this.SetBackgroundColor(!isEnabled.HasValue || isEnabled.Value ? this.enabledColor : this.disabledColor);
            }
        }

        public bool IsEnabled
        {
            get { return !isEnabled.HasValue || isEnabled.Value; }
            set
            {
                // Enabled is set on every assignment, even when the early return below skips the
                // repaint.
                this.Enabled = value;
                // Repaints only when the state changes. The first assignment always repaints,
                // because a null field compares equal to neither true nor false.
                if (isEnabled == value && isEnabled.HasValue)
                {
                    return;
                }

                isEnabled = value;
                
                SetBackgroundColor(isEnabled.Value ? enabledColor : disabledColor);
            }
        }

        private void SetBackgroundDrawableColor(Color color)
        {
            var states = new StateListDrawable();

            var gd = new GradientDrawable();
            float radius = TypedValue.ApplyDimension(ComplexUnitType.Dip, 4F, Context.Resources.DisplayMetrics);
            gd.SetCornerRadius(radius);
            gd.SetColor(color);

            var gdTransparent = new GradientDrawable();
            gdTransparent.SetCornerRadius(radius);
            gdTransparent.SetColor(Resource.Color.transparent);

            states.AddState(new[] { -Android.Resource.Attribute.StatePressed }, gd);
            states.AddState(new[] { Android.Resource.Attribute.StatePressed }, gdTransparent);
            states.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, gdTransparent);
            states.AddState(new[] { Android.Resource.Attribute.StateEnabled }, gd);
            states.AddState(new int[0], gdTransparent);

            this.SetBackgroundDrawable(states);
        }
    }
}
