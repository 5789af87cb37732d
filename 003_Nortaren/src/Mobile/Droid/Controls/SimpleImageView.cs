/*
 * An ImageView with a write-only ImageDrawable property that forwards to SetImageDrawable, so a
 * drawable can be assigned like a property, for example through data binding.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Graphics.Drawables;

namespace Nortaren.Mobile.Droid.Controls
{
    public class SimpleImageView : ImageView
    {
        public SimpleImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            
        }

        public Drawable ImageDrawable
        {
            set
            {
                SetImageDrawable(value);
            }
        }
    }
}
