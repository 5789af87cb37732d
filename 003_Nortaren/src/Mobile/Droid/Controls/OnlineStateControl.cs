/*
 * A small vertical indicator with a round icon above an "online" or "offline" label. CreateViews
 * builds both child views and the two colours, and SetTextAndDrawable then paints the current
 * state. The constructor keeps that order because the painter reads those views and colours.
 * IsOnline repaints only when the value changes, and the control starts offline because the field
 * defaults to false.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Nortaren.Mobile.Droid.Views;

namespace Nortaren.Mobile.Droid.Controls
{
    public class OnlineStateControl : LinearLayout
    {
        private bool isOnline;
        private TextView stateText;
        private ImageView stateIcon;
        private Color offlineColor;
        private Color onlineColor;

        public OnlineStateControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            CreateViews();
            SetTextAndDrawable();
        }

        public bool IsOnline
        {
            get { return this.isOnline; }
            set
            {
                if(this.isOnline != value)
                {
                    this.isOnline = value;
                    this.SetTextAndDrawable();
                }
            }
        }

        private void CreateViews()
        {
            this.stateIcon = new ImageView(this.Context);
            this.stateText = new TextView(this.Context);

            this.offlineColor = Color.ParseColor("#676767");
            this.onlineColor = Color.ParseColor("#42c53b");

            this.stateText.SetTextSize(ComplexUnitType.Dip, 10);
            // The label is set to the offline grey once and never recoloured; only the icon's tint
            // follows the state.
            this.stateText.SetTextColor(this.offlineColor);
            
            this.Orientation = Orientation.Vertical;

            // The icon is 11 dp square, converted to pixels for the current screen.
            var iconSize = (int)ScreenHelper.ConvertDPIToPixels(11);
            var iconParams = new LinearLayout.LayoutParams(iconSize, iconSize) { Gravity = GravityFlags.CenterHorizontal };
            var textParams = new LinearLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
                { Gravity = GravityFlags.CenterHorizontal };

            // Explicit indices keep the icon above the text in the vertical layout.
            this.AddView(this.stateIcon, 0, iconParams);
            this.AddView(this.stateText, 1, textParams);
        }

        private void SetTextAndDrawable()
        {
            this.stateText.Text = isOnline ? "online" : "offline";
            // The same drawable serves both states, and only the tint below differs.
            this.stateIcon.SetImageResource(Resource.Drawable.RoundBlue);
            // Multiply combines the tint with the drawable's own pixels, so the shown colour
            // depends on the drawable; white areas take the tint exactly.
            this.stateIcon.SetColorFilter(isOnline ? onlineColor : offlineColor, PorterDuff.Mode.Multiply);
            this.Invalidate();
        }
    }
}
