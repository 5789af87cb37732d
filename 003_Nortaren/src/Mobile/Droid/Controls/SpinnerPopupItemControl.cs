/*
 * A spinner popup row inflated from a layout holding a text view and a check image. Checked
 * switches both views together: either the selected text color with an accent-tinted check icon,
 * or the default text color with a different check image.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.ColorsTransform;

namespace Nortaren.Mobile.Droid.Controls
{
    public class SpinnerPopupItemControl : LinearLayout
    {
        private TextView mainTextView;
        private ImageView checkImageView;

        public SpinnerPopupItemControl(Context context)
            : base(context)
        {
            InitComponents();
        }

        public SpinnerPopupItemControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitComponents();
        }

        public string Text
        {
            get { return mainTextView.Text; }
            set { mainTextView.Text = value; }
        }

        public int TextSize
        {
            // The setter takes scaled pixels, while the getter returns TextView's size in pixels
            // truncated to int, so reading back can give a different number from the one set.
            get { return (int)mainTextView.TextSize; }
            set { mainTextView.TextSize = value; }
        }

        public bool Checked
        {
            set
            {
                if (value)
                {
                    mainTextView.SetTextColor(ViewColors.SpinnerItemSelectedTextColor);
                    checkImageView.SetImageResource(Resource.Drawable.ic_check_accent);
                    // Multiply tints the check image with the accent color, turning its white
                    // areas into that color.
                    checkImageView.SetColorFilter(ColorsBitmapTransformator.AccentColor, Android.Graphics.PorterDuff.Mode.Multiply);

                }
                else
                {
                    mainTextView.SetTextColor(ViewColors.SpinnerItemDefaultTextColor);
                    checkImageView.SetImageResource(Resource.Drawable.ic_check_24dp_alpha45);

                }
            }
        }

        private void InitComponents()
        {
            var inflater = (LayoutInflater) Context.GetSystemService(Context.LayoutInflaterService);
            // Passing this as the root attaches the inflated row's views as children of this
            // layout, so the FindViewById calls below search within it.
            inflater.Inflate(Resource.Layout.layout_simple_spinner_popup_row, this);

            mainTextView = FindViewById<TextView>(Resource.Id.simpleSpinnerTextView);
            checkImageView = FindViewById<ImageView>(Resource.Id.simpleSpinnerCheckImageView);
        }
    }
}
