/*
 * An ImageView that tints its image with one color. The normal and pressed drawables are read from
 * XML attributes at construction. Each time Color is set to a new value, the view installs either
 * the normal drawable or a pressed/normal state list, then applies a multiply color filter.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;

namespace Nortaren.Mobile.Droid.Controls
{
    public class ColoredImage : ImageView
    {
        private Drawable drawablePressed;
        private Drawable drawableNormal;
        private Color color;

        public ColoredImage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Reads both drawables before any Color assignment, since the Color setter depends on
            // these fields.
            InitAttrs(attrs);
        }

        public Color Color
        {
            set
            {
                if (color == value) return;
                color = value;

                if (drawablePressed == null)
                {
                    if (drawableNormal != null)
                        SetImageDrawable(drawableNormal);
                }
                else
                {
                    // Android uses the first entry whose state set matches the view's current
                    // states, so the order of these entries decides which drawable is shown.
                    var drawable = new StateListDrawable();
                    drawable.AddState(new[] { -Android.Resource.Attribute.StatePressed }, drawableNormal);
                    drawable.AddState(new[] { Android.Resource.Attribute.StatePressed }, drawablePressed);
                    drawable.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, drawablePressed);
                    drawable.AddState(new[] { Android.Resource.Attribute.StateEnabled }, drawableNormal);
                    drawable.AddState(new int[] { }, drawablePressed);

                    SetImageDrawable(drawable);
                }

                // Multiply scales each pixel channel by the color, so white areas take on the
                // color and black stays black.
                base.SetColorFilter(value, PorterDuff.Mode.Multiply);
            }
        }

        public bool IsSelected { get; set; }

        private void InitAttrs(IAttributeSet attrs)
        {
            // Index 0 is the normal drawable and index 1 the pressed one, by position in the
            // ColoredImage styleable. Recycle hands the array back for reuse, so it comes after
            // both reads.
            var ta = Context.ObtainStyledAttributes(attrs, Resource.Styleable.ColoredImage);
            drawablePressed = ta.GetDrawable(1);
            drawableNormal = ta.GetDrawable(0);
            ta.Recycle();
        }
    }
}
